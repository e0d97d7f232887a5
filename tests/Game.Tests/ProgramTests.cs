/*
 * Runs the game through the GameRun harness, which starts it with command-line style arguments,
 * steps it a frame at a time and captures its console output. The tests check the two ways the
 * game starts: with the main menu, and as a dedicated server on a map. After each start, the tests
 * read the results from engine and game singletons.
 */
using System.Linq;
using System.Text.RegularExpressions;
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
                // A new engine has every group pair colliding until the game's first tick sets them.
                MNxPhysics.SetShapeGroupCollisionFlag(6, 4, true);
                run.Start();
                Assert.IsType<GameCore>(Engine.Core);
                Assert.NotNull(GameState.Gui_MainMenu);
                Assert.True(GameState.Gui_MainMenu.Visible);
                // The pair was set to true just before Start, so a false result shows that the
                // game's own setup ran.
                Assert.False(MNxPhysics.GetShapeGroupCollisionFlag(6, 4));
                // Each frame draws the menu, whose animated strip scrolls 0.05 a second.
                MTexture strip = (MTexture)typeof(GUI_MainMenu).GetField("Binstrap01", System.Reflection.BindingFlags.NonPublic
                    | System.Reflection.BindingFlags.Instance).GetValue(GameState.Gui_MainMenu);
                float before = strip.vOff;
                run.Frames(10);
                // The strip scrolls down by frames × FixedStep × 0.05. For a step of 1/60 s, 10
                // frames lower vOff by about 0.00833, checked to 4 decimal places.
                Assert.Equal(before - 10 * Engine.FixedStep * 0.05f, strip.vOff, 4);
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
                // Backslashes become slashes so the check holds with either path separator.
                Assert.EndsWith("Arena.xml", GameCore.Game.LoadedWorld.FileName.Replace('\\', '/'));
                Assert.Equal(2, PlayerSpawnPoint.PlayerSpawnPoints.Count);
                Assert.NotNull(GameState.Instance);
                Assert.Null(GameCore.Game.LocalAvatar);
                // Stats print at the start and again every 2 seconds of game time.
                float[] times = Regex.Matches(run.Output, "Stats: time ([0-9.]+)s").Cast<Match>()
                    .Select(m => float.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                Assert.Equal(2, times.Length);
                // The gap must be strictly above 2, so the 90 frames have to span more than two
                // seconds of game time.
                Assert.True(times[1] - times[0] > 2);
            }
        }
    }
}
