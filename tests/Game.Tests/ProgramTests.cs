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
        public void DedicatedServerLoadsTheMapWithoutGuiAndPrintsStats()
        {
            using (var run = new GameRun("Arena.xml", GameRun.Map()))
            {
                run.Start("-dedicated", "CF_StartMap=Arena.xml");
                run.Frames(90);
                Assert.Null(GameState.Gui_MainMenu);
                Assert.EndsWith("Arena.xml", GameCore.Game.LoadedWorld.FileName.Replace('\\', '/'));
                Assert.Equal(2, PlayerSpawnPoint.PlayerSpawnPoints.Count);
                Assert.NotNull(GameState.Instance);
                Assert.Null(GameCore.Game.LocalAvatar);
                Assert.Contains("Stats: ", run.Output);
            }
        }
    }
}
