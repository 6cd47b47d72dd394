/*
 * Finds a path on a weighted grid with jump-point search. PreProcessGrid first records, for every
 * walkable cell and each of four straight directions, where a straight scan stops and the summed
 * cell weights to get there. FindPath then runs a best-first search over jump points:
 * IdentifySuccessor prunes neighbours with GetPrunedNeighbor and follows each one with
 * GetStraightJP (a table lookup) or NewJumpDiagonal (a recursive scan). All state is static and
 * shared with PathUtil, so PreProcessGrid must run on the same grid first, and only one search can
 * run at a time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class FWJPSPlus 
{
    /// <summary>
    /// Grid being searched. Both PreProcessGrid and FindPath set it, and every scan reads it.
    /// </summary>
    static GridMap gridMap;
    /// <summary>
    /// Straight jump points indexed [x][y][direction], filled by PreProcessGrid. Each entry holds
    /// the stopping cell and the summed weights from this cell through it. An entry whose cell is
    /// blocked means the scan ran into a wall.
    /// </summary>
    public static StoredJumpNode[][][] jp;
    /// <summary>
    /// Scratch slot for IdentifySuccessor's current neighbour result, overwritten for each
    /// neighbour.
    /// </summary>
    static StoredJumpNode jumpNode;
    private static GridCell startCell = null;
    /// <summary>
    /// Target of the current search. The scans compare against it so the target becomes a jump
    /// point even where no pruning rule would stop.
    /// </summary>
    private static GridCell targetCell = null;
    /// <summary>
    /// Weight passed to the heuristic on every push and priority update.
    /// </summary>
    static float w = 2f;
    static Stopwatch calcWatch = new Stopwatch();
    /// <summary>
    /// Reused result buffer, cleared on each IdentifySuccessor call, so the list FindPath iterates
    /// is overwritten by the next expansion.
    /// </summary>
    static List<StoredJumpNode> successors = new List<StoredJumpNode>();
    /// <summary>
    /// Runs as a coroutine so each expansion can be shown step by step. Only the start cell's
    /// g-score, open flag and queue entry are seeded here; PathUtil's other per-cell tables are
    /// read as they stand. Priorities are g plus HursticDistance with weight w. On reaching the
    /// target it stores (true, path cost, cells) in PathUtil.result. If the queue empties first, it
    /// stores (false, 0, null).
    /// </summary>
    public static IEnumerator FindPath(IGridMap GridMap, (int x,int y) start, (int x, int y) target, bool diagonalMoveAlowed = false, float weight = 2f)
    {
        int ssIndex = 0;
        calcWatch.Reset();

        w = weight;
        gridMap = (GridMap)GridMap;
        startCell = gridMap.gridArrayXY[start.x][start.y];
        targetCell = gridMap.gridArrayXY[target.x][target.y];
        PathUtil.SetGScore(startCell.x, startCell.y, 0f);

        PathUtil.fScore.Enqueue(startCell, PathUtil.HursticDistance(startCell, targetCell, w));

        PathUtil.SetOpen(startCell.x, startCell.y, true);

        while (PathUtil.fScore.Count != 0)
        {
            // The total stopwatch is paused while waiting for the next step, so visualisation
            // delays are not counted as search time.
            PathUtil.totalWatch.Stop();

            if (PathUtil.fScore.Count > PathUtil.maxOpenListLength)
            {
                PathUtil.maxOpenListLength = PathUtil.fScore.Count;
            }
            //show next step
            if (PathUtil.StepDelay != 0)
            {
                // A StepDelay of -1 means manual stepping, which waits one frame at a time until
                // Go2NextStep is set. Any other nonzero value waits stepDelayWait.
                PathUtil.StepDone();
                if (PathUtil.StepDelay == -1)
                {
                    while (!PathUtil.Go2NextStep)
                    {
                        yield return PathUtil.manualDelayChecker;
                    }

                    // Re-checked because the mode may have been switched away from manual while
                    // waiting. The flag is only consumed in manual mode.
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

            PathUtil.totalWatch.Start();
            PathUtil.ExpandWatch.Start();
            // The cell is taken off the queue and marked not open before the target test. The
            // target is therefore detected when it is expanded, not when it is first pushed.
            GridCell cell = PathUtil.fScore.Dequeue();
            PathUtil.SetOpen(cell.x, cell.y, false);
            PathUtil.expandedNode++;
            if (cell.IsEquals(targetCell))
            {
                PathUtil.totalWatch.Stop();
                // Logs the counters and timings, then rebuilds the path from the parent links.
                Debug.Log(PathUtil.distNumber);
                Debug.Log(PathUtil.distNumberAll);
                Debug.Log(PathUtil.ExpandWatch.Elapsed.TotalMilliseconds);
                Debug.Log(calcWatch.Elapsed.TotalMilliseconds);
                (float weight, List<IGridCell> result) value = PathUtil.ReconstructPath(cell, gridMap);
                PathUtil.result = (true, value.weight, value.result);
                yield break;
            }

            // Closed cells are filtered out in IdentifySuccessor and NewJumpDiagonal, so a closed
            // cell is never reopened.
            PathUtil.SetClose(cell.x, cell.y);

            // ExpandWatch is paused while successors are found, so scan time is measured
            // separately by ScanWatch.
            PathUtil.ExpandWatch.Stop();
            ssIndex++;
            List<StoredJumpNode> successor = IdentifySuccessor(cell);
            PathUtil.ExpandWatch.Start();
            foreach (StoredJumpNode jumpNode in successor)
            {
                PathUtil.expandedNeighborNode++;

                // The jump distance already holds the summed weights of the cells entered.
                // Example: g 4 plus a straight jump over weights 1 and 2 gives 7.
                float value = PathUtil.GetGScore(cell.x, cell.y) + jumpNode.distance;

                // Only a strictly lower cost replaces the parent, so ties keep the first route
                // found.
                if (value < PathUtil.GetGScore(jumpNode.cell.x, jumpNode.cell.y))
                {
                    PathUtil.SetGScore(jumpNode.cell.x, jumpNode.cell.y, value);
                    PathUtil.SetParent(jumpNode.cell.x, jumpNode.cell.y, cell);

                    // A cell that is already open gets its priority updated in place instead of a
                    // second queue entry.
                    if (!PathUtil.IsOpen(jumpNode.cell.x, jumpNode.cell.y))
                    {
                        PathUtil.fScore.Enqueue(jumpNode.cell, value + PathUtil.HursticDistance(jumpNode.cell, targetCell, w));
                        PathUtil.SetOpen(jumpNode.cell.x, jumpNode.cell.y, true);
                    }
                    else
                    {
                        PathUtil.fScore.UpdatePriority(jumpNode.cell, value + PathUtil.HursticDistance(jumpNode.cell, targetCell, w));
                    }
                }
            }
            PathUtil.ExpandWatch.Stop();
        }

        PathUtil.result = (false, 0f, null);
    }
    /// <summary>
    /// The travel direction comes from PathUtil.GetDxDy(parent, cell). A cell with no parent, which
    /// is the start, uses the sentinel dx -2, so every walkable neighbour is scanned. Results that
    /// are null, blocked or closed are dropped.
    /// </summary>
    static List<StoredJumpNode> IdentifySuccessor(GridCell cell)
    {
        successors.Clear();

        GridCell parent = null;
        if (PathUtil.GetParent(cell.x, cell.y) != null)
        {
            parent = PathUtil.GetParent(cell.x, cell.y);
        }
        (int dx, int dy) = parent == null ?  (-2, 0) : PathUtil.GetDxDy(parent, cell);
        List<GridCell> neighbors = GetPrunedNeighbor(cell, dx, dy);

        foreach (var neighborCell in neighbors)
        {
            int dx1 = neighborCell.x - cell.x;
            int dy1 = neighborCell.y - cell.y;

            PathUtil.ScanWatch.Start();
            // A zero component means a straight step. Otherwise the step is diagonal.
            if (dx1 == 0 || dy1 == 0)
            {
                jumpNode = GetStraightJP(neighborCell, dx1, dy1);
            }
            else
            {
                var jump = NewJumpDiagonal(neighborCell, dx1, dy1);
                // The diagonal weight sum is scaled by 1.41421. Example: diagonal cells of weight
                // 1, 1 and 2 through the jump point give dist 4, stored as 5.65684. When the scan
                // found nothing, the cell is null and the check below drops it.
                jumpNode = new StoredJumpNode(jump.neighborCell, jump.dist * 1.41421f);
            }
            PathUtil.ScanWatch.Stop();

            if (jumpNode != null && jumpNode.cell != null && !PathUtil.IsClose(jumpNode.cell.x, jumpNode.cell.y))
            {
                successors.Add(jumpNode);
            }
            // Once the target is a direct neighbour, the remaining neighbours are skipped and the
            // successors collected so far are returned.
            if (targetCell.IsEquals(neighborCell))
            {
                return successors;
            }
        }
        return successors;
    }
    
    /// <summary>
    /// Walks diagonally by (dx, dy) and returns the first jump point with the summed weights of the
    /// diagonal cells from neighborCell through it, unscaled. It stops at the target, at a cell
    /// with a forced neighbour, or at a cell from which a straight scan along either component
    /// finds a jump point. A closed cell or a blocked next diagonal yields (null, 0).
    /// </summary>
    static (GridCell neighborCell, float dist) NewJumpDiagonal(GridCell neighborCell, int dx, int dy)
    {
        if (PathUtil.IsClose(neighborCell.x, neighborCell.y)) return (null, 0f);
        if (targetCell.IsEquals(neighborCell)) return (neighborCell, neighborCell.weight);
        PathUtil.scanedNodeDiagonal++;

        // These are the same back-diagonal forced-neighbour rules that GetPrunedNeighbor uses for
        // diagonal travel. Example: a cell of weight 1 beside an orthogonal cell of weight 2 or
        // more stops here when the matching back-diagonal is walkable.
        if ((gridMap.gridArrayXY[neighborCell.x - dx][neighborCell.y + dy].weight != GridCell.MaxValue && (neighborCell.weight * 2) <= gridMap.gridArrayXY[neighborCell.x - dx][neighborCell.y].weight)
            || (gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y - dy].weight != GridCell.MaxValue && (neighborCell.weight * 2) <= gridMap.gridArrayXY[neighborCell.x][neighborCell.y - dy].weight))
        {
            return (neighborCell, neighborCell.weight);
        }

        // A non-null straight jump point from either next orthogonal cell makes this cell a jump
        // point, so the search can turn here.
        if ((IsWalkable(gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y]) && GetStraightJP(gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y], dx, 0) != null)
            || (IsWalkable(gridMap.gridArrayXY[neighborCell.x][neighborCell.y + dy]) && GetStraightJP(gridMap.gridArrayXY[neighborCell.x][neighborCell.y + dy], 0, dy) != null))
        {
            return (neighborCell, neighborCell.weight);
        }

        if (gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y + dy].weight == GridCell.MaxValue) return (null, 0f);

        var jump = NewJumpDiagonal(gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y + dy], dx, dy);
        // Each recursion level adds its own cell's weight on the way back out.
        return (jump.neighborCell, jump.dist + neighborCell.weight);
    }
    /// <summary>
    /// Picks which neighbours to scan, given the step (dx, dy) that reached cell. Cell weights are
    /// compared, not just walls. dx -2 marks a cell with no parent and returns every walkable
    /// neighbour.
    /// </summary>
    public static List<GridCell> GetPrunedNeighbor(GridCell cell, int dx, int dy)
    {
        List<GridCell> neighbors;
        //get neighbors
        if (dx == -2) //start node or original node
        {
            neighbors = new List<GridCell>(8);
            //get all neighbors
            if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y]))
            {

                neighbors.Add(gridMap.gridArrayXY[cell.x + 1][cell.y]);
            }
            if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y]))
            {

                neighbors.Add(gridMap.gridArrayXY[cell.x - 1][cell.y]);
            }
            if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + 1]))
            {

                neighbors.Add(gridMap.gridArrayXY[cell.x][cell.y + 1]);
            }
            if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y - 1]))
            {

                neighbors.Add(gridMap.gridArrayXY[cell.x][cell.y - 1]);
            }
            if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y + 1]))
            {

                neighbors.Add(gridMap.gridArrayXY[cell.x + 1][cell.y + 1]);
            }
            if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y - 1]))
            {

                neighbors.Add(gridMap.gridArrayXY[cell.x - 1][cell.y - 1]);
            }
            if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y - 1]))
            {

                neighbors.Add(gridMap.gridArrayXY[cell.x + 1][cell.y - 1]);
            }
            if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y + 1]))
            {

                neighbors.Add(gridMap.gridArrayXY[cell.x - 1][cell.y + 1]);
            }

            return neighbors;
        }

        neighbors = new List<GridCell>(3);

        if (dx != 0 && dy != 0)
        {
            //get force neighbors
            if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y + dy]))
            {
                neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y + dy]);
            }
            if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y]))
            {
                // The horizontal cell ahead is kept only if this cell is no heavier than the cell
                // behind it vertically, at (x, y - dy).
                if (cell.weight <= gridMap.gridArrayXY[cell.x][cell.y - dy].weight)
                {
                    neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y]);
                }
            }
            if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + dy]))
            {
                if (cell.weight <= gridMap.gridArrayXY[cell.x - dx][cell.y].weight)
                {
                    neighbors.Add(gridMap.gridArrayXY[cell.x][cell.y + dy]);
                }
            }
            if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y - dy]))
            {
                // The back-diagonal is forced when the orthogonal cell behind weighs at least
                // twice this cell, e.g. weight 1 against 2.
                if (2 * cell.weight <= gridMap.gridArrayXY[cell.x][cell.y - dy].weight)
                {
                    neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y - dy]);
                }
            }
            if (IsWalkable(gridMap.gridArrayXY[cell.x - dx][cell.y + dy]))
            {
                if (2 * cell.weight <= gridMap.gridArrayXY[cell.x - dx][cell.y].weight)
                {
                    neighbors.Add(gridMap.gridArrayXY[cell.x - dx][cell.y + dy]);
                }
            }
            return neighbors;
        }

        if (dy == 0)
        {
            if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y]))
            {
                neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y]);
            }

            // A forward side diagonal is forced when the side cell is strictly heavier than this
            // cell.
            if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y + 1]))
            {
                if (cell.weight < gridMap.gridArrayXY[cell.x][cell.y + 1].weight)
                {
                    neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y + 1]);
                    // The side cell is also added when five times this cell's weight is below the
                    // behind cell plus the side cell. Example: weight 1 with behind 3 and side 3
                    // gives 5 < 6.
                    if (5 * cell.weight < gridMap.gridArrayXY[cell.x - dx][cell.y].weight + gridMap.gridArrayXY[cell.x][cell.y + 1].weight)
                    {
                        neighbors.Add(gridMap.gridArrayXY[cell.x][cell.y + 1]);
                    }
                }
            }
            if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y - 1]))
            {
                if (cell.weight < gridMap.gridArrayXY[cell.x][cell.y - 1].weight)
                {
                    neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y - 1]);
                    if (5 * cell.weight < gridMap.gridArrayXY[cell.x - dx][cell.y].weight + gridMap.gridArrayXY[cell.x][cell.y - 1].weight)
                    {
                        neighbors.Add(gridMap.gridArrayXY[cell.x][cell.y - 1]);
                    }
                }
            }
            return neighbors;
        }

        // Vertical travel mirrors the horizontal case with the axes swapped.
        if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + dy]))
        {
            neighbors.Add(gridMap.gridArrayXY[cell.x][cell.y + dy]);
        }
        if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y + dy]))
        {
            if (cell.weight < gridMap.gridArrayXY[cell.x + 1][cell.y].weight)
            {
                neighbors.Add(gridMap.gridArrayXY[cell.x + 1][cell.y + dy]);
                if (5 * cell.weight < gridMap.gridArrayXY[cell.x][cell.y - dy].weight + gridMap.gridArrayXY[cell.x + 1][cell.y].weight)
                {
                    neighbors.Add(gridMap.gridArrayXY[cell.x + 1][cell.y]);
                }
            }
        }
        if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y + dy]))
        {
            if (cell.weight < gridMap.gridArrayXY[cell.x - 1][cell.y].weight)
            {
                neighbors.Add(gridMap.gridArrayXY[cell.x - 1][cell.y + dy]);
                if (5 * cell.weight < gridMap.gridArrayXY[cell.x][cell.y - dy].weight + gridMap.gridArrayXY[cell.x - 1][cell.y].weight)
                {
                    neighbors.Add(gridMap.gridArrayXY[cell.x - 1][cell.y]);
                }
            }
        }
        return neighbors;
    }
    static float dist(GridCell cell1, GridCell cell2)
    {
        if (cell1.x == cell2.x || cell1.y == cell2.y)
        {
            return cell1.weight + cell2.weight;
        }
        return (cell1.weight + cell2.weight) * 1.41421f;
    }
    /// <summary>
    /// GridCell.MaxValue is the wall marker. Every other weight counts as walkable.
    /// </summary>
    static bool IsWalkable(GridCell cell)
    {
        if (cell.weight != GridCell.MaxValue) return true;
        return false;
    }
    /// <summary>
    /// Reads the table entry for the step direction: dx -1 is W, dx 1 is E, dy -1 is N, and
    /// anything else is S. The step must therefore be a unit straight move. A resulting cell that
    /// is blocked means the scan hit a wall, and null is returned.
    /// </summary>
    static StoredJumpNode GetStraightJP(GridCell cell, int dx, int dy)
    {
        PathUtil.scanedNodeStraight++;

        PathUtil.StraightScanWatch.Start();
        StoredJumpNode jumpNode;
        if (dx == -1)
        {
            jumpNode = jp[cell.x][cell.y][(int)Direction.W];
            // The target replaces the stored jump point when it lies on this line no further away.
            // Example: scanning west from x 8 with a stored point at x 2, a target at x 5 on the
            // same row wins. Its distance then comes from PathUtil.GetWeightedDistance.
            if (targetCell.y == cell.y && targetCell.x <= cell.x && (jumpNode == null || targetCell.x > jumpNode.cell.x))
            {
                float distTemp = PathUtil.GetWeightedDistance(cell, targetCell, gridMap);
                jumpNode = new StoredJumpNode(targetCell, distTemp);
            }
        }
        else if (dx == 1)
        {
            jumpNode = jp[cell.x][cell.y][(int)Direction.E];
            if (targetCell.y == cell.y && targetCell.x >= cell.x && (jumpNode == null || targetCell.x < jumpNode.cell.x))
            {
                float distTemp = PathUtil.GetWeightedDistance(cell, targetCell, gridMap);
                jumpNode = new StoredJumpNode(targetCell, distTemp);
            }
        }
        else if (dy == -1)
        {
            jumpNode = jp[cell.x][cell.y][(int)Direction.N];
            if (targetCell.x == cell.x && targetCell.y <= cell.y && (jumpNode == null || targetCell.y > jumpNode.cell.y))
            {
                float distTemp = PathUtil.GetWeightedDistance(cell, targetCell, gridMap);
                jumpNode = new StoredJumpNode(targetCell, distTemp);
            }
        }
        else
        {
            jumpNode = jp[cell.x][cell.y][(int)Direction.S];
            if (targetCell.x == cell.x && targetCell.y >= cell.y && (jumpNode == null || targetCell.y < jumpNode.cell.y))
            {
                float distTemp = PathUtil.GetWeightedDistance(cell, targetCell, gridMap);
                jumpNode = new StoredJumpNode(targetCell, distTemp);
            }
        }
        PathUtil.StraightScanWatch.Stop();

        if (jumpNode != null && jumpNode.cell.weight == GridCell.MaxValue)
        {
            return null;
        }

        return jumpNode;
    }
    /// <summary>
    /// Fills jp with four sweeps, one per direction, calling JumpStraight once per run of cells
    /// rather than once per cell. Every cell in a run shares the run's stopping cell. Its distance
    /// is the run total minus the weights of the cells already passed. The table must be rebuilt
    /// whenever cell weights change.
    /// </summary>
    public static void PreProcessGrid(IGridMap map)
    {
        gridMap = (GridMap)map;
        jp = new StoredJumpNode[PathUtil.width][][];
        for (int i = 0; i < PathUtil.width; i++)
        {
            jp[i] = new StoredJumpNode[PathUtil.height][];
            for (int j = 0; j < PathUtil.height; j++)
            {
                jp[i][j] = new StoredJumpNode[4];
            }
        }

        for (int y = 0; y < PathUtil.height; y++)
        { 
            for (int x = 0; x < PathUtil.width; x++)
            {
                // Blocked cells get no scan of their own. Their only entries come from a run that
                // ended on them.
                if (gridMap.gridArrayXY[x][y].weight == GridCell.MaxValue) continue;
                (GridCell cell, float dist) jumpPoint = JumpStraight(gridMap.gridArrayXY[x][y], 1, 0);
                float storeDist = jumpPoint.dist;
                if (jumpPoint.cell == null) break;
                // Example: eastward weights 1, 2 and 3, stopping at the third cell, give stored
                // distances 6, 5 and 3.
                for (; x <= jumpPoint.cell.x; x++)
                {
                    jp[x][y][(int)Direction.E] = new StoredJumpNode(jumpPoint.cell, storeDist);
                    storeDist -= gridMap.gridArrayXY[x][y].weight;
                }
                // Steps back one so that the outer increment resumes just past the stopping cell.
                x--;
            }
        }
        for (int y = 0; y < PathUtil.height; y++)
        {
            for (int x = PathUtil.width - 1; x >= 0; x--)
            {
                if (gridMap.gridArrayXY[x][y].weight == GridCell.MaxValue) continue;
                (GridCell cell, float dist) jumpPoint = JumpStraight(gridMap.gridArrayXY[x][y], -1, 0);
                float storeDist = jumpPoint.dist;
                if (jumpPoint.cell == null) break;
                for (; x >= jumpPoint.cell.x; x--)
                {
                    jp[x][y][(int)Direction.W] = new StoredJumpNode(jumpPoint.cell, storeDist);
                    storeDist -= gridMap.gridArrayXY[x][y].weight;
                }
                // Mirror of the eastward step-back, for the decreasing sweep.
                x++;
            }
        }
        for (int x = 0; x < PathUtil.width; x++)
        {
            for (int y = 0; y < PathUtil.height; y++)
            {
                if (gridMap.gridArrayXY[x][y].weight == GridCell.MaxValue) continue;
                (GridCell cell, float dist) jumpPoint = JumpStraight(gridMap.gridArrayXY[x][y], 0, 1);
                float storeDist = jumpPoint.dist;
                if (jumpPoint.cell == null) break;
                // South is increasing y and North is decreasing y, matching the dy mapping in
                // GetStraightJP.
                for (; y <= jumpPoint.cell.y; y++)
                {
                    jp[x][y][(int)Direction.S] = new StoredJumpNode(jumpPoint.cell, storeDist);
                    storeDist -= gridMap.gridArrayXY[x][y].weight;
                }
                y--;
            }
        }
        for (int x = 0; x < PathUtil.width; x++)
        {
            for (int y = PathUtil.height - 1; y >= 0; y--)
            {
                if (gridMap.gridArrayXY[x][y].weight == GridCell.MaxValue) continue;
                (GridCell cell, float dist) jumpPoint = JumpStraight(gridMap.gridArrayXY[x][y], 0, -1);
                float storeDist = jumpPoint.dist;
                if (jumpPoint.cell == null) break;
                for (; y >= jumpPoint.cell.y; y--)
                {
                    jp[x][y][(int)Direction.N] = new StoredJumpNode(jumpPoint.cell, storeDist);
                    storeDist -= gridMap.gridArrayXY[x][y].weight;
                }
                y++;
            }
        }
    }
    /// <summary>
    /// Scans along (dx, dy) and returns the first cell with a forced neighbour, or the first
    /// blocked cell ahead. It also returns the summed weights of the cells from cell through it.
    /// Here, a forced neighbour is a walkable forward side diagonal whose side cell is strictly
    /// heavier. Neighbour indices are not range-checked, so the scan relies on reaching a blocked
    /// cell before the grid edge.
    /// </summary>
    static (GridCell cell, float dist) JumpStraight(GridCell cell, int dx, int dy)
    {
        if (dx != 0)
        {
            if ((gridMap.gridArrayXY[cell.x + dx][cell.y + 1].weight != GridCell.MaxValue && cell.weight < gridMap.gridArrayXY[cell.x][cell.y + 1].weight)
                || (gridMap.gridArrayXY[cell.x + dx][cell.y - 1].weight != GridCell.MaxValue && cell.weight < gridMap.gridArrayXY[cell.x][cell.y - 1].weight))
            {
                return (cell, cell.weight);
            }
        }
        else
        {
            if ((gridMap.gridArrayXY[cell.x + 1][cell.y + dy].weight != GridCell.MaxValue && cell.weight < gridMap.gridArrayXY[cell.x + 1][cell.y].weight)
                || (gridMap.gridArrayXY[cell.x - 1][cell.y + dy].weight != GridCell.MaxValue && cell.weight < gridMap.gridArrayXY[cell.x - 1][cell.y].weight))
            {
                return (cell, cell.weight);
            }
        }

        // A wall ends the run. The wall itself is returned with its MaxValue weight, and
        // GetStraightJP later turns it into null.
        if (gridMap.gridArrayXY[cell.x + dx][cell.y + dy].weight == GridCell.MaxValue)
            return (gridMap.gridArrayXY[cell.x + dx][cell.y + dy], gridMap.gridArrayXY[cell.x + dx][cell.y + dy].weight);

        var val = JumpStraight(gridMap.gridArrayXY[cell.x + dx][cell.y + dy], dx, dy);
        // Each level adds its own weight on return, so the start cell's weight is included in the
        // total.
        return (val.cell, val.dist + cell.weight);
    }
}
