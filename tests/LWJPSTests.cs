/*
 * Compares the lazy jump point method LWJPS (method 11) with WJPSPlus (method 8) on a world with a
 * wall and a weighted block, reading the static tables LWJPS.jp, WJPSPlus.jp and PathUtil.result
 * directly. Checks that every jump point LWJPS saves matches the preprocessed one, that its table
 * serves later searches until the map changes, and that LBFWJPS (method 13) answers new targets
 * from runs saved by an earlier search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

public class LWJPSTests
{
    /// <summary>
    /// A 32 x 32 world with a wall across most of it and a block of weight 5 on the diagonal.
    /// </summary>
    private static void DrawWallsAndWeights(Scene scene)
    {
        // Column x = 12 is wall for y from 0 to 25, leaving rows 26 to 31 open.
        Commands.Run(scene, "ResetWorldSize 2", "ChangeSelectedCellType 1");
        for (int y = 0; y < 26; y++)
        {
            scene.Execute("click 12 " + y);
        }
        // Cell type 0 with a new weight paints the 8 x 8 block x 16 to 23, y 14 to 21.
        Commands.Run(scene, "ChangeSelectedCellType 0", "ChangeCellDefaultWeight 4");
        for (int x = 16; x < 24; x++)
        {
            for (int y = 14; y < 22; y++)
            {
                scene.Execute("click " + x + " " + y);
            }
        }
    }

    private static List<string> LastPath()
    {
        // Cells become "x,y" strings, so two searches' paths compare by position.
        return PathUtil.result.path.Select(cell => cell.GetX() + "," + cell.GetY()).ToList();
    }

    [Fact]
    public void LWJPSFindsWhatWJPSPlusFindsOnAWorldWithWallsAndWeights()
    {
        using (var scene = new Scene())
        {
            DrawWallsAndWeights(scene);
            float plusLength = Commands.PathLength(Commands.Run(scene, "ChangeMethod 8", "StartFindPath"));
            List<string> plusPath = LastPath();

            string report = Commands.Run(scene, "ChangeMethod 11", "StartFindPath");

            Assert.Contains("Search Method: LWJPS", report);
            Assert.Contains("Laze jump point save time: ", report);
            // Both the length and every cell of the path must match exactly.
            Assert.Equal(plusLength, Commands.PathLength(report));
            Assert.Equal(plusPath, LastPath());
            // Each jump point saved on the way is the one that WJPSPlus preprocessed for that slot.
            for (int x = 0; x < LWJPS.jp.Length; x++)
            {
                for (int y = 0; y < LWJPS.jp[x].Length; y++)
                {
                    for (int slot = 0; slot < 4; slot++)
                    {
                        StoredJumpNode saved = LWJPS.jp[x][y][slot];
                        if (saved != null)
                        {
                            Assert.Same(WJPSPlus.jp[x][y][slot].cell, saved.cell);
                            Assert.Equal(WJPSPlus.jp[x][y][slot].distance, saved.distance);
                        }
                    }
                }
            }
        }
    }

    [Fact]
    public void SavedJumpPointsServeLaterSearchesUntilTheMapChanges()
    {
        using (var scene = new Scene())
        {
            DrawWallsAndWeights(scene);
            Commands.Run(scene, "ChangeMethod 11", "StartFindPath");
            StoredJumpNode[][][] table = LWJPS.jp;

            Assert.Contains(table.SelectMany(column => column).SelectMany(slots => slots), slot => slot != null);
            // The map is unchanged, so the second search saves nothing new and reports no saving
            // time.
            Assert.Contains("Laze jump point save time: 0.00 Milliseconds", Commands.Run(scene, "StartFindPath"));
            Assert.Same(table, LWJPS.jp);

            // Drawing a wall at (30, 30) changes the map, so the next search starts a new table.
            Commands.Run(scene, "ChangeSelectedCellType 1", "click 30 30", "StartFindPath");

            Assert.NotSame(table, LWJPS.jp);
        }
    }

    [Fact]
    public async Task LBFWJPSSavesItsRunsForLaterTargets()
    {
        using (var scene = new Scene())
        {
            // The row y = 0 ends at the map's wall; the target stands on it.
            string first = Commands.Run(scene, "ResetWorldSize 1", "ChangeMethod 13", "ChangeEndX 7", "ChangeEndY 0", "StartFindPath", "enter 7 0");

            Assert.Contains("Search Method: LBFWJPS", first);
            // 7.00 is seven straight steps of cost 1 along row 0.
            Assert.Contains("[nodeGScoreText] G Score: 7.00", first);

            // Later targets read the runs saved by the first search, which must still end where
            // they did.
            Task<string> later = Task.Run(() => Commands.Run(scene, "ChangeEndX 6", "ChangeEndY 1", "StartFindPath", "ChangeEndX 5", "ChangeEndY 6", "StartFindPath"));

            Assert.Same(later, await Task.WhenAny(later, Task.Delay(TimeSpan.FromSeconds(30))));
            // The target (5, 6) takes five diagonal steps and one straight one: 5 × 1.41421 + 1 =
            // 8.07105.
            Assert.Equal(8.07105f, Commands.PathLength(await later), 4);
        }
    }
}
