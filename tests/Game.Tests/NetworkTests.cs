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

        // Floor, spawn points for both teams, a truck 3 m in front of team 1's spawn point.
        const string TruckMap = "<World><Actor Class=\"PlayerSpawnPoint\" Location=\"0 0 10\" Team=\"1\" />"
            + "<Actor Class=\"PlayerSpawnPoint\" Location=\"40 0 10\" Team=\"2\" />"
            + "<Actor Class=\"MultiShapeActor\" Location=\"0 -0.75 0\" Kinematic=\"true\" "
            + "ShapesData=\"Type: BoxShape 1,0,0,0,0,1,0,0,0,0,1,0,0,0,0,1 100,1,100 Mass=1|\" />"
            + "<Actor Class=\"CFTruck\" Location=\"0 0.3 13\" Rotation=\"0 -90 0\" /></World>";

        [Fact]
        public void AClientJoinsThroughJoinServerAndSeesTheServerActorsThroughItsHandlers()
        {
            using (HostProcess server = Server(TruckMap, "Module:TeamGame=1"))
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
                Assert.InRange(state.GameTimeRemainingSeconds, 500, 599.9f);

                // The host shoots the truck in front of it: its rifle's ammo and the truck's health.
                CFTruck truck = All<CFTruck>().Single();
                Weapon rifle = host.CurrentWeapon;
                int ammo = rifle.GetAmmo(), health = truck.GetHealth();
                server.Send("press Fire");
                Assert.True(run.Until(() => rifle.GetAmmo() < ammo && truck.GetHealth() < health), rifle.GetAmmo() + " " + truck.GetHealth());
                server.Send("release Fire");

                // It boards the truck: the seat on the client's copy.
                server.Send("press ACTIVATE");
                Assert.True(run.Until(() => truck.GetSeatOfPawn(host) != null));

                // The client's own keys act on the server: walking moves it, Suicide kills it.
                MVector start = new MVector(me.Location);
                MInput.HostPress("WALK_BACKWARDS");
                Assert.True(run.Until(() => (me.Location - start).Length() > 1));
                MInput.HostRelease("WALK_BACKWARDS");
                MInput.HostPress("Suicide");
                Assert.True(run.Until(() => me.Deaths == 1), run.Output);
                Assert.True(server.WaitFor("Client"), server.Output);
                System.Console.Error.WriteLine("SERVER:\n" + server.Output + "\nCLIENT:\n" + run.Output);
            }
        }
    }
}
