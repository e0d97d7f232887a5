/*
 * Drives the game through GameRun for set numbers of frames, pressing host controls and placing
 * actors through a map string, then checks ammo counts, health, field of view and which actors are
 * left in the loaded world. Each test builds its map from Actor elements passed to GameRun.Map,
 * calls Spawn, and treats the local player's current weapon as the rifle. Press holds a control
 * for a number of frames before releasing it, so the frame counts given to Press and run.Frames
 * decide how many shots, throws or timer steps come before each check. Find returns the first
 * loaded actor of a type, or null once none is left, which is how the tests see that grenades,
 * mines and barrels are gone.
 */
using CellFactor;
using ScriptingSystem;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The rifle, its grenades, the thrown grenades and mines, and the ammo pickups, run from the
    /// start of a map with the local player spawned facing +Z from (0 0 10), eye at y 0.74.
    /// </summary>
    public class WeaponTests
    {
        // The rifle's alt interval counts from game time 0, so nothing fires before 4.3 s.
        static Player Spawn(GameRun run)
        {
            // Start must come before any Frames call, and the 140 frames pass before any control
            // is pressed, so every test begins from the same game time. The cast to Player throws
            // if the first entry is another type.
            run.Start("CF_StartMap=Arena.xml");
            run.Frames(140);
            return (Player)Player.Players[0];
        }

        static void Press(GameRun run, string control, int frames)
        {
            // The control stays held for the whole frame count and is released only after those
            // frames have run. The tests use 2 frames for a tap and longer counts for held fire.
            MInput.HostPress(control);
            run.Frames(frames);
            MInput.HostRelease(control);
        }

        static T Find<T>() where T : MActor
        {
            // Returns the first actor in world order that is T or derives from it.
            // Find<Destroyable> would therefore also match an OilBarrel, so tests that want
            // exactly Destroyable compare GetType() instead.
            foreach (MActor actor in GameCore.Game.LoadedWorld.MActors)
                if (actor is T)
                    return (T)actor;
            return null;
        }

        static string Actor(string cls, string location)
        {
            // Location is three space-separated numbers, x y z. Both values go into the XML
            // unescaped, so they must not contain quotes.
            return "<Actor Class=\"" + cls + "\" Location=\"" + location + "\" />";
        }

        [Fact]
        public void FireUsesAmmoAndHitsTheDestroyableInFrontAndReleaseStops()
        {
            using (var run = new GameRun("Arena.xml", GameRun.Map(Actor("OilBarrel", "0 0.5 15"))))
            {
                Weapon rifle = (Weapon)Spawn(run).CurrentWeapon;
                OilBarrel barrel = Find<OilBarrel>();
                Press(run, "Fire", 6);
                // The magazine starts at 60, so the number of shots is read from how far it
                // dropped rather than assumed from the 6 frames.
                int shots = 60 - rifle.GetAmmo();
                Assert.True(shots > 0);
                // Each hit takes 7 from the barrel's 20, so 2 shots leave 6. The equality fails if
                // any shot missed.
                Assert.Equal(20 - 7 * shots, barrel.GetHealth());
                // After 10 frames with Fire released, the rifle must have stopped and the ammo
                // must not have dropped any further.
                run.Frames(10);
                Assert.False(rifle.IsFiring);
                Assert.Equal(60 - shots, rifle.GetAmmo());
            }
        }

        [Fact]
        public void ReloadRefillsTheMagazineFromTheReserveAndAnEmptyRiflePistolWhips()
        {
            // The barrel stands beside the line of fire, in the whip's reach (0.18 right, 1.72 ahead).
            using (var run = new GameRun("Arena.xml", GameRun.Map(Actor("OilBarrel", "0.6 0.5 11"))))
            {
                Weapon rifle = (Weapon)Spawn(run).CurrentWeapon;
                OilBarrel barrel = Find<OilBarrel>();
                Press(run, "Fire", 6);
                int shots = 60 - rifle.GetAmmo();
                // The 5 frames let firing stop before Reload is tapped, and the 110 frames after
                // the tap give the reload time to finish.
                run.Frames(5);
                Press(run, "Reload", 2);
                run.Frames(110);
                Assert.Equal(60, rifle.GetAmmo());
                // As these tests use them, GetTotalAmmo counts the magazine plus the reserve, 60 +
                // 180 = 240. A full refill therefore leaves the total short by exactly the shots
                // fired.
                Assert.Equal(240 - shots, rifle.GetTotalAmmo());

                // Server_AddAmmo with true changes the magazine and with false the reserve. Taking
                // off 60 and 180 empties both, so holding Fire can only whip.
                rifle.Server_AddAmmo(-60, true);
                rifle.Server_AddAmmo(-180, false);
                int health = barrel.GetHealth();
                Press(run, "Fire", 20);
                // Across 20 held frames the whip lands for exactly 50 in total on the barrel.
                Assert.Equal(health - 50, barrel.GetHealth());
            }
        }

        [Fact]
        public void AltFireLaunchesAnImpactGrenadeThatExplodesAndDamagesWhatIsNear()
        {
            // The grenade flies (0 7 28) from beside the eye and meets the first barrel at z 18, 8.29
            // from the player, who takes (1 - (8.29 - 4) / 8.1) * 45 * 2 = 42; that barrel goes off
            // 8.80 away (36 more) and sets off the second, out of the player's range.
            string barrels = Actor("OilBarrel", "0.3 2.24 18.5") + Actor("OilBarrel", "0.3 4.3 27");
            using (var run = new GameRun("Arena.xml", GameRun.Map(barrels)))
            {
                Player player = Spawn(run);
                Weapon rifle = (Weapon)player.CurrentWeapon;
                // One tap launches a single grenade, and the alt reserve drops from its maximum of
                // 6 to 5.
                Press(run, "AltFire", 2);
                Assert.Equal(5, rifle.GetTotalAltAmmo());
                Assert.NotNull(Find<ImpactGrenade>());
                // Within 30 frames the grenade has struck, exploded and been removed, and the
                // chain of blasts has destroyed both barrels. The player's starting health is 140.
                run.Frames(30);
                Assert.Null(Find<ImpactGrenade>());
                Assert.Null(Find<OilBarrel>());
                Assert.Equal(140 - 42 - 36, player.GetHealth());
            }
        }

        [Fact]
        public void ScopeAndZoomChangeTheFieldOfView()
        {
            using (var run = new GameRun("Arena.xml", GameRun.Map()))
            {
                Spawn(run);
                // Holding ThirdFire for 20 frames brings the view to 70. The last tap of ThirdFire
                // below returns it to 90.
                Press(run, "ThirdFire", 20);
                Assert.Equal(70f, MCameraHandler.GetCamera().Fov);
                // Each tap is followed by 12 frames so that the new value is in place before Fov
                // is read. ZoomIn narrows the view to 50 and ZoomOut widens it back to 70.
                Press(run, "ZoomIn", 2);
                run.Frames(12);
                Assert.Equal(50f, MCameraHandler.GetCamera().Fov);
                Press(run, "ZoomOut", 2);
                run.Frames(12);
                Assert.Equal(70f, MCameraHandler.GetCamera().Fov);
                Press(run, "ThirdFire", 2);
                run.Frames(12);
                Assert.Equal(90f, MCameraHandler.GetCamera().Fov);
            }
        }

        [Fact]
        public void GravityGrenadeIsThrownPullsAndExplodes()
        {
            // The grenade flies (0 3.8 20.8) for 3.25 s and explodes near (-0.4 13.2 77.5).
            string actors = Actor("OilBarrel", "3 2 25") + Actor("Destroyable", "-0.4 13.2 77.5");
            using (var run = new GameRun("Arena.xml", GameRun.Map(actors)))
            {
                Player player = Spawn(run);
                OilBarrel barrel = Find<OilBarrel>();
                Destroyable nearBlast = null;
                // Matching the exact type skips the OilBarrel, which Find<Destroyable> could
                // return because it derives from Destroyable.
                foreach (MActor actor in GameCore.Game.LoadedWorld.MActors)
                    if (actor.GetType() == typeof(Destroyable))
                        nearBlast = (Destroyable)actor;
                Press(run, "ThrowGrenade", 2);
                run.Frames(100);
                // At 100 frames the grenade is still out and one of 3 grenades is spent.
                Assert.NotNull(Find<Grenade>());
                Assert.Equal(2, player.GetNumGrenades());
                // The barrel was placed 3 to the side of the throw line; having moved more than 1
                // from that spot shows the grenade's pull.
                Assert.True((barrel.Location - new MVector(3, 2, 25)).Length() > 1f);
                run.Frames(60);
                // By 160 frames the grenade has exploded, and the target placed at its blast point
                // has no health left.
                Assert.Null(Find<Grenade>());
                Assert.True(nearBlast.GetHealth() <= 0);
            }
        }

        [Fact]
        public void ProximityMineIsThrownArmsAndExplodesNearAMovingPlayer()
        {
            using (var run = new GameRun("Arena.xml", GameRun.Map(Actor("PickupAmmoEx", "0 0.7 14"))))
            {
                Player player = Spawn(run);
                PickupAmmoEx crate = Find<PickupAmmoEx>();
                Press(run, "ThrowProxMine", 2);
                run.Frames(70);
                ProximityMine mine = Find<ProximityMine>();
                Assert.NotNull(mine);
                // One tap throws a mine, leaving 4.
                Assert.Equal(4, player.GetNumProxMines());
                run.Frames(100);
                // After 100 quiet frames the same mine object is still in the world, so it has not
                // gone off by itself.
                Assert.Same(mine, Find<ProximityMine>());
                // Slid toward the player at 6 (under four times the trigger speed), it stays armed.
                for (int i = 0; i < 10; i++)
                {
                    // Setting the velocity again on every frame holds the crate at speed 6 for all
                    // 10 frames.
                    crate.GetNxActor().LinearVelocity = new MVector(0, 0, -6f);
                    run.Frames(1);
                }
                // The crate is stopped so that its own motion plays no part in what happens next.
                crate.GetNxActor().LinearVelocity = new MVector();
                Assert.Same(mine, Find<ProximityMine>());
                MVector slid = new MVector(crate.Location);
                // Walking forward for 10 frames sets off the mine. Its blast moves the crate more
                // than 1 from where it stopped.
                Press(run, "WALK_FORWARDS", 10);
                run.Frames(5);
                Assert.Null(Find<ProximityMine>());
                Assert.True((crate.Location - slid).Length() > 1f);
            }
        }

        [Fact]
        public void AmmoCrateRefillsAndAWeaponOnTheGroundMergesAsAmmo()
        {
            using (var run = new GameRun("Arena.xml", GameRun.Map()))
            {
                Player player = Spawn(run);
                Weapon rifle = (Weapon)player.CurrentWeapon;
                Press(run, "Fire", 6);
                run.Frames(5);
                Press(run, "Reload", 2);
                run.Frames(110);
                // Firing and then reloading leaves the total below 240, so the crate has something
                // to refill.
                Assert.True(rifle.GetTotalAmmo() < 240);
                // Placed at the player's feet as an ActorSpawner or the spawn command places it.
                MActor crate = MHelpers.CreateActor(player.MyWorld, "PickupAmmoEx");
                crate.Location = player.Location;
                // Three frames are enough for a crate at the player's feet to be collected: the
                // total returns to 240, the crate is disposed and the pickup line is printed.
                run.Frames(3);
                Assert.Equal(240, rifle.GetTotalAmmo());
                Assert.True(crate.IsDisposed);
                Assert.Contains("Picked up R5-Styx Ammo Pack.", run.Output);

                // One alt shot lowers the alt reserve to 5, which leaves room for the rifle on the
                // ground to add 1.
                Press(run, "AltFire", 2);
                Assert.Equal(5, rifle.GetTotalAltAmmo());
                MActor ground = MHelpers.CreateActor(player.MyWorld, "AssaultRifle");
                ground.Location = player.Location;
                run.Frames(3);
                Assert.Equal(6, rifle.GetTotalAltAmmo());
                Assert.True(ground.IsDisposed);
                // The second rifle becomes ammo rather than a new item, so the inventory still
                // holds one entry.
                Assert.Single(player.InventoryItems);
            }
        }

        [Fact]
        public void ReloadMovesOnlyWhatTheReserveHoldsAndIsRefusedWhenFullOrEmpty()
        {
            using (var run = new GameRun("Arena.xml", GameRun.Map()))
            {
                Weapon rifle = (Weapon)Spawn(run).CurrentWeapon;
                // Reload is refused while the magazine is full.
                Assert.False(rifle.Reload());
                // The magazine goes from 60 to 50 and the reserve from 180 to 5, for a total of
                // 55.
                rifle.Server_AddAmmo(-10, true);
                rifle.Server_AddAmmo(-175, false);
                Press(run, "Reload", 2);
                run.Frames(110);
                // Reload moves only the 5 that the reserve holds, giving a magazine of 55 and an
                // empty reserve. The second Reload is refused because nothing is left to move.
                Assert.Equal(55, rifle.GetAmmo());
                Assert.Equal(55, rifle.GetTotalAmmo());
                Assert.False(rifle.Reload());
            }
        }

        [Fact]
        public void AmmoAddsStayBetweenZeroAndTheirMaximum()
        {
            using (var run = new GameRun("Arena.xml", GameRun.Map()))
            {
                Weapon rifle = (Weapon)Spawn(run).CurrentWeapon;
                // Taking off more than a count holds leaves it at 0, never below.
                rifle.Server_AddAmmo(-100, true);
                rifle.Server_AddAmmo(-1000, false);
                rifle.Server_AddAltAmmo(-100);
                Assert.Equal(0, rifle.GetTotalAmmo());
                Assert.Equal(0, rifle.GetTotalAltAmmo());
                Assert.False(rifle.HasAnyAmmo(true));
                // Adding far past the maxima leaves the magazine at 60, the total at 240 and the
                // alt ammo at 6.
                rifle.Server_AddAmmo(100, true);
                rifle.Server_AddAmmo(1000, false);
                rifle.Server_AddAltAmmo(100);
                Assert.Equal(60, rifle.GetAmmo());
                Assert.Equal(240, rifle.GetTotalAmmo());
                Assert.Equal(6, rifle.GetTotalAltAmmo());
                Assert.True(rifle.HasFullAmmo());
            }
        }

        [Fact]
        public void ExplosionDamageIsDoubledFlatWithinFourUnitsThenFallsOffToNothingPastTwelve()
        {
            // The blast is 6 from the player: (1 - (6 - 4) / 8.1) * 45 * 2 = 67.
            string targets = Actor("Destroyable", "0 0 18") + Actor("Destroyable", "0 0 24")
                + Actor("Destroyable", "0 0 28.3") + Actor("Destroyable", "0 0 29");
            using (var run = new GameRun("Arena.xml", GameRun.Map(targets)))
            {
                Player player = Spawn(run);
                // The list is built in world order, and the expected array assumes that order runs
                // from nearest to farthest.
                System.Collections.Generic.List<Destroyable> near = new System.Collections.Generic.List<Destroyable>();
                foreach (MActor actor in GameCore.Game.LoadedWorld.MActors)
                    if (actor.GetType() == typeof(Destroyable))
                        near.Add((Destroyable)actor);
                // The blast is created directly at (0 0 16), so the targets are 2, 8, 12.3 and 13
                // away.
                new Explosion(player.MyWorld, new MVector(0, 0, 16), player);
                // Each target starts at 10. At 2 the flat full damage of 100 applies; at 8 the
                // damage is (1 - 4 / 8.1) * 45 * 2 = 45. At 12.3 and 13 the targets are past 4 +
                // 8.1 = 12.1, where the falloff reaches nothing.
                Assert.Equal(new[] { 10 - 100, 10 - 45, 10, 10 }, near.ConvertAll(d => d.GetHealth()).ToArray());
                Assert.Equal(140 - 67, player.GetHealth());
            }
        }
    }
}
