/*
 * Runs the game in-process against small inline levels and checks the world objects and rules.
 * Each test builds a GameRun from level XML, sets its modules before Start, advances the
 * simulation with Frames, and drives the local player through MInput presses that are always
 * released afterwards. Static helpers scan GameCore.Game.LoadedWorld.MActors by exact runtime type
 * name to find, count or test actors. Engine.FixedStep is static state shared by all runs, so
 * tests that change it to cover long spans restore the saved value in a finally block.
 */
using System;
using System.Collections.Generic;
using ScriptingSystem;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// World objects and rules (jobs 21-24): breakables, destroyables, the pit plane, the actor
    /// spawner, the level's game config, and the time and score limits.
    /// </summary>
    public class WorldTests
    {
        // The local player spawns at (0 0 10) looking along +z with the eye at y 0.74, so actors at
        // x 0, y 0.7 and a larger z are in the rifle's line of fire.
        const string Spawn = "<Actor Class=\"PlayerSpawnPoint\" Location=\"0 0 10\" Team=\"1\" />";

        /// <summary>
        /// Bullet damage needs the local player's rifle, so the crate sits in the line of fire
        /// described above Spawn.
        /// </summary>
        [Fact]
        public void BreakableCrateBreaksUnderFireAndComesBackAfter30Seconds()
        {
            // MyHealth 14 takes two 7-damage bullets to exactly 0; the effect file is loaded as its .reb.
            using (var run = new GameRun("Arena.xml", "<World>" + Spawn
                + "<Actor Class=\"BreakableCrate\" Location=\"0 0.7 30\" MyHealth=\"14\" PieceEffectFileName0=\"Smoke.xml\" /></World>"))
            {
                // The folder and the .reb file are written into the run's folder before Start, so
                // the crate's effect file is present when the level is loaded.
                System.IO.Directory.CreateDirectory(run.Folder + "/Media/Actors");
                System.IO.File.WriteAllText(run.Folder + "/Media/Actors/smoke.reb", "<World><Actor Class=\"Effect_ShadedParticles\" /></World>");
                run.Start("CF_StartMap=Arena.xml");
                // These frames let the level load and the player spawn before any shot; this test
                // and the next two do the same.
                run.Frames(150);
                Destroyable crate = Find("BreakableCrate");
                Assert.Equal(14, crate.GetHealth());

                // Holding fire for 30 frames is enough to drop the crate to 0, which hides it and
                // spawns exactly one particle effect from the .reb file.
                Shoot(run, 30);
                Assert.True(crate.IsHidden);
                Assert.Equal(1, Count("Effect_ShadedParticles"));

                float step = Engine.FixedStep;
                try
                {
                    // With a half-second step, 50 frames are 25 s of game time, short of the 30 s
                    // respawn, and the next 22 frames bring the total to 36 s, past it.
                    Engine.FixedStep = 0.5f;
                    run.Frames(50);
                    Assert.True(crate.IsHidden);
                    run.Frames(22);
                }
                finally
                {
                    Engine.FixedStep = step;
                }
                // When the crate comes back it has its full MyHealth and its original location.
                Assert.False(crate.IsHidden);
                Assert.Equal(14, crate.GetHealth());
                Assert.Equal("0 0.7 30", crate.Location.ToString());
            }
        }

        /// <summary>
        /// The barrel first leaks and then explodes under sustained fire. The blast removes the
        /// Destroyable 3 units behind it and the container 3 units to its side, and the container's
        /// own break adds its debris.
        /// </summary>
        [Fact]
        public void OilBarrelLeaksThenExplodesAndTakesWhatIsNearWithIt()
        {
            using (var run = new GameRun("Arena.xml", "<World>" + Spawn
                + "<Actor Class=\"OilBarrel\" Location=\"0 0.7 30\" />"
                + "<Actor Class=\"Destroyable\" Location=\"0 0.7 33\" />"
                + "<Actor Class=\"PlutoniumContainer\" Location=\"3 0.7 30\" /></World>"))
            {
                run.Start("CF_StartMap=Arena.xml");
                run.Frames(150);
                Destroyable barrel = Find("OilBarrel");
                Destroyable near = Find("Destroyable");

                MInput.HostPress("Fire");
                // The loop stops on the frame the leak appears, up to 30 frames, so the next
                // asserts see the barrel damaged but still in the world.
                for (int i = 0; i < 30 && Count("OilSource") == 0; i++)
                    run.Frames(1);
                Assert.Equal(1, Count("OilSource"));
                Assert.True(InWorld(barrel));
                Assert.True(barrel.GetHealth() < 20);

                // Fire stays held for 20 more frames, which finishes the barrel; release comes
                // only afterwards.
                run.Frames(20);
                MInput.HostRelease("Fire");
                Assert.False(InWorld(barrel));
                Assert.False(InWorld(near));
                // A destroyed actor must also leave the static Destroyable.Destroyables list, not
                // just the loaded world.
                Assert.False(Destroyable.Destroyables.Contains(near));
                Assert.Equal(0, Count("PlutoniumContainer"));
                Assert.Equal(4, Count("OilBarrelDebris"));
                Assert.Equal(5, Count("PlutoniumContainerDebris"));
            }
            // A dedicated server has no leak emitter: hit at the middle, the barrel leaks for 5 s,
            // and a shot 4 s later, under 2 s left, shatters it with no blast.
            using (var run = new GameRun("Arena.xml", "<World>" + Spawn
                + "<Actor Class=\"OilBarrel\" Location=\"0 0.7 30\" />"
                + "<Actor Class=\"Destroyable\" Location=\"0 0.7 33\" /></World>"))
            {
                run.Start("-dedicated", "CF_StartMap=Arena.xml");
                run.Frames(150);
                Destroyable barrel = Find("OilBarrel");
                // With no local player, damage is applied directly on the server, at the barrel's
                // own location and travelling along +z.
                barrel.Server_TakeDamage(DamageType.BULLET, 7, null, new MVector(barrel.Location), new MVector(0, 0, 1), 0);
                run.Frames(240);
                barrel.Server_TakeDamage(DamageType.BULLET, 7, null, new MVector(barrel.Location), new MVector(0, 0, 1), 0);
                run.Frames(5);
                Assert.False(InWorld(barrel));
                // The neighbour at z 33 survives, which shows the shattered barrel did not blast.
                Assert.NotNull(Find("Destroyable"));
            }
        }

        [Fact]
        public void PlutoniumContainerShotCountsDownSevenSecondsThenExplodes()
        {
            // The container alone has health 20 here; the test uses that value to detect the first
            // hit.
            using (var run = new GameRun("Arena.xml", "<World>" + Spawn
                + "<Actor Class=\"PlutoniumContainer\" Location=\"0 0.7 30\" /></World>"))
            {
                // Modules are set before Start; the explosion still happens in this test with this
                // module at 0.
                run.SetModule("ExplodePlutoniumContainers", "0");
                run.Start("CF_StartMap=Arena.xml");
                run.Frames(150);
                Destroyable container = Find("PlutoniumContainer");

                MInput.HostPress("Fire");
                // Fire is held only until the first hit lands, at most 30 frames, so the countdown
                // starts once and the container is not shot to pieces.
                for (int i = 0; i < 30 && container.GetHealth() == 20; i++)
                    run.Frames(1);
                MInput.HostRelease("Fire");
                Assert.True(container.GetHealth() < 20);

                // The explosion is bracketed: still present 195 frames after the hit, gone with 5
                // debris pieces 20 frames later.
                run.Frames(195);
                Assert.True(InWorld(container));
                Assert.Equal(0, Count("PlutoniumContainerDebris"));
                run.Frames(20);
                Assert.False(InWorld(container));
                Assert.Equal(5, Count("PlutoniumContainerDebris"));
            }
        }

        [Fact]
        public void PitPlaneKillsWhatIsBelowItTheSpawnerRespawnsAndGameConfigSetsTheMode()
        {
            // The player spawn and the spawner both sit at y -20, below the pit plane at y -10, so
            // everything they produce falls under the plane.
            using (var run = new GameRun("Arena.xml", "<World>"
                + "<Actor Class=\"PlayerSpawnPoint\" Location=\"0 -20 10\" Team=\"1\" />"
                + "<Actor Class=\"PitPlane\" Location=\"0 -10 0\" />"
                + "<Actor Class=\"ActorSpawner\" Location=\"0 -20 30\" ClassNameToSpawn=\"OilBarrel\" SpawnIntervalSeconds=\"1\" />"
                + "<Actor Class=\"GameConfig\" GameType=\"TEAM_DEATHMATCH\" TimeLimitSeconds=\"60\" /></World>"))
            {
                run.Start("CF_StartMap=Arena.xml");
                // The GameConfig actor applies its values during Start and then removes itself
                // from the world.
                Assert.Equal(GameTypes.TEAM_DEATHMATCH, GameState.Instance.GameType);
                // The range allows for time that passes while Start runs.
                Assert.InRange(GameState.Instance.GameTimeRemainingSeconds, 59f, 60f);
                Assert.Equal(0, Count("GameConfig"));
                // The spawner has already produced a barrel by the time Start returns.
                Destroyable first = Find("OilBarrel");

                run.Frames(60);
                Assert.False(InWorld(first));
                // A player killed by the pit plane gets the suicide message.
                Assert.Contains("Player committed seppuku.", run.Output);
                Assert.True(((Player)MNetworkClient.ServerNetworkClient.ActorAvatar).IsDead());

                run.Frames(30);
                // After 30 more frames the spawner has replaced the removed barrel with a new
                // instance at its own location.
                Destroyable second = Find("OilBarrel");
                Assert.NotNull(second);
                Assert.NotSame(first, second);
                Assert.Equal("0 -20 30", second.Location.ToString());
            }
        }

        [Fact]
        public void TimeLimitDecidesTheWinnerAndTheMapRestarts20SecondsLater()
        {
            // With a one-second limit and a lone player in deathmatch, that player wins as soon as
            // the time runs out.
            using (var run = new GameRun("Arena.xml", "<World>" + Spawn
                + "<Actor Class=\"GameConfig\" GameType=\"DEATHMATCH\" TimeLimitSeconds=\"1\" /></World>"))
            {
                run.Start("CF_StartMap=Arena.xml");
                run.Frames(30);
                GameState game = GameState.Instance;
                Assert.True(game.WonGame);
                Assert.Contains("Player won the game!", run.Output);

                float step = Engine.FixedStep;
                try
                {
                    // At a half-second step, 38 frames are 19 s and the old GameState is still
                    // current; 4 more frames reach 21 s, past the 20 s restart.
                    Engine.FixedStep = 0.5f;
                    run.Frames(38);
                    Assert.Same(game, GameState.Instance);
                    run.Frames(4);
                }
                finally
                {
                    Engine.FixedStep = step;
                }
                Assert.NotSame(game, GameState.Instance);
                // The restart reloads the map, so the player enters a second time and the entry
                // message appears twice.
                Assert.Equal(2, Occurrences(run.Output, "Player has entered the game."));
            }
        }

        /// <summary>
        /// Score limits (0 is none), the time limit deciding by score, and ties. The local player
        /// (Ace) earns the scores by killing a spawned player: a kill is worth 2 to the team (Viper
        /// Squad, or Venom Squad when picked in the team select) and 2 to the player (a head shot).
        /// The time limit comes from the level's GameConfig.
        /// </summary>
        [Theory]
        [InlineData(true, 2, true, false, 0, "Viper Squad won the game!")]
        [InlineData(true, 0, true, false, 0, null)]
        [InlineData(true, 50, true, false, 12, "Viper Squad won the game!")]
        [InlineData(true, 50, true, true, 12, "Venom Squad won the game!")]
        [InlineData(true, 50, false, false, 12, "Game was tied.")]
        [InlineData(false, 2, true, false, 0, "Ace won the game!")]
        [InlineData(false, 0, true, false, 0, null)]
        [InlineData(false, 50, true, false, 12, "Ace won the game!")]
        public void ScoreAndTimeLimitsDecideTheWinner(bool teams, int scoreLimit, bool kill, bool venom, int timeLimit, string result)
        {
            // Rows with no time limit get no GameConfig at all, so only the score limit can end
            // the game. For example, the row with teams, limit 2 and a kill ends on the team's 2
            // points. The row with limit 0 has no end, and the row with limit 50 and no kill ends
            // tied at the 12 s limit.
            string config = timeLimit > 0
                ? "<Actor Class=\"GameConfig\" GameType=\"" + (teams ? "TEAM_DEATHMATCH" : "DEATHMATCH") + "\" TimeLimitSeconds=\"" + timeLimit + "\" />"
                : "";
            using (var run = new GameRun("Arena.xml", GameRun.Map(config)))
            {
                run.SetModule("TeamGame", teams ? "1" : "0");
                run.SetModule(teams ? "TeamScoreLimit" : "DeathmatchScoreLimit", scoreLimit.ToString());
                // Auto-spawn and auto-balance are turned off only for the Venom row, so the team
                // choice comes from the dialog click.
                run.SetModule("AutoSpawn", venom ? "0" : "1");
                run.SetModule("AutoBalanceTeams", venom ? "0" : "1");
                run.Start("CF_StartMap=Arena.xml");
                if (venom)
                {
                    MInput.HostPress("PsiPush");
                    run.Frames(1);
                    MInput.HostRelease("PsiPush");
                    // Pressing PsiPush for one frame precedes the click on GUI_SelectTeam's
                    // mguiButton2; the 40 frames that follow let the player spawn on the chosen
                    // team.
                    Assert.Null(MGUIDialog.HostClick("GUI_SelectTeam", "mguiButton2"));
                    run.Frames(40);
                }
                if (kill)
                {
                    // The rename makes the deathmatch result read "Ace won the game!"; the spawned
                    // player is the target of the kill.
                    MClient.Say("/login admin");
                    MClient.Say("/rename Ace");
                    MClient.Say("/spawn Player");
                    run.Frames(3);
                    // The newly spawned player is taken to be the last entry in
                    // PlayerBase.Players.
                    PlayerBase enemy = (PlayerBase)PlayerBase.Players[PlayerBase.Players.Count - 1];
                    MInput.HostPress("Fire");
                    for (int i = 0; i < 300 && !enemy.IsDead(); i++)
                        run.Frames(1);
                    MInput.HostRelease("Fire");
                    Assert.True(enemy.IsDead());
                }
                // Even when the kill meets the score limit, no winner exists yet, so the result is
                // decided within the next 420 frames.
                Assert.False(GameState.Instance.WonGame);

                run.Frames(420);
                Assert.Equal(result != null, GameState.Instance.WonGame);
                if (result != null)
                    Assert.Contains(result, run.Output);
                else
                    Assert.DoesNotContain("won the game", run.Output);
            }
        }

        /// <summary>
        /// Holds fire for the given number of frames, then releases it.
        /// </summary>
        static void Shoot(GameRun run, int frames)
        {
            MInput.HostPress("Fire");
            run.Frames(frames);
            MInput.HostRelease("Fire");
        }

        /// <summary>
        /// Returns the first actor whose runtime type name matches exactly, so subclasses do not
        /// match, or null when none does. The cast throws if the match is not a Destroyable.
        /// </summary>
        static Destroyable Find(string className)
        {
            foreach (MActor a in GameCore.Game.LoadedWorld.MActors)
                if (a.GetType().Name == className)
                    return (Destroyable)a;
            return null;
        }

        /// <summary>
        /// Counts by exact runtime type name, as Find does.
        /// </summary>
        static int Count(string className)
        {
            int n = 0;
            foreach (MActor a in GameCore.Game.LoadedWorld.MActors)
                if (a.GetType().Name == className)
                    n++;
            return n;
        }

        /// <summary>
        /// Tests membership of this very actor in the loaded world's list.
        /// </summary>
        static bool InWorld(MActor actor)
        {
            return GameCore.Game.LoadedWorld.MActors.Contains(actor);
        }

        /// <summary>
        /// Counts matches that do not overlap, because each search resumes after the previous
        /// match; for example, "aa" in "aaaa" counts 2.
        /// </summary>
        static int Occurrences(string text, string part)
        {
            int n = 0;
            for (int i = text.IndexOf(part); i >= 0; i = text.IndexOf(part, i + part.Length))
                n++;
            return n;
        }
    }
}
