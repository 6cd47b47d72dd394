/*
 * Runs a jump point search over a grid of weighted cells as a Unity coroutine, looking up
 * straight-line jump points in a table built in advance. PreProcessGrid must run first. It fills
 * jp with, for each cell and each of four directions, the first forced-neighbor cell or blocking
 * cell met when scanning that way. FindPath then does A* over PathUtil's open queue, g scores,
 * parents and open/closed flags: each expanded cell is pruned by GetPrunedNeighbor, and each kept
 * neighbor is followed by Jump, which uses JumpDiagonal for diagonal runs and GetStraightJP for
 * table lookups. The grid, start and target live in static fields shared by every call, and the
 * outcome is written to PathUtil.result rather than returned.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class JPS2014Plus
{
    /// <summary>
    /// Set by both PreProcessGrid and FindPath. Every neighbor lookup indexes gridArrayXY by [x][y]
    /// with x±1 and y±1 and no bounds checks, so each scanned cell needs all eight neighbors inside
    /// the array.
    /// </summary>
    static GridMap gridMap;
    static GridCell startCell = null;
    static GridCell targetCell = null;

    /// <summary>
    /// Each loop pass pops the cell with the lowest f. Successors arrive as (jump point, via cell)
    /// pairs, where the via cell is either current or the diagonal cell a straight scan branched
    /// from. The via cell is relaxed from current first, then the jump point is relaxed from the
    /// via cell, and each leg is costed by Euclidean distance.
    /// </summary>
    public static IEnumerator FindPath(IGridMap GridMap, (int, int) start, (int, int) target, bool diagonalMoveAlowed = false)
    {
        gridMap = (GridMap)GridMap;
        startCell = gridMap.gridArrayXY[start.Item1][start.Item2];
        targetCell = gridMap.gridArrayXY[target.Item1][target.Item2];

        // The start is seeded with g 0 and an f equal to the heuristic alone; its open flag keeps
        // it from being queued a second time.
        PathUtil.SetGScore(startCell.x, startCell.y, 0);
        PathUtil.fScore.Enqueue(startCell, PathUtil.HursticDistance(startCell, targetCell, 1f));
        PathUtil.SetOpen(startCell.x, startCell.y, true);

        while (PathUtil.fScore.Count != 0)
        {
            // The total timer is paused during the step wait so delays are not counted; it
            // restarts below before the pop.
            PathUtil.totalWatch.Stop();

            if (PathUtil.fScore.Count > PathUtil.maxOpenListLength)
                PathUtil.maxOpenListLength = PathUtil.fScore.Count;

            // StepDelay 0 runs without pausing. -1 waits each step until Go2NextStep is set and
            // then clears it. Any other value waits stepDelayWait.
            if (PathUtil.StepDelay != 0)
            {
                PathUtil.StepDone();
                if (PathUtil.StepDelay == -1)
                {
                    while (!PathUtil.Go2NextStep)
                    {
                        yield return PathUtil.manualDelayChecker;
                    }

                    // StepDelay is read again after the wait, so the flag is only cleared if
                    // manual stepping is still selected.
                    if (PathUtil.StepDelay == -1)
                        PathUtil.Go2NextStep = false;
                }
                else
                {
                    yield return PathUtil.stepDelayWait;
                }
            }

            PathUtil.totalWatch.Start();
            PathUtil.ExpandWatch.Start();

            GridCell current = PathUtil.fScore.Dequeue();

            PathUtil.SetOpen(current.x, current.y, false);
            PathUtil.expandedNode++;

            // The target is tested when popped, not when pushed, so a cheaper route found after it
            // was queued can still replace its parent before the path is rebuilt.
            if (current.IsEquals(targetCell))
            {
                PathUtil.totalWatch.Stop();
                PathUtil.ExpandWatch.Stop();
                (float, List<IGridCell>) path = PathUtil.ReconstructPath(current, gridMap);
                PathUtil.result = (true, path.Item1, path.Item2);
                yield break;
            }

            // Closing current before finding successors lets IdentifySuccessor filter it out and
            // makes JumpDiagonal stop if a run comes back to it.
            PathUtil.SetClose(current.x, current.y);
            PathUtil.ExpandWatch.Stop();
            List<(GridCell, GridCell)> neighborSuccessors = IdentifySuccessor(current);
            PathUtil.ExpandWatch.Start();

            foreach ((GridCell, GridCell) n in neighborSuccessors)
            {
                PathUtil.expandedNeighborNode++;
                float newParentG;
                float newNeighborG;

                // The via cell is only relaxed when it differs from current and does not already
                // have current as parent. For example, two straight jump points found from the
                // same diagonal cell share one via cell, and the second pair skips this step if
                // the first one set that cell's parent to current.
                if (n.Item2 != current && PathUtil.GetParent(n.Item2.x, n.Item2.y) != current)
                {
                    // For example, with current at (2,2) and via at (5,5), this gives g(current) +
                    // sqrt(9 + 9), about g + 4.24.
                    newParentG = PathUtil.GetGScore(current.x, current.y) + Mathf.Sqrt(Mathf.Pow(n.Item2.x - current.x, 2) + Mathf.Pow(n.Item2.y - current.y, 2));
                    if (PathUtil.GetGScore(n.Item2.x, n.Item2.y) > newParentG)
                    {
                        PathUtil.SetGScore(n.Item2.x, n.Item2.y, newParentG);
                        PathUtil.SetParent(n.Item2.x, n.Item2.y, current);
                    }
                }

                // For example, via (5,5) to jump point (5,9) adds 4. The via g is read back from
                // PathUtil, so if the relaxation above did not win, the older, lower g is used.
                float legLength = Mathf.Sqrt(Mathf.Pow(n.Item1.x - n.Item2.x, 2) + Mathf.Pow(n.Item1.y - n.Item2.y, 2));
                newNeighborG = PathUtil.GetGScore(n.Item2.x, n.Item2.y) + legLength;
                if (newNeighborG < PathUtil.GetGScore(n.Item1.x, n.Item1.y))
                {
                    PathUtil.SetGScore(n.Item1.x, n.Item1.y, newNeighborG);
                    PathUtil.SetParent(n.Item1.x, n.Item1.y, n.Item2);

                    // Closed jump points were already dropped in IdentifySuccessor, so a cell that
                    // is not open here is queued for the first time; an open one only gets its
                    // priority lowered.
                    if (!PathUtil.IsOpen(n.Item1.x, n.Item1.y))
                    {
                        PathUtil.fScore.Enqueue(n.Item1, newNeighborG + PathUtil.HursticDistance(n.Item1, targetCell, 1f));
                        PathUtil.SetOpen(n.Item1.x, n.Item1.y, true);
                    }
                    else
                    {
                        PathUtil.fScore.UpdatePriority(n.Item1, newNeighborG + PathUtil.HursticDistance(n.Item1, targetCell, 1f));
                    }
                }
            }

            PathUtil.ExpandWatch.Stop();
        }

        PathUtil.totalWatch.Stop();
        // The open list ran empty without reaching the target, which is reported as (false, 0,
        // null).
        PathUtil.result = (false, 0, null);
    }

    /// <summary>
    /// Shared buffer cleared on each call. The list IdentifySuccessor returns is this same object,
    /// so it must be fully read before the next call.
    /// </summary>
    static List<(GridCell, GridCell)> successors = new List<(GridCell, GridCell)>();

    /// <summary>
    /// Prunes the cell's neighbors by the direction it was reached from, jumps along each, and
    /// keeps the pairs whose jump point is not closed. It returns as soon as a pair's jump point is
    /// the target, leaving the remaining neighbors unscanned.
    /// </summary>
    static List<(GridCell, GridCell)> IdentifySuccessor(GridCell cell)
    {
        successors.Clear();
        // The start cell has no parent, so GetPrunedNeighbor receives null and returns every
        // walkable neighbor of the eight.
        GridCell parentCell = null;
        if (PathUtil.GetParent(cell.x, cell.y) != null)
            parentCell = PathUtil.GetParent(cell.x, cell.y);

        foreach (var n in GetPrunedNeighbor(parentCell, cell))
        {
            PathUtil.ScanWatch.Start();
            List<(GridCell, GridCell)> suc = Jump(cell, n);
            PathUtil.ScanWatch.Stop();
            if (suc != null)
            {
                foreach (var s in suc)
                {
                    if (!PathUtil.IsClose(s.Item1.x, s.Item1.y))
                        successors.Add(s);

                    // This test runs even when the pair was not added, so a closed target still
                    // ends the scan.
                    if (targetCell.IsEquals(s.Item1))
                    {
                        return successors;
                    }
                }
            }
        }
        return successors;
    }

    /// <summary>
    /// Shared buffer for GetPrunedNeighbor. The capacity of 4 is only initial, since up to eight
    /// cells are added for a cell with no parent.
    /// </summary>
    static List<GridCell> neighbors = new List<GridCell>(4);

    /// <summary>
    /// neighborCell is adjacent, so dx and dy are each -1, 0 or 1 and choose between a diagonal run
    /// and a single straight table lookup.
    /// </summary>
    static List<(GridCell, GridCell)> Jump(GridCell currentCell, GridCell neighborCell)
    {
        int dx = neighborCell.x - currentCell.x;
        int dy = neighborCell.y - currentCell.y;
        (GridCell, List<(GridCell, GridCell)>) result;

        if (dx != 0 && dy != 0)
        {
            result = JumpDiagonal(neighborCell, dx, dy);

            // (null, null) only comes from the first JumpDiagonal call, when neighborCell is
            // already closed; deeper calls always return a list.
            if (result.Item1 == null && result.Item2 == null)
            {
                PathUtil.SetClose(neighborCell.x, neighborCell.y);
                return null;
            }

            if (result.Item2 != null)
            {
                // The diagonal jump point is paired with currentCell because it lies on a straight
                // diagonal from it, so FindPath skips the via relaxation for it.
                if (result.Item1 != null)
                    result.Item2.Add((result.Item1, currentCell));
                return result.Item2;
            }
            else
            {
                // The list is null when the first diagonal cell is itself the target or has a
                // forced neighbor.
                List<(GridCell, GridCell)> retSuc = new List<(GridCell, GridCell)>();
                retSuc.Add((result.Item1, currentCell));
                return retSuc;
            }
        }
        else
        {
            GridCell jp = GetStraightJP(neighborCell, dx, dy);

            if (jp != null)
            {
                List<(GridCell, GridCell)> retSuc = new List<(GridCell, GridCell)>();
                retSuc.Add((jp, currentCell));
                return retSuc;
            }
        }
        return null;
    }

    /// <summary>
    /// Walks one diagonal step per call. From each cell on the run it does a horizontal and a
    /// vertical table lookup, pairing any jump point found with that diagonal cell, then recurses
    /// to the next diagonal cell. Item1 is the cell where the run stopped on the target or a forced
    /// neighbor, or null if the run hit a blocked or closed cell. Item2 gathers the straight jump
    /// points from every cell visited, and recursion depth equals the run length.
    /// </summary>
    static (GridCell, List<(GridCell j1Cell, GridCell startCell)>) JumpDiagonal(GridCell currentNeighbor, int dx, int dy)
    {
        if (PathUtil.IsClose(currentNeighbor.x, currentNeighbor.y))
            return (null, null);

        PathUtil.scanedNodeDiagonal++;
        if (targetCell.IsEquals(currentNeighbor))
            return (currentNeighbor, null);

        // For example, moving dx=1, dy=1 at (4,4): if (3,5) is walkable but (3,4) is blocked, this
        // cell has a forced neighbor and is a jump point.
        if ((gridMap.gridArrayXY[currentNeighbor.x - dx][currentNeighbor.y + dy].weight != GridCell.MaxValue &&
            gridMap.gridArrayXY[currentNeighbor.x - dx][currentNeighbor.y].weight == GridCell.MaxValue) ||
            (gridMap.gridArrayXY[currentNeighbor.x + dx][currentNeighbor.y - dy].weight != GridCell.MaxValue &&
            gridMap.gridArrayXY[currentNeighbor.x][currentNeighbor.y - dy].weight == GridCell.MaxValue))
            return (currentNeighbor, null);

        List<(GridCell, GridCell)> ret = new List<(GridCell, GridCell)>();
        GridCell jp;
        if (IsWalkable(gridMap.gridArrayXY[currentNeighbor.x + dx][currentNeighbor.y]))
        {
            jp = GetStraightJP(gridMap.gridArrayXY[currentNeighbor.x + dx][currentNeighbor.y], dx, 0);
            if (jp != null)
                ret.Add((jp, currentNeighbor));
        }

        if (IsWalkable(gridMap.gridArrayXY[currentNeighbor.x][currentNeighbor.y + dy]))
        {
            jp = GetStraightJP(gridMap.gridArrayXY[currentNeighbor.x][currentNeighbor.y + dy], 0, dy);
            if (jp != null)
                ret.Add((jp, currentNeighbor));
        }

        // A blocked next diagonal cell ends the run; the straight finds are kept and there is no
        // diagonal jump point.
        if (!IsWalkable(gridMap.gridArrayXY[currentNeighbor.x + dx][currentNeighbor.y + dy]))
            return (null, ret);

        var jumpDiagonal = JumpDiagonal(gridMap.gridArrayXY[currentNeighbor.x + dx][currentNeighbor.y + dy], dx, dy);
        if (jumpDiagonal.Item2 != null)
            ret.AddRange(jumpDiagonal.Item2);
        // A closed deeper cell yields (null, null), so the merged list then holds only the finds
        // from this level and those above it.
        return (jumpDiagonal.Item1, ret);
    }

    /// <summary>
    /// Fills the shared neighbors list, so the returned list's contents change on the next call.
    /// </summary>
    public static List<GridCell> GetPrunedNeighbor(GridCell parentCell, GridCell cell)
    {
        neighbors.Clear();

        if (parentCell == null)
        {
            if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y]))
                neighbors.Add(gridMap.gridArrayXY[cell.x + 1][cell.y]);
            if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y]))
                neighbors.Add(gridMap.gridArrayXY[cell.x - 1][cell.y]);
            if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + 1]))
                neighbors.Add(gridMap.gridArrayXY[cell.x][cell.y + 1]);
            if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y - 1]))
                neighbors.Add(gridMap.gridArrayXY[cell.x][cell.y - 1]);

            if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y + 1]))
                neighbors.Add(gridMap.gridArrayXY[cell.x + 1][cell.y + 1]);
            if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y - 1]))
                neighbors.Add(gridMap.gridArrayXY[cell.x - 1][cell.y - 1]);
            if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y - 1]))
                neighbors.Add(gridMap.gridArrayXY[cell.x + 1][cell.y - 1]);
            if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y + 1]))
                neighbors.Add(gridMap.gridArrayXY[cell.x - 1][cell.y + 1]);
        }
        else
        {
            // The direction is reduced to unit signs because a parent can be a jump point several
            // cells away; for example, parent (2,2) and cell (6,6) give dx = dy = 1.
            int dx = cell.x - parentCell.x;
            if (dx != 0)
                dx /= Math.Abs(dx);

            int dy = cell.y - parentCell.y;
            if (dy != 0)
                dy /= Math.Abs(dy);

            // A diagonal arrival keeps the diagonal and both straight components, plus a side
            // diagonal when the cell beside it on that side is blocked.
            if (dx != 0 && dy != 0)
            {
                if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y + dy]))
                    neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y + dy]);

                if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y]))
                    neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y]);

                if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + dy]))
                    neighbors.Add(gridMap.gridArrayXY[cell.x][cell.y + dy]);

                // forces
                if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y - dy]) && !IsWalkable(gridMap.gridArrayXY[cell.x][cell.y - dy]))
                    neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y - dy]);

                if (IsWalkable(gridMap.gridArrayXY[cell.x - dx][cell.y + dy]) && !IsWalkable(gridMap.gridArrayXY[cell.x - dx][cell.y]))
                    neighbors.Add(gridMap.gridArrayXY[cell.x - dx][cell.y + dy]);
            }
            else if (dx == 0)
            {
                // pruning nodes
                if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + dy]))
                    neighbors.Add(gridMap.gridArrayXY[cell.x][cell.y + dy]);

                // A vertical arrival keeps the cell ahead, plus a forward diagonal when the side
                // cell next to this one is blocked. For example, going dy=1 at (4,4) with (5,4)
                // blocked adds (5,5).
                if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y + dy]) && !IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y]))
                    neighbors.Add(gridMap.gridArrayXY[cell.x + 1][cell.y + dy]);

                if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y + dy]) && !IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y]))
                    neighbors.Add(gridMap.gridArrayXY[cell.x - 1][cell.y + dy]);
            }
            else
            {
                // A horizontal arrival mirrors the vertical case with the axes swapped.
                if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y]))
                    neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y]);

                if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y + 1]) && !IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + 1]))
                    neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y + 1]);

                if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y - 1]) && !IsWalkable(gridMap.gridArrayXY[cell.x][cell.y - 1]))
                    neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y - 1]);
            }
        }

        return neighbors;
    }

    static bool IsWalkable(GridCell cell)
    {
        // Only weight GridCell.MaxValue marks a wall; every other weight counts as walkable.
        if (cell.weight != GridCell.MaxValue)
            return true;
        else
            return false;
    }

    /// <summary>
    /// Indexed [x][y][(int)Direction] and sized from PathUtil.width and height. Each slot holds the
    /// stop cell met scanning from that cell in that direction, counting the cell itself.
    /// </summary>
    public static GridCell[][][] jp = null;
    /// <summary>
    /// Builds jp with one pass per direction. Each run starts at a walkable cell, asks JumpStraight
    /// where it stops, writes that stop cell into every cell from the start up to and including it,
    /// then resumes just past it. For example, in a row with x=1..5 walkable, x=6 blocked and no
    /// forced neighbors, cells 1 to 6 all get E = (6, y).
    /// </summary>
    public static void PreProcessGrid(IGridMap map)
    {
        gridMap = (GridMap)map;
        jp = new GridCell[PathUtil.width][][];
        for (int x = 0; x < PathUtil.width; x++)
        {
            jp[x] = new GridCell[PathUtil.height][];
            for (int y = 0; y < PathUtil.height; y++)
            {
                jp[x][y] = new GridCell[4];
            }
        }

        //check east
        for (int y = 0; y < PathUtil.height; y++)
        {
            for (int x = 0; x < PathUtil.width; x++)
            {
                if (gridMap.gridArrayXY[x][y].weight != GridCell.MaxValue)
                {
                    GridCell jumpPoint = JumpStraight(gridMap.gridArrayXY[x][y], 1, 0);
                    if (jumpPoint == null)
                        break;
                    for (; x <= jumpPoint.x; x++)
                    {
                        jp[x][y][(int)Direction.E] = jumpPoint;
                    }
                    // After the inner loop x is jumpPoint.x + 1; stepping back lets the outer x++
                    // land there, so the next run starts right after the stop cell.
                    x--;
                }
            }
        }

        //check west
        for (int y = 0; y < PathUtil.height; y++)
        {
            for (int x = PathUtil.width - 1; x >= 0; x--)
            {
                if (gridMap.gridArrayXY[x][y].weight != GridCell.MaxValue)
                {
                    GridCell jumpPoint = JumpStraight(gridMap.gridArrayXY[x][y], -1, 0);
                    if (jumpPoint == null)
                        break;
                    for (; x >= jumpPoint.x; x--)
                    {
                        jp[x][y][(int)Direction.W] = jumpPoint;
                    }
                    x++;
                }
            }
        }

        //check north
        for (int x = 0; x < PathUtil.width; x++)
        {
            for (int y = 0; y < PathUtil.height; y++)
            {
                if (gridMap.gridArrayXY[x][y].weight != GridCell.MaxValue)
                {
                    GridCell jumpPoint = JumpStraight(gridMap.gridArrayXY[x][y], 0, 1);
                    if (jumpPoint == null)
                        break;
                    for (; y <= jumpPoint.y; y++)
                    {
                        // Scans toward increasing y are stored under Direction.S and scans toward
                        // decreasing y under Direction.N. GetStraightJP reads the slots with the
                        // same pairing, so the two must change together.
                        jp[x][y][(int)Direction.S] = jumpPoint;
                    }
                    y--;
                }
            }
        }

        //check south
        for (int x = 0; x < PathUtil.width; x++)
        {
            for (int y = PathUtil.height - 1; y >= 0; y--)
            {
                if (gridMap.gridArrayXY[x][y].weight != GridCell.MaxValue)
                {
                    GridCell jumpPoint = JumpStraight(gridMap.gridArrayXY[x][y], 0, -1);
                    if (jumpPoint == null)
                        break;
                    for (; y >= jumpPoint.y; y--)
                    {
                        jp[x][y][(int)Direction.N] = jumpPoint;
                    }
                    y++;
                }
            }
        }
    }

    /// <summary>
    /// Steps one cell per call along a row or column. It returns the current cell when it has a
    /// forced neighbor, meaning a side cell is blocked while the cell diagonally ahead on that side
    /// is open. Otherwise it returns the first blocked cell ahead.
    /// </summary>
    static GridCell JumpStraight(GridCell cell, int dx, int dy)
    {
        if (dx != 0)
        {   // moving horizontally
            if ((gridMap.gridArrayXY[cell.x + dx][cell.y + 1].weight != GridCell.MaxValue &&
                gridMap.gridArrayXY[cell.x][cell.y + 1].weight == GridCell.MaxValue) ||
                (gridMap.gridArrayXY[cell.x + dx][cell.y - 1].weight != GridCell.MaxValue &&
                gridMap.gridArrayXY[cell.x][cell.y - 1].weight == GridCell.MaxValue))
                return cell;
        }
        else
        {
            if ((gridMap.gridArrayXY[cell.x + 1][cell.y + dy].weight != GridCell.MaxValue &&
                gridMap.gridArrayXY[cell.x + 1][cell.y].weight == GridCell.MaxValue) ||
                (gridMap.gridArrayXY[cell.x - 1][cell.y + dy].weight != GridCell.MaxValue &&
                gridMap.gridArrayXY[cell.x - 1][cell.y].weight == GridCell.MaxValue))
                return cell;
        }

        if (!IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y + dy]))
            return gridMap.gridArrayXY[cell.x + dx][cell.y + dy];
        else
            return JumpStraight(gridMap.gridArrayXY[cell.x + dx][cell.y + dy], dx, dy);
    }

    /// <summary>
    /// Looks up the stored stop cell for a scan starting at cell. It substitutes the target when
    /// the target lies on the same line, at or past cell and before the stop cell, which means no
    /// wall separates them. For example, scanning east from (3,5) with stored (9,5) blocked and the
    /// target at (7,5) returns the target.
    /// </summary>
    static GridCell GetStraightJP(GridCell cell, int dx, int dy)
    {
        PathUtil.StraightScanWatch.Start();
        PathUtil.scanedNodeStraight++;
        GridCell retJ;
        if (dx == -1)
        {
            retJ = jp[cell.x][cell.y][(int)Direction.W];

            if (targetCell.y == cell.y && targetCell.x <= cell.x && (retJ == null || targetCell.x > retJ.x))
                retJ = targetCell;
        }
        else if (dx == 1)
        {
            retJ = jp[cell.x][cell.y][(int)Direction.E];

            if (targetCell.y == cell.y && targetCell.x >= cell.x && (retJ == null || targetCell.x < retJ.x))
                retJ = targetCell;
        }
        else if (dy == -1)
        {
            retJ = jp[cell.x][cell.y][(int)Direction.N];

            if (targetCell.x == cell.x && targetCell.y <= cell.y && (retJ == null || targetCell.y > retJ.y))
                retJ = targetCell;
        }
        else
        {
            retJ = jp[cell.x][cell.y][(int)Direction.S];
            if (targetCell.x == cell.x && targetCell.y >= cell.y && (retJ == null || targetCell.y < retJ.y))
                retJ = targetCell;
        }
        PathUtil.StraightScanWatch.Stop();

        // A scan that stops on a blocked cell found nothing usable, so with no target on the line
        // the blocked (9,5) from the example becomes null.
        if (retJ != null && retJ.weight == GridCell.MaxValue)
            return null;

        return retJ;
    } 
}
