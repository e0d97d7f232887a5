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

        [Fact]
        public void ProbeJoin()
        {
            string map = GameRun.Map();
            using (HostProcess server = Server(map))
            using (GameRun run = new GameRun("Arena.xml", map))
            {
                Join(run);
                run.Until(() => false, 3);
                foreach (object a in GameCore.Game.LoadedWorld.MActors)
                    System.Console.Error.WriteLine("client actor " + a.GetType().Name + " " + ((MActor)a).Location);
                System.Console.Error.WriteLine("SERVER:\n" + server.Output + "\nCLIENT:\n" + run.Output);
            }
        }
    }
}
