using System.Collections;
using System.Diagnostics;

/// <summary>
/// The lazy form of WJPSPlus. It runs WJPSPlus's search with nothing preprocessed: a straight jump
/// point is found the first time the search needs it, with WJPSPlus's straight-jump rule, and saved
/// for every cell of the run it covers, so later expansions and later searches read it from jp
/// until the map changes.
/// </summary>
public class LWJPS
{
    /// <summary>
    /// Indexed [x][y][direction] in WJPSPlus's slot order; a null slot has not been scanned yet.
    /// </summary>
    public static StoredJumpNode[][][] jp;

    /// <summary>
    /// Time spent saving jump points in the last search.
    /// </summary>
    public static Stopwatch saveJPWatch = new Stopwatch();

    static GridMap gridMap;

    public static IEnumerator FindPath(IGridMap GridMap, (int, int) start, (int, int) target, bool diagonalMoveAlowed = false, float weight = 2)
    {
        if (jp == null)
        {
            jp = LFWJPS.InitJP();
        }
        saveJPWatch.Reset();
        gridMap = (GridMap)GridMap;
        return WJPSPlus.FindPath(GridMap, start, target, diagonalMoveAlowed, weight, true);
    }

    /// <summary>
    /// Returns the table with the slot of cell in direction (dx, dy) filled. A slot not yet
    /// scanned is jumped from that cell and saved for each cell of the run up to the jump point,
    /// the distance falling by each cell's weight, as WJPSPlus.PreProcessGrid saves it.
    /// </summary>
    public static StoredJumpNode[][][] GetJP(GridCell cell, int dx, int dy)
    {
        int slot = dx == -1 ? (int)Direction.W : dx == 1 ? (int)Direction.E : dy == -1 ? (int)Direction.N : (int)Direction.S;
        if (jp[cell.x][cell.y][slot] != null)
        {
            return jp;
        }

        (GridCell jumpCell, float distance) = WJPSPlus.JumpStraight(gridMap.gridArrayXY[cell.x - dx][cell.y - dy], cell, dx, dy);
        saveJPWatch.Start();
        for (GridCell current = cell; ; current = gridMap.gridArrayXY[current.x + dx][current.y + dy])
        {
            jp[current.x][current.y][slot] = new StoredJumpNode(jumpCell, distance);
            if (current == jumpCell)
            {
                break;
            }
            distance -= current.weight;
        }
        saveJPWatch.Stop();
        return jp;
    }
}
