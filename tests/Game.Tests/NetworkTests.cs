using System.Linq;
using CellFactor;
using ScriptingSystem;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Job 39 and what rests on it: this process joins a server of a second host process over the
    /// loopback address, through the game's own menus, and plays through the network.
    /// </summary>
    public class NetworkTests
    {
        static readonly int Port = HostProcess.FreePort();

        static HostProcess Server(string map, params string[] settings)
        {
            HostProcess server = new HostProcess(map, settings.Concat(new[] { "Main:DefaultServerPort=" + Port, "Module:StartMapMultiplayer=1" }).ToArray(), "CF_StartMap=Arena.xml");
            Assert.True(server.WaitFor("Player has entered the game"), server.Output);
            return server;
        }

        static void Join(GameRun run)
        {
            run.SetMain("DefaultServerPort", Port.ToString());
            run.SetMain("PlayerName", "Client");
            run.Start();
            Assert.Null(MGUIDialog.HostClick("GUI_MainMenu", "NewGameButton"));
            run.Frames(30);
            Assert.Null(MGUIDialog.HostClick("GUI_NewGame", "mguiButton1"));
            Assert.True(run.Until(() => GameCore.Game.LocalAvatar is Player), run.Output);
        }

        static T[] All<T>()
        {
            return GameCore.Game.LoadedWorld.MActors.OfType<T>().ToArray();
        }

        // Floor, spawn points for both teams, a truck turned to -x 3 m in front of team 1's, a box
        // 3 m and a barrel 5 m in front of team 2's.
        const string TruckMap = "<World><Actor Class=\"PlayerSpawnPoint\" Location=\"0 0 10\" Team=\"1\" />"
            + "<Actor Class=\"PlayerSpawnPoint\" Location=\"40 0 10\" Team=\"2\" />"
            + "<Actor Class=\"NetRigidBody\" Location=\"40 0.5 13\" />"
            + "<Actor Class=\"OilBarrel\" Location=\"40 0.5 15\" />"
            + "<Actor Class=\"MultiShapeActor\" Location=\"0 -0.75 0\" Kinematic=\"true\" "
            + "ShapesData=\"Type: BoxShape 1,0,0,0,0,1,0,0,0,0,1,0,0,0,0,1 100,1,100 Mass=1|\" />"
            + "<Actor Class=\"CFTruck\" Location=\"0 0.3 13\" Rotation=\"0 -90 0\" /></World>";

        [Fact]
        public void AClientJoinsThroughJoinServerAndSeesTheServerActorsThroughItsHandlers()
        {
            using (HostProcess server = Server(TruckMap, "Module:TeamGame=1", "Module:ServerMatchLengthSeconds=300"))
            using (GameRun run = new GameRun("Arena.xml", TruckMap))
            {
                Join(run);
                Assert.True(server.WaitFor("Client connected."), server.Output);
                Player me = (Player)GameCore.Game.LocalAvatar;
                Assert.True(run.Until(() => All<Player>().Length == 2));
                Player host = All<Player>().Single(p => p != me);
                Assert.Equal("Player", host.PlayerName);
                Assert.Equal(1, host.Team);
                Assert.Equal(2, me.Team);
                GameState state = GameState.Instance;
                Assert.InRange(state.GameTimeRemainingSeconds, 250, 300);

                // The host shoots the truck in front of it: its rifle's ammo and the truck's health.
                CFTruck truck = All<CFTruck>().Single();
                Assert.True((truck.Rotation.m2 - new MVector(-1, 0, 0)).Length() < 0.01f, truck.Rotation.m2.ToString());
                Weapon rifle = host.CurrentWeapon;
                int ammo = rifle.GetAmmo(), health = truck.GetHealth();
                server.Send("press Fire");
                Assert.True(run.Until(() => rifle.GetAmmo() < ammo && truck.GetHealth() < health), rifle.GetAmmo() + " " + truck.GetHealth());
                server.Send("release Fire");

                // It crouches, then boards the truck: the seat on the client's copy.
                server.Send("press Crouch");
                Assert.True(run.Until(() => host.IsCrouched));
                server.Send("release Crouch");
                server.Send("press ACTIVATE");
                Assert.True(run.Until(() => truck.GetSeatOfPawn(host) != null));

                // The client's own keys act on the server: its shots knock the box away and hurt the
                // barrel behind it, Suicide kills it.
                OilBarrel barrel = All<OilBarrel>().Single();
                NetRigidBody box = All<NetRigidBody>().Single();
                MInput.HostPress("Fire");
                Assert.True(run.Until(() => barrel.GetHealth() < 20 && box.Location.z > 20), barrel.GetHealth() + " " + box.Location);
                MInput.HostRelease("Fire");
                MInput.HostPress("Suicide");
                Assert.True(run.Until(() => me.Deaths == 1), server.Output);
                Assert.Equal(-1, me.Score);
                Assert.Contains("Client died.", server.Output);

                // Fire respawns it after the delay; its new rifle launches a grenade: the alt ammo.
                Assert.True(run.Until(() =>
                {
                    MInput.HostRelease("Fire");
                    run.Frames(1);
                    MInput.HostPress("Fire");
                    return !me.IsDead() && me.CurrentWeapon != null;
                }, 15));
                MInput.HostRelease("Fire");
                int alt = me.CurrentWeapon.GetTotalAltAmmo();
                MInput.HostPress("AltFire");
                Assert.True(run.Until(() => me.CurrentWeapon.GetTotalAltAmmo() < alt));
            }
        }

        static void TeamChat(HostProcess server, string text)
        {
            server.Send("press TeamChat");
            server.Send("release TeamChat");
            server.Send("chat " + text);
        }

        [Fact]
        public void ChatTeamChatAndKickReachTheJoinedPlayer()
        {
            using (HostProcess server = Server(GameRun.Map(), "Module:TeamGame=1"))
            using (GameRun run = new GameRun("Arena.xml", GameRun.Map()))
            {
                Join(run);
                Player me = (Player)GameCore.Game.LocalAvatar;
                MClient.Say("hello all");
                Assert.True(server.WaitFor("Client: hello all"), server.Output);

                // The host's team chat stays on its team, the other one, then reaches the client
                // once it has switched to the host's team.
                TeamChat(server, "go left");
                Assert.True(server.WaitFor("(Team) Player: go left"), server.Output);
                MClient.Say("/switchteam");
                Assert.True(run.Until(() => me.Team == 1), run.Output);
                TeamChat(server, "hold here");
                Assert.True(run.Until(() => run.Output.Contains("(Team) Player: hold here")), run.Output);
                Assert.DoesNotContain("go left", run.Output);

                // An admin kicks it: the client loses the server and its menu comes back.
                server.Send("chat /login admin");
                server.Send("chat /kick Client");
                Assert.True(run.Until(() => !MClient.IsConnected && GameState.Gui_MainMenu.Visible), run.Output);
                Assert.True(server.WaitFor("Client left."), server.Output);
            }
        }

        [Fact]
        public void JoinLanGameListsAServerBegunThroughBeginHostAndJoinsIt()
        {
            using (HostProcess server = new HostProcess(GameRun.Map(), new[] { "Main:DefaultServerPort=" + Port, "Module:EnableBroadcasting=1" }))
            using (GameRun run = new GameRun("Arena.xml", GameRun.Map()))
            {
                server.Send("click GUI_MainMenu NewGameButton");
                server.Send("wait 30");
                server.Send("set GUI_NewGame MapsList Arena");
                server.Send("click GUI_NewGame mguiButton2");
                Assert.True(server.WaitFor("Player has entered the game"), server.Output);
                run.SetMain("DefaultServerPort", Port.ToString());
                run.SetModule("EnableBroadcasting", "1");
                run.Start();
                Assert.Null(MGUIDialog.HostClick("GUI_MainMenu", "NewGameButton"));
                Assert.True(run.Until(() => MGUIDialog.HostSet("GUI_NewGame", "ServerList", "Server: Arena") == null));
                Assert.Null(MGUIDialog.HostClick("GUI_NewGame", "mguiButton4"));
                Assert.True(run.Until(() => GameCore.Game.LocalAvatar is Player), run.Output);
                Assert.True(server.WaitFor("Player connected."), server.Output);
            }
        }

        [Fact]
        public void ARecordedGameIsListedAndReplays()
        {
            using (HostProcess server = Server(GameRun.Map()))
            using (GameRun run = new GameRun("Arena.xml", GameRun.Map()))
            {
                run.SetMain("RecordGame", "1");
                Join(run);
                Player host = All<Player>().Single(p => p != GameCore.Game.LocalAvatar);
                MVector start = new MVector(host.Location);
                server.Send("press WALK_BACKWARDS");
                Assert.True(run.Until(() => (host.Location - start).Length() > 2));
                MVector end = new MVector(host.Location);

                // A new start lists the recording and Begin Game replays it.
                run.Start();
                Assert.Null(MGUIDialog.HostClick("GUI_MainMenu", "NewGameButton"));
                run.Frames(30);
                string name = System.IO.Path.GetFileNameWithoutExtension(System.IO.Directory.GetFiles(System.IO.Path.Combine(run.Folder, "Media", "Game", "Recordings")).Single());
                Assert.Null(MGUIDialog.HostSet("GUI_NewGame", "MapsList", name + " [Game Recording]"));
                Assert.Null(MGUIDialog.HostClick("GUI_NewGame", "mguiButton3"));
                Assert.True(run.Until(() => MHelpers.IsPlayback() && All<Player>().Length == 2));
                // The host walks as it did, to where it was when the recording stopped.
                host = All<Player>().Single(p => p.PlayerName == "Player");
                Assert.True((host.Location - end).Length() > 1);
                Assert.True(run.Until(() => (host.Location - end).Length() < 0.1f));
                Assert.Null(GameCore.Game.LocalAvatar);
                Assert.True(run.Until(() => !MHelpers.IsPlayback() && GameState.Gui_MainMenu.Visible));
            }
        }

        // Team one's stand behind its spawn, team two's 10 ahead; team two spawns on team one's stand.
        const string CtfMap = "<World><Actor Class=\"PlayerSpawnPoint\" Location=\"0 0 10\" Team=\"1\" MyCTFTeam=\"1\" />"
            + "<Actor Class=\"PlayerSpawnPoint\" Location=\"0 0 6\" Team=\"2\" MyCTFTeam=\"2\" />"
            + "<Actor Class=\"CTF_FlagPoint\" Location=\"0 0 6\" MyTeam=\"1\" />"
            + "<Actor Class=\"CTF_FlagPoint\" Location=\"0 0 20\" MyTeam=\"2\" /></World>";

        static bool HoldUntil(GameRun run, string control, System.Func<bool> done)
        {
            MInput.HostPress(control);
            for (int i = 0; i < 200 && !done(); i++)
                run.Frames(1);
            MInput.HostRelease(control);
            return done();
        }

        [Fact]
        public void CtfCaptureWaitsForTheOwnFlagWhichAJoinedEnemyCarriesAway()
        {
            using (GameRun run = new GameRun("Arena.xml", CtfMap))
            {
                run.SetMain("DefaultServerPort", Port.ToString());
                run.SetModule("StartMapMultiplayer", "1");
                run.SetModule("CTFGame", "1");
                run.Start("CF_StartMap=Arena.xml");
                using (HostProcess client = new HostProcess(CtfMap, new[] { "Main:DefaultServerPort=" + Port, "Main:PlayerName=Client" }))
                {
                    client.Send("click GUI_MainMenu NewGameButton");
                    client.Send("wait 30");
                    client.Send("click GUI_NewGame mguiButton1");
                    Player me = (Player)GameCore.Game.LocalAvatar;
                    CTF_Flag own = CTF_Flag.CTF_Flags.Single(f => f.Team == 1), enemy = CTF_Flag.CTF_Flags.Single(f => f.Team == 2);
                    // The client's player spawns on our stand, takes our flag and walks off with it.
                    Assert.True(run.Until(() => own.Owner is Player && own.Owner != me, 20), run.Output);
                    client.Send("press WALK_BACKWARDS");
                    Assert.True(run.Until(() => own.Location.z < -4));
                    client.Send("release WALK_BACKWARDS");

                    // We take theirs to our stand: no capture while ours is away.
                    Assert.True(HoldUntil(run, "WALK_FORWARDS", () => enemy.Owner == me));
                    Assert.True(HoldUntil(run, "WALK_BACKWARDS", () => me.Location.z < 6.5f));
                    run.Frames(10);
                    Assert.Same(me, enemy.Owner);
                    Assert.Equal(0, GameState.Instance.TeamInfos[1].Score);

                    // It dies and drops ours, which goes home 25 s later: then the capture.
                    client.Send("press Suicide");
                    Assert.True(run.Until(() => !own.HasOwner()));
                    run.Frames(25 * 30 - 20);
                    Assert.False(own.IsAtHome);
                    run.Frames(20);
                    Assert.True(own.IsAtHome);
                    Assert.Contains("Viper Flag Returned!", run.Output);
                    run.Frames(5);
                    Assert.Equal(1, GameState.Instance.TeamInfos[1].Score);
                    Assert.Equal(5, me.Score);
                }
            }
        }
    }
}
