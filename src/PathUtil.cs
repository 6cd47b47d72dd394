/*
 * Holds the static state and helpers shared by grid searches. Open cells wait in fScore, a
 * priority queue keyed by f. Open and closed flags, g scores and parents sit in flat per-cell
 * arrays, which SetAllList sizes and ResetAllList clears before a search. When a search ends,
 * ReconstructPath follows parents from the target back to the start and sums terrain-weighted
 * segment costs, and assigning result raises OnSearchDoneEvent. Debug counters, stopwatches and
 * the StepDelay and Go2NextStep pair let a caller time or single-step a search.
 */
using Priority_Queue;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public class PathUtil
{
    /// <summary>
    /// The G score of a cell that no search has reached yet, as ResetGScore fills it.
    /// </summary>
    public const int ImpassableCost = 16777216;

    /// <summary>
    /// The capacity of 15000 is fixed here, so at most that many cells can be open at once.
    /// FindPath uses openSet to keep each cell in the queue at most once, choosing between Enqueue
    /// and UpdatePriority.
    /// </summary>
    public static FastPriorityQueue<GridCell> fScore = new FastPriorityQueue<GridCell>(15000);//int maxNumberOfNodes 

    /// <summary>
    /// Flat arrays are indexed as x * height + y, one column of height cells after another.
    /// </summary>
    public static bool[] openSet, closeSet = null;
    /// <summary>
    /// After ResetGScore every entry holds ImpassableCost, so FindPath's strict less-than test
    /// accepts the first cost below that value.
    /// </summary>
    public static float[] gScores;
    /// <summary>
    /// A null parent marks the start cell or a cell not yet reached; ReconstructPath stops at the
    /// first null.
    /// </summary>
    public static GridCell[] parents;
    public static GridCell[][] jp;

    //1D JaggedArr Access
    public static int width = 0;
    /// <summary>
    /// SetAllList sets both to the map size plus 2. Example: a 100 x 50 map gives width 102 and
    /// height 52, so each flat array has 5304 entries, and cell (3,7) lives at 3 * 52 + 7 = 163.
    /// </summary>
    public static int height = 0;

    // for debugging
    public static int distNumber = 0, distNumberAll = 0;
    public static int stepNumber = 0;
    public static int expandedNode = 0, expandedNeighborNode = 0;
    public static int scanedNodeDiagonal = 0, scanedNodeStraight = 0, scanedNodeWeighted = 0, scanedNodeUniform = 0;
    public static int maxOpenListLength = 0;
    public static bool Go2NextStep = false; // for continuous stepping
    public static Stopwatch totalWatch = new Stopwatch();
    public static Stopwatch ExpandWatch = new Stopwatch();
    public static Stopwatch ScanWatch = new Stopwatch();
    public static Stopwatch StraightScanWatch = new Stopwatch();
    public static Stopwatch weigtedWatch = new Stopwatch();
    public static Stopwatch uniformWatch = new Stopwatch();
    public static WaitForSeconds manualDelayChecker = new WaitForSeconds(0.2f);
    /// <summary>
    /// Rebuilt whenever StepDelay is set. Since _stepDelay changes only through that setter, it is
    /// non-null whenever FindPath reaches its fixed-speed wait.
    /// </summary>
    public static WaitForSeconds stepDelayWait = null;

    public static event OnStepDone OnStepDoneEvent;
    public static event OnSearchDone OnSearchDoneEvent;
    private static float _stepDelay = 0;

    /// <summary>
    /// Writing _result directly skips OnSearchDoneEvent; only the result setter raises it.
    /// </summary>
    public static (bool pathFound, float pathLength, List<IGridCell> path) _result;
    public static (bool pathFound, float pathLength, List<IGridCell> path) result
    {
        get
        {
            return _result;
        }
        set
        {
            _result = value;
            OnSearchDoneEvent?.Invoke();
        }
    }
    /// <summary>
    /// 0 turns step debugging off and -1 selects manual stepping through Go2NextStep. Any other
    /// value is the wait in seconds after each FindPath step.
    /// </summary>
    public static float StepDelay
    {
        get
        {
            return _stepDelay;
        }
        set
        {
            _stepDelay = value;
            stepDelayWait = new WaitForSeconds(_stepDelay);
        }
    }

    public static void StepDone()
    {
        stepNumber++;
        OnStepDoneEvent?.Invoke();
    }

    /// <summary>
    /// Blocks corner cutting: moving from (3,3) to (4,4) is valid only when (4,4), (4,3) and (3,4)
    /// are all walkable.
    /// </summary>
    public static bool IsValidDiagonalMove(GridCell[][] gridArray, int x1, int y1, int x2, int y2)
    {
        if (gridArray[x2][y2].weight == GridCell.MaxValue || gridArray[x2][y1].weight == GridCell.MaxValue || gridArray[x1][y2].weight == GridCell.MaxValue)
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Sums the weights of the 2 x 2 square spanned by a diagonal step and divides by 4.
    /// </summary>
    public static float GetDiagonalWeight(GridCell[][] gridArray, int x1, int y1, int x2, int y2)
    {
        return (gridArray[x1][y1].weight + gridArray[x2][y2].weight + gridArray[x1][y2].weight + gridArray[x2][y1].weight) / 4;
    }

    static List<GridCell> neighbors = new List<GridCell>(4);
    /// <summary>
    /// Returns the straight neighbours inside the array whatever their weight. When diagonalMove is
    /// set, it also returns each diagonal that passes IsValidDiagonalMove. The list is shared and
    /// is cleared by the next call.
    /// </summary>
    public static List<GridCell> GetNeighbor(GridCell cell, GridCell[][] gridArray, bool diagonalMove = true)
    {
        neighbors.Clear();

        if (cell.x < gridArray.Length - 1)
        {
            neighbors.Add(gridArray[cell.x + 1][cell.y]);
        }
        if (cell.x > 0)
        {
            neighbors.Add(gridArray[cell.x - 1][cell.y]);
        }
        if (cell.y < gridArray[cell.x].Length - 1)
        {
            neighbors.Add(gridArray[cell.x][cell.y + 1]);
        }
        if (cell.y > 0)
        {
            neighbors.Add(gridArray[cell.x][cell.y - 1]);
        }

        if (diagonalMove)
        {
            if (cell.x < gridArray.Length - 1 && cell.y < gridArray[cell.x].Length - 1 && IsValidDiagonalMove(gridArray, cell.x, cell.y, cell.x + 1, cell.y + 1))
            {
                neighbors.Add(gridArray[cell.x + 1][cell.y + 1]);
            }
            if (cell.x > 0 && cell.y > 0 && IsValidDiagonalMove(gridArray, cell.x, cell.y, cell.x - 1, cell.y - 1))
            {
                neighbors.Add(gridArray[cell.x - 1][cell.y - 1]);
            }
            if (cell.x < gridArray.Length - 1 && cell.y > 0 && IsValidDiagonalMove(gridArray, cell.x, cell.y, cell.x + 1, cell.y - 1))
            {
                neighbors.Add(gridArray[cell.x + 1][cell.y - 1]);
            }
            if (cell.x > 0 && cell.y < gridArray[cell.x].Length - 1 && IsValidDiagonalMove(gridArray, cell.x, cell.y, cell.x - 1, cell.y + 1))
            {
                neighbors.Add(gridArray[cell.x - 1][cell.y + 1]);
            }
        }
        return neighbors;
    }

    /// <summary>
    /// A straight step costs the entered cell's weight, and a diagonal step costs that weight times
    /// SQRT_2, so weight 3 gives 4.24263.
    /// </summary>
    public static float GetWeightedDistanceNear(GridCell cell, GridCell neighbor)
    {
        if (cell.x == neighbor.x || cell.y == neighbor.y)
        {
            return neighbor.weight;
        }
        else
        {
            return neighbor.weight * SQRT_2;
        }
    }

    public static float GetWeightlessDistanceNear(GridCell cell, GridCell neighbor)
    {
        if (cell.x == neighbor.x || cell.y == neighbor.y)
        {
            return 1;
        }
        else
        {
            return SQRT_2;
        }
    }

    // cannot return infinity, only can return passable distance
    public static float GetWeightedDistance(GridCell parent, GridCell cell, GridMap gridMap)
    {
        // Steps from parent toward cell one unit of (dx, dy) at a time, so cell must lie on the
        // same row, column or 45-degree line, or the walk never meets it. The parent's own weight
        // is not counted. Example: parent (2,2) and cell (2,5), with weights 1, 1 and 2 ahead,
        // give 4. With all weights 1, (0,0) to (2,2) sums two square averages and returns 2 *
        // 1.41421 = 2.82842.
        distNumber++;

        (int dx, int dy) = GetDxDy(parent, cell);

        float sum = 0;

        GridCell curCell = parent;

        do
        {
            curCell = gridMap.gridArrayXY[curCell.x + dx][curCell.y + dy];

            distNumberAll++;

            if (dx == 0 || dy == 0)
            {
                sum += curCell.weight;
                continue;
            }
            // Each term averages the square of the step just taken, from the previous cell to
            // this one.
            sum += GetDiagonalWeight(gridMap.gridArrayXY, curCell.x - dx, curCell.y - dy, curCell.x, curCell.y);
        } while (!curCell.IsEquals(cell));

        if (dx != 0 && dy != 0)
        {
            return sum * SQRT_2;
        }

        return sum;
    }

    /// <summary>
    /// Reduces the offset to its sign on each axis, so (2,2) to (7,4) gives (1, 1).
    /// </summary>
    public static (int dx, int dy) GetDxDy(GridCell parent, GridCell cell)
    {
        int dx = cell.x - parent.x;
        if (dx < -1 || dx > 1)
        {
            dx = dx / Mathf.Abs(dx);
        }
        int dy = cell.y - parent.y;
        if (dy < -1 || dy > 1)
        {
            dy = dy / Mathf.Abs(dy);
        }

        return (dx, dy);
    }

    // Return Euclidean Distance
    public static float HursticDistance(GridCell current, GridCell target, float dynamicW = 1.0f)
    {
        // Example: (0,0) to (3,4) with dynamicW 2 gives 5 * 2 = 10.
        int dx = target.x - current.x;
        int dy = target.y - current.y;

        return Mathf.Sqrt(dx * dx + dy * dy) * dynamicW;
    }

    /// <summary>
    /// Follows parents from the target back to the start, so the list runs target first and start
    /// last. pathLength sums GetWeightedDistance for each link, and a link can span many cells.
    /// This terrain-weighted length can differ from the Euclidean g score JPSPlus ranks by. A
    /// target without a parent yields a one-cell path of length 0, and more than 10000 links return
    /// (0, null), which ends a parent cycle.
    /// </summary>
    public static (float pathLength, List<IGridCell> path) ReconstructPath(GridCell target, GridMap gridMap)
    {
        float pathLength = 0;

        int infinityBreaker = 0;
        GridCell curCell = target;
        List<IGridCell> path = new List<IGridCell>();
        while (true)
        {
            if (GetParent(curCell.x, curCell.y) == null)
                break;

            if (++infinityBreaker > 10000)
                return (0f, null);

            pathLength += GetWeightedDistance(GetParent(curCell.x, curCell.y), curCell, gridMap);
            path.Add(curCell);

            curCell = GetParent(curCell.x, curCell.y);
        }
        path.Add(curCell);

        return (pathLength, path);
    }

    /// <summary>
    /// Same walk, but each parent link costs 1 or SQRT_2, as if the two cells were adjacent.
    /// </summary>
    public static (float pathLength, List<IGridCell> path) ReconstructPathWeightless(GridCell target)
    {
        float pathLength = 0;

        int infiniteLoop = 0;
        GridCell curCell = target;
        List<IGridCell> path = new List<IGridCell>();
        while (true)
        {
            if (GetParent(curCell.x, curCell.y) == null)
                break;

            if (++infiniteLoop > 10000)
                return (0f, null);

            pathLength += GetWeightlessDistanceNear(GetParent(curCell.x, curCell.y), curCell);
            path.Add(curCell);

            curCell = GetParent(curCell.x, curCell.y);
        }
        path.Add(curCell);

        return (pathLength, path);
    }

    #region Faster implementation of SetInt and GetInt
    /// <summary>
    /// Adds 2 to each dimension before allocating; ResetAllList then fills the new arrays.
    /// </summary>
    public static void SetAllList(short w, short h)
    {
        width = w + 2;
        height = h + 2;

        closeSet = new bool[width * height];
        openSet = new bool[width * height];
        gScores = new float[width * height];
        parents = new GridCell[width * height];

        ResetAllList();
    }

    /// <summary>
    /// Run before each search: FindPath relies on g scores of ImpassableCost, false flags, null
    /// parents and an empty queue.
    /// </summary>
    public static void ResetAllList()
    {
        ResetCloseSet();
        ResetGScore();
        ResetOpenSet();
        ResetParents();
        fScore.Clear();
    }

    public static void ResetParents()
    {
        parents = new GridCell[width * height];
    }
    public static GridCell GetParent(int x, int y)
    {
        return parents[x * height + y];
    }

    public static void SetParent(int x, int y, GridCell p)
    {
        parents[x * height + y] = p;
    }

    public static void ResetOpenSet()
    {
        // Fills the first 32 entries by hand, then doubles the filled prefix with Buffer.BlockCopy
        // from the start of the array. After the first copy startPos equals blockSize, so each
        // copy reads only filled entries. For 200 entries, 32 are copied to index 32, 64 to index
        // 64, then the last 72 to index 128. A bool takes one byte, so indexes serve as byte
        // offsets.
        int blockSize = 32, copyLength = 0, startPos = 0;
        while (startPos < blockSize && startPos < openSet.Length)
            openSet[startPos++] = false;

        copyLength = openSet.Length;
        while (startPos < copyLength)
        {
            System.Buffer.BlockCopy(openSet, 0, openSet, startPos, System.Math.Min(blockSize, (copyLength - startPos)));
            startPos += blockSize; blockSize *= 2;
        }
    }

    /// <summary>
    /// openSet mirrors membership in fScore: FindPath sets it on Enqueue and clears it on Dequeue.
    /// </summary>
    public static bool IsOpen(int x, int y)
    {
        return openSet[x * height + y];
    }

    public static void SetOpen(int x, int y, bool value)
    {
        openSet[x * height + y] = value;
    }

    public static void ResetGScore()
    {
        int blockSize = 32, copyLength = 0, startPos = 0;
        while (startPos < blockSize && startPos < gScores.Length)
            gScores[startPos++] = ImpassableCost;

        copyLength = gScores.Length;
        while (startPos < copyLength)
        {
            // Same doubling as ResetOpenSet, with offsets and counts multiplied by 4 because
            // BlockCopy works in bytes and a float takes 4.
            System.Buffer.BlockCopy(gScores, 0, gScores, startPos * 4, System.Math.Min(blockSize, (copyLength - startPos)) * 4);
            startPos += blockSize; blockSize *= 2;
        }
    }

    public static void ResetCloseSet()
    {
        int blockSize = 32, copyLength = 0, startPos = 0;
        while (startPos < blockSize && startPos < closeSet.Length)
            closeSet[startPos++] = false;

        copyLength = closeSet.Length;
        while (startPos < copyLength)
        {
            System.Buffer.BlockCopy(closeSet, 0, closeSet, startPos, System.Math.Min(blockSize, (copyLength - startPos)));
            startPos += blockSize; blockSize *= 2;
        }
    }

    public static bool IsClose(int x, int y)
    {
        return closeSet[x * height + y];
    }
    public static void SetClose(int x, int y)
    {
        closeSet[x * height + y] = true;
    }

    public static void SetGScore(int x, int y, float value)
    {
        gScores[x * height + y] = value;
    }
    public static float GetGScore(int x, int y)
    {
        return gScores[x * height + y];
    }

    public static bool IsInsideMap(int xIndex, int yIndex)
    {
        if (xIndex < 0
            || yIndex < 0
            || xIndex >= width
            || yIndex >= height)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Linear search of the queue: returns the cell's queued priority (its f value), or -1 when the
    /// cell is not queued.
    /// </summary>
    public static float GetFScore(int x, int y)
    {
        // check it's in the queue or NOT
        foreach (GridCell c in fScore)
        {
            if (c.x == x && c.y == y)
            {
                return c.Priority;
            }
        }
        return -1;
    }

    //This variable is used, to avoid re-calculation, meanwhile, It is a better estimation of the weighted graph length
    private const float SQRT_2 = 1.41421f;
    #endregion
}

public class TerrainData
{
    public int weight;
    public float FOVMultiplyer;
    public Color color;
}

/// <summary>
/// Twelve PathData fields, one per ordered pair of distinct sides among up, down, left and right.
/// </summary>
public class AbstractCell4Way
{
    public PathData up2Right, up2Down, up2Left;
    public PathData down2Right, down2Up, down2Left;
    public PathData left2Up, left2Right, left2Down;
    public PathData right2Up, right2Left, right2Down;
}

public class AbstractMap4Way
{
    public int level;
    public AbstractCell4Way[][] abstractCells;
}

public class PathData4Way
{
    public float Length;
    public int pathIndex;

    /// <summary>
    /// pathLength arrives as an int and is stored in the float Length.
    /// </summary>
    public PathData4Way(int pathLength, int index)
    {
        Length = pathLength;
        pathIndex = index;
    }
}
