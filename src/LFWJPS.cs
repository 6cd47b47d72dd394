/*
 * Runs a weighted jump point search as a Unity coroutine. FindPath pops the lowest-f cell from
 * PathUtil.fScore, asks IdentifySuccessor for the jump points reachable from it, and relaxes each
 * one through PathUtil's g scores, parents and open/closed flags, leaving the outcome in
 * PathUtil.result. Successors come from GetPrunedNeighbor, then a straight scan through
 * GetStraightJP or a diagonal scan through NewJumpDiagonal, which runs straight scans at each
 * diagonal step. Straight scans are memoized per cell and direction in the static jp table, which
 * outlives a single search. A jump costs the sum of the weights of the cells entered, with
 * diagonal sums scaled by 1.41421.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class LFWJPS
{
    static GridCell startCell = null;
    static GridCell targetCell = null;
    /// <summary>
    /// Passed to the heuristic; overwritten by every FindPath call.
    /// </summary>
    static float w = 2f;
    static Stopwatch calcWatch = new Stopwatch();
    /// <summary>
    /// Set by FindPath; every scan method reads the grid through it.
    /// </summary>
    static GridMap gridMap;
    /// <summary>
    /// Memo of straight scans, indexed [x][y][(int)Direction] with the same raw indices as
    /// gridArrayXY. A null slot means not scanned yet. A slot whose cell is a wall, stored with
    /// distance -1, means the scan met a wall before any jump point. Any other slot holds the jump
    /// point and the weighted distance to it. Entries reflect the weights at the time of the scan.
    /// </summary>
    public static StoredJumpNode[][][] jp;
    public static Stopwatch saveJPWatch = new Stopwatch();
    public static Stopwatch saveJPWatchY = new Stopwatch();
    private static StoredJumpNode jumpNode;
    /// <summary>
    /// Cleared and returned by every IdentifySuccessor call, so the caller must finish iterating
    /// before the next call.
    /// </summary>
    static List<StoredJumpNode> successors = new List<StoredJumpNode>();
    /// <summary>
    /// Statistics only: wall markers written, jump points written, and straight-scan steps taken.
    /// They are reset at the start of FindPath and logged when the target is reached.
    /// </summary>
    static int savedJPNull = 0;
    static int savedJPBlock = 0;
    static int jumpSt = 0;
    /// <summary>
    /// start and target index gridArrayXY directly, so they already include the border offset that
    /// GridMap's own accessors add. Relaxation only succeeds when GetGScore of an unseen cell
    /// exceeds the new cost, so PathUtil's per-cell state must be prepared before the call.
    /// Dequeuing the target rebuilds the path and stores (true, weight, cells); an empty queue
    /// stores (false, 0, null).
    /// </summary>
    public static IEnumerator FindPath(IGridMap GridMap, (int x, int y) start, (int x, int y) target, bool diagonalMoveAlowed = false, float weight = 2)
    {
        savedJPBlock = 0;
        savedJPNull = 0;
        jumpSt = 0;
        // jp is built only when it is null, so scans cached by earlier searches are reused.
        if (jp == null)
        {
            jp = InitJP();
        }
        saveJPWatch.Reset();
        saveJPWatchY.Reset();
        calcWatch.Reset();
        w = weight;
        gridMap = (GridMap)GridMap;
        startCell = gridMap.gridArrayXY[start.x][start.y];
        targetCell = gridMap.gridArrayXY[target.x][target.y];

        // The start cell has g 0, so its f is the heuristic alone.
        PathUtil.SetGScore(startCell.x, startCell.y, 0);
        PathUtil.fScore.Enqueue(startCell, PathUtil.HursticDistance(startCell, targetCell, w));
        PathUtil.SetOpen(startCell.x, startCell.y, true);

        while (PathUtil.fScore.Count != 0)
        {
            // The total timer is paused across the possible wait below and restarted after it, so
            // waiting time is not counted.
            PathUtil.totalWatch.Stop();

            if (PathUtil.fScore.Count > PathUtil.maxOpenListLength)
            {
                PathUtil.maxOpenListLength = PathUtil.fScore.Count;
            }
            //step delay
            if (PathUtil.StepDelay != 0)
            {
                PathUtil.StepDone();

                // -1 is manual stepping: the coroutine yields until Go2NextStep is set, then
                // clears it so the next step waits again. Any other nonzero delay yields
                // stepDelayWait once per step.
                if (PathUtil.StepDelay == -1)
                {
                    while (PathUtil.Go2NextStep == false)
                    {
                        yield return PathUtil.manualDelayChecker;
                    }
                    if (PathUtil.StepDelay == -1)
                    {
                        PathUtil.Go2NextStep = false;
                    }
                }
                else
                {
                    yield return PathUtil.stepDelayWait;
                }
            }

            //start again
            PathUtil.totalWatch.Start();
            PathUtil.ExpandWatch.Start();

            //get the cell
            GridCell cell = PathUtil.fScore.Dequeue();
            PathUtil.SetOpen(cell.x, cell.y, false);

            PathUtil.expandedNode += 1;

            //if reach target
            if (cell.IsEquals(targetCell))
            {
                PathUtil.totalWatch.Stop();
                Debug.Log("saved null: " + savedJPNull);
                Debug.Log("saved block: " + savedJPBlock);
                Debug.Log("seatch jp: " + jumpSt);
                Debug.Log("WatchY: " +saveJPWatchY.Elapsed.TotalMilliseconds);
                CalculateSavedJP();
                Debug.Log(jumpSt);
                Debug.Log(PathUtil.distNumber);
                Debug.Log(PathUtil.distNumberAll);
                Debug.Log(PathUtil.ExpandWatch.Elapsed.TotalMilliseconds);
                Debug.Log(calcWatch.Elapsed.TotalMilliseconds);
                (float weight, List<IGridCell> list) result1 = PathUtil.ReconstructPath(cell, gridMap);
                PathUtil.result = (true, result1.weight, result1.list);
                yield break;
            }

            // Closing the cell before expansion lets IdentifySuccessor drop jump points that are
            // already closed.
            PathUtil.SetClose(cell.x,cell.y);

            //identify and expand successors
            PathUtil.ExpandWatch.Stop();
            List<StoredJumpNode> expandingSuccessors = IdentifySuccessor(cell);
            PathUtil.ExpandWatch.Start();
            
            foreach (StoredJumpNode jumpNode in expandingSuccessors)
            {
                PathUtil.expandedNeighborNode += 1;
                //if nieghbor cell is target or able to reach,expand it
                float ng = PathUtil.GetGScore(cell.x, cell.y) + jumpNode.distance;
                if (ng < PathUtil.GetGScore(jumpNode.cell.x, jumpNode.cell.y))
                {
                    PathUtil.SetGScore(jumpNode.cell.x, jumpNode.cell.y, ng);
                    PathUtil.SetParent(jumpNode.cell.x, jumpNode.cell.y, cell);

                    // A node already in the FastPriorityQueue must be moved with UpdatePriority
                    // rather than enqueued a second time.
                    if (!PathUtil.IsOpen(jumpNode.cell.x, jumpNode.cell.y))
                    {
                        PathUtil.fScore.Enqueue(jumpNode.cell, ng + PathUtil.HursticDistance(jumpNode.cell, targetCell, w));
                        //and set it to open
                        PathUtil.SetOpen(jumpNode.cell.x, jumpNode.cell.y, true);
                    }
                    else
                    {
                        PathUtil.fScore.UpdatePriority(jumpNode.cell, ng + PathUtil.HursticDistance(jumpNode.cell, targetCell, w));
                    }
                }

            }
            PathUtil.ExpandWatch.Stop();
        }
        PathUtil.result = (false, 0, null);
    }

    /// <summary>
    /// Counts every filled jp slot, wall markers included, against width × height × 4. It assumes
    /// each jp[i] has the length of jp[0], which InitJP ensures.
    /// </summary>
    private static void CalculateSavedJP()
    {
        int count = 0;

        for (int i = 0; i < jp.Length; i++)
        {
            for (int o = 0; o < jp[0].Length; o++)
            {
                if (jp[i][o][0] != null)
                {
                    count += 1;
                }
                if (jp[i][o][1] != null)
                {
                    count += 1;
                }
                if (jp[i][o][2] != null)
                {
                    count += 1;
                }
                if (jp[i][o][3] != null)
                {
                    count += 1;
                }
            }
        }
        Debug.Log("Saved number: " + count);
        Debug.Log("Total number: " + jp.Length * jp[0].Length * 4);
    }

    /// <summary>
    /// The direction from the parent selects the pruned neighbours, each neighbour is scanned to
    /// its jump point, and the jump points that exist and are not closed are kept. A cell with no
    /// parent, such as the start, uses the sentinel (-2, 0), which GetPrunedNeighbor reads as "all
    /// eight walkable neighbours".
    /// </summary>
    private static List<StoredJumpNode> IdentifySuccessor(GridCell cell)
    {
        successors.Clear();
        GridCell parent = null;
        if (PathUtil.GetParent(cell.x, cell.y) != null)
        {
            parent = PathUtil.GetParent(cell.x, cell.y);
        }
        (int, int) d = parent == null ? (-2, 0) : PathUtil.GetDxDy(parent, cell);

        foreach (GridCell neighborCell in GetPrunedNeighbor(cell, d.Item1, d.Item2))
        {
            int dx = neighborCell.x - cell.x;
            int dy = neighborCell.y - cell.y;
            PathUtil.ScanWatch.Start();
            // A zero dx or dy means a straight neighbour. A diagonal's weight sum is scaled by
            // 1.41421: cells of weight 1 then 2, the second being the jump point, give 3 × 1.41421
            // = 4.24263.
            if (dx == 0 || dy == 0)
            {
                jumpNode = GetStraightJP(neighborCell, dx, dy);
            }
            else
            {
                (GridCell, float) result = NewJumpDiagonal(neighborCell, dx, dy);
                jumpNode = new StoredJumpNode(result.Item1, result.Item2 * 1.41421f);
            }
            PathUtil.ScanWatch.Stop();

            // GetStraightJP returns null when there is no jump point, but a failed diagonal scan
            // gives a node whose cell is null, so both checks are needed.
            if (jumpNode != null)
            {
                if (jumpNode.cell != null)
                {
                    if (!PathUtil.IsClose(jumpNode.cell.x, jumpNode.cell.y))
                    {
                        successors.Add(jumpNode);
                    }
                }
            }

            // Once a neighbour is the target itself, the remaining neighbours are not scanned and
            // the list gathered so far is returned.
            if (targetCell.IsEquals(neighborCell))
            {
                return successors;
            }
        }
        return successors;
    }

    /// <summary>
    /// Walks diagonally from neighborCell by (dx, dy), recursing once per step, so recursion depth
    /// equals the number of steps. It returns (null, 0) on a closed cell or when the next diagonal
    /// cell is a wall. Otherwise it returns the first jump point and the sum of weights from
    /// neighborCell through that point, before the caller's 1.41421 scaling.
    /// </summary>
    private static (GridCell, float) NewJumpDiagonal(GridCell neighborCell, int dx, int dy)
    {
        if (PathUtil.IsClose(neighborCell.x, neighborCell.y))
        {
            return (null, 0);
        }

        if (targetCell.IsEquals(neighborCell))
        {
            return (neighborCell, neighborCell.weight);
        }

        if (dx != 0 && dy != 0)
        {
            PathUtil.scanedNodeDiagonal += 1;
            // Forced neighbour test: on one side, the cell diagonally behind is open and the
            // straight cell between is at least twice this cell's weight. A weight-1 cell beside a
            // weight-2 cell passes. Beside a wall, any weight up to 2048 passes.
            if ((gridMap.gridArrayXY[neighborCell.x - dx][neighborCell.y + dy].weight != GridCell.MaxValue &&
                neighborCell.weight * 2 <= gridMap.gridArrayXY[neighborCell.x - dx][neighborCell.y].weight) ||
                (gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y - dy].weight != GridCell.MaxValue &&
                neighborCell.weight * 2 <= gridMap.gridArrayXY[neighborCell.x][neighborCell.y - dy].weight))
            {
                return (neighborCell, neighborCell.weight);
            }

            // The cell is also a jump point when a straight scan from its horizontal or vertical
            // neighbour finds one. A target lying in line counts as found. These scans fill jp as
            // a side effect.
            if ((IsWalkable(gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y]) &&
                GetStraightJP(gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y], dx, 0) != null) ||
                (IsWalkable(gridMap.gridArrayXY[neighborCell.x][neighborCell.y + dy]) &&
                GetStraightJP(gridMap.gridArrayXY[neighborCell.x][neighborCell.y + dy], 0, dy) != null))
            {
                return (neighborCell, neighborCell.weight);
            }
        }

        if (gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y + dy].weight == GridCell.MaxValue)
        {
            return (null, 0);
        }

        (GridCell cell, float distance) result1 = NewJumpDiagonal(gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y + dy], dx, dy);

        return (result1.cell, result1.distance + neighborCell.weight);
    }

    /// <summary>
    /// Returns the neighbours worth scanning when cell was entered in direction (dx, dy); other
    /// pairs are used directly as step offsets. With the sentinel, every walkable neighbour is
    /// returned in the order +x, -x, +y, -y, then the diagonals. The list capacities are only
    /// starting sizes; the diagonal case can add five cells.
    /// </summary>
    public static List<GridCell> GetPrunedNeighbor(GridCell cell, int dx, int dy)
    {
        List<GridCell> prunedList;
        if (dx == -2)
        {
            prunedList = new List<GridCell>(8);
            if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y]))
            {
                prunedList.Add(gridMap.gridArrayXY[cell.x + 1][cell.y]);
            }
            if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y]))
            {
                prunedList.Add(gridMap.gridArrayXY[cell.x - 1][cell.y]);
            }
            if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + 1]))
            {
                prunedList.Add(gridMap.gridArrayXY[cell.x][cell.y + 1]);
            }
            if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y - 1]))
            {
                prunedList.Add(gridMap.gridArrayXY[cell.x][cell.y - 1]);
            }
            if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y + 1]))
            {
                prunedList.Add(gridMap.gridArrayXY[cell.x + 1][cell.y + 1]);
            }
            if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y - 1]))
            {
                prunedList.Add(gridMap.gridArrayXY[cell.x - 1][cell.y - 1]);
            }
            if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y - 1]))
            {
                prunedList.Add(gridMap.gridArrayXY[cell.x + 1][cell.y - 1]);
            }
            if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y + 1]))
            {
                prunedList.Add(gridMap.gridArrayXY[cell.x - 1][cell.y + 1]);
            }
        }
        else
        {
            prunedList = new List<GridCell>(3);
            // Diagonal arrival: the diagonal step is kept when walkable. Each straight component
            // is kept only when the cell behind on the other axis is no lighter than this cell,
            // and each reverse diagonal only when that cell is at least twice as heavy. Example:
            // weight 1 with (x, y-dy) at 3 keeps both (x+dx, y) and (x+dx, y-dy).
            if (dx != 0 && dy != 0)
            {
                if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y + dy]))
                {
                    prunedList.Add(gridMap.gridArrayXY[cell.x + dx][cell.y + dy]);
                }
                if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y]) &&
                    cell.weight <= gridMap.gridArrayXY[cell.x][cell.y - dy].weight)
                {
                    prunedList.Add(gridMap.gridArrayXY[cell.x + dx][cell.y]);
                }
                if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + dy]) &&
                    cell.weight <= gridMap.gridArrayXY[cell.x - dx][cell.y].weight)
                {
                    prunedList.Add(gridMap.gridArrayXY[cell.x][cell.y + dy]);
                }

                if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y - dy]) &&
                    2 * cell.weight <= gridMap.gridArrayXY[cell.x][cell.y - dy].weight)
                {
                    prunedList.Add(gridMap.gridArrayXY[cell.x + dx][cell.y - dy]);
                }
                if (IsWalkable(gridMap.gridArrayXY[cell.x - dx][cell.y + dy]) &&
                    2 * cell.weight <= gridMap.gridArrayXY[cell.x - dx][cell.y].weight)
                {
                    prunedList.Add(gridMap.gridArrayXY[cell.x - dx][cell.y + dy]);
                }
            }
            else if (dx == 0)
            {
                // Vertical arrival: straight ahead when walkable. Each forward diagonal is added
                // when the side cell is heavier than this cell, and the side cell itself too when
                // five times this weight is below the side plus the cell behind. Example: weight
                // 1, side 3, behind 3 adds both, since 5 < 6.
                if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + dy]))
                {
                    prunedList.Add(gridMap.gridArrayXY[cell.x][cell.y + dy]);
                }
                if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y + dy]) &&
                    cell.weight < gridMap.gridArrayXY[cell.x + 1][cell.y].weight)
                {
                    prunedList.Add(gridMap.gridArrayXY[cell.x + 1][cell.y + dy]);
                    if (5 * cell.weight < gridMap.gridArrayXY[cell.x][cell.y - dy].weight + gridMap.gridArrayXY[cell.x + 1][cell.y].weight)
                    {
                        prunedList.Add(gridMap.gridArrayXY[cell.x + 1][cell.y]);
                    }
                }
                if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y + dy]) &&
                    cell.weight < gridMap.gridArrayXY[cell.x - 1][cell.y].weight)
                {
                    prunedList.Add(gridMap.gridArrayXY[cell.x - 1][cell.y + dy]);
                    if (5 * cell.weight < gridMap.gridArrayXY[cell.x][cell.y - dy].weight + gridMap.gridArrayXY[cell.x - 1][cell.y].weight)
                    {
                        prunedList.Add(gridMap.gridArrayXY[cell.x - 1][cell.y]);
                    }
                }
            }
            else
            {
                // Horizontal arrival mirrors the vertical case with the axes swapped; the cell
                // behind is (x-dx, y).
                if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y]))
                {
                    prunedList.Add(gridMap.gridArrayXY[cell.x + dx][cell.y]);
                }
                if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y + 1]) &&
                    cell.weight < gridMap.gridArrayXY[cell.x][cell.y + 1].weight)
                {
                    prunedList.Add(gridMap.gridArrayXY[cell.x + dx][cell.y + 1]);
                    if (5 * cell.weight < gridMap.gridArrayXY[cell.x - dx][cell.y].weight + gridMap.gridArrayXY[cell.x][cell.y + 1].weight)
                    {
                        prunedList.Add(gridMap.gridArrayXY[cell.x][cell.y + 1]);
                    }
                }
                if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y - 1]) &&
                    cell.weight < gridMap.gridArrayXY[cell.x][cell.y - 1].weight)
                {
                    prunedList.Add(gridMap.gridArrayXY[cell.x + dx][cell.y - 1]);
                    if (5 * cell.weight < gridMap.gridArrayXY[cell.x - dx][cell.y].weight + gridMap.gridArrayXY[cell.x][cell.y - 1].weight)
                    {
                        prunedList.Add(gridMap.gridArrayXY[cell.x][cell.y - 1]);
                    }
                }
            }
        }
        return prunedList;
    }

    /// <summary>
    /// Cost of one step between adjacent cells: the sum of both weights, times 1.41421 when both
    /// coordinates differ. Weights 1 and 2 give 3 straight or 4.24263 diagonally.
    /// </summary>
    private static float dist(GridCell cell1, GridCell cell2)
    {
        return cell1.x == cell2.x || cell1.y == cell2.y ?
            cell1.weight + cell2.weight : (cell1.weight + cell2.weight) * 1.41421f;
    }

    /// <summary>
    /// Same wall test as GridMap.IsWalkable, but applied to a cell already fetched by raw index.
    /// </summary>
    static bool IsWalkable(GridCell cell)
    {
        return cell.weight != GridCell.MaxValue;
    }

    /// <summary>
    /// Finds the straight jump point from cell in the direction set by dx or dy: dx -1 is W, dx 1
    /// is E, dy -1 is N, and any other case is S. The jp slot is read first and computed through
    /// FindJP* on a miss. If the target lies on this line ahead, the cell itself included, and
    /// before the found point, the target is returned with PathUtil's weighted distance. That
    /// substitution is never written to jp, so cached entries do not depend on the target.
    /// </summary>
    private static StoredJumpNode GetStraightJP(GridCell cell, int dx, int dy)
    {
        PathUtil.scanedNodeStraight += 1;
        PathUtil.StraightScanWatch.Start();
        StoredJumpNode returnVal;
        if (dx == -1)
        {
            if (jp[cell.x][cell.y][(int)Direction.W] != null)
            {
                returnVal = jp[cell.x][cell.y][(int)Direction.W];
            }
            else
            {
                returnVal = FindJPWest(cell);
            }
            //special case
            if (targetCell.y == cell.y && targetCell.x <= cell.x)
            {
                if (returnVal == null || targetCell.x > returnVal.cell.x)
                {
                    float jumpDistance = PathUtil.GetWeightedDistance(cell, targetCell, gridMap);
                    returnVal = new StoredJumpNode(targetCell, jumpDistance);
                }
            }
        }
        else if (dx == 1)
        {
            if (jp[cell.x][cell.y][(int)Direction.E] != null)
            {
                returnVal = jp[cell.x][cell.y][(int)Direction.E];
            }
            else
            {
                returnVal = FindJPEast(cell);
            }
            //special case
            if (targetCell.y == cell.y && targetCell.x >= cell.x)
            {
                if (returnVal == null || targetCell.x < returnVal.cell.x)
                {
                    float jumpDistance = PathUtil.GetWeightedDistance(cell, targetCell, gridMap);
                    returnVal = new StoredJumpNode(targetCell, jumpDistance);
                }
            }
        }
        else if (dy == -1)
        {
            if (jp[cell.x][cell.y][(int)Direction.N] != null)
            {
                returnVal = jp[cell.x][cell.y][(int)Direction.N];
            }
            else
            {
                returnVal = FindJPNorth(cell);
            }
            //special case
            if (targetCell.x == cell.x && targetCell.y <= cell.y)
            {
                if (returnVal == null || targetCell.y > returnVal.cell.y)
                {
                    float jumpDistance = PathUtil.GetWeightedDistance(cell, targetCell, gridMap);
                    returnVal = new StoredJumpNode(targetCell, jumpDistance);
                }
            }
        }
        else
        {
            if (jp[cell.x][cell.y][(int)Direction.S] != null)
            {
                returnVal = jp[cell.x][cell.y][(int)Direction.S];
            }
            else
            {
                returnVal = FindJPSouth(cell);
            }
            //special case
            if (targetCell.x == cell.x && targetCell.y >= cell.y)
            {
                if (returnVal == null || targetCell.y < returnVal.cell.y)
                {
                    float jumpDistance = PathUtil.GetWeightedDistance(cell, targetCell, gridMap);
                    returnVal = new StoredJumpNode(targetCell, jumpDistance);
                }
            }
        }
        PathUtil.StraightScanWatch.Stop();
        // Wall markers written by FindJP* become null here, so callers see only real jump points.
        return returnVal.cell == null || returnVal.cell.weight == GridCell.MaxValue ? null : returnVal;
    }

    /// <summary>
    /// Runs the west scan, then caches its result for every cell from current to the cell where the
    /// walk stopped. That cell is a jump point, the last cell before a wall, or a cell with an
    /// existing entry. Distances drop by each passed cell's weight: current 1, next 2, jump point 1
    /// stores 4, 3 and 1. A wall result is stored in each slot as the wall with distance -1.
    /// </summary>
    private static StoredJumpNode FindJPWest(GridCell current)
    {
        int x = current.x;
        int y = current.y;
        (GridCell jumpCell, float distance, GridCell startCell) = JumpStraightWest(current);
        saveJPWatch.Start();
        if (jumpCell.weight == GridCell.MaxValue)
        {
            for (int i = x; i >= startCell.x; i--)
            {
                savedJPNull += 1;
                jp[i][y][(int)Direction.W] = new StoredJumpNode(jumpCell, -1);
            }
        }
        else
        {
            float d = distance;
            for (int i = x; i >= startCell.x; i--)
            {
                savedJPBlock += 1;
                jp[i][y][(int)Direction.W] = new StoredJumpNode(jumpCell, d);
                d -= gridMap.gridArrayXY[i][y].weight;
            }
        }
        saveJPWatch.Stop();
        return jp[current.x][current.y][(int)Direction.W];
    }
    /// <summary>
    /// Same as FindJPWest, but walking toward larger x, so the cache loop counts up to the stop
    /// cell.
    /// </summary>
    private static StoredJumpNode FindJPEast(GridCell current)
    {
        int x = current.x;
        int y = current.y;
        (GridCell jumpCell, float distance, GridCell startCell) = JumpStraightEast(current);
        
        saveJPWatch.Start();
        if (jumpCell.weight == GridCell.MaxValue)
        {
            for (int i = x; i <= startCell.x; i++)
            {
                savedJPNull += 1;
                jp[i][y][(int)Direction.E] = new StoredJumpNode(jumpCell, -1);
            }
        }
        else
        {
            float d = distance;
            for (int i = x; i <= startCell.x; i++)
            {
                savedJPBlock += 1;
                jp[i][y][(int)Direction.E] = new StoredJumpNode(jumpCell, d);
                d -= gridMap.gridArrayXY[i][y].weight;
            }
        }
        saveJPWatch.Stop();
        return jp[current.x][current.y][(int)Direction.E];
    }

    /// <summary>
    /// Same as FindJPWest along column x toward smaller y, filling the N slots.
    /// </summary>
    private static StoredJumpNode FindJPNorth(GridCell current)
    {
        int x = current.x;
        int y = current.y;
        (GridCell jumpCell, float distance, GridCell startCell) = JumpStraightNorth(current);
        saveJPWatch.Start();
        saveJPWatchY.Start();
        if (jumpCell.weight == GridCell.MaxValue)
        {
            for (int i = y; i >= startCell.y; i--)
            {
                savedJPNull += 1;
                jp[x][i][(int)Direction.N] = new StoredJumpNode(jumpCell, -1);
            }
        }
        else
        {
            float d = distance;
            for (int i = y; i >= startCell.y; i--)
            {
                savedJPBlock += 1;
                jp[x][i][(int)Direction.N] = new StoredJumpNode(jumpCell, d);
                d -= gridMap.gridArrayXY[x][i].weight;
            }
        }
        saveJPWatchY.Stop();
        saveJPWatch.Stop();
        return jp[current.x][current.y][(int)Direction.N];
    }
    /// <summary>
    /// Same as FindJPWest along column x toward larger y, filling the S slots.
    /// </summary>
    private static StoredJumpNode FindJPSouth(GridCell current)
    {
        int x = current.x;
        int y = current.y;
        (GridCell jumpCell, float distance, GridCell startCell) = JumpStraightSouth(current);
        saveJPWatchY.Start();
        saveJPWatch.Start();
        if (jumpCell.weight == GridCell.MaxValue)
        {
            for (int i = y; i <= startCell.y; i++)
            {
                savedJPNull += 1;
                jp[x][i][(int)Direction.S] = new StoredJumpNode(jumpCell, -1);
            }
        }
        else
        {
            float d = distance;
            for (int i = y; i <= startCell.y; i++)
            {
                savedJPBlock += 1;
                jp[x][i][(int)Direction.S] = new StoredJumpNode(jumpCell, d);
                d -= gridMap.gridArrayXY[x][i].weight;
            }
        }
        saveJPWatchY.Stop();
        saveJPWatch.Stop();
        return jp[current.x][current.y][(int)Direction.S];
    }
    /// <summary>
    /// Steps to y - 1 once per recursion until it reaches a cached N entry, a forced cell or a
    /// wall. It returns the point found, the weight sum from cell through it, and the cell where it
    /// stopped. A cell is forced when a side cell is heavier than it and the cell ahead of that
    /// side is open, e.g. weight 1 with a wall at (x+1, y) and (x+1, y-1) open. A wall ahead is
    /// returned with its own weight; FindJPNorth turns it into a -1 marker.
    /// </summary>
    private static (GridCell cell, float distance, GridCell startCell) JumpStraightNorth(GridCell cell)
    {
        jumpSt += 1;
        if (jp[cell.x][cell.y][(int)Direction.N] != null)
        {
            return (jp[cell.x][cell.y][(int)Direction.N].cell, jp[cell.x][cell.y][(int)Direction.N].distance, cell);
        }
        if ((gridMap.gridArrayXY[cell.x + 1][cell.y - 1].weight != GridCell.MaxValue && cell.weight < gridMap.gridArrayXY[cell.x + 1][cell.y].weight) ||
            (gridMap.gridArrayXY[cell.x - 1][cell.y - 1].weight != GridCell.MaxValue && cell.weight < gridMap.gridArrayXY[cell.x - 1][cell.y].weight))
        {
            return (cell, cell.weight, cell);
        }
        if (gridMap.gridArrayXY[cell.x][cell.y - 1].weight == GridCell.MaxValue)
        {
            return (gridMap.gridArrayXY[cell.x][cell.y - 1], gridMap.gridArrayXY[cell.x][cell.y - 1].weight, cell);
        }
        (GridCell, float, GridCell) result = JumpStraightNorth(gridMap.gridArrayXY[cell.x][cell.y - 1]);
        return (result.Item1, result.Item2 + cell.weight, result.Item3);
    }

    /// <summary>
    /// Mirror of JumpStraightNorth stepping toward y + 1; the forced test looks at (x±1, y+1).
    /// </summary>
    private static (GridCell cell, float distance, GridCell startCell) JumpStraightSouth(GridCell cell)
    {
        jumpSt += 1;
        if (jp[cell.x][cell.y][(int)Direction.S] != null)
        {
            return (jp[cell.x][cell.y][(int)Direction.S].cell, jp[cell.x][cell.y][(int)Direction.S].distance, cell);
        }
        if ((gridMap.gridArrayXY[cell.x + 1][cell.y + 1].weight != GridCell.MaxValue && cell.weight < gridMap.gridArrayXY[cell.x + 1][cell.y].weight) ||
            (gridMap.gridArrayXY[cell.x - 1][cell.y + 1].weight != GridCell.MaxValue && cell.weight < gridMap.gridArrayXY[cell.x - 1][cell.y].weight))
        {
            return (cell, cell.weight, cell);
        }
        if (gridMap.gridArrayXY[cell.x][cell.y + 1].weight == GridCell.MaxValue)
        {
            return (gridMap.gridArrayXY[cell.x][cell.y + 1], gridMap.gridArrayXY[cell.x][cell.y + 1].weight, cell);
        }
        (GridCell, float, GridCell) result = JumpStraightSouth(gridMap.gridArrayXY[cell.x][cell.y + 1]);
        return (result.Item1, result.Item2 + cell.weight, result.Item3);
    }

    /// <summary>
    /// Horizontal counterpart stepping toward x - 1; the forced test compares the side cells (x,
    /// y±1) and needs (x-1, y±1) open.
    /// </summary>
    private static (GridCell cell, float distance, GridCell startCell) JumpStraightWest(GridCell cell)
    {
        jumpSt += 1;
        if (jp[cell.x][cell.y][(int)Direction.W] != null)
        {
            return (jp[cell.x][cell.y][(int)Direction.W].cell, jp[cell.x][cell.y][(int)Direction.W].distance, cell);
        }
        if ((gridMap.gridArrayXY[cell.x - 1][cell.y + 1].weight != GridCell.MaxValue && cell.weight < gridMap.gridArrayXY[cell.x][cell.y + 1].weight) ||
            (gridMap.gridArrayXY[cell.x - 1][cell.y - 1].weight != GridCell.MaxValue && cell.weight < gridMap.gridArrayXY[cell.x][cell.y - 1].weight))
        {
            return (cell, cell.weight, cell);
        }
        if (gridMap.gridArrayXY[cell.x - 1][cell.y].weight == GridCell.MaxValue)
        {
            return (gridMap.gridArrayXY[cell.x - 1][cell.y], gridMap.gridArrayXY[cell.x - 1][cell.y].weight, cell);
        }
        (GridCell, float, GridCell) result = JumpStraightWest(gridMap.gridArrayXY[cell.x - 1][cell.y]);
        return (result.Item1, result.Item2 + cell.weight, result.Item3);
    }

    /// <summary>
    /// Mirror of JumpStraightWest stepping toward x + 1; the forced test needs (x+1, y±1) open.
    /// </summary>
    private static (GridCell cell, float distance, GridCell startCell) JumpStraightEast(GridCell cell)
    {
        jumpSt += 1;
        if (jp[cell.x][cell.y][(int)Direction.E] != null)
        {
            return (jp[cell.x][cell.y][(int)Direction.E].cell, jp[cell.x][cell.y][(int)Direction.E].distance, cell);
        }
        if ((gridMap.gridArrayXY[cell.x + 1][cell.y + 1].weight != GridCell.MaxValue && cell.weight < gridMap.gridArrayXY[cell.x][cell.y + 1].weight) ||
            (gridMap.gridArrayXY[cell.x + 1][cell.y - 1].weight != GridCell.MaxValue && cell.weight < gridMap.gridArrayXY[cell.x][cell.y - 1].weight))
        {
            return (cell, cell.weight, cell);
        }
        if (gridMap.gridArrayXY[cell.x + 1][cell.y].weight == GridCell.MaxValue)
        {
            return (gridMap.gridArrayXY[cell.x + 1][cell.y], gridMap.gridArrayXY[cell.x + 1][cell.y].weight, cell);
        }
        (GridCell, float, GridCell) result = JumpStraightEast(gridMap.gridArrayXY[cell.x + 1][cell.y]);
        return (result.Item1, result.Item2 + cell.weight, result.Item3);
    }

    /// <summary>
    /// Allocates a table sized from PathUtil.width and PathUtil.height with four direction slots
    /// per cell. Every slot starts null, which means not scanned.
    /// </summary>
    internal static StoredJumpNode[][][] InitJP()
    {
        var table = new StoredJumpNode[PathUtil.width][][];
        for (int x = 0; x < PathUtil.width; x++)
        {
            table[x] = new StoredJumpNode[PathUtil.height][];
            for (int y = 0; y < PathUtil.height; y++)
            {
                table[x][y] = new StoredJumpNode[4];
            }
        }
        return table;
    }
}
