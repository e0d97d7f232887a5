/*
 * Drives the game in this process through its input and chat commands, and checks player
 * behaviour: movement, psi abilities, damage, death, respawn, scoring, friendly fire, headshots
 * and falls. Each test makes a GameRun, calls Spawn to start Arena.xml and get the local Player,
 * then presses controls with MInput and advances time with run.Frames, reading state from the
 * player and world actors. Admin chat commands (/login admin, /spawn, /killme) add players and
 * props; SpawnProp finds the new actor by comparing the actor list before and after. Frame counts
 * take 30 frames as one second of game time, as the respawn delays show.
 */
using System;
using ScriptingSystem;
using CellFactor;
using Xunit;

namespace Game.Tests
{
    public class PlayerTests
    {
        // Starts Arena.xml with AutoSpawn and runs past the first 5 s of game time (the run-fast
        // cooldown and the rifle's alt-fire interval both count from time 0); gives the local player.
        static Player Spawn(GameRun run)
        {
            // As GameRun.Start, but the game's preferences are read again from this run's config:
            // the preferences object outlives an in-process restart.
            Engine.Start(typeof(GameCore).Assembly, new[] { "CF_StartMap=Arena.xml" });
            Engine.Core.ReloadPreferences();
            // 163 frames at 30 a second is about 5.4 s, just past the 5 s mark from which both
            // timers count.
            run.Frames(163);
            return (Player)GameCore.Game.LocalAvatar;
        }

        // Kept out of the test methods: the runtime makes the preferences when a method that names
        // them is compiled, and they can only be made once the game runs.
        static void Prefs(Action<GamePrefs> set)
        {
            set(GamePrefs.Instance);
        }

        /// <summary>
        /// The control stays down for exactly the given number of frames, because the release comes
        /// only after they have run.
        /// </summary>
        static void Hold(GameRun run, string control, int frames)
        {
            MInput.HostPress(control);
            run.Frames(frames);
            MInput.HostRelease(control);
        }

        /// <summary>
        /// Walks the world's actor list in order and returns the first T that matches, or null if
        /// none does; callers passing b =&gt; true get whichever such actor comes first.
        /// </summary>
        static T Find<T>(Func<T, bool> match) where T : MActor
        {
            foreach (MActor actor in GameCore.Game.LoadedWorld.MActors)
                if (actor is T && match((T)actor))
                    return (T)actor;
            return null;
        }

        static T SpawnProp<T>(GameRun run) where T : MActor
        {
            // The snapshot is copied to an array before the spawn command, so the new actor is the
            // one that is absent from it.
            var old = GameCore.Game.LoadedWorld.MActors.ToArray();
            MClient.Say("/spawn " + typeof(T).Name);
            // The chat command needs a few frames before the actor exists in the world.
            run.Frames(3);
            // Returns null if no new T appeared; if several did, it returns the first in world
            // order.
            return Find<T>(a => Array.IndexOf(old, a) < 0);
        }

        static float Along(MVector from, MVector to, MVector dir)
        {
            // Signed distance moved along dir. For example, with dir (0,0,1), moving from z 10 to
            // z 12 gives 2, and a negative result means movement against dir.
            return (to - from).Dot(dir);
        }

        [Fact]
        public void WalkStrafeJumpCrouchAndRunFast()
        {
            using (var run = new GameRun("Arena.xml", GameRun.Map()))
            {
                Player p = Spawn(run);
                MVector dir = new MVector(p.Rotation.GetDir());
                MVector right = new MVector(p.Rotation.GetRight());
                MVector start = new MVector(p.Location);

                MInput.HostPress("WALK_FORWARDS");
                run.Frames(15);
                // Fifteen frames of walking are enough to reach top speed along the facing,
                // checked to 4 decimal places.
                Assert.Equal(p.GetMaximumMovementSpeed(), p.Velocity.Dot(dir), 4);
                MInput.HostRelease("WALK_FORWARDS");
                run.Frames(15);
                // Speed must be exactly zero once the player has coasted for 15 frames.
                Assert.Equal(0f, p.Velocity.Length());
                Assert.True(Along(start, p.Location, dir) > 1.5f);

                MVector before = new MVector(p.Location);
                Hold(run, "STRAFE_LEFT", 15);
                // Strafing left moves against the right vector, so the result is negative.
                Assert.True(Along(before, p.Location, right) < -1.0f);

                before = new MVector(p.Location);
                Hold(run, "jump", 3);
                run.Frames(5);
                // Jump is held for 3 frames and 5 more frames pass; by then the player must have
                // risen more than 1.
                Assert.True(p.Location.y - before.y > 1.0f);
                Assert.False(p.IsOnGround());
                run.Frames(50);
                Assert.True(p.IsOnGround());
                // After landing the player is back at its starting height to 4 decimal places, so
                // the jump leaves no drift.
                Assert.Equal(before.y, p.Location.y, 4);

                MInput.HostPress("Crouch");
                run.Frames(10);
                Assert.True(p.IsCrouched);
                Assert.Equal(Pawn.MovementState.CROUCHING, p.GetMovementState());
                MInput.HostRelease("Crouch");
                run.Frames(10);
                Assert.False(p.IsCrouched);

                MInput.HostPress("RUN");
                MInput.HostPress("WALK_FORWARDS");
                run.Frames(30);
                Assert.True(p.m_bIsRunningFast);
                Assert.True(p.Velocity.Dot(dir) > 19.0f);
                float drained = p.m_fRunningFastEnergy;
                // Thirty frames of running fast leave between 85 and 95 of the energy.
                Assert.InRange(drained, 85f, 95f);
                MInput.HostRelease("RUN");
                MInput.HostRelease("WALK_FORWARDS");
                run.Frames(30);
                Assert.False(p.m_bIsRunningFast);
                // After release the energy refills by more than 5 within 30 frames.
                Assert.True(p.m_fRunningFastEnergy > drained + 5f);
            }
        }

        [Fact]
        public void PsiPullPushAndCacheMoveAPropAndOverchargeGivesFlight()
        {
            // The barrel stands 12 ahead, beyond the hold distance (about 6.4 from the eye).
            using (var run = new GameRun("Arena.xml", GameRun.Map("<Actor Class=\"OilBarrel\" Location=\"0 0 22\" />")))
            {
                Player p = Spawn(run);
                MVector dir = new MVector(p.Rotation.GetDir());
                MClient.Say("/login admin");
                OilBarrel barrel = Find<OilBarrel>(b => true);
                MVector start = new MVector(barrel.Location);

                // Crouched, the eye ray meets the barrel on the floor in front.
                MInput.HostPress("Crouch");
                run.Frames(10);
                // Pulling for 20 frames records the barrel as the rifle's last held object and
                // drags it more than 4 back toward the player.
                Hold(run, "PsiPull", 20);
                Assert.Equal(barrel.objectID, ((AssaultRifle)p.CurrentWeapon).LastHeldObjectID);
                Assert.True(Along(start, barrel.Location, dir) < -4.0f);
                MInput.HostRelease("Crouch");
                // The long wait lets the barrel settle after crouch is released.
                run.Frames(100);
                // Come to rest, its body sleeps where the barrel stands.
                Assert.True((barrel.GetNxActor().Position - barrel.Location).Length() < 0.001f);

                MVector held = new MVector(barrel.Location);
                // Ten frames of push and ten more to travel must carry the held barrel more than 2
                // forward.
                Hold(run, "PsiPush", 10);
                run.Frames(10);
                Assert.True(Along(held, barrel.Location, dir) > 2.0f);

                OilBarrel second = SpawnProp<OilBarrel>(run);
                MInput.HostPress("PsiPull");
                MInput.HostPress("PsiPush");
                // With pull and push both held, the psi cache must charge to Ready within 70
                // frames.
                run.Frames(70);
                Assert.Equal(Pawn.PsiCacheState.Ready, p.m_PsiCacheState);
                MInput.HostRelease("PsiPull");
                MInput.HostRelease("PsiPush");
                run.Frames(30);
                // Releasing both launches the second barrel forward at more than 10 a second.
                Assert.True(second.GetNxActor().LinearVelocity.Dot(dir) > 10.0f);

                SpawnProp<PickupInfinitePsiPower>(run);
                run.Frames(20);
                // Walking forward 40 frames and waiting 80 more must give the player both infinite
                // psi and flight.
                Hold(run, "WALK_FORWARDS", 40);
                run.Frames(80);
                Assert.True(p.HasInfinitePsi());
                Assert.True(p.IsFlying);
                MVector up = new MVector(p.Location);
                Hold(run, "jump", 20);
                Assert.True(p.Location.y - up.y > 1.0f);
                run.Frames(60);
                // The test expects psi power between 90 and 99 once the flying jump is over.
                Assert.InRange(p.PsiPower, 90, 99);
            }
        }

        [Fact]
        public void DamageDeathDropAndRespawnWithFireAfterTheDelay()
        {
            using (var run = new GameRun("Arena.xml", GameRun.Map()))
            {
                Player p = Spawn(run);
                MClient.Say("/login admin");
                Player target = SpawnProp<Player>(run);
                AssaultRifle targetRifle = (AssaultRifle)target.CurrentWeapon;

                // Four frames of fire must hurt the target without killing it.
                Hold(run, "Fire", 4);
                Assert.InRange(target.GetHealth(), 1, target.GetMaxHealth() - 1);
                MInput.HostPress("Fire");
                // Keeps firing for up to 150 frames and stops as soon as the target dies.
                for (int i = 0; i < 150 && !target.IsDead(); i++)
                    run.Frames(1);
                MInput.HostRelease("Fire");
                Assert.True(target.IsDead());
                Assert.Empty(target.InventoryItems);
                Assert.False(targetRifle.HasOwner());
                // On death the target's rifle stays in the world with no owner, while the target's
                // inventory is left empty.
                Assert.Contains(targetRifle, GameCore.Game.LoadedWorld.MActors.ToArray());

                MClient.Say("/killme");
                run.Frames(3);
                Assert.True(p.IsDead());
                Assert.Empty(p.InventoryItems);
                Hold(run, "Fire", 3);
                // Fire 6 frames after death is too early to respawn.
                Assert.True(p.IsDead());
                run.Frames(100);
                Hold(run, "Fire", 3);
                // In all 109 frames, about 3.6 s, have passed since /killme, which is past the 3.5
                // s delay, so this Fire respawns the player.
                Assert.False(p.IsDead());
                Assert.Equal(p.GetMaxHealth(), p.GetHealth());
                Assert.IsType<AssaultRifle>(p.CurrentWeapon);
                // The respawned player stands within 0.01 of some spawn point.
                Assert.NotNull(Find<PlayerSpawnPoint>(s => (s.Location - p.Location).Length() < 0.01f));
            }
        }

        [Fact]
        public void KillsScoresRanksAndADoubleKillAnnouncement()
        {
            // The two spawned players stand within 4 of two barrels, out of the line of fire and 14
            // from the shooter. The second shot explodes the barrel in line (100 to each), whose blast
            // first sets off the one beside it (another 100): both die in the blast the player set off.
            string barrels = "<Actor Class=\"OilBarrel\" Location=\"0 0.5 24\" /><Actor Class=\"OilBarrel\" Location=\"1.2 0.5 24\" />";
            using (var run = new GameRun("Arena.xml", GameRun.Map(barrels)))
            {
                Player p = Spawn(run);
                MClient.Say("/login admin");
                Player first = SpawnProp<Player>(run);
                Player second = SpawnProp<Player>(run);
                first.Location = new MVector(1.5f, 0f, 26f);
                second.Location = new MVector(-1.5f, 0f, 26f);

                MInput.HostPress("Fire");
                // Fire is held for at most 30 frames, stopping once both targets are dead.
                for (int i = 0; i < 30 && !(first.IsDead() && second.IsDead()); i++)
                    run.Frames(1);
                MInput.HostRelease("Fire");
                Assert.True(first.IsDead() && second.IsDead());
                Assert.Equal(2, p.Kills);
                Assert.Equal(0, p.Deaths);
                Assert.Equal(1, first.Deaths);
                // With two kills and no deaths, the score is 2.
                Assert.Equal(2, p.Score);
                Assert.Equal(1, p.Rank);
                Assert.True(first.Rank > 1 && second.Rank > 1);
                // Splitting on the message gives one more piece than there are occurrences, so the
                // message must appear exactly twice.
                Assert.Equal(2, run.Output.Split(new[] { "Player was blown up by Player." }, StringSplitOptions.None).Length - 1);

                Assert.Empty(p.m_Announcements);
                // The announcement is not there right after the kills; it must appear within 90
                // frames.
                for (int i = 0; i < 90 && p.m_Announcements.Count == 0; i++)
                    run.Frames(1);
                Assert.Single(p.m_Announcements);
                // The announcement's type field is not public, so it is read through reflection.
                Assert.Equal(PlayerBase.AnnounceType.DOUBLE_KILL, typeof(Player.HUDAnnouncement)
                    .GetField("type", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(p.m_Announcements[0]));
                run.Frames(70);
                Assert.Empty(p.m_Announcements);
            }
        }

        [Fact]
        public void FriendlyFireDecidesWhetherATeammateCanHurt()
        {
            using (var run = new GameRun("Arena.xml", GameRun.Map()))
            {
                // TeamGame is set before Spawn so that the start reads it.
                run.SetModule("TeamGame", "1");
                Player p = Spawn(run);
                MWorld world = GameCore.Game.LoadedWorld;
                Player ally = new Player(world, p.Team);
                // With teams 1 and 2, 3 - team gives the other team: 1 becomes 2, and 2 becomes 1.
                Player enemy = new Player(world, 3 - p.Team);
                run.Frames(3);

                ally.Server_TakeDamage(DamageType.GENERIC, 10, p, ally.Location, null, 0f);
                Assert.Equal(ally.GetMaxHealth(), ally.GetHealth());
                enemy.Server_TakeDamage(DamageType.GENERIC, 10, p, enemy.Location, null, 0f);
                Assert.Equal(enemy.GetMaxHealth() - 10, enemy.GetHealth());
                p.Server_TakeDamage(DamageType.GENERIC, 10, p, p.Location, null, 0f);
                // With friendly fire off, a teammate takes no damage, but an enemy and the player
                // itself each lose 10.
                Assert.Equal(p.GetMaxHealth() - 10, p.GetHealth());

                Prefs(prefs => prefs.FriendlyFire = true);
                ally.Server_TakeDamage(DamageType.GENERIC, 10, p, ally.Location, null, 0f);
                Assert.Equal(ally.GetMaxHealth() - 10, ally.GetHealth());
            }
        }

        [Fact]
        public void HeadshotsMultiplyBulletDamageBySix()
        {
            using (var run = new GameRun("Arena.xml", GameRun.Map()))
            {
                Player p = Spawn(run);
                MClient.Say("/login admin");
                Player target = SpawnProp<Player>(run);
                // The head point is 0.91 above the target's location.
                MVector head = target.Location + new MVector(0f, 0.91f, 0f);

                target.Server_TakeDamage(DamageType.BULLET, 7, p, target.Location, MHelpers.VectorForward, 1f);
                Assert.Equal(target.GetMaxHealth() - 7, target.GetHealth());
                target.Server_TakeDamage(DamageType.BULLET, 7, p, head, MHelpers.VectorForward, 1f);
                // A bullet at the head takes 7 × 6 = 42, on top of the earlier 7.
                Assert.Equal(target.GetMaxHealth() - 7 - 42, target.GetHealth());
                // Only bullets count as headshots.
                target.Server_TakeDamage(DamageType.EXPLOSIVE, 7, p, head, null, 1f);
                Assert.Equal(target.GetMaxHealth() - 7 - 42 - 7, target.GetHealth());

                // Twenty to the head becomes 120 after the multiplier, enough to kill.
                target.Server_TakeDamage(DamageType.BULLET, 20, p, head, MHelpers.VectorForward, 1f);
                Assert.True(target.IsDead());
                Assert.Contains("took a bullet to the head from", run.Output);
            }
        }

        [Fact]
        public void RespawnWaitsThreeAndAHalfSecondsOrSevenInCaptureTheFlag()
        {
            // Each mode gets its own fresh GameRun, so the module setting is read at that run's
            // start.
            foreach (bool ctf in new[] { false, true })
            {
                using (var run = new GameRun("Arena.xml", GameRun.Map()))
                {
                    run.SetModule("CTFGame", ctf ? "1" : "0");
                    Player p = Spawn(run);
                    MClient.Say("/killme");
                    run.Frames(3);
                    float delay = ctf ? 7f : 3.5f;
                    // Without CTF this waits 3.5 × 30 − 15 = 90 frames, and with CTF 7 × 30 − 15 =
                    // 195. Counting the 3 frames before and the 3 of Fire, the press still comes
                    // before the delay ends (96 of 105 frames).
                    run.Frames((int)(delay * 30) - 15);
                    Hold(run, "Fire", 3);
                    Assert.True(p.IsDead());
                    run.Frames(15);
                    // Fifteen more frames take the total past the delay (114 of 105 without CTF),
                    // so this Fire respawns the player.
                    Hold(run, "Fire", 3);
                    Assert.False(p.IsDead());
                }
            }
        }

        [Fact]
        public void LandingFasterThan27HurtsAndAFallKillsEvenInGodMode()
        {
            // A kinematic floor box with its top at y 0.25; the player, raised above it, falls onto it.
            string floor = "<Actor Class=\"MultiShapeActor\" Location=\"0 -0.75 0\" Kinematic=\"true\" "
                + "ShapesData=\"Type: BoxShape 1,0,0,0,0,1,0,0,0,0,1,0,0,0,0,1 100,1,100 Mass=1|\" />";
            using (var run = new GameRun("Arena.xml", GameRun.Map(floor)))
            {
                Player p = Spawn(run);
                // A 33.75 drop lands at about 25.7 a second: no damage.
                p.Location.y += 35f;
                run.Frames(100);
                Assert.True(p.IsOnGround());
                Assert.Equal(p.GetMaxHealth(), p.GetHealth());
                // A 48.75 drop lands at about 30.9: 3 damage for each unit a second.
                p.Location.y += 48.75f;
                run.Frames(100);
                // The damage is about 3 × 30.9 ≈ 93, hence the range from 92 to 94 below full
                // health.
                Assert.InRange(p.GetHealth(), p.GetMaxHealth() - 94, p.GetMaxHealth() - 92);

                Prefs(prefs => prefs.LocalGodMode = true);
                p.Server_TakeDamage(DamageType.GENERIC, 100, null, p.Location, null, 0f);
                Assert.False(p.IsDead());
                p.Location.y += 48.75f;
                run.Frames(100);
                // God mode blocked the 100 generic damage, yet the same fall now kills the player,
                // and the death is reported as seppuku.
                Assert.True(p.IsDead());
                Assert.Contains("Player committed seppuku.", run.Output);
            }
        }
    }
}
