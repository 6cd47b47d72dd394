/*
 * Runs a weighted jump point search over a grid whose cells carry traversal weights, with
 * GridCell.MaxValue marking a blocked cell. FindPath is a coroutine running A* on PathUtil's
 * shared g-score, open/closed, parent and priority-queue state. Each expanded cell goes to
 * IdentifySuccessor, which asks GetPrunedNeighbor for neighbors and scans along each with
 * JumpStraight or JumpDiagonal; every jump point found reaches the open list through Add2Open. A
 * cell becomes a jump point when it is the target, when a blocked cell forces a turn, or, where
 * nearby weights differ, when GetPrunedNeighbor's cost comparisons keep a neighbor other than
 * straight ahead. All state is static, so only one search can run at a time, and the outcome is
 * left in PathUtil.result rather than returned.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Holds no instance state; one search's state lives in these static fields and in PathUtil.
/// </summary>
public class WJPS3
{
    /// <summary>
    /// Set by each FindPath call; every neighbor lookup indexes gridArrayXY[x][y] with offsets of
    /// one and no bounds check.
    /// </summary>
    static GridMap gridMap;
    static GridCell startCell = null;
    static GridCell targetCell = null;

    static float w = 2;

    /// <summary>
    /// Step counter shared by the main loop and JumpStraightContinues; FindPath zeroes it, and
    /// either loop ends the search once it passes 1,000,000.
    /// </summary>
    static int infinityBreaker = 0;

    /// <summary>
    /// Reused by every IdentifySuccessor call, so the list it returns stays valid only until the
    /// next call; FindPath finishes iterating it before expanding another cell.
    /// </summary>
    static List<StoredJumpNode> successors = new List<StoredJumpNode>();

    /// <summary>
    /// Accumulates time spent in GetPrunedNeighbor across one search and is reset at the start of
    /// FindPath.
    /// </summary>
    static Stopwatch myWatch = new Stopwatch();

    /// <summary>
    /// Coroutine: the caller drives it and reads PathUtil.result once it finishes. Only the start
    /// cell's entries are written here, so every other cell must already hold a g-score above any
    /// reachable path cost, or Add2Open will never admit it.
    /// </summary>
    public static IEnumerator FindPath(IGridMap GridMap, (int x, int y) start, (int x, int y) target, bool diagonalMoveAlowed = false, float weight = 2)
    {
        infinityBreaker = 0;
        myWatch.Reset();
        w = weight;
        // The explicit cast throws InvalidCastException when the IGridMap passed in is some other
        // implementation.
        gridMap = (GridMap)GridMap;
        startCell = gridMap.gridArrayXY[start.x][start.y];
        targetCell = gridMap.gridArrayXY[target.x][target.y];


        // The start is seeded with g = 0, so its priority is the heuristic alone. It is marked
        // open so that a later improvement updates its priority instead of enqueuing it twice.
        PathUtil.SetGScore(startCell.x, startCell.y, 0);
        PathUtil.fScore.Enqueue(startCell, PathUtil.HursticDistance(startCell, targetCell));
        PathUtil.SetOpen(startCell.x, startCell.y, true);

        // An empty queue means no chain of jump points reached the target; control then falls
        // through to the failure result after the loop.
        while (PathUtil.fScore.Count != 0)
        {
            // The total timer is paused here and restarted after any pacing wait, so time spent
            // paused between steps is not counted.
            PathUtil.totalWatch.Stop();

            // Records the largest open-list size seen, sampled once per iteration before the
            // dequeue.
            if (PathUtil.fScore.Count > PathUtil.maxOpenListLength)
            {
                PathUtil.maxOpenListLength = PathUtil.fScore.Count;
            }
            
            // A StepDelay of 0 runs without pausing, -1 waits for a manual step signal, and any
            // other value yields stepDelayWait once per expansion.
            if (PathUtil.StepDelay != 0)
            {
                PathUtil.StepDone();

                if (PathUtil.StepDelay == -1)
                {
                    // Keeps yielding until Go2NextStep is set; the search makes no progress
                    // meanwhile.
                    while (!PathUtil.Go2NextStep)
                    {
                        yield return PathUtil.manualDelayChecker;
                    }

                    // StepDelay is read again because it may have left manual mode during the
                    // wait; the flag is consumed only while still stepping manually.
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

            // The counter is never reset inside the search, so the limit covers all iterations
            // plus every straight-line step taken in JumpStraightContinues.
            infinityBreaker++;
            if(infinityBreaker > 1000000)
            {
                PathUtil.result = (false, 0, null);
                Debug.LogError("Infinity");
                yield break;
            }

            PathUtil.totalWatch.Start();
            PathUtil.ExpandWatch.Start();
            // Dequeue gives the lowest f = g + heuristic. Clearing the open flag stops Add2Open
            // from calling UpdatePriority on a cell no longer in the queue.
            var currentCell = PathUtil.fScore.Dequeue();
            PathUtil.SetOpen(currentCell.x, currentCell.y, false);
            PathUtil.expandedNode++;

            //Найден конец пути. Надо воссоздать путь по родителям и вернуть его
            if (currentCell.IsEquals(targetCell))
            {
                // The total timer stops before the path is rebuilt, so reconstruction is not
                // counted; the two Debug.Log calls print PathUtil counters.
                PathUtil.totalWatch.Stop();
                Debug.Log(PathUtil.distNumber);
                Debug.Log(PathUtil.distNumberAll);
                var path = PathUtil.ReconstructPath(currentCell, gridMap);

                // The result tuple is (found, length, path); failure paths store (false, 0, null).
                PathUtil.result = (true, path.pathLength, path.path);
                yield break; //Возвращяем результат
            }

            // Closed before successors are generated; IdentifySuccessor drops diagonal jump points
            // that are already closed.
            PathUtil.SetClose(currentCell.x, currentCell.y);

            // ExpandWatch is paused around successor generation, so jump scans timed by their own
            // watches are not counted as expansion time.
            PathUtil.ExpandWatch.Stop();
            var successors = IdentifySuccessor(currentCell);
            PathUtil.ExpandWatch.Start();
            // Only diagonal jump points come back here; straight ones were already passed to
            // Add2Open inside IdentifySuccessor by JumpStraightContinues.
            foreach (var successor in successors)
            {
                PathUtil.expandedNeighborNode++;
                Add2Open(currentCell, successor);
            }

            PathUtil.ExpandWatch.Stop();
        }

        // Reached only when the open list empties without the target being dequeued.
        PathUtil.result = (false, 0, null);
    }

    /// <summary>
    /// Relaxes one edge. successor.distance is the jump cost from parent, already scaled by
    /// IdentifySuccessor for diagonals. Returns true only when the successor's g-score strictly
    /// improves, so a tie keeps the existing parent.
    /// </summary>
    private static bool Add2Open(GridCell parent, StoredJumpNode successor)
    {
        var newDist = PathUtil.GetGScore(parent.x, parent.y) + successor.distance;
        if (newDist < PathUtil.GetGScore(successor.cell.x, successor.cell.y))
        {
            PathUtil.SetGScore(successor.cell.x, successor.cell.y, newDist);
            PathUtil.SetParent(successor.cell.x, successor.cell.y, parent);

            // A first visit is enqueued; a cell already queued gets UpdatePriority instead.
            // Priority is new g plus HursticDistance to the target, for example g = 6 with
            // heuristic 4 gives 10.
            if (!PathUtil.IsOpen(successor.cell.x, successor.cell.y))
            {
                PathUtil.fScore.Enqueue(successor.cell, newDist + PathUtil.HursticDistance(successor.cell, targetCell));
                PathUtil.SetOpen(successor.cell.x, successor.cell.y, true);
            }
            else
            {
                PathUtil.fScore.UpdatePriority(successor.cell, newDist + PathUtil.HursticDistance(successor.cell, targetCell));
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Collects the jump points reachable from cell. Straight directions go through
    /// JumpStraightContinues, which adds its finds to the open list itself, so the returned list
    /// holds only diagonal jump points that are not closed.
    /// </summary>
    private static List<StoredJumpNode> IdentifySuccessor(GridCell cell)
    {
        successors.Clear();

        GridCell parentNode = null;
        if (PathUtil.GetParent(cell.x, cell.y) != null) parentNode = PathUtil.GetParent(cell.x, cell.y);

        // With no parent (the start cell) the (-2, 0) pair is never read, because
        // GetPrunedNeighbor's null-parent branch ignores dx and dy and returns every walkable
        // neighbor.
        var neighborMoveDirection = parentNode == null ? (dx: -2, dy: 0) : PathUtil.GetDxDy(parentNode, cell);

        // The parent given for pruning is the adjacent cell one step back along the incoming
        // direction, not the jump parent stored in PathUtil, because GetPrunedNeighbor compares
        // costs only within the 3x3 block around cell.
        foreach (var neighbor in GetPrunedNeighbor(parentNode == null ? null : gridMap.gridArrayXY[cell.x - neighborMoveDirection.dx][cell.y - neighborMoveDirection.dy], cell, neighborMoveDirection.dx, neighborMoveDirection.dy))
        {
            // Each neighbor is adjacent, so dx and dy are each -1, 0 or 1, and a zero in either
            // means a straight move.
            var dx = neighbor.x - cell.x;
            var dy = neighbor.y - cell.y;

            PathUtil.ScanWatch.Start();

            StoredJumpNode newSuccessor = null;
            if (dx == 0 || dy == 0)
            {
                JumpStraightContinues(cell, neighbor, dx, dy);
            }
            else
            {
                var jumpResult = JumpDiagonal(cell, neighbor, dx, dy);
                // JumpDiagonal returns the plain sum of the weights of the cells it stepped onto,
                // so the whole sum is scaled once: three cells of weight 1 give 3 * 1.41421 =
                // 4.24263. A blocked scan returns a null cell, which is filtered out below.
                newSuccessor = new StoredJumpNode(jumpResult.cell, jumpResult.distance * 1.41421f);
            }
            
            PathUtil.ScanWatch.Stop();

            // newSuccessor stays null for straight moves, whose jump points are already in the
            // open list.
            if (newSuccessor != null && newSuccessor.cell != null)
            {
                // Already expanded cells are dropped here; straight finds reach Add2Open without
                // this filter and rely on its g-score comparison.
                if (PathUtil.IsClose(newSuccessor.cell.x, newSuccessor.cell.y)) continue;

                successors.Add(newSuccessor);
            }
        }

        return successors;
    }

    /// <summary>
    /// Scans diagonally from currentCell into neighborCell and onward. Returns the first jump point
    /// with the summed weights of every cell entered from neighborCell up to it, or (null, 0) when
    /// the next diagonal cell is blocked. checkAll selects the full 8-neighbor uniformity test;
    /// later steps pass the cheaper test when the previous cell was uniform.
    /// </summary>
    private static (GridCell cell, float distance) JumpDiagonal(GridCell currentCell, GridCell neighborCell, int dx, int dy, bool checkAll = true)
    {
        PathUtil.scanedNodeDiagonal++;

        // Reaching the target always stops the scan, whatever the weights around it.
        if (targetCell.IsEquals(neighborCell))
        {
            return (neighborCell, neighborCell.weight);
        }
        
        //Надо найти соседа с отличным весом, найдя которого надо прерваться. Эбо идём только до первого нахождения.
        var allNeighborHasSameWeight = checkAll ? AllNeighborHasSameWeight(neighborCell) : AllNewDiagonalNeighborHasSameWeight(neighborCell, dx, dy);

        // Where every neighbor is blocked or of equal weight, the plain unweighted jump rules
        // apply; otherwise neighbors are kept or pruned by cost comparison.
        if (allNeighborHasSameWeight)
        {
            PathUtil.scanedNodeUniform++;
            PathUtil.weigtedWatch.Stop();
            PathUtil.uniformWatch.Start();

            // Forced neighbor: a walkable cell at (x - dx, y + dy) or (x + dx, y - dy) whose
            // orthogonal route past this cell is blocked makes this cell a jump point.
            if ((gridMap.gridArrayXY[neighborCell.x - dx][neighborCell.y + dy].weight != GridCell.MaxValue && gridMap.gridArrayXY[neighborCell.x - dx][neighborCell.y].weight == GridCell.MaxValue)
               || gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y - dy].weight != GridCell.MaxValue && gridMap.gridArrayXY[neighborCell.x][neighborCell.y - dy].weight == GridCell.MaxValue)
            {
                PathUtil.uniformWatch.Stop();
                return (neighborCell, neighborCell.weight);
            }

            // A diagonal cell is also a jump point when a straight scan along either component of
            // the move finds one; those scans' distances are discarded, since only the diagonal
            // stop is recorded.
            if ((IsWalkable(gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y]) && JumpStraight(neighborCell, gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y], dx, 0).cell != null)
                || (IsWalkable(gridMap.gridArrayXY[neighborCell.x][neighborCell.y + dy]) && JumpStraight(neighborCell, gridMap.gridArrayXY[neighborCell.x][neighborCell.y + dy], 0, dy).cell != null))
            {
                PathUtil.uniformWatch.Stop();
                return (neighborCell, neighborCell.weight);
            }
        }
        else
        {
            PathUtil.scanedNodeWeighted++;
            PathUtil.uniformWatch.Stop();
            PathUtil.weigtedWatch.Start();

            // Pruning treats currentCell, the cell diagonally behind, as the parent.
            var prunedNeighbor = GetPrunedNeighbor(currentCell, neighborCell, dx, dy);
            // Of the cells GetPrunedNeighbor's diagonal branch can keep, only (x - dx, y + dy) and
            // (x + dx, y - dy) share a row or column with currentCell. Keeping either means the
            // cheapest route turns back sideways here, so this cell must be a jump point.
            for (int i = 0; i < prunedNeighbor.Count; i++)
            {
                if(prunedNeighbor[i].x == currentCell.x || prunedNeighbor[i].y == currentCell.y)
                {
                    PathUtil.weigtedWatch.Stop();
                    return (neighborCell, neighborCell.weight);
                }
            }


            // Straight scans are tried only along components that pruning kept, whereas the
            // uniform branch tries any walkable one.
            if (prunedNeighbor.Contains(gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y]) && JumpStraight(neighborCell, gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y], dx, 0).cell != null
                || prunedNeighbor.Contains(gridMap.gridArrayXY[neighborCell.x][neighborCell.y + dy]) && JumpStraight(neighborCell, gridMap.gridArrayXY[neighborCell.x][neighborCell.y + dy], 0, dy).cell != null)
            {
                PathUtil.weigtedWatch.Stop();
                return (neighborCell, neighborCell.weight);
            }
        }

        // A blocked next diagonal cell ends the scan with no jump point.
        if (gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y + dy].weight == GridCell.MaxValue)
        {
            PathUtil.uniformWatch.Stop();
            PathUtil.weigtedWatch.Stop();
            return (null, 0);
        }

        // The cheaper five-cell test is used next only if this cell was uniform. The next cell
        // then has this cell's weight, and the neighbors it shares with this cell's 3x3 block are
        // already known to match.
        var result = JumpDiagonal(neighborCell, gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y + dy], dx, dy, !allNeighborHasSameWeight);

        // Adding this cell's weight to the remainder makes distance count each cell entered from
        // neighborCell up to and including the jump point.
        return (result.cell, result.distance + neighborCell.weight);
    }

    /// <summary>
    /// True when each of the 8 neighbors is either blocked or has exactly cell's weight; blocked
    /// cells never break uniformity.
    /// </summary>
    private static bool AllNeighborHasSameWeight(GridCell cell)
    {
        if (gridMap.gridArrayXY[cell.x + 1][cell.y + 1].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x + 1][cell.y + 1].weight != cell.weight)
        {
            return false;
        }

        if (gridMap.gridArrayXY[cell.x - 1][cell.y + 1].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x - 1][cell.y + 1].weight != cell.weight)
        {
            return false;
        }

        if (gridMap.gridArrayXY[cell.x - 1][cell.y - 1].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x - 1][cell.y - 1].weight != cell.weight)
        {
            return false;
        }

        if (gridMap.gridArrayXY[cell.x + 1][cell.y - 1].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x + 1][cell.y - 1].weight != cell.weight)
        {
            return false;
        }


        if (gridMap.gridArrayXY[cell.x + 1][cell.y].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x + 1][cell.y].weight != cell.weight)
        {
            return false;
        }

        if (gridMap.gridArrayXY[cell.x][cell.y + 1].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x][cell.y + 1].weight != cell.weight)
        {
            return false;
        }

        if (gridMap.gridArrayXY[cell.x - 1][cell.y].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x - 1][cell.y].weight != cell.weight)
        {
            return false;
        }

        if (gridMap.gridArrayXY[cell.x][cell.y - 1].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x][cell.y - 1].weight != cell.weight)
        {
            return false;
        }

        return true;
    }


    // 0  1   2
    //
    // 3  4   5
    //
    // 6  7   8
    private static bool AllNewDiagonalNeighborHasSameWeight(GridCell cell, int dx, int dy)
    {
        // Checks only the five neighbors of a diagonally entered cell that lay outside the
        // previous cell's 3x3 block: the three ahead, plus the far corners (x - dx, y + dy) and (x
        // + dx, y - dy).
        if (gridMap.gridArrayXY[cell.x + dx][cell.y + dy].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x + dx][cell.y + dy].weight != cell.weight)
        {
            return false;
        }

        if (gridMap.gridArrayXY[cell.x + dx][cell.y].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x + dx][cell.y].weight != cell.weight)
        {
            return false;
        }

        if (gridMap.gridArrayXY[cell.x][cell.y + dy].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x][cell.y + dy].weight != cell.weight)
        {
            return false;
        }

        if (gridMap.gridArrayXY[cell.x - dx][cell.y + dy].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x - dx][cell.y + dy].weight != cell.weight)
        {
            return false;
        }

        if (gridMap.gridArrayXY[cell.x + dx][cell.y - dy].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x + dx][cell.y - dy].weight != cell.weight)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Straight counterpart of the test above: it checks only the three cells one step ahead, the
    /// column at x + dx for a horizontal move and otherwise the row at y + dy.
    /// </summary>
    private static bool NewStraightNeighborHasSameWeight(GridCell cell, int dx, int dy)
    {
        if (dx != 0)
        {
            if (gridMap.gridArrayXY[cell.x + dx][cell.y].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x + dx][cell.y].weight != cell.weight)
            {
                return false;
            }

            if (gridMap.gridArrayXY[cell.x + dx][cell.y - 1].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x + dx][cell.y - 1].weight != cell.weight)
            {
                return false;
            }

            if (gridMap.gridArrayXY[cell.x + dx][cell.y + 1].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x + dx][cell.y + 1].weight != cell.weight)
            {
                return false;
            }

        }
        else
        {
            if (gridMap.gridArrayXY[cell.x][cell.y + dy].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x][cell.y + dy].weight != cell.weight)
            {
                return false;
            }

            if (gridMap.gridArrayXY[cell.x + 1][cell.y + dy].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x + 1][cell.y + dy].weight != cell.weight)
            {
                return false;
            }

            if (gridMap.gridArrayXY[cell.x - 1][cell.y + dy].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x - 1][cell.y + dy].weight != cell.weight)
            {
                return false;
            }
        }


        return true;
    }

    // 
    // 4   3   2
    // 
    // 5   *   1
    // 
    // 6   7   8
    // 
    // dx\dy в == 0 параметром помечаем нулевые координаты
    public static List<GridCell> GetPrunedNeighbor(GridCell parentCell, GridCell cell, int dx, int dy)
    {
        // myWatch keeps accumulating across calls and is reset only at the start of FindPath.
        myWatch.Start();
        List<GridCell> result;
        // With no parent, every walkable neighbor is returned in the order +x, -x, +y, -y,
        // (+1,+1), (-1,-1), (+1,-1), (-1,+1).
        if (parentCell == null)
        {
            result = new List<GridCell>(8);
            if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y])) result.Add(gridMap.gridArrayXY[cell.x + 1][cell.y]);
            if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y])) result.Add(gridMap.gridArrayXY[cell.x - 1][cell.y]);

            if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + 1])) result.Add(gridMap.gridArrayXY[cell.x][cell.y + 1]);
            if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y - 1])) result.Add(gridMap.gridArrayXY[cell.x][cell.y - 1]);

            if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y + 1])) result.Add(gridMap.gridArrayXY[cell.x + 1][cell.y + 1]);
            if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y - 1])) result.Add(gridMap.gridArrayXY[cell.x - 1][cell.y - 1]);

            if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y - 1])) result.Add(gridMap.gridArrayXY[cell.x + 1][cell.y - 1]);
            if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y + 1])) result.Add(gridMap.gridArrayXY[cell.x - 1][cell.y + 1]);
        }
        else
        {
            //0 2
            //*-
            //1 3
            if (dx != 0 && dy != 0)
            {
                // Diagonal move: a neighbor is kept when parent -> cell -> neighbor costs no more
                // (<=, so ties keep it) than the cheapest route found that avoids cell. With all
                // weights 1, (x, y + dy) costs 4.82842 and ties f7 = 2 + 2.82842, so it is kept,
                // as is (x + dx, y). (x + dx, y + dy) at 5.65684 is kept, while (x - dx, y + dy)
                // at 5.65684 loses to f13 = 4.
                result = new List<GridCell>(3);

                //0
                float q2 = BestPath(cell.x - dx, cell.y, cell.x, cell.y + dy);
                //2
                float q3 = BestPath(cell.x, cell.y - dy, cell.x + dx, cell.y);
                //3
                float q4 = BestPath(cell.x, cell.y + dy, cell.x + dx, cell.y);

                // parentCell here is diagonally behind, so f1 and f3 are orthogonal steps to the
                // two side cells behind and f2 is the diagonal step onto cell.
                float f1 = dist(parentCell, gridMap.gridArrayXY[cell.x - dx][cell.y]);
                float f2 = dist(parentCell, cell);
                float f3 = dist(parentCell, gridMap.gridArrayXY[cell.x][cell.y - dy]);
                float f4 = GridCell.MaxValue;
                float f5 = GridCell.MaxValue;

                // f5 reaches (x, y + dy) by going round through (x, y - dy) and (x + dx, y); f4 is
                // the mirror route to (x + dx, y). Each exists only when both BestPath legs are
                // open.
                if (q3 != GridCell.MaxValue && q4 != GridCell.MaxValue)
                {
                    f5 = dist(parentCell, gridMap.gridArrayXY[cell.x][cell.y - dy]) + q3 + q4;
                }
                if (q2 != GridCell.MaxValue && q4 != GridCell.MaxValue)
                {
                    f4 = dist(parentCell, gridMap.gridArrayXY[cell.x - dx][cell.y]) + q2 + q4;
                }

                float f7 = GridCell.MaxValue;
                // f7 and f8 are the short detours: via (x - dx, y) to (x, y + dy), and via (x, y -
                // dy) to (x + dx, y).
                if (q2 != GridCell.MaxValue)
                {
                    f7 = dist(parentCell, gridMap.gridArrayXY[cell.x - dx][cell.y]) + q2;
                }

                float f8 = GridCell.MaxValue;
                if (q3 != GridCell.MaxValue)
                {
                    f8 = dist(parentCell, gridMap.gridArrayXY[cell.x][cell.y - dy]) + q3;
                }

                float f9 = GridCell.MaxValue;
                if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + dy]))
                {
                    float f9_ = f2 + dist(cell, gridMap.gridArrayXY[cell.x][cell.y + dy]);
                    // When pruned, f9 still records the cheapest known cost to (x, y + dy),
                    // because the corner checks below route through that cell.
                    if (f9_ <= f5 && f9_ <= f7)
                    {
                        f9 = f9_;
                        result.Add(gridMap.gridArrayXY[cell.x][cell.y + dy]);
                    }
                    else
                    {
                        f9 = System.Math.Min(f5, f7);
                    }
                }

                float f10 = GridCell.MaxValue;
                if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y]))
                {
                    float f10_ = f2 + dist(cell, gridMap.gridArrayXY[cell.x + dx][cell.y]);
                    if (f10_ <= f4 && f10_ <= f8)
                    {
                        f10 = f10_;
                        result.Add(gridMap.gridArrayXY[cell.x + dx][cell.y]);
                    }
                    else
                    {
                        f10 = System.Math.Min(f4, f8);
                    }

                }

                // Back-turning diagonal (x - dx, y + dy), compared with reaching it through (x, y
                // + dy) at its best cost f9, or straight from (x - dx, y).
                if (IsWalkable(gridMap.gridArrayXY[cell.x - dx][cell.y + dy]))
                {
                    float f11 = f2 + dist(cell, gridMap.gridArrayXY[cell.x - dx][cell.y + dy]);
                    float f12 = f9 == GridCell.MaxValue ? GridCell.MaxValue : f9 + dist(gridMap.gridArrayXY[cell.x][cell.y + dy], gridMap.gridArrayXY[cell.x - dx][cell.y + dy]);
                    float f13 = f1 == GridCell.MaxValue ? GridCell.MaxValue : f1 + dist(gridMap.gridArrayXY[cell.x - dx][cell.y], gridMap.gridArrayXY[cell.x - dx][cell.y + dy]);

                    if (f11 <= f13 && f11 <= f12)
                    {
                        result.Add(gridMap.gridArrayXY[cell.x - dx][cell.y + dy]);
                    }
                }

                // Mirror of the previous check for (x + dx, y - dy), using f10 and f3.
                if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y - dy]))
                {
                    float f14 = f2 + dist(cell, gridMap.gridArrayXY[cell.x + dx][cell.y - dy]);
                    float f15 = f10 == GridCell.MaxValue ? GridCell.MaxValue : f10 + dist(gridMap.gridArrayXY[cell.x + dx][cell.y], gridMap.gridArrayXY[cell.x + dx][cell.y - dy]);
                    float f16 = f3 == GridCell.MaxValue ? GridCell.MaxValue : f3 + dist(gridMap.gridArrayXY[cell.x][cell.y - dy], gridMap.gridArrayXY[cell.x + dx][cell.y - dy]);
                    if (f14 <= f15 && f14 <= f16)
                    {
                        result.Add(gridMap.gridArrayXY[cell.x + dx][cell.y - dy]);
                    }
                }

                // Forward diagonal: kept unless a route through either forward side cell, at that
                // cell's best cost, is strictly cheaper.
                if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y + dy]))
                {
                    float f19 = f2 + dist(cell, gridMap.gridArrayXY[cell.x + dx][cell.y + dy]);
                    float f20 = f10 == GridCell.MaxValue ? GridCell.MaxValue : f10 + dist(gridMap.gridArrayXY[cell.x + dx][cell.y], gridMap.gridArrayXY[cell.x + dx][cell.y + dy]);
                    float f21 = f9 == GridCell.MaxValue ? GridCell.MaxValue : f9 + dist(gridMap.gridArrayXY[cell.x][cell.y + dy], gridMap.gridArrayXY[cell.x + dx][cell.y + dy]);
                    if (f19 <= f20 && f19 <= f21)
                    {
                        result.Add(gridMap.gridArrayXY[cell.x + dx][cell.y + dy]);
                    }
                }
            }
            else
            {
                // Straight move: comparisons here are strict (<), so a tie with any route that
                // avoids cell prunes the neighbor and the scan goes on.
                result = new List<GridCell>(1);
                // dx == 0 is a move along y, and parentCell is (x, y - dy).
                if (dx == 0)
                {
                    //0
                    float gq2 = BestPath(cell.x - 1, cell.y, cell.x, cell.y + dy);
                    float gq3 = BestPath(cell.x - 1, cell.y, cell.x, cell.y - dy);
                    float gq4 = BestPath(cell.x, cell.y - dy, cell.x + 1, cell.y);
                    float gq5 = BestPath(cell.x, cell.y + dy, cell.x + 1, cell.y);

                    // gf5 is the orthogonal step onto cell; gf6 is the cost on to the cell
                    // straight ahead, or MaxValue if that cell is blocked.
                    float gf5 = dist(parentCell, cell);

                    float gf6 = gridMap.gridArrayXY[cell.x][cell.y + dy].weight == GridCell.MaxValue ? GridCell.MaxValue : gf5 + dist(cell, gridMap.gridArrayXY[cell.x][cell.y + dy]);

                    float gq6 = GridCell.MaxValue;
                    float gq7 = GridCell.MaxValue;
                    // gq6 runs from parent round the -x side through (x - 1, y) and (x, y + dy) to
                    // (x + 1, y); gq7 is the mirror route to (x - 1, y). Both stay MaxValue unless
                    // all four links are open.
                    if (gq3 != GridCell.MaxValue && gq2 != GridCell.MaxValue && gq4 != GridCell.MaxValue && gq5 != GridCell.MaxValue)
                    {
                        gq6 = gq3 + gq2 + gq5;
                        gq7 = gq4 + gq5 + gq2;
                    }

                    // Side cell (x + 1, y) is kept only if going through cell beats the diagonal
                    // step from parent, the route via (x + 1, y - dy), and gq6. With all weights 1
                    // it costs 4 against 2.82842, so it is pruned.
                    if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y]))
                    {
                        float gg1_ = gf5 + dist(cell, gridMap.gridArrayXY[cell.x + 1][cell.y]);
                        float gg1_1 = gridMap.gridArrayXY[cell.x + 1][cell.y - dy].weight == GridCell.MaxValue ? GridCell.MaxValue : dist(parentCell, gridMap.gridArrayXY[cell.x + 1][cell.y - dy]) + dist(gridMap.gridArrayXY[cell.x + 1][cell.y - dy], gridMap.gridArrayXY[cell.x + 1][cell.y]);
                        float gg1_2 = dist(parentCell, gridMap.gridArrayXY[cell.x + 1][cell.y]);

                        if (gg1_ < gg1_2 && gg1_ < gg1_1 && gg1_ < gq6)
                        {
                            result.Add(gridMap.gridArrayXY[cell.x + 1][cell.y]);
                        }
                    }

                    // Mirror for (x - 1, y), compared against gq7.
                    if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y]))
                    {
                        float gg4_ = gf5 + dist(cell, gridMap.gridArrayXY[cell.x - 1][cell.y]);
                        float gg4_1 = gridMap.gridArrayXY[cell.x - 1][cell.y - dy].weight == GridCell.MaxValue ? GridCell.MaxValue : dist(parentCell, gridMap.gridArrayXY[cell.x - 1][cell.y - dy]) + dist(gridMap.gridArrayXY[cell.x - 1][cell.y - dy], gridMap.gridArrayXY[cell.x - 1][cell.y]);
                        float gg4_2 = dist(parentCell, gridMap.gridArrayXY[cell.x - 1][cell.y]);

                        if (gg4_ < gg4_2 && gg4_ < gg4_1 && gg4_ < gq7)
                        {
                            result.Add(gridMap.gridArrayXY[cell.x - 1][cell.y]);
                        }
                    }

                    //6
                    float gg5 = GridCell.MaxValue;
                    // Forward diagonal (x + 1, y + dy) is compared with the route via (x + 1, y)
                    // from gq4, via the cell ahead (gf6 + gg4), and round the -x side (gg7). gg5
                    // keeps the winning cost for the ahead check.
                    if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y + dy]))
                    {
                        float gg5_1 = gq4 == GridCell.MaxValue ? GridCell.MaxValue : gq4 + dist(gridMap.gridArrayXY[cell.x + 1][cell.y], gridMap.gridArrayXY[cell.x + 1][cell.y + dy]);

                        float gg5_ = gf5 + dist(cell, gridMap.gridArrayXY[cell.x + 1][cell.y + dy]);
                        float gg4 = dist(gridMap.gridArrayXY[cell.x][cell.y + dy], gridMap.gridArrayXY[cell.x + 1][cell.y + dy]);
                        float gg5_2 = gf6 == GridCell.MaxValue || gg4 == GridCell.MaxValue ? GridCell.MaxValue : gf6 + gg4;
                        float gg7 = GridCell.MaxValue;
                        if (gq3 != GridCell.MaxValue && gq2 != GridCell.MaxValue && gg4 != GridCell.MaxValue)
                        {
                            gg7 = gq3 + gq2 + gg4;
                        }

                        if (gg5_ < gg5_2 && gg5_ < gg5_1 && gg5_ < gg7)
                        {
                            gg5 = gg5_;
                            result.Add(gridMap.gridArrayXY[cell.x + 1][cell.y + dy]);
                        }
                        else
                        {
                            gg5 = System.Math.Min(gg5_2, System.Math.Min(gg5_1, gg7));
                        }

                    }

                    //5
                    float gg6 = GridCell.MaxValue;
                    // Mirror for (x - 1, y + dy); gg6 keeps the best cost.
                    if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y + dy]))
                    {
                        float gg6_1 = gq3 == GridCell.MaxValue ? GridCell.MaxValue : gq3 + dist(gridMap.gridArrayXY[cell.x - 1][cell.y], gridMap.gridArrayXY[cell.x - 1][cell.y + dy]);
                        float gg6_ = gf5 + dist(cell, gridMap.gridArrayXY[cell.x - 1][cell.y + dy]);
                        float gg6_2 = dist(gridMap.gridArrayXY[cell.x][cell.y + dy], gridMap.gridArrayXY[cell.x - 1][cell.y + dy]);
                        float gg7 = gf6 == GridCell.MaxValue || gg6_2 == GridCell.MaxValue ? GridCell.MaxValue : gf6 + gg6_2;
                        float gg8 = GridCell.MaxValue;
                        if (gq4 != GridCell.MaxValue && gq5 != GridCell.MaxValue && gg6_2 != GridCell.MaxValue)
                        {
                            gg8 = gq4 + gq5 + gg6_2;
                        }

                        if (gg6_ < gg6_1 && gg6_ < gg7 && gg6_ < gg8)
                        {
                            gg6 = gg6_;
                            result.Add(gridMap.gridArrayXY[cell.x - 1][cell.y + dy]);
                        }
                        else
                        {
                            gg6 = System.Math.Min(gg6_1, System.Math.Min(gg7, gg8));
                        }
                    }

                    // The cell straight ahead is kept only if gf6 is strictly below both routes
                    // through a forward diagonal at that diagonal's best cost.
                    if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + dy]))
                    {
                        float gg9 = gg6 == GridCell.MaxValue ? GridCell.MaxValue : gg6 + dist(gridMap.gridArrayXY[cell.x - 1][cell.y + dy], gridMap.gridArrayXY[cell.x][cell.y + dy]);
                        float gg10 = gg5 == GridCell.MaxValue ? GridCell.MaxValue : gg5 + dist(gridMap.gridArrayXY[cell.x + 1][cell.y + dy], gridMap.gridArrayXY[cell.x][cell.y + dy]);

                        if (gf6 < gg9 && gf6 < gg10)
                        {
                            result.Add(gridMap.gridArrayXY[cell.x][cell.y + dy]);
                        }
                    }

                }
                else
                {
                    //0
                    float q2 = BestPath(cell.x - dx, cell.y, cell.x, cell.y + 1);
                    // Horizontal move (dy == 0): parentCell is (x - dx, y), and this branch
                    // mirrors the vertical one with x and y swapped.
                    float q3 = BestPath(cell.x - dx, cell.y, cell.x, cell.y - 1);
                    float q4 = BestPath(cell.x, cell.y - 1, cell.x + dx, cell.y);
                    float q5 = BestPath(cell.x, cell.y + 1, cell.x + dx, cell.y);

                    // f2 is the orthogonal step onto cell; f5 is the cost on to (x + dx, y), or
                    // MaxValue if that cell is blocked.
                    float f2 = dist(parentCell, cell);

                    float f5 = gridMap.gridArrayXY[cell.x + dx][cell.y].weight == GridCell.MaxValue ? GridCell.MaxValue : f2 + dist(cell, gridMap.gridArrayXY[cell.x + dx][cell.y]);

                    float q6 = GridCell.MaxValue;
                    float q7 = GridCell.MaxValue;
                    // q6 reaches (x, y + 1) from parent round the -y side by way of (x + dx, y);
                    // q7 reaches (x, y - 1) round the +y side.
                    if (q3 != GridCell.MaxValue && q2 != GridCell.MaxValue && q4 != GridCell.MaxValue && q5 != GridCell.MaxValue)
                    {
                        q6 = q3 + q4 + q5;
                        q7 = q2 + q5 + q4;
                    }

                    // With all weights 1, f3_ = 2 + 2 = 4 is not below f3_2 = 2.82842, the
                    // diagonal step from parent, so this side cell is pruned.
                    if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + 1]))
                    {
                        float f3_ = f2 + dist(cell, gridMap.gridArrayXY[cell.x][cell.y + 1]);
                        float f3_1 = gridMap.gridArrayXY[cell.x - dx][cell.y + 1].weight == GridCell.MaxValue ? GridCell.MaxValue : dist(parentCell, gridMap.gridArrayXY[cell.x - dx][cell.y + 1]) + dist(gridMap.gridArrayXY[cell.x - dx][cell.y + 1], gridMap.gridArrayXY[cell.x][cell.y + 1]);
                        float f3_2 = dist(parentCell, gridMap.gridArrayXY[cell.x][cell.y + 1]);

                        if (f3_ < f3_2 && f3_ < f3_1 && f3_ < q6)
                        {
                            result.Add(gridMap.gridArrayXY[cell.x][cell.y + 1]);
                        }
                    }

                    // Mirror for (x, y - 1), compared against q7.
                    if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y - 1]))
                    {
                        float f4_ = f2 + dist(cell, gridMap.gridArrayXY[cell.x][cell.y - 1]);
                        float f4_1 = gridMap.gridArrayXY[cell.x - dx][cell.y - 1].weight == GridCell.MaxValue ? GridCell.MaxValue : dist(parentCell, gridMap.gridArrayXY[cell.x - dx][cell.y - 1]) + dist(gridMap.gridArrayXY[cell.x - dx][cell.y - 1], gridMap.gridArrayXY[cell.x][cell.y - 1]);
                        float f4_2 = dist(parentCell, gridMap.gridArrayXY[cell.x][cell.y - 1]);

                        if (f4_ < f4_2 && f4_ < f4_1 && f4_ < q7)
                        {
                            result.Add(gridMap.gridArrayXY[cell.x][cell.y - 1]);
                        }
                    }

                    float f5_ = GridCell.MaxValue;
                    // With all weights 1, f5_2 = 2 + 2.82842 ties f5_1 = 2.82842 + 2, so the
                    // strict test prunes it and f5_ keeps 4.82842 for the ahead check.
                    if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y + 1]))
                    {
                        float f5_1 = q2 == GridCell.MaxValue ? GridCell.MaxValue : q2 + dist(gridMap.gridArrayXY[cell.x][cell.y + 1], gridMap.gridArrayXY[cell.x + dx][cell.y + 1]);
                        float f5_2 = f2 + dist(cell, gridMap.gridArrayXY[cell.x + dx][cell.y + 1]);
                        float f5_3 = dist(gridMap.gridArrayXY[cell.x + dx][cell.y], gridMap.gridArrayXY[cell.x + dx][cell.y + 1]);
                        float f5_4 = f5 == GridCell.MaxValue || f5_3 == GridCell.MaxValue ? GridCell.MaxValue : f5 + f5_3;
                        float f5_5 = GridCell.MaxValue;
                        if (q3 != GridCell.MaxValue && q4 != GridCell.MaxValue && f5_3 != GridCell.MaxValue)
                        {
                            f5_5 = q3 + q4 + f5_3;
                        }

                        if (f5_2 < f5_1 && f5_2 < f5_5 && f5_2 < f5_4)
                        {
                            f5_ = f5_2;
                            result.Add(gridMap.gridArrayXY[cell.x + dx][cell.y + 1]);
                        }
                        else
                        {

                            f5_ = System.Math.Min(f5_1, System.Math.Min(f5_5, f5_4));
                        }

                    }

                    float f6_ = GridCell.MaxValue;
                    // Mirror for (x + dx, y - 1); f6_ keeps the best cost.
                    if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y - 1]))
                    {
                        float f6_1 = q3 == GridCell.MaxValue ? GridCell.MaxValue : q3 + dist(gridMap.gridArrayXY[cell.x][cell.y - 1], gridMap.gridArrayXY[cell.x + dx][cell.y - 1]);
                        float f6_2 = f2 + dist(cell, gridMap.gridArrayXY[cell.x + dx][cell.y - 1]);
                        float f6_3 = dist(gridMap.gridArrayXY[cell.x + dx][cell.y], gridMap.gridArrayXY[cell.x + dx][cell.y - 1]);
                        float f6_4 = f5 == GridCell.MaxValue || f6_3 == GridCell.MaxValue ? GridCell.MaxValue : f5 + f6_3;
                        float f6_5 = GridCell.MaxValue;
                        if (q2 != GridCell.MaxValue && q5 != GridCell.MaxValue && f6_3 != GridCell.MaxValue)
                        {
                            f6_5 = q2 + q5 + f6_3;
                        }

                        if (f6_2 < f6_1 && f6_2 < f6_5 && f6_2 < f6_4)
                        {
                            f6_ = f6_2;
                            result.Add(gridMap.gridArrayXY[cell.x + dx][cell.y - 1]);
                        }
                        else
                        {
                            f6_ = System.Math.Min(f6_1, System.Math.Min(f6_5, f6_4));
                        }

                    }

                    // With all weights 1, f5 = 4 beats f7_ = 4.82842 + 2, so open uniform ground
                    // keeps only the ahead neighbor and JumpStraight keeps scanning.
                    if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y]))
                    {
                        float f7_ = f5_ == GridCell.MaxValue ? GridCell.MaxValue : f5_ + dist(gridMap.gridArrayXY[cell.x + dx][cell.y + 1], gridMap.gridArrayXY[cell.x + dx][cell.y]);
                        float f7_2 = f6_ == GridCell.MaxValue ? GridCell.MaxValue : f6_ + dist(gridMap.gridArrayXY[cell.x + dx][cell.y - 1], gridMap.gridArrayXY[cell.x + dx][cell.y]);

                        if (f5 < f7_2 && f5 < f7_)
                        {
                            result.Add(gridMap.gridArrayXY[cell.x + dx][cell.y]);
                        }
                    }
                }
            }
        }

        myWatch.Stop();
        return result;
    }

    /// <summary>
    /// Edge cost between two cells is the sum of both weights, times 1.41421 unless they share a
    /// row or column. Weights 2 and 3 give 5 orthogonally and 7.07105 diagonally.
    /// </summary>
    private static float dist(GridCell cell1, GridCell cell2)
    {
        if (cell1.x == cell2.x || cell1.y == cell2.y)
        {
            return cell1.weight + cell2.weight;
        }
        else
        {
            return (cell1.weight + cell2.weight) * 1.41421f;
        }
    }

    /// <summary>
    /// Cheapest link between diagonal neighbors A = (x1, y1) and D = (x2, y2): the direct diagonal,
    /// or either L-route through a corner, whose weight counts twice because dist adds both ends of
    /// each step. Returns MaxValue if either end is blocked; a blocked corner removes only its
    /// L-route. With A = D = 5 and corner (x1, y2) = 1, the diagonal is 14.1421 and the L-route 12,
    /// so 12.
    /// </summary>
    private static float BestPath(int x1, int y1, int x2, int y2)
    {
        if (!IsWalkable(gridMap.gridArrayXY[x1][y1]) || !IsWalkable(gridMap.gridArrayXY[x2][y2]))
        {
            return GridCell.MaxValue;
        }

        //y
        // АВ
        // СD
        // y\x


        //AD
        float w1 = (gridMap.gridArrayXY[x1][y1].weight + gridMap.gridArrayXY[x2][y2].weight) * 1.41421f;
        //AB[+BD]
        float w2 = gridMap.gridArrayXY[x1][y2].weight == GridCell.MaxValue ? GridCell.MaxValue : gridMap.gridArrayXY[x1][y1].weight + gridMap.gridArrayXY[x1][y2].weight * 2 + gridMap.gridArrayXY[x2][y2].weight;
        //AС[+CD]
        float w3 = gridMap.gridArrayXY[x2][y1].weight == GridCell.MaxValue ? GridCell.MaxValue : gridMap.gridArrayXY[x1][y1].weight + gridMap.gridArrayXY[x2][y1].weight * 2 + gridMap.gridArrayXY[x2][y2].weight;

        // Keeps the smallest of the three; a blocked corner's route stays MaxValue and cannot win.
        if (w2 < w1) w1 = w2;
        if (w3 < w1) w1 = w3;


        return w1;
    }

    /// <summary>
    /// A cell is blocked only when its weight is exactly GridCell.MaxValue; any other weight counts
    /// as walkable.
    /// </summary>
    private static bool IsWalkable(GridCell cell)
    {
        if (cell.weight != GridCell.MaxValue)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Walks a straight line from parentCell through cell and adds each jump point found directly
    /// to the open list. If the scanned cell is itself a jump point, it is added with the previous
    /// cell as parent and the scan restarts one cell further on, chaining consecutive jump points.
    /// Otherwise the farther jump point is added with the last parent and the walk ends.
    /// </summary>
    private static void JumpStraightContinues(GridCell parentCell, GridCell cell, int dx, int dy, bool checkAll = true)
    {
        
        var parentCell_ = parentCell;
        var cell_ = cell;
        (GridCell cell, float distance) jumpResult;

        while (true)
        {
            // On overflow it records failure and returns; FindPath's own check, seeing the counter
            // already past the limit, stops the search on its next iteration.
            infinityBreaker++;
            if (infinityBreaker > 1000000)
            {
                PathUtil.result = (false, 0, null);
                Debug.LogError("Infinity");
                return;
            }

            jumpResult = JumpStraight(parentCell_ ,cell_, dx, dy, checkAll);

            // A different cell, or null, means the scan went past cell_; an equal result means
            // cell_ itself is a jump point.
            if (jumpResult.cell != cell_)
            {
                break; //Был найден "прыжок"
            }
                
            // Inside Add2Open the parent's g-score is the one set on the previous pass, so costs
            // build up along the chain.
            Add2Open(parentCell_, new StoredJumpNode(jumpResult.cell, jumpResult.distance));

            parentCell_ = cell_;
            cell_ = gridMap.gridArrayXY[parentCell_.x + dx][parentCell_.y + dy];
            // A blocked cell ahead ends the scan, as JumpStraight ends it.
            if (!IsWalkable(cell_))
            {
                return;
            }
        }

        // Null means the scan hit a blocked cell without finding a jump point, so nothing is
        // added.
        if (jumpResult.cell != null)
            {
                Add2Open(parentCell_, new StoredJumpNode(jumpResult.cell, jumpResult.distance));
            }
    }

    /// <summary>
    /// Recursive straight scan: returns the first jump point from cell onward, with the sum of
    /// weights of every cell entered up to and including it, or (null, 0) when the next cell is
    /// blocked. Cells A, B, C of weight 1, with C a jump point, give (C, 3).
    /// </summary>
    private static (GridCell cell, float distance) JumpStraight(GridCell parentCell, GridCell cell, int dx, int dy, bool checkAll = true)
    {
        PathUtil.scanedNodeStraight++;
        PathUtil.StraightScanWatch.Start();
        // Reaching the target always stops the scan, regardless of surrounding weights.
        if (targetCell.IsEquals(cell))
        {
            PathUtil.StraightScanWatch.Stop();
            return (cell, cell.weight);
        }

        //Надо найти соседа с отличным весом, найдя которого надо прерваться. Эбо идём только до первого нахождения.
        var allNeighborHasSameWeight = checkAll ? AllNeighborHasSameWeight(cell) : NewStraightNeighborHasSameWeight(cell, dx, dy);

        // Uniform ground uses the classic forced-neighbor rule; otherwise GetPrunedNeighbor
        // decides.
        if (allNeighborHasSameWeight)
        {
            PathUtil.scanedNodeUniform++;
            PathUtil.uniformWatch.Start();
            PathUtil.weigtedWatch.Stop();
            if (dx != 0)
            {
                //Если диагональные - не равны весу клетки, и при этом не перекрыта верхняя или нижняя клетка
                if ((gridMap.gridArrayXY[cell.x + dx][cell.y + 1].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x][cell.y + 1].weight == GridCell.MaxValue)
                   || gridMap.gridArrayXY[cell.x + dx][cell.y - 1].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x][cell.y - 1].weight == GridCell.MaxValue)
                {
                    PathUtil.uniformWatch.Stop();
                    PathUtil.StraightScanWatch.Stop();
                    return (cell, cell.weight);
                }

            }
            else
            {
                //Если диагональные - не равны весу клетки, при этом не перекрыта левая или правая клетка
                if ((gridMap.gridArrayXY[cell.x + 1][cell.y + dy].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x + 1][cell.y].weight == GridCell.MaxValue)
                   || gridMap.gridArrayXY[cell.x - 1][cell.y + dy].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x - 1][cell.y].weight == GridCell.MaxValue)
                {
                    PathUtil.uniformWatch.Stop();
                    PathUtil.StraightScanWatch.Stop();
                    return (cell, cell.weight);
                }
            }
        }
        else
        {
            PathUtil.scanedNodeWeighted++;
            PathUtil.uniformWatch.Stop();
            PathUtil.weigtedWatch.Start();
            //Проверяем, требуется ли рассматривать данную клетку
            var prunedNeighbor = GetPrunedNeighbor(parentCell, cell, dx, dy);

            // In weighted ground, cell is a jump point when pruning keeps more than one neighbor,
            // or keeps one that is not straight ahead; keeping none, or only the next cell, lets
            // the scan continue.
            if (prunedNeighbor.Count > 1)
            {
                PathUtil.weigtedWatch.Stop();
                PathUtil.StraightScanWatch.Stop();
                return (cell, cell.weight);
            }

            if (dx != 0)
            {
                var nextCell = gridMap.gridArrayXY[cell.x + dx][cell.y];
                for (int i = 0; i < prunedNeighbor.Count; i++)
                {
                    if (prunedNeighbor[i] != nextCell)
                    {
                        PathUtil.weigtedWatch.Stop();
                        PathUtil.StraightScanWatch.Stop();
                        return (cell, cell.weight);
                    }
                }
            }
            else
            {
                var nextCell = gridMap.gridArrayXY[cell.x][cell.y + dy];
                for (int i = 0; i < prunedNeighbor.Count; i++)
                {
                    if (prunedNeighbor[i] != nextCell)
                    {
                        PathUtil.weigtedWatch.Stop();
                        PathUtil.StraightScanWatch.Stop();
                        return (cell, cell.weight);
                    }
                }
            }
        }

        //Выходим за пределы карты
        if (!IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y + dy]))
        {
            PathUtil.StraightScanWatch.Stop();
            return (null, 0);
        }

        // The three-cell test is used next only when this cell was uniform; the next cell then has
        // this weight, and its other five neighbors lie in this cell's 3x3 block, which was
        // already checked.
        var neighborCellResult = JumpStraight(cell, gridMap.gridArrayXY[cell.x + dx][cell.y + dy], dx, dy, !allNeighborHasSameWeight);

        PathUtil.StraightScanWatch.Stop();
        // Adding this cell's weight builds the distance up from the jump point back to the first
        // cell entered.
        return (neighborCellResult.cell, neighborCellResult.distance + cell.weight);
    }
}
