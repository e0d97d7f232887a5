/*
 * Holds match-wide state (game type, score limit, per-team scores, time left, won flag) in one
 * hidden, unselectable network actor. The server writes it into spawn, join and tick messages, and
 * clients copy it in Client_HandleSpawnMessage and Client_HandleTickMessage. On non-dedicated
 * builds, Tick also runs a free-flying spectator camera while there is no local avatar. It records
 * that camera's location, direction and follow target into client recording packets, and on
 * playback reads them back through the same tick handler. Server-side Tick counts the clock down
 * and ends the match by time or score limit via Server_WinGame or Server_WinGameDM, while
 * RenderHUD and UpdateSpectatorCam are driven per frame from outside.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using ScriptingSystem;
using CellFactor;
using ScriptingSystem.GUI;

public class GameState : MNetworkActor
{
    /// <summary>
    /// Message ids for this actor's own messages; any id not matched in the handlers falls through
    /// to the base class. A value equal to MSGTYPE_RECORDED_LOCATION or MSGTYPE_RECORDED_ROTATION
    /// would be a duplicate case label in the tick switch and would not compile.
    /// </summary>
    protected const byte MSGID_GAMESTATE_TEAM_SCORE = 20;
    protected const byte MSGID_GAMESTATE_PLAYBACK_FOLLOW_PLAYER = 21;
    protected const byte MSGID_GAMESTATE_PLAYBACK_VIEW_PLAYER = 22;
    protected const byte MSGID_GAMESTATE_PLAYBACK_UNVIEW_PLAYER = 23;
    protected const byte MSGID_GAMESTATE_PLAYBACK_SPEED_SCALE = 24;
    protected const byte MSGID_GAMESTATE_PLAYBACK_VIEW_PLAYER_DISTANCE = 25;
    protected const byte MSGID_GAMESTATE_TIME_REMAINING = 26;
    protected const byte MSGID_GAMESTATE_WON_GAME = 27;
    protected const byte MSGID_GAMESTATE_GAMETYPE = 28;
    protected const byte MSGID_GAMESTATE_PLAYBACK_TOGGLE_PLAYER_VIEW = 29;
    protected const byte MSGID_GAMESTATE_SCORELIMIT = 30;
    protected const byte MSGID_GAMESTATE_BEGIN_GAME = 31;
    
    /// <summary>
    /// Size of every per-team array here, indexed by team number; TeamNames is instead indexed by
    /// team number minus one, so only team numbers 1 and 2 have names.
    /// </summary>
    public const int NumTeams = 3;

    /// <summary>
    /// Set by the constructor and cleared in DisposeResources; draw, tick and win code read
    /// Instance.GameType through it.
    /// </summary>
    public static GameState Instance = null;

    /// <summary>
    /// Created only by the static constructor on non-dedicated builds, so they stay null on a
    /// dedicated server; HasAnyGUIOpen dereferences both without a check.
    /// </summary>
    public static GUI_SelectTeam Gui_SelectTeam = null;
    public static GUI_MainMenu Gui_MainMenu = null;
    /// <summary>
    /// One score holder per team number; the server changes scores through Server_AddTeamPoints and
    /// clients overwrite them from TEAM_SCORE messages.
    /// </summary>
    public TeamInfo[] TeamInfos = new TeamInfo[NumTeams];

    /// <summary>
    /// Seconds left in the match; zero means no running clock, so the HUD hides the timer and Tick
    /// skips the countdown.
    /// </summary>
    public float GameTimeRemainingSeconds = 0.0f;
    /// <summary>
    /// MHelpers.Seconds value at the server's last periodic time resend, used to space resends 20
    /// seconds apart.
    /// </summary>
    private float Server_LastSentGameTime = 0.0f;

    public bool WonGame = false;

    public GameTypes GameType;

    /// <summary>
    /// Turns true once a recorded location or rotation message is read; from then on the camera
    /// follows recorded data instead of local input, and spectator transforms are no longer
    /// re-recorded.
    /// </summary>
    public bool Client_PlaybackTransformations = false;
    /// <summary>
    /// Throttles spectator transform recording to one write per 0.025 seconds, so at most about 40
    /// per second.
    /// </summary>
    private float Client_LastWroteTransformationsTime = 0.0f;

    /// <summary>
    /// Vertical offset of the press-start banner: 0 is fully slid in, 400 is the parked position.
    /// RenderHUD moves it 1000 units per second, so at 60 fps each frame shifts it about 16.7 and a
    /// full slide takes 0.4 seconds.
    /// </summary>
    private float PressStartY = 400;

    /// <summary>
    /// Ensures Tick creates only one lens flare, and only after the world has a sky.
    /// </summary>
    private bool CreatedSkyLensFlare = false;

    /// <summary>
    /// Player currently being viewed through SpectatorViewPlayer, or null; a second view-toggle
    /// press calls ToggleView on it instead of picking a new one.
    /// </summary>
    private PlayerBase viewingPlayer = null;

    /// <summary>
    /// Network object ID of the player the spectator camera orbits, or -1 for free flight; it is
    /// cast to ushort for FindFromID.
    /// </summary>
    private int FollowingPlayerID = -1;
    private int ViewThroughEyesPlayerID = -1;
    /// <summary>
    /// Orbit distance behind the followed player, kept between 0 and 10 by the zoom keys and reset
    /// to 2 whenever a new follow starts.
    /// </summary>
    private float FollowPlayerDistance = 2.0f;
    /// <summary>
    /// Last follow ID written to the recording, so a FOLLOW_PLAYER message is written only when the
    /// target changes.
    /// </summary>
    private int PrevFollowingPlayerID = -1;

    /// <summary>
    /// Counts Tick calls since free-flight input last ran. If more than 3 have passed, the mouse
    /// yaw and pitch are re-derived from the current Rotation, so the camera does not snap to stale
    /// mouse angles after following or a pause.
    /// </summary>
    private int NumFramesWithoutInput;

    /// <summary>
    /// Zero or below disables every score-limit win check, since each one tests ScoreLimit &gt; 0
    /// first.
    /// </summary>
    public int ScoreLimit = 0;

    /// <summary>
    /// The light timer color is used while more than 60 seconds remain, and the reddish one from 60
    /// down.
    /// </summary>
    private static uint TimerLightColor;
    private static uint TimerDarkColor;
    private static uint HelpTextColor;

    /// <summary>
    /// Set when a recorded location jumps more than 40 units. The next recorded rotation is then
    /// applied without interpolation and the flag is cleared, so position and facing snap together.
    /// </summary>
    private bool DidCameraJump = false;

    /// <summary>
    /// Makes PostRender start its screen flash only once.
    /// </summary>
    private bool DoneRender = false;

    /// <summary>
    /// Display names for the two playing teams, looked up as TeamNames[team - 1] when a win is
    /// announced.
    /// </summary>
    public static string[] TeamNames = new string[] {"Viper Squad", "Venom Squad"};

    public static string ClassName = "GameState";
    private static bool HasCached = false;
    private static MTexture PressStartBkg;
    private static MTexture PressStartText;
    private static bool initStatics = false;

    /// <summary>
    /// Registers this class with MPrecacher once per process; initStatics guards it, so later
    /// calls, including one from every constructor, do nothing.
    /// </summary>
    public static void Precache()
    {
        if (initStatics == false)
        {
            initStatics = true;
            GameState.HasCached = MPrecacher.Precache(GameState.ClassName, GameState.HasCached);
        }
        return;
    }

    /// <summary>
    /// Sets the precached textures and HUD colors. On non-dedicated builds it also creates the
    /// team-select and main-menu GUIs, then passes the current canvas size to
    /// GameCore.Game.ResolutionChanged.
    /// </summary>
    static GameState()
    {
        GameState.ClassName = "GameState";
        GameState.HasCached = false;
        GameState.PressStartBkg = MPrecacher.PrecacheTexture(GameState.ClassName, "PressStartBkg.dds");
        GameState.PressStartText = MPrecacher.PrecacheTexture(GameState.ClassName, "PressStartText.dds");
        GameState.initStatics = false;
        GameState.TimerLightColor = MHelpers.ColorFromRGBA(255, 255, 255, 170);
        GameState.TimerDarkColor = MHelpers.ColorFromRGBA(240, 20, 5, 170);
        GameState.HelpTextColor = MHelpers.ColorFromRGBA(220, 220, 230, 200);

        if (!MHelpers.IsDedicated())
        {
            Gui_SelectTeam = new GUI_SelectTeam();
            Gui_MainMenu = new GUI_MainMenu();
            GameCore.Game.ResolutionChanged(MCanvas.Width, MCanvas.Height);
        }

        return;
    }

    /// <summary>
    /// True while either shared GUI window is visible; needs the GUIs that only non-dedicated
    /// builds create.
    /// </summary>
    public static bool HasAnyGUIOpen()
    {
        return Gui_SelectTeam.Window.Visible || Gui_MainMenu.Window.Visible;
    }

    /// <summary>
    /// Playback-only smoothing of follow-distance changes: a received distance is reached over
    /// InterpFollowDistanceTotalTime seconds of unscaled time by adding
    /// InterpFollowDistanceTotalStep in proportion to elapsed time.
    /// </summary>
    private float InterpFollowDistanceTotalTime = 0;
    private float InterpFollowDistanceCurrentTime = 0;
    private float InterpFollowDistanceTotalStep = 0;
    private bool InterpFollowDistance = false;

    /// <summary>
    /// Constructs the match actor and makes it the static Instance; it is hidden, unselectable, not
    /// exported and a ghost object.
    /// </summary>
    public GameState(MWorld world)
        : base(world)
    {
        Precache();

        m_NetworkSynchOrder = -1;
        Instance = this;
        IsHidden = true;
        Selectable = false;
        GhostObject = true;
        Exportable = false;

        ForceMessageWriting = true;

        // Only a multiplayer server starts with the configured match length; everyone else starts
        // at 0 and so shows no clock until a TIME_REMAINING message arrives.
        if (MyWorld.IsServer && MServer.IsMultiplayer)
        {
            GameTimeRemainingSeconds = MConfigFile.ModuleConfig.GetFloat("ServerMatchLengthSeconds");
        }
        else
        {
            GameTimeRemainingSeconds = 0;
        }

        SetNetworkTickRate(0);

        // Preferences are checked in order CTF, then team, then deathmatch, so CTF wins if both
        // flags are set; each mode uses its own score-limit preference.
        if (GamePrefs.Instance.CTFGame)
        {
            GameType = GameTypes.CTF;
            ScoreLimit = GamePrefs.Instance.CTFScoreLimit;
        }
        else if (GamePrefs.Instance.TeamGame)
        {
            GameType = GameTypes.TEAM_DEATHMATCH;
            ScoreLimit = GamePrefs.Instance.TeamScoreLimit;
        }
        else
        {
            GameType = GameTypes.DEATHMATCH;
            ScoreLimit = GamePrefs.Instance.DeathmatchScorelimit;
        }
    }

    /// <summary>
    /// Each message type is followed by exactly the payload Client_HandleSpawnMessage reads for it:
    /// a float, a byte and an int. GameType travels as one byte, so its enum values must fit in
    /// 0..255.
    /// </summary>
    public override void Server_MakeSpawnMessages()
    {
        // for the pregame timer and stats
        WriteMessageType(MSGID_GAMESTATE_TIME_REMAINING, MNetworkActor.PACKET_SPAWN);
        WriteFloat(GameTimeRemainingSeconds, MNetworkActor.PACKET_SPAWN);
        WriteMessageType(MSGID_GAMESTATE_GAMETYPE, MNetworkActor.PACKET_SPAWN);
        WriteChar((byte)GameType, MNetworkActor.PACKET_SPAWN);
        WriteMessageType(MSGID_GAMESTATE_SCORELIMIT, MNetworkActor.PACKET_SPAWN);
        WriteInt(ScoreLimit, MNetworkActor.PACKET_SPAWN);
    }

    /// <summary>
    /// Writes into this client's own spawn packet, so the joiner gets current scores, time, type,
    /// limit and the won flag together with the spawn. It sends one TEAM_SCORE message for each
    /// team index 0 to NumTeams-1, three with NumTeams = 3. WON_GAME carries no payload and is sent
    /// only once the match is over.
    /// </summary>
    public override MNetworkActorPackets Server_MakeOnJoinSynchMessages(MNetworkClient client)
    {
        // send everything in Server_MakeSpawnMessages
        // then get(forced) the client's spawn packets and put it there
        // so the client receives it in the same packet as the spawn message(s).

        MNetworkActorPackets packets = client.GetOrCreateNetworkActorPackets(this);

        for (int i = 0; i < NumTeams; i++)
        {
            WriteMessageType(packets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MSGID_GAMESTATE_TEAM_SCORE);
            WriteInt(packets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), i);
            WriteInt(packets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), TeamInfos[i].Score);
        }

        WriteMessageType(packets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MSGID_GAMESTATE_TIME_REMAINING);
		WriteFloat(packets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), GameTimeRemainingSeconds); 
        WriteMessageType(packets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MSGID_GAMESTATE_GAMETYPE);
        WriteChar(packets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), (byte)GameType);

        WriteMessageType(packets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MSGID_GAMESTATE_SCORELIMIT);
        WriteInt(packets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), ScoreLimit);

        if (WonGame)
        {
            WriteMessageType(packets.GetMessagePacket(MNetworkActor.PACKET_SPAWN), MSGID_GAMESTATE_WON_GAME);
        }

        return packets;
    }

    /// <summary>
    /// Ignores the spectator team, adds Amount, then broadcasts the new total rather than the
    /// delta, so clients assign instead of accumulate. Example: score 4 plus 1 sends 5. ForTeam
    /// must be a valid TeamInfos index.
    /// </summary>
    public void Server_AddTeamPoints(int ForTeam, int Amount)
    {
        if (ForTeam == TeamInfo.TEAM_NUM_SPECTATOR)
            return;

        TeamInfos[ForTeam].Score += Amount;
        WriteMessageType(MSGID_GAMESTATE_TEAM_SCORE);
        WriteInt(ForTeam);
        WriteInt(TeamInfos[ForTeam].Score);
    }

    /// <summary>
    /// A recorded position more than 40 units from the current one snaps immediately and flags the
    /// jump for the next rotation. Smaller moves interpolate toward the predicted location over the
    /// given time, or are set directly when interpolation is off.
    /// </summary>
    public override void Client_ReadLocation(MReadPacketBuffer packetBuffer, bool DoInterpolation, float InterpolationTime)
    {
        MVector newLocation = ReadVector(packetBuffer);

        if ((newLocation - Location).Length() > 40)
        {
            Location = newLocation;
            DidCameraJump = true;
        }
        else
        {
            if (DoInterpolation)
                Client_InterpolateLocation(Client_GetPredictedLocation(newLocation), InterpolationTime * GetInterpolationFactor());
            else
                Location = newLocation;
        }
        return;
    }

    // Tick messages are only read on clients.
    public override void Client_HandleTickMessage(byte message, MReadPacketBuffer packetBuffer)
    {
        switch (message)
        {
            // The team index is range-checked before use, so an out-of-range team from the packet
            // is read and discarded.
            case MSGID_GAMESTATE_TEAM_SCORE:
                {
                    int team = ReadInt(packetBuffer);
                    int score = ReadInt(packetBuffer);
                    if (team >= 0 && team < TeamInfos.Length)
                        TeamInfos[team].Score = score;
                }
                break;

            // Interpolation time scales with playback speed: factor = SpeedScale × 2.5, capped at
            // 1. Example: SpeedScale 0.2 gives 0.5 and about 0.168 seconds, while any SpeedScale
            // of 0.4 or more gives the full 0.33684212.
            case MSGTYPE_RECORDED_LOCATION:
                {
                    Client_PlaybackTransformations = true;
                    float speedscale = MHelpers.SpeedScale * 2.5f;
                    if (speedscale > 1)
                        speedscale = 1;
                    Client_ReadLocation(packetBuffer, true, 0.33684212f * speedscale);
                }
                break;
            case MSGTYPE_RECORDED_ROTATION:
                {
                    Client_PlaybackTransformations = true;
                    float speedscale = MHelpers.SpeedScale * 2.5f;
                    if (speedscale > 1)
                        speedscale = 1;
                    // Interpolates only when the preceding location did not jump, then clears the
                    // flag so only one rotation is snapped per jump.
                    Client_ReadRotation(packetBuffer, !DidCameraJump, 0.33684212f * speedscale);
                    DidCameraJump = false;
                }
                break;

            // Starting a follow during playback always resets the distance to 2, matching what the
            // recording side does when it starts a follow.
            case MSGID_GAMESTATE_PLAYBACK_FOLLOW_PLAYER:
                {
                    FollowingPlayerID = ReadInt(packetBuffer);
                    FollowPlayerDistance = 2.0f;
                }
                break;
            // The recorded network ID may no longer resolve; a null lookup leaves viewingPlayer
            // null and does nothing else.
            case MSGID_GAMESTATE_PLAYBACK_VIEW_PLAYER:
                {
                    viewingPlayer = (PlayerBase)FindFromID(ReadNetworkActorID(packetBuffer));
                    if (viewingPlayer != null)
                        viewingPlayer.SpectatorViewPlayer();
                }
                break;
            // Undoes the view on the local avatar rather than on viewingPlayer, and only when that
            // avatar is a Player.
            case MSGID_GAMESTATE_PLAYBACK_UNVIEW_PLAYER:
                {
                    if (GameCore.Game.LocalAvatar != null && GameCore.Game.LocalAvatar is Player)
                        ((PlayerBase)GameCore.Game.LocalAvatar).SpectatorUnviewPlayer();
                }
                break;
            case MSGID_GAMESTATE_PLAYBACK_SPEED_SCALE:
                {
                    MHelpers.SpeedScale = ReadFloat(packetBuffer);
                }
                break;
            // Stores the change still to cover rather than the target; UpdateSpectatorCam spreads
            // it over 0.25 seconds. Example: distance 2 and 2.4 received gives a step of 0.4.
            case MSGID_GAMESTATE_PLAYBACK_VIEW_PLAYER_DISTANCE:
                {
                    float distance = ReadFloat(packetBuffer);

                    InterpFollowDistanceTotalStep = distance - FollowPlayerDistance;
                    InterpFollowDistance = true;
                    InterpFollowDistanceTotalTime = .25f;
                    InterpFollowDistanceCurrentTime = 0;
                }
                break;

            case MSGID_GAMESTATE_TIME_REMAINING:
                GameTimeRemainingSeconds = ReadFloat(packetBuffer);
                break;

            case MSGID_GAMESTATE_WON_GAME:
                WonGame = true;
                break;

            case MSGID_GAMESTATE_PLAYBACK_TOGGLE_PLAYER_VIEW:
                {
                    viewingPlayer = (PlayerBase)FindFromID(ReadNetworkActorID(packetBuffer));
                    if (viewingPlayer != null)
                        viewingPlayer.ToggleView();
                }
                break;

            case MSGID_GAMESTATE_SCORELIMIT:
                {
                    ScoreLimit = ReadInt(packetBuffer);
                }
                break;

            // On a client Server_BeginGame only clears WonGame, since its message write is guarded
            // by MyWorld.IsServer.
            case MSGID_GAMESTATE_BEGIN_GAME:
                {
                    Server_BeginGame();
                }
                break;

            default:
                base.Client_HandleTickMessage(message, packetBuffer);
                break;
        }
    }

    // This function is called when this actor spawns on a client.
    public override void Client_HandleSpawnMessage(byte message, MReadPacketBuffer packetBuffer)
    {
        switch (message)
        {
            case MSGID_GAMESTATE_TEAM_SCORE:
                {
                    int team = ReadInt(packetBuffer);
                    int score = ReadInt(packetBuffer);
                    if (team >= 0 && team < TeamInfos.Length)
                        TeamInfos[team].Score = score;
                }
                break;

            case MSGID_GAMESTATE_TIME_REMAINING:
                GameTimeRemainingSeconds = ReadFloat(packetBuffer);
                break;

            case MSGID_GAMESTATE_WON_GAME:
                WonGame = true;
                break;

            case MSGID_GAMESTATE_GAMETYPE:
                GameType = (GameTypes)ReadChar(packetBuffer);
                break;

            case MSGID_GAMESTATE_SCORELIMIT:
                {
                    ScoreLimit = ReadInt(packetBuffer);
                }
                break;

            default:
                base.Client_HandleSpawnMessage(message, packetBuffer);
                break;
        }
    }

    // Event is called when the actor is disposed.
    protected override void DisposeResources()
    {
        Instance = null;

        if (!MyWorld.IsUnloading)
            MyWorld.UnLoad();

        base.DisposeResources();
    }

    /// <summary>
    /// Counts entries of PlayerBase.Players whose Team equals ForTeam; a team number with no
    /// players gives 0.
    /// </summary>
    public int GetNumPlayersOnTeam(int ForTeam)
    {
        int result = 0;

        foreach (PlayerBase P in PlayerBase.Players)
        {
            if (P.Team == ForTeam)
                result++;
        }

        return result;
    }

    /// <summary>
    /// Picks the playing team with the fewest players. Ties go to the lower team number because the
    /// comparison is strict. Example: counts 3 and 3 pick the first team, and 4 and 2 pick the
    /// second.
    /// </summary>
    public int GetTeamForBalancing()
    {
        int[] teamCounts = new int[NumTeams];

        for (int i = TeamInfo.TEAM_NUM_FIRSTTEAM; i < NumTeams; ++i)
            teamCounts[i] = GetNumPlayersOnTeam(i);

        int result = TeamInfo.TEAM_NUM_FIRSTTEAM;
        int lowest = 10000;

        for (int i = TeamInfo.TEAM_NUM_FIRSTTEAM; i < NumTeams; i++)
        {
            if (teamCounts[i] < lowest)
            {
                result = i;
                lowest = teamCounts[i];
            }
        }

        return result;
    }

    /// <summary>
    /// No bounds check: ForTeam must index TeamInfos.
    /// </summary>
    public int GetTeamScore(int ForTeam)
    {
        return TeamInfos[ForTeam].Score;
    }

    /// <summary>
    /// Draws nothing without players, and hands deathmatch to DrawScores. Team layout is on a
    /// 1024-wide canvas: columnSize = (1024 - 850 - 40) / 2 = 67, so the tables start at x 67 and
    /// 532 and the second ends at 957. Only the first two playing teams are drawn.
    /// </summary>
    public void DrawTeamScores(Player forPlayer)
    {
        if (PlayerBase.Players.Count == 0)
            return;

        MCanvas.TextCenteredf(GameFonts.HUDFont4, MHelpers.FullBrightColor, 512, 730, "Score Limit: " + ScoreLimit.ToString());

        if (Instance.GameType == GameTypes.DEATHMATCH)
        {
            DrawScores(forPlayer);
            return;
        }

        int tableXGap = 40;
        int tableXSize = 425;
        int columnSize = (1024 - (tableXSize * 2) - tableXGap) / 2;
        int firstTeamTableX = columnSize;

        int secondTeamTableX = firstTeamTableX + tableXSize + tableXGap;
        int teamTableY = 240;
        DrawScoresForTeam(TeamInfo.TEAM_NUM_FIRSTTEAM, forPlayer, firstTeamTableX, teamTableY, tableXSize);
        DrawScoresForTeam(TeamInfo.TEAM_NUM_FIRSTTEAM + 1, forPlayer, secondTeamTableX, teamTableY, tableXSize);
    }

    /// <summary>
    /// Draws the team logo, the team score centered above the table, a header row, then one row per
    /// member 24 units apart. With a 425-wide table, Player sits at TableX, Score at +185, Kills at
    /// +265 and Deaths at +345. The rank number counts this team's players in list order, not by
    /// score.
    /// </summary>
    public void DrawScoresForTeam(int Team, Player localPlayer, int TableX, int TableY, int TableWidth)
    {
        int rowY = TableY + 40;

        uint bkgColor = MHelpers.ColorFromRGBA(255, 255, 255, 255);
        uint teamTextColor = MHelpers.ColorFromRGBA(255, 255, 255, 255);

        MTexture SquadLogoTex = Gui_SelectTeam.ViperSquadLogo;

        if (Team == TeamInfo.TEAM_NUM_FIRSTTEAM + 1)
        {
            SquadLogoTex = Gui_SelectTeam.VenomSquadLogo;
        }

        int backStripX = TableX + (TableWidth - SquadLogoTex.Width) / 2;
        int backStripY = TableY - SquadLogoTex.Height - 60;
        backStripX -= 10;

        // The two logos are drawn at slightly different heights, 28 and 23 units below backStripY.
        if (Team == TeamInfo.TEAM_NUM_FIRSTTEAM)
        {
            MCanvas.Box(bkgColor, backStripX, backStripY + 28, SquadLogoTex.Width, SquadLogoTex.Height, SquadLogoTex);
        }
        else
        {
            MCanvas.Box(bkgColor, backStripX, backStripY + 23, SquadLogoTex.Width, SquadLogoTex.Height, SquadLogoTex);
        }

        // The trailing space is included when measuring, so the centering accounts for it.
        string numTeamsDisplay = GetTeamScore(Team).ToString() + " ";
        float numTeamsLength = 0;
        float numTeamsHeight = 0;

        MCanvas.GetTextSize(GameFonts.HUDFont5, numTeamsDisplay, ref numTeamsLength, ref numTeamsHeight);

        int numAliensX = TableX + (TableWidth - (int)numTeamsLength) / 2 - 10;
        int numAliensY = TableY - (int)numTeamsHeight + 10;

        MCanvas.Textf(GameFonts.HUDFont11, teamTextColor, numAliensX, numAliensY, numTeamsDisplay);
        int headerFont = GameFonts.HUDFont9;
        int rowFont = GameFonts.HUDFont10;

        int row1Width = 80;
        int row2Width = 80;
        int row3Width = 80;

        int row4Width = TableWidth - (row1Width + row2Width + row3Width);

        int row0X = TableX;
        int row1X = row0X + row4Width;
        int row2X = row1X + row1Width;
        int row3X = row2X + row2Width;

        uint headerTextColor = MHelpers.ColorFromRGBA(180, 180, 205, 255);
        MCanvas.Textf(headerFont, headerTextColor, row0X, rowY, "Player");
        MCanvas.Textf(headerFont, headerTextColor, row1X, rowY, "Score");
        MCanvas.Textf(headerFont, headerTextColor, row2X, rowY, "Kills");
        MCanvas.Textf(headerFont, headerTextColor, row3X, rowY, "Deaths");

        rowY += 40;

        int playerNumberRank = 1;

        foreach (PlayerBase ThePlayer in PlayerBase.Players)
        {
            if (ThePlayer.Team != Team)
                continue;

            uint color = MHelpers.ColorFromRGBA(170, 170, 170, 255);

            if (ThePlayer == localPlayer)
                color = MHelpers.ColorFromRGBA(225, 225, 225, 255);

            MCanvas.Textf(rowFont, color, row0X - 30, rowY, playerNumberRank.ToString() + ". " + GetPlayerName(ThePlayer));

            MCanvas.Textf(rowFont, color, row1X + 5, rowY, ThePlayer.Score.ToString());
            MCanvas.Textf(rowFont, color, row2X + 5, rowY, ThePlayer.Kills.ToString());
            MCanvas.Textf(rowFont, color, row3X + 5, rowY, ThePlayer.Deaths.ToString());

            playerNumberRank++;

            rowY += 24;
        }
    }

    /// <summary>
    /// Names longer than 17 characters become their first 14 plus "...", which is 17 again; a
    /// 17-character name is kept whole. Example: a 20-character name shows as 14 characters and
    /// "...".
    /// </summary>
    private string GetPlayerName(PlayerBase ThePlayer)
    {
        string DisplayName = ThePlayer.PlayerName;
        if (DisplayName.Length > 17)
            DisplayName = ThePlayer.PlayerName.Substring(0, 14) + "...";

        return DisplayName;
    }

    /// <summary>
    /// Single deathmatch table, 500 units wide, centered on the 1024 canvas at x 262, with columns
    /// at 262, 522, 602 and 682. Ranks follow PlayerBase.Players order and the local player's row
    /// is brighter.
    /// </summary>
    public void DrawScores(Player forPlayer)
    {
        if (PlayerBase.Players.Count == 0)
            return;

        const int TableY = 200;

        uint color = MHelpers.ColorFromRGBA(200, 200, 255, 255);
        MCanvas.TextCenteredf(GameFonts.HUDFont5, color, 512, TableY, "Deathmatch");

        int scoreTableY = TableY + 40;

        int headerFont = GameFonts.HUDFont9;
        int rowFont = GameFonts.HUDFont10;

        int scorePlayerColumn1 = 260;
        int scorePlayerColumn2 = 80;
        int scorePlayerColumn3 = 80;
        int scorePlayerColumn4 = 80;

        int scorePlayerColumnTotal = scorePlayerColumn1 + scorePlayerColumn2 + scorePlayerColumn3 + scorePlayerColumn4;
        int scorePlayerColumnX = (1024 - scorePlayerColumnTotal) / 2;

        int firstColumnX = scorePlayerColumnX;
        int secondColumnX = scorePlayerColumnX + scorePlayerColumn1;
        int thirdColumnX = secondColumnX + scorePlayerColumn2;
        int fourthColumnX = thirdColumnX + scorePlayerColumn3;

        uint headerTextColor = MHelpers.ColorFromRGBA(180, 180, 205, 255);
        MCanvas.Textf(headerFont, headerTextColor, firstColumnX, scoreTableY, "Player");
        MCanvas.Textf(headerFont, headerTextColor, secondColumnX, scoreTableY, "Score");
        MCanvas.Textf(headerFont, headerTextColor, thirdColumnX, scoreTableY, "Kills");
        MCanvas.Textf(headerFont, headerTextColor, fourthColumnX, scoreTableY, "Deaths");

        scoreTableY += 30;

        int playerNumberRank = 1;

        foreach (PlayerBase ThePlayer in PlayerBase.Players)
        {
            uint playerColor = MHelpers.ColorFromRGBA(170, 170, 170, 255);

            if (ThePlayer == forPlayer)
                playerColor = MHelpers.ColorFromRGBA(225, 225, 225, 255);

            MCanvas.Textf(rowFont, playerColor, firstColumnX - 25, scoreTableY, playerNumberRank.ToString() + ". " + GetPlayerName(ThePlayer));
            MCanvas.Textf(rowFont, playerColor, secondColumnX + 5, scoreTableY, ThePlayer.Score.ToString());
            MCanvas.Textf(rowFont, playerColor, thirdColumnX + 5, scoreTableY, ThePlayer.Kills.ToString());
            MCanvas.Textf(rowFont, playerColor, fourthColumnX + 5, scoreTableY, ThePlayer.Deaths.ToString());

            playerNumberRank++;

            scoreTableY += 24;
        }
    }

    /// <summary>
    /// On the first render in the game app only, starts a screen color flash from black; DoneRender
    /// keeps it from repeating.
    /// </summary>
    public override void PostRender(MCamera camera)
    {
        if (!DoneRender && MHelpers.IsGameApp())
        {
            DoneRender = true;
            Player.screenColorFlash.FlashScreenColor(0, 0, 0, 255, 0, 3, false);
        }
    }

    /// <summary>
    /// Skipped outside the game app or with the HUD disabled. While a GUI is open it only slides
    /// the banner background back down. Otherwise it draws the clock. Only when there is no local
    /// avatar, meaning the viewer is spectating, does it draw scores, the banner and mouse-over
    /// info, using texture stage 0 state that it saves and later restores.
    /// </summary>
    public void RenderHUD()
    {
        if (!MHelpers.IsGameApp() || GamePrefs.Instance.displayHUD == false)
            return;

        if (HasAnyGUIOpen())
        {
            if (PressStartY < 400)
            {
                PressStartY += MHelpers.DeltaTime * 1000;
                
                MCanvas.Box(MHelpers.FullBrightColor, -2, 630 + (int)PressStartY, 1026, 128, PressStartBkg);
            }
            
            return;
        }

        if (GameTimeRemainingSeconds > 0)
        {
            // The cast truncates: 59.7 seconds shows as 59 in the reddish color.
            if (GameTimeRemainingSeconds > 60)
                MCanvas.TextCenteredf(GameFonts.HUDFont2, TimerLightColor, 512, 750, ConvertToTime((int)GameTimeRemainingSeconds));
            else
                MCanvas.TextCenteredf(GameFonts.HUDFont2, TimerDarkColor, 512, 750, ConvertToTime((int)GameTimeRemainingSeconds));
        }

        // Returning here skips the sampler changes and the flash render as well.
        if (GameCore.Game.LocalAvatar != null)
            return;

        //Save current states

        SSFilterType magFilterState = MRenderWrap.GetSS(0, SamplerStateType.MagFilter);
        // Stage 0 filter and address states are captured so the restore below puts back whatever
        // later draws expect.
        SSFilterType minFilterState = MRenderWrap.GetSS(0, SamplerStateType.MinFilter);
        SSFilterType mipFilterState = MRenderWrap.GetSS(0, SamplerStateType.MipFilter);

        SSFilterType addressuState = MRenderWrap.GetSS(0, SamplerStateType.AddressU);
        SSFilterType addressvState = MRenderWrap.GetSS(0, SamplerStateType.AddressV);

        // Set new filters
        MRenderWrap.SetSS(0, SamplerStateType.MipFilter, SSFilterType.Disabled);
        // Linear filtering with clamped addressing and no mips for the 2D HUD boxes and text.
        MRenderWrap.SetSS(0, SamplerStateType.MagFilter, SSFilterType.Linear);
        MRenderWrap.SetSS(0, SamplerStateType.MinFilter, SSFilterType.Linear);

        MRenderWrap.SetSS(0, SamplerStateType.AddressU, SSFilterType.Clamp);
        MRenderWrap.SetSS(0, SamplerStateType.AddressV, SSFilterType.Clamp);

        // Render HUD components
        if (MHelpers.IsPlayback() == false)
        {
            DrawTeamScores(null);

            if (!WonGame)
            {
                // Slides the banner in at 1000 units per second until the offset reaches 0, and
                // stops showing it once the match is won.
                PressStartY -= MHelpers.DeltaTime * 1000;
                if (PressStartY < 0)
                    PressStartY = 0;
                MCanvas.Box(MHelpers.FullBrightColor, -2, 630 + (int)PressStartY, 1026, 128, PressStartBkg);
                MCanvas.Box(MHelpers.FullBrightColor, 304, 655 + (int)PressStartY, 409, 60, PressStartText);
            }
        }

        // Mouse-over info is left out while the camera is replaying recorded transforms.
        if (!Client_PlaybackTransformations)
        {
            PlayerBase Mouseover = GetMouseOverPlayer();
            if (Mouseover != null)
                Mouseover.DrawMouseOverInfo(this);
        }

        // Restore old filter states
        MRenderWrap.SetSS(0, SamplerStateType.MagFilter, magFilterState);
        MRenderWrap.SetSS(0, SamplerStateType.MinFilter, minFilterState);
        MRenderWrap.SetSS(0, SamplerStateType.MipFilter, mipFilterState);

        // Restore old address states
        MRenderWrap.SetSS(0, SamplerStateType.AddressU, addressuState);
        MRenderWrap.SetSS(0, SamplerStateType.AddressV, addressvState);

        Player.screenColorFlash.RenderFlash();
    }

    /// <summary>
    /// Splits whole seconds into zero-padded minutes and seconds with a trailing space. Example:
    /// 125 gives "02 : 05 ". Minutes are not capped, so 6000 gives "100 : 00 ".
    /// </summary>
    public static string ConvertToTime(int seconds)
    {
        string temp;
        int minutes = seconds / 60;
        int remainder = seconds % 60;
        temp = minutes.ToString("00") + " : " + remainder.ToString("00") + " ";

        return temp;
    }

    // To be called on client, while spectating from recordings.
    public void UpdateSpectatorCam(MCamera camera)
    {
        if (FollowingPlayerID != -1)
        {
            PlayerBase FollowingPlayer = (PlayerBase)MNetworkActor.FindFromID((ushort)FollowingPlayerID);
            if (FollowingPlayer == null)
            {
                FollowingPlayerID = -1;
                return;
            }
            else
            {
                if (!Client_PlaybackTransformations)
                {
                    // Input
                    if (GameCore.HasAnyGUIopen() == false)
                    {
                        // Mouse angles are only refreshed while no GUI is open, so with a GUI up
                        // the orbit keeps its last direction.
                        prevYaw = MInput.mouseYaw;
                        prevPitch = MInput.mousePitch;

                        if (Input.ControlJustPressed(GameInput.KEY_ZOOM_IN))
                        {
                            // Zoom in moves 0.2 closer and stops at 0; zoom out moves 0.4 away and
                            // stops at 10. Each change is recorded as the new absolute distance.
                            FollowPlayerDistance -= .2f;
                            if (FollowPlayerDistance < 0)
                                FollowPlayerDistance = 0;

                            if (MHelpers.IsRecording() && GamePrefs.Instance.RecordSpectator)
                            {
                                MMessagePacket messagePacket = GetClientRecordingPacket();
                                WriteMessageType(messagePacket, MSGID_GAMESTATE_PLAYBACK_VIEW_PLAYER_DISTANCE);
                                WriteFloat(messagePacket, FollowPlayerDistance);
                            }
                        }
                        else if (Input.ControlJustPressed(GameInput.KEY_ZOOM_OUT))
                        {
                            FollowPlayerDistance += .4f;
                            if (FollowPlayerDistance > 10)
                                FollowPlayerDistance = 10;

                            if (MHelpers.IsRecording() && GamePrefs.Instance.RecordSpectator)
                            {
                                MMessagePacket messagePacket = GetClientRecordingPacket();
                                WriteMessageType(messagePacket, MSGID_GAMESTATE_PLAYBACK_VIEW_PLAYER_DISTANCE);
                                WriteFloat(messagePacket, FollowPlayerDistance);
                            }
                        }
                    }

                    MVector dir = MVector.MakeDirection(prevYaw, prevPitch, 0);

                    MVector offset = FollowingPlayer.Location + MHelpers.VectorUp * .6f;

                    Location = offset + dir * FollowPlayerDistance;
                    Rotation = MMatrix.LookTowards((offset - Location).Normalized());
                }
                else
                {
                    // To smooth the changes to follow distance; we don't want to jump around too much
                    if (InterpFollowDistance)
                    {
                        // Elapsed real time is used, so the smoothing runs at the same pace
                        // whatever the playback speed.
                        float deltaTime = MHelpers.UnscaledDeltaTime;
                        InterpFollowDistanceCurrentTime += deltaTime; // advance current time
                        if (InterpFollowDistanceCurrentTime >= InterpFollowDistanceTotalTime)
                        {
                            InterpFollowDistance = false;
                            // On the last step, dt is trimmed to what is left so the total added
                            // equals the step exactly. Example: step 0.4 over 0.25 s with 0.1 s
                            // frames adds 0.16, 0.16, then 0.08 at a trimmed 0.05.
                            deltaTime -= (InterpFollowDistanceCurrentTime - InterpFollowDistanceTotalTime);
                        }

                        // calculate current regression
                        FollowPlayerDistance += InterpFollowDistanceTotalStep * (deltaTime / InterpFollowDistanceTotalTime);
                    }

                    MVector offset = FollowingPlayer.Location + MHelpers.VectorUp * .6f;
                    // Positions the camera behind the follow point along the recorded rotation
                    // instead of mouse angles.
                    Location = offset + (Rotation.GetDir() * -FollowPlayerDistance);
                }
            }
        }

        MCameraHandler.UpdateDestView(Location, Rotation, 0, 90);
        MCameraHandler.ApplyCameraValues();
        camera.SetForRendering();

        CheckSpectatorControlPresses();
    }

    /// <summary>
    /// Mouse yaw and pitch captured in UpdateSpectatorCam for the follow orbit direction.
    /// </summary>
    private float prevYaw, prevPitch;

    /// <summary>
    /// On non-dedicated builds it runs spectator input and movement when there is no local avatar
    /// and no recorded camera, then the base tick, playback physics and spectator recording;
    /// dedicated builds only run the base tick. Afterwards, in the game app until the match is won,
    /// it counts the clock down and checks time and score-limit wins on the server.
    /// </summary>
    public override void Tick()
    {
        if (!MHelpers.IsDedicated())
        {
            // rely on the GameState being created after the world's sky.
            // if we don't do this check, each new player spawned will make another lens flare
            if (!CreatedSkyLensFlare && MSkyController.HasSky(MyWorld))
            {
                CreatedSkyLensFlare = true;
                new LensFlare(MyWorld, MHelpers.NullVector, 1.0f, -1, true);
            }

            NumFramesWithoutInput++;

            // spectator cam update
            if (MHelpers.IsGameApp())
            {
                if (!(GameCore.Game.LocalAvatar != null))
                {
                    if (!Client_PlaybackTransformations)
                    {
                        // On the first tick, places the spectator at the spectating spawn
                        // orientation if its translation is non-zero, else at the first spawn
                        // point, else at (0,1,0). Mouse angles are synced to the new facing so
                        // free flight starts from it.
                        if (HasTicked == false)
                        {
                            // if the player is level (is looking at the horizon) and is near a spawn, set them to the closest
                            if (PlayerSpawnPoint.PlayerSpawnPoints.Count > 0)
                            {
                                MMatrix Orientation = PlayerSpawnPoint.GetSpectatingSpawnPoint();
                                if (Orientation.m3.Length() > 0)
                                {
                                    Location = Orientation.m3;
                                    Rotation = Orientation.GetRotationMatrix();
                                }
                                else // else give them the location/rotation of the first playerSpawnPoint
                                {
                                    Location = ((PlayerSpawnPoint)PlayerSpawnPoint.PlayerSpawnPoints[0]).Location;
                                    Rotation = ((PlayerSpawnPoint)PlayerSpawnPoint.PlayerSpawnPoints[0]).Rotation;
                                }

                                MVector shouldLookTowards = Rotation.GetDir();
                                MInput.mouseYaw = MHelpers.GetYawFromDir(shouldLookTowards);
                                MInput.mousePitch = MHelpers.GetPitchFromDir(shouldLookTowards);

                            }
                            else // else set a reasonable location
                            {
                                Location.Set(0, 1, 0);
                            }

                            MCameraHandler.UpdateDestView(Location, Rotation, 0, 90);
                            MCameraHandler.ApplyCameraValues();
                            MCameraHandler.GetCamera().SetForRendering();
                        }

                        // Input related activators
                        if (!GameCore.HasAnyGUIopen())
                        {
                            // Joining returns at once, skipping base.Tick, recording and the
                            // countdown for this frame. Deathmatch joins directly with the
                            // spectator team number; team modes open team selection.
                            if (!GameCore.HasAnyGUIopen() && Input.ControlJustPressed(GameInput.KEY_PSI_PUSH) && !WonGame)
                            {
                                Velocity.Set(0, 0, 0);

                                if (Instance.GameType == GameTypes.DEATHMATCH)
                                {
                                    GameCore.Game.JoinGame(TeamInfo.TEAM_NUM_SPECTATOR);
                                    return;
                                }
                                else
                                {
                                    Gui_SelectTeam.Show();
                                    return;
                                }
                            }
                            else if (Input.ControlJustPressed(GameInput.KEY_CROUCH))
                            {
                                //Toggle the PhysX simulation.
                                if (MNxPhysics.SimulationStopped == false)
                                {
                                    MGUIConsole.ExecuteCommand("stopphysx");
                                    MHelpers.Printf("PhysX Update Disabled");
                                }
                                else
                                {
                                    MGUIConsole.ExecuteCommand("startphysx");
                                    MHelpers.Printf("PhysX Update Enabled");
                                }
                            }

                            // The first press views the player under the crosshair, which must be
                            // a Player. Later presses call ToggleView on that same player. Each
                            // action is recorded so playback repeats it.
                            if (Input.ControlJustPressed(GameInput.KEY_VIEWTOGGLE))
                            {
                                if (viewingPlayer == null)
                                {
                                    PlayerBase player = GetMouseOverPlayer();
                                    if (player != null && player is Player)
                                    {
                                        viewingPlayer = player;

                                        player.SpectatorViewPlayer();

                                        if (MHelpers.IsRecording() && GamePrefs.Instance.RecordSpectator && !Client_PlaybackTransformations)
                                        {
                                            MMessagePacket messagePacket = GetClientRecordingPacket();
                                            WriteMessageType(messagePacket, MSGID_GAMESTATE_PLAYBACK_VIEW_PLAYER);
                                            WriteNetworkActorID(messagePacket, player.objectID);
                                        }
                                    }
                                }
                                else
                                {
                                    if (MHelpers.IsRecording() && GamePrefs.Instance.RecordSpectator && !Client_PlaybackTransformations)
                                    {
                                        MMessagePacket messagePacket = GetClientRecordingPacket();
                                        WriteMessageType(messagePacket, MSGID_GAMESTATE_PLAYBACK_TOGGLE_PLAYER_VIEW);
                                        WriteNetworkActorID(messagePacket, viewingPlayer.objectID);
                                    }
                                    viewingPlayer.ToggleView();
                                }
                            }
                            // Secondary Fire returns you to normal free-camera mode, if you were previously following some player
                            if (Input.ControlJustPressed(GameInput.KEY_ALTFIRE) && FollowingPlayerID != -1)
                            {
                                //Sets camera to where it was the last frame before before following the player.
                                MVector shouldLookTowards = Rotation.GetDir();
                                MInput.mouseYaw = MHelpers.GetYawFromDir(shouldLookTowards);
                                MInput.mousePitch = MHelpers.GetPitchFromDir(shouldLookTowards);

                                FollowingPlayerID = -1;
                            }
                            // Starts following the player under the crosshair at distance 2 and
                            // drops any through-eyes view.
                            if (Input.ControlJustPressed(GameInput.KEY_ACTIVATE))
                            {
                                PlayerBase player = GetMouseOverPlayer();
                                if (player != null)
                                {
                                    // Start Following Players Through Eyes 
                                    viewingPlayer = null;
                                    FollowingPlayerID = player.objectID;
                                    FollowPlayerDistance = 2;
                                }
                            }
                            // View next player
                            if (Input.ControlJustPressed(GameInput.KEY_FIRE) && PlayerBase.Players.Count > 0)
                            {
                                if (FollowingPlayerID == -1)
                                {
                                    FollowingPlayerID = PlayerBase.Players[0].objectID;
                                }
                                else
                                {
                                    PlayerBase Following = (PlayerBase)MNetworkActor.FindFromID((ushort)FollowingPlayerID);
                                    if (Following == null)
                                    {
                                        FollowingPlayerID = PlayerBase.Players[0].objectID;
                                    }
                                    else
                                    {
                                        int followIdx = PlayerBase.Players.IndexOf(Following);

                                        followIdx = followIdx < PlayerBase.Players.Count - 1 ? followIdx + 1 : 0;

                                        FollowingPlayerID = PlayerBase.Players[followIdx].objectID;
                                    }
                                }
                                FollowPlayerDistance = 2;
                            }

                            //walk input
                            bool hasInput = false;
                            MVector forward = new MVector();
                            // Free-flight movement only happens when not following a player.
                            if (FollowingPlayerID == -1)
                            {
                                if (NumFramesWithoutInput > 3)
                                {
                                    MVector shouldLookTowards = Rotation.GetDir();
                                    MInput.mouseYaw = MHelpers.GetYawFromDir(shouldLookTowards);
                                    MInput.mousePitch = MHelpers.GetPitchFromDir(shouldLookTowards);
                                }
                                NumFramesWithoutInput = 0;

                                Rotation = MMatrix.LookTowards(MVector.MakeDirection(MInput.mouseYaw, MInput.mousePitch, 0));

                                if (Input.ControlDown(GameInput.KEY_STRAFE_LEFT))
                                {
                                    hasInput = true;
                                    // Strafing adds half the right vector, and y is cleared only
                                    // at that moment, so vertical motion comes just from walking
                                    // forward or back.
                                    forward += .5f * -Rotation.GetRight();
                                    forward.y = 0;
                                }
                                else if (Input.ControlDown(GameInput.KEY_STRAFE_RIGHT))
                                {
                                    hasInput = true;
                                    forward += .5f * Rotation.GetRight();
                                    forward.y = 0;
                                }

                                if (Input.ControlDown(GameInput.KEY_WALK_FORWARD))
                                {
                                    forward += Rotation.GetDir();
                                    hasInput = true;
                                }
                                else if (Input.ControlDown(GameInput.KEY_WALK_BACKWARD))
                                {
                                    forward -= Rotation.GetDir();
                                    hasInput = true;
                                }
                            }

                            // Speeds are 7 units per second with fly-slowly, 40 with fly-quickly
                            // and 35 otherwise; with no input the spectator stops.
                            if (!hasInput)
                            {
                                Velocity.Set(0, 0, 0);
                            }
                            else if (Input.ControlDown(GameInput.KEY_SPECTATOR_FLY_SLOWLY))
                                Velocity = forward * 7;
                            else if (Input.ControlDown(GameInput.KEY_SPECTATOR_FLY_QUICKLY))
                                Velocity = forward * 40;
                            else
                                Velocity = forward * 35;
                        }
                    }
                }
            }

            // In playback without recorded transforms, the base tick's movement is undone and
            // physics re-run with unscaled delta time. The free camera therefore moves at real
            // speed even when playback is slowed or paused at SpeedScale 0, and DeltaTime is put
            // back afterwards.
            MVector oldVelocity = new MVector(Velocity);
            MVector oldLocation = new MVector(Location);

            base.Tick();

            if (MHelpers.IsPlayback() && !Client_PlaybackTransformations)
            {
                Velocity = oldVelocity;
                Location = oldLocation;
                float cachedDT = MHelpers.DeltaTime;
                MHelpers.DeltaTime = MHelpers.UnscaledDeltaTime;

                MyWorld.RunPhysics(this);

                MHelpers.DeltaTime = cachedDT;
            }

            // Writes location and the facing direction vector, not the full matrix, at most every
            // 0.025 seconds, plus the follow ID only when it changed since the last write.
            if (MHelpers.IsRecording() && GamePrefs.Instance.RecordSpectator && !Client_PlaybackTransformations)
            {
                if (MHelpers.Seconds - Client_LastWroteTransformationsTime > 0.025f)
                {
                    Client_LastWroteTransformationsTime = MHelpers.Seconds;

                    MMessagePacket messagePacket = GetClientRecordingPacket();

                    WriteMessageType(messagePacket, MSGTYPE_RECORDED_LOCATION);
                    WriteVector(messagePacket, Location);

                    WriteMessageType(messagePacket, MSGTYPE_RECORDED_ROTATION);
                    WriteVector(messagePacket, Rotation.GetDir());

                    if (FollowingPlayerID != PrevFollowingPlayerID)
                    {
                        PrevFollowingPlayerID = FollowingPlayerID;

                        WriteMessageType(messagePacket, MSGID_GAMESTATE_PLAYBACK_FOLLOW_PLAYER);
                        WriteInt(messagePacket, FollowingPlayerID);
                    }

                }
            }
        }
        else
        {
            base.Tick();
        }

        // A time win fires only on the tick when the countdown crosses below zero, so a match that
        // starts at 0 never ends by time. The server decides the winner; clients just clamp to 0.
        if (MHelpers.IsGameApp() && WonGame == false)
        {
            if (GameTimeRemainingSeconds > 0)
            {
                GameTimeRemainingSeconds -= MHelpers.DeltaTime;
                if (GameTimeRemainingSeconds < 0)
                {
                    GameTimeRemainingSeconds = 0;
                    if (MyWorld.IsServer)
                    {
                        if (Instance.GameType != GameTypes.DEATHMATCH)
                            Server_WinGameForHighestTeam();
                        else
                            Server_WinGameDM();
                    }
                }
            }

            if (MyWorld.IsServer)
            {
                if (GameTimeRemainingSeconds > 0)
                {
                    // Resends the remaining time every 20 seconds of MHelpers.Seconds so client
                    // clocks, which count down on their own, are corrected.
                    if ((MHelpers.Seconds - Server_LastSentGameTime) > 20) // send an update every 20 seconds to keep clients synchronized.
                    {
                        Server_LastSentGameTime = MHelpers.Seconds;

                        WriteMessageType(MSGID_GAMESTATE_TIME_REMAINING);
                        WriteFloat(GameTimeRemainingSeconds);
                    }
                }
                else
                {
                    // Score-limit wins are checked only while no time remains, which includes
                    // matches with no timer. Team deathmatch tests team numbers 1 to NumTeams-1 in
                    // order and stops at the first to reach the limit. Deathmatch uses the
                    // top-ranked player. CTF has no check here.
                    if (Instance.GameType == GameTypes.TEAM_DEATHMATCH)
                    {
                        for (int i = 1; i < NumTeams; i++)
                        {
                            if (ScoreLimit > 0 && TeamInfos[i].Score >= ScoreLimit)
                            {
                                Server_WinGame(i);
                                return;
                            }
                        }
                    }
                    else if (Instance.GameType != GameTypes.CTF)
                    {
                        // DeathMatch
                        PlayerBase HighestRankedPlayer = PlayerBase.GetTopRankedPlayer(TeamInfo.TEAM_NUM_SPECTATOR);
                        if (ScoreLimit > 0 && HighestRankedPlayer != null && HighestRankedPlayer.Score >= ScoreLimit)
                        {
                            Server_WinGameDM();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Picks the highest-scoring playing team. A score equal to the current best marks a tie with
    /// the spectator team number, and a later strictly higher score replaces it. Example: 5 and 5
    /// is a tie; 5 and 7 gives the second team.
    /// </summary>
    public void Server_WinGameForHighestTeam()
    {
        int highestTeamScore = -1;
        int highestTeamIdx = 0;

        for (int i = TeamInfo.TEAM_NUM_FIRSTTEAM; i < NumTeams; i++)
        {
            if (TeamInfos[i].Score > highestTeamScore)
            {
                highestTeamScore = TeamInfos[i].Score;
                highestTeamIdx = i;
            }
            else if (TeamInfos[i].Score == highestTeamScore)
            {
                highestTeamScore = TeamInfos[i].Score;
                highestTeamIdx = TeamInfo.TEAM_NUM_SPECTATOR;
            }
        }

        Server_WinGame(highestTeamIdx);
    }

    /// <summary>
    /// Runs only on the server and only once per match. It announces the winner and that team's top
    /// player, or a tie, and clears every player's avatar. It then sets and broadcasts WonGame and
    /// starts a 20-second end-of-game timer.
    /// </summary>
    public void Server_WinGame(int WinningTeam)
    {
        // Winning Team will = 0 in the case of the tie.
        if (!MyWorld.IsServer || WonGame)
            return;

        if (WinningTeam != TeamInfo.TEAM_NUM_SPECTATOR)
        {
            // Team numbers map to TeamNames by subtracting one, so WinningTeam must be 1 or 2
            // here.
            MServer.SendGameMessage(null, TeamNames[WinningTeam - 1] + " won the game!");
            PlayerBase MostValuablePlayer = PlayerBase.GetTopRankedPlayer(WinningTeam);
            if (MostValuablePlayer != null)
                MServer.SendGameMessage(null, "Top ranked player on " + TeamNames[WinningTeam - 1] + " was " + MostValuablePlayer.PlayerName + ", with a Score of " + MostValuablePlayer.Score + "!");
        }
        else
            MServer.SendGameMessage(null, "Game was tied.");

        foreach (PlayerBase P in PlayerBase.Players)
        {
            P.ClearAvatar();
        }

        WonGame = true;
        WriteMessageType(MSGID_GAMESTATE_WON_GAME);
        GameCore.Game.Server_EndGameTimer = 20;
    }

    /// <summary>
    /// Deathmatch version: the top-ranked player overall wins. A null result is announced as a tie,
    /// and the shutdown steps match Server_WinGame.
    /// </summary>
    public void Server_WinGameDM()
    {
        if (!MyWorld.IsServer || WonGame)
            return;

        PlayerBase MostValuablePlayer = PlayerBase.GetTopRankedPlayer(TeamInfo.TEAM_NUM_SPECTATOR);
        if (MostValuablePlayer != null)
            MServer.SendGameMessage(null, MostValuablePlayer.PlayerName + " won the game!");
        else
            MServer.SendGameMessage(null, "Game was tied.");

        foreach (PlayerBase P in PlayerBase.Players)
        {
            P.ClearAvatar();
        }

        WonGame = true;
        WriteMessageType(MSGID_GAMESTATE_WON_GAME);
        GameCore.Game.Server_EndGameTimer = 20;
    }

    /// <summary>
    /// Reopens play by clearing WonGame, and broadcasts BEGIN_GAME only on the server so clients
    /// clear theirs too.
    /// </summary>
    public void Server_BeginGame()
    {
        WonGame = false;

        if (MyWorld.IsServer)
        {
            WriteMessageType(MSGID_GAMESTATE_BEGIN_GAME);
        }
    }

    /// <summary>
    /// Casts a 20-unit ray from the camera along its facing and returns the hit only if it is a
    /// PlayerBase, otherwise null.
    /// </summary>
    private PlayerBase GetMouseOverPlayer()
    {
        MVector start = Location;

        MCollisionInfo Cinfo = new MCollisionInfo();
        if (MyWorld.CollisionCheckRay(null, start, start + Rotation.GetDir() * 20,
                            MCheckType.Project, Cinfo))
        {
            if (Cinfo.touched != null && Cinfo.touched is PlayerBase)
                return (PlayerBase)Cinfo.touched;
        }

        return null;
    }

    /// <summary>
    /// Only records an UNVIEW_PLAYER message; it changes no view state itself and does nothing
    /// unless recording spectator input live.
    /// </summary>
    public void SpectatorUniewPlayer()
    {
        if (MHelpers.IsRecording() && GamePrefs.Instance.RecordSpectator && !Client_PlaybackTransformations)
        {
            MMessagePacket messagePacket = GetClientRecordingPacket();
            WriteMessageType(messagePacket, MSGID_GAMESTATE_PLAYBACK_UNVIEW_PLAYER);
        }
    }

    /// <summary>
    /// Activate leaves any through-eyes view on the local avatar. In live playback, reload and
    /// grenade lower or raise SpeedScale by 1.6 per real second within 0.05 to 20, the mine key
    /// resets it to 1 and show-scores pauses at 0. Each change is recorded.
    /// </summary>
    public void CheckSpectatorControlPresses()
    {
        // Check for stop watching player access
        if (Input.ControlJustPressed(GameInput.KEY_ACTIVATE))
        {
            if (GameCore.Game.LocalAvatar != null && GameCore.Game.LocalAvatar is PlayerBase)
            {
                ((PlayerBase)GameCore.Game.LocalAvatar).SpectatorUnviewPlayer();
                viewingPlayer = null;
            }
        }

        if (MHelpers.IsPlayback() && !Client_PlaybackTransformations)
        {
            if (Input.ControlDown(GameInput.KEY_RELOAD))
            {
                float SpeedScale = MHelpers.SpeedScale;

                SpeedScale -= 1.6f * MHelpers.UnscaledDeltaTime;
                if (SpeedScale < .05f)
                    SpeedScale = .05f;

                MHelpers.SpeedScale = SpeedScale;

                if (MHelpers.IsRecording() && GamePrefs.Instance.RecordSpectator)
                {
                    MMessagePacket messagePacket = GetClientRecordingPacket();
                    WriteMessageType(messagePacket, MSGID_GAMESTATE_PLAYBACK_SPEED_SCALE);
                    WriteFloat(messagePacket, MHelpers.SpeedScale);
                }
            }
            if (Input.ControlDown(GameInput.KEY_THROW_GRENADE))
            {
                float SpeedScale = MHelpers.SpeedScale;

                SpeedScale += 1.6f * MHelpers.UnscaledDeltaTime;
                if (SpeedScale > 20.0f)
                    SpeedScale = 20.0f;

                MHelpers.SpeedScale = SpeedScale;

                if (MHelpers.IsRecording() && GamePrefs.Instance.RecordSpectator)
                {
                    MMessagePacket messagePacket = GetClientRecordingPacket();
                    WriteMessageType(messagePacket, MSGID_GAMESTATE_PLAYBACK_SPEED_SCALE);
                    WriteFloat(messagePacket, MHelpers.SpeedScale);
                }
            }
            if (Input.ControlJustPressed(GameInput.KEY_THROW_PROXMINE))
            {
                float SpeedScale = 1.0f;

                MHelpers.SpeedScale = SpeedScale;

                if (MHelpers.IsRecording() && GamePrefs.Instance.RecordSpectator)
                {
                    MMessagePacket messagePacket = GetClientRecordingPacket();
                    WriteMessageType(messagePacket, MSGID_GAMESTATE_PLAYBACK_SPEED_SCALE);
                    WriteFloat(messagePacket, MHelpers.SpeedScale);
                }
            }
            if (Input.ControlJustPressed(GameInput.KEY_VIEWTOGGLE))
            {
                if (viewingPlayer == null)
                {
                    PlayerBase player = GetMouseOverPlayer();
                    if (player != null && player is Player)
                    {
                        viewingPlayer = player;
                        player.SpectatorViewPlayer();
                        if (MHelpers.IsRecording() && GamePrefs.Instance.RecordSpectator && !Client_PlaybackTransformations)
                        {
                            MMessagePacket messagePacket = GetClientRecordingPacket();
                            WriteMessageType(messagePacket, MSGID_GAMESTATE_PLAYBACK_VIEW_PLAYER);
                            WriteNetworkActorID(messagePacket, player.objectID);
                        }
                    }
                }
                else
                {
                    if (MHelpers.IsRecording() && GamePrefs.Instance.RecordSpectator && !Client_PlaybackTransformations)
                    {
                        MMessagePacket messagePacket = GetClientRecordingPacket();
                        WriteMessageType(messagePacket, MSGID_GAMESTATE_PLAYBACK_TOGGLE_PLAYER_VIEW);
                        WriteNetworkActorID(messagePacket, viewingPlayer.objectID);
                    }
                    viewingPlayer.ToggleView();
                }
            }
            if (Input.ControlJustPressed(GameInput.KEY_SHOW_SCORES))
            {
                // Pausing sets the scale to 0, and only the other speed keys bring it back above
                // zero.
                MHelpers.SpeedScale = 0.0f;
            }
        }
    }

    /// <summary>
    /// CTF counts as a team game, so team-only code paths apply to it too.
    /// </summary>
    public bool IsTeamGame()
    {
        return GameType == GameTypes.TEAM_DEATHMATCH || IsCTFGame();
    }

    public bool IsCTFGame()
    {
        return GameType == GameTypes.CTF;
    }

    /// <summary>
    /// Does nothing when the team-select GUI was never created; otherwise it clears the main menu's
    /// note that team selection was showing, then hides the window.
    /// </summary>
    public static void HideTeamSelect()
    {
        if (Gui_SelectTeam != null)
        {
            Gui_MainMenu.wasShowingSelectTeam = false;
            Gui_SelectTeam.MakeHidden();
        }
    }
}
