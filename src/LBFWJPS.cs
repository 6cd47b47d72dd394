/*
 * Runs a weighted-grid A* search as a Unity coroutine. Each cell carries a traversal weight,
 * GridCell.MaxValue marks a blocked cell, and successors come from jump-point pruning and jumping
 * instead of single steps. FindPath pops the lowest-f cell from PathUtil.fScore, and
 * IdentifySuccessor turns it into jump nodes by pruning neighbours with GetPrunedNeighbor, then
 * scanning straight with GetStraightJP or diagonally with NewJumpDiagonal. Straight scans are
 * cached per row and column as sorted runs holding a jump cell, the run's far end and its average
 * weight, so a repeat scan is a binary search and one multiplication. On a miss the FindJP*
 * methods walk the run both ways with the JumpStraight* and FindOtherSide* recursions and insert
 * the new entry. All state is static: FindPath sets the target, map and heuristic weight for every
 * helper, the caches outlive a search until ClearJPLists drops them, and the outcome is written to
 * PathUtil.result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Every member is static, so one set of fields (target, map, heuristic weight, successor buffer,
/// caches) is shared by all calls, and the helpers read whatever the current FindPath call stored.
/// </summary>
public class LBFWJPS
{

    #region Fields

    /// <summary>
    /// Start cell of the current search; among the shown methods only FindPath reads it.
    /// </summary>
    private static GridCell startCell = null;
    /// <summary>
    /// Target of the current search: the scanners stop at it, GetStraightJP cuts cached runs short
    /// at it, and IdentifySuccessor stops listing neighbours once it is adjacent.
    /// </summary>
    private static GridCell targetCell = null;
    /// <summary>
    /// Overwritten by each FindPath call's weight argument before any heuristic is computed, then
    /// passed to every PathUtil.HursticDistance call.
    /// </summary>
    private static float w = 2.0f;
    /// <summary>
    /// Concrete map taken from the IGridMap argument; helpers index gridArrayXY[x][y] with x±1 and
    /// y±1 offsets and no bounds checks, so every cell the search reaches needs in-range neighbours
    /// on all eight sides or the indexing throws.
    /// </summary>
    private static GridMap gridMap;
    private static Stopwatch calcWatch = new Stopwatch();
    /// <summary>
    /// Public profiling timers: realJumpWatch covers the JumpStraight* walks, otherSideJumpWatch
    /// the FindOtherSide* walks, saveJPWatch cache insertion, and saveJPWatchY vertical insertion
    /// only; FindPath resets them at the start and logs some on success.
    /// </summary>
    public static Stopwatch realJumpWatch = new Stopwatch();
    public static Stopwatch otherSideJumpWatch = new Stopwatch();
    public static Stopwatch saveJPWatch = new Stopwatch();
    public static Stopwatch saveJPWatchY = new Stopwatch();
    //Stored Jump Nodes
    public static List<EstimatedStoredJumpNode>[] EastJumpNodes;
    /// <summary>
    /// Indexed by row y. A West entry covers the x range from its jump cell (west end) to
    /// otherSideValue (east end), an East entry covers otherSideValue up to its jump cell (east
    /// end), and both lists stay in ascending x so lookups can binary-search them.
    /// </summary>
    public static List<EstimatedStoredJumpNode>[] WestJumpNodes;
    /// <summary>
    /// Indexed by column x. North steps toward smaller y, so a North entry spans cell.y up to
    /// otherSideValue and a South entry spans otherSideValue up to cell.y; both lists stay in
    /// ascending y.
    /// </summary>
    public static List<EstimatedStoredJumpNode>[] NorthJumpNodes;
    public static List<EstimatedStoredJumpNode>[] SouthJumpNodes;
    /// <summary>
    /// Reused output buffer of IdentifySuccessor: the list it returns is this object and is cleared
    /// on the next call, so FindPath finishes iterating it before expanding another cell.
    /// </summary>
    private static List<StoredJumpNode> successors = new List<StoredJumpNode>();
    /// <summary>
    /// Scratch slot for the jump node built for one neighbour inside IdentifySuccessor.
    /// </summary>
    private static StoredJumpNode jumpNode;
    /// <summary>
    /// Reset at the start of each search and logged with the other statistics when the target is
    /// found.
    /// </summary>
    private static int savedJPNull = 0;
    private static int savedJPBlock = 0;
    /// <summary>
    /// Counts every JumpStraight* and FindOtherSide* call in the current search; logged as the
    /// "search jp" figure.
    /// </summary>
    private static int jumpSt = 0;

    #endregion

    /// <summary>
    /// Find Path
    /// </summary>
    /// <param name="GridMap">Grid Map</param>
    /// <param name="start">Start Node (x, y)</param>
    /// <param name="target">Target Node (x, y)</param>
    /// <param name="diagonalMoveAlowed">Diagonal Move Allowed</param>
    /// <param name="weight">Heuristic Weight</param>
    /// <returns></returns>
    public static IEnumerator FindPath(IGridMap GridMap, (int x, int y) start, (int x, int y) target, bool diagonalMoveAlowed = false, float weight = 2f)
    {
        // Per-search counters start at zero; the jump-node caches are not cleared here, so runs
        // cached by earlier searches are reused.
        savedJPBlock = 0;
        savedJPNull = 0;
        jumpSt = 0;

        // The caches are allocated only when missing, that is on the first search or after
        // ClearJPLists.
        if (EastJumpNodes == null)
        {

            // One list per row, sized by PathUtil.height, because horizontal runs are looked up by
            // y.
            EastJumpNodes = new List<EstimatedStoredJumpNode>[PathUtil.height];
            WestJumpNodes = new List<EstimatedStoredJumpNode>[PathUtil.height];

            // One list per column, sized by PathUtil.width, because vertical runs are looked up by
            // x.
            NorthJumpNodes = new List<EstimatedStoredJumpNode>[PathUtil.width];
            SouthJumpNodes = new List<EstimatedStoredJumpNode>[PathUtil.width];

            for (int i = 0; i < PathUtil.height; i++)
            {
                EastJumpNodes[i] = new List<EstimatedStoredJumpNode>();
                WestJumpNodes[i] = new List<EstimatedStoredJumpNode>();
            }

            for (int i = 0; i < PathUtil.width; i++)
            {
                NorthJumpNodes[i] = new List<EstimatedStoredJumpNode>();
                SouthJumpNodes[i] = new List<EstimatedStoredJumpNode>();
            }

        }


        otherSideJumpWatch.Reset();
        realJumpWatch.Reset();
        saveJPWatch.Reset();
        saveJPWatchY.Reset();
        //Initialize Fields
        calcWatch.Reset();
        // Must be set before the first HursticDistance call just below.
        w = weight;
        // Explicit reference cast: an IGridMap that is not a GridMap throws InvalidCastException
        // here.
        gridMap = (GridMap) GridMap;
        //Get Start and Target Node
        startCell = gridMap.gridArrayXY[start.x][start.y];
        targetCell = gridMap.gridArrayXY[target.x][target.y];
        //Set start Node as F
        PathUtil.SetGScore(startCell.x, startCell.y, 0);
        PathUtil.fScore.Enqueue(startCell, PathUtil.HursticDistance(startCell, targetCell, w));
        // The open flag mirrors membership in fScore and later decides between Enqueue and
        // UpdatePriority.
        PathUtil.SetOpen(startCell.x, startCell.y, true);
        // An empty open list means every reachable jump node was expanded without reaching the
        // target, which ends in the failure result after the loop.
        while (PathUtil.fScore.Count != 0)
        {
            // Paused so time spent waiting for visualisation is not counted; it restarts before
            // the expansion work.
            PathUtil.totalWatch.Stop();
            // Peak open-list size statistic.
            if (PathUtil.fScore.Count > PathUtil.maxOpenListLength)
            {
                PathUtil.maxOpenListLength = PathUtil.fScore.Count;
            }

            //Event For Visualization
            if (PathUtil.StepDelay != 0)
            {
                // StepDelay 0 skips visualisation; -1 is manual stepping, where the coroutine
                // yields until Go2NextStep is set; any other value waits stepDelayWait once per
                // iteration.
                PathUtil.StepDone();
                if (PathUtil.StepDelay == -1)
                {
                    while (!PathUtil.Go2NextStep)
                    {
                        yield return PathUtil.manualDelayChecker;
                    }

                    //Because Of Delay 0.1s For Emergency Stop
                    if (PathUtil.StepDelay == -1)
                    {
                        // Re-armed only while still in manual mode, so the next iteration waits
                        // for another step request; if the mode changed during the wait the flag
                        // is left as it is.
                        PathUtil.Go2NextStep = false;
                    }
                }
                else
                {
                    yield return PathUtil.stepDelayWait;
                }
            }

            //Expand Node
            PathUtil.totalWatch.Start();
            PathUtil.ExpandWatch.Start();
            // Lowest f first; clearing its open flag keeps IsOpen in step with the queue.
            GridCell current = PathUtil.fScore.Dequeue();
            PathUtil.SetOpen(current.x, current.y, false);
            PathUtil.expandedNode++;

            //Target Found
            if (current.IsEquals(targetCell))
            {
                //Calculate Time
                PathUtil.totalWatch.Stop();
                // Search statistics go to the Unity console only on success.
                UnityEngine.Debug.Log("saved null: " + savedJPNull);
                UnityEngine.Debug.Log("saved block: " + savedJPBlock);
                UnityEngine.Debug.Log("search jp: " + jumpSt);

                UnityEngine.Debug.Log("WatchY: " + saveJPWatchY.Elapsed.TotalMilliseconds);
                UnityEngine.Debug.Log("RealJump: " + realJumpWatch.Elapsed.TotalMilliseconds);
                UnityEngine.Debug.Log("otherSide: " + otherSideJumpWatch.Elapsed.TotalMilliseconds);
                UnityEngine.Debug.Log(PathUtil.distNumber);
                UnityEngine.Debug.Log(PathUtil.distNumberAll);
                UnityEngine.Debug.Log(PathUtil.ExpandWatch.Elapsed.TotalMilliseconds);
                UnityEngine.Debug.Log(calcWatch.Elapsed.TotalMilliseconds);
                //return result

                var result = PathUtil.ReconstructPath(current, gridMap);
                PathUtil.result = (true, result.Item1, result.Item2);
                // Ends the coroutine immediately after the result is stored.
                yield break;
            }

            // Closing before successors are built matters: IdentifySuccessor and NewJumpDiagonal
            // drop closed cells, so a jump that lands back on this cell is ignored.
            PathUtil.SetClose(current.x, current.y);
            // Successor search is timed by ScanWatch inside IdentifySuccessor, so ExpandWatch is
            // paused around it.
            PathUtil.ExpandWatch.Stop();


            //Identify Successors
            List<StoredJumpNode> currentSuccessors = IdentifySuccessor(current);
            PathUtil.ExpandWatch.Start();

            foreach (var successor in currentSuccessors)
            {

                PathUtil.expandedNeighborNode++;

                //Calculate GScore
                float tempG = PathUtil.GetGScore(current.x, current.y) + successor.distance;

                //if found better result update F
                if (tempG < PathUtil.GetGScore(successor.cell.x, successor.cell.y))
                {
                    PathUtil.SetGScore(successor.cell.x, successor.cell.y, tempG);
                    // The parent link feeds path reconstruction and, through GetDxDy, the
                    // direction used to prune this cell's neighbours when it is expanded.
                    PathUtil.SetParent(successor.cell.x, successor.cell.y, current);

                    // A cell that is not open has never been queued, since closed ones are
                    // filtered out by IdentifySuccessor, so it is pushed; an open one has its
                    // priority changed in place.
                    if (!PathUtil.IsOpen(successor.cell.x, successor.cell.y))
                    {
                        PathUtil.fScore.Enqueue(successor.cell, tempG + PathUtil.HursticDistance(successor.cell, targetCell, w));
                        PathUtil.SetOpen(successor.cell.x, successor.cell.y, true);
                    }
                    else
                    {
                        PathUtil.fScore.UpdatePriority(successor.cell, tempG + PathUtil.HursticDistance(successor.cell, targetCell, w));
                    }

                }
            }
            PathUtil.ExpandWatch.Stop();
        }

        // Open list exhausted: the result records failure with zero and null.
        PathUtil.result = (false, 0, null);
    }

    //to find successor 
    private static List<StoredJumpNode> IdentifySuccessor(GridCell cell)
    {
        // Cleared because the same list object is returned on every call.
        successors.Clear();
        //Equivalent to Prune Function in article
        GridCell parentCell = null;

        // The start cell has no parent, which leaves parentCell null.
        if (PathUtil.GetParent(cell.x, cell.y) != null)
        {
            parentCell = PathUtil.GetParent(cell.x, cell.y);
        }

        //equivalent to "d" in the article 
        var delta = parentCell == null ? (-2, 0) : PathUtil.GetDxDy(parentCell, cell);


        foreach (var neighbor in GetPrunedNeighbor(cell, delta.Item1, delta.Item2))
        {
            // Neighbours are adjacent, so dx and dy are each -1, 0 or 1 and never both 0.
            int dx = neighbor.x - cell.x;
            int dy = neighbor.y - cell.y;

            PathUtil.ScanWatch.Start();
            // A zero component means a straight move, which goes through the cached straight runs.
            if (dx == 0 || dy == 0)
            {
                jumpNode = GetStraightJP(neighbor, dx, dy);
            }
            else
            {
                (GridCell cell, float dist) diagonalJumpResult = NewJumpDiagonal(neighbor, dx, dy);
                // NewJumpDiagonal returns the summed weights of the diagonal cells it crossed, and
                // 1.41421 (√2) turns that into diagonal cost. Example: cells of weight 1, 2 and 1
                // give 4 × 1.41421 ≈ 5.66. A (null, 0) result still builds a node, which the check
                // below rejects.
                jumpNode = new StoredJumpNode(diagonalJumpResult.cell, diagonalJumpResult.dist * 1.41421f);
            }

            PathUtil.ScanWatch.Stop();
            // Straight scans may return null and diagonal ones a null cell; jump nodes that are
            // already closed have been expanded and are skipped.
            if (jumpNode != null && jumpNode.cell != null && !PathUtil.IsClose(jumpNode.cell.x, jumpNode.cell.y))
            {
                successors.Add(jumpNode);
            }

            // When the target is an adjacent neighbour the remaining neighbours are skipped; the
            // list keeps whatever was added so far, including the target's jump node if it was
            // accepted.
            if (targetCell.IsEquals(neighbor))
            {
                //return successors when target found
                return successors;
            }
        }

        return successors;
    }

    //Function returns first found jump node and distance from start node
    private static (GridCell cell, float dist) NewJumpDiagonal(GridCell neighborCell, int dx, int dy)
    {
        // A closed cell ends the diagonal with no jump node.
        if (PathUtil.IsClose(neighborCell.x, neighborCell.y))
        {
            return (null, 0F);
        }


        // The target always counts as a jump node; only its own weight is counted at this depth,
        // and each caller level adds its weight on return.
        if (targetCell.IsEquals(neighborCell))
        {
            return (neighborCell, neighborCell.weight);
        }



        //1-checking  diagonal forced points
        if (dx != 0 && dy != 0)
        {
            PathUtil.scanedNodeDiagonal++;
            // Weighted forced-neighbour test: the cell one step back on x and forward on y is open
            // and this cell weighs at most half of the side cell (x-dx, y), so passing through
            // here is cheaper; the second clause mirrors it on the other axis. A blocked side cell
            // always passes. Example: weight 1 here and 2 at the side gives 2 <= 2, so this cell
            // is returned.
            if ((gridMap.gridArrayXY[neighborCell.x - dx][neighborCell.y + dy].weight != GridCell.MaxValue &&
                 neighborCell.weight * 2 <= gridMap.gridArrayXY[neighborCell.x - dx][neighborCell.y].weight) ||
                (gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y - dy].weight != GridCell.MaxValue &&
                 neighborCell.weight * 2 <= gridMap.gridArrayXY[neighborCell.x][neighborCell.y - dy].weight))
            {
                return (neighborCell, neighborCell.weight);
            }


            //2-Search straight jump points
            if ((IsWalkable(gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y]) &&
                 (GetStraightJP(gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y], dx, 0) != null)) ||
                (IsWalkable(gridMap.gridArrayXY[neighborCell.x][neighborCell.y + dy]) &&
                 (GetStraightJP(gridMap.gridArrayXY[neighborCell.x][neighborCell.y + dy], 0, dy) != null)))
            {
                return (neighborCell, neighborCell.weight);
            }
        }

        // A blocked next diagonal cell ends the scan with no jump node.
        if ((gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y + dy].weight == GridCell.MaxValue))
        {
            return (null, 0F);
        }

        //3-Call Recursively
        var diagonalResult = NewJumpDiagonal(gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y + dy], dx, dy);
        return (diagonalResult.cell, diagonalResult.Item2 + neighborCell.weight);
    }

    //pruning out neighbors
    public static List<GridCell> GetPrunedNeighbor(GridCell cell, int dx, int dy)
    {
        List<GridCell> successors;

        //if no parent, return all neighbors
        if (dx == -2)
        {
            successors = new List<GridCell>(8);
            //straight
            if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y]))
            {
                successors.Add(gridMap.gridArrayXY[cell.x + 1][cell.y]);
            }

            if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y]))
            {
                successors.Add(gridMap.gridArrayXY[cell.x - 1][cell.y]);
            }

            if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + 1]))
            {
                successors.Add(gridMap.gridArrayXY[cell.x][cell.y + 1]);
            }

            if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y - 1]))
            {
                successors.Add(gridMap.gridArrayXY[cell.x][cell.y - 1]);
            }

            //diagonal
            if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y + 1]))
            {
                successors.Add(gridMap.gridArrayXY[cell.x + 1][cell.y + 1]);
            }

            if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y - 1]))
            {
                successors.Add(gridMap.gridArrayXY[cell.x - 1][cell.y - 1]);
            }

            if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y - 1]))
            {
                successors.Add(gridMap.gridArrayXY[cell.x + 1][cell.y - 1]);
            }

            if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y + 1]))
            {
                successors.Add(gridMap.gridArrayXY[cell.x - 1][cell.y + 1]);
            }
        }
        else
        {
            // At most five cells are added in any branch below; 3 is only the initial capacity.
            successors = new List<GridCell>(3);
            //diagonal 
            if (dx != 0 && dy != 0)
            {
                //over lap
                if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y + dy]))
                {
                    successors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y + dy]);
                }

                //check corner neighbors
                if ((IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y]) && cell.weight <= gridMap.gridArrayXY[cell.x][cell.y - dy]
                    .weight))
                {
                    successors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y]);
                }

                if ((IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + dy]) && cell.weight <= gridMap.gridArrayXY[cell.x - dx][cell.y]
                    .weight))
                {
                    successors.Add(gridMap.gridArrayXY[cell.x][cell.y + dy]);
                }

                // A back-diagonal cell is forced only when the cell behind weighs at least twice
                // this one, which a wall (MaxValue) satisfies. Example: weight 1 here and 3 behind
                // gives 2 <= 3, so (x+dx, y-dy) is kept.
                if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y - dy]) &&
                    2 * cell.weight <= gridMap.gridArrayXY[cell.x][cell.y - dy].weight)
                {
                    successors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y - dy]);
                }

                if (IsWalkable(gridMap.gridArrayXY[cell.x - dx][cell.y + dy]) &&
                    2 * cell.weight <= gridMap.gridArrayXY[cell.x - dx][cell.y].weight)
                {
                    successors.Add(gridMap.gridArrayXY[cell.x - dx][cell.y + dy]);
                }
            }

            //Straight vertical
            else if (dx == 0)
            {
                // Vertical travel keeps the cell ahead; a side diagonal is added when the side
                // cell is heavier than this one.
                if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + dy]))
                {
                    successors.Add(gridMap.gridArrayXY[cell.x][cell.y + dy]);
                }

                if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y + dy]) &&
                    cell.weight < gridMap.gridArrayXY[cell.x + 1][cell.y].weight)
                {
                    successors.Add(gridMap.gridArrayXY[cell.x + 1][cell.y + dy]);

                    // The side cell itself is added when five times this cell's weight is below
                    // the weight behind plus the side weight. Example: weight 1 with 3 behind and
                    // 3 at the side gives 5 < 6, kept; with 2 and 2 it gives 5 < 4, dropped.
                    if (5 * cell.weight < (gridMap.gridArrayXY[cell.x][cell.y - dy].weight +
                                            gridMap.gridArrayXY[cell.x + 1][cell.y].weight))
                    {
                        successors.Add(gridMap.gridArrayXY[cell.x + 1][cell.y]);
                    }
                }

                // Mirror of the check above for the x - 1 side.
                if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y + dy]) &&
                    cell.weight < gridMap.gridArrayXY[cell.x - 1][cell.y].weight)
                {
                    successors.Add(gridMap.gridArrayXY[cell.x - 1][cell.y + dy]);

                    if (5 * cell.weight < (gridMap.gridArrayXY[cell.x][cell.y - dy].weight +
                                            gridMap.gridArrayXY[cell.x - 1][cell.y].weight))
                    {
                        successors.Add(gridMap.gridArrayXY[cell.x - 1][cell.y]);
                    }
                }

            }
            else
            {
                //Straight horizontal
                if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y]))
                {
                    successors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y]);
                }


                if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y + 1]) &&
                    cell.weight < gridMap.gridArrayXY[cell.x][cell.y + 1].weight)
                {
                    successors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y + 1]);

                    // Same five-times rule, using the cell behind on x and the side cell on y.
                    if (5 * cell.weight < (gridMap.gridArrayXY[cell.x - dx][cell.y].weight +
                                            gridMap.gridArrayXY[cell.x][cell.y + 1].weight))
                    {
                        successors.Add(gridMap.gridArrayXY[cell.x][cell.y + 1]);
                    }
                }


                if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y - 1]) &&
                    cell.weight < gridMap.gridArrayXY[cell.x][cell.y - 1].weight)
                {
                    successors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y - 1]);

                    if (5 * cell.weight < (gridMap.gridArrayXY[cell.x - dx][cell.y].weight +
                                            gridMap.gridArrayXY[cell.x][cell.y - 1].weight))
                    {
                        successors.Add(gridMap.gridArrayXY[cell.x][cell.y - 1]);
                    }
                }
            }
        }

        // The list is empty when every candidate is blocked or pruned.
        return successors;
    }

    //Calculate Distance Between Two Nodes
    private static float dist(GridCell cell1, GridCell cell2)
    {
        // Straight pairs cost the two weights summed, diagonal pairs that sum times 1.41421.
        // Example: weights 1 and 3 on a diagonal give 4 × 1.41421 ≈ 5.66.
        return (cell1.x == cell2.x || cell1.y == cell2.y)
            ? cell1.weight + cell2.weight
            : (cell1.weight + cell2.weight) * 1.41421f;
    }

    //Check Node is Obstacle
    private static bool IsWalkable(GridCell cell)
    {
        // GridCell.MaxValue is the obstacle marker; any other weight, including zero, is walkable.
        return (cell.weight == GridCell.MaxValue) ? false : true;
    }

    #region ComputeOfflineJPS

    //This Function Calculate Straight Jump Nodes
    private static StoredJumpNode GetStraightJP(GridCell cell, int dx, int dy)
    {
        PathUtil.scanedNodeStraight++;
        PathUtil.StraightScanWatch.Start();
        EstimatedStoredJumpNode storedJP;
        StoredJumpNode returnValue;
        // Direction is chosen by dx first, then dy; anything that is not west, east or north falls
        // into the south branch, so callers pass a unit straight direction.
        if (dx == -1)
        {
            storedJP = GetWestJP(cell);

            // Cached run first; only on a miss is the row walked and a new entry inserted.
            if (storedJP == null)
            {
                storedJP = FindJPWest(cell);

            }
            // A target on this row between the cached jump cell and the scan start lies inside the
            // run, so the result stops at the target; storedJP is never null here because
            // FindJPWest always returns an entry.
            if (targetCell.y == cell.y && targetCell.x <= cell.x)
            {
                // A copy ends at the target, so the cached entry keeps its own cell.
                if (storedJP == null || targetCell.x > storedJP.cell.x)
                    storedJP = new EstimatedStoredJumpNode(targetCell, storedJP.averageWeight, storedJP.otherSideValue);
            }

            // Cost is the run's average weight times the cells from the jump cell to the scan
            // start inclusive. Example: scanning from x 10 to a jump cell at x 6 with average 1.5
            // gives 1.5 × 5 = 7.5.
            returnValue = new StoredJumpNode(storedJP.cell, storedJP.averageWeight * (cell.x - storedJP.cell.x + 1));
        }
        else if (dx == 1)
        {
            // East runs are keyed by their east end, so the cell count below is jump x minus start
            // x plus one.
            storedJP = GetEastJP(cell);

            if (storedJP == null)
            {
                storedJP = FindJPEast(cell);
            }

            if (targetCell.y == cell.y && targetCell.x >= cell.x)
            { 
                if (storedJP == null || targetCell.x < storedJP.cell.x)
                    storedJP = new EstimatedStoredJumpNode(targetCell, storedJP.averageWeight, storedJP.otherSideValue);
            }

            returnValue = new StoredJumpNode(storedJP.cell, storedJP.averageWeight * (storedJP.cell.x - cell.x + 1));
        }
        else if (dy == -1)
        {
            

            // North steps toward smaller y, so the jump cell's y is at most the start's.
            storedJP = GetNorthJP(cell);

            if (storedJP == null)
            {
                storedJP = FindJPNorth(cell);
            }
            if (targetCell.x == cell.x && targetCell.y <= cell.y)
            {
                if (storedJP == null || targetCell.y > storedJP.cell.y)
                    storedJP = new EstimatedStoredJumpNode(targetCell, storedJP.averageWeight, storedJP.otherSideValue);
            }

            returnValue = new StoredJumpNode(storedJP.cell, storedJP.averageWeight * (cell.y - storedJP.cell.y + 1));
        }
        else
        {
            // South branch: the scan moves toward larger y.
            storedJP = GetSouthJP(cell);

            if (storedJP == null)
            {
                storedJP = FindJPSouth(cell);
            }
            if (targetCell.x == cell.x && targetCell.y >= cell.y)
            {
                if (storedJP == null || targetCell.y < storedJP.cell.y)
                    storedJP = new EstimatedStoredJumpNode(targetCell, storedJP.averageWeight, storedJP.otherSideValue);
            }
            returnValue = new StoredJumpNode(storedJP.cell, storedJP.averageWeight * (storedJP.cell.y - cell.y + 1));
        }
        // A run that ends at a wall has no average weight, so the way to a target on it is summed
        // cell by cell.
        if (storedJP.averageWeight == -1 && storedJP.cell == targetCell)
        {
            // The sum starts one cell behind the scan start, against the direction of travel.
            returnValue = new StoredJumpNode(targetCell, PathUtil.GetWeightedDistance(gridMap.gridArrayXY[cell.x - dx][cell.y - dy], targetCell, gridMap));
        }
        PathUtil.StraightScanWatch.Stop();

        // A run that ends at a wall stores the wall cell, which is not a jump node, so null is
        // returned and the computed cost is discarded; the cache entry stays for later lookups.
        return (storedJP.cell == null || storedJP.cell.weight == GridCell.MaxValue) ? null : returnValue;
    }

    //Search Stored Jump Nodes
    private static EstimatedStoredJumpNode GetWestJP(GridCell current)
    {

        // Binary search for the entry whose x range [cell.x, otherSideValue] contains current.x;
        // needs entries sorted ascending and not overlapping. Example: ranges 2..5 and 7..12 with
        // x 9: mid 0 gives 9 > 5, so the search moves right; mid 1 contains 9 and is returned. x 6
        // falls in no range and gives null.
        int astart = 0;
        int aEnd = WestJumpNodes[current.y].Count - 1;

        while (astart <= aEnd)
        {
            // For non-negative bounds this floor is the plain integer midpoint.
            int mid = (int)Math.Floor((float)(astart + aEnd) / 2);
            if (current.x > WestJumpNodes[current.y][mid].otherSideValue)
            astart = mid + 1;
            else if (current.x < WestJumpNodes[current.y][mid].cell.x)
                aEnd = mid - 1;
            else
            {
                return WestJumpNodes[current.y][mid];
            }
        }
        return null;
    }

    private static EstimatedStoredJumpNode GetEastJP(GridCell current)
    {
        // Same search over ranges [otherSideValue, cell.x], since east entries store the east end
        // as their cell.
        int astart = 0;
        int aEnd = EastJumpNodes[current.y].Count - 1;

        while (astart <= aEnd)
        {
            int mid = (int)Math.Floor((float)(astart + aEnd) / 2);
            if (current.x > EastJumpNodes[current.y][mid].cell.x)
                astart = mid + 1;
            else if (current.x < EastJumpNodes[current.y][mid].otherSideValue)
                aEnd = mid - 1;
            else
            {
                return EastJumpNodes[current.y][mid];
            }
        }
        return null;
    }


    private static EstimatedStoredJumpNode GetNorthJP(GridCell current)
    {
        // Vertical version over ranges [cell.y, otherSideValue] in column current.x.
        int astart = 0;
        int aEnd = NorthJumpNodes[current.x].Count - 1;

        while (astart <= aEnd)
        {
            int mid = (int)Math.Floor((float)(astart + aEnd) / 2);
            if (current.y > NorthJumpNodes[current.x][mid].otherSideValue)
                astart = mid + 1;
            else if (current.y < NorthJumpNodes[current.x][mid].cell.y)
                aEnd = mid - 1;
            else
            {
                return NorthJumpNodes[current.x][mid];
            }
        }
        return null;
    }

    private static EstimatedStoredJumpNode GetSouthJP(GridCell current)
    {
        // Ranges [otherSideValue, cell.y] in column current.x.
        int astart = 0;
        int aEnd = SouthJumpNodes[current.x].Count - 1;

        while (astart <= aEnd)
        {
            int mid = (int)Math.Floor((float)(astart + aEnd) / 2);
            if (current.y > SouthJumpNodes[current.x][mid].cell.y)
                astart = mid + 1;
            else if (current.y < SouthJumpNodes[current.x][mid].otherSideValue)
                aEnd = mid - 1;
            else
            {
                return SouthJumpNodes[current.x][mid];
            }
        }
        return null;
    }

    //This Function Find New Jump Node Horizontal(West) And Add To The List
    private static EstimatedStoredJumpNode FindJPWest(GridCell current)
    {
        //find real jump point
        realJumpWatch.Start();
        (GridCell jumpPoint, float dist) jumpResult = JumpStraightWest(current);
        realJumpWatch.Stop();

        otherSideJumpWatch.Start();
        //find other side of jump point
        (GridCell otherSide, float dist) OtherSideResult = FindOtherSideWest(gridMap.gridArrayXY[current.x + 1][current.y]);
        otherSideJumpWatch.Stop();
        //Find average weight of this jump point
        float averageWeight = ((jumpResult.dist + OtherSideResult.dist) / (OtherSideResult.otherSide.x - jumpResult.jumpPoint.x + 1));
        
        saveJPWatch.Start();
        //Create StoredJumpNode Object
        EstimatedStoredJumpNode newStoredNode;
        // Wall-ended runs get averageWeight -1 because their summed dist contains MaxValue, and
        // GetStraightJP handles -1 separately. Otherwise the two sums cover the whole run: x 3..7
        // with weights 1, 2, 1, 2, 4 and current at 5 gives 4 + 6 = 10 over 5 cells, an average of
        // 2.
        if (jumpResult.jumpPoint.weight == GridCell.MaxValue)
        {
            newStoredNode = new EstimatedStoredJumpNode(jumpResult.jumpPoint, -1, OtherSideResult.otherSide.x);
        }
        else
        {
            newStoredNode = new EstimatedStoredJumpNode(jumpResult.jumpPoint, averageWeight, OtherSideResult.otherSide.x);
        }

        //Search In List
        int astart = 0;
        // Looks for an entry with the same jump cell; if one is found only its otherSideValue is
        // replaced with current.x, otherwise astart ends at the index that keeps the list sorted.
        int aEnd = WestJumpNodes[current.y].Count - 1;
        bool findBefore = false;
        while (astart <= aEnd)
        {
            int mid = (int)Math.Floor((float)(astart + aEnd) / 2);
            if (WestJumpNodes[current.y][mid].cell == jumpResult.jumpPoint)
            {
                findBefore = true;
                WestJumpNodes[current.y][mid].otherSideValue = current.x;
                // Logged at error level, though the method then carries on and returns the new
                // entry.
                UnityEngine.Debug.LogError("Update Old");
                break;
            }

            if (newStoredNode.otherSideValue < WestJumpNodes[current.y][mid].cell.x)
            {
                aEnd = mid - 1;
            }
            
            else if (newStoredNode.otherSideValue > WestJumpNodes[current.y][mid].otherSideValue)
            {
                astart = mid + 1;
            }
        }

        if (!findBefore)
        {
            // When the loop stops, astart is aEnd + 1, so the ceiling of their half equals astart.
            // Example: astart 2, aEnd 1 gives ceil(1.5) = 2.
            WestJumpNodes[current.y].Insert((int)Math.Ceiling((float)(astart + aEnd) / 2), newStoredNode);
        }

        saveJPWatch.Stop();
        return newStoredNode;
    }

    //This Function Find New Jump Node Horizontal(East) And Add To The List
    private static EstimatedStoredJumpNode FindJPEast(GridCell current)
    {
        //find real jump point
        realJumpWatch.Start();
        (GridCell jumpPoint, float dist) jumpResult = JumpStraightEast(current);
        realJumpWatch.Stop();

        // East mirror: the far end is found by walking west from current.x - 1, toward the run's
        // other end.
        otherSideJumpWatch.Start();
        //find other side of jump point
        (GridCell otherSide, float dist) OtherSideResult = FindOtherSideEast(gridMap.gridArrayXY[current.x - 1][current.y]);
        otherSideJumpWatch.Stop();

        //Find average weight of this jump point
        float averageWeight = ((jumpResult.dist + OtherSideResult.dist) / (jumpResult.Item1.x - OtherSideResult.otherSide.x + 1));
        
        saveJPWatch.Start();
        //Create StoredJumpNode Object
        EstimatedStoredJumpNode newStoredNode;
        // Run length is jump x minus far-end x plus one, since the jump cell is the east end.
        if (jumpResult.jumpPoint.weight == GridCell.MaxValue)
        {
            newStoredNode = new EstimatedStoredJumpNode(jumpResult.jumpPoint, -1, OtherSideResult.otherSide.x);
        }
        else
        {
            newStoredNode = new EstimatedStoredJumpNode(jumpResult.jumpPoint, averageWeight, OtherSideResult.otherSide.x);
        }
        //Search In List
        int astart = 0;
        // East entries span [otherSideValue, cell.x], so the comparisons below use the fields the
        // other way round from the west list.
        int aEnd = EastJumpNodes[current.y].Count - 1;
        bool findBefore = false;
        while (astart <= aEnd)
        {
            int mid = (int)Math.Floor((float)(astart + aEnd) / 2);
            if (EastJumpNodes[current.y][mid].cell == jumpResult.jumpPoint)
            {
                findBefore = true;
                EastJumpNodes[current.y][mid].otherSideValue = current.x;
                UnityEngine.Debug.LogError("Update Old");
                break;
            }

            if (newStoredNode.otherSideValue < EastJumpNodes[current.y][mid].otherSideValue)
            {
                aEnd = mid - 1;
            }

            else if (newStoredNode.otherSideValue > EastJumpNodes[current.y][mid].cell.x)
            {
                astart = mid + 1;
            }
        }
        if (!findBefore)
        {
            // Same insertion-index rule as the west list.
            EastJumpNodes[current.y].Insert((int)Math.Ceiling((float)(astart + aEnd) / 2), newStoredNode);
        }
        saveJPWatch.Stop();
        return newStoredNode;
    }

    //This Function Find New Jump Node Vertical(North) And Add To The List
    private static EstimatedStoredJumpNode FindJPNorth(GridCell current)
    {
        //find real jump point
        realJumpWatch.Start();
        (GridCell jumpPoint, float dist) jumpResult = JumpStraightNorth(current);
        realJumpWatch.Stop();

        // North walks toward smaller y; the far end is found walking toward larger y from
        // current.y + 1.
        otherSideJumpWatch.Start();
        //find other side of jump point
        (GridCell otherSide, float dist) OtherSideResult = FindOtherSideNorth(gridMap.gridArrayXY[current.x][current.y + 1]);
        otherSideJumpWatch.Stop();

        //average
        float averageWeight = ((jumpResult.dist + OtherSideResult.dist) / (OtherSideResult.otherSide.y - jumpResult.jumpPoint.y + 1));
        
        
        
        saveJPWatch.Start();
        // saveJPWatchY times only vertical insertions.
        saveJPWatchY.Start();
        EstimatedStoredJumpNode newStoredNode;
        if (jumpResult.jumpPoint.weight == GridCell.MaxValue)
        {
            newStoredNode = new EstimatedStoredJumpNode(jumpResult.jumpPoint, -1, OtherSideResult.otherSide.y);
        }
        else
        {
            newStoredNode = new EstimatedStoredJumpNode(jumpResult.jumpPoint, averageWeight, OtherSideResult.otherSide.y);
        }
        
        //search
        int astart = 0;
        int aEnd = NorthJumpNodes[current.x].Count - 1;
        bool findBefore = false;
        while (astart <= aEnd)
        {
            int mid = (int)Math.Floor((float)(astart + aEnd) / 2);
            // Unlike the horizontal lists, a matching entry here is updated without logging.
            if (NorthJumpNodes[current.x][mid].cell == jumpResult.jumpPoint)
            {
                findBefore = true;
                NorthJumpNodes[current.x][mid].otherSideValue = current.y; 
                break;
            }

            
            if (newStoredNode.otherSideValue < NorthJumpNodes[current.x][mid].cell.y)
            {
                aEnd = mid - 1;
            }
            
            else if (newStoredNode.otherSideValue > NorthJumpNodes[current.x][mid].otherSideValue)
            {
                astart = mid + 1;
            }

        }

        if (!findBefore)
        {
            // Same insertion-index rule as the horizontal lists.
            NorthJumpNodes[current.x].Insert((int)Math.Ceiling((float)(astart + aEnd)/2), newStoredNode);
        }
        saveJPWatchY.Stop();
        saveJPWatch.Stop();
        return newStoredNode;
    }

    //This Function Find New Jump Node Vertical(South) And Add To The List
    private static EstimatedStoredJumpNode FindJPSouth(GridCell current)
    {
        //find real jump point 
        realJumpWatch.Start();
        (GridCell jumpPoint, float dist) jumpResult = JumpStraightSouth(current);
        realJumpWatch.Stop();

        // South walks toward larger y; the far end is found walking toward smaller y from
        // current.y - 1, and the run length is jump y minus far-end y plus one.
        otherSideJumpWatch.Start();
        //find other side of jump point
        (GridCell otherSide, float dist) OtherSideResult = FindOtherSideSouth(gridMap.gridArrayXY[current.x][current.y - 1]);
        otherSideJumpWatch.Stop();

        //average
        float averageWeight = ((jumpResult.dist + OtherSideResult.dist) / (jumpResult.Item1.y - OtherSideResult.otherSide.y + 1));

        //Create StoredJumpNode Object

        saveJPWatchY.Start();
        saveJPWatch.Start();
        EstimatedStoredJumpNode newStoredNode;
        if (jumpResult.jumpPoint.weight == GridCell.MaxValue)
        {
            newStoredNode = new EstimatedStoredJumpNode(jumpResult.jumpPoint, -1, OtherSideResult.otherSide.y);
        }
        else
        {
            newStoredNode = new EstimatedStoredJumpNode(jumpResult.jumpPoint, averageWeight, OtherSideResult.otherSide.y);
        }

        //search
        int astart = 0;
        int aEnd = SouthJumpNodes[current.x].Count - 1;
        bool findBefore = false;
        while (astart <= aEnd)
        {
            int mid = (int)Math.Floor((float)(astart + aEnd) / 2);
            
            // Same find-or-insert search as the north list, with the range bounds swapped because
            // south entries store their larger-y end as the cell.
            if (SouthJumpNodes[current.x][mid].cell == jumpResult.jumpPoint)
            {
                findBefore = true;
                SouthJumpNodes[current.x][mid].otherSideValue = current.y;
                break;
            }

            if (newStoredNode.otherSideValue < SouthJumpNodes[current.x][mid].otherSideValue)
            {
                aEnd = mid - 1;
            }
            
            else if (newStoredNode.otherSideValue > SouthJumpNodes[current.x][mid].cell.y)
            {
                astart = mid + 1;
            }

        }
        if (!findBefore)
        {

            SouthJumpNodes[current.x].Insert((int)Math.Ceiling((float)(astart + aEnd)/2), newStoredNode);
        }
        saveJPWatchY.Stop();
        saveJPWatch.Stop();
        return newStoredNode;
    }

    //This Function Find Jump Node Vertical(North)
    private static (GridCell, float) JumpStraightNorth(GridCell cell)
    {
        jumpSt++;
        
        // A cell is a northward jump node when a diagonal ahead, (x±1, y-1), is open and this cell
        // is lighter than the side cell (x±1, y), so stepping through it is cheaper than the side;
        // a wall at the side always qualifies.
        if ((gridMap.gridArrayXY[cell.x + 1][cell.y - 1].weight != GridCell.MaxValue &&
             cell.weight < gridMap.gridArrayXY[cell.x + 1][cell.y].weight) ||
            (gridMap.gridArrayXY[cell.x - 1][cell.y - 1].weight != GridCell.MaxValue &&
             cell.weight < gridMap.gridArrayXY[cell.x - 1][cell.y].weight))
        {

            return (cell, cell.weight);
        }

        // Wall ahead: the wall cell itself is returned with its MaxValue weight, which the FindJP*
        // callers detect to mark the run.
        if (gridMap.gridArrayXY[cell.x][cell.y - 1].weight == GridCell.MaxValue)
        {

            return (gridMap.gridArrayXY[cell.x][cell.y - 1], gridMap.gridArrayXY[cell.x][cell.y - 1].weight);
        }
        // One recursion level per cell, so long open columns give deep stacks; each level adds its
        // own weight.
        var recursiveResult = JumpStraightNorth(gridMap.gridArrayXY[cell.x][cell.y - 1]);
        return (recursiveResult.Item1, recursiveResult.Item2 + cell.weight);
    }

    //This Function Find Other Side Of Jump Node Vertical(North)
    private static (GridCell, float) FindOtherSideNorth(GridCell cell)
    {
        jumpSt++;

        // Walks toward larger y; at a wall, or at a cell that is itself a northward jump node, it
        // returns the cell one step back, the last one sharing this run, and counts zero for the
        // stopping cell.
        if (cell.weight == GridCell.MaxValue)
        {
            return (gridMap.gridArrayXY[cell.x][cell.y - 1], 0);
        }
        else if ((gridMap.gridArrayXY[cell.x + 1][cell.y - 1].weight != GridCell.MaxValue &&
                  cell.weight < gridMap.gridArrayXY[cell.x + 1][cell.y].weight) ||
                 (gridMap.gridArrayXY[cell.x - 1][cell.y - 1].weight != GridCell.MaxValue &&
                  cell.weight < gridMap.gridArrayXY[cell.x - 1][cell.y].weight))
        {
            return (gridMap.gridArrayXY[cell.x][cell.y - 1], 0);
        }

        // Continue toward larger y, adding this cell's weight.
        var recursiveResult = FindOtherSideNorth(gridMap.gridArrayXY[cell.x][cell.y + 1]);
        return (recursiveResult.Item1, recursiveResult.Item2 + cell.weight);
    }

    //This Function Find Jump Node Vertical(South)
    private static (GridCell, float) JumpStraightSouth(GridCell cell)
    {
        jumpSt++;

        // Southward mirror of the north test: the diagonals ahead are (x±1, y+1).
        if (gridMap.gridArrayXY[cell.x + 1][cell.y + 1].weight != GridCell.MaxValue && cell.weight < gridMap.gridArrayXY[cell.x + 1][cell.y].weight || 
            gridMap.gridArrayXY[cell.x - 1][cell.y + 1].weight != GridCell.MaxValue && cell.weight < gridMap.gridArrayXY[cell.x - 1][cell.y].weight)
        {
            return (cell, cell.weight);
        }

        // Wall ahead ends the run with the wall cell and its MaxValue weight.
        if (gridMap.gridArrayXY[cell.x][cell.y + 1].weight == GridCell.MaxValue)
        {
            return (gridMap.gridArrayXY[cell.x][cell.y + 1], gridMap.gridArrayXY[cell.x][cell.y + 1].weight);
        }

        var recursiveResult = JumpStraightSouth(gridMap.gridArrayXY[cell.x][cell.y + 1]);
        return (recursiveResult.Item1, recursiveResult.Item2 + cell.weight);
    }

    //This Function Find Other Side Of Jump Node Vertical(South)
    private static (GridCell, float) FindOtherSideSouth(GridCell cell)
    {
        jumpSt++;
        // Walks toward smaller y, stopping at a wall or where a southward scan would itself stop.
        if (cell.weight == GridCell.MaxValue)
        {
            return (gridMap.gridArrayXY[cell.x][cell.y + 1], 0);
        }
        else if ((gridMap.gridArrayXY[cell.x + 1][cell.y + 1].weight != GridCell.MaxValue &&
                  cell.weight < gridMap.gridArrayXY[cell.x + 1][cell.y].weight) ||
                 (gridMap.gridArrayXY[cell.x - 1][cell.y + 1].weight != GridCell.MaxValue &&
                  cell.weight < gridMap.gridArrayXY[cell.x - 1][cell.y].weight))
        {
            return (gridMap.gridArrayXY[cell.x][cell.y + 1], 0);
        }

        var recursiveResult = FindOtherSideSouth(gridMap.gridArrayXY[cell.x][cell.y - 1]);
        return (recursiveResult.Item1, recursiveResult.Item2 + cell.weight);
    }

    //This Function Find Jump Node Horizontal(West)
    private static (GridCell, float) JumpStraightWest(GridCell cell)
    {
        jumpSt++;

        // West test: forced when (x-1, y±1) is open and the side cell (x, y±1) is heavier than
        // this one.
        if ((gridMap.gridArrayXY[cell.x - 1][cell.y + 1].weight != GridCell.MaxValue &&
             cell.weight < gridMap.gridArrayXY[cell.x][cell.y + 1].weight) ||
            (gridMap.gridArrayXY[cell.x - 1][cell.y - 1].weight != GridCell.MaxValue &&
             cell.weight < gridMap.gridArrayXY[cell.x][cell.y - 1].weight))
        {

            return (cell, cell.weight);
        }

        // Wall to the west ends the run with the wall cell.
        if (gridMap.gridArrayXY[cell.x - 1][cell.y].weight == GridCell.MaxValue) 
        {
            return (gridMap.gridArrayXY[cell.x - 1][cell.y], gridMap.gridArrayXY[cell.x - 1][cell.y].weight);
        }

        var recursiveResult = JumpStraightWest(gridMap.gridArrayXY[cell.x - 1][cell.y]);
        return (recursiveResult.Item1, recursiveResult.Item2 + cell.weight);
    }

    //This Function Find Jump Node Horizontal(East)
    private static (GridCell, float) JumpStraightEast(GridCell cell)
    {
        jumpSt++;

        // East test: forced when (x+1, y±1) is open and the side cell (x, y±1) is heavier than
        // this one.
        if ((gridMap.gridArrayXY[cell.x + 1][cell.y + 1].weight != GridCell.MaxValue && cell.weight < gridMap.gridArrayXY[cell.x][cell.y + 1].weight) 
            || (gridMap.gridArrayXY[cell.x + 1][cell.y - 1].weight != GridCell.MaxValue && cell.weight < gridMap.gridArrayXY[cell.x][cell.y - 1].weight))
        {

            return (cell, cell.weight);
        }

        // Wall to the east ends the run with the wall cell.
        if (gridMap.gridArrayXY[cell.x + 1][cell.y].weight == GridCell.MaxValue) 
        {
            return (gridMap.gridArrayXY[cell.x + 1][cell.y], gridMap.gridArrayXY[cell.x + 1][cell.y].weight);
        }

        var recursiveResult = JumpStraightEast(gridMap.gridArrayXY[cell.x + 1][cell.y]);
        return (recursiveResult.Item1, recursiveResult.Item2 + cell.weight);
    }

    //This Function Find Other Side Of Jump Node Horizontal(West)
    private static (GridCell, float) FindOtherSideWest(GridCell cell)
    {
        jumpSt++;
        // Walks east from the cell after the scan start; a wall or a westward jump node ends the
        // run one cell back.
        if (cell.weight == GridCell.MaxValue)
        {
            return (gridMap.gridArrayXY[cell.x - 1][cell.y], 0);
        }
        else if ((gridMap.gridArrayXY[cell.x - 1][cell.y + 1].weight != GridCell.MaxValue &&
                  cell.weight < gridMap.gridArrayXY[cell.x][cell.y + 1].weight) ||
                 (gridMap.gridArrayXY[cell.x - 1][cell.y - 1].weight != GridCell.MaxValue &&
                  cell.weight < gridMap.gridArrayXY[cell.x][cell.y - 1].weight))
        {
            return (gridMap.gridArrayXY[cell.x - 1][cell.y], 0);
        }

        var recursiveResult = FindOtherSideWest(gridMap.gridArrayXY[cell.x + 1][cell.y]);
        return (recursiveResult.Item1, recursiveResult.Item2 + cell.weight);
    }

    //This Function Find Other Side Of Jump Node Horizontal(East)
    private static (GridCell, float) FindOtherSideEast(GridCell cell)
    {
        jumpSt++;
        // Walks west from the cell before the scan start; a wall or an eastward jump node ends the
        // run one cell back.
        if (cell.weight == GridCell.MaxValue)
        {
            return (gridMap.gridArrayXY[cell.x + 1][cell.y], 0);
        }
        else if ((gridMap.gridArrayXY[cell.x + 1][cell.y + 1].weight != GridCell.MaxValue &&
                  cell.weight < gridMap.gridArrayXY[cell.x][cell.y + 1].weight) ||
                 (gridMap.gridArrayXY[cell.x + 1][cell.y - 1].weight != GridCell.MaxValue &&
                  cell.weight < gridMap.gridArrayXY[cell.x][cell.y - 1].weight))
        {
            return (gridMap.gridArrayXY[cell.x + 1][cell.y], 0);
        }

        var recursiveResult = FindOtherSideEast(gridMap.gridArrayXY[cell.x - 1][cell.y]);
        return (recursiveResult.Item1, recursiveResult.Item2 + cell.weight);
    }
    #endregion


    /// <summary>
    /// Nulling the arrays makes the next FindPath allocate empty lists; cached runs hold weights
    /// and ranges from the map they were computed on, so they match only that map.
    /// </summary>
    public static void ClearJPLists()
    {
        EastJumpNodes = null;
        WestJumpNodes = null;
        NorthJumpNodes = null;
        SouthJumpNodes = null;
    }
}
