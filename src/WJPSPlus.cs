/*
 * Searches a weighted grid for a path using jump points, as a coroutine that stores its outcome in
 * PathUtil.result instead of returning it. PreProcessGrid first fills jp: for each walkable cell
 * and each of four straight directions, it stores the next straight jump point and the summed cell
 * weights to reach it. FindPath then runs a best-first loop over PathUtil's priority queue and
 * asks IdentifySuccessor for the jump points around each dequeued cell. Straight successors come
 * from that table, or from LWJPS's table when lazy is set, through GetStraightJP; diagonal ones
 * come from a recursive JumpDiagonal scan. GetPrunedNeighbor picks which neighbors are worth
 * scanning by comparing the cost of reaching each one through the current cell with detours that
 * skip it. All state lives in static fields shared by every call, so a second search or
 * preprocessing pass overwrites the first one's state.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System;

public class WJPSPlus
{

    /// <summary>
    /// Read by every method here and set by both FindPath and PreProcessGrid; jp entries name cells
    /// of the map that was current when PreProcessGrid ran.
    /// </summary>
    private static GridMap gridMap;

    /// <summary>
    /// Target is compared in GetStraightJP, JumpDiagonal and IdentifySuccessor so a scan stops on
    /// it even where no jump point would be; startCell is read only while FindPath sets up.
    /// </summary>
    private static GridCell startCell = null; //start and target position
    private static GridCell targetCell = null;

    private static float w = 2f; //weigth of weighted distance, default 2

    /// <summary>
    /// Reused by every IdentifySuccessor call and cleared at its start, so the list FindPath gets
    /// back must be walked in full before the next expansion, as FindPath's foreach does.
    /// </summary>
    private static List<StoredJumpNode> successors = new List<StoredJumpNode>(); //neighbors list

    /// <summary>
    /// Reset at the start of each FindPath and started and stopped around every GetPrunedNeighbor
    /// call, so it sums pruning time over one search, including pruning done inside JumpStraight
    /// and JumpDiagonal.
    /// </summary>
    private static Stopwatch myWatch = new Stopwatch();


    /// <summary>
    /// Between expansions it yields to the caller's step-delay control. Its answer is stored in
    /// PathUtil.result as (found, summed weight, cell list). With lazy false, GetStraightJP reads
    /// jp, so PreProcessGrid must have run first; jp is null until then. Only the start cell's G
    /// score and open flag are written here. Every other G, open, close and parent entry is read
    /// from PathUtil as it stands.
    /// </summary>
    public static IEnumerator FindPath(IGridMap GridMap, (int, int) start, (int, int) target, bool diagonalMoveAlowed = false, float weight = 2, bool lazyJP = false)
    {
        //diagonalMoveAlowed is currently unused
        lazy = lazyJP;

        //start timers
        myWatch.Reset();


        //pre-setup value
        w = weight;
        // The cast throws InvalidCastException if another IGridMap implementation is passed. Start
        // and target are (x, y) pairs that index gridArrayXY[x][y] without a range check.
        gridMap = (GridMap)GridMap;
        startCell = gridMap.gridArrayXY[start.Item1][start.Item2];  //find start and target cell
        targetCell = gridMap.gridArrayXY[target.Item1][target.Item2];


        PathUtil.SetGScore(startCell.x, startCell.y, 0f);           //G value of start cell is 0

        PathUtil.fScore.Enqueue(startCell, PathUtil.HursticDistance(startCell, targetCell, 1f));//add start cell to F score queue, F score is calculated by G score + H score
        //note that the game use PRIOIRTY QUEUE not basic queue, so its already sorted by F score as the system insert new element

        PathUtil.SetOpen(startCell.x, startCell.y, true);           //open start cell to start the process

        // Each pass closes the lowest-F cell and relaxes the jump points found from it; every
        // priority is G plus HursticDistance with factor 1f.
        while (PathUtil.fScore.Count != 0) //while F score queue is not empty
        {

            //check for stats
            PathUtil.totalWatch.Stop();
            // Records the largest open-list size seen in this search. totalWatch was just stopped
            // so that the wait below is left out of the timed total; it restarts once the wait is
            // over.
            if (PathUtil.fScore.Count > PathUtil.maxOpenListLength)
            {
                PathUtil.maxOpenListLength = PathUtil.fScore.Count;
            }

            //check for step delay
            if (PathUtil.StepDelay != 0)
            {
                // StepDone is called before any wait. StepDelay -1 waits for a manual go-ahead,
                // any other nonzero value waits once on stepDelayWait per expansion, and 0 skips
                // waiting.
                PathUtil.StepDone();
                if (PathUtil.StepDelay == -1)
                {
                    // Yields manualDelayChecker again and again until Go2NextStep turns true.
                    while (PathUtil.Go2NextStep == false) { yield return PathUtil.manualDelayChecker; }
                    //wait until proceed to next step
                    if (PathUtil.StepDelay == -1)
                    {
                        // The flag is cleared only if still in manual mode after the wait, so the
                        // next pass waits again; if StepDelay changed during the wait, Go2NextStep
                        // is left true.
                        PathUtil.Go2NextStep = false;
                    }
                }
                else
                {
                    yield return PathUtil.stepDelayWait;
                }
            }
            PathUtil.totalWatch.Start();


            //scan and pick next node
            PathUtil.ExpandWatch.Start();

            GridCell parentCell = PathUtil.fScore.Dequeue(); //get the node with lowest F score
            PathUtil.SetOpen(parentCell.x, parentCell.y, false);//close current parent sell

            PathUtil.expandedNode++;

            // The goal test happens on dequeue, not when the target is first enqueued, so a
            // cheaper route found while the target waits in the queue still updates its parent
            // before the path is built.
            if (parentCell.IsEquals(targetCell))//if current parent cell is the target cell, then path is found
            {
                PathUtil.totalWatch.Stop();

                // Logs two PathUtil counters to the Unity console; the result does not depend on
                // them.
                UnityEngine.Debug.Log(PathUtil.distNumber);
                UnityEngine.Debug.Log(PathUtil.distNumberAll);

                //path reconstruction
                (float tilesweight, List<IGridCell> path) = PathUtil.ReconstructPath(parentCell, gridMap);
                // The tuple holds found, total weight and path as ReconstructPath gives them; the
                // coroutine then ends.
                PathUtil.result = (true, tilesweight, path);

                yield break;//return true
            }

            // IdentifySuccessor filters out closed cells, so this cell is never relaxed or
            // enqueued again in this search.
            PathUtil.SetClose(parentCell.x, parentCell.y);//if not the target, close the cell

            PathUtil.ExpandWatch.Stop();

            // The returned list is the shared successors field itself, not a copy.
            List<StoredJumpNode> jumpPoints = IdentifySuccessor(parentCell);//get all the neighbor node


            PathUtil.ExpandWatch.Start();

            foreach (StoredJumpNode neighborCell in jumpPoints)
            {
                PathUtil.expandedNeighborNode++;
                // distance is the cost that GetStraightJP or JumpDiagonal reported for the run
                // from parentCell's neighbor to the jump point.
                float tempGScore = PathUtil.GetGScore(parentCell.x, parentCell.y) + neighborCell.distance;  //G value of neighbor cells
                                                                                                         //neighborCell.distance is the known distance between parent node and neighbor node

                if (tempGScore < PathUtil.GetGScore(neighborCell.cell.x, neighborCell.cell.y))  //if the new G score is lower than the stored G score of the neighbor, this path is better
                {
                    // Only a strictly lower G replaces the parent and G; an equal G keeps the
                    // first parent found.
                    PathUtil.SetGScore(neighborCell.cell.x, neighborCell.cell.y, tempGScore);   //assign more detail to the neighbor
                    PathUtil.SetParent(neighborCell.cell.x, neighborCell.cell.y, parentCell);
                    // Open cells are reprioritised in place; all others are enqueued and marked
                    // open. Example: parent G 3 plus distance 4.24263 gives 7.24263; if the
                    // neighbor stored 9, it takes G 7.24263, this parent, and F 7.24263 plus its
                    // heuristic.
                    if (!PathUtil.IsOpen(neighborCell.cell.x, neighborCell.cell.y))
                    {
                        PathUtil.fScore.Enqueue(neighborCell.cell, tempGScore + PathUtil.HursticDistance(neighborCell.cell, targetCell, 1f));//add neighbor to the F score queue if not open
                        PathUtil.SetOpen(neighborCell.cell.x, neighborCell.cell.y, true);
                    }
                    else
                    {
                        PathUtil.fScore.UpdatePriority(neighborCell.cell, tempGScore + PathUtil.HursticDistance(neighborCell.cell, targetCell, 1f));//else update the F score priority queue
                    }
                }

            }

            PathUtil.ExpandWatch.Stop();
        }//loop until F score queue is empty

        // The queue ran empty without dequeuing the target: no path, weight 0, null list.
        PathUtil.result = (false, 0, null);
    }

    /// <summary>
    /// With no parent (the start cell), every walkable neighbor is scanned. Otherwise
    /// GetPrunedNeighbor, given the cell one step back along the parent-to-cell direction, keeps
    /// only neighbors not reached more cheaply around the cell. Straight neighbors are answered
    /// from the jump table and diagonal ones by JumpDiagonal.
    /// </summary>
    static List<StoredJumpNode> IdentifySuccessor(GridCell cell)
    {
        successors.Clear();
        GridCell parent = null;
        if (PathUtil.GetParent(cell.x, cell.y) != null)
        {
            parent = PathUtil.GetParent(cell.x, cell.y);

        }
        // The (-2, 0) placeholder is never read: with no parent the conditional below passes null,
        // and GetPrunedNeighbor's null branch ignores dx and dy. With a parent, the grid cell at
        // cell minus the step GetDxDy returns stands in as the predecessor.
        var dxdy = parent == null ? (-2, 0) : PathUtil.GetDxDy(parent, cell);
        foreach (GridCell neighborNode in GetPrunedNeighbor(parent == null ? null : gridMap.gridArrayXY[cell.x - dxdy.Item1][cell.y - dxdy.Item2], cell, dxdy.Item1, dxdy.Item2))
        {
            // The run to scan goes in the direction from cell to this adjacent neighbor, so dx and
            // dy are each -1, 0 or 1.
            var dx = neighborNode.x - cell.x;
            var dy = neighborNode.y - cell.y;

            PathUtil.ScanWatch.Start();
            // Straight runs start at the neighbor itself: GetStraightJP returns the entry stored
            // for the neighbor, whose distance counts the neighbor's weight onward.
            if (dx == 0 || dy == 0)
            {
                jumpNode = GetStraightJP(neighborNode, dx, dy);
            }
            else
            {
                (GridCell, float) jump = JumpDiagonal(cell, neighborNode, dx, dy, true);
                // JumpDiagonal returns the summed weights of the cells from the neighbor through
                // the jump point, and 1.41421 prices every step as diagonal. Example: weights 1, 2
                // and 1 give 4 × 1.41421 = 5.65684. A dead end yields (null, 0), which becomes a
                // node with a null cell that is dropped below.
                jumpNode = new StoredJumpNode(jump.Item1, jump.Item2 * 1.41421f);//diag cost * sqrRoot(2)
            }
            PathUtil.ScanWatch.Stop();

            // Skips dead ends and closed cells; a straight lookup returns null when the run ends
            // in a wall.
            if (jumpNode != null && jumpNode.cell != null && !PathUtil.IsClose(jumpNode.cell.x, jumpNode.cell.y))
            {
                successors.Add(jumpNode);
            }

            // Once the scanned neighbor is the target, the remaining neighbors are not scanned;
            // the node found for it was added above unless it was null or closed.
            if (targetCell.IsEquals(neighborNode))
            {
                return successors;
            }

        }

        return successors;
    }


    /// <summary>
    /// Scans diagonally from currentCell into neighborCell, one cell per recursive call. It stops
    /// when neighborCell is the target or a jump point, and returns (null, 0) when the next
    /// diagonal cell is blocked. The float is the sum of the weights of every cell from the first
    /// neighborCell through the one returned; the caller scales it by 1.41421. Each step adds a
    /// stack frame, so depth grows with the run length. checkAll selects the eight-cell uniformity
    /// test over the five-cell one.
    /// </summary>
    static (GridCell, float) JumpDiagonal(GridCell currentCell, GridCell neighborCell, int dx, int dy, bool checkAll)
    {
        PathUtil.scanedNodeDiagonal++;
        if (targetCell.IsEquals(neighborCell))
        {
            return (neighborCell, neighborCell.weight);
        }
        // Uniform means every walkable cell around neighborCell has its weight, so the unweighted
        // jump rules below apply; otherwise the weighted pruning in GetPrunedNeighbor decides.
        bool isUniform = checkAll ? AllNeighborHasSameWeight(neighborCell) : AllNewDiagonalNeighborHasSameWeight(neighborCell, dx, dy);
        if (isUniform)
        {
            PathUtil.scanedNodeUniform++;

            PathUtil.weigtedWatch.Stop();
            PathUtil.uniformWatch.Start();

            // Forced-neighbor test: a walkable cell diagonally behind on one side, with the
            // orthogonal cell between it and the path blocked, makes neighborCell a jump point.
            // Example with dx = 1, dy = 1: (x-1, y+1) open and (x-1, y) blocked.
            if (gridMap.gridArrayXY[neighborCell.x - dx][neighborCell.y + dy].weight != GridCell.MaxValue && gridMap.gridArrayXY[neighborCell.x - dx][neighborCell.y].weight == GridCell.MaxValue
               || gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y - dy].weight != GridCell.MaxValue && gridMap.gridArrayXY[neighborCell.x][neighborCell.y - dy].weight == GridCell.MaxValue)
            {
                PathUtil.uniformWatch.Stop();
                return (neighborCell, neighborCell.weight);
            }
            // A diagonal cell is also a jump point when a straight run from its forward horizontal
            // or vertical neighbor reaches a jump point, so those straight branches are not lost.
            if ((IsWalkable(gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y]) && GetStraightJP(gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y], dx, 0) != null)
               || (IsWalkable(gridMap.gridArrayXY[neighborCell.x][neighborCell.y + dy]) && GetStraightJP(gridMap.gridArrayXY[neighborCell.x][neighborCell.y + dy], 0, dy) != null))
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
            // currentCell is the predecessor, so this returns the kept forward and side cells of
            // neighborCell under weighted costs.
            List<GridCell> gridCells = GetPrunedNeighbor(currentCell, neighborCell, dx, dy);
            for (int i = 0; i < gridCells.Count; i++)
            {
                // Kept cells sharing a column or row with currentCell are the two side-behind
                // cells, (x-dx, y+dy) and (x+dx, y-dy). Keeping either means a route through
                // neighborCell beats the detour, so neighborCell is a jump point.
                if (gridCells[i].x == currentCell.x || gridCells[i].y == currentCell.y)
                {
                    PathUtil.weigtedWatch.Stop();
                    return (neighborCell, neighborCell.weight);
                }
            }
            // Same straight-branch test as in the uniform case, but only for forward cells the
            // pruning kept, found with List.Contains.
            if ((gridCells.Contains(gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y]) && GetStraightJP(gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y], dx, 0) != null)
               || (gridCells.Contains(gridMap.gridArrayXY[neighborCell.x][neighborCell.y + dy]) && GetStraightJP(gridMap.gridArrayXY[neighborCell.x][neighborCell.y + dy], 0, dy) != null))
            {
                PathUtil.weigtedWatch.Stop();
                return (neighborCell, neighborCell.weight);
            }
        }


        // Only the diagonal cell itself is tested here; the two orthogonal cells beside the step
        // are not.
        if (gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y + dy].weight == GridCell.MaxValue)
        {
            return (null, 0);
        }

        (GridCell, float) node = JumpDiagonal(neighborCell, gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y + dy], dx, dy, !isUniform);
        // Passing !isUniform means that after a uniform cell, the next one only checks the five
        // cells AllNewDiagonalNeighborHasSameWeight reads. The other three are the previous cell
        // and two of its neighbors, already found blocked or equal to its weight, which this
        // walkable cell shares. After a non-uniform cell, all eight are checked. This cell's
        // weight is added on the way back.
        return (node.Item1, node.Item2 + neighborCell.weight);
    }

    /// <summary>
    /// True when each of the eight neighbors is either blocked or has exactly cell's weight.
    /// Indices x±1 and y±1 are read without range checks.
    /// </summary>
    static bool AllNeighborHasSameWeight(GridCell cell)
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

    /// <summary>
    /// Five-cell variant for a diagonal step (dx, dy): the forward diagonal, the two forward
    /// orthogonals and the two side-behind cells. It leaves out (x-dx, y-dy), (x-dx, y) and (x,
    /// y-dy), and JumpDiagonal only calls it after a uniform cell.
    /// </summary>
    static bool AllNewDiagonalNeighborHasSameWeight(GridCell cell, int dx, int dy)
    {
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

    //get all walkable and "natural" neighbor : without a parent every walkable neighbor is valid, otherwise only neighbors not reached cheaper through another path
    public static List<GridCell> GetPrunedNeighbor(GridCell parentCell, GridCell cell, int dx, int dy)
    {
        // parentCell must be the cell one step back along (dx, dy) from cell, or null. Each call
        // returns a new list. Costs below use dist for one step and BestPath for the cheapest way
        // between two cells that differ by one in both axes, with GridCell.MaxValue standing for
        // no route.
        myWatch.Start();

        List<GridCell> validCells;
        // Start cell case: every walkable neighbor, straight ones first; dx and dy are not used.
        if (parentCell == null)
        {
            validCells = new List<GridCell>(8);
            if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y]))
            {
                validCells.Add(gridMap.gridArrayXY[cell.x + 1][cell.y]);
            }

            if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y]))
            {
                validCells.Add(gridMap.gridArrayXY[cell.x - 1][cell.y]);
            }

            if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + 1]))
            {
                validCells.Add(gridMap.gridArrayXY[cell.x][cell.y + 1]);
            }

            if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y - 1]))
            {
                validCells.Add(gridMap.gridArrayXY[cell.x][cell.y - 1]);
            }

            if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y + 1]))
            {
                validCells.Add(gridMap.gridArrayXY[cell.x + 1][cell.y + 1]);
            }

            if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y - 1]))
            {
                validCells.Add(gridMap.gridArrayXY[cell.x - 1][cell.y - 1]);
            }

            if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y - 1]))
            {
                validCells.Add(gridMap.gridArrayXY[cell.x + 1][cell.y - 1]);
            }

            if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y + 1]))
            {
                validCells.Add(gridMap.gridArrayXY[cell.x - 1][cell.y + 1]);
            }
        }
        else
        {
            // Diagonal move, with P = parentCell, T = (x, y+dy), R = (x+dx, y), L = (x-dx, y) and
            // B = (x, y-dy). Each forward or side cell is kept only if P→cell→it costs no more
            // than every listed route that avoids cell. Ties are kept here, unlike in the strict
            // tests of the straight branches.
            if (dx != 0 && dy != 0)
            {//diagonal has 3 forced neighbor
                // Initial capacity only; up to five cells can be added.
                validCells = new List<GridCell>(3);

                // pathToFirst links L and T, pathToSecond links B and R, and pathToThird links T
                // and R.
                float pathToFirst = BestPath(cell.x - dx, cell.y, cell.x, cell.y + dy);
                float pathToSecond = BestPath(cell.x, cell.y - dy, cell.x + dx, cell.y);
                float pathToThird = BestPath(cell.x, cell.y + dy, cell.x + dx, cell.y);

                // r, s and t are the one-step costs from P to L, to cell and to B.
                float r = dist(parentCell, gridMap.gridArrayXY[cell.x - dx][cell.y]);
                float s = dist(parentCell, cell);
                float t = dist(parentCell, gridMap.gridArrayXY[cell.x][cell.y - dy]);

                //next path is previous path then adjacent horizontal and vertical direction
                float leftPath = GridCell.MaxValue;
                float bottomPath = GridCell.MaxValue;


                // bottomPath reaches T the long way round, P→B→R→T; leftPath reaches R via
                // P→L→T→R. Each stays MaxValue if a leg is blocked.
                if (pathToSecond != GridCell.MaxValue && pathToThird != GridCell.MaxValue)
                {
                    bottomPath = dist(parentCell, gridMap.gridArrayXY[cell.x][cell.y - dy]) + pathToSecond + pathToThird;
                }
                if (pathToFirst != GridCell.MaxValue && pathToThird != GridCell.MaxValue)
                {
                    leftPath = dist(parentCell, gridMap.gridArrayXY[cell.x - dx][cell.y]) + pathToFirst + pathToThird;
                }

                // The Heightened routes are the short detours: P→L→T to T, and P→B→R to R.
                float HeightenedLeftPath = GridCell.MaxValue;
                if (pathToFirst != GridCell.MaxValue)
                {
                    HeightenedLeftPath = dist(parentCell, gridMap.gridArrayXY[cell.x - dx][cell.y]) + pathToFirst;
                }

                float HeightenedBotPath = GridCell.MaxValue;
                if (pathToSecond != GridCell.MaxValue)
                {
                    HeightenedBotPath = dist(parentCell, gridMap.gridArrayXY[cell.x][cell.y - dy]) + pathToSecond;
                }

                //up neighbor
                float top = GridCell.MaxValue;
                // T is kept when P→cell→T costs no more than both detours. Uniform weight 1
                // example: s = 2.82842 and result = 4.82842; HeightenedLeftPath = 2 + 2.82842 =
                // 4.82842 and bottomPath = 7.65684, so T is kept on the tie.
                if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + dy]))
                {
                    float result = s + dist(cell, gridMap.gridArrayXY[cell.x][cell.y + dy]);
                    if (result <= bottomPath && result <= HeightenedLeftPath)
                    {
                        top = result;
                        validCells.Add(gridMap.gridArrayXY[cell.x][cell.y + dy]);
                    } else
                    {
                        // top, and right below, hold the cheapest known cost to that cell, through
                        // cell or not, for the later corner tests.
                        top = Math.Min(bottomPath, HeightenedLeftPath);
                    }
                }

                //right neighbor
                float right = GridCell.MaxValue;
                if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y]))
                {
                    float result = s + dist(cell, gridMap.gridArrayXY[cell.x + dx][cell.y]);
                    if (result <= leftPath && result <= HeightenedBotPath)
                    {
                        right = result;
                        validCells.Add(gridMap.gridArrayXY[cell.x + dx][cell.y]);
                    } else
                    {
                        right = Math.Min(leftPath, HeightenedBotPath);
                    }
                }

                // The side cell ahead of L is compared against reaching it through T or straight
                // up from L. Uniform 1: result 5.65684, but r + 2 = 4, so it is pruned.
                if (IsWalkable(gridMap.gridArrayXY[cell.x - dx][cell.y + dy]))
                {
                    float result = s + dist(cell, gridMap.gridArrayXY[cell.x - dx][cell.y + dy]);
                    float viaTop = (top == GridCell.MaxValue) ? GridCell.MaxValue : (top + dist(gridMap.gridArrayXY[cell.x][cell.y + dy], gridMap.gridArrayXY[cell.x - dx][cell.y + dy]));
                    float viaBehind = (r == GridCell.MaxValue) ? GridCell.MaxValue : (r + dist(gridMap.gridArrayXY[cell.x - dx][cell.y], gridMap.gridArrayXY[cell.x - dx][cell.y + dy]));
                    if (result <= viaBehind && result <= viaTop)
                    {
                        validCells.Add(gridMap.gridArrayXY[cell.x - dx][cell.y + dy]);
                    }
                }

                // Mirror test for the side cell beside B, reached through R or from B.
                if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y - dy]))
                {
                    float result = s + dist(cell, gridMap.gridArrayXY[cell.x + dx][cell.y - dy]);
                    float viaRight = (right == GridCell.MaxValue) ? GridCell.MaxValue : (right + dist(gridMap.gridArrayXY[cell.x + dx][cell.y], gridMap.gridArrayXY[cell.x + dx][cell.y - dy]));
                    float viaBelow = (t == GridCell.MaxValue) ? GridCell.MaxValue : (t + dist(gridMap.gridArrayXY[cell.x][cell.y - dy], gridMap.gridArrayXY[cell.x + dx][cell.y - dy]));
                    if (result <= viaRight && result <= viaBelow)
                    {
                        validCells.Add(gridMap.gridArrayXY[cell.x + dx][cell.y - dy]);
                    }
                }


                // The forward diagonal is compared against reaching it from T or from R. Uniform
                // 1: 5.65684 against 4.82842 + 2 = 6.82842, so it is kept.
                if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y + dy]))
                {
                    float result = s + dist(cell, gridMap.gridArrayXY[cell.x + dx][cell.y + dy]);
                    float viaRight = (right == GridCell.MaxValue) ? GridCell.MaxValue : (right + dist(gridMap.gridArrayXY[cell.x + dx][cell.y], gridMap.gridArrayXY[cell.x + dx][cell.y + dy]));
                    float viaTop = (top == GridCell.MaxValue) ? GridCell.MaxValue : (top + dist(gridMap.gridArrayXY[cell.x][cell.y + dy], gridMap.gridArrayXY[cell.x + dx][cell.y + dy]));
                    if (result <= viaRight && result <= viaTop)
                    {
                        validCells.Add(gridMap.gridArrayXY[cell.x + dx][cell.y + dy]);
                    }
                }
            }
            else
            {   //horizontal and vertical only have 1 forced neighbor
                // Straight move: each cell around cell is kept only when P→cell→it is strictly
                // cheaper than every route that skips cell. Capacity 1 is a hint; up to five cells
                // can be added.
                validCells = new List<GridCell>(1);
                // Vertical run (dy = ±1), naming W = (x-1, y), E = (x+1, y) and F = (x, y+dy).
                if (dx == 0)
                {
                    // pathToSecond links W and F, pathToFirst links W and P, pathToSecondOpposite
                    // links P and E, and pathToFirstOpposite links F and E.
                    float pathToSecond = BestPath(cell.x - 1, cell.y, cell.x, cell.y + dy);
                    float pathToFirst = BestPath(cell.x - 1, cell.y, cell.x, cell.y - dy);
                    float pathToSecondOpposite = BestPath(cell.x, cell.y - dy, cell.x + 1, cell.y);
                    float pathToFirstOpposite = BestPath(cell.x, cell.y + dy, cell.x + 1, cell.y);

                    float r = dist(parentCell, cell);
                    // v is P→cell→F, or MaxValue when F is blocked.
                    float v = (gridMap.gridArrayXY[cell.x][cell.y + dy].weight == GridCell.MaxValue) ? GridCell.MaxValue : r + dist(cell, gridMap.gridArrayXY[cell.x][cell.y + dy]);

                    float A = GridCell.MaxValue;
                    float B = GridCell.MaxValue;

                    if (pathToFirst != GridCell.MaxValue && pathToFirstOpposite != GridCell.MaxValue 
                        && pathToSecond != GridCell.MaxValue && pathToSecondOpposite != GridCell.MaxValue)
                    {
                        // A reaches E around the far side, P→W→F→E; B reaches W by P→E→F→W. Both
                        // stay MaxValue unless all four links exist.
                        A = pathToFirst + pathToSecond + pathToFirstOpposite;
                        B = pathToSecond + pathToSecondOpposite + pathToFirstOpposite;
                    }

                    //a
                    if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y]))
                    {
                        // E is kept only if P→cell→E beats the direct diagonal P→E, the route
                        // through (x+1, y-dy), and A. Uniform 1: 4 against 2.82842, so it is
                        // pruned.
                        float result = r + dist(cell, gridMap.gridArrayXY[cell.x + 1][cell.y]);
                        float o = (gridMap.gridArrayXY[cell.x + 1][cell.y - dy].weight == GridCell.MaxValue) ? GridCell.MaxValue : (dist(parentCell, gridMap.gridArrayXY[cell.x + 1][cell.y - dy]) + dist(gridMap.gridArrayXY[cell.x + 1][cell.y - dy], gridMap.gridArrayXY[cell.x + 1][cell.y]));
                        float k = dist(parentCell, gridMap.gridArrayXY[cell.x + 1][cell.y]);
                        if (result < k
                            && result < o
                            && result < A)
                        {
                            validCells.Add(gridMap.gridArrayXY[cell.x + 1][cell.y]);
                        }
                    }
                    //b
                    if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y]))
                    {
                        // Mirror of the E test for W, compared against B.
                        float result = r + dist(cell, gridMap.gridArrayXY[cell.x - 1][cell.y]);
                        float o = (gridMap.gridArrayXY[cell.x - 1][cell.y - dy].weight == GridCell.MaxValue) ? GridCell.MaxValue : (dist(parentCell, gridMap.gridArrayXY[cell.x - 1][cell.y - dy]) + dist(gridMap.gridArrayXY[cell.x - 1][cell.y - dy], gridMap.gridArrayXY[cell.x - 1][cell.y]));
                        float k = dist(parentCell, gridMap.gridArrayXY[cell.x - 1][cell.y]);
                        if (result < k
                            && result < o
                            && result < B)
                        {
                            validCells.Add(gridMap.gridArrayXY[cell.x - 1][cell.y]);
                        }
                    }
                    
                    float c = GridCell.MaxValue;
                    //c
                    if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y + dy]))
                    {
                        // For the forward-east diagonal (x+1, y+dy): p is P→E→it, D is
                        // P→cell→F→it, and E is P→W→F→it. Uniform 1: result 4.82842 ties p, so it
                        // is pruned, and c becomes min(4.82842, 7.65684, 6) = 4.82842 for the F
                        // test.
                        float p = (pathToSecondOpposite == GridCell.MaxValue) ? GridCell.MaxValue : (pathToSecondOpposite + dist(gridMap.gridArrayXY[cell.x + 1][cell.y], gridMap.gridArrayXY[cell.x + 1][cell.y + dy]));
                        float result = r + dist(cell, gridMap.gridArrayXY[cell.x + 1][cell.y + dy]);
                        float k = dist(gridMap.gridArrayXY[cell.x][cell.y + dy], gridMap.gridArrayXY[cell.x + 1][cell.y + dy]);

                        float D = (v == GridCell.MaxValue || k == GridCell.MaxValue) ? GridCell.MaxValue : (v + k);

                        float E = GridCell.MaxValue;
                        if (pathToFirst != GridCell.MaxValue && pathToSecond != GridCell.MaxValue && k != GridCell.MaxValue)
                        {
                            E = pathToFirst + pathToSecond + k;
                        }
                        if (result < p && result < E && result < D)
                        {
                            c = result;
                            validCells.Add(gridMap.gridArrayXY[cell.x + 1][cell.y + dy]);
                        } else
                        {
                            c = Math.Min(p, Math.Min(E, D));
                        }
                        
                    }

                    //d
                    float d = GridCell.MaxValue;
                    if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y + dy]))
                    {
                        // Forward-west diagonal, mirrored: p is P→W→it, E is P→cell→F→it, and D is
                        // P→E→F→it.
                        float p = (pathToFirst == GridCell.MaxValue) ? GridCell.MaxValue : (pathToFirst + dist(gridMap.gridArrayXY[cell.x - 1][cell.y], gridMap.gridArrayXY[cell.x - 1][cell.y + dy]));
                        float result = r + dist(cell, gridMap.gridArrayXY[cell.x - 1][cell.y + dy]);
                        float k = dist(gridMap.gridArrayXY[cell.x][cell.y + dy], gridMap.gridArrayXY[cell.x - 1][cell.y + dy]);

                        float E = (v == GridCell.MaxValue || k == GridCell.MaxValue) ? GridCell.MaxValue : (v + k);
                        float D = GridCell.MaxValue;
                        if (pathToSecondOpposite != GridCell.MaxValue && pathToFirstOpposite != GridCell.MaxValue && k != GridCell.MaxValue)
                        {
                            D = pathToSecondOpposite + pathToFirstOpposite + k;
                        }
                        
                        if (result < p && result < E && result < D)
                        {
                            d = result;
                            validCells.Add(gridMap.gridArrayXY[cell.x - 1][cell.y + dy]);
                        }
                        else
                        {
                            d = Math.Min(p, Math.Min(E, D));
                        }
                    }
                    //e
                    if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + dy]))
                    {
                        // F is kept only if v beats reaching it sideways from either forward
                        // diagonal at that diagonal's best cost. Uniform 1: v = 4 against 6.82842
                        // on both sides, so F is the single kept neighbor.
                        float cc = (d == GridCell.MaxValue) ? GridCell.MaxValue : (d + dist(gridMap.gridArrayXY[cell.x - 1][cell.y + dy], gridMap.gridArrayXY[cell.x][cell.y + dy]));
                        float dd = (c == GridCell.MaxValue) ? GridCell.MaxValue : (c + dist(gridMap.gridArrayXY[cell.x + 1][cell.y + dy], gridMap.gridArrayXY[cell.x][cell.y + dy]));
                        if (v < cc && v < dd)
                        {
                            validCells.Add(gridMap.gridArrayXY[cell.x][cell.y + dy]);
                        }
                    }
                    
                } else
                {
                    //horizontal neigbor
                    float pathToSecond = BestPath(cell.x - dx, cell.y, cell.x, cell.y + 1);
                    // Horizontal run (dx = ±1), naming Up = (x, y+1), Dn = (x, y-1) and F = (x+dx,
                    // y). Unlike in the vertical branch, pathToSecond links P and Up, pathToFirst
                    // links P and Dn, pathToSecondOpposite links Dn and F, and pathToFirstOpposite
                    // links Up and F.
                    float pathToFirst = BestPath(cell.x - dx, cell.y, cell.x, cell.y - 1);
                    float pathToSecondOpposite = BestPath(cell.x, cell.y - 1, cell.x + dx, cell.y);
                    float pathToFirstOpposite = BestPath(cell.x, cell.y + 1, cell.x + dx, cell.y);

                    float r = dist(parentCell, cell);
                    float v = (gridMap.gridArrayXY[cell.x + dx][cell.y].weight == GridCell.MaxValue) ? GridCell.MaxValue : r + dist(cell, gridMap.gridArrayXY[cell.x + dx][cell.y]);

                    float A = GridCell.MaxValue;
                    float B = GridCell.MaxValue;
                    if (pathToFirst != GridCell.MaxValue && pathToFirstOpposite != GridCell.MaxValue 
                        && pathToSecond != GridCell.MaxValue && pathToSecondOpposite != GridCell.MaxValue)
                    {
                        // A reaches Up by P→Dn→F→Up; B reaches Dn by P→Up→F→Dn.
                        A = pathToFirst + pathToFirstOpposite + pathToSecondOpposite;
                        B = pathToSecond + pathToSecondOpposite + pathToFirstOpposite;
                    }

                    //a
                    if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + 1]))
                    {
                        // Up is kept only if P→cell→Up is strictly below the diagonal P→Up, the
                        // route through (x-dx, y+1), and A.
                        float result = r + dist(cell, gridMap.gridArrayXY[cell.x][cell.y + 1]);
                        float o = (gridMap.gridArrayXY[cell.x - dx][cell.y + 1].weight == GridCell.MaxValue) ? GridCell.MaxValue : (dist(parentCell, gridMap.gridArrayXY[cell.x - dx][cell.y + 1]) + dist(gridMap.gridArrayXY[cell.x - dx][cell.y + 1], gridMap.gridArrayXY[cell.x][cell.y + 1]));
                        float k = dist(parentCell, gridMap.gridArrayXY[cell.x][cell.y + 1]);
                        if (result < k
                            && result < o
                            && result < A)
                        {
                            validCells.Add(gridMap.gridArrayXY[cell.x][cell.y + 1]);
                        }
                    }

                    //b
                    if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y - 1]))
                    {
                        // Mirror of the Up test for Dn, compared against B.
                        float result = r + dist(cell, gridMap.gridArrayXY[cell.x][cell.y - 1]);
                        float o = (gridMap.gridArrayXY[cell.x - dx][cell.y - 1].weight == GridCell.MaxValue) ? GridCell.MaxValue : (dist(parentCell, gridMap.gridArrayXY[cell.x - dx][cell.y - 1]) + dist(gridMap.gridArrayXY[cell.x - dx][cell.y - 1], gridMap.gridArrayXY[cell.x][cell.y - 1]));
                        float k = dist(parentCell, gridMap.gridArrayXY[cell.x][cell.y - 1]);
                        if (result < k 
                            && result < o 
                            && result < B)
                        {
                            validCells.Add(gridMap.gridArrayXY[cell.x][cell.y - 1]);
                        }
                    }
                    
                    float c = GridCell.MaxValue;

                    //c
                    if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y + 1]))
                    {
                        // For (x+dx, y+1): p is P→Up→it, D is P→cell→F→it, and E is P→Dn→F→it.
                        float p = (pathToSecond == GridCell.MaxValue) ? GridCell.MaxValue : (pathToSecond + dist(gridMap.gridArrayXY[cell.x][cell.y + 1], gridMap.gridArrayXY[cell.x + dx][cell.y + 1]));
                        float result = r + dist(cell, gridMap.gridArrayXY[cell.x + dx][cell.y + 1]);
                        float k = dist(gridMap.gridArrayXY[cell.x + dx][cell.y], gridMap.gridArrayXY[cell.x + dx][cell.y + 1]);

                        float D = (v == GridCell.MaxValue || k == GridCell.MaxValue) ? GridCell.MaxValue : (v + k);

                        float E = GridCell.MaxValue;
                        if (pathToFirst != GridCell.MaxValue && pathToSecondOpposite != GridCell.MaxValue && k != GridCell.MaxValue)
                        {
                            E = pathToFirst + pathToSecondOpposite + k;
                        }

                        if (result < p && result < E && result < D)
                        {
                            c = result;
                            validCells.Add(gridMap.gridArrayXY[cell.x + dx][cell.y + 1]);
                        }
                        else
                        {
                            c = Math.Min(p, Math.Min(E, D));
                        }
                    }
                    
                    float d = GridCell.MaxValue;
                    //d
                    if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y - 1]))
                    {
                        // For (x+dx, y-1): p is P→Dn→it, D is P→cell→F→it, and E is P→Up→F→it.
                        float p = (pathToFirst == GridCell.MaxValue) ? GridCell.MaxValue : (pathToFirst + dist(gridMap.gridArrayXY[cell.x][cell.y - 1], gridMap.gridArrayXY[cell.x + dx][cell.y - 1]));
                        float result = r + dist(cell, gridMap.gridArrayXY[cell.x + dx][cell.y - 1]);
                        float k = dist(gridMap.gridArrayXY[cell.x + dx][cell.y], gridMap.gridArrayXY[cell.x + dx][cell.y - 1]);
                        
                        float D = (v == GridCell.MaxValue || k == GridCell.MaxValue) ? GridCell.MaxValue : (v + k);
                        float E = GridCell.MaxValue;
                        if (pathToSecond != GridCell.MaxValue && pathToFirstOpposite != GridCell.MaxValue && k != GridCell.MaxValue)
                        {
                            E = pathToSecond + pathToFirstOpposite + k;
                        }
                        if (result < p && result < E && result < D)
                        {
                            d = result;
                            validCells.Add(gridMap.gridArrayXY[cell.x + dx][cell.y - 1]);
                        }
                        else
                        {
                            d = Math.Min(p, Math.Min(E, D));
                        }
                    }
                    //e
                    if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y]))
                    {
                        // F is kept only if v is strictly below reaching it from either forward
                        // diagonal at that diagonal's best cost.
                        float cc = (c == GridCell.MaxValue) ? GridCell.MaxValue : (c + dist(gridMap.gridArrayXY[cell.x + dx][cell.y + 1], gridMap.gridArrayXY[cell.x + dx][cell.y]));
                        float dd = (d == GridCell.MaxValue) ? GridCell.MaxValue : (d + dist(gridMap.gridArrayXY[cell.x + dx][cell.y - 1], gridMap.gridArrayXY[cell.x + dx][cell.y]));
                        if (v < dd && v < cc)
                        {
                            validCells.Add(gridMap.gridArrayXY[cell.x + dx][cell.y]);
                        }
                    }                   
                } 
            }
        } // End of Else
        myWatch.Stop();
        return validCells;
    }


    /// <summary>
    /// One-step cost: the sum of both weights, times 1.41421 for a diagonal. Example: weights 1 and
    /// 3 give 4 straight and 5.65684 diagonal. Blocked cells get no special case here.
    /// </summary>
    static float dist(GridCell cell1, GridCell cell2)
    {
        if (cell1.x == cell2.x || cell1.y == cell2.y)
        {
            return cell1.weight + cell2.weight;
        }
        return (cell1.weight + cell2.weight) * 1.41421f;
    }

    /// <summary>
    /// Cheapest of three ways between two cells that differ by one in both axes: the diagonal step,
    /// or two straight steps through either corner, where the corner's weight counts twice. It
    /// returns MaxValue if either end is blocked; a blocked corner removes only that route.
    /// Example: ends 5 and 5 with corner 1 give a diagonal of 14.1421 and a corner route of 5 + 2 +
    /// 5 = 12, so 12.
    /// </summary>
    static float BestPath(int x1, int y1, int x2, int y2)
    {
        if (!IsWalkable(gridMap.gridArrayXY[x1][y1]) || !IsWalkable(gridMap.gridArrayXY[x2][y2]))
        {
            // is blocked not valid 
            return GridCell.MaxValue;
        }
        float bestPath = (gridMap.gridArrayXY[x1][y1].weight + gridMap.gridArrayXY[x2][y2].weight) * 1.41421f;
        float v1Path = (gridMap.gridArrayXY[x1][y2].weight == GridCell.MaxValue) ? GridCell.MaxValue : (gridMap.gridArrayXY[x1][y1].weight + gridMap.gridArrayXY[x1][y2].weight * 2 + gridMap.gridArrayXY[x2][y2].weight);
        float v2Path = (gridMap.gridArrayXY[x2][y1].weight == GridCell.MaxValue) ? GridCell.MaxValue : (gridMap.gridArrayXY[x1][y1].weight + gridMap.gridArrayXY[x2][y1].weight * 2 + gridMap.gridArrayXY[x2][y2].weight);
        if (v1Path < bestPath)
            bestPath = v1Path;
        if (v2Path < bestPath)
            bestPath = v2Path;
        return bestPath;
    }

    /// <summary>
    /// Walkable means any weight other than GridCell.MaxValue.
    /// </summary>
    static bool IsWalkable(GridCell cell)
    {
        if (cell.weight != GridCell.MaxValue)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the stored entry for direction (dx, dy) from cell, or the target itself when it lies
    /// on that run before the stored node. Returns null when there is no entry or the entry's cell
    /// is blocked, which is what a run ending in a wall stores.
    /// </summary>
    static StoredJumpNode GetStraightJP(GridCell cell, int dx, int dy)
    {
        PathUtil.scanedNodeStraight++;
        PathUtil.StraightScanWatch.Start();
        // An LWJPS search reads its own table, in which the run ahead is saved the first time.
        StoredJumpNode[][][] jp = lazy ? LWJPS.GetJP(cell, dx, dy) : WJPSPlus.jp;
        StoredJumpNode StoredNode;
        // dx = -1 reads the W slot, which PreProcessGrid fills while scanning toward lower x.
        if (dx == -1)// --->
        {
            StoredNode = jp[cell.x][cell.y][(int)Direction.W];

            // The target replaces the stored node when it is in this row, at or past cell toward
            // lower x, and nearer than the stored node. Example: cell x = 10, stored x = 4, target
            // x = 6: 6 <= 10 and 6 > 4, so the target is used with PathUtil's weighted distance.
            if (targetCell.y == cell.y && targetCell.x <= cell.x && (StoredNode == null || targetCell.x > StoredNode.cell.x))
            {
                float weightedDistance = PathUtil.GetWeightedDistance(cell, targetCell, gridMap);
                StoredNode = new StoredJumpNode(targetCell, weightedDistance);
            }
        }
        else if (dx == 1)// <---
        {
            // E slot, for runs toward higher x; the target must be at or beyond cell and short of
            // the stored node.
            StoredNode = jp[cell.x][cell.y][(int)Direction.E];

            if (targetCell.y == cell.y && targetCell.x >= cell.x && (StoredNode == null || targetCell.x < StoredNode.cell.x))
            {
                float weightedDistance = PathUtil.GetWeightedDistance(cell, targetCell, gridMap);
                StoredNode = new StoredJumpNode(targetCell, weightedDistance);
            }
        }
        else if (dy == -1)//up
        {
            // dy = -1 reads the N slot, filled while scanning toward lower y.
            StoredNode = jp[cell.x][cell.y][(int)Direction.N];

            if (targetCell.x == cell.x && targetCell.y <= cell.y && (StoredNode == null || targetCell.y > StoredNode.cell.y))
            {
                float weightedDistance = PathUtil.GetWeightedDistance(cell, targetCell, gridMap);
                StoredNode = new StoredJumpNode(targetCell, weightedDistance);
            }
        }
        else //down
        {
            // The remaining case, dy = 1, reads the S slot.
            StoredNode = jp[cell.x][cell.y][(int)Direction.S];

            if (targetCell.x == cell.x && targetCell.y >= cell.y && (StoredNode == null || targetCell.y < StoredNode.cell.y))
            {
                float weightedDistance = PathUtil.GetWeightedDistance(cell, targetCell, gridMap);
                StoredNode = new StoredJumpNode(targetCell, weightedDistance);
            }
        }
        PathUtil.StraightScanWatch.Stop();

        // A new node is built for the target, but table entries are handed out as they are, so
        // callers share them.
        return (StoredNode == null || StoredNode.cell.weight == GridCell.MaxValue) ? null : StoredNode;
    }

    /// <summary>
    /// Fills jp[x][y][dir] with the jump point reached by a straight run and the cost to it. Each
    /// pass walks a row or column and calls JumpStraight once at the first walkable cell of a run.
    /// It writes that result to every cell up to and including the jump point, taking off each
    /// passed cell's weight. Walkable cells are read with the neighbor one step back and no range
    /// check, so the grid's outer ring must be blocked for indices to stay in range.
    /// </summary>
    public static void PreProcessGrid(IGridMap map)
    {
        gridMap = (GridMap)map;
        // Sizes come from PathUtil.width and height, not from the map.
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
                if (gridMap.gridArrayXY[x][y].weight != GridCell.MaxValue)
                {
                    GridCell cell = gridMap.gridArrayXY[x][y];

                    (GridCell, float) jumpPoint = JumpStraight(gridMap.gridArrayXY[x - 1][y], cell, 1, 0);

                    // A null jump cell ends this row's east pass; later cells in the row keep null
                    // E entries.
                    if (jumpPoint.Item1 == null)
                    {
                        break;
                    }

                    // Item2 is the sum of the weights from this cell through the jump point.
                    // Example: weights 1, 2, 1, 1 at x = 3..6 with the jump point at 6 give 5; the
                    // loop stores 5, 4, 2 and 1 at x = 3, 4, 5 and 6.
                    float weightToStoredJP = jumpPoint.Item2;
                    // Cells inside the run are not jump points themselves, or the recursion would
                    // have stopped there, so they share the same target.
                    for ( ; x <= jumpPoint.Item1.x; x++)
                    {
                        jp[x][y][(int)Direction.E] = new StoredJumpNode(jumpPoint.Item1, weightToStoredJP);
                        weightToStoredJP -= gridMap.gridArrayXY[x][y].weight;
                    }

                    // The loop ended one past the jump point. Stepping back lets the outer x++
                    // resume right after it; the jump point keeps an entry naming itself with its
                    // own weight.
                    x--;
                }
            }
        }

        ///------------------------------

        for (int y = 0; y < PathUtil.height; y++)
        {
            // West pass: same scheme scanning toward lower x, with the parent at x+1.
            for (int x = PathUtil.width - 1; x >= 0; x--)
            {
                if (gridMap.gridArrayXY[x][y].weight != GridCell.MaxValue)
                {
                    GridCell cell = gridMap.gridArrayXY[x][y];

                    (GridCell, float) jumpPoint = JumpStraight(gridMap.gridArrayXY[x + 1][y], cell, -1, 0);

                    if (jumpPoint.Item1 == null)
                    {
                        break;
                    }

                    float weightToStoredJP = jumpPoint.Item2;
                    for (; x >= jumpPoint.Item1.x; x--)
                    {
                        jp[x][y][(int)Direction.W] = new StoredJumpNode(jumpPoint.Item1, weightToStoredJP);

                        weightToStoredJP -= gridMap.gridArrayXY[x][y].weight;
                    }

                    // Mirror of the step-back in the east pass.
                    x++;
                }
            }
        }


        ///------------------------------

        for (int x = 0; x < PathUtil.width; x++)
        {
            // S pass: columns scanned toward higher y, so Direction.S means +y.
            for (int y = 0; y < PathUtil.height; y++)
            {
                if (gridMap.gridArrayXY[x][y].weight != GridCell.MaxValue)
                {
                    GridCell cell = gridMap.gridArrayXY[x][y];

                    (GridCell, float) jumpPoint = JumpStraight(gridMap.gridArrayXY[x][y - 1], cell, 0, 1);

                    if (jumpPoint.Item1 == null)
                    {
                        break;
                    }

                    float weightToStoredJP = jumpPoint.Item2;
                    for (; y <= jumpPoint.Item1.y; y++)
                    {
                        jp[x][y][(int)Direction.S] = new StoredJumpNode(jumpPoint.Item1, weightToStoredJP);
                        weightToStoredJP -= gridMap.gridArrayXY[x][y].weight;
                    }

                    y--;
                }
            }
        }


        // N pass: columns scanned toward lower y, with the parent at y+1.
        for (int x = 0; x < PathUtil.width; x++)
        {
            for (int y = PathUtil.height - 1; y >= 0; y--)
            {
                if (gridMap.gridArrayXY[x][y].weight != GridCell.MaxValue)
                {
                    GridCell cell = gridMap.gridArrayXY[x][y];

                    (GridCell, float) jumpPoint = JumpStraight(gridMap.gridArrayXY[x][y + 1], cell, 0, -1);

                    if (jumpPoint.Item1 == null)
                    {
                        break;
                    }

                    float weightToStoredJP = jumpPoint.Item2;
                    for (; y >= jumpPoint.Item1.y; y--)
                    {
                        jp[x][y][(int)Direction.N] = new StoredJumpNode(jumpPoint.Item1, weightToStoredJP);
                        weightToStoredJP -= gridMap.gridArrayXY[x][y].weight;
                    }

                    y++;
                }
            }
        }
    }

    /// <summary>
    /// Walks one cell per recursive call in direction (dx, dy), with parentCell just behind cell.
    /// It stops at cell when pruning keeps more than one neighbor, or any neighbor other than the
    /// forward one. If the forward cell is blocked, it returns that blocked cell and its weight.
    /// The float adds every cell's weight from the first cell through the returned one.
    /// </summary>
    internal static (GridCell, float) JumpStraight(GridCell parentCell, GridCell cell, int dx, int dy)
    {
        List<GridCell> neighbor = GetPrunedNeighbor(parentCell, cell, dx, dy);
        // Two or more kept neighbors mean some side cell is cheapest through cell, so cell is a
        // jump point.
        if (neighbor.Count > 1)
        {
            return (cell, cell.weight);
        }
        else
        {

            if (dx != 0)
            {
                GridCell natural = gridMap.gridArrayXY[cell.x + dx][cell.y];
                // With zero kept neighbors neither loop runs, and the scan moves on if the forward
                // cell is walkable.
                for (int i = 0; i < neighbor.Count; i++)
                {
                    if (neighbor[i] != natural)
                    {
                        return (cell, cell.weight);
                    }
                }
            }
            else
            {
                GridCell natural = gridMap.gridArrayXY[cell.x][cell.y + dy];
                for (int i = 0; i < neighbor.Count; i++)
                {
                    if (neighbor[i] != natural)
                    {
                        return (cell, cell.weight);
                    }
                }
            }




            // Each step adds a stack frame, so recursion depth equals the run length.
            if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y + dy]))
            {
                (GridCell, float) next = JumpStraight(cell, gridMap.gridArrayXY[cell.x + dx][cell.y + dy], dx, dy);
                return (next.Item1, next.Item2 + cell.weight);
            }
            // The run hit a wall: the blocked cell is returned, and GetStraightJP later turns
            // entries naming it into null.
            return (gridMap.gridArrayXY[cell.x + dx][cell.y + dy], gridMap.gridArrayXY[cell.x + dx][cell.y + dy].weight);
        }

    }


    /// <summary>
    /// Indexed [x][y][(int)Direction] and null until PreProcessGrid runs; its StoredJumpNode
    /// objects are handed straight to searches.
    /// </summary>
    public static StoredJumpNode[][][] jp = null;
    /// <summary>
    /// True while the search is LWJPS's, which fills LWJPS.jp lazily instead of reading jp.
    /// </summary>
    static bool lazy;
    /// <summary>
    /// Holds the node IdentifySuccessor is handling in its current loop pass.
    /// </summary>
    static StoredJumpNode jumpNode;
}
