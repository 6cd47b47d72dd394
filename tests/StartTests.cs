/*
 * Runs searches on the start world: a WAStar path of three diagonal steps, no path to a walled-in
 * target, a search stepped by hand at speed 0, and walls painted by dragging with the button held.
 * Each test reads the console text that Commands.Run gathers and the scene's line renderer and
 * grid.
 */
using Xunit;

public class StartTests
{
    [Fact]
    public void SearchOnTheStartWorldReportsItsPath()
    {
        using (var scene = new Scene())
        {
            string report = Commands.Run(scene, "ChangeMethod 0", "StartFindPath");

            Assert.Contains("Search Method: WAStar", report);
            // 4.24263 is 3 × 1.41421, three diagonal steps.
            Assert.Equal(4.24263f, Commands.PathLength(report), 4);
            Assert.Contains("Expanded Node: ", report);
            // Four points: the start and the end of each of the three steps.
            Assert.Equal(4, scene.LineRenderer.Points.Length);
        }
    }

    [Fact]
    public void SearchToAWalledInTargetFindsNoPath()
    {
        using (var scene = new Scene())
        {
            string report = Commands.Run(scene, "ChangeSelectedCellType 1", "click 2 3", "click 3 2", "click 2 2", "ChangeMethod 8", "StartFindPath");

            Assert.Contains("No Path found", report);
            // With no path found, the line holds no points.
            Assert.Empty(scene.LineRenderer.Points);
        }
    }

    [Fact]
    public void ManualSpeedRunsOneStepPerRequest()
    {
        using (var scene = new Scene())
        {
            try
            {
                // Speed 0 makes StartFindPath run a single step, and the button then offers Stop.
                string started = Commands.Run(scene, "ChangeSearchSpeed 0", "StartFindPath");

                Assert.EndsWith("[stepSearchButtonText] Step: 1\n[startSearchButtonText] Stop\n", started);
                Assert.Equal("[stepSearchButtonText] Step: 2\n", Commands.Run(scene, "NextStepRequest"));
                // Hovering over (1, 1) shows G 1.41 for one diagonal step and F 4.24, which is G
                // plus 2.83 for two more diagonal steps.
                Assert.Equal("[nodePosText] X:1     Y:1   \n[nodeGScoreText] G Score: 1.41\n[nodeFscoreText] F Score: 4.24\n", Commands.Run(scene, "enter 1 1"));

                // Switching to speed 6 finishes the running search, which then reports its length.
                string report = Commands.Run(scene, "ChangeSearchSpeed 6");

                Assert.Contains("[startSearchButtonText] Start", report);
                Assert.Equal(4.24263f, Commands.PathLength(report), 4);
            }
            finally
            {
                scene.Execute("ChangeSearchSpeed 6");
            }
        }
    }

    [Fact]
    public void DraggingWithTheButtonHeldPaintsEachCellEntered()
    {
        using (var scene = new Scene())
        {
            // Pressing at (1, 0) paints it, each cell entered while held is painted, and entering
            // (2, 2) after release paints nothing.
            Commands.Run(scene, "ChangeSelectedCellType 1", "down 1 0", "enter 1 1", "enter 1 2", "up 1 2", "enter 2 2");

            Assert.False(scene.Manager.gridMap.IsWalkable(1, 0));
            Assert.False(scene.Manager.gridMap.IsWalkable(1, 1));
            Assert.False(scene.Manager.gridMap.IsWalkable(1, 2));
            Assert.True(scene.Manager.gridMap.IsWalkable(2, 2));
        }
    }
}
