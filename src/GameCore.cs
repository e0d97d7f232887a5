/*
 * Drives one game session as the engine's LogicCore: the engine calls its overrides to tick the
 * application and the world, run the render passes, load and unload maps, and handle network
 * clients and console commands. The constructor stores the instance in the static Game field,
 * Initialize sets physics timing, and the first TickApplication call runs FirstTick, which sets up
 * collision groups and loads the start map or plays the intro video. LoadMap unloads and reloads
 * the single reused MWorld, the engine then calls WorldLoaded, and the next TickWorld does the
 * once-per-map setup. That setup includes spawning bots and registering the host's own client. The
 * initStatics counter, HasTickedWorld and the static breakables queue are shared across these
 * calls, so their order matters. FrameRender picks one of four outputs each frame: the editor
 * view, a full-screen video, the loading screen, or the world with its HUD, console and cursor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using ScriptingSystem;
using CellFactor;

public partial class GameCore : LogicCore
{
    /// <summary>
    /// Outdoor and indoor ambient colors handed out by the two GetAmbientColor overloads; the
    /// indoor one applies only where the loaded world reports the location as indoors.
    /// </summary>
    private static uint ambientColor = MHelpers.ColorFromRGBA(244, 195, 150, 255);
    private static uint indoorAmbientColor = MHelpers.ColorFromRGBA(90, 90, 90, 255);

    /// <summary>
    /// Threshold for ReachedFXActorLimit, which uses a strict greater-than: 1900 physics actors is
    /// still under the limit and 1901 reaches it.
    /// </summary>
    public const int MaxNxActorsFx = 1900;
    /// <summary>
    /// Cast to ushort when LoadMap sets up server broadcasting, so it must stay within 0 to 65535.
    /// </summary>
    public const int BroadcastingPort = 27232;
    public static uint GetAmbientColor()
    {
        return ambientColor;
    }

    /// <summary>
    /// Goes through the static Game instance, so it can only be called while a GameCore exists;
    /// ShutDown sets Game to null.
    /// </summary>
    public static uint GetAmbientColor(MVector location)
    {
        if (Game.LoadedWorld.IsIndoors(location))
            return indoorAmbientColor;
        return ambientColor;
    }

    /// <summary>
    /// Compares the physics engine's current actor count with MaxNxActorsFx and returns true only
    /// when the count is above it.
    /// </summary>
    public static bool ReachedFXActorLimit()
    {
        return MNxPhysics.GetNumActors() > MaxNxActorsFx;
    }

    /// <summary>
    /// Holds BreakableObject entries that wait to respawn. WorldLoaded and UnloadWorld clear it,
    /// and RespawnBreakableObjects removes entries as it respawns them, at most 25 per pass.
    /// </summary>
    public static ArrayList m_BreakablesQueue = new ArrayList();
    // used to multiple the force by
    public static float ForceMultiplier = 3.00f;
    /// <summary>
    /// Replaces ForceMultiplier in Initialize when PhysX is enabled, so the effective multiplier
    /// goes from 3.0 to 3.5.
    /// </summary>
    public static float PhysXForceMultiplier = 3.50f;
    public static int MaxNumberOfObjectsAffectedByExplosions = 100;

    // idle counters
    public static float RigidBodyObjectSleepLinearVelocity = 0.79312503f;
    /// <summary>
    /// Static thresholds for rigid bodies; they apply to whatever reads them at the time, so
    /// changing them at run time affects objects that are already live.
    /// </summary>
    public static float RigidBodyObjectSleepAngularVelocity = 0.6909f;

    public static float NetRigidBodySleepLinearVelocity = 0.45000002f;
    public static float NetRigidBodySleepAngularVelocity = 0.39200002f;

    // actor groups
    public const int GROUP_DYNAMICS = 0;
    public const int GROUP_STATICS = 1;
    /// <summary>
    /// Group 2 is paired with statics for pose contact events in FirstTick, and group 3 is paired
    /// with groups 4 and 5; groups 0 and 1 are paired for trigger-on-enter.
    /// </summary>
    public const int GROUP_DYNAMICS_CONTACT_REPORT_DYNAMIC = 2;
    public const int GROUP_DYNAMICS_NO_CONTACT_REPORT = 3;

    public const int GAME_TEXT_DEVELOPER = 0;

    // client messages
    public const byte MSGID_CLIENTDATA_JOIN_TEAM = 1;
    /// <summary>
    /// Message IDs share one byte space that Server_ProcessClientMessage switches on, so each value
    /// must stay distinct; each sender writes its payload in the same order the matching case reads
    /// it back.
    /// </summary>
    public const byte MSGID_CLIENTDATA_MOUSE_DELTA_VALUES = 2;
    public const byte MSGID_CLIENTDATA_TEAM_CHAT = 151;
    public const byte MSGID_CLIENTPLAYER_TRANSFORMATION = 152;
    public const byte MSGID_CLIENTPLAYER_ELEVATOR = 153;

    public static bool DidntDrawMouseOverText = false;

    /// <summary>
    /// Works only in the game app and only on names of two or more characters. The whole name is
    /// lowercased before the replace, so "Models\Crate.XML" becomes "models\crate.reb"; a name with
    /// no ".xml" is still lowercased.
    /// </summary>
    public static void AdjustModelFileName(ref string fileName)
    {
        if (MHelpers.IsGameApp() && fileName.Length > 1)
        {
            fileName = fileName.ToLower().Replace(".xml", ".reb");
        }
    }

    // ---------------------------------------------------------------------------------------------------
    // PRECACHING
    public static string ClassName = "GameCore";
    /// <summary>
    /// Passed into MPrecacher.Precache and replaced with its result, so repeated Precache calls
    /// carry the cached state forward.
    /// </summary>
    static bool HasCached = false;
    /// <summary>
    /// These static initializers register textures under ClassName. C# runs static field
    /// initializers in textual order, so ClassName must stay declared above them or it would still
    /// be null here.
    /// </summary>
    static MTexture LoadBGTex = MPrecacher.PrecacheTexture(ClassName, "Loading_Bkg.dds");
    static MTexture Text_Loading = MPrecacher.PrecacheTexture(ClassName, "Text_Loading.dds");
    static MTexture Text_Caching = MPrecacher.PrecacheTexture(ClassName, "Text_Caching.dds");
    static MTexture CursorTex = MPrecacher.PrecacheTexture(ClassName, "CFCursor.dds");
    static MTexture CursorDownTex = MPrecacher.PrecacheTexture(ClassName, "CFCursor_p.dds");
    static MTexture PhysXLogo = MPrecacher.PrecacheTexture(ClassName, "PhysXLogo.dds");
    static MTexture KynogonLogo = MPrecacher.PrecacheTexture(ClassName, "Kynogonlogo.dds");
    /// <summary>
    /// Ten loading-bar frames. DrawLoadingScreen indexes them by percent divided by ten, clamped to
    /// the last frame, and RenderConsole reuses the last frame as the playback speed bar.
    /// </summary>
    static MTexture[] LoadingBar = new MTexture[] {
        MPrecacher.PrecacheTexture(ClassName, "LoadingBar1.dds"), 	MPrecacher.PrecacheTexture(ClassName, "LoadingBar2.dds"),
        MPrecacher.PrecacheTexture(ClassName, "LoadingBar3.dds"), 	MPrecacher.PrecacheTexture(ClassName, "LoadingBar4.dds"),
        MPrecacher.PrecacheTexture(ClassName, "LoadingBar5.dds"), 	MPrecacher.PrecacheTexture(ClassName, "LoadingBar6.dds"),
        MPrecacher.PrecacheTexture(ClassName, "LoadingBar7.dds"), 	MPrecacher.PrecacheTexture(ClassName, "LoadingBar8.dds"),
        MPrecacher.PrecacheTexture(ClassName, "LoadingBar9.dds"), 	MPrecacher.PrecacheTexture(ClassName, "LoadingBar10.dds"),
    };

    /// <summary>
    /// Created by PlayVideo and disposed by StopVideo. PlayingVideo and VideoFileName are set and
    /// cleared together with it.
    /// </summary>
    static MTexture VideoTex = null;

    static string VideoFileName = "";
    static bool PlayingVideo = false;

    /// <summary>
    /// Can be called more than once: the HasCached value from the previous call is fed back into
    /// MPrecacher.
    /// </summary>
    static public void Precache()
    {
        HasCached = MPrecacher.Precache(ClassName, HasCached);
    }

    // ---------------------------------------------------------------------------------------------------
    public static float MinimumY = -57.0f;

    public static ArrayList GameTexts = MHelpers.ReturnAllLocalizedTexts();
    /// <summary>
    /// The single live instance, set in the constructor and cleared at the end of ShutDown; static
    /// helpers such as GetAmbientColor dereference it.
    /// </summary>
    public static GameCore Game = null;
    /// <summary>
    /// LoadMap resets this to 0, and TickWorld adds the scaled DeltaTime to it only on ticks where
    /// DeltaTime is positive.
    /// </summary>
    public static float TickedWorldTimer = 0;

    /// <summary>
    /// Set by ShutDown before the world is unloaded and disposed; while it is true TickApplication
    /// returns at once, so nothing touches the nulled world.
    /// </summary>
    public bool shuttingDown = false;

    public MActor LocalAvatar
    {
        get { return localAvatar; }
        set { localAvatar = value; }
    }
    MActor localAvatar = null;

    /// <summary>
    /// Staged counter for first-load work. In the game app the first WorldLoaded starts title music
    /// and moves it to 1, and the second initializes MaterialHelper and sets it to 2. From then on
    /// every load does full setup. Outside the game app it jumps from 0 to 2 on the first load.
    /// TickWorld's per-load setup needs a value above 1, and FrameRender's full HUD path needs
    /// exactly 2.
    /// </summary>
    static int initStatics = 0;

    public MWorld LoadedWorld
    {
        get 
        {
            return m_LoadedWorld;
        }
    }
    /// <summary>
    /// One MWorld object is reused for every map: LoadMap reloads into it and UnloadWorld empties
    /// it. ShutDown disposes it and sets it to null.
    /// </summary>
    MWorld m_LoadedWorld = new MWorld();


    /// <summary>
    /// When true, UpdateAppInput calls MHelpers.AddToVideo every tick, and ShutDown calls
    /// MHelpers.StopVideo.
    /// </summary>
    bool StartVideo = false;

    public bool DisplayConsoleDuringVideo = true;

    /// <summary>
    /// RenderConsole clears the chat editing line and the cursor during the first 0.1 seconds after
    /// this time.
    /// </summary>
    float LastShowedChatTime = 0;

    /// <summary>
    /// Per-line state for DrawMouseOverText; each array has three slots, so line indices 0 to 2 are
    /// the only valid ones.
    /// </summary>
    static float[] LastMouseOverTime = new float[] { 0, 0, 0 };
    static float[] LastCursorTime = new float[] { 0, 0, 0 };
    static bool[] ShownCursor = new bool[] { false, false, false };
    static string[] MouseOverText = new string[] { "", "", "" };
    static float[] TimeStep = new float[] { 0.02f, 0.01f, 0.01f };

    /// <summary>
    /// Starts far in the past so the dedicated server's first two-second stats check passes at
    /// once.
    /// </summary>
    float LastDedicatedPrintStatsTime = -1000;

    /// <summary>
    /// HasTicked makes FirstTick run once per process. HasTickedWorld is cleared by WorldLoaded so
    /// TickWorld's setup block runs once per loaded map.
    /// </summary>
    bool HasTicked = false;
    bool HasTickedWorld = false;
    /// <summary>
    /// Set on the first world tick after each load, from absolute seconds rather than the game
    /// clock.
    /// </summary>
    public float LastLoadedWorldTime = -1000000.0f;
    /// <summary>
    /// Server-side countdown in seconds. TickWorld decrements it and restarts the game when it
    /// reaches zero. While it is nonzero, AddPlayer refuses new players.
    /// </summary>
    public float Server_EndGameTimer = 0;

    /// <summary>
    /// The previous resolution, handed to each dialog by ResolutionChanged before being replaced
    /// with the new size.
    /// </summary>
    int LastWidth = 800;
    int LastHeight = 600;

    /// <summary>
    /// Precache runs before Game is assigned, so the textures are registered before anything can
    /// reach this instance through Game.
    /// </summary>
    public GameCore()
    {
        // In the game app the engine's own cursor is turned off, because FrameRender draws its own
        // cursor texture.
        Precache();
        Game = this;
        MInput.LoadInputConfig(MConfigFile.ModuleConfig);
        MGUIConsole.DrawChatLines = false;
        if (MHelpers.IsGameApp())
        {
            MHelpers.SetCursorDrawn(false);
        }

        if (MConfigFile.ModuleConfig.KeyExists("DisplayConsoleDuringVideo"))
            DisplayConsoleDuringVideo = MConfigFile.ModuleConfig.GetBool("DisplayConsoleDuringVideo");
    }

    /// <summary>
    /// The pending physics update is ended before any actor resets, then every actor in the loaded
    /// world gets SimulationReset.
    /// </summary>
    public override void ResetSimulation()
    {
        MNxPhysics.EndNxUpdate();
        foreach (MActor actor in m_LoadedWorld.MActors)
        {
            actor.SimulationReset();
        }
    }

    /// <summary>
    /// The stored address is read back in PostRender for the one-time automatic connect.
    /// </summary>
    public override void Client_ConnectedToServer(string hostAddress)
    {
        MConfigFile.MainConfig.SetString("LastServer", hostAddress);
    }

    /// <summary>
    /// The world is unloaded first. The menu is toggled only when hidden, since toggling a visible
    /// menu would close it.
    /// </summary>
    public override void Client_LostServer()
    {
        UnloadWorld();
        if (!GameState.Gui_MainMenu.Visible)
        {
            GameState.Gui_MainMenu.ToggleMainMenu();
            
        }
    }

    /// <summary>
    /// Sets up input, effects and the world, then physics timing. A client steps at 1/35 s with up
    /// to 2 substeps; a dedicated server steps at 1/60 s with up to 8 substeps. The separate
    /// effects scene exists only off dedicated servers, at 1/32 s.
    /// </summary>
    public override void Initialize()
    {
        GameInput.Initialize();

        FXManager.Instance.Initialize();
        m_LoadedWorld.AutomaticallyPostRenderFXManager = false;
        m_LoadedWorld.DoSetSHStates = false;
        m_LoadedWorld.NewWorld();

        MRenderWrap.DisableLODsAndVisibleRange = true;

        if (!MHelpers.IsDedicated())
        {
            MNxPhysics.SetTiming(1.0f / 35.0f, 2, MNxTimeStepMethod.NU_FIXED);
        }
        else
        {
            MNxPhysics.SetTiming(1.0f / 60.0f, 8, MNxTimeStepMethod.NU_FIXED);
        }

        if (!MHelpers.IsDedicated())
        {
            MNxPhysics.InitializeFxScene();
            MNxPhysics.SetTimingFx(1.0f / 32.0f, 2, MNxTimeStepMethod.NU_FIXED);

        }

        // This must run after ForceMultiplier's initializer, so with PhysX enabled the live
        // multiplier becomes 3.5 instead of 3.0.
        if (MNxPhysics.PhysXEnabled)
        {
            ForceMultiplier = PhysXForceMultiplier;
        }

        // Collision callbacks on rigid bodies are turned off and console toggling is disabled, so
        // UpdateAppInput handles the console key itself.
        NxRigidBody.UseCollisionCallback = false;
        MGUIConsole.AllowConsoleToggling = false;

        if (MHelpers.IsGameApp())
        {
            // One-shot texture sizing: the config flag is cleared before sizing so it runs only on
            // the next start after the flag is set.
            if (MConfigFile.ModuleConfig.KeyExists("ResetTextureSize")
                && MConfigFile.ModuleConfig.GetBool("ResetTextureSize"))
            {
                MConfigFile.ModuleConfig.SetBool("ResetTextureSize", false);
                // The budget is 72.5% of available texture memory, truncated to an int; for
                // example 600 gives 435 and 700 gives 507.
                int vidmeg = (int)(((float)MHelpers.GetAvailableTextureMem())*0.725f);

                int texpercent;
                // Thresholds: 505 or more gives 100 percent, 215 or more gives 50, anything lower
                // gives 25. So 700 → 507 → 100, 600 → 435 → 50, and 200 → 145 → 25.
                if (vidmeg >= 505)
                    texpercent = 100;
                else if (vidmeg >= 215)
                    texpercent = 50;
                else
                    texpercent = 25;

                MRenderWrap.TextureSizePercent = (float)texpercent;
                MConfigFile.MainConfig.SetInt("TextureSizePercent", texpercent);
            }
        }
    }

    /// <summary>
    /// Called by UnloadWorld right after the world's own unload, while the simulation is still held
    /// stopped.
    /// </summary>
    void ResetGameWorldObjects()
    {
        BreakableObject.ResetBreakablePieces();
    }

    /// <summary>
    /// Outside the game app, one begin/end pair is run with the simulation allowed, so both scenes
    /// finish a step before teardown. After that the world is unloaded, disposed and nulled, and
    /// shared managers and the precache are purged. Game is cleared last.
    /// </summary>
    public override void ShutDown()
    {
        if (StartVideo)
        {
            MHelpers.StopVideo();
        }
        if (!MHelpers.IsGameApp())
        {
            MNxPhysics.SimulationStopped = false;
            MNxPhysics.BeginNxUpdate();
            MNxPhysics.BeginFxUpdate();

            MNxPhysics.EndNxUpdate();
            MNxPhysics.EndFxUpdate();
        }


        shuttingDown = true;

        UnloadWorld();
        m_LoadedWorld.Dispose();
        m_LoadedWorld = null;
        FXManager.Instance.ShutDown();

        MaterialHelper.Instance.ShutDown();
        MPrecacher.PurgeTotalCache();

        // After this, static helpers that read Game, such as GetAmbientColor with a location, can
        // no longer be used.
        Game = null;
    }

    /// <summary>
    /// Any earlier video is stopped and disposed first, so only one VideoTex exists at a time; the
    /// video plays once without looping.
    /// </summary>
    public void PlayVideo(string fileName)
    {
        StopVideo();
        PlayingVideo = true;
        VideoTex = new MTexture();
        VideoTex.Load(fileName);
        VideoTex.SetLooping(false);
        VideoTex.PlayVideo();
        VideoFileName = fileName;
    }

    /// <summary>
    /// Returns true only while the texture reports it is still playing. A finished video therefore
    /// counts as not playing even though PlayingVideo stays set until StopVideo is called.
    /// </summary>
    public bool IsPlayingVideo()
    {
        if (PlayingVideo && VideoTex != null && VideoTex.IsPlaying())
            return true;
        return false;
    }

    /// <summary>
    /// Does nothing unless PlayingVideo is set, so it is safe to call repeatedly, as PlayVideo and
    /// UpdateAppInput do.
    /// </summary>
    public void StopVideo()
    {
        if (PlayingVideo)
        {
            if (VideoTex != null)
            {
                VideoTex.StopVideo();
                VideoTex.Dispose();
                VideoTex = null;
            }
            PlayingVideo = false;
            VideoFileName = "";
        }
    }

    /// <summary>
    /// Handles app-level keys once per tick. In the game app, a playing video swallows all input
    /// except the main-menu key, which stops the video. Menu, console and chat keys are handled in
    /// that order, and any open GUI stops the chat keys. Screenshot and video-capture handling
    /// still run in the editor.
    /// </summary>
    void UpdateAppInput()
    {
        if (MHelpers.IsGameApp())
        {
            // Both paths return, so no menu, console, chat or screenshot handling happens while a
            // video plays.
            if (IsPlayingVideo())
            {
                if (Input.ControlJustPressed(GameInput.KEY_TOGGLE_MAIN_MENU))
                {
                    StopVideo();
                    return;
                }
                return;
            }

            // The main-menu key is ignored until the world has actors. It first closes an open
            // chat line; only when no chat line is open does it hide the console and toggle the
            // menu.
            if (Input.ControlJustPressed(GameInput.KEY_TOGGLE_MAIN_MENU) && LoadedWorld.MActors.Count > 0)
            {
                if (MHelpers.IsChatLineVisible())
                {
                    MHelpers.HideChat();
                }
                else
                {
                    if (MGUIConsole.IsConsoleOn())
                        MGUIConsole.Hide();
                    GameState.Gui_MainMenu.ToggleMainMenu();
                }
            }

            // The console key is ignored while the main menu is visible; opening the console
            // closes the chat line first.
            if (Input.ControlJustPressed(GameInput.KEY_TOGGLE_CONSOLE))
            {
                if (!GameState.Gui_MainMenu.Visible)
                {
                    if (MGUIConsole.IsConsoleOn())
                        MGUIConsole.Hide();
                    else
                    {
                        if (MHelpers.IsChatLineVisible())
                        {
                            MHelpers.HideChat();
                        }
                        MGUIConsole.Show();
                    }
                }
            }

            // With the menu, console or any game GUI open, the chat keys are not checked.
            if (HasAnyGUIopen())
                return;

            // Opening chat records the time so RenderConsole can clear the editing line for the
            // next 0.1 s, and it returns before the screenshot check.
            if (!MGUIConsole.IsChatLineOn() && Input.ControlJustPressed(GameInput.KEY_CHAT))
            {
                MHelpers.ShowChat();
                LastShowedChatTime = MHelpers.Seconds;
                return;
            }
            // Team chat opens only for a Player avatar, but the key press returns either way.
            if (!MGUIConsole.IsChatLineOn() && Input.ControlJustPressed(GameInput.KEY_TEAM_CHAT))
            {
                if (LocalAvatar is Player)
                {
                    MHelpers.ShowTeamChatNoSend();
                    LastShowedChatTime = MHelpers.Seconds;
                }
                return;
            }
        }

        // ControlDown rather than ControlJustPressed, so a screenshot is taken on every tick the
        // key is held.
        if (Input.ControlDown(GameInput.KEY_TAKE_SCREENSHOT))
        {
            if (MHelpers.IsGameApp() || MEditor.HasFocus)
            {
                MHelpers.TakeScreenshot();
            }
        }
        if (StartVideo)
        {
            MHelpers.AddToVideo();
        }
    }

    /// <summary>
    /// Makes the automatic connect in PostRender happen at most once per process.
    /// </summary>
    bool bShouldConnectToHostDisplayed = false;

    /// <summary>
    /// Runs on the first TickApplication only. It checks for PhysX hardware, configures shape-group
    /// and actor-group collision pairs, and then either starts the configured map or plays the
    /// intro video.
    /// </summary>
    void FirstTick()
    {
        HasTicked = true;

        // If PhysX is enabled but the hardware is absent, a warning is shown and the app is asked
        // to shut down.
        if (MNxPhysics.PhysXEnabled && !MNxPhysics.IsPhysXHWInstalled())
        {
            MHelpers.DoSeriousWarning("PhysX Hardware not detected! CellFactor requires Ageia PhysX Hardware, with '2.4.9' runtime & drivers installed.");
            MHelpers.ShutdownApp();
        }

        // Each call turns off collision between the two shape groups given; pairs not listed keep
        // their default.
        MNxPhysics.SetShapeGroupCollisionFlag(3, 3, false);//Key Objects
        MNxPhysics.SetShapeGroupCollisionFlag(4, 5, false);//Non-movable Entities
        MNxPhysics.SetShapeGroupCollisionFlag(6, 4, false);//Player
        MNxPhysics.SetShapeGroupCollisionFlag(6, 5, false);//Player
        MNxPhysics.SetShapeGroupCollisionFlag(6, 7, false);//Player
        MNxPhysics.SetShapeGroupCollisionFlag(7, 7, false);//Dead Player

        MNxPhysics.SetShapeGroupCollisionFlag(7, 5, false);//Dead Player

        MNxPhysics.SetShapeGroupCollisionFlag(8, 6, false);//Grenades
        MNxPhysics.SetShapeGroupCollisionFlag(8, 4, false);//Grenades
        MNxPhysics.SetShapeGroupCollisionFlag(8, 7, false);//Grenades
        MNxPhysics.SetShapeGroupCollisionFlag(8, 11, false);//Grenades

        MNxPhysics.SetShapeGroupCollisionFlag(10, 0, false);//Cloaked
        MNxPhysics.SetShapeGroupCollisionFlag(10, 1, false);//Cloaked
        MNxPhysics.SetShapeGroupCollisionFlag(10, 2, false);//Cloaked
        MNxPhysics.SetShapeGroupCollisionFlag(10, 4, false);//Cloaked
        MNxPhysics.SetShapeGroupCollisionFlag(10, 6, false);//Cloaked
        MNxPhysics.SetShapeGroupCollisionFlag(10, 11, false);//Cloaked group

        // Group 12 is turned off against groups 0 and 3 through 12, itself included, but not
        // against groups 1 and 2.
        MNxPhysics.SetShapeGroupCollisionFlag(12, 0, false);
        MNxPhysics.SetShapeGroupCollisionFlag(12, 3, false);//Inactive
        MNxPhysics.SetShapeGroupCollisionFlag(12, 4, false);
        MNxPhysics.SetShapeGroupCollisionFlag(12, 5, false);
        MNxPhysics.SetShapeGroupCollisionFlag(12, 6, false);
        MNxPhysics.SetShapeGroupCollisionFlag(12, 7, false);
        MNxPhysics.SetShapeGroupCollisionFlag(12, 8, false);
        MNxPhysics.SetShapeGroupCollisionFlag(12, 9, false);
        MNxPhysics.SetShapeGroupCollisionFlag(12, 10, false);
        MNxPhysics.SetShapeGroupCollisionFlag(12, 11, false);
        MNxPhysics.SetShapeGroupCollisionFlag(12, 12, false);

        MNxPhysics.SetShapeGroupCollisionFlag(13, 3, false);//Hipnotized
        MNxPhysics.SetShapeGroupCollisionFlag(13, 4, false);//Hipnotized
        MNxPhysics.SetShapeGroupCollisionFlag(13, 5, false);//Hipnotized
        MNxPhysics.SetShapeGroupCollisionFlag(13, 6, false);//Hipnotized
        MNxPhysics.SetShapeGroupCollisionFlag(13, 7, false);//Hipnotized
        MNxPhysics.SetShapeGroupCollisionFlag(13, 8, false);//Hipnotized
        MNxPhysics.SetShapeGroupCollisionFlag(13, 9, false);//Hipnotized
        MNxPhysics.SetShapeGroupCollisionFlag(13, 10, false);//Hipnotized
        MNxPhysics.SetShapeGroupCollisionFlag(13, 11, false);//Hipnotized
        MNxPhysics.SetShapeGroupCollisionFlag(13, 12, false);//Hipnotized
        MNxPhysics.SetShapeGroupCollisionFlag(13, 13, false);//Hipnotized group

        // Trigger-on-enter reporting for statics against dynamics and for dynamics against
        // dynamics.
        MNxPhysics.SetActorGroupPairFlags((int)GROUP_STATICS, (int)GROUP_DYNAMICS, MNxContactPairFlag.NX_TRIGGER_ON_ENTER);

        MNxPhysics.SetActorGroupPairFlags((int)GROUP_DYNAMICS, (int)GROUP_DYNAMICS, MNxContactPairFlag.NX_TRIGGER_ON_ENTER);

        MNxPhysics.SetActorGroupPairFlags((int)GROUP_DYNAMICS_CONTACT_REPORT_DYNAMIC, (int)GROUP_STATICS, MNxContactPairFlag.NX_CONTACT_EVENT_POSE);

        // Pose contact events for pairs among groups 1, 3, 4 and 5, using raw numbers where no
        // constant exists.
        MNxPhysics.SetActorGroupPairFlags(4, (int)(GROUP_DYNAMICS_NO_CONTACT_REPORT), MNxContactPairFlag.NX_CONTACT_EVENT_POSE);
        MNxPhysics.SetActorGroupPairFlags(4, (int)(GROUP_STATICS), MNxContactPairFlag.NX_CONTACT_EVENT_POSE);
        MNxPhysics.SetActorGroupPairFlags((int)GROUP_STATICS, 5, MNxContactPairFlag.NX_CONTACT_EVENT_POSE);
        MNxPhysics.SetActorGroupPairFlags((int)GROUP_DYNAMICS_NO_CONTACT_REPORT, 5, MNxContactPairFlag.NX_CONTACT_EVENT_POSE);
        MNxPhysics.SetActorGroupPairFlags(4, 5, MNxContactPairFlag.NX_CONTACT_EVENT_POSE);

        // ---------------------------------------------------------------------------------------------------
        string StartMap = "CF_StartMap";

        // The start map comes from module config unless the command-line flags contain
        // "CF_StartMap".
        string WorldToLoad = MConfigFile.ModuleConfig.GetString(StartMap);
        if (MHelpers.GameModuleCommandLineFlags.Contains(StartMap))
        {
            // Takes everything after the last "CF_StartMap" plus one separator character, up to
            // the end of the flags; for example "-x CF_StartMap=Arena" gives "Arena".
            WorldToLoad = MHelpers.GameModuleCommandLineFlags.Substring(MHelpers.GameModuleCommandLineFlags.LastIndexOf(StartMap) + StartMap.Length + 1);
        }

        // Read from config, but only used for non-dedicated servers; a dedicated server always
        // starts a multiplayer map.
        bool MultiPlayer = MConfigFile.ModuleConfig.GetBool("StartMapMultiplayer");
        // A world name of "NONE" skips map loading, and a non-dedicated game skips it too if that
        // map is already loaded.
        if (MHelpers.IsGameApp() && WorldToLoad != "NONE")
        {
            if (!MHelpers.IsDedicated())
            {
                if (!MServer.IsMapLoaded(WorldToLoad))
                    MServer.NewMap(WorldToLoad, MultiPlayer);
            }
            else
            {
                MServer.NewMap(WorldToLoad, true);
            }
        }

        else if (GamePrefs.Instance.PlayVideosAndMusics && MHelpers.IsGameApp()
            && !MHelpers.IsDedicated() && MConfigFile.ModuleConfig.KeyExists("IntroVideo")
            && MConfigFile.ModuleConfig.GetString("IntroVideo") != "NONE")
        {
            // The intro video plays only when no start map was loaded, videos are enabled, this is
            // a non-dedicated game app, and IntroVideo is set to something other than "NONE".
            PlayVideo(MConfigFile.ModuleConfig.GetString("IntroVideo"));
        }
    }

    /// <summary>
    /// Per-frame driver: runs the first-tick setup, updates the engine or editor, finishes the
    /// previous physics step, ticks networking and the world, then either renders on a client or
    /// starts the next physics step right away on a dedicated server. Always returns true.
    /// </summary>
    public override bool TickApplication()
    {
        // Once ShutDown has begun, the frame does nothing, because the world has been disposed.
        if (shuttingDown) return true;
        if (!HasTicked)
            FirstTick();

        // A finished video is stopped but not disposed; StopVideo does the disposal later.
        if (PlayingVideo && VideoTex != null && VideoTex.HasFinished())
        {
            VideoTex.StopVideo();
        }


        MCamera cam = MCameraHandler.GetCamera();
        // In the editor, the property form is created on first use before MEditor.Update runs.
        if (!MHelpers.EditorMode)
        {
            MHelpers.UpdateEngine(cam);
        }
        else
        {
            if (RigidActor.m_PropsForm == null)
                RigidActor.CreatePropForm();
            MEditor.Update(LoadedWorld);
        }

        // During a video only input and rendering run; physics, networking and world ticks pause
        // until the video ends or is stopped.
        if (IsPlayingVideo())
        {
            UpdateAppInput();
            MRenderWrap.DoRendering();
            MInput.FlushKeyboardBuffer();
            return true;//Dont do any physics etc during this time
        }




        // These end the physics steps begun at the end of the previous tick, before any game logic
        // reads their results.
        MNxPhysics.EndFxUpdate();
        MNxPhysics.EndNxUpdate(); // process contact reports
        // ---
        MHelpers.UnscaledDeltaTime = MHelpers.DeltaTime;
        // The raw frame time is kept in UnscaledDeltaTime, then DeltaTime is scaled; for example
        // 0.02 s at SpeedScale 0.5 becomes 0.01 s, and ScaleSpeed divides it back.
        MHelpers.DeltaTime *= MHelpers.SpeedScale;

        // Network and game ticks add to GameMS, and FX plus render-wrap ticks add to FXMS, giving
        // separate per-frame timing buckets.
        MProfiler.startMiniTimer();

        MServer.PreWorldTick();
        MClient.Tick();

        MProfiler.GameMS += MProfiler.stopMiniTimer();

        if (LoadedWorld != null)
            LoadedWorld.Tick();

        if (localAvatar != null)
            localAvatar.UpdateCamera();

        CameraEffects.Update();
        MServer.PostWorldTick();

        MProfiler.startMiniTimer();
        MFXManager.Tick(LoadedWorld);
        MRenderWrap.Tick();
        MProfiler.FXMS += MProfiler.stopMiniTimer();

        // On clients, input and camera run after the world tick. Then physics is ended, fluids are
        // updated with the current camera, and both scenes are begun again before rendering, so
        // the next step can run while the frame is drawn.
        if (!MHelpers.IsDedicated()) // dedicated server doesn't need to worry about physics sync
        {
            MProfiler.startMiniTimer();
            
            
            UpdateAppInput();


            MCameraHandler.Tick();
            MProfiler.GameMS += MProfiler.stopMiniTimer();

            // SIMULATE PHYSICS
            MNxPhysics.EndNxUpdate(); // process contact reports
            MNxPhysics.EndFxUpdate(); // end FX simulation

            // Uses the scaled DeltaTime, so slow-motion SpeedScale slows the fluids too.
            MNxPhysics.UpdateFluids(MCameraHandler.GetCamera(), MHelpers.DeltaTime);

            MNxPhysics.BeginNxUpdate(); // start NX simulation
            MNxPhysics.BeginFxUpdate(); // start FX simulation
            MRenderWrap.DoRendering();
            MInput.FlushKeyboardBuffer();
        }
        else
        {
            // continue physics simulation without waiting for graphics rendering
            MNxPhysics.BeginNxUpdate(); // start NX simulation
            MNxPhysics.BeginFxUpdate(); // start FX simulation
            bool printedStats = false;
            // Stats print when ShowStats is on or the average frame time is above 20 ms, and at
            // most once every 2 seconds; profiler state is updated only on frames that did not
            // print.
            if (MHelpers.ShowStats || 
                MProfiler.GetTotalMS()/MProfiler.GetNumFrames() > 20.0f)
            {
                if (MHelpers.Seconds - LastDedicatedPrintStatsTime > 2.0f)
                {
                    LastDedicatedPrintStatsTime = MHelpers.Seconds;
                    MHelpers.PrintStats();
                    printedStats = true;
                }
            }
            if (!printedStats)
            {
                MProfiler.Update();
            }
            // The dedicated server's frame rate is capped here every tick; clients set their cap
            // in LoadMap.
            MHelpers.EnableFramerateCap(45);   // cap to 45 FPS
        }


        return true;
    }

    /// <summary>
    /// When the app is set to restart on a game win, clients are told first and the thread sleeps
    /// 500 ms before the app restarts; otherwise only the map reloads.
    /// </summary>
    public static void RestartGameServer()
    {
        if (MHelpers.ShouldRestartOnGameWin())
        {
            MServer.RestartClients();
            System.Threading.Thread.Sleep(500);
            MHelpers.RestartApp();
            return;
        }

        MServer.ReloadMap();
    }

    /// <summary>
    /// Per-world tick. It runs the end-game countdown and the once-per-load setup, then broadcast
    /// listening, GUI focus, AI and actor ticks. In the editor app it also adds or removes a test
    /// player.
    /// </summary>
    public override void TickWorld(MWorld world)
    {
        // With a timer of 3.0 and DeltaTime 0.02, restart happens after about 150 world ticks; the
        // timer is then reset so it does not fire again.
        if (m_LoadedWorld != null && m_LoadedWorld.IsServer
            && Server_EndGameTimer > 0)
        {
            Server_EndGameTimer -= MHelpers.DeltaTime;
            if (Server_EndGameTimer <= 0.0f)
            {
                RestartGameServer();
                Server_EndGameTimer = 0;
            }
        }

        // Runs once per map because WorldLoaded clears HasTickedWorld.
        if (!HasTickedWorld)
        {
            // Only after the staged initialization has completed: title music is stopped if no
            // MusicPlayer exists, the server's own client is treated as a newly joined client, and
            // the console is cleared.
            if (initStatics > 1)
            {
                if (MusicPlayer.Instance == null
                    && MOggPlayer.IsPlaying())
                {
                    MOggPlayer.Stop();
                }

                if (world.IsServer)
                {
                    NetworkClientJoined(MNetworkClient.ServerNetworkClient);
                }
                MHelpers.ClearConsole();
            }

            LastLoadedWorldTime = MHelpers.GetAbsoluteSeconds();

            HasTickedWorld = true;
            // Bots spawn only in the game app, on a server, with a real map file loaded, AI world
            // data loaded and bots enabled.
            if (MHelpers.IsGameApp()
                && MKynapseAI.IsWorldLoaded()
                && m_LoadedWorld != null
                && m_LoadedWorld.FileName != ""
                && m_LoadedWorld.FileName != "MAP NOT LOADED"
                && LoadedWorld.IsServer
                && GamePrefs.Instance.BotsInMultiplayer)
            {
                bool SpawnPath = false;
                int playersAdded = 0;
                // No bots are added in capture-the-flag games. The shared playersAdded count caps
                // bots at 12 across both team loops.
                if (!GameState.Instance.IsCTFGame())
                {
                    if (GameState.Instance.IsTeamGame())
                    {
                        // Team 2 fills first, so 8 and 8 requested bots give 8 on team 2 and 4 on
                        // team 1; a deathmatch request of 15 gives 12.
                        for (int i = 0; i < GamePrefs.Instance.VenomSquadAIBots && playersAdded < 12; i++)
                        {

                            new KynapseHSBot(LoadedWorld, 2);
                            playersAdded++;
                            SpawnPath = true;
                        }
                        for (int i = 0; i < GamePrefs.Instance.ViperSquadAIBots && playersAdded < 12; i++)
                        {
                            new KynapseHSBot(LoadedWorld, 1);
                            playersAdded++;
                            SpawnPath = true;
                        }
                    }
                    else
                    {
                        for (int i = 0; i < GamePrefs.Instance.DeathmatchGameAIBots && playersAdded < 12; i++)
                        {
                            new KynapseHSBot(LoadedWorld);
                            playersAdded++;
                            SpawnPath = true;
                        }
                    }
                }

                // The path actor is created only when at least one bot was created.
                if (SpawnPath)
                {
                    new KynapseMyGraphPathActor(LoadedWorld);
                }
            }
        }

        // While broadcasting, the server is polled every world tick.
        if (ServerBroadCasting)
            MServer.ListenForClient(false);

        // manage GUI focus
        if (!MHelpers.IsDedicated() && !MHelpers.EditorMode)
        {
            // With no GUI open, the GUI and cursor are hidden and the local avatar handles input.
            // Otherwise input goes to the GUI and the avatar gets none.
            if (!HasAnyGUIopen())
            {
                MGUISystem.DisplayGUI = false;
                MHelpers.SetCursorVisible(false);

                // player movement & shooting
                if (localAvatar != null)
                    localAvatar.ProcessInput();
            }
            else
            {
                MGUISystem.DisplayGUI = true;
                MHelpers.SetCursorVisible(true);
            }
        }

        // handle AI
        if (MKynapseAI.IsWorldLoaded()
            && m_LoadedWorld != null
            && m_LoadedWorld.FileName != ""
            && m_LoadedWorld.FileName != "MAP NOT LOADED"
            && LoadedWorld.IsServer)
        {
            // AI updates only on a server with a real map file loaded, using the scaled DeltaTime.
            MKynapseAI.Update(MHelpers.DeltaTime);
        }


        // update actors
        
        if (MHelpers.DeltaTime > 0.0f)
        {
            // Only worlds ticking with a positive DeltaTime do breakable respawns and actor ticks;
            // with zero DeltaTime only GameState ticks, if it belongs to this world.
            if (LoadedWorld.IsServer)
            {
                RespawnBreakableObjects();
            }

            {
                // TickedWorldTimer and the FX manager advance only on these positive-delta ticks.
                TickedWorldTimer += MHelpers.DeltaTime;
                FXManager.Instance.Tick(world);
                // Count is re-read each pass, so actors added during a Tick are ticked in the same
                // loop.
                for (int i = 0; i < world.MActors.Count; i++)
                {
                    // Actors owned by another world, or whose LifeTime is exactly zero, are
                    // skipped.
                    if (((MActor)(world.MActors[i])).MyWorld == world &&
                        ((MActor)(world.MActors[i])).LifeTime != 0.0f)
                    {
                        ((MActor)(world.MActors[i])).Tick();
                    }
                }
            }
        }
        else if (GameState.Instance != null && ((MActor)(GameState.Instance)).MyWorld == world)
        {
            ((GameState)(GameState.Instance)).Tick();
        }

        // editor mode
        if (!MHelpers.IsGameApp())
        {
            // In the editor app's play mode, a player is spawned at the editor camera's location
            // and facing. Back in edit mode, the player's pose is copied to the editor camera and
            // the player is removed.
            if (!MHelpers.EditorMode)
            {
                // add in a player if there's not one
                if (localAvatar == null)
                {
                    AddPlayer(MNetworkClient.ServerNetworkClient, 0);
                    if (localAvatar != null)
                    {
                        MCamera EditorCam = MEditor.GetEditorCamera();

                        localAvatar.Rotation = MMatrix.LookTowards(EditorCam.Direction);
                        localAvatar.Location = EditorCam.Location;
                    }
                }
            }
            else
            {
                // The camera takes the avatar's pose before NetworkClientLeft destroys it.
                if (localAvatar != null)
                {
                    MCamera EditorCam = MEditor.GetEditorCamera();
                    EditorCam.Location = LocalAvatar.Location;
                    EditorCam.Direction = localAvatar.Rotation.GetDir();
                    NetworkClientLeft(MNetworkClient.ServerNetworkClient);//Remove player
                }
            }
        }
    }

    /// <summary>
    /// Post-render order: FX post-render, then actors, then the engine FX manager. The final FX,
    /// post effects, HUD, stats and dialogs are drawn in the 0 to 0.05 depth range so they sit in
    /// front of the scene, and the range is restored to 0.05 to 1 at the end.
    /// </summary>
    public override void PostRender(MWorld world, MCamera camera)
    {
        FXManager.Instance.PostRender(world, camera);
        foreach (MActor actor in world.MActors)
        {
            actor.PostRender(camera);
        }
        MFXManager.PostRender(camera, true);

        MHelpers.SetViewportZ(0.0f, 0.05f);
        FXManager.Instance.FinalRender(world, camera);
        MPostProcessEffect.RenderEffects();


        CameraEffects.RenderFinalFX(camera);

        // The HUD is drawn only when the local avatar is a Player in the world being rendered.
        MActor actor2 = LocalAvatar;
        if (actor2 != null && actor2.MyWorld == world && actor2 is Player)
        {
            ((Player)(actor2)).RenderHUD();
        }

        if (MHelpers.ShowStats)
        {
            MHelpers.PrintStats();
        }

        if (GamePrefs.Instance.ServerPrintNetworkStats)
        {
            PrintNetworkStats();
        }

        if (GameState.Instance != null)
            GameState.Instance.RenderHUD();

        // dialogs
        if (MHelpers.IsGameApp())
        {
            foreach (MGUIDialog dialog in MGUIDialog.MGUIDialogs)
            {
                dialog.OnRender();
            }

            //autoconnect
            if (MHelpers.ShouldConnectToHost() && !bShouldConnectToHostDisplayed)
            {
                // Connects once to the address saved by Client_ConnectedToServer when the engine
                // asks for an automatic connect.
                string hostAddress = MConfigFile.MainConfig.GetString("LastServer");
                MClient.Connect(hostAddress);
                bShouldConnectToHostDisplayed = true;
            } 
        }

        MHelpers.SetViewportZ(0.05f, 1.0f);
    }

    /// <summary>
    /// Actors get PreRender only in their own world. With no local avatar, GameState drives a
    /// spectator camera in the game app.
    /// </summary>
    public override void PreRender(MWorld world, MCamera camera)
    {
        for (int i = 0; i < world.MActors.Count; i++)
        {
            if (((MActor)(world.MActors[i])).MyWorld == world)
                ((MActor)(world.MActors[i])).PreRender(camera);
        }

        // spectator camera
        if (LocalAvatar == null && GameState.Instance != null && ((MActor)(GameState.Instance)).MyWorld == world)
        {
            if (MHelpers.IsGameApp())
                ((GameState)(GameState.Instance)).UpdateSpectatorCam(camera);
        }
    }

    public override void OnRender(MWorld world, MCamera camera)
    {
        for (int i = 0; i < world.MActors.Count; i++)
        {
            if (((MActor)(world.MActors[i])).MyWorld == world)
                ((MActor)(world.MActors[i])).OnRender(camera);
        }
        FXManager.Instance.OnRender(world, camera);
    }

    /// <summary>
    /// Sun flare occlusion is rendered before actor HDR passes, after the FX manager's HDR pass.
    /// </summary>
    public override void HDRRender(MWorld world, MCamera camera)
    {

        FXManager.Instance.HDRRender(world, camera);

        // do lens flare for sun here
        if (LensFlare.SunFlare != null)
        {
            LensFlare.SunFlare.RenderOcclusion(camera);
        }

        for (int i = 0; i < world.MActors.Count; i++)
        {
            if (((MActor)(world.MActors[i])).MyWorld == world)
                ((MActor)(world.MActors[i])).HDRRender(camera);
        }
    }

    /// <summary>
    /// Called after each world load. It uses initStatics to stage first-time initialization; once
    /// staged it checks that the map file exists, creates GameState and the AI world on a server,
    /// and begins the game. It clears HasTickedWorld so the next TickWorld does per-map setup.
    /// </summary>
    public override void WorldLoaded(MWorld loadWorld)
    {
        // Breakables queued for the previous map are dropped here.
        m_BreakablesQueue.Clear();

        // init static stuff
        if (initStatics == 0)
        {
            // Title music is started on the first load only.
            InitTitleMusic();
        }
        // In the game app this branch runs on the second load, when the counter is 1. In the
        // editor app it runs on the first load, so full setup follows at once.
        if (initStatics == 1 || (!MHelpers.IsGameApp() && initStatics == 0)) // only have to do this once per world loading
        {
            initStatics = 2; // mark for AFTER PRECACHE
            MaterialHelper.Instance.Initialize();
        }
        // Only when fully staged; earlier calls just advance the counter in the else branch.
        if (initStatics == 2)
        {
            if (!MHelpers.IsDedicated())
            {
                GameState.Gui_MainMenu.Hide();
            }
            // The map is checked with findMedia except on dedicated servers and in the editor. A
            // missing file shows a message and disconnects the server or client.
            string FileName = m_LoadedWorld.FileName;
            if (!MHelpers.IsDedicated() && !MHelpers.EditorMode && !MHelpers.findMedia(ref FileName, "Maps"))
            {
                MHelpers.IsLoadingMap = false;
                GameState.Gui_MainMenu.Show();

                if (loadWorld.IsServer)
                {
                    MGUISystem.DisplayMessageBox("Can't find map", "Can't find map file: " + FileName, 0.0f);
                    MServer.Disconnect();
                }
                else
                {
                    MGUISystem.DisplayMessageBox("Can't find map", "Can't find map file: " + FileName +
                                                                        "\n Disconnecting from session.", 0.0f);
                    MClient.Disconnect();
                }
            }
            else
            {
                // A new GameState and AI world are created only on a server that has no GameState
                // yet.
                if (loadWorld.IsServer && GameState.Instance == null)
                {
                    GameState measures = new GameState(LoadedWorld);

                    if (LoadingMapName != "")
                    {
                        // The AI file path is SearchPath\module\maps\Name\AI\. The game app always
                        // uses Name_AI.xml; for example Arena gives
                        // ...\maps\Arena\AI\Arena_AI.xml.
                        string buildPath = MConfigFile.MainConfig.GetString("SearchPath") + "\\" + MHelpers.GameModuleName + "\\maps\\";
                        buildPath += LoadingMapName + "\\AI\\";
                        if (MHelpers.IsGameApp())
                        {
                            buildPath += LoadingMapName + "_AI.xml";
                        }
                        else
                        {
                            // Outside the game app, Name_AI_BUILD.xml is used if it exists, else
                            // Name_AI.xml, and the move graph is drawn.
                            if (System.IO.File.Exists(buildPath + LoadingMapName + "_AI_BUILD.xml"))
                                buildPath += LoadingMapName + "_AI_BUILD.xml";
                            else
                                buildPath += LoadingMapName + "_AI.xml";
                        }
                        MKynapseAI.NewWorld(buildPath);
                        MKynapseAI.SetCollisionWorld(LoadedWorld);
                        if (!MHelpers.IsGameApp())
                            MKynapseAI.DrawGraph("MoveGraph");
                    }

                    if (MHelpers.IsGameApp())
                    {
                        // With AutoSpawn set, the local player joins team 0 right after the map
                        // loads.
                        if (MConfigFile.ModuleConfig.GetBool("AutoSpawn"))
                            JoinGame(0);
                    }
                }
                // Every server load begins the game on the current GameState, whether it was just
                // created or already existed.
                if (LoadedWorld.IsServer)
                    GameState.Instance.Server_BeginGame();

            }
        }
        else
        {
            // Before staging reaches 2, the counter advances once per load.
            initStatics++;
        }

        // Makes the next TickWorld run its setup block for this map.
        HasTickedWorld = false;
    }

    /// <summary>
    /// Hides team selection and sends the join message: the byte ID and then the team as an int,
    /// the order Server_ProcessClientMessage reads them.
    /// </summary>
    public void JoinGame(int team)
    {
        GameState.HideTeamSelect();
        MClient.WriteMessageTypeClientData(MSGID_CLIENTDATA_JOIN_TEAM);
        MClient.WriteIntClientData(team);
    }

    /// <summary>
    /// Redraws the loading screen during a map load, but throttled.
    /// </summary>
    public override void WorldLoadProgress(float percent, string status)
    {
        // Skipped on dedicated servers, for changes under 10 points below 100, and for status-only
        // precaching reports. With the last drawn at 20, a report of 25 is skipped, 31 is drawn,
        // and 100 is always drawn.
        if (MHelpers.IsDedicated() || (Math.Abs(percent - LastLoadingPercent) < 10.0f && percent < 100.0f) ||
              (status.ToLower().Contains("precaching") && percent == -1.0f))
            return;

        LoadingStatus = status;
        // A percent of -1 updates only the status text and keeps the previous bar value.
        if (percent > -1.0f)
        {
            LoadingPercent = percent;
        }
        MHelpers.IsLoadingMap = true;
        MHelpers.SetCursorVisible(true);
        MRenderWrap.DoRendering();
        // The last value is stored even when it is -1, so after a status-only report a report of 5
        // counts as a 6-point change and is skipped.
        LastLoadingPercent = percent;
    }

    /// <summary>
    /// Set in LoadMap when a multiplayer server starts broadcasting, and cleared when broadcasting
    /// is stopped.
    /// </summary>
    public bool ServerBroadCasting = false;
    /// <summary>
    /// Map name without directory or extension, set by LoadMap and used for the AI path, the
    /// loading screen and the broadcast name.
    /// </summary>
    string LoadingMapName = "";
    public float LoadingPercent = 0.0f;
    public string LoadingStatus = "Parsing Scene File";

    /// <summary>
    /// Loads a map into the shared world. It sets SH states only for names containing FragIsle, and
    /// an empty name returns the current world at once. Otherwise it parses the name, shows the
    /// loading screen, unloads the old world, loads the new one, and sets up or stops broadcasting
    /// and the frame cap.
    /// </summary>
    public override MWorld LoadMap(string mapFileName, bool IsServer)
    {
        // WORLD INIT
        m_LoadedWorld.DoSetSHStates = mapFileName.Contains("FragIsle");

        
        // After trimming, an empty name only notifies the server and returns the world unchanged,
        // without unloading.
        mapFileName = mapFileName.Trim();
        if (mapFileName.Length == 0)
        {
            if (IsServer)
            {
                MServer.LoadedNewMap();
            }
            return LoadedWorld; // loadfile wants it immediately
        }

        
        // The load type is ".reb" if the lowercased name contains ".reb" anywhere; otherwise it is
        // ".xml".
        string maptype = ".xml";
        if (mapFileName.ToLower().Contains(".reb"))
            maptype = ".reb";

        // A leading backslash is added so LastIndexOf always finds one even for bare names.
        // "maps\Arena.xml" gives "Arena.xml".
        string justFile = "\\" + mapFileName;
        LoadingMapName = justFile.Substring(justFile.LastIndexOf('\\') + 1);
        // The last four characters are always dropped, so "Arena.xml" becomes "Arena"; names of
        // four characters or fewer are kept whole.
        if (LoadingMapName.Length > 4)
            LoadingMapName = LoadingMapName.Substring(0, LoadingMapName.Length - 4);


        // Clients show the loading screen at 0 percent before the possibly slow unload and load.
        if (!MHelpers.IsDedicated())
        {
            MHelpers.SetCursorVisible(true);
            MHelpers.IsLoadingMap = true;

            LoadingPercent = 0.0f;
            MRenderWrap.DoRendering();
        }
        

        // UnloadWorld also stops any broadcasting, so the broadcast setup below always starts from
        // a stopped state.
        UnloadWorld();
        // A host that is still connected as a client disconnects before loading as server.
        if (MClient.IsConnected)
        {
            if (IsServer)
            {
                // connecting to myself
                MClient.Disconnect();
            }
        }

        // Must be set before Load, since actors created during the load can read whether the world
        // is a server.
        m_LoadedWorld.IsServer = IsServer;

        // Game time and speed are reset so the new map starts at normal speed.
        TickedWorldTimer = 0;
        MHelpers.UnscaledDeltaTime = 0.0f;
        MHelpers.SpeedScale = 1.0f;

        // Only the file name with its extension is passed, e.g. "Arena.xml"; the directory part of
        // the argument is not used.
        m_LoadedWorld.Load(LoadingMapName + maptype);
        MHelpers.HideConsole();
        MHelpers.ClearConsole();
        if (IsServer)
        {
            MServer.LoadedNewMap();

            // Multiplayer servers with broadcasting enabled restart any server and client
            // broadcasts and advertise the session name plus the map, e.g. "MySession: Arena".
            if (MServer.IsMultiplayer && GamePrefs.Instance.EnableBroadcasting)
            {
                if (ServerBroadCasting)
                    MServer.StopServerBroadcasting();
                if (MClient.IsBroadcasting())
                    MClient.StopClientBroadcasting();


                MServer.SetupServerBroadcasting((ushort)BroadcastingPort, MServer.SessionName + ": " + LoadingMapName);
                ServerBroadCasting = true;
            }
        }

        // Broadcasting stops when this load made a client or a single-player server.
        if (ServerBroadCasting && (!IsServer || !MServer.IsMultiplayer))
        {
            MServer.StopServerBroadcasting();
            ServerBroadCasting = false;
        }

        if (!MHelpers.IsDedicated())
        {
            // Clients are capped at 24 FPS when motion blur is in use, otherwise at 45 FPS.
            if (MPostProcessEffect.MotionBlurUsed)
            {
                MHelpers.EnableFramerateCap(24);   // Motion blur => cap to 24 FPS
            }
            else
            {
                MHelpers.EnableFramerateCap(45);   // cap to 45 FPS
            }
        }

        return m_LoadedWorld;
    }

    /// <summary>
    /// Starts far below any real percent so the first WorldLoadProgress report always redraws.
    /// </summary>
    float LastLoadingPercent = -100.0f;
    /// <summary>
    /// Empties the shared world and resets physics, AI, effects and broadcasting. LoadMap, ShutDown
    /// and Client_LostServer all call it.
    /// </summary>
    public void UnloadWorld()
    {
        m_BreakablesQueue.Clear();

        // On clients the camera is moved far away and audio is updated against that position; in
        // the editor the editor is reset instead.
        if (!MHelpers.IsDedicated())
        {
            if (!MHelpers.EditorMode)
            {
                MCamera cam = MCameraHandler.GetCamera();
                cam.Location = new MVector(10000, 10000, 10000);
                MSound.ForceAudioUpdate(cam);
            }
            else
            {
                MEditor.Reset();
            }
        }

        // One begin/end pair finishes any in-flight step on both scenes before the world is torn
        // down.
        MNxPhysics.BeginNxUpdate();
        MNxPhysics.BeginFxUpdate();
        MNxPhysics.EndNxUpdate();
        MNxPhysics.EndFxUpdate();

        // The simulation is held stopped while the world unloads and breakables reset, then
        // restored to whatever it was before.
        bool SimState = MNxPhysics.SimulationStopped;
        MNxPhysics.SimulationStopped = true;

        m_LoadedWorld.UnLoad();
        ResetGameWorldObjects();

        MNxPhysics.SimulationStopped = SimState;

        // IsServer still reflects the map being unloaded here, since LoadMap sets the new value
        // only after this call.
        if (LoadedWorld.IsServer)
        {
            MKynapseAI.DestroyWorld();
        }
        FXManager.Instance.Reset(m_LoadedWorld);
        MNxPhysics.Reset();

        // A full collection runs after every unload, which makes map changes slower but drops the
        // old map's objects.
        GC.Collect();

        if (ServerBroadCasting)
        {
            MServer.StopServerBroadcasting();
            ServerBroadCasting = false;
        }
    }

    /// <summary>
    /// Commands from a null client are ignored; the rest go to GameConsole.
    /// </summary>
    public override void ProcessConsoleCommand(MNetworkClient client, string command)
    {
        //parse the string from client.
        if (client != null)
        {
            GameConsole.Instance.ProcessConsoleCommand(client, command);
        }
    }

    public override bool ProcessLocalConsoleCommand(string command)
    {
        return GameConsole.Instance.ProcessLocalConsoleCommand(command); ;
    }

    /// <summary>
    /// Draws the loading background, map name, status and bar in the 1024×768 virtual space set by
    /// FrameRender's scaling.
    /// </summary>
    void DrawLoadingScreen()
    {
        float percent = LoadingPercent;
        // Percent is clamped to 100 before choosing a bar frame.
        if (percent > 100.0f)
        {
            percent = 100.0f;
        }

        // The HDR pass is ended even when no world exists and nothing else is drawn.
        MRenderWrap.EndHDR();//Make sure the final to screen pass is done
        if (LoadedWorld == null)
        {
            return;
        }

        // Setup Render States

        MRenderWrap.ResetAllStates();
        MRenderWrap.SetRS(RenderStateType.RS_FOGENABLE, (uint)0);

        MHelpers.SetViewportZ(0.0f, 0.05f);//The drawing will be done at first there
        MRenderWrap.SetSS(0, SamplerStateType.SS_MIPFILTER, SSFilterType.SSFILTER_NONE);//No linear filter
        MRenderWrap.SetSS(0, SamplerStateType.SS_MAGFILTER, SSFilterType.SSFILTER_LINEAR);
        MRenderWrap.SetSS(0, SamplerStateType.SS_MINFILTER, SSFilterType.SSFILTER_LINEAR);
        MCanvas.Box(MHelpers.FullBrightColor, -2, -2, 1028, 772, LoadBGTex, MBlendMode.MBLEND_SOLID, MBlendMode.MBLEND_SOLID);
        MCanvas.Textf(GameFonts.HUDFont5, MHelpers.ColorFromRGBA(255, 255, 255, 150), 50, 650, " " + LoadingMapName);
        MCanvas.Textf(GameFonts.HUDFont4, MHelpers.ColorFromRGBA(250, 255, 240, 140), 50, 675, LoadingStatus);

        // 35 percent gives index 3, the fourth frame. Below 10 percent no bar is drawn, and 100
        // percent gives 10, which is clamped to frame 9.
        int LoadingBarValue = (int)(percent / 10.0f);
        if (LoadingBarValue > 0)
        {
            if (LoadingBarValue > LoadingBar.Length -1)
                LoadingBarValue = LoadingBar.Length - 1;

            MTexture ActiveBarTex = LoadingBar[LoadingBarValue];
            MCanvas.Box(MHelpers.FullBrightColor, 1024 / 2 + 271, 768 / 2 + 102, 136, 136, ActiveBarTex);
        }

        // The mip filter is set back to linear because the box above was drawn with it off.
        MRenderWrap.SetSS(0, SamplerStateType.SS_MIPFILTER, SSFilterType.SSFILTER_LINEAR);//Restore linear filter

        MHelpers.SetViewportZ(0.05f, 1.0f);
    }

    /// <summary>
    /// Draws the current video texture over the whole 1024×768 virtual screen in the near depth
    /// range, with linear filtering.
    /// </summary>
    void DrawFullScreenVideo()
    {
        MRenderWrap.EndHDR();//Make sure the final to screen pass is done

        // Setup Render States

        MRenderWrap.ResetAllStates();
        MRenderWrap.SetRS(RenderStateType.RS_FOGENABLE, (uint)0);

        MHelpers.SetViewportZ(0.0f, 0.05f);//The drawing will be done at first there
        MRenderWrap.SetSS(0, SamplerStateType.SS_MIPFILTER, SSFilterType.SSFILTER_LINEAR);
        MRenderWrap.SetSS(0, SamplerStateType.SS_MAGFILTER, SSFilterType.SSFILTER_LINEAR);
        MRenderWrap.SetSS(0, SamplerStateType.SS_MINFILTER, SSFilterType.SSFILTER_LINEAR);
        MCanvas.Box(MHelpers.FullBrightColor, 0, 0, 1024, 768, 800, 600, VideoTex, MBlendMode.MBLEND_SOLID, MBlendMode.MBLEND_SOLID);

        MHelpers.SetViewportZ(0.05f, 1.0f);
    }

    /// <summary>
    /// Chooses one frame output, in this order: the editor view unless a map is loading, then
    /// video, then the loading screen, then the world. Always returns true.
    /// </summary>
    public override bool FrameRender()
    {
        if (MHelpers.EditorMode && !MHelpers.IsLoadingMap)
        {
            MEditor.Render(LoadedWorld);
            return true;
        }

        // Canvas drawing uses a 1024×768 virtual screen; at 1280×960 the scale is 1.25 on both
        // axes.
        MCanvas.SetScaling(MCanvas.Width / 1024.0f, MCanvas.Height / 768.0f);

        if (IsPlayingVideo())
        {
            DrawFullScreenVideo();
            return true;
        }

        if (MHelpers.IsLoadingMap)
        {
            DrawLoadingScreen();
            return true;
        }

        // The world is rendered with the handler's camera, then render states are reset for 2D
        // overlay drawing.
        MCamera RenderCam = MCameraHandler.GetCamera();

        LoadedWorld.Render(RenderCam);
        MRenderWrap.EndHDR();//Make sure the final to screen pass is done

        MRenderWrap.ResetAllStates();
        RenderCam.SetForRendering();
        MRenderWrap.SetWorld(MHelpers.IdentityMatrix);
        MRenderWrap.SetRS(RenderStateType.RS_ZWRITEENABLE, (uint)0);
        MRenderWrap.SetRS(RenderStateType.RS_ALPHABLENDENABLE, (uint)1);
        MRenderWrap.SetRS(RenderStateType.RS_LIGHTING, (uint)0);
        MRenderWrap.SetRS(RenderStateType.RS_FOGENABLE, (uint)0);
        MRenderWrap.SetSS(0, SamplerStateType.SS_MIPFILTER, SSFilterType.SSFILTER_LINEAR);
        MRenderWrap.SetSS(0, SamplerStateType.SS_MAGFILTER, SSFilterType.SSFILTER_LINEAR);
        MRenderWrap.SetSS(0, SamplerStateType.SS_MINFILTER, SSFilterType.SSFILTER_LINEAR);
        MRenderWrap.SetTSS(0, TextureStageStateType.TSS_ALPHAOP, TextureArgument.TA_SPECULAR);
        MRenderWrap.SetTSS(0, TextureStageStateType.TSS_ALPHAARG1, TextureArgument.TA_TEXTURE);
        MRenderWrap.SetTSS(0, TextureStageStateType.TSS_ALPHAARG2, TextureArgument.TA_DIFFUSE);
        MRenderWrap.SetTSS(0, TextureStageStateType.TSS_COLOROP, TextureArgument.TA_SPECULAR);
        MRenderWrap.SetTSS(0, TextureStageStateType.TSS_COLORARG1, TextureArgument.TA_TEXTURE);
        MRenderWrap.SetTSS(0, TextureStageStateType.TSS_COLORARG2, TextureArgument.TA_DIFFUSE);

        // The full overlay is drawn only after staged initialization and once the world has
        // actors; until then the screen is cleared to a solid box and only the GUI is drawn.
        if (initStatics == 2 && LoadedWorld.MActors.Count > 0)
        {
            if (LoadedWorld != null)
            {
                LoadedWorld.PostRender(RenderCam);
                if (MHelpers.IsGameApp())
                {
                    // Drawn 2 units in from the bottom-right corner in virtual coordinates.
                    MCanvas.Box(MHelpers.FullBrightColor, 1024 - (130 + 2), 768 - (50 + 2), 130, 50, PhysXLogo);

                    if (MGUISystem.DisplayGUI)
                    {
                        MGUISystem.Render();
                        MRenderWrap.SetSS(0, SamplerStateType.SS_MAGFILTER, SSFilterType.SSFILTER_ANISOTROPIC);
                        MRenderWrap.SetSS(0, SamplerStateType.SS_MINFILTER, SSFilterType.SSFILTER_ANISOTROPIC);
                        MCanvas.Box(MHelpers.FullBrightColor, -6 - 2, 768 - (156 + 28), 156, 156, KynogonLogo);
                    }
                }
            }

            if (!MHelpers.EditorMode)
            {
                RenderConsole();
                MHelpers.RenderConsole();
            }
        }
        else
        {
            // The fallback path clears the depth buffer and covers the screen with a color-0 box
            // slightly larger than 1024×768, so no old frame shows through the GUI.
            MRenderWrap.SetRS(RenderStateType.RS_FOGENABLE, (uint)0);
            MRenderWrap.ClearZBuffer();

            MCanvas.Box(
                0,
                -2, -2,
                1024 + 2 + 2 + 2, 768 + 12,
                MBlendMode.MBLEND_SOLID,
                MBlendMode.MBLEND_SOLID);
            MRenderWrap.SetRS(RenderStateType.RS_COLORWRITEENABLE, MHelpers.FullBrightColor);
            if (LoadedWorld != null)
                LoadedWorld.PostRender(RenderCam);

            if (MHelpers.IsGameApp())
            {
                MGUISystem.Render();
                MRenderWrap.SetSS(0, SamplerStateType.SS_MAGFILTER, SSFilterType.SSFILTER_ANISOTROPIC);
                MRenderWrap.SetSS(0, SamplerStateType.SS_MINFILTER, SSFilterType.SSFILTER_ANISOTROPIC);
                MCanvas.Box(MHelpers.FullBrightColor, -6 - 2, 768 - (156 + 28), 156, 156, KynogonLogo);
            }
        }

        // The cursor texture is drawn whenever the cursor is visible. At native 1024×768 it uses
        // point magnification; at any other size it uses anisotropic minification.
        if (MHelpers.CursorVisible)
        {
            MRenderWrap.SetSS(0, SamplerStateType.SS_MIPFILTER, SSFilterType.SSFILTER_NONE);
            if (MCanvas.Width != 1024 || MCanvas.Height != 768)
                MRenderWrap.SetSS(0, SamplerStateType.SS_MINFILTER, SSFilterType.SSFILTER_ANISOTROPIC);
            else
            {
                MRenderWrap.SetSS(0, SamplerStateType.SS_MAGFILTER, SSFilterType.SSFILTER_NONE);
                MRenderWrap.SetSS(0, SamplerStateType.SS_MINFILTER, SSFilterType.SSFILTER_LINEAR);
            }

            int mouseX = 0;
            int mouseY = 0;
            // Mouse coordinates are in real pixels and are divided by the scale to get virtual
            // ones; at 1280×960 a mouse at 640,480 is drawn from 504,376 after the 8-unit offset.
            MHelpers.GetMousePosition(ref mouseX, ref mouseY);
            MTexture CrosshairTexture;
            // The pressed cursor texture is used while the GUI click control is held down.
            if (MInput.ControlDown(GameInput.KEY_GUI_CLICK.EngineHandleID))
            {
                CrosshairTexture = CursorDownTex;
            }
            else
            {
                CrosshairTexture = CursorTex;
            }

            MCanvas.Box(MHelpers.FullBrightColor,
                            (int)(mouseX / (MCanvas.Width / 1024.0f)) - 8,
                            (int)(mouseY / (MCanvas.Height / 768.0f)) - 8,
                            32, 32,
                            CrosshairTexture);
        }
        return true;
    }

    /// <summary>
    /// The leaving client's avatar, if any, is destroyed and ranks are updated. A leave message is
    /// sent only for authorized clients in the game app.
    /// </summary>
    public override void NetworkClientLeft(MNetworkClient client)
    {
        if (client.ActorAvatar != null)
        {
            client.ActorAvatar.Destroy();
            client.ActorAvatar = null;
            PlayerBase.Server_UpdateRanks();
        }

        if (!client.Authorized || !MHelpers.IsGameApp())
            return;

        MServer.SendGameMessage(null, client.m_Name + " left.");
    }

    /// <summary>
    /// Every dialog gets the previous size and the value 800; the new size is stored afterward for
    /// the next change.
    /// </summary>
    public override void ResolutionChanged(int newWidth, int newHeight)
    {
        // lets deal with any GUI's here
        for (int i = 0; i < MGUIDialog.MGUIDialogs.Count; i++)
        {
            ((MGUIDialog)MGUIDialog.MGUIDialogs[i]).ResolutionChanged(LastWidth, LastHeight, 800);
        }

        LastWidth = newWidth;
        LastHeight = newHeight;
    }

    /// <summary>
    /// Ignored outside the game app. Remote clients get a join announcement and a welcome with the
    /// session name and build. With team auto-balance on, a player is added on team 0.
    /// </summary>
    public override void NetworkClientJoined(MNetworkClient client)
    {
        if (!MHelpers.IsGameApp())
            return;

        if (!client.IsServer)
        {
            MServer.SendGameMessage(null, client.m_Name + " connected.");

            MServer.SendGameMessage(client, "Welcome to '" + MServer.SessionName + "' v" + MHelpers.RealityBuildVersion);
        }

        if (GamePrefs.Instance.AutoBalanceTeams)
        {
            AddPlayer(client, 0);
        }
    }

    /// <summary>
    /// True if either the engine or the game state reports an open GUI; this gates avatar input and
    /// the chat keys.
    /// </summary>
    public static bool HasAnyGUIopen()
    {
        return MHelpers.HasAnyGUIopen() || GameState.HasAnyGUIOpen();
    }

    /// <summary>
    /// Undoes the SpeedScale applied in TickApplication; DeltaTime 0.01 at SpeedScale 0.5 gives
    /// 0.02.
    /// </summary>
    public static float ScaleSpeed(float DeltaTimeValue)
    {
        return DeltaTimeValue / MHelpers.SpeedScale;
    }

    /// <summary>
    /// Called on the first world load only. It plays looping background music when not in the
    /// editor, not dedicated, with no StartMap, videos and music enabled, and a music file found.
    /// </summary>
    void InitTitleMusic()
    {
        if (!MHelpers.EditorMode)
            if (!MHelpers.IsDedicated())
            {
                if (MConfigFile.MainConfig.GetString("StartMap") == "NONE")
                {
                    if (GamePrefs.Instance.PlayVideosAndMusics)
                    {
                        string sndFileName = MConfigFile.ModuleConfig.GetString("BackgroundMusic");
                        if (sndFileName != "NONE")
                        {
                            if (MHelpers.findMedia(ref sndFileName, "Music"))
                            {
                                // Any music already playing is stopped before opening the new
                                // file; volume comes from MusicVolume in the main config.
                                if (MOggPlayer.IsPlaying())
                                    MOggPlayer.Stop();
                                MOggPlayer.Open(sndFileName, 235000);
                                MOggPlayer.Play(true);
                                MOggPlayer.SetVolume(MConfigFile.MainConfig.GetFloat("MusicVolume"));
                            }
                        }
                    }
                }
            }
    }

    /// <summary>
    /// Reloads the game preferences singleton from its store.
    /// </summary>
    public override void ReloadPreferences()
    {
        GamePrefs.Instance.LoadPreferences();
    }

    /// <summary>
    /// Reads each message's payload in the order the client wrote it and applies it to the sending
    /// client's avatar or player. Unknown IDs are ignored.
    /// </summary>
    public override void Server_ProcessClientMessage(MNetworkClient client, byte msgType)
    {
        switch (msgType)
        {
            case MSGID_CLIENTPLAYER_TRANSFORMATION:
                {
                    // The location is read before the avatar type is checked, so the payload is
                    // consumed even when there is no PlayerBase avatar.
                    MVector loc = MServer.ReadVectorClientData();
                    if (client.ActorAvatar is PlayerBase)
                    {
                        ((PlayerBase)client.ActorAvatar).Server_ProcessTransformationUpdate(loc);
                    }
                    break;
                }
            case MSGID_CLIENTPLAYER_ELEVATOR:
                {
                    bool bNewWorkingState = MServer.ReadBoolClientData();
                    if (client.ActorAvatar is PlayerBase)
                    {
                        ((PlayerBase)(client.ActorAvatar)).SetElevatorWorking(bNewWorkingState);
                    }
                    break;
                }
            // The team is read and range-checked against TeamNames, then passed to AddPlayer,
            // which ignores clients that already have an avatar.
            case MSGID_CLIENTDATA_JOIN_TEAM:
                {
                    int team = MServer.ReadIntClientData();
                    if (team < 0 || team > GameState.TeamNames.Length)
                        break;
                    AddPlayer(client, team);
                    break;
                }
            case MSGID_CLIENTDATA_TEAM_CHAT:
                {
                    // The actor is found by its network ID, and the chat string is read and
                    // delivered only when the actor is a Player.
                    ushort playerNetworkActorId = MServer.ReadNetworkActorIDClientData();
                    MActor actor = MNetworkActor.FindFromID(playerNetworkActorId);
                    if (actor is Player)
                    {
                        ((Player)actor).RecieveTeamChat(MServer.ReadStringClientData());
                    }

                    break;
                }
            // Both deltas are always read. They are stored on the seat of the player owned by this
            // client, but only when that player is in a vehicle.
            case MSGID_CLIENTDATA_MOUSE_DELTA_VALUES:
                {
                    float mouseDeltaX = MServer.ReadFloatClientData();
                    float mouseDeltaY = MServer.ReadFloatClientData();

                    // The first player owned by the client ends the search, whether or not it was
                    // in a vehicle.
                    foreach (Player player in Player.Players)
                    {
                        if (player.MyNetworkClient == client)
                        {
                            if (player.IsInVehicle())
                            {
                                Vehicle.Seat currentSeat = player.InVehicle.GetSeatOfPawn(player);
                                currentSeat.m_Server_SeatInputs.mouseDeltaX = mouseDeltaX;
                                currentSeat.m_Server_SeatInputs.mouseDeltaY = mouseDeltaY;
                            }
                            break;
                        }
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// Creates a Player for a client on a live server. It refuses during playback, in the editor,
    /// when the client already has an avatar, on a dedicated server's own client, and while the
    /// end-game countdown runs.
    /// </summary>
    private void AddPlayer(MNetworkClient client, int team)
    {
        if (!MHelpers.IsPlayback() && LoadedWorld != null &&
            LoadedWorld.IsServer && !MHelpers.EditorMode &&
            client.ActorAvatar == null && (!client.IsServer || !MHelpers.IsDedicated()))
        {
            if (Server_EndGameTimer != 0)
                return;

            Player player;
            // Team 0 uses the constructor without a team, so the player is placed by that
            // constructor.
            if (team == 0)
                player = new Player(LoadedWorld);
            else
                player = new Player(LoadedWorld, team);

            player.Server_SetMyNetworkClient(client);

            if (GameState.Instance.IsTeamGame())
            {
                // Player.Team is 1-based here: team 1 names TeamNames[0].
                MServer.SendGameMessage(null, client.m_Name + " has entered the game on " + GameState.TeamNames[player.Team - 1]);
            }
            else
            {
                MServer.SendGameMessage(null, client.m_Name + " has entered the game.");
            }
        }
    }

    /// <summary>
    /// A client is refused only when its user data equals that exact string; every other client is
    /// authorized. The returned message is always empty.
    /// </summary>
    public override string NetworkClientAuthorize(MNetworkClient client)
    {
        string userData = client.ClientUserData;
        if (userData == "Don't Let Me Join")
            client.Authorize(false);
        else
            client.Authorize(true);

        return "";
    }

    /// <summary>
    /// Maps message types to colors: 0 normal, 1 brighter, 2 chat, 3 team chat; any other type is
    /// white. RenderConsole uses the same chat and team chat colors for the input line.
    /// </summary>
    uint GetConsoleMessageColor(int msg_type)
    {
        switch (msg_type)
        {
            /// Normal
            case 0:        return MHelpers.ColorFromRGBA(200, 200, 200, 255);
            case 1:     return MHelpers.ColorFromRGBA(240, 240, 240, 255);
            
            /// Chat
            case 2:     return MHelpers.ColorFromRGBA(150, 174, 190, 255);
            
            /// Team chat
            case 3:     return MHelpers.ColorFromRGBA(120, 140, 179, 255);

            default:    return MHelpers.ColorFromRGBA(255, 255, 255, 255);
        }
    }

    /// <summary>
    /// Seconds left before the oldest recent chat line retires; it resets to LINE_TIME after each
    /// retirement.
    /// </summary>
    float lastLineTime = 6.0f;
    
    /// <summary>
    /// Draws the playback clock and speed bar, forwards waiting team chat, then draws the chat
    /// input line with its blinking caret, a fading retired line, and up to MAX_LINES recent lines
    /// centred at x 512.
    /// </summary>
    private void RenderConsole()
    {
        bool canDrawText = true;
        // Playback time of 65.5 s shows as "01:05:50": minutes, seconds, then hundredths.
        if (MHelpers.IsPlayback())
        {
            int playBackMinutes = (int)(MHelpers.PlaybackTime / 60.0f);
            int playBackSeconds = (int)(MHelpers.PlaybackTime % 60.0f);
            int playBackMicroseconds = (int)((MHelpers.PlaybackTime % 1.0f) * 100.0f);

            string playBackTimeString = string.Format("{0:00}", playBackMinutes) + ":" +
                                            string.Format("{0:00}", playBackSeconds) + ":" +
                                            string.Format("{0:00}", playBackMicroseconds);


            if (canDrawText)
                MCanvas.TextCenteredf(MCanvas.MediumFont, MHelpers.ColorFromRGBA(255, 255, 255, 255),
                                256 * 2, 750, playBackTimeString);

            // The bar width is 120 units per unit of SpeedScale, centred on 512; normal speed
            // gives 120.
            int widthOfBar = (int)(MHelpers.SpeedScale * 120.0f);
            if (canDrawText)
                MCanvas.Box(MHelpers.ColorFromRGBA(255, 255, 255, 255),
                                256 * 2 - widthOfBar / 2, 715, widthOfBar, 20, LoadingBar[LoadingBar.Length - 1]);
        }

        // A team chat line typed in the console is taken out and sent through the local Player;
        // without a Player it stays waiting.
        if (MGUIConsole.IsTeamChatWaiting())
        {
            if (LocalAvatar is Player)
            {
                string newTeamChat = MGUIConsole.GetWaitingTeamChat();
                MGUIConsole.ClearWaitingTeamChat();
                ((Player)LocalAvatar).SendTeamChat(newTeamChat);
            }
        }

        // Chat is drawn when the console is closed or the chat line is open.
        if (!MGUIConsole.IsConsoleOn() || MGUIConsole.IsChatLineOn())
        {
            // draw last 5 lines, and if player has hit '/' do text entry
            if (MGUIConsole.DrawChatLines == false)
            {
                // Returns early when there are no recent lines, no fading line and no input line.
                int recentLines = MGUIConsole.RecentLines;
                if (recentLines == 0 && MGUIConsole.FadeLineOpacityFactor == 0 &&
                    !MGUIConsole.IsChatLineOn())
                {
                    return;
                }
                List<MHistoryLine> history = MGUIConsole.GetChatHistory();

                uint col = 0;

                int lineHeight = MCanvas.GetTextSizeY(GameFonts.HUDFont8, "T");

                int Yo = 20;//start position
                int Xo = 512;
                // While the chat line is open, the input is drawn at y 190 with a prefix and a
                // caret.
                if (MGUIConsole.IsChatLineOn())
                {
                    if ((MHelpers.Seconds - LastShowedChatTime) < 0.1f)
                    {
                        MGUIConsole.CursorPosition = 0;
                        MGUIConsole.EditingLine = "";
                    }
                    // Input over 92 characters is cut to 92, and the cursor is pulled back inside
                    // it.
                    if (MGUIConsole.EditingLine.Length > 92)
                    {
                        MGUIConsole.EditingLine = MGUIConsole.EditingLine.Substring(0, 92);
                        if (MGUIConsole.CursorPosition > 92)
                            MGUIConsole.CursorPosition = 92;
                    }
                    int yy = 230 - 40;
                    int xx = 512;
                    string CharsToWrite;
                    int Correction;
                    // Correction is the prefix length: "(Team) Say: " is 12 characters and "Say: "
                    // is 5, so the caret is measured from the prefix plus the typed text before
                    // the cursor.
                    if (MGUIConsole.IsTeamChat())
                    {
                        CharsToWrite = "(Team) Say: " + MGUIConsole.EditingLine;
                        Correction = 5 + 7;
                        col = MHelpers.ColorFromRGBA(120, 140, 179, 255);
                    }
                    else
                    {
                        CharsToWrite = "Say: " + MGUIConsole.EditingLine;
                        Correction = 5;
                        col = MHelpers.ColorFromRGBA(150, 174, 190, 255);
                    }

                    if (canDrawText)
                        MCanvas.TextCenteredf(GameFonts.HUDFont8, col, xx, yy, CharsToWrite);
                    // The caret shows while sin(9t) is positive, so it blinks on and off about
                    // every 0.35 s.
                    double SecModTwo = Math.Sin(MHelpers.Seconds * 9);
                    if (SecModTwo > 0)
                    {
                        // Caret x is the line centre minus half the full width plus the width up
                        // to the cursor plus one space; with width 200, prefix-to-cursor width 120
                        // and space 5, it is 537.
                        int totsizerX = MCanvas.GetTextSizeX(GameFonts.HUDFont8, CharsToWrite);
                        int sizeloadstrX = MCanvas.GetTextSizeX(GameFonts.HUDFont8,
                        CharsToWrite.Substring(0, MGUIConsole.CursorPosition + Correction));
                        int emptysizeX = MCanvas.GetTextSizeX(GameFonts.HUDFont8, " ");
                        if (canDrawText)
                            MCanvas.TextCenteredf(GameFonts.HUDFont8, col, xx - (totsizerX / 2) + sizeloadstrX + emptysizeX, yy, "_");
                    }
                }

                // The index just above the recent block: with 10 history lines and 3 recent, index
                // 6 fades at the top while 7 to 9 are drawn below it.
                int arraymin = history.Count - recentLines - 1;

                // Alpha follows the fade factor, e.g. 0.5 gives 127, and drops by DeltaTime each
                // frame, so a full fade takes one second of scaled time.
                if (arraymin > -1 && arraymin < history.Count && MGUIConsole.FadeLineOpacityFactor > 0.0f)
                {
                    uint lineCol = GetConsoleMessageColor(history[arraymin].Type);
                    lineCol = MHelpers.ColorSetAlpha(lineCol, (int)(255 * MGUIConsole.FadeLineOpacityFactor));
                    if (history[arraymin].Type == 3)
                    {
                        if (canDrawText)
                            MCanvas.TextCenteredf(GameFonts.HUDFont8, lineCol, Xo, Yo,
                                                                "(Team) " + history[arraymin].Text);
                    }
                    else
                        if (canDrawText)
                            MCanvas.TextCenteredf(GameFonts.HUDFont8, lineCol, Xo, Yo, history[arraymin].Text);
                    MGUIConsole.FadeLineOpacityFactor -= MHelpers.DeltaTime;
                    if (MGUIConsole.FadeLineOpacityFactor <= 0.0f)
                        MGUIConsole.FadeLineOpacityFactor = 0.0f;
                }


                // With no recent lines, only the input line and fading line are drawn.
                if (recentLines == 0)
                    return;
                // More than MAX_LINES recent lines are cut to MAX_LINES, and the fade restarts at
                // full opacity.
                if (recentLines > MAX_LINES)
                {
                    MGUIConsole.FadeLineOpacityFactor = 1.0f;
                    MGUIConsole.RecentLines = MAX_LINES;
                }

                for (int i = 0; i < MGUIConsole.RecentLines; i++)
                {
                    // Recent lines stack from y 20 + lineHeight down, one line height apart.
                    int calledLineHeight = 20 + lineHeight + lineHeight * i;

                    int ConsoleType = history[history.Count - MGUIConsole.RecentLines + i].Type;
                    if (ConsoleType == 3)
                    {
                        if (canDrawText)
                            MCanvas.TextCenteredf(GameFonts.HUDFont8, GetConsoleMessageColor(ConsoleType), Xo, calledLineHeight,
                        "(Team) " + history[history.Count - MGUIConsole.RecentLines + i].Text);
                    }
                    else
                        if (canDrawText)
                            MCanvas.TextCenteredf(GameFonts.HUDFont8, GetConsoleMessageColor(ConsoleType), Xo, calledLineHeight,
                        history[history.Count - MGUIConsole.RecentLines + i].Text);
                }
                // Every LINE_TIME seconds the oldest recent line leaves the block and becomes the
                // fading line at the top.
                lastLineTime -= MHelpers.DeltaTime;
                if (lastLineTime <= 0)
                {
                    MGUIConsole.RecentLines--;
                    MGUIConsole.FadeLineOpacityFactor = 1.0f;
                    if (MGUIConsole.RecentLines >= 0)
                        lastLineTime = LINE_TIME;
                }
            }
        }
    }

    /// <summary>
    /// At most five recent chat lines show, each for six seconds before retiring.
    /// </summary>
    int MAX_LINES = 5;
    float LINE_TIME = 6.0f;

    /// <summary>
    /// Draws RakNet statistics for the first client that is not the server, as 15-unit rows from
    /// (30, 140), then returns.
    /// </summary>
    public void PrintNetworkStats()
    {
        List<MNetworkClient> ServerClients = MNetworkClient.GetNetworkClients();
        foreach (MNetworkClient client in ServerClients)
        {
            if (!client.IsServer)
            {
            MRakNetStatisticsStruct stats = client.GetServerStatistics();
            int spacer = 15;
            int x = 30;
            int y = 140;
            uint col = MHelpers.FullBrightColor;
            MCanvas.Textf(MCanvas.SmallFont, col, x, y, "____Network Statistics____");
            y += spacer;
            MCanvas.Textf(MCanvas.SmallFont, col, x, y, "Ack Bits Sent: " + stats.acknowlegementBitsSent);
            y += spacer;
            MCanvas.Textf(MCanvas.SmallFont, col, x, y, "Acks Pending: " + stats.acknowlegementsPending);
            y += spacer;
            MCanvas.Textf(MCanvas.SmallFont, col, x, y, "Acks Received: " + stats.acknowlegementsReceived);
            y += spacer;
            MCanvas.Textf(MCanvas.SmallFont, col, x, y, "Acks Sent: " + stats.acknowlegementsSent);
            y += spacer;
            MCanvas.Textf(MCanvas.SmallFont, col, x, y, "Bits Received: " + stats.bitsReceived);
            y += spacer;
            MCanvas.Textf(MCanvas.SmallFont, col, x, y, "Bits With Bad CRC Received: " + stats.bitsWithBadCRCReceived);
            y += spacer;
            MCanvas.Textf(MCanvas.SmallFont, col, x, y, "Connection Start Time: " + stats.connectionStartTime);
            y += spacer;
            MCanvas.Textf(MCanvas.SmallFont, col, x, y, "Dupe Acks Received: " + stats.duplicateAcknowlegementsReceived);
            y += spacer;
            MCanvas.Textf(MCanvas.SmallFont, col, x, y, "Dupe Msgs Received: " + stats.duplicateMessagesReceived);
            y += spacer;
            MCanvas.Textf(MCanvas.SmallFont, col, x, y, "Encryption Bits Sent: " + stats.encryptionBitsSent);
            y += spacer;
            MCanvas.Textf(MCanvas.SmallFont, col, x, y, "Internal Output Queue Size: " + stats.internalOutputQueueSize);
            y += spacer;
            MCanvas.Textf(MCanvas.SmallFont, col, x, y, "Invalid Messages Received: " + stats.invalidMessagesReceived);
            y += spacer;
            MCanvas.Textf(MCanvas.SmallFont, col, x, y, "Message Data Bits Resent: " + stats.messageDataBitsResent);
            y += spacer;
            MCanvas.Textf(MCanvas.SmallFont, col, x, y, "Message Data Bits Sent: " +
            stats.messageDataBitsSent0 + ", " +
            stats.messageDataBitsSent1 + ", " +
            stats.messageDataBitsSent2 + ", " +
            stats.messageDataBitsSent3);
            y += spacer;
            MCanvas.Textf(MCanvas.SmallFont, col, x, y, "Message Resends: " + stats.messageResends);
            y += spacer;
            MCanvas.Textf(MCanvas.SmallFont, col, x, y, "Message Send-Buffer: " +
            stats.messageSendBuffer0 + ", " +
            stats.messageSendBuffer1 + ", " +
            stats.messageSendBuffer2 + ", " +
            stats.messageSendBuffer3);
            y += spacer;
            MCanvas.Textf(MCanvas.SmallFont, col, x, y, "Message On-Resend Queue: " + stats.messagesOnResendQueue);
            y += spacer;
            MCanvas.Textf(MCanvas.SmallFont, col, x, y, "Messages Received: " + stats.messagesReceived);
            y += spacer;
            MCanvas.Textf(MCanvas.SmallFont, col, x, y, "Messages Sent: " +
            stats.messagesSent0 + ", " +
            stats.messagesSent1 + ", " +
            stats.messagesSent2 + ", " +
            stats.messagesSent3);
            y += spacer;
            MCanvas.Textf(MCanvas.SmallFont, col, x, y, "Messages Total Bits Resent: " + stats.messagesTotalBitsResent);
            y += spacer;
            MCanvas.Textf(MCanvas.SmallFont, col, x, y, "Messages Waiting for Reassembly: " + stats.messagesWaitingForReassembly);
            y += spacer;
            MCanvas.Textf(MCanvas.SmallFont, col, x, y, "Message Total Bits Sent: " +
            stats.messageTotalBitsSent0 + ", " +
            stats.messageTotalBitsSent1 + ", " +
            stats.messageTotalBitsSent2 + ", " +
            stats.messageTotalBitsSent3);
            y += spacer;
            MCanvas.Textf(MCanvas.SmallFont, col, x, y, "Number of Split Messages: " + stats.numberOfSplitMessages);
            y += spacer;
            MCanvas.Textf(MCanvas.SmallFont, col, x, y, "Number of Unsplit Messages: " + stats.numberOfUnsplitMessages);
            y += spacer;
            MCanvas.Textf(MCanvas.SmallFont, col, x, y, "Ordered Messages Out of Order: " + stats.orderedMessagesOutOfOrder);
            y += spacer;
            MCanvas.Textf(MCanvas.SmallFont, col, x, y, "Packets Containing Only Acknowledgements: " + stats.packetsContainingOnlyAcknowlegements);
            y += spacer;
            MCanvas.Textf(MCanvas.SmallFont, col, x, y, "Packets Containing Only Acknowledgements & Resends: " + stats.packetsContainingOnlyAcknowlegementsAndResends);
            y += spacer;
            MCanvas.Textf(MCanvas.SmallFont, col, x, y, "Packets Received: " + stats.packetsReceived);
            y += spacer;
            MCanvas.Textf(MCanvas.SmallFont, col, x, y, "Packets Sent: " + stats.packetsSent);
            y += spacer;
            MCanvas.Textf(MCanvas.SmallFont, col, x, y, "Packets With Bad CRC Received: " + stats.packetsWithBadCRCReceived);
            y += spacer;
            MCanvas.Textf(MCanvas.SmallFont, col, x, y, "Sequenced Messages In Order: " + stats.sequencedMessagesInOrder);
            y += spacer;
            MCanvas.Textf(MCanvas.SmallFont, col, x, y, "Sequenced Messages Out of Order: " + stats.sequencedMessagesOutOfOrder);
            y += spacer;
            MCanvas.Textf(MCanvas.SmallFont, col, x, y, "Total Bits Sent: " + stats.totalBitsSent);
            y += spacer;
            MCanvas.Textf(MCanvas.SmallFont, col, x, y, "Total Splits: " + stats.totalSplits);
            y += spacer;
            MCanvas.Textf(MCanvas.SmallFont, col, x, y, "Window Size: " + stats.windowSize);
            return;
            }
        }
    }

    public static void DrawMouseOverText(uint color, string text)
    {
        DrawMouseOverText(color, text, 0);
    }

    /// <summary>
    /// Types the text in beside the crosshair, one letter per TimeStep, on its own line (0 to 2);
    /// a new text, or one that was not drawn lately, starts again from its first letter.
    /// </summary>
    public static void DrawMouseOverText(uint color, string text, int line)
    {
        if (text != MouseOverText[line] || MHelpers.Seconds - LastMouseOverTime[line] > 0.25f)
        {
            MouseOverText[line] = text;
            LastCursorTime[line] = MHelpers.Seconds;
        }
        LastMouseOverTime[line] = MHelpers.Seconds;
        int shown = Math.Min(text.Length, (int)((MHelpers.Seconds - LastCursorTime[line]) / TimeStep[line]));
        ShownCursor[line] = shown < text.Length;
        MCanvas.Textf(MCanvas.SmallFont, color, 512 + 24, 384 + 16 + 14 * line, text.Substring(0, shown) + (ShownCursor[line] ? "_" : ""));
    }

    /// <summary>
    /// Respawns queued breakables on the server at most once every 5 seconds. An object must have
    /// waited 30 seconds since its last spawn and have no player within 15 units. Up to 25 respawn
    /// per pass; the rest stay queued.
    /// </summary>
    public void RespawnBreakableObjects()
    {
        if (m_LoadedWorld != null && m_LoadedWorld.IsServer && 
            MHelpers.Seconds - m_lastBreakablesRespawn > 5)
        {
            // j counts respawns only, so skipped objects do not use up the 25-per-pass limit.
            for (int i = 0, j = 0; i < GameCore.m_BreakablesQueue.Count && j < 25; i++)
            {
                BreakableObject bo = GameCore.m_BreakablesQueue[i] as BreakableObject;
                if (MHelpers.Seconds - bo.LastSpawnTime >= 30.0f)
                {
                    // check if there's a player near the object
                    bool spawn = true;

                    foreach (Player p in Player.Players)
                    {
                        if (p.DistanceFromLocation(bo.m_SavedLocation) < 15.0f)
                        {
                            spawn = false;
                            break;
                        }
                    }

                    if (spawn)
                    {
                        j++;
                        bo.DoSpawn();
                        // After RemoveAt, i is decremented so the entry that slid into slot i is
                        // checked next.
                        GameCore.m_BreakablesQueue.RemoveAt(i);
                        i--;
                    }
                }
            }
            // The 5-second timer restarts even when nothing was respawned.
            m_lastBreakablesRespawn = MHelpers.Seconds;
        }
    }

    /// <summary>
    /// Starts at 0, so the first check passes once game time passes 5 seconds.
    /// </summary>
    float m_lastBreakablesRespawn = 0;
}
