/*
 * Runs a weighted jump point search over a grid whose cells carry traversal weights; any cell
 * whose weight equals INFINITY counts as a wall. FindPath drives an A* loop over PathUtil's
 * priority queue, g-scores, parents and open/closed flags, and can pause between expansions. For
 * each expanded cell, IdentifySuccessor prunes the neighbors with GetPrunedNeighbor, then scans
 * from each one with Jump. Jump recurses cell by cell until it reaches the target, finds a cell
 * that must become a jump point, or runs into a wall or the map edge. At every cell Jump picks one
 * of two tests: the uniform forced-neighbor test when the surrounding weights all match the cell's
 * own weight, or weighted pruning built on dist and BestPath when they don't. The map, the target
 * and the successor list are static, so only one search can run at a time, and FindPath must set
 * them before the other methods read them.
 */
using System.Collections.Generic;
using System.Collections;

using System.Diagnostics;
using System;

/// <summary>
/// Search state lives in static fields shared by every call. This class is therefore not reentrant:
/// starting a second FindPath overwrites the map and target of a search that is still running.
/// </summary>
public class JPS2011W
{
    /// <summary>
    /// Any cell with this weight is unwalkable. The pruning code also uses INFINITY as the cost of
    /// "no route". It checks for INFINITY before adding costs, so a missing leg marks the whole sum
    /// as impossible.
    /// </summary>
    private const float INFINITY = GridCell.MaxValue;
    /// <summary>
    /// An approximation of the square root of 2. dist and BestPath multiply diagonal step costs by
    /// it.
    /// </summary>
    private const float SQRT2 = 1.41421f;
    /// <summary>
    /// FindPath sets this but only uses it to seed the search.
    /// </summary>
    private static GridCell startCell = null;
    /// <summary>
    /// FindPath sets this. Jump, IdentifySuccessor and the main loop compare cells against it to
    /// stop early.
    /// </summary>
    private static GridCell targetCell = null;
    /// <summary>
    /// FindPath stores the map here after casting it. Every lookup reads gridArrayXY[x][y], so the
    /// outer index is x.
    /// </summary>
    private static GridMap gridMap;
    private static int infinityBreaker = 0;
    /// <summary>
    /// Overwritten from the weight argument on every FindPath call.
    /// </summary>
    private static float w = 2f; //-1 UCS, 1 A*, 2<= Weighed
    /// <summary>
    /// successor can't be more then 8
    /// </summary>
    private static List<GridCell> successors = new List<GridCell>();
    /// <summary>
    /// A coroutine: nothing is searched until the caller enumerates it, and the search finishes
    /// only once MoveNext returns false. The enumerator yields only pause objects. The outcome goes
    /// to PathUtil.result: either (true, total weight, path) or (false, 0, null).
    /// </summary>
    public static IEnumerator FindPath(IGridMap GridMap, (int, int) start, (int, int) target, bool diagonalMoveAlowed = false, float weight = 2f)
    {
        // myWatch accumulates time spent in GetPrunedNeighbor. It is reset only here, so its value
        // covers one whole search.
        myWatch.Reset();
        w = weight;
        infinityBreaker = 0;
        // If the map passed in is not a GridMap, this cast throws InvalidCastException.
        gridMap = (GridMap)GridMap;
        // Tuples are read as (x, y). Coordinates outside the grid throw here, before any search
        // work is done.
        startCell = gridMap.gridArrayXY[start.Item1][start.Item2];
        targetCell = gridMap.gridArrayXY[target.Item1][target.Item2];
        // Seeds the start cell with g = 0 and f = heuristic distance to the target. FindPath does
        // not clear PathUtil's queue, scores or flags; it only seeds the start.
        PathUtil.SetGScore(startCell.x, startCell.y, 0);
        PathUtil.fScore.Enqueue(startCell, PathUtil.HursticDistance(startCell, targetCell));
        // The open flag mirrors queue membership. The relaxation step reads it to choose between
        // Enqueue and UpdatePriority, so the flag must stay in sync with the queue.
        PathUtil.SetOpen(startCell.x, startCell.y, true);
        // The loop ends either on reaching the target or when the queue runs dry. A dry queue
        // means no path exists.
        while (PathUtil.fScore.Count != 0) //exit condition
        {
            // The total timer is paused while the coroutine waits, so pause time is excluded. It
            // restarts after the wait.
            PathUtil.totalWatch.Stop();
            // Records the largest queue size seen, as a statistic.
            if (PathUtil.fScore.Count > PathUtil.maxOpenListLength)
            {
                PathUtil.maxOpenListLength = PathUtil.fScore.Count;
            }
            // StepDelay 0 runs with no pause. -1 waits for a manual go-ahead. Any other value
            // yields stepDelayWait once per expansion.
            if (PathUtil.StepDelay != 0)
            {
                PathUtil.StepDone();
                if (PathUtil.StepDelay == -1)
                {
                    // Yields every frame until something outside this loop sets Go2NextStep.
                    while (!PathUtil.Go2NextStep)
                    {
                        yield return PathUtil.manualDelayChecker;
                    }
                    // StepDelay may change while waiting. The go-ahead flag is consumed only if
                    // manual mode is still on, so a switch to another mode during the wait leaves
                    // the flag as it is.
                    if (PathUtil.StepDelay == -1) //double check after while loop
                    {
                        PathUtil.Go2NextStep = false;
                    }
                }
                else
                {
                    yield return PathUtil.stepDelayWait;
                }
            }
            PathUtil.totalWatch.Start();
            PathUtil.ExpandWatch.Start();
            // Takes the cell with the lowest f. Its open flag is cleared so that any later
            // improvement re-enqueues it rather than calling UpdatePriority on a cell the queue no
            // longer holds.
            GridCell currentCell = PathUtil.fScore.Dequeue();
            PathUtil.SetOpen(currentCell.x, currentCell.y, false);
            PathUtil.expandedNode++;
            // The goal test runs when a cell is popped, not when it is generated. The path is
            // therefore built from the target's g-score as it stood when it left the queue.
            if (currentCell.IsEquals(targetCell)) //exit condition
            {
                PathUtil.totalWatch.Stop();
                PathUtil.ExpandWatch.Stop();
                (float totalWeight, List<IGridCell> solution) Solution = PathUtil.ReconstructPath(currentCell, gridMap);
                PathUtil.result = (true, Solution.totalWeight, Solution.solution);
                yield break;
            }
            // IdentifySuccessor filters out closed cells. Closing the current cell here keeps it
            // from being offered again as a jump point.
            PathUtil.SetClose(currentCell.x, currentCell.y);
            // ExpandWatch is paused around successor identification. Its time therefore excludes
            // the scanning and pruning that ScanWatch and the other timers measure.
            PathUtil.ExpandWatch.Stop();
            List<GridCell> sucessors = IdentifySuccessor(currentCell);
            PathUtil.ExpandWatch.Start();
            foreach (var successor in sucessors)
            {
                PathUtil.expandedNeighborNode++;
                // A successor can be a jump point several cells away. GetWeightedDistance supplies
                // the cost of that whole segment, not of a single step.
                float tentativeDistance = PathUtil.GetWeightedDistance(currentCell, successor, gridMap);
                float tentativeGScore = PathUtil.GetGScore(currentCell.x, currentCell.y) + tentativeDistance;
                // The comparison is strictly less-than, so a route of equal cost keeps the parent
                // set first.
                if (tentativeGScore < PathUtil.GetGScore(successor.x, successor.y))
                {
                    PathUtil.SetGScore(successor.x, successor.y, tentativeGScore);
                    PathUtil.SetParent(successor.x, successor.y, currentCell);
                    if (!PathUtil.IsOpen(successor.x, successor.y))
                    {
                        PathUtil.fScore.Enqueue(successor, tentativeGScore + PathUtil.HursticDistance(successor, targetCell));
                        PathUtil.SetOpen(successor.x, successor.y, true);
                    }
                    else
                    {
                        PathUtil.fScore.UpdatePriority(successor, tentativeGScore + PathUtil.HursticDistance(successor, targetCell));
                    }
                }
            }
            PathUtil.ExpandWatch.Stop();
        }
        // Reached only when the open queue empties without popping the target.
        PathUtil.result = (false, 0, null);
    }
    /// <summary>
    /// Finds the successors of an expanded cell. It takes the direction the cell was reached from
    /// and uses the cell one step back along it as the pruning parent. It then jumps from each
    /// surviving neighbor. Example: if GetDxDy gives (1,1) for a cell at (5,5), then (4,4) is the
    /// parent passed to GetPrunedNeighbor.
    /// </summary>
    private static List<GridCell> IdentifySuccessor(GridCell cell)
    {
        successors.Clear();
        GridCell parentCell = null;
        // The start cell has no parent. It keeps direction (0,0) and a null pruning parent, which
        // makes GetPrunedNeighbor return every walkable neighbor.
        if (PathUtil.GetParent(cell.x, cell.y) != null)
        {
            parentCell = PathUtil.GetParent(cell.x, cell.y);
        }
        (int dx, int dy) dXdY = parentCell == null ? (0, 0) : PathUtil.GetDxDy(parentCell, cell);
        // If the cell one step back lies outside the map, a null parent is passed too, so no
        // neighbors are pruned for this cell.
        List<GridCell> neighbors = GetPrunedNeighbor(parentCell == null || !IsInsideMap(cell.x - dXdY.dx, cell.y - dXdY.dy) ? null : gridMap.gridArrayXY[cell.x - dXdY.dx][cell.y - dXdY.dy], cell, dXdY.dx, dXdY.dy);
        foreach (var neighbor in neighbors)
        {
            // Each scan direction is recomputed from the cell to that neighbor. Up to 8 scans can
            // therefore start from one cell.
            dXdY = PathUtil.GetDxDy(cell, neighbor);
            PathUtil.ScanWatch.Start();
            GridCell jump = Jump(cell, neighbor, dXdY.dx, dXdY.dy);
            PathUtil.ScanWatch.Stop();
            // A null result means the scan hit a wall or the map edge. Jump points that are
            // already closed are dropped.
            if (jump != null && !PathUtil.IsClose(jump.x, jump.y))
            {
                successors.Add(jump);
            }
            // Once a neighbor is the target, the remaining neighbors are not scanned. Jump returns
            // the target at once, so the target is already in the list unless it is closed.
            if (targetCell.IsEquals(neighbor)) //optimization
            {
                return successors;
            }
        }
        return successors;
    }
    #region Main Code
    /// <summary>
    /// Scans from cell along (dx, dy). It returns the first cell that must become a jump point, or
    /// null when the scan leaves the map or meets a wall. parentCell is the cell the scan stepped
    /// from. checkAll selects the uniformity test: true compares all 8 neighbors, false compares
    /// only the neighbors this step has just brought into view.
    /// </summary>
    static GridCell Jump(GridCell parentCell, GridCell cell, int dx, int dy, bool checkAll = true)
    {
        PathUtil.scanedNodeDiagonal++; //Benchmark
        if (targetCell.IsEquals(cell))
        {
            return cell;
        }
        bool allNeighborHasSameWeight; //Save work!!
        // Diagonal step: both components are non-zero.
        if (dx != 0 && dy != 0)
        {
            // If the scan passed through a uniform cell one step ago, only the five newly adjacent
            // cells need comparing.
            allNeighborHasSameWeight = checkAll ?
                AllNeighborHasSameWeight(cell)
                : (AllNewDiagonalNeighborHasSameWeight(cell, dx, dy));
            if (allNeighborHasSameWeight)
            {
                //if Uniform
                PathUtil.scanedNodeUniform++; //Benchmark
                PathUtil.weigtedWatch.Stop();
                PathUtil.uniformWatch.Start();
                // Classic diagonal forced-neighbor test: a cell beside and behind is a wall while
                // the cell diagonally past it is open. Example: moving (1,1) at (4,4), a wall at
                // (3,4) with (3,5) open makes (4,4) a jump point.
                if (IsInsideMap(cell.x - dx, cell.y + dy) && (gridMap.gridArrayXY[cell.x - dx][cell.y + dy].weight != INFINITY) && (gridMap.gridArrayXY[cell.x - dx][cell.y].weight == INFINITY)
                    || (IsInsideMap(cell.x + dx, cell.y - dy)) && (gridMap.gridArrayXY[cell.x + dx][cell.y - dy].weight != INFINITY) && (gridMap.gridArrayXY[cell.x][cell.y - dy].weight == INFINITY))
                {
                    PathUtil.uniformWatch.Stop();
                    return cell;
                }
                // A diagonal cell is also a jump point if a straight scan along either component
                // finds one. Only the truth of that result is used; the diagonal cell itself is
                // returned. These straight scans start on a same-weight neighbor of a uniform
                // cell, so they check only the cells ahead (checkAll false).
                if (IsInsideMap(cell.x + dx, cell.y) && IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y]) && Jump(cell, gridMap.gridArrayXY[cell.x + dx][cell.y], dx, 0, false) != null
                    || (IsInsideMap(cell.x, cell.y + dy) && IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + dy]) && Jump(cell, gridMap.gridArrayXY[cell.x][cell.y + dy], 0, dy, false) != null))
                {
                    PathUtil.uniformWatch.Stop();
                    return cell;
                }
            }
            else
            {//Weighted
                PathUtil.scanedNodeWeighted++; //Benchmark
                PathUtil.uniformWatch.Stop();
                PathUtil.weigtedWatch.Start();
                // Weighted case: the neighbors are pruned by cost, using the previous scan cell as
                // the parent.
                List<GridCell> neighbor = GetPrunedNeighbor(parentCell, cell, dx, dy);
                for (int i = 0; i < neighbor.Count; i++)
                {
                    // Any kept neighbor sharing a row or column with the parent is one of the two
                    // side cells, so it is forced. Example: parent (3,3), cell (4,4), kept
                    // neighbor (3,5) has x equal to 3.
                    if (neighbor[i].x == parentCell.x || neighbor[i].y == parentCell.y)
                    {
                        PathUtil.weigtedWatch.Stop();
                        return cell;
                    }
                }
                // Straight sub-scans go only into straight neighbors that survived pruning. They
                // use the full 8-cell uniformity check by default.
                if ((IsInsideMap(cell.x + dx, cell.y) && neighbor.Contains(gridMap.gridArrayXY[cell.x + dx][cell.y]) && Jump(cell, gridMap.gridArrayXY[cell.x + dx][cell.y], dx, 0) != null)
                    || (IsInsideMap(cell.x, cell.y + dy) && neighbor.Contains(gridMap.gridArrayXY[cell.x][cell.y + dy]) && Jump(cell, gridMap.gridArrayXY[cell.x][cell.y + dy], 0, dy) != null))
                {
                    PathUtil.weigtedWatch.Stop();
                    return cell;
                }
            }
        }
        else // straight only
        {
            // Straight step: exactly one component is non-zero, or both are zero.
            allNeighborHasSameWeight = checkAll ?
                AllNeighborHasSameWeight(cell) : NewStraightNeighborHasSameWeight(cell, dx, dy); //Save work!!
            if (allNeighborHasSameWeight)
            { //Uniform
                PathUtil.scanedNodeUniform++; //Benchmark
                PathUtil.uniformWatch.Start();
                PathUtil.weigtedWatch.Stop();
                // Horizontal move: a side cell is a wall while the cell diagonally ahead of it is
                // open. Example: moving dx = 1 at (4,4), a wall at (4,5) with (5,5) open forces a
                // stop.
                if (dx != 0)
                {
                    if (IsInsideMap(cell.x + dx, cell.y + 1) && (gridMap.gridArrayXY[cell.x + dx][cell.y + 1].weight != INFINITY) && (gridMap.gridArrayXY[cell.x][cell.y + 1].weight == INFINITY)
                        || (IsInsideMap(cell.x + dx, cell.y - 1)) && (gridMap.gridArrayXY[cell.x + dx][cell.y - 1].weight != INFINITY) && (gridMap.gridArrayXY[cell.x][cell.y - 1].weight == INFINITY))
                    {
                        PathUtil.uniformWatch.Stop();
                        return cell; //Forced
                    }
                }
                else
                {
                    // Vertical move, the same test with the axes swapped.
                    if (IsInsideMap(cell.x + 1, cell.y + dy) && (gridMap.gridArrayXY[cell.x + 1][cell.y + dy].weight != INFINITY) && (gridMap.gridArrayXY[cell.x + 1][cell.y].weight == INFINITY)
                        || (IsInsideMap(cell.x - 1, cell.y + dy)) && (gridMap.gridArrayXY[cell.x - 1][cell.y + dy].weight != INFINITY) && (gridMap.gridArrayXY[cell.x - 1][cell.y].weight == INFINITY))
                    {
                        PathUtil.uniformWatch.Stop();
                        return cell; //Forced
                    }
                }
            }
            else
            {//Weighted
                PathUtil.scanedNodeWeighted++; //Benchmark
                PathUtil.uniformWatch.Stop();
                PathUtil.weigtedWatch.Start();
                // When moving straight, the only natural neighbor is the cell ahead. More than one
                // kept neighbor means at least one side cell was kept, so this cell is a jump
                // point.
                List<GridCell> neighbor = GetPrunedNeighbor(parentCell, cell, dx, dy);
                if (neighbor.Count > 1)
                {
                    PathUtil.weigtedWatch.Stop();
                    return cell;
                }
                if (dx != 0)
                {
                    // The cell ahead is off the map. With nothing kept, the scan ends with null.
                    // With exactly one kept neighbor, that neighbor must be a side cell, so this
                    // cell is a jump point.
                    if (!IsInsideMap(cell.x + dx, cell.y))
                    {
                        PathUtil.weigtedWatch.Stop();
                        if (neighbor.Count == 0)
                            return null;
                        return cell;
                    }
                    GridCell nextCell = gridMap.gridArrayXY[cell.x + dx][cell.y];
                    for (int i = 0; i < neighbor.Count; i++)
                    {
                        // A single kept neighbor that is not the cell ahead is a side cell, so
                        // this cell is a jump point.
                        if (neighbor[i] != nextCell)
                        {
                            PathUtil.weigtedWatch.Stop();
                            return cell;
                        }
                    }
                }
                else
                {
                    if (!IsInsideMap(cell.x, cell.y + dy))
                    {
                        PathUtil.weigtedWatch.Stop();
                        if (neighbor.Count == 0)
                            return null;
                        return cell;
                    }
                    GridCell nextCell = gridMap.gridArrayXY[cell.x][cell.y + dy];
                    for (int i = 0; i < neighbor.Count; i++)
                    {
                        if (neighbor[i] != nextCell)
                        {
                            PathUtil.weigtedWatch.Stop();
                            return cell;
                        }
                    }
                }
            }
        }
        // The scan continues only onto a walkable cell inside the map. If this cell was uniform,
        // the next cell carries the same weight and shares most of its neighbors with this one, so
        // checkAll becomes false. After a weighted cell it is true again. Each step of a scan adds
        // one call frame. When pruning kept nothing, the scan still continues here if the next
        // cell is walkable.
        if (IsInsideMap(cell.x + dx, cell.y + dy) && (gridMap.gridArrayXY[cell.x + dx][cell.y + dy].weight != INFINITY))
        {
            return Jump(cell, gridMap.gridArrayXY[cell.x + dx][cell.y + dy], dx, dy, !allNeighborHasSameWeight);
        }
        else
        {
            return null;
        }
    }
    #endregion
    #region Benchmark
    /// <summary>
    /// True when every neighbor inside the map that is not a wall has exactly the cell's own
    /// weight. Walls and off-map cells are ignored. Example: cell weight 1 with neighbors 1, 1 and
    /// a wall gives true; a single neighbor of weight 1.5 gives false.
    /// </summary>
    private static bool AllNeighborHasSameWeight(GridCell cell)
    {
        if (IsInsideMap(cell.x + 1, cell.y + 1) && (gridMap.gridArrayXY[cell.x + 1][cell.y + 1].weight != INFINITY) && (gridMap.gridArrayXY[cell.x + 1][cell.y + 1].weight != cell.weight))
        {
            return false;
        }
        if (IsInsideMap(cell.x - 1, cell.y + 1) && (gridMap.gridArrayXY[cell.x - 1][cell.y + 1].weight != INFINITY) && (gridMap.gridArrayXY[cell.x - 1][cell.y + 1].weight != cell.weight))
        {
            return false;
        }
        if (IsInsideMap(cell.x - 1, cell.y - 1) && (gridMap.gridArrayXY[cell.x - 1][cell.y - 1].weight != INFINITY) && (gridMap.gridArrayXY[cell.x - 1][cell.y - 1].weight != cell.weight))
        {
            return false;
        }
        if (IsInsideMap(cell.x + 1, cell.y - 1) && (gridMap.gridArrayXY[cell.x + 1][cell.y - 1].weight != INFINITY) && (gridMap.gridArrayXY[cell.x + 1][cell.y - 1].weight != cell.weight))
        {
            return false;
        }
        if (IsInsideMap(cell.x + 1, cell.y) && (gridMap.gridArrayXY[cell.x + 1][cell.y].weight != INFINITY) && (gridMap.gridArrayXY[cell.x + 1][cell.y].weight != cell.weight))
        {
            return false;
        }
        if (IsInsideMap(cell.x, cell.y + 1) && (gridMap.gridArrayXY[cell.x][cell.y + 1].weight != INFINITY) && (gridMap.gridArrayXY[cell.x][cell.y + 1].weight != cell.weight))
        {
            return false;
        }
        if (IsInsideMap(cell.x - 1, cell.y) && (gridMap.gridArrayXY[cell.x - 1][cell.y].weight != INFINITY) && (gridMap.gridArrayXY[cell.x - 1][cell.y].weight != cell.weight))
        {
            return false;
        }
        if (IsInsideMap(cell.x, cell.y - 1) && (gridMap.gridArrayXY[cell.x][cell.y - 1].weight != INFINITY) && (gridMap.gridArrayXY[cell.x][cell.y - 1].weight != cell.weight))
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// The five cells that became adjacent after a diagonal step: the cell ahead, both straight
    /// cells ahead, and the two far side cells. Walls and off-map cells are ignored, as in
    /// AllNeighborHasSameWeight.
    /// </summary>
    private static bool AllNewDiagonalNeighborHasSameWeight(GridCell cell, int dx, int dy)
    {
        if (IsInsideMap(cell.x + dx, cell.y + dy) && (gridMap.gridArrayXY[cell.x + dx][cell.y + dy].weight != INFINITY) && (gridMap.gridArrayXY[cell.x + dx][cell.y + dy].weight != cell.weight))
        {
            return false;
        }
        if (IsInsideMap(cell.x + dx, cell.y) && (gridMap.gridArrayXY[cell.x + dx][cell.y].weight != INFINITY) && (gridMap.gridArrayXY[cell.x + dx][cell.y].weight != cell.weight))
        {
            return false;
        }
        if (IsInsideMap(cell.x, cell.y + dy) && (gridMap.gridArrayXY[cell.x][cell.y + dy].weight != INFINITY) && (gridMap.gridArrayXY[cell.x][cell.y + dy].weight != cell.weight))
        {
            return false;
        }
        if (IsInsideMap(cell.x - dx, cell.y + dy) && (gridMap.gridArrayXY[cell.x - dx][cell.y + dy].weight != INFINITY) && (gridMap.gridArrayXY[cell.x - dx][cell.y + dy].weight != cell.weight))
        {
            return false;
        }
        if (IsInsideMap(cell.x + dx, cell.y - dy) && (gridMap.gridArrayXY[cell.x + dx][cell.y - dy].weight != INFINITY) && (gridMap.gridArrayXY[cell.x + dx][cell.y - dy].weight != cell.weight))
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// The three cells ahead after a straight step: the one straight ahead and its two diagonal
    /// partners.
    /// </summary>
    private static bool NewStraightNeighborHasSameWeight(GridCell cell, int dx, int dy)
    {
        if (dx != 0)
        {
            if (IsInsideMap(cell.x + dx, cell.y) && (gridMap.gridArrayXY[cell.x + dx][cell.y].weight != INFINITY) && (gridMap.gridArrayXY[cell.x + dx][cell.y].weight != cell.weight))
            {
                return false;
            }
            if (IsInsideMap(cell.x + dx, cell.y - 1) && (gridMap.gridArrayXY[cell.x + dx][cell.y - 1].weight != INFINITY) && (gridMap.gridArrayXY[cell.x + dx][cell.y - 1].weight != cell.weight))
            {
                return false;
            }
            if (IsInsideMap(cell.x + dx, cell.y + 1) && (gridMap.gridArrayXY[cell.x + dx][cell.y + 1].weight != INFINITY) && (gridMap.gridArrayXY[cell.x + dx][cell.y + 1].weight != cell.weight))
            {
                return false;
            }
        }
        else
        {
            if (IsInsideMap(cell.x, cell.y + dy) && (gridMap.gridArrayXY[cell.x][cell.y + dy].weight != INFINITY) && (gridMap.gridArrayXY[cell.x][cell.y + dy].weight != cell.weight))
            {
                return false;
            }
            if (IsInsideMap(cell.x + 1, cell.y + dy) && (gridMap.gridArrayXY[cell.x + 1][cell.y + dy].weight != INFINITY) && (gridMap.gridArrayXY[cell.x + 1][cell.y + dy].weight != cell.weight))
            {
                return false;
            }
            if (IsInsideMap(cell.x - 1, cell.y + dy) && (gridMap.gridArrayXY[cell.x - 1][cell.y + dy].weight != INFINITY) && (gridMap.gridArrayXY[cell.x - 1][cell.y + dy].weight != cell.weight))
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Timer for GetPrunedNeighbor only. It is started and stopped on every call, and FindPath
    /// resets it.
    /// </summary>
    private static Stopwatch myWatch = new Stopwatch();
    #endregion
    //Pruning + Weighted Pruning
    public static List<GridCell> GetPrunedNeighbor(GridCell parentCell, GridCell cell, int dx, int dy)
    {
        // Returns the neighbors a scan should keep. The parent is the cell one step behind, and
        // (dx, dy) is the step from the parent to the cell. A neighbor is kept only when reaching
        // it through the cell costs no more than the alternative routes from the parent listed
        // below. Costs come from dist and BestPath.
        myWatch.Start();
        List<GridCell> ret;
        // With no parent, every walkable neighbor is returned in a fixed order: the four straight
        // cells, then the four diagonals.
        if (parentCell == null)
        {
            ret = new List<GridCell>(8);
            if (IsInsideMap(cell.x + 1, cell.y) && IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y])) //Right
            {
                ret.Add(gridMap.gridArrayXY[cell.x + 1][cell.y]);
            }
            if (IsInsideMap(cell.x - 1, cell.y) && IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y])) //Left
            {
                ret.Add(gridMap.gridArrayXY[cell.x - 1][cell.y]);
            }
            if (IsInsideMap(cell.x, cell.y + 1) && IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + 1])) //Up
            {
                ret.Add(gridMap.gridArrayXY[cell.x][cell.y + 1]);
            }
            if (IsInsideMap(cell.x, cell.y - 1) && IsWalkable(gridMap.gridArrayXY[cell.x][cell.y - 1])) //Dowm
            {
                ret.Add(gridMap.gridArrayXY[cell.x][cell.y - 1]);
            }
            if (IsInsideMap(cell.x + 1, cell.y + 1) && IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y + 1]))//UR
            {
                ret.Add(gridMap.gridArrayXY[cell.x + 1][cell.y + 1]);
            }
            if (IsInsideMap(cell.x - 1, cell.y - 1) && IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y - 1]))//DL
            {
                ret.Add(gridMap.gridArrayXY[cell.x - 1][cell.y - 1]);
            }
            if (IsInsideMap(cell.x + 1, cell.y - 1) && IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y - 1])) //DR
            {
                ret.Add(gridMap.gridArrayXY[cell.x + 1][cell.y - 1]);
            }
            if (IsInsideMap(cell.x - 1, cell.y + 1) && IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y + 1])) //uL
            {
                ret.Add(gridMap.gridArrayXY[cell.x - 1][cell.y + 1]);
            }
        }
        else if (dx != 0 && dy != 0) //Diagonal
        {
            // Diagonal case. The parent P is (x-dx, y-dy). Each candidate is compared against
            // routes from P that reach it without stepping on the cell. Ties keep the candidate,
            // because these comparisons use less-than-or-equal.
            ret = new List<GridCell>(3);

            #region Weighted
            // LU_prev is the cheapest link between (x-dx, y) and (x, y+dy). DRdiag_prev links (x,
            // y-dy) and (x+dx, y). DLdiag_prev links the two straight neighbors ahead, (x, y+dy)
            // and (x+dx, y). Each is INFINITY if either end is blocked.
            float LU_prev = BestPath(cell.x - dx, cell.y, cell.x, cell.y + dy);
            float DRdiag_prev = BestPath(cell.x, cell.y - dy, cell.x + dx, cell.y);
            float DLdiag_prev = BestPath(cell.x, cell.y + dy, cell.x + dx, cell.y);
            // Step costs from P to the two cells that flank the cell, and from P to the cell
            // itself.
            float parentDistNe = dist(parentCell, gridMap.gridArrayXY[cell.x - dx][cell.y]);
            float parentDistE = dist(parentCell, gridMap.gridArrayXY[cell.x][cell.y - dy]);
            float parentDistDiag = dist(parentCell, cell);
            float fail_LD = INFINITY;
            float fail_RU = INFINITY;
            // fail_RU is the route P to (x, y-dy) to (x+dx, y) to (x, y+dy). It is computed only
            // when both linking legs exist.
            if (DRdiag_prev != INFINITY && DLdiag_prev != INFINITY)
            {
                fail_RU = dist(parentCell, gridMap.gridArrayXY[cell.x][cell.y - dy]) + DRdiag_prev + DLdiag_prev;
            }
            // fail_LD is the route P to (x-dx, y) to (x, y+dy) to (x+dx, y). It ends at the
            // right-hand straight neighbor.
            if (LU_prev != INFINITY && DLdiag_prev != INFINITY)
            {
                fail_LD = dist(parentCell, gridMap.gridArrayXY[cell.x - dx][cell.y]) + LU_prev + DLdiag_prev;
            }
            // via_LU reaches (x, y+dy) from P through (x-dx, y). via_DRDiag reaches (x+dx, y) from
            // P through (x, y-dy).
            float via_LU = INFINITY;
            if (LU_prev != INFINITY)
            {
                via_LU = dist(parentCell, gridMap.gridArrayXY[cell.x - dx][cell.y]) + LU_prev;
            }
            float via_DRDiag = INFINITY;
            if (DRdiag_prev != INFINITY)
            {
                via_DRDiag = dist(parentCell, gridMap.gridArrayXY[cell.x][cell.y - dy]) + DRdiag_prev;
            }
            // The best known cost to (x, y+dy): through the cell if kept, otherwise the cheaper
            // alternative. It stays INFINITY if that cell is a wall or off the map. The far-side
            // and diagonal-ahead checks below read it, so the straight cells must be evaluated
            // first.
            float jumpWeightNe = INFINITY;
            if (IsInsideMap(cell.x, cell.y + dy) && IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + dy]))//Top
            {
                float stepDistNe = parentDistDiag + dist(cell, gridMap.gridArrayXY[cell.x][cell.y + dy]);
                // Example: if the route through the cell costs 4 and via_LU also costs 4, the top
                // neighbor is kept, because ties favor the cell.
                if (stepDistNe <= fail_RU && stepDistNe <= via_LU)
                {
                    jumpWeightNe = stepDistNe;
                    ret.Add(gridMap.gridArrayXY[cell.x][cell.y + dy]);
                }
                else
                {
                    jumpWeightNe = Math.Min(fail_RU, via_LU);
                }
            }
            // The best known cost to (x+dx, y), computed the same way as jumpWeightNe and read by
            // the later checks.
            float jumpWeightWe = INFINITY;
            if (IsInsideMap(cell.x + dx, cell.y) && IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y]))//Right
            {
                float stepDistWe = parentDistDiag + dist(cell, gridMap.gridArrayXY[cell.x + dx][cell.y]);
                if (stepDistWe <= fail_LD && stepDistWe <= via_DRDiag)
                {
                    jumpWeightWe = stepDistWe;
                    ret.Add(gridMap.gridArrayXY[cell.x + dx][cell.y]);
                }
                else
                {
                    jumpWeightWe = Math.Min(fail_LD, via_DRDiag);
                }
            }
            if (IsInsideMap(cell.x - dx, cell.y + dy) && IsWalkable(gridMap.gridArrayXY[cell.x - dx][cell.y + dy]))//</
            {
                // The far-side cell (x-dx, y+dy) is kept only if the route through the cell is no
                // dearer than going via the top neighbor or via P to (x-dx, y) and then up.
                float costDistWest_LU_D = parentDistDiag + dist(cell, gridMap.gridArrayXY[cell.x - dx][cell.y + dy]);
                float costDistNorth_LU_D = jumpWeightNe == INFINITY ? INFINITY
                    : jumpWeightNe + dist(gridMap.gridArrayXY[cell.x][cell.y + dy], gridMap.gridArrayXY[cell.x - dx][cell.y + dy]);
                float costDistWest_LU_Forced = parentDistNe == INFINITY ? INFINITY
                    : (parentDistNe + dist(gridMap.gridArrayXY[cell.x - dx][cell.y], gridMap.gridArrayXY[cell.x - dx][cell.y + dy]));
                if (costDistWest_LU_D <= costDistWest_LU_Forced && costDistWest_LU_D <= costDistNorth_LU_D)
                {
                    ret.Add(gridMap.gridArrayXY[cell.x - dx][cell.y + dy]);
                }
            }
            if (IsInsideMap(cell.x + dx, cell.y - dy) && IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y - dy]))//-</
            {
                // The far-side cell (x+dx, y-dy) is checked against the route via the right
                // neighbor and the route via P to (x, y-dy) and then across.
                float costDistSouth_RD_Forced = jumpWeightWe == INFINITY ?
                    INFINITY : jumpWeightWe + dist(gridMap.gridArrayXY[cell.x + dx][cell.y], gridMap.gridArrayXY[cell.x + dx][cell.y - dy]);
                float costDistWest_RD_D = parentDistDiag + dist(cell, gridMap.gridArrayXY[cell.x + dx][cell.y - dy]);
                float costDistWest_RD_Forced = parentDistE == INFINITY ?
                    INFINITY : parentDistE + dist(gridMap.gridArrayXY[cell.x][cell.y - dy], gridMap.gridArrayXY[cell.x + dx][cell.y - dy]);
                if (costDistWest_RD_D <= costDistSouth_RD_Forced && costDistWest_RD_D <= costDistWest_RD_Forced)
                {
                    ret.Add(gridMap.gridArrayXY[cell.x + dx][cell.y - dy]);
                }
            }
            if (IsInsideMap(cell.x + dx, cell.y + dy) && IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y + dy])) //-/^
            {
                // The diagonal ahead is kept only if the route through the cell beats reaching it
                // from either straight neighbor at that neighbor's best known cost.
                float costDistDiag_RU_D = parentDistDiag + dist(cell, gridMap.gridArrayXY[cell.x + dx][cell.y + dy]);//Diag
                float costDistRight_RU_Back = jumpWeightNe == INFINITY ? INFINITY :
                    jumpWeightNe + dist(gridMap.gridArrayXY[cell.x][cell.y + dy], gridMap.gridArrayXY[cell.x + dx][cell.y + dy]);
                float costDistUp_RU_Back = jumpWeightWe == INFINITY ?
    INFINITY : jumpWeightWe + dist(gridMap.gridArrayXY[cell.x + dx][cell.y], gridMap.gridArrayXY[cell.x + dx][cell.y + dy]);
                if (costDistDiag_RU_D <= costDistRight_RU_Back && costDistDiag_RU_D <= costDistUp_RU_Back)
                {
                    ret.Add(gridMap.gridArrayXY[cell.x + dx][cell.y + dy]);
                }
            }
            #endregion
        }
        else //Stright
        {
            // Straight case. With dx equal to 0 the move is vertical and P is (x, y-dy); otherwise
            // it is horizontal and P is (x-dx, y). Unlike the diagonal case, every comparison here
            // is strict, so ties drop the neighbor.
            ret = new List<GridCell>(1);
            if (dx == 0)
            {
                #region Weighted
                // N_LU_prev links (x-1, y) and the cell ahead. S_LD_prev links (x-1, y) and P.
                // E_RD_prev links P and (x+1, y). W_LD_prev links the cell ahead and (x+1, y).
                float N_LU_prev = BestPath(cell.x - 1, cell.y, cell.x, cell.y + dy);
                float S_LD_prev = BestPath(cell.x - 1, cell.y, cell.x, cell.y - dy);
                float E_RD_prev = BestPath(cell.x, cell.y - dy, cell.x + 1, cell.y);
                float W_LD_prev = BestPath(cell.x, cell.y + dy, cell.x + 1, cell.y);
                // parentDistE is the cost from P to the cell. parentDistN extends it to the cell
                // ahead, and is INFINITY when the cell ahead is a wall or off the map.
                float parentDistE = dist(parentCell, cell);
                float parentDistN = !IsInsideMap(cell.x, cell.y + dy) || gridMap.gridArrayXY[cell.x][cell.y + dy].weight == INFINITY ?
                    INFINITY : parentDistE + dist(cell, gridMap.gridArrayXY[cell.x][cell.y + dy]);
                float fail_LU = INFINITY;
                float fail_RD = INFINITY;
                // fail_LU reaches (x+1, y) from P via (x-1, y) and the cell ahead. fail_RD reaches
                // (x-1, y) the mirror way. Both need all four links to exist.
                if (S_LD_prev != INFINITY && N_LU_prev != INFINITY && E_RD_prev != INFINITY && W_LD_prev != INFINITY)
                {
                    fail_LU = S_LD_prev + N_LU_prev + W_LD_prev;
                    fail_RD = E_RD_prev + W_LD_prev + N_LU_prev;
                }
                if (IsInsideMap(cell.x + 1, cell.y) && IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y]))//Right
                {
                    float stepDistN = parentDistE + dist(cell, gridMap.gridArrayXY[cell.x + 1][cell.y]);
                    // Alternatives to (x+1, y): a step from P to (x+1, y-dy) and then up, or the
                    // direct diagonal from P (fail_N). The side cell is kept only if going through
                    // the cell is strictly cheaper than every alternative.
                    float fail_mid_N = gridMap.gridArrayXY[cell.x + 1][cell.y - dy].weight == INFINITY ?
                        INFINITY : dist(parentCell, gridMap.gridArrayXY[cell.x + 1][cell.y - dy]) + dist(gridMap.gridArrayXY[cell.x + 1][cell.y - dy], gridMap.gridArrayXY[cell.x + 1][cell.y]);
                    float fail_N = dist(parentCell, gridMap.gridArrayXY[cell.x + 1][cell.y]);
                    if (stepDistN < fail_N && stepDistN < fail_mid_N && stepDistN < fail_LU)
                    {
                        ret.Add(gridMap.gridArrayXY[cell.x + 1][cell.y]);
                    }
                }
                if (IsInsideMap(cell.x - 1, cell.y) && IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y]))//Left
                {
                    // Mirror of the right-side test, for (x-1, y).
                    float stepDistS = parentDistE + dist(cell, gridMap.gridArrayXY[cell.x - 1][cell.y]);
                    float fail_mid_S = gridMap.gridArrayXY[cell.x - 1][cell.y - dy].weight == INFINITY ?
                        INFINITY : dist(parentCell, gridMap.gridArrayXY[cell.x - 1][cell.y - dy]) + dist(gridMap.gridArrayXY[cell.x - 1][cell.y - dy], gridMap.gridArrayXY[cell.x - 1][cell.y]);
                    float fail_S = dist(parentCell, gridMap.gridArrayXY[cell.x - 1][cell.y]);
                    if (stepDistS < fail_S && stepDistS < fail_mid_S && stepDistS < fail_RD)
                    {
                        ret.Add(gridMap.gridArrayXY[cell.x - 1][cell.y]);
                    }
                }
                //N // RD in cell.x + 1, cell.y + dy
                float jumpWeightNE = INFINITY;
                if (IsInsideMap(cell.x + 1, cell.y + dy) && IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y + dy]))
                {
                    // For (x+1, y+dy), the competing routes are: from P via (x+1, y); through the
                    // cell and then the cell ahead; and from P around the left side to the cell
                    // ahead and then across.
                    float costDistEast_RD_prev = E_RD_prev == INFINITY ?
                        INFINITY : E_RD_prev + dist(gridMap.gridArrayXY[cell.x + 1][cell.y], gridMap.gridArrayXY[cell.x + 1][cell.y + dy]);
                    float costDistNorth_RD_D = parentDistE + dist(cell, gridMap.gridArrayXY[cell.x + 1][cell.y + dy]);
                    float microDist_RD = dist(gridMap.gridArrayXY[cell.x][cell.y + dy], gridMap.gridArrayXY[cell.x + 1][cell.y + dy]);
                    float costDistEast_RD_Forced = parentDistN == INFINITY || microDist_RD == INFINITY ?
                        INFINITY : parentDistN + microDist_RD;
                    float costDistNorth_RD_Forced = INFINITY;
                    if (N_LU_prev != INFINITY && S_LD_prev != INFINITY && microDist_RD != INFINITY)
                    {
                        costDistNorth_RD_Forced = N_LU_prev + S_LD_prev + microDist_RD;
                    }
                    if (costDistNorth_RD_D < costDistEast_RD_Forced && costDistNorth_RD_D < costDistEast_RD_prev && costDistNorth_RD_D < costDistNorth_RD_Forced)
                    {
                        jumpWeightNE = costDistNorth_RD_D;
                        ret.Add(gridMap.gridArrayXY[cell.x + 1][cell.y + dy]);
                    }
                    else
                    {
                        // When pruned, the cheapest alternative is still recorded, so the check on
                        // the cell ahead compares against a real cost.
                        jumpWeightNE = Math.Min(costDistEast_RD_Forced, Math.Min(costDistNorth_RD_Forced, costDistEast_RD_prev));
                    }
                }
                float jumpWeightWE = INFINITY;
                if (IsInsideMap(cell.x - 1, cell.y + dy) && IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y + dy]))//_/
                {
                    // The same tests for (x-1, y+dy). This time the prior-route leg starts from
                    // S_LD_prev and the detour goes around the right side.
                    float costDistEast_RD_prev = S_LD_prev == INFINITY ?
                        INFINITY : S_LD_prev + dist(gridMap.gridArrayXY[cell.x - 1][cell.y], gridMap.gridArrayXY[cell.x - 1][cell.y + dy]);
                    float costDistNorth_RD_D = parentDistE + dist(cell, gridMap.gridArrayXY[cell.x - 1][cell.y + dy]);
                    float microDist_RD = dist(gridMap.gridArrayXY[cell.x][cell.y + dy], gridMap.gridArrayXY[cell.x - 1][cell.y + dy]);
                    float costDistEast_RD_Forced = parentDistN == INFINITY || microDist_RD == INFINITY ?
                        INFINITY : parentDistN + microDist_RD;
                    float costDistNorth_RD_Forced = INFINITY;
                    if (E_RD_prev != INFINITY && W_LD_prev != INFINITY && microDist_RD != INFINITY)
                    {
                        costDistNorth_RD_Forced = E_RD_prev + W_LD_prev + microDist_RD;
                    }
                    if (costDistNorth_RD_D < costDistEast_RD_prev && costDistNorth_RD_D < costDistEast_RD_Forced && costDistNorth_RD_D < costDistNorth_RD_Forced)
                    {
                        jumpWeightWE = costDistNorth_RD_D;
                        ret.Add(gridMap.gridArrayXY[cell.x - 1][cell.y + dy]);
                    }
                    else
                    {
                        jumpWeightWE = Math.Min(costDistEast_RD_Forced, Math.Min(costDistNorth_RD_Forced, costDistEast_RD_prev));
                    }
                }
                //N
                if (IsInsideMap(cell.x, cell.y + dy) && IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + dy]))
                {
                    // The cell ahead is kept only if reaching it straight through the cell is
                    // strictly cheaper than arriving from either diagonal-ahead cell at its
                    // recorded cost.
                    float costDistEast_SW_Forced = jumpWeightWE == INFINITY ?
                        INFINITY : jumpWeightWE + dist(gridMap.gridArrayXY[cell.x - 1][cell.y + dy], gridMap.gridArrayXY[cell.x][cell.y + dy]);
                    float costDistWest_SW_Forced = jumpWeightNE == INFINITY ?
                        INFINITY : jumpWeightNE + dist(gridMap.gridArrayXY[cell.x + 1][cell.y + dy], gridMap.gridArrayXY[cell.x][cell.y + dy]);
                    if (parentDistN < costDistWest_SW_Forced && parentDistN < costDistEast_SW_Forced)
                    {
                        ret.Add(gridMap.gridArrayXY[cell.x][cell.y + dy]);
                    }
                }
                #endregion
            }
            else
            {
                #region Weighted
                // Horizontal version. P is (x-dx, y). N_LU_prev links P and (x, y+1), S_LD_prev
                // links P and (x, y-1), and E_RD_prev and W_LD_prev link the side cells to the
                // cell ahead.
                float N_LU_prev = BestPath(cell.x - dx, cell.y, cell.x, cell.y + 1);
                float S_LD_prev = BestPath(cell.x - dx, cell.y, cell.x, cell.y - 1);
                float E_RD_prev = BestPath(cell.x, cell.y - 1, cell.x + dx, cell.y);
                float W_LD_prev = BestPath(cell.x, cell.y + 1, cell.x + dx, cell.y);
                float parentDistW = dist(parentCell, cell);
                // parentDistE is the cost from P through the cell to the cell ahead. It is
                // INFINITY when that cell is a wall or off the map.
                float parentDistE = !IsInsideMap(cell.x + dx, cell.y) || gridMap.gridArrayXY[cell.x + dx][cell.y].weight == INFINITY ?
                    INFINITY : parentDistW + dist(cell, gridMap.gridArrayXY[cell.x + dx][cell.y]);
                float fail_N_LU = INFINITY;
                float fail_S_LD = INFINITY;
                // fail_N_LU reaches (x, y+1) via the lower side cell and the cell ahead. fail_S_LD
                // reaches (x, y-1) the mirror way.
                if (S_LD_prev != INFINITY && N_LU_prev != INFINITY && E_RD_prev != INFINITY && W_LD_prev != INFINITY)
                {
                    fail_N_LU = S_LD_prev + E_RD_prev + W_LD_prev;
                    fail_S_LD = N_LU_prev + W_LD_prev + E_RD_prev;
                }
                if (IsInsideMap(cell.x, cell.y + 1) && IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + 1]))//Up
                {
                    // Up is kept only if going through the cell is strictly cheaper than the
                    // direct diagonal from P, than the route through (x-dx, y+1), and than
                    // fail_N_LU.
                    float stepDistN = parentDistW + dist(cell, gridMap.gridArrayXY[cell.x][cell.y + 1]);
                    float fail_mid_N = gridMap.gridArrayXY[cell.x - dx][cell.y + 1].weight == INFINITY ?
                        INFINITY : dist(parentCell, gridMap.gridArrayXY[cell.x - dx][cell.y + 1]) + dist(gridMap.gridArrayXY[cell.x - dx][cell.y + 1], gridMap.gridArrayXY[cell.x][cell.y + 1]);
                    float fail_N = dist(parentCell, gridMap.gridArrayXY[cell.x][cell.y + 1]);
                    if (stepDistN < fail_N && stepDistN < fail_mid_N && stepDistN < fail_N_LU)
                    {
                        ret.Add(gridMap.gridArrayXY[cell.x][cell.y + 1]);
                    }
                }
                if (IsInsideMap(cell.x, cell.y - 1) && IsWalkable(gridMap.gridArrayXY[cell.x][cell.y - 1]))//Down
                {
                    // Mirror test for (x, y-1).
                    float stepDistS = parentDistW + dist(cell, gridMap.gridArrayXY[cell.x][cell.y - 1]);
                    float fail_mid_S = gridMap.gridArrayXY[cell.x - dx][cell.y - 1].weight == INFINITY ?
     INFINITY : dist(parentCell, gridMap.gridArrayXY[cell.x - dx][cell.y - 1]) + dist(gridMap.gridArrayXY[cell.x - dx][cell.y - 1], gridMap.gridArrayXY[cell.x][cell.y - 1]);
                    float fail_S = dist(parentCell, gridMap.gridArrayXY[cell.x][cell.y - 1]);
                    if (stepDistS < fail_S && stepDistS < fail_mid_S && stepDistS < fail_S_LD)
                    {
                        ret.Add(gridMap.gridArrayXY[cell.x][cell.y - 1]);
                    }
                }
                float jumpWeightN_LUW = INFINITY;
                if (IsInsideMap(cell.x + dx, cell.y + 1) && IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y + 1]))//^/
                {
                    // For (x+dx, y+1), the routes compared are: via the up neighbor, straight
                    // through the cell and then the cell ahead, and around the lower side to the
                    // cell ahead.
                    float costDistWest_LU_prev = N_LU_prev == INFINITY ?
                        INFINITY : N_LU_prev + dist(gridMap.gridArrayXY[cell.x][cell.y + 1], gridMap.gridArrayXY[cell.x + dx][cell.y + 1]);
                    float costDistNorth_LU_D = parentDistW + dist(cell, gridMap.gridArrayXY[cell.x + dx][cell.y + 1]);
                    float microDist_LU = dist(gridMap.gridArrayXY[cell.x + dx][cell.y], gridMap.gridArrayXY[cell.x + dx][cell.y + 1]);
                    float costDistWest_LU_Forced = parentDistE == INFINITY || microDist_LU == INFINITY ?
                        INFINITY : parentDistE + microDist_LU;
                    float costDistNorth_LU_Forced = INFINITY;
                    if (S_LD_prev != INFINITY && E_RD_prev != INFINITY && microDist_LU != INFINITY)
                    {
                        costDistNorth_LU_Forced = S_LD_prev + E_RD_prev + microDist_LU;
                    }
                    if (costDistNorth_LU_D < costDistWest_LU_prev && costDistNorth_LU_D < costDistNorth_LU_Forced && costDistNorth_LU_D < costDistWest_LU_Forced)
                    {
                        jumpWeightN_LUW = costDistNorth_LU_D;
                        ret.Add(gridMap.gridArrayXY[cell.x + dx][cell.y + 1]);
                    }
                    else
                    {
                        jumpWeightN_LUW = Math.Min(costDistWest_LU_Forced, Math.Min(costDistNorth_LU_Forced, costDistWest_LU_prev));
                    }
                }
                float jumpWeightS_LDW = INFINITY;
                if (IsInsideMap(cell.x + dx, cell.y - 1) && IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y - 1]))///3
                {
                    // The same tests for (x+dx, y-1), mirrored.
                    float costDistSouth_LD_prev = S_LD_prev == INFINITY ?
                        INFINITY : S_LD_prev + dist(gridMap.gridArrayXY[cell.x][cell.y - 1], gridMap.gridArrayXY[cell.x + dx][cell.y - 1]);
                    float costDistSouth_LD_D = parentDistW + dist(cell, gridMap.gridArrayXY[cell.x + dx][cell.y - 1]);
                    float microDist_LD = dist(gridMap.gridArrayXY[cell.x + dx][cell.y], gridMap.gridArrayXY[cell.x + dx][cell.y - 1]);
                    float costDistSouth_LD_Forced = parentDistE == INFINITY || microDist_LD == INFINITY ?
                        INFINITY : parentDistE + microDist_LD;
                    float costDistWest_LD_Forced = INFINITY;
                    if (N_LU_prev != INFINITY && W_LD_prev != INFINITY && microDist_LD != INFINITY)
                    {
                        costDistWest_LD_Forced = N_LU_prev + W_LD_prev + microDist_LD;
                    }
                    if (costDistSouth_LD_D < costDistSouth_LD_prev && costDistSouth_LD_D < costDistWest_LD_Forced && costDistSouth_LD_D < costDistSouth_LD_Forced)
                    {
                        jumpWeightS_LDW = costDistSouth_LD_D;
                        ret.Add(gridMap.gridArrayXY[cell.x + dx][cell.y - 1]);
                    }
                    else
                    {
                        jumpWeightS_LDW = Math.Min(costDistSouth_LD_Forced, Math.Min(costDistWest_LD_Forced, costDistSouth_LD_prev));
                    }
                }
                if (IsInsideMap(cell.x + dx, cell.y) && IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y])) //<<
                {
                    // The cell ahead survives only if the straight route is strictly cheaper than
                    // arriving from either diagonal-ahead cell at its recorded cost.
                    float costDistNorth_LU_Forced = jumpWeightN_LUW == INFINITY ?
                        INFINITY : jumpWeightN_LUW + dist(gridMap.gridArrayXY[cell.x + dx][cell.y + 1], gridMap.gridArrayXY[cell.x + dx][cell.y]);
                    float costDistSouth_LD_Forced = jumpWeightS_LDW == INFINITY ?
                        INFINITY : jumpWeightS_LDW + dist(gridMap.gridArrayXY[cell.x + dx][cell.y - 1], gridMap.gridArrayXY[cell.x + dx][cell.y]);
                    if (parentDistE < costDistSouth_LD_Forced && parentDistE < costDistNorth_LU_Forced)
                    {
                        ret.Add(gridMap.gridArrayXY[cell.x + dx][cell.y]);
                    }
                }
                #endregion
            }
        }
        // Stops the pruning timer on the single exit path of the method.
        myWatch.Stop();
        return ret;
    }
    /// <summary>
    /// The step cost between neighboring cells is the sum of their weights, scaled by SQRT2 when
    /// they differ in both x and y. Example: weights 1 and 3 give 4 for a straight step and about
    /// 5.657 for a diagonal one.
    /// </summary>
    private static float dist(GridCell cell1, GridCell cell2)
    {
        if (cell1.x == cell2.x || cell1.y == cell2.y)
        {
            return cell1.weight + cell2.weight;
        }
        return (cell1.weight + cell2.weight) * SQRT2;
    }
    /// <summary>
    /// The cheapest way between two diagonally adjacent cells: the direct diagonal, or a detour
    /// through either shared corner, which costs the two end weights plus twice the corner weight.
    /// Example: with end weights 1, the diagonal costs 2.828. A corner of weight 0.25 gives 2.5,
    /// which wins. A wall at either end gives INFINITY.
    /// </summary>
    private static float BestPath(int x1, int y1, int x2, int y2)
    {
        if (!IsInsideMap(x1, y1) || !IsInsideMap(x2, y2))
        {
            return INFINITY;
        }
        if (!IsWalkable(gridMap.gridArrayXY[x1][y1]) || !IsWalkable(gridMap.gridArrayXY[x2][y2]))
        {
            return INFINITY;
        }
        float diag = (gridMap.gridArrayXY[x1][y1].weight + gridMap.gridArrayXY[x2][y2].weight) * SQRT2;
        // A corner that is a wall rules out that detour.
        float diag2 = gridMap.gridArrayXY[x1][y2].weight == INFINITY ? INFINITY :
             gridMap.gridArrayXY[x1][y1].weight + gridMap.gridArrayXY[x1][y2].weight * 2 + gridMap.gridArrayXY[x2][y2].weight;
        float diag3 = gridMap.gridArrayXY[x2][y1].weight == INFINITY ? INFINITY :
            gridMap.gridArrayXY[x1][y1].weight + gridMap.gridArrayXY[x2][y1].weight * 2 + gridMap.gridArrayXY[x2][y2].weight;
        if (diag2 < diag)
        {
            diag = diag2;
        }
        if (diag3 < diag)
        {
            diag = diag3;
        }
        return diag;
    }
    /// <summary>
    /// Negative indices and indices past the ends of the arrays both return false.
    /// </summary>
    private static bool IsInsideMap(int xIndex, int yIndex)
    {
        // y is compared with the length of column x.
        if (xIndex >= 0 && xIndex < gridMap.gridArrayXY.Length && yIndex >= 0 && yIndex < gridMap.gridArrayXY[xIndex].Length)
        {
            return true;
        }
        return false; //Outside
    }
    /// <summary>
    /// A cell is walkable exactly when its weight is not INFINITY.
    /// </summary>
    private static bool IsWalkable(GridCell cell)
    {
        if (cell.weight != INFINITY)
        {
            return true;
        }
        return false; //Is wall
    }
}
