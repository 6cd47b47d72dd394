/*
 * Finds a path on a grid with jump point search, run as a Unity coroutine so the search can pause
 * between expansions. FindPath runs an A*-style loop over the priority queue and the per-cell
 * g-score, parent, open and closed tables held in PathUtil. It writes the outcome to
 * PathUtil.result rather than returning it. Each dequeued cell goes through IdentifySuccessor,
 * which prunes neighbours by the direction the cell was entered from and follows each one with
 * Jump, JumpDiagonal and JumpStraight until a forced neighbour, the target, a closed cell or a
 * wall ends the scan. All working state is static, so two searches cannot run at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class JPS2014 {


    /// <summary>
    /// Set on every FindPath call and read by all the scanning helpers, which index it as
    /// gridArrayXY[x][y].
    /// </summary>
    static GridMap gridMap;

    /// <summary>
    /// Both cells are fixed for one search; the jump helpers compare against targetCell so that a
    /// scan passing over the target stops there.
    /// </summary>
    static GridCell startCell = null;
    static GridCell targetCell = null;

    /// <summary>
    /// Reused buffers, cleared on each IdentifySuccessor call. The returned successors list is this
    /// same object, so the caller must finish iterating it before the next expansion.
    /// </summary>
    static List<GridCell> successorsNeighbors = new List<GridCell>();
    static List<(GridCell, GridCell)> successors = new List<(GridCell, GridCell)>();
    /// <summary>
    /// Initial capacity 4, but GetPrunedNeighbor can add up to eight cells, so the list grows on
    /// the first call with no parent. It is shared and overwritten by each call.
    /// </summary>
    private static List<GridCell> neighbors = new List<GridCell>(4);

    /// <summary>
    /// Relies on PathUtil's tables starting with every cell unopened and unclosed, and with a
    /// g-score above any real cost, because relaxation only writes when the new score is lower.
    /// Completion is signalled through PathUtil.result, not through the enumerator.
    /// </summary>
    public static IEnumerator FindPath(IGridMap GridMap, (int, int) start, (int, int) target, bool diagonalMoveAlowed = false) {
        // The interface is cast to the concrete GridMap, so any other IGridMap implementation
        // throws InvalidCastException here.
        gridMap = (GridMap)GridMap;

        startCell = gridMap.gridArrayXY[start.Item1][start.Item2];
        targetCell = gridMap.gridArrayXY[target.Item1][target.Item2];

        // Seeds the search: the start costs 0, and its queue priority is the heuristic alone.
        PathUtil.SetGScore(startCell.x, startCell.y, 0);
        PathUtil.fScore.Enqueue(startCell, PathUtil.HursticDistance(startCell,targetCell,1));
        PathUtil.SetOpen(startCell.x, startCell.y, true);

        // An empty queue means every reachable jump point was expanded without dequeuing the
        // target, which leads to the failure result at the end.
        while (PathUtil.fScore.Count != 0)
        {
            // The total timer is stopped before any step wait and restarted after it, so the time
            // spent paused is left out of the measurement.
            PathUtil.totalWatch.Stop();
            if (PathUtil.fScore.Count > PathUtil.maxOpenListLength)
            {
                PathUtil.maxOpenListLength = PathUtil.fScore.Count;
            }

            // A StepDelay of 0 runs at full speed. A value of -1 waits for a manual signal, and
            // any other value yields the fixed stepDelayWait.
            if (PathUtil.StepDelay != 0)
            {
                PathUtil.StepDone();
                if (PathUtil.StepDelay == -1f)
                {
                    while (!PathUtil.Go2NextStep)
                    {
                        yield return PathUtil.manualDelayChecker;
                    }
                    // The flag is cleared only if the mode is still manual, so switching to a
                    // timed delay while waiting does not swallow a pending step.
                    if(PathUtil.StepDelay == -1f)
                        PathUtil.Go2NextStep = false;
                }
                else
                {
                    yield return PathUtil.stepDelayWait;
                }
            }

            PathUtil.totalWatch.Start();

            PathUtil.ExpandWatch.Start();
            // Takes the lowest f-score cell and marks it as no longer open, so a later improvement
            // re-enqueues it rather than calling UpdatePriority on a cell that is gone.
            var currentCell = PathUtil.fScore.Dequeue();
            PathUtil.SetOpen(currentCell.x, currentCell.y, false);
            PathUtil.expandedNode++;

            // The target is tested when it leaves the queue, not when a jump first reaches it, so
            // a cheaper route found in between can still lower its score.
            if ( currentCell.IsEquals(targetCell))
            {
                PathUtil.totalWatch.Stop();
                var resultPath = PathUtil.ReconstructPath(currentCell, gridMap);
                PathUtil.result = (true, resultPath.pathLength, resultPath.path);
                yield break;
            }
            // Closing before the scan lets JumpStraight and JumpDiagonal stop as soon as they step
            // back onto this cell.
            PathUtil.SetClose(currentCell.x,currentCell.y);

            // ExpandWatch is paused while successors are found, because that work is timed
            // separately by ScanWatch.
            PathUtil.ExpandWatch.Stop();
            var successors = IdentifySuccessor(currentCell);
            PathUtil.ExpandWatch.Start();
            foreach (var successor in successors)
            {
                PathUtil.expandedNeighborNode++;

                // Each pair is (jump point, via cell). For diagonal scans the via cell is the
                // diagonal cell the straight branch left from. It gets its own g-score and parent
                // here, so the path can be rebuilt as jump point to via to current. Example:
                // current (2,2) with via (4,4) gives g(current) + sqrt(8), about 2.83. The step is
                // skipped when via is current itself or already has current as parent.
                if (successor.Item2 != currentCell && PathUtil.GetParent(successor.Item2.x, successor.Item2.y) != currentCell)
                {
                    var gScore2 = PathUtil.GetGScore(currentCell.x, currentCell.y) + Mathf.Sqrt(Mathf.Pow(successor.Item2.x - currentCell.x, 2) + Mathf.Pow(successor.Item2.y - currentCell.y, 2));
                    if (PathUtil.GetGScore(successor.Item2.x, successor.Item2.y) > gScore2)
                    {
                        PathUtil.SetGScore(successor.Item2.x, successor.Item2.y, gScore2);
                        PathUtil.SetParent(successor.Item2.x, successor.Item2.y, currentCell);
                    }
                }

                // Straight-line distance from the via cell to the jump point. Example: via (4,4)
                // and jump point (4,7) give 3.
                var dist = Mathf.Sqrt(Mathf.Pow(successor.Item1.x - successor.Item2.x, 2) + Mathf.Pow(successor.Item1.y - successor.Item2.y, 2));
                var gScore = PathUtil.GetGScore(successor.Item2.x, successor.Item2.y) + dist;

                // Standard relaxation: only a strictly cheaper route rewrites the score and
                // parent. A cell already in the queue is re-prioritised instead of being enqueued
                // twice.
                if (gScore < PathUtil.GetGScore(successor.Item1.x, successor.Item1.y))
                {
                    PathUtil.SetGScore(successor.Item1.x, successor.Item1.y, gScore);
                    PathUtil.SetParent(successor.Item1.x, successor.Item1.y, successor.Item2);
                    if (!PathUtil.IsOpen(successor.Item1.x, successor.Item1.y))
                    {
                        PathUtil.fScore.Enqueue(successor.Item1, gScore + PathUtil.HursticDistance(successor.Item1,targetCell,1));
                        PathUtil.SetOpen(successor.Item1.x, successor.Item1.y, true);
                    }
                    else
                        PathUtil.fScore.UpdatePriority(successor.Item1, gScore + PathUtil.HursticDistance(successor.Item1, targetCell, 1));
                }
            }
            PathUtil.ExpandWatch.Stop();
        }
        PathUtil.result = (false, 0 , null);
    }

    /// <summary>
    /// Collects the jump points reachable from cell as (jump point, via) pairs, leaving out those
    /// already closed. The returned list is the shared static buffer.
    /// </summary>
    private static List<(GridCell, GridCell)> IdentifySuccessor(GridCell cell)
    {
        successors.Clear();
        successorsNeighbors.Clear();
        // With no parent the cell is the start, and GetPrunedNeighbor then returns every walkable
        // neighbour.
        GridCell parentCell = null;
        if (PathUtil.GetParent(cell.x, cell.y) != null)
        {
            parentCell = PathUtil.GetParent(cell.x, cell.y);
        }
        // The pruned neighbours are copied out, because GetPrunedNeighbor overwrites its shared
        // list on each call.
        successorsNeighbors.AddRange(GetPrunedNeighbor(parentCell, cell));

        foreach (var item in successorsNeighbors)
        {
            PathUtil.ScanWatch.Start();
            var successor = Jump(cell, item);
            PathUtil.ScanWatch.Stop();
            if (successor == null)
                continue;
            foreach (var item1 in successor)
            {
                if (!PathUtil.IsClose(item1.Item1.x, item1.Item1.y))
                {
                    successors.Add(item1);
                }

                // Once a pair reaches the target the scan returns at once. Pairs found so far are
                // kept, and the remaining neighbours are not scanned.
                if (targetCell.IsEquals(item1.Item1))
                    return successors;
            }
        }
        return successors;
    }

    /// <summary>
    /// Scans from currentCell through one adjacent neighbour. It returns null when the scan yields
    /// nothing, otherwise the found jump points paired with their via cells.
    /// </summary>
    static List<(GridCell, GridCell)> Jump(GridCell currentCell, GridCell neighborCell)
    {
        var dx = neighborCell.x - currentCell.x;
        var dy = neighborCell.y - currentCell.y;

        // A diagonal neighbour needs the combined scan. Its straight branches come back already
        // paired with the diagonal cell they started from.
        if (dx != 0 && dy != 0)
        {
            var foundCells = JumpDiagonal(neighborCell,dx,dy);
            if(foundCells.Item1 == null && foundCells.Item2 == null)
            {
                // A closed diagonal neighbour yields nothing. It is closed again here and the scan
                // returns null.
                PathUtil.SetClose(neighborCell.x, neighborCell.y); return null;
            }
            // A non-null list means the diagonal walk ran at least one full step. The diagonal
            // jump point, if any, is appended with currentCell as its via.
            if (foundCells.Item2 != null)
            {
                if(foundCells.Item1 != null)
                    foundCells.Item2.Add((foundCells.Item1, currentCell));
                return foundCells.Item2;
            }
            // A null list with a cell means the very first diagonal cell was the target or had a
            // forced neighbour.
            var result2 = new List<(GridCell, GridCell)>();
            result2.Add((foundCells.Item1, currentCell));
            return result2;
        }

        var result = JumpStraight(neighborCell, dx, dy);
        if (result != null)
        {
            var list2 = new List<(GridCell, GridCell)>();
            list2.Add((result, currentCell));
            return list2;
        }
        else
            return null;
    }

    /// <summary>
    /// Walks diagonally from currentNeighbor. Item1 is the diagonal cell where the walk stopped on
    /// the target or a forced neighbour, or null. Item2 gathers every straight-branch jump point
    /// found along the whole diagonal, each paired with the diagonal cell it branched from. Item2
    /// is null only when the first cell itself is closed, the target or forced.
    /// </summary>
    static (GridCell, List<(GridCell, GridCell)>) JumpDiagonal(GridCell currentNeighbor,int dx,int dy)
    {
        if (PathUtil.IsClose(currentNeighbor.x, currentNeighbor.y))
        {
            return (null, null);
        }
        PathUtil.scanedNodeDiagonal++;

        if (targetCell.IsEquals(currentNeighbor))
            return (currentNeighbor, null);

        // Forced neighbour test for a diagonal step. Example: moving (+1,+1) to (3,3), the cell
        // (2,4) is open while (2,3) is a wall, so (3,3) becomes a jump point.
        if ((IsInsideMap(currentNeighbor.x- dx,currentNeighbor.y+dy) && gridMap.gridArrayXY[currentNeighbor.x - dx][currentNeighbor.y + dy].weight != GridCell.MaxValue && gridMap.gridArrayXY[currentNeighbor.x-dx][currentNeighbor.y].weight == GridCell.MaxValue)
            || (IsInsideMap(currentNeighbor.x + dx, currentNeighbor.y - dy) && gridMap.gridArrayXY[currentNeighbor.x + dx][currentNeighbor.y - dy].weight != GridCell.MaxValue && gridMap.gridArrayXY[currentNeighbor.x][currentNeighbor.y - dy].weight == GridCell.MaxValue))
        {
            return (currentNeighbor, null);
        }

        var list = new List<(GridCell, GridCell)>();
        GridCell scannedCell;

        // Before stepping further, straight scans run along the horizontal and then the vertical
        // part of the move. Any jump point they reach is recorded with this diagonal cell as its
        // via.
        if (IsInsideMap(currentNeighbor.x + dx, currentNeighbor.y) && IsWalkable(gridMap.gridArrayXY[currentNeighbor.x + dx][currentNeighbor.y]))
        {
            scannedCell = JumpStraight(gridMap.gridArrayXY[currentNeighbor.x + dx][currentNeighbor.y], dx, 0);
            if (scannedCell != null)
            {
                list.Add((scannedCell, currentNeighbor));
            }
        }

        if (IsInsideMap(currentNeighbor.x, currentNeighbor.y + dy) && IsWalkable(gridMap.gridArrayXY[currentNeighbor.x][currentNeighbor.y + dy]))
        {
            scannedCell = JumpStraight(gridMap.gridArrayXY[currentNeighbor.x][currentNeighbor.y + dy], 0, dy);
            if (scannedCell != null)
            {
                list.Add((scannedCell, currentNeighbor));
            }
        }
        // The diagonal stops at the map edge or a wall, returning the branch results with no
        // diagonal jump point.
        if (!IsInsideMap(currentNeighbor.x + dx, currentNeighbor.y + dy) || !IsWalkable(gridMap.gridArrayXY[currentNeighbor.x + dx][currentNeighbor.y + dy]))
        {
            return (null, list);
        }

        // Recursion depth equals the number of diagonal steps taken, and the results from further
        // along are merged into this list.
        var found2 = JumpDiagonal(gridMap.gridArrayXY[currentNeighbor.x + dx][currentNeighbor.y + dy], dx, dy);
        if (found2.Item2 != null)
            list.AddRange(found2.Item2);

        return (found2.Item1, list);
    }

    /// <summary>
    /// Walks one axis from currentNeighbor. It returns the first cell that is the target or has a
    /// forced neighbour, and null on a closed cell, the map edge or a wall. Recursion depth equals
    /// the distance walked.
    /// </summary>
    static GridCell JumpStraight(GridCell currentNeighbor, int dx, int dy)
    {
        if (PathUtil.IsClose(currentNeighbor.x, currentNeighbor.y))
        {
            return null;
        }

        PathUtil.scanedNodeStraight++;

        if (targetCell.IsEquals(currentNeighbor))
            return currentNeighbor;

        if (dx != 0)
        {
            // On a horizontal move, a cell is forced when the cell ahead-and-above is open while
            // the one directly above is a wall, or the same holds below.
            if ((IsInsideMap(currentNeighbor.x + dx, currentNeighbor.y + 1) && gridMap.gridArrayXY[currentNeighbor.x + dx][currentNeighbor.y +1].weight != GridCell.MaxValue && gridMap.gridArrayXY[currentNeighbor.x][currentNeighbor.y + 1].weight == GridCell.MaxValue)
                || (IsInsideMap(currentNeighbor.x + dx,currentNeighbor.y - 1) && gridMap.gridArrayXY[currentNeighbor.x + dx][currentNeighbor.y - 1].weight != GridCell.MaxValue && gridMap.gridArrayXY[currentNeighbor.x][currentNeighbor.y - 1].weight == GridCell.MaxValue) ) 
            {
                return currentNeighbor;
            }
        }
        else
        {
            // The vertical case mirrors this with left and right: an open cell diagonally ahead
            // beside a wall directly to the side.
            if ((IsInsideMap(currentNeighbor.x + 1, currentNeighbor.y + dy) && gridMap.gridArrayXY[currentNeighbor.x + 1][currentNeighbor.y +dy].weight != GridCell.MaxValue && gridMap.gridArrayXY[currentNeighbor.x + 1][currentNeighbor.y].weight == GridCell.MaxValue)
                || (IsInsideMap(currentNeighbor.x - 1, currentNeighbor.y + dy) && gridMap.gridArrayXY[currentNeighbor.x - 1][currentNeighbor.y + dy].weight != GridCell.MaxValue && gridMap.gridArrayXY[currentNeighbor.x - 1][currentNeighbor.y].weight == GridCell.MaxValue))
            {
                return currentNeighbor;
            }
        }

        if (!IsInsideMap(currentNeighbor.x + dx, currentNeighbor.y + dy) || !IsWalkable(gridMap.gridArrayXY[currentNeighbor.x + dx][currentNeighbor.y + dy]))
        {
            return null;
        }

        return JumpStraight(gridMap.gridArrayXY[currentNeighbor.x + dx][currentNeighbor.y + dy], dx, dy);
    }

    static bool IsInsideMap(int xIndex, int yIndex)
    {
        // The second bound uses the length of column xIndex, so columns of unequal length are each
        // checked on their own.
        if (xIndex >= 0 && xIndex < gridMap.gridArrayXY.Length && yIndex >= 0 && yIndex < gridMap.gridArrayXY[xIndex].Length)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the neighbours worth scanning from cell, given the direction of travel from its
    /// parent. The result is the shared neighbors list and is only valid until the next call.
    /// </summary>
    public static List<GridCell> GetPrunedNeighbor(GridCell parentCell, GridCell cell)
    {
        neighbors.Clear();

        if (parentCell == null)//first node.
        {
            if (IsInsideMap(cell.x + 1, cell.y) && IsWalkable(gridMap.gridArrayXY[cell.x+1][cell.y]))
            {
                neighbors.Add(gridMap.gridArrayXY[cell.x + 1][cell.y]);
            }
            if (IsInsideMap(cell.x - 1, cell.y) && IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y]))
            {
                neighbors.Add(gridMap.gridArrayXY[cell.x - 1][cell.y]);
            }
            if (IsInsideMap(cell.x, cell.y + 1) && IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + 1]))
            {
                neighbors.Add(gridMap.gridArrayXY[cell.x][cell.y + 1]);
            }
            if (IsInsideMap(cell.x, cell.y - 1) && IsWalkable(gridMap.gridArrayXY[cell.x][cell.y - 1]))
            {
                neighbors.Add(gridMap.gridArrayXY[cell.x][cell.y - 1]);
            }

            if (IsInsideMap(cell.x + 1, cell.y +1) && IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y+1]))
            {
                neighbors.Add(gridMap.gridArrayXY[cell.x+1][cell.y+1]);
            }
            if (IsInsideMap(cell.x - 1, cell.y - 1) && IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y - 1]))
            {
                neighbors.Add(gridMap.gridArrayXY[cell.x - 1][cell.y - 1]);
            }
            if (IsInsideMap(cell.x + 1, cell.y - 1) && IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y-1]))
            {
                neighbors.Add(gridMap.gridArrayXY[cell.x + 1][cell.y-1]);
            }
            if (IsInsideMap(cell.x - 1, cell.y + 1) && IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y+1]))
            {
                neighbors.Add(gridMap.gridArrayXY[cell.x - 1][cell.y+1]);
            }
        }
        else
        {
            // The parent can be many cells away, because parents are jump points, so each delta is
            // reduced to -1, 0 or 1. Example: parent (2,2) and cell (6,2) give dx 1, dy 0.
            int dx = cell.x - parentCell.x;
            if (dx != 0)
            {
                dx/= (Math.Abs(dx));
            }
            int dy = cell.y - parentCell.y;
            if (dy != 0)
            {
                dy /= (Math.Abs(dy));
            }
            
            if (dx != 0 && dy != 0)
            {//diagona adımı
                if (IsInsideMap(cell.x + dx, cell.y + dy) && IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y + dy]))//natürel
                {
                    neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y + dy]);
                }
                if (IsInsideMap(cell.x + dx, cell.y) && IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y]))
                {
                    neighbors.Add(gridMap.gridArrayXY[cell.x+ dx][cell.y]);
                }
                if (IsInsideMap(cell.x, cell.y + dy) && IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + dy]))
                {
                    neighbors.Add(gridMap.gridArrayXY[cell.x][cell.y + dy]);
                }
                // Diagonal forced neighbours: the cell back across one axis is added only when the
                // orthogonal cell beside it is a wall.
                if (IsInsideMap(cell.x + dx, cell.y - dy) && IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y - dy])
                    && !IsWalkable(gridMap.gridArrayXY[cell.x][cell.y - dy]))
                {
                    neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y - dy]);
                }
                if (IsInsideMap(cell.x - dx, cell.y + dy) && IsWalkable(gridMap.gridArrayXY[cell.x - dx][cell.y + dy])
                    && !IsWalkable(gridMap.gridArrayXY[cell.x - dx][cell.y]))
                {
                    neighbors.Add(gridMap.gridArrayXY[cell.x - dx][cell.y + dy]);
                }
            }
            else if(dx == 0)
            {
                if (IsInsideMap(cell.x , cell.y + dy) && IsWalkable(gridMap.gridArrayXY[cell.x ][cell.y + dy]))//natürel
                {
                    neighbors.Add(gridMap.gridArrayXY[cell.x ][cell.y + dy]);
                }
                if (IsInsideMap(cell.x+1, cell.y + dy) && IsWalkable(gridMap.gridArrayXY[cell.x+1][cell.y + dy]) && !IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y]))//forced
                {
                    neighbors.Add(gridMap.gridArrayXY[cell.x + 1][cell.y + dy]);
                }
                if (IsInsideMap(cell.x-1, cell.y + dy) && IsWalkable(gridMap.gridArrayXY[cell.x-1][cell.y + dy]) && !IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y]))//forced
                {
                    neighbors.Add(gridMap.gridArrayXY[cell.x - 1][cell.y + dy]);
                }
            }
            else
            {
                if (IsInsideMap(cell.x+dx, cell.y ) && IsWalkable(gridMap.gridArrayXY[cell.x +dx][cell.y]))//natürel
                {
                    neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y]);
                }
                if (IsInsideMap(cell.x + dx, cell.y+1) && IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y+1]) && !IsWalkable(gridMap.gridArrayXY[cell.x ][cell.y+1]))//forced
                {
                    neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y + 1]);
                }
                if (IsInsideMap(cell.x + dx, cell.y-1) && IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y - 1]) && !IsWalkable(gridMap.gridArrayXY[cell.x ][cell.y - 1]))//forced
                {
                    neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y - 1]);
                }
            }
        }
        return neighbors;
    }

    /// <summary>
    /// A weight equal to GridCell.MaxValue marks a wall. Every other weight counts as walkable, and
    /// the weight itself plays no part in the costs.
    /// </summary>
    static bool IsWalkable(GridCell cell)
    {
        if (cell.weight == GridCell.MaxValue)
            return false;
        return true;
    }
}
