using ScriptingSystem;
using Xunit;

namespace Game.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void StartShowsTheMainMenuAndQuitShutsDown()
        {
            using (var run = new GameRun())
            {
                run.Start();
                Assert.IsType<GameCore>(Engine.Core);
                Assert.NotNull(GameState.Gui_MainMenu);
                Assert.True(GameState.Gui_MainMenu.Visible);
                Assert.False(MNxPhysics.GetShapeGroupCollisionFlag(6, 4));
                run.Frames(10);
                Engine.Shutdown();
                Assert.Null(GameCore.Game);
            }
        }

        [Fact]
        public void DedicatedServerLoadsTheMapWithoutGui()
        {
            using (var run = new GameRun("Arena.xml", GameRun.Map()))
            {
                run.Start("-dedicated", "CF_StartMap=Arena.xml");
                run.Frames(90);
                Assert.True(MHelpers.IsDedicated());
                Assert.EndsWith("Arena.xml", GameCore.Game.LoadedWorld.FileName.Replace('\\', '/'));
                Assert.Equal(2, GameCore.Game.LoadedWorld.MActors.Count - CountNonSpawns());
            }
        }

        static int CountNonSpawns()
        {
            int n = 0;
            foreach (MActor actor in GameCore.Game.LoadedWorld.MActors)
                if (!(actor is PlayerSpawnPoint))
                    n++;
            return n;
        }
    }
}
