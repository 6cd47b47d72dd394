/*
 * Drives a Scene through typed commands to check guards and map files: guards raising terrain
 * weights on generated and loaded worlds, a wall stopping both WAStar and a guard's view, a drawn
 * world saved and loaded again, a map taller than it is wide, and the guard data set written for a
 * folder of maps. Each test reads the console text that Commands.Run gathers and the scene's grid
 * cells. The terrain table is static, so the guard tests start from FreshScene.
 */
using System;
using System.IO;
using System.Linq;
using BigGustave;
using Xunit;

public class GuardTests
{
    /// <summary>
    /// The terrain table is static: it is emptied as at a fresh start of the program.
    /// </summary>
    private static Scene FreshScene()
    {
        Array.Clear(GridWorldManager.terrainData);
        return new Scene();
    }

    /// <summary>
    /// Walks a size x size grid by one index, with x = i % size and y = i / size; for size 64, i =
    /// 130 is cell (2, 2).
    /// </summary>
    private static int Guards(Scene scene, int size)
    {
        return Enumerable.Range(0, size * size).Count(i => scene.Manager.gridMap.GetCell(i % size, i / size).HasSoldier());
    }

    [Fact]
    public void GuardsRaiseWeightsOnAGeneratedWorld()
    {
        using (Scene scene = FreshScene())
        {
            // World size 3 gives the 64 x 64 world that Guards counts below; this first search
            // runs with no guards.
            float unguarded = Commands.PathLength(Commands.Run(scene, "ResetWorldSize 3", "StartFindPath"));

            // The guards raise weights only once WeightedTerrain is on, so the second search
            // crosses dearer cells and its reported length must be strictly greater.
            float guarded = Commands.PathLength(Commands.Run(scene, "ChangeNumberOfSoldiers 20", "WeightedTerrain true", "StartFindPath"));

            Assert.Equal(20, Guards(scene, 64));
            Assert.True(guarded > unguarded);
        }
    }

    [Fact]
    public void GuardsOnALoadedMapLeaveTheTerrainWeightsOnceRemoved()
    {
        using (Scene scene = FreshScene())
        {
            // The map index is looked up by name in the dropdown's options, so the test does not
            // rest on their order.
            string output = Commands.Run(scene, "ChangeSecelctedMapIndex " + scene.MapOptions.IndexOf("Map1.map"), "LoadMap", "ChangeNumberOfSoldiers 20", "WeightedTerrain true");
            // The cells are gathered once, and the check after the weights are turned off reads
            // these same objects.
            IGridCell[] cells = Enumerable.Range(0, 64 * 64).Select(i => scene.Manager.gridMap.GetCell(i % 64, i / 64)).ToArray();

            Assert.Equal(20, Guards(scene, 64));
            // Plain cells weigh 1 and tree cells 4 (see the last check), so a non-wall cell above
            // 4 must have been raised by a guard.
            Assert.Contains(cells, cell => cell.GetWeight() > 4 && cell.GetChar() != '@');
            // The guards' visibility searches are not reported as searches.
            Assert.DoesNotContain("Search Method", output);

            Commands.Run(scene, "WeightedTerrain false");

            // Turning the weights off puts each cell back to its terrain weight: 4096 for '@', 4
            // for 'T', 1 otherwise, even for a tree a guard had raised.
            Assert.All(cells, cell => Assert.Equal(cell.GetChar() == '@' ? 4096 : cell.GetChar() == 'T' ? 4 : 1, cell.GetWeight()));
        }
    }

    [Fact]
    public void WallsStopWAStarAndTheGuardsView()
    {
        using (Scene scene = FreshScene())
        {
            try
            {
                // Paints column x = 4 as wall in all eight rows, splitting the 8 x 8 world into a
                // left and a right half.
                string[] wall = Enumerable.Range(0, 8).Select(y => "click 4 " + y).ToArray();
                string report = Commands.Run(scene, new[] { "ResetWorldSize 1", "ChangeSelectedCellType 1" }.Concat(wall)
                    .Concat(new[] { "ChangeMethod 0", "ChangeShowInfoOverCells true", "ChangeSearchSpeed 5", "StartFindPath", "enter 4 0" }).ToArray());

                Assert.Contains("No Path found", report);
                // Cells the search never reached, the wall among them, show no G score.
                Assert.Contains("[Cell 0,0] G: 0.00", report);
                // An unreached cell's score is never printed as this raw number; hovering over the
                // wall cell below shows it as Max.
                Assert.DoesNotContain("G: 16777216", report);
                Assert.Contains("[nodeGScoreText] G Score: Max", report);

                // A field of view of 16 spans the whole 8 x 8 world, across the wall.
                Commands.Run(scene, "ChangeSearchSpeed 6", "ChangeNumberOfSoldiers 1", "ChangeSoldierFieldOfView 16", "WeightedTerrain true");
                // Single throws unless exactly one cell holds a guard; its index modulo 8 is the
                // guard's column.
                int guardX = Enumerable.Range(0, 64).Single(i => scene.Manager.gridMap.GetCell(i % 8, i / 8).HasSoldier()) % 8;

                for (int x = 0; x < 8; x++)
                {
                    for (int y = 0; y < 8; y++)
                    {
                        float weight = scene.Manager.gridMap.GetCell(x, y).GetWeight();
                        // A wall cell, or a cell on the other side of the wall from the guard,
                        // keeps its terrain weight. With guardX = 6, columns 0 to 3 must stay 1
                        // and column 4 must stay 4096.
                        if (x == 4 || (x < 4) != (guardX < 4))
                        {
                            Assert.Equal(x == 4 ? 4096 : 1, weight);
                        }
                        else if (x == guardX)
                        {
                            // The guard's own column must be raised somewhere; other columns on
                            // its side are not checked.
                            Assert.True(weight > 1);
                        }
                    }
                }

                // The search that found no path has ended, so the next Start runs a new one.
                Assert.Contains("Search Method: WAStar", Commands.Run(scene, "ChangeSelectedCellType 0", "click 4 7", "StartFindPath"));
            }
            finally
            {
                // Runs even when an assertion throws, so speed 5 is not left set for later
                // commands.
                scene.Execute("ChangeSearchSpeed 6");
            }
        }
    }

    [Fact]
    public void SavedWorldKeepsItsDrawnWallsAndHasNoScenarios()
    {
        // SaveButtonClick writes the world to this file, and the second scene loads it by the same
        // name.
        string saved = UnityEngine.Application.dataPath + "/Resources/savedMap.map";
        using (var scene = new Scene())
        {
            // Walls go at (2, 3) and (5, 0), and three weights are painted along row 1 at x = 1, 2
            // and 3.
            Commands.Run(scene, "ResetWorldSize 1", "ChangeCellDefaultWeight 1", "click 1 1", "ChangeCellDefaultWeight 2", "click 2 1", "ChangeCellDefaultWeight 7", "click 3 1",
                "ChangeSelectedCellType 1", "click 2 3", "click 5 0", "SaveButtonClick");
        }

        // Weights are saved as exponents of two; a weight of 3 takes the power below it.
        string[] lines = File.ReadAllLines(saved);
        // Rows are written from y = 0 down: the '@' at x = 5 in the first row is the wall (5, 0),
        // and the one at x = 2 in the fourth row is (2, 3).
        Assert.Equal(new[] { "height 8", "width 8", "map", "00000@00", "01130000", "00000000", "00@00000" }, lines.Skip(1).Take(7));
        // 12 lines: one leading line, three header lines and eight map rows.
        Assert.Equal(12, lines.Length);

        using (var scene = new Scene())
        {
            string report = Commands.Run(scene, "ChangeSecelctedMapIndex " + scene.MapOptions.IndexOf("savedMap.map"), "LoadMap");

            Assert.False(scene.Manager.gridMap.IsWalkable(2, 3));
            Assert.False(scene.Manager.gridMap.IsWalkable(5, 0));
            // (3, 2) mirrors the wall at (2, 3), so this shows x and y are not swapped on loading.
            Assert.True(scene.Manager.gridMap.IsWalkable(3, 2));
            // The saved digits 1, 1 and 3 read back as weights 2, 2 and 8.
            Assert.Equal(new[] { 2f, 2f, 8f }, Enumerable.Range(1, 3).Select(x => scene.Manager.gridMap.GetCell(x, 1).GetWeight()));
            // SaveButtonClick writes no scenario file, so benchmarking the loaded map reports that
            // it has none.
            Assert.Contains("This map hasn't any scenario", Commands.Run(scene, "BenchmarkRequested"));
        }
    }

    [Fact]
    public void MapTallerThanWideIsLoadedWhole()
    {
        string tall = UnityEngine.Application.dataPath + "/Resources/tall.map";
        // The last row, y = 11, has walls at x = 2 and 3; a map read as square would lose the rows
        // below width 6.
        File.WriteAllLines(tall, new[] { "type uniform", "height 12", "width 6", "map" }.Concat(Enumerable.Range(0, 12).Select(y => y == 11 ? "..@@.." : "......")));
        try
        {
            using (var scene = new Scene())
            {
                // The target (5, 11) is the far corner of the last row, so the search must reach
                // rows past the width.
                string report = Commands.Run(scene, "ChangeSecelctedMapIndex " + scene.MapOptions.IndexOf("tall.map"), "LoadMap", "ChangeEndX 5", "ChangeEndY 11", "ChangeMethod 0", "StartFindPath");

                Assert.False(scene.Manager.gridMap.IsWalkable(2, 11));
                Assert.True(scene.Manager.gridMap.IsWalkable(1, 11));
                Assert.Contains("Search Method: WAStar", report);
            }
        }
        finally
        {
            // Removed even on failure, so the map no longer shows among the options of later
            // scenes.
            File.Delete(tall);
        }
    }

    [Fact]
    public void GuardDataSetIsWrittenForAFolderOfMaps()
    {
        // A fresh folder under the temporary path, so runs never meet each other's files.
        string folder = Path.Combine(Path.GetTempPath(), "guards-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder + "/Scen");
        Directory.CreateDirectory(folder + "/Metadata");
        File.Copy(UnityEngine.Application.dataPath + "/Resources/Metadata/Metadata.txt", folder + "/Metadata/Metadata.txt");
        // 16 x 16 rows: a wall at x = 4 for y below 12, leaving a gap in rows 12 to 15, and a 5 x
        // 5 block of trees where x and y are both above 10.
        string[] rows = Enumerable.Range(0, 16).Select(y => new string(Enumerable.Range(0, 16).Select(x => x == 4 && y < 12 ? '@' : x > 10 && y > 10 ? 'T' : '.').ToArray())).ToArray();
        File.WriteAllLines(folder + "/field.map", new[] { "type octile", "height 16", "width 16", "map" }.Concat(rows));
        File.WriteAllText(folder + "/Scen/field.map.scen", "version 1\n0\tfield.map\t16\t16\t0\t0\t15\t15\t21.2\n");
        try
        {
            using (var scene = new Scene())
            {
                // Setting the map folder fills in the guard data set folder as folder +
                // "/Guards/".
                Assert.Contains("[guardDatasetAddress] " + folder + "/Guards/", Commands.Run(scene, "type weightlessDatasetAddress " + folder, "OnAddressChange"));
                Commands.Run(scene, "GenerateGurdDatabase");
            }

            foreach (int guards in new[] { 0, 64, 128, 256, 512, 1024 })
            {
                string name = folder + "/Guards/field/field_4_" + guards;
                // Each written map keeps the 16 rows plus four header lines.
                Assert.Equal(rows.Length + 4, File.ReadAllLines(name + ".map").Length);
                // The scenario line is copied unchanged except for the map name.
                Assert.Equal("version 1\n0\tfield_4_" + guards + ".map\t16\t16\t0\t0\t15\t15\t21.2\n", File.ReadAllText(name + ".map.scen"));
                Assert.StartsWith("field_4_" + guards + "\nWCF\t ", File.ReadAllText(name + "_ExtraData.txt"));
                // 2048 pixels is 16 cells at 128 pixels each.
                Assert.Equal(2048, Png.Open(File.ReadAllBytes(name + "_Edges.png")).Width);
            }

            // Each cell is a 128 x 128 block: terrain colours without guards, red where guards raised weights.
            Png unguarded = Png.Open(File.ReadAllBytes(folder + "/Guards/field/field_4_0.png"));
            // The centre of cell (4, 0) in the wall column is black; (0, 0) is plain white and the
            // tree cell (15, 15) is light green.
            Assert.Equal(new Pixel(0, 0, 0, 255, false), unguarded.GetPixel(4 * 128 + 64, 64));
            Assert.Equal(new Pixel(255, 255, 255, 255, false), unguarded.GetPixel(64, 64));
            Assert.Equal(new Pixel(102, 255, 102, 255, false), unguarded.GetPixel(15 * 128 + 64, 15 * 128 + 64));
            Png guarded = Png.Open(File.ReadAllBytes(folder + "/Guards/field/field_4_64.png"));
            // At least one cell centre is red with equal green and blue below 255.
            Assert.Contains(Enumerable.Range(0, 256), i => guarded.GetPixel(i % 16 * 128 + 64, i / 16 * 128 + 64) is Pixel p && p.R == 255 && p.G < 255 && p.G == p.B);
        }
        finally
        {
            // Deletes the whole temporary tree, written guard files included.
            Directory.Delete(folder, true);
        }
    }
}
