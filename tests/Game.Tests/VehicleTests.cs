using System;
using System.Collections.Generic;
using System.Linq;
using CellFactor;
using ScriptingSystem;
using Xunit;

namespace Game.Tests
{
    public class VehicleTests
    {
        // A kinematic box whose top is at y = 0.25: the ground the truck's wheels find.
        const string Floor = "<Actor Class=\"MultiShapeActor\" Location=\"0 -0.75 0\" Kinematic=\"true\" "
            + "ShapesData=\"Type: BoxShape 1,0,0,0,0,1,0,0,0,0,1,0,0,0,0,1 100,1,100 Mass=1|\" />";

        // The player spawns at 0 0 10 facing +z; the truck stands at its resting height in front.
        static string TruckMap(string yaw, string more = "")
        {
            return "<World><Actor Class=\"PlayerSpawnPoint\" Location=\"0 0 10\" Team=\"1\" />" + Floor
                + "<Actor Class=\"CFTruck\" Location=\"0 0.3 13\" Rotation=\"0 " + yaw + " 0\" />" + more + "</World>";
        }

        // The player spawns in the helicopter's left driver entry box, looking at its hull.
        static string HeliMap(string more = "")
        {
            return "<World><Actor Class=\"PlayerSpawnPoint\" Location=\"-1.5 0 14.4\" Rotation=\"0 144.5 0\" Team=\"1\" />"
                + Floor + "<Actor Class=\"CFHelicopter\" Location=\"0 1 13\" />" + more + "</World>";
        }

        static GameRun Start(string map, params string[] module)
        {
            GameRun run = new GameRun("V.xml", map);
            for (int i = 0; i + 1 < module.Length; i += 2)
                run.SetModule(module[i], module[i + 1]);
            run.Start("CF_StartMap=V.xml");
            run.Frames(30);
            return run;
        }

        static List<T> All<T>()
        {
            return GameCore.Game.LoadedWorld.MActors.OfType<T>().ToList();
        }

        static Player Me()
        {
            return All<Player>().Single();
        }

        static void Tap(GameRun run, string control)
        {
            MInput.HostPress(control);
            run.Frames(3);
            MInput.HostRelease(control);
            run.Frames(3);
        }

        static void Hold(GameRun run, string control, int frames)
        {
            MInput.HostPress(control);
            run.Frames(frames);
            MInput.HostRelease(control);
            run.Frames(3);
        }

        [Fact]
        public void ActivateBoardsTheTruckAndActivateAgainLeavesIt()
        {
            using (GameRun run = Start(TruckMap("-90")))
            {
                Player me = Me();
                CFTruck truck = All<CFTruck>().Single();
                Tap(run, "ACTIVATE");
                Assert.Same(truck, me.InVehicle);
                Assert.IsType<DriverSeat>(truck.GetSeatOfPawn(me));
                Assert.True(me.GhostObject);

                // Leaving waits for the boarding animation to end.
                run.Frames(70);
                Tap(run, "ACTIVATE");
                Assert.False(me.IsInVehicle());
                Assert.Null(truck.GetSeatOfPawn(me));
                Assert.True((me.Location - truck.Location).Length() > 2f);
            }
        }

        [Fact]
        public void DrivingMovesTheTruckAndFlyingMovesTheHelicopterWhichFiresRockets()
        {
            using (GameRun run = Start(TruckMap("-90")))
            {
                CFTruck truck = All<CFTruck>().Single();
                Tap(run, "ACTIVATE");
                MVector start = new MVector(truck.Location);
                Hold(run, "WALK_FORWARDS", 30);
                // Forward is the truck's own direction, -x at yaw -90.
                Assert.True(start.x - truck.Location.x > 5f);
                Assert.Equal(start.y, truck.Location.y, 1);
            }
            using (GameRun run = Start(HeliMap()))
            {
                CFHelicopter heli = All<CFHelicopter>().Single();
                Tap(run, "ACTIVATE");
                Assert.Same(heli, Me().InVehicle);
                run.Frames(70);
                float ground = heli.Location.y;
                Hold(run, "helicopter_alt_up", 30);
                Assert.True(heli.Location.y - ground > 1f);
                Hold(run, "Fire", 3);
                Assert.Equal(4, All<HeliRocket>().Count);
            }
        }

        [Fact]
        public void GunnerSeatsFireAtWhatIsAheadAndPassengerSeatShootsThePlayersOwnWeapon()
        {
            // Off the axes through the origin, the player spawns in a gunner's entry box looking at the
            // vehicle, and a barrel stands 20 m ahead of the gun: the truck's (1.7 up, 1.5 back) fires
            // along the truck, the helicopter's (at its hull) along its heading.
            string[] maps = {
                "<Actor Class=\"PlayerSpawnPoint\" Location=\"-11.5 0 4.4\" Rotation=\"0 30 0\" Team=\"1\" />"
                    + "<Actor Class=\"CFTruck\" Location=\"-10 0.3 7\" Rotation=\"0 30 0\" /><Actor Class=\"OilBarrel\" Location=\"-0.75 2 23\" />",
                "<Actor Class=\"PlayerSpawnPoint\" Location=\"11.5 0 -9.7\" Rotation=\"0 -7 0\" Team=\"1\" />"
                    + "<Actor Class=\"CFHelicopter\" Location=\"12 1 -8\" Rotation=\"0 90 0\" /><Actor Class=\"OilBarrel\" Location=\"32 0.75 -8\" />" };
            foreach (string map in maps)
                using (GameRun run = Start("<World>" + Floor + map + "</World>"))
                {
                    OilBarrel barrel = All<OilBarrel>().Single();
                    Tap(run, "ACTIVATE");
                    Vehicle.Seat seat = All<Vehicle>().Single().GetSeatOfPawn(Me());
                    Assert.True(seat is TurretGunnerSeat || seat is HelicopterTurretGunnerSeat);
                    // The truck's gun takes no input for 1.5 s after boarding.
                    run.Frames(80);
                    Hold(run, "Fire", 10);
                    Assert.True(barrel.GetHealth() < barrel.GetMaxHealth());
                }
            // From the truck's right side the closest seat is the passenger's.
            using (GameRun run = Start(TruckMap("90", "<Actor Class=\"OilBarrel\" Location=\"6 1.85 12.5\" />")))
            {
                Player me = Me();
                OilBarrel barrel = All<OilBarrel>().Single();
                Tap(run, "ACTIVATE");
                Assert.IsType<PassengerShooterSeat>(All<CFTruck>().Single().GetSeatOfPawn(me));
                run.Frames(100);
                int ammo = me.CurrentWeapon.GetAmmo();
                Hold(run, "Fire", 5);
                Assert.True(me.CurrentWeapon.GetAmmo() < ammo);
                Assert.True(barrel.GetHealth() < barrel.GetMaxHealth());
                Assert.Equal(me.GetMaxHealth(), me.GetHealth());
            }
        }

        [Fact]
        public void RocketsExplodingAtAWallDestroyTheHelicopterLeaveWreckAndKillThePilot()
        {
            string wall = "<Actor Class=\"MultiShapeActor\" Location=\"0 2 16\" Kinematic=\"true\" "
                + "ShapesData=\"Type: BoxShape 1,0,0,0,0,1,0,0,0,0,1,0,0,0,0,1 10,10,0.5 Mass=1|\" />";
            using (GameRun run = Start(HeliMap(wall)))
            {
                Player me = Me();
                Tap(run, "ACTIVATE");
                run.Frames(80);
                Hold(run, "Fire", 3);
                run.Frames(10);
                Assert.Empty(All<CFHelicopter>());
                Assert.Single(All<CFHelicopter.DestroyedHeliHull>());
                Assert.NotEmpty(All<CFHelicopter.DestroyedHeliPiece>());
                Assert.True(me.IsDead());
                Assert.False(me.IsInVehicle());
            }
        }

        [Fact]
        public void ElevatorsRiseWithThePlayerOnTheTriggerHoldTenSecondsAndComeDown()
        {
            // The player spawns on the big lift's trigger, standing on its platform.
            using (GameRun run = Start("<World><Actor Class=\"PlayerSpawnPoint\" Location=\"0 1 0\" Team=\"1\" />" + Floor
                + "<Actor Class=\"BigElevator\" Location=\"0 0 0\" /></World>"))
            {
                BigElevator lift = All<BigElevator>().Single();
                run.Frames(90);
                Assert.True(lift.IsUp() && !lift.IsElevatorWorking());
                Assert.Equal(lift.GetElevatorUpLevel() + 1, Me().Location.y, 1);
                // The player walks off the top and falls to the floor, off the trigger.
                Hold(run, "WALK_FORWARDS", 75);
                run.Frames(222);
                Assert.True(lift.IsDown());
                Assert.Equal(1.25f, Me().Location.y, 3);
            }
            // The personal lift's fourth set rises to its own level.
            using (GameRun run = Start("<World><Actor Class=\"PlayerSpawnPoint\" Location=\"-0.2 -0.2 0\" Team=\"1\" />" + Floor
                + "<Actor Class=\"PersonalElevator\" Location=\"0 0 0\" Elevator=\"3\" /></World>"))
            {
                PersonalElevator lift = All<PersonalElevator>().Single();
                run.Frames(90);
                Assert.True(lift.IsUp());
                Assert.True(Me().Location.y > 13.5f);
            }
        }

        // Team one's stand behind the spawn, team two's 10 ahead; the player joins team one.
        static string CtfMap = "<World><Actor Class=\"PlayerSpawnPoint\" Location=\"0 0 10\" Team=\"1\" MyCTFTeam=\"1\" />"
            + "<Actor Class=\"PlayerSpawnPoint\" Location=\"40 0 10\" Team=\"2\" MyCTFTeam=\"2\" />" + Floor
            + "<Actor Class=\"CTF_FlagPoint\" Location=\"0 0 6\" MyTeam=\"1\" />"
            + "<Actor Class=\"CTF_FlagPoint\" Location=\"0 0 20\" MyTeam=\"2\" /></World>";

        static CTF_Flag Flag(int team)
        {
            return CTF_Flag.CTF_Flags.Single(f => f.Team == team);
        }

        // Runs frames with control held until done holds (at most max frames); false if it never did.
        static bool HoldUntil(GameRun run, string control, Func<bool> done, int max)
        {
            MInput.HostPress(control);
            for (int i = 0; i < max && !done(); i++)
                run.Frames(1);
            MInput.HostRelease(control);
            return done();
        }

        [Fact]
        public void CtfTakeTheEnemyFlagDropItTakeItAgainAndCaptureItAtTheOwnStand()
        {
            using (GameRun run = Start(CtfMap, "CTFGame", "1"))
            {
                Player me = Me();
                CTF_Flag enemy = Flag(2);
                Assert.Equal(1, me.Team);
                Assert.True(HoldUntil(run, "WALK_FORWARDS", () => enemy.Owner == me, 90));
                run.Frames(30);
                Assert.Same(enemy, me.CurrentWeapon);

                MInput.HostPress("WALK_FORWARDS");
                Tap(run, "DropFlag");
                Assert.True(HoldUntil(run, "WALK_FORWARDS", () => !enemy.HasOwner(), 20));
                Assert.False(enemy.IsAtHome);
                Assert.True(HoldUntil(run, "WALK_FORWARDS", () => enemy.Owner == me, 30));

                Assert.True(HoldUntil(run, "WALK_BACKWARDS", () => GameState.Instance.TeamInfos[1].Score == 1, 200));
                Assert.True(enemy.IsAtHome);
                Assert.False(enemy.HasOwner());
                Assert.Contains("Venom Flag Captured!", run.Output);
            }
        }

        // Job 14: the flag takes slot 2 beside the rifle in slot 1; while it is held the slot keys
        // are refused, dropping it switches back to the rifle, and the HUD draws each frame.
        [Fact]
        public void WeaponSlotKeysAreRefusedWhileAFlagIsHeldAndDroppingItSwitchesToTheRifle()
        {
            using (GameRun run = Start(CtfMap, "CTFGame", "1"))
            {
                Player me = Me();
                CTF_Flag enemy = Flag(2);
                // Key 1 at once keeps the rifle out (the flag's own switch waits for the holster);
                // key 2 then takes the flag out.
                Assert.True(HoldUntil(run, "WALK_FORWARDS", () => enemy.Owner == me, 90));
                Tap(run, "SWITCH_WEAPON_1");
                run.Frames(30);
                Assert.IsType<AssaultRifle>(me.CurrentWeapon);
                Assert.True(HoldUntil(run, "SWITCH_WEAPON_2", () => me.CurrentWeapon == enemy, 30));
                Assert.False(HoldUntil(run, "SWITCH_WEAPON_1", () => me.CurrentWeapon != enemy, 30));
                // Dropped, the flag switches back by itself (backing off, not to take it again).
                Tap(run, "DropFlag");
                Assert.True(HoldUntil(run, "WALK_BACKWARDS", () => me.CurrentWeapon is AssaultRifle, 30));
            }
        }

        [Fact]
        public void BoardingIsRefusedWhileAnEnemyIsAboard()
        {
            // A bot of the other team takes the gunner's seat behind the truck (bots don't board by
            // themselves), out of the way of the player's look at the truck.
            using (GameRun run = Start(TruckMap("-90"), "TeamGame", "1", "BotsInMultiplayer", "1", "VenomSquadAIBots", "1"))
            {
                Player me = Me();
                KynapseHSBot bot = All<KynapseHSBot>().Single();
                CFTruck truck = All<CFTruck>().Single();
                Assert.NotEqual(me.Team, bot.Team);
                bot.Location.Set(3, 0, 13);
                Assert.True(truck.Server_BoardPawn(bot));
                run.Frames(15);
                // The driver's seat is open and in reach, but the truck is the enemy's now.
                Tap(run, "ACTIVATE");
                Assert.False(me.IsInVehicle());
                Assert.Same(truck, bot.InVehicle);
            }
        }
    }
}
