/*
 * Checks the search methods and screens not covered elsewhere: Theta* (method 2) and
 * AlnonexAlgorithm (method 1), the jump point methods 3, 6, 7 and 9, JPS2011W (method 5) against
 * WAStar on weighted ground, the map image painted for a 64 x 64 world, jump point counts shown on
 * cells, and a random scenario and a benchmark on Map1.map. Each test drives a fresh Scene with
 * commands and reads the console text, the line renderer and the grid.
 */
using System.Linq;
using BigGustave;
using Xunit;

public class SearchScreenTests
{
    [Fact]
    public void ThetaStarAndAlnonexRunAndReport()
    {
        using (var scene = new Scene())
        {
            string theta = Commands.Run(scene, "ChangeMethod 2", "StartFindPath");

            Assert.Contains("Search Method: ThetaStar", theta);
            // 4.2426 is 3 × 1.41421, three diagonal steps across the start world.
            Assert.Equal(4.2426f, Commands.PathLength(theta), 3);
            Assert.Contains("[startSearchButtonText] Start", theta);

            string alnonex = Commands.Run(scene, "ChangeMethod 1", "StartFindPath");

            Assert.Contains("Search Method: AlnonexAlgorithm", alnonex);
            // A found path leaves points in the line renderer.
            Assert.NotEmpty(scene.LineRenderer.Points);

            // Around the target (5, 2, 2 on its corner cells) a cell reached cheaply keeps its g
            // score when a dearer shortcut through its grandparent comes later.
            string weighted = Commands.Run(scene, "ResetWorldSize 1", "ChangeCellDefaultWeight 4", "click 6 6", "ChangeCellDefaultWeight 1", "click 6 7", "click 7 6", "ChangeMethod 2", "StartFindPath");

            Assert.Equal(10.0645f, Commands.PathLength(weighted), 3);
        }
    }

    [Fact]
    public void JumpPointMethodsReportTheWeightOfTheStepsTaken()
    {
        foreach (int method in new[] { 3, 6, 7, 9 })
        {
            using (var scene = new Scene())
            {
                string report = Commands.Run(scene, "ResetWorldSize 1", "ChangeSelectedCellType 1", "click 7 0", "ChangeMethod " + method, "StartFindPath");

                // Seven diagonal steps of weight 1: 7 × 1.41421 ≈ 9.8995.
                Assert.Equal(7 * 1.41421f, Commands.PathLength(report), 3);
            }
        }

        // On weighted ground JPS2011W's straight scans along x weigh the detours behind the cell,
        // and find the path that WAStar finds.
        using (var scene = new Scene())
        {
            // Each run resets and repaints the world first, so WAStar (method 0) and JPS2011W
            // (method 5) search the same map.
            float[] lengths = new[] { 0, 5 }.Select(method => Commands.PathLength(Commands.Run(scene, "ResetWorldSize 1", "ChangeCellDefaultWeight 2", "click 1 1",
                "ChangeCellDefaultWeight 1", "click 1 2", "click 1 3", "ChangeCellDefaultWeight 5", "click 2 1", "ChangeMethod " + method, "StartFindPath"))).ToArray();

            Assert.Equal(lengths[0], lengths[1], 3);
        }
    }

    [Fact]
    public void WorldsTooLargeForCellsArePaintedIntoTheMapImage()
    {
        using (var scene = new Scene())
        {
            // A block percentage of 3 puts walls in the generated 64 x 64 world, drawn into the
            // map image rather than as cells.
            Commands.Run(scene, "ChangeBlockPercentage 3", "ResetWorldSize 3");

            Png png = Png.Open(((UnityEngine.Texture2D)scene.MapImage.texture).EncodeToPNG());
            int walls = 0;
            for (int y = 0; y < 64; y++)
            {
                for (int x = 0; x < 64; x++)
                {
                    // Each cell is a 32 x 32 block; the texture's rows count from the bottom.
                    Pixel pixel = png.GetPixel(x * 32 + 16, y * 32 + 15);
                    bool walkable = scene.Manager.gridMap.IsWalkable(x, y);
                    walls += walkable ? 0 : 1;
                    // Walkable cells are white and walls black, and green equals red, so no cell
                    // is tinted.
                    Assert.Equal(walkable ? (byte)255 : (byte)0, pixel.R);
                    Assert.Equal(pixel.R, pixel.G);
                }
            }
            // At least one wall, and no more than half of the 4096 cells.
            Assert.InRange(walls, 1, 64 * 64 / 2);
        }
    }

    [Fact]
    public void PreprocessedJumpPointsAreCountedOnTheirCells()
    {
        using (var scene = new Scene())
        {
            // WJPSPlus preprocesses the world, and showing jump points prints a count on each cell
            // that has one.
            string shown = Commands.Run(scene, "ResetWorldSize 1", "ChangeSelectedCellType 1", "click 3 3", "ChangeMethod 8", "ShowJumpPointChange true");

            Assert.Matches(@"\[Cell \d,\d\] \d+", shown);
            // Some cell's count text must be active; turning the option off hides all of them.
            Assert.Contains(scene.Manager.transform.GetComponentsInChildren<UnityEngine.UI.Text>(), text => text.gameObject.activeSelf);

            Commands.Run(scene, "ShowJumpPointChange false");

            Assert.DoesNotContain(scene.Manager.transform.GetComponentsInChildren<UnityEngine.UI.Text>(), text => text.gameObject.activeSelf);
        }
    }

    [Fact]
    public void RandomScenarioOfMap1IsSearched()
    {
        using (var scene = new Scene())
        {
            string report = Commands.Run(scene, "ChangeSecelctedMapIndex " + scene.MapOptions.IndexOf("Map1.map"), "LoadMap", "ChangeMethod 0", "TestRandomScenario");

            // The report names the scenario number and the method used.
            Assert.Matches(@"Find Scenario \d+ using WAStar Method", report);
            Assert.Contains("0-True-Time: ", report);
            Assert.Contains("Blocked Path: 0", report);
        }
    }

    [Fact]
    public void BenchmarkRunsTheScenariosAndDrawsTheLastPath()
    {
        using (var scene = new Scene())
        {
            string report = Commands.Run(scene, "ChangeSecelctedMapIndex " + scene.MapOptions.IndexOf("Map1.map"), "ChangeTestNumber 1", "ChangeMethod 8", "BenchmarkRequested");

            Assert.Contains("Start benchmark using WJPSPlus Method", report);
            Assert.Contains("9-True-Time: ", report);
            Assert.Contains("Blocked Path: 0", report);
            // The line has one point per cell of the last path found.
            Assert.Equal(PathUtil.result.path.Count, scene.LineRenderer.Points.Length);
            Assert.True(scene.LineRenderer.Points.Length > 1);
        }
    }
}
