/*
 * Drives whole game sessions through GameRun to check several things: starting a map, the main
 * menu's New Game panel, team selection, spectating, the end-of-match join refusal, and the server
 * and local console commands. Each test sets its module flags before Start. It then runs a fixed
 * number of frames after each input, so the game has ticked before the assertions read its state.
 * Input goes in through MInput.HostPress/HostRelease, MGUIDialog.HostClick and MClient.Say.
 * Results come from game singletons and the captured output. Private GUI fields are read by
 * reflection.
 */
using System.IO;
using System.Linq;
using ScriptingSystem;
using Xunit;

namespace Game.Tests
{
    public class StartTests
    {
        // ---- B. Starting and joining ----

        [Fact]
        public void StartMapSpawnsTheLocalPlayerAtASpawnPointWithTheRifle()
        {
            using (var run = new GameRun("Arena.xml", GameRun.Map()))
            {
                // Only AutoSpawn joins (the auto-balance join is off).
                run.SetModule("AutoBalanceTeams", "0");
                run.Start("CF_StartMap=Arena.xml");
                run.Frames(10);
                Assert.NotNull(GameState.Instance);
                Player me = Assert.IsType<Player>(GameCore.Game.LocalAvatar);
                // Any of the map's spawn points is accepted, within 0.01, because the test doesn't
                // depend on which one was picked.
                Assert.Contains(PlayerSpawnPoint.PlayerSpawnPoints.Cast<PlayerSpawnPoint>(),
                    point => (point.Location - me.Location).Length() < 0.01f);
                Assert.IsType<CellFactor.AssaultRifle>(me.GetInventoryInSlot(1));
                Assert.Contains("Player has entered the game.", run.Output);
            }
        }

        [Fact]
        public void StartMapThatCannotBeFoundShowsTheMessageAndTheMenu()
        {
            using (var run = new GameRun())
            {
                run.Start("CF_StartMap=Nowhere.xml");
                run.Frames(10);
                // Message boxes show up in the captured output with a "[message box]" prefix.
                Assert.Contains("[message box] Can't find map", run.Output);
                Assert.True(GameState.Gui_MainMenu.Visible);
                Assert.Null(GameState.Instance);
                Assert.Null(GameCore.Game.LocalAvatar);
            }
        }

        [Fact]
        public void NewGameBeginGameThenBeginHostLoadTheChosenMap()
        {
            using (var run = new GameRun())
            {
                // A .reb beside the .xml must not be loaded after it.
                WriteMap(run, "Arena/Arena.xml", GameRun.Map());
                WriteMap(run, "Bunker/Bunker.reb", GameRun.Map());
                WriteMap(run, "Bunker/Bunker.xml", GameRun.Map());
                run.Start();
                Assert.Null(MGUIDialog.HostClick("GUI_MainMenu", "NewGameButton"));
                // The 20 frames let the New Game panel open before its list is clicked.
                run.Frames(20);
                // Clicking the list selects an entry, and MapName reads back its text, so the test
                // needn't know which map ends up selected.
                Assert.Null(MGUIDialog.HostClick("GUI_NewGame", "MapsList"));
                string map = MapName();
                // Begin Game starts a single-player game on the selected map, so IsMultiplayer
                // stays false.
                Assert.Null(MGUIDialog.HostClick("GUI_NewGame", "mguiButton3"));
                run.Frames(5);
                Assert.EndsWith(map + ".xml", LoadedMap());
                Assert.False(MServer.IsMultiplayer);
                Assert.False(GameState.Gui_MainMenu.Visible);
                Assert.IsType<Player>(GameCore.Game.LocalAvatar);

                // The menu reopens on the New Game panel; Begin Host starts a listen server.
                MInput.HostPress("Toggle_Gui");
                // Toggle_Gui is held across 20 frames so the menu is open before the panel's
                // button is clicked.
                run.Frames(20);
                MInput.HostRelease("Toggle_Gui");
                Assert.Null(MGUIDialog.HostClick("GUI_NewGame", "mguiButton2"));
                run.Frames(5);
                // The same map is loaded again, now as a multiplayer game.
                Assert.EndsWith(map + ".xml", LoadedMap());
                Assert.True(MServer.IsMultiplayer);
            }
        }

        [Fact]
        public void NewGameRefusesAMapOfAnotherModule()
        {
            using (var run = new GameRun())
            {
                // The World element names a module other than the game's. Begin Game is clicked
                // without a list pick, so the panel's current selection is loaded.
                WriteMap(run, "Other/Other.xml", "<World Module=\"OtherModule\" />");
                run.Start();
                Assert.Null(MGUIDialog.HostClick("GUI_MainMenu", "NewGameButton"));
                run.Frames(20);
                Assert.Null(MGUIDialog.HostClick("GUI_NewGame", "mguiButton3"));
                run.Frames(5);
                Assert.Contains("[message box] Can't load map: Map is incompatible with game module", run.Output);
                // An empty FileName shows that no world stayed loaded after the refusal.
                Assert.Equal("", GameCore.Game.LoadedWorld.FileName);
                Assert.Null(GameState.Instance);
            }
        }

        [Fact]
        public void TeamGameSelectTeamClickJoinsThatTeam()
        {
            using (var run = Spectating("TeamGame"))
            {
                // While spectating, PsiPush asks to join; with TeamGame on, it opens team
                // selection instead of joining at once.
                Press("PsiPush", run);
                Assert.True(GameState.Gui_SelectTeam.IsShowing());
                // Hovering team 2 slides its button 10 px left, however long it lasts, and back.
                MGUIControl team2 = (MGUIControl)typeof(GUI_SelectTeam).GetField("mguiButton2",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(GameState.Gui_SelectTeam);
                float x = team2.LocationVector.x;
                team2.MouseOver = true;
                run.Frames(30);
                // The exact x - 10 after 30 frames, and x again after 30 more, show the slide is a
                // fixed offset.
                Assert.Equal(x - 10, team2.LocationVector.x);
                team2.MouseOver = false;
                run.Frames(30);
                Assert.Equal(x, team2.LocationVector.x);
                Assert.Null(MGUIDialog.HostClick("GUI_SelectTeam", "mguiButton2"));
                run.Frames(40);
                Assert.False(GameState.Gui_SelectTeam.IsShowing());
                // Team 2 is the one announced as Venom Squad in the output.
                Assert.Equal(2, Assert.IsType<Player>(GameCore.Game.LocalAvatar).Team);
                Assert.Contains("Player has entered the game on Venom Squad", run.Output);
            }
        }

        [Fact]
        public void DeathmatchPsiPushJoinsWithoutTeamSelect()
        {
            using (var run = Spectating())
            {
                Press("PsiPush", run);
                Assert.False(GameState.Gui_SelectTeam.IsShowing());
                Assert.IsType<Player>(GameCore.Game.LocalAvatar);
            }
        }

        [Fact]
        public void SpectatorFliesFollowsZoomsAndStopsThePhysics()
        {
            using (var run = Spectating("BotsInMultiplayer", "DeathmatchGameAIBots"))
            {
                // Activate follows the bot in view, seen across the world's origin.
                PlayerBase bot = PlayerBase.Players[0];
                MVector look = bot.Location - GameState.Instance.Location;
                MInput.mouseYaw = MHelpers.GetYawFromDir(look);
                MInput.mousePitch = MHelpers.GetPitchFromDir(look);
                // One frame applies the new yaw and pitch before Activate picks a target.
                run.Frames(1);
                Press("Activate", run);
                Assert.True((GameState.Instance.Location - bot.Location).Length() < 3);
                // After AltFire the camera moves under WALK_FORWARDS, travelling more than 5 units
                // in 10 frames.
                Press("AltFire", run);

                MVector start = new MVector(GameState.Instance.Location);
                MInput.HostPress("WALK_FORWARDS");
                run.Frames(10);
                MInput.HostRelease("WALK_FORWARDS");
                Assert.True((GameState.Instance.Location - start).Length() > 5);

                Press("Fire", run);
                run.Frames(30);
                // Fire brings the camera back within 3 of the bot, and LocalAvatar stays null, so
                // following never joins the game.
                Assert.True((GameState.Instance.Location - bot.Location).Length() < 3);
                Assert.Null(GameCore.Game.LocalAvatar);

                // The zoom keys (read in the render pass): out, out, in puts the camera 2.6 from the bot.
                Press("ZoomOut", run);
                Press("ZoomOut", run);
                Press("ZoomIn", run);
                // The distance is measured from 0.6 above the bot's location and compared to 3
                // decimal places.
                Assert.Equal(2.6f, (GameState.Instance.Location - bot.Location - MHelpers.VectorUp * 0.6f).Length(), 3);

                // Crouch stops the physics, so a pushed body halts; Crouch again and it moves on.
                NetRigidBody body = GameCore.Game.LoadedWorld.MActors.OfType<NetRigidBody>().Single();
                body.AddImpulse(new MVector(0, 0, 5));
                Press("Crouch", run);
                MVector halted = new MVector(body.Location);
                run.Frames(5);
                // Positions are compared through ToString, so they must match to the printed
                // precision.
                Assert.Equal(halted.ToString(), body.Location.ToString());
                Press("Crouch", run);
                // The second Crouch's four frames are enough for the body to move more than 0.1.
                Assert.True((body.Location - halted).Length() > 0.1f);
            }
        }

        [Fact]
        public void JoinIsRefusedWhileTheEndGameTimerRuns()
        {
            using (var run = new GameRun("Arena.xml", GameRun.Map()))
            {
                // The match ends after 1 second, so the 40 frames below reach the win and the
                // end-game timer.
                run.SetModule("StartMapMultiplayer", "1");
                run.SetModule("ServerMatchLengthSeconds", "1");
                run.Start("CF_StartMap=Arena.xml");
                run.Frames(40);
                Assert.Contains("Player won the game!", run.Output);
                Assert.Null(GameCore.Game.LocalAvatar);

                // A join requested while that timer runs leaves no avatar, and the join message
                // still appears only once.
                GameCore.Game.JoinGame(0);
                run.Frames(30);
                Assert.Null(GameCore.Game.LocalAvatar);
                Assert.Equal(1, Count(run.Output, "Player has entered the game."));
                // The timer's end restarts the map, and the player joins again.
                run.Frames(600);
                Assert.Equal(2, Count(run.Output, "Player has entered the game."));
            }
        }

        // ---- C. Console and chat ----

        [Fact]
        public void ServerConsoleCommandsOfAnAdmin()
        {
            using (var run = new GameRun("Arena.xml", GameRun.Map()))
            {
                run.Start("CF_StartMap=Arena.xml");
                run.Frames(5);
                Player me = (Player)GameCore.Game.LocalAvatar;
                // "admin" is accepted as the password here; "wrong" is refused in
                // ServerConsoleRefusals.
                Say(run, "/login admin");
                Say(run, "/spawn OilBarrel");
                Assert.Single(GameCore.Game.LoadedWorld.MActors.OfType<OilBarrel>());
                Say(run, "/setdaytime 12:30");
                // 12:30 is read as minutes of the day: 12 × 60 + 30 = 750.
                Assert.Equal(750f, MSkyController.GetDayTime());
                Say(run, "/setdaytimespeed 2");
                Assert.Equal(2f, MSkyController.GetSpeed());
                Say(run, "/enablebreakage 0");
                Assert.False(GamePrefs.Instance.EnableBreakage);
                Say(run, "/rename Bob");
                Assert.Equal("Bob", me.PlayerName);
                Say(run, "/killme");
                Assert.True(me.IsDead());
                Assert.Contains("Player has been renamed to Bob.", run.Output);
                Assert.DoesNotContain("You don't have access", run.Output);

                Say(run, "/restartserver");
                run.Frames(5);
                // The restart drops the spawned barrel and gives the client a new avatar.
                Assert.Empty(GameCore.Game.LoadedWorld.MActors.OfType<OilBarrel>());
                Assert.NotSame(me, GameCore.Game.LocalAvatar);
            }
        }

        [Fact]
        public void SwitchTeamMovesThePlayerToTheOtherTeam()
        {
            using (var run = new GameRun("Arena.xml", GameRun.Map()))
            {
                run.SetModule("TeamGame", "1");
                run.Start("CF_StartMap=Arena.xml");
                run.Frames(5);
                int team = ((Player)GameCore.Game.LocalAvatar).Team;
                Say(run, "/switchteam");
                // 3 - team swaps the two teams: 1 becomes 2 and 2 becomes 1.
                Assert.Equal(3 - team, ((Player)GameCore.Game.LocalAvatar).Team);
            }
        }

        [Fact]
        public void ServerConsoleRefusals()
        {
            using (var run = new GameRun("Arena.xml", GameRun.Map()))
            {
                // With AutoSpawn and auto-balance off, the player hasn't entered yet, which the
                // "Must enter game" refusal needs.
                run.SetModule("AutoSpawn", "0");
                run.SetModule("AutoBalanceTeams", "0");
                run.Start("CF_StartMap=Arena.xml");
                run.Frames(5);
                Say(run, "/spawn OilBarrel");
                Assert.Contains("You don't have access privilige for this command.", run.Output);
                Say(run, "/login wrong");
                Assert.Contains("Adminstrator password incorrect.", run.Output);
                Assert.False(MNetworkClient.ServerNetworkClient.IsAdministrator);
                Say(run, "/login admin");
                Say(run, "/login admin");
                Assert.Contains("You are already administrator.", run.Output);
                Say(run, "/spawn OilBarrel");
                Assert.Contains("Must enter game before spawning 'OilBarrel'.", run.Output);
                // PsiPush joins the game, so the next /spawn gets as far as looking up the class
                // name.
                Press("PsiPush", run);
                Say(run, "/spawn NoSuchThing");
                Assert.Contains("Couldn't spawn 'NoSuchThing'. Check case/spelling.", run.Output);
                Say(run, "/nosuchcommand");
                Assert.Contains("Invalid console command.", run.Output);
                // None of the refused commands left a barrel behind.
                Assert.Empty(GameCore.Game.LoadedWorld.MActors.OfType<OilBarrel>());
            }
        }

        [Fact]
        public void LocalConsoleSayKillShowStatsAndQuit()
        {
            using (var run = new GameRun("Arena.xml", GameRun.Map()))
            {
                run.Start("CF_StartMap=Arena.xml");
                run.Frames(5);
                Player me = (Player)GameCore.Game.LocalAvatar;
                Assert.True(Engine.Core.ProcessLocalConsoleCommand("say hello all"));
                // Chat typed at the local console is broadcast under the "Server Admin" name.
                Assert.Contains("Server Admin: hello all", run.Output);
                Engine.Core.ProcessLocalConsoleCommand("kill Player");
                run.Frames(2);
                Assert.True(me.IsDead());
                Engine.Core.ProcessLocalConsoleCommand("showphysxstats");
                // Carriage returns are removed so the expected newline sequence matches whatever
                // line endings the output uses.
                Assert.Contains("showphysxstats\nAssault Rifle\nCommand executed.", run.Output.Replace("\r", ""));
                Engine.Core.ProcessLocalConsoleCommand("localquit");
                // localquit only raises the shutdown request; the engine is not shut down here.
                Assert.True(Engine.ShutdownRequested);
            }
        }

        // ---- helpers ----

        static void WriteMap(GameRun run, string path, string scene)
        {
            // Maps go under Media/Maps in the run's folder. The directory is created first because
            // paths such as "Arena/Arena.xml" include a subfolder.
            string file = Path.Combine(run.Folder, "Media", "Maps", path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, scene);
        }

        // Arena (with a spectator spawn point and a body) loaded with no auto join; the named
        // module flags are turned on.
        static GameRun Spectating(params string[] flags)
        {
            // Adds a spawn point for team -1 and one rigid body 20 units up, which the spectator
            // test pushes.
            var run = new GameRun("Arena.xml", GameRun.Map("<Actor Class=\"PlayerSpawnPoint\" Location=\"0 0 -5\" Team=\"-1\" />"
                + "<Actor Class=\"NetRigidBody\" Location=\"0 2 20\" />"));
            run.SetModule("AutoSpawn", "0");
            run.SetModule("AutoBalanceTeams", "0");
            foreach (string flag in flags)
                run.SetModule(flag, "1");
            run.Start("CF_StartMap=Arena.xml");
            run.Frames(10);
            // Each caller starts in a known state: spectating, with no avatar.
            Assert.Null(GameCore.Game.LocalAvatar);
            return run;
        }

        /// <summary>
        /// The control is held for one frame, then three more frames run after release so that its
        /// effects are in place, four frames in all.
        /// </summary>
        static void Press(string control, GameRun run)
        {
            MInput.HostPress(control);
            run.Frames(1);
            MInput.HostRelease(control);
            run.Frames(3);
        }

        static void Say(GameRun run, string text)
        {
            MClient.Say(text);
            // One frame lets the server handle the command before the caller checks the result.
            run.Frames(1);
        }

        static string MapName()
        {
            GUI_NewGame panel = GameState.Gui_MainMenu.DialogNewGame;
            // MapsList is a non-public instance field, so reflection is needed to read the
            // selected entry.
            var list = (MGUIListBox)typeof(GUI_NewGame).GetField("MapsList", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(panel);
            return list.SelectedItemText;
        }

        static int Count(string text, string part)
        {
            // Counts non-overlapping occurrences. For example, splitting "a x b x" on "x" gives 3
            // pieces, so the count is 2.
            return text.Split(new[] { part }, System.StringSplitOptions.None).Length - 1;
        }

        static string LoadedMap()
        {
            // Slashes are normalized so EndsWith checks work with either path separator.
            return GameCore.Game.LoadedWorld.FileName.Replace('\\', '/');
        }
    }
}
