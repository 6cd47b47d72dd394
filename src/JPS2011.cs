/*
 * Runs a jump point search over a GridMap as a Unity coroutine. FindPath keeps an A*-style open
 * list in PathUtil.fScore, takes the cheapest cell, closes it, and asks IdentifySuccessor for jump
 * points to score. IdentifySuccessor prunes the cell's neighbours by the direction it was entered
 * from (GetPrunedNeighbor) and sends each one through Jump. Jump walks straight or diagonal runs
 * until it meets the target, a forced neighbour or a dead end. Costs, parents and open and closed
 * flags live in PathUtil, while the map, endpoints and scratch lists are static fields that each
 * FindPath call overwrites. The outcome goes to PathUtil.result rather than being returned.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using Priority_Queue;

public class JPS2011
{
    /// <summary>
    /// Set by FindPath from its IGridMap argument. Every bounds and walkability check reads its
    /// jagged gridArrayXY, indexed [x][y].
    /// </summary>
    private static GridMap gridMap;

    /// <summary>
    /// Set at the start of each FindPath. Jump and IdentifySuccessor compare cells against
    /// targetCell with IsEquals so they can stop early.
    /// </summary>
    private static GridCell startCell = null;
    private static GridCell targetCell = null;

    private static int infinityBreaker = 0;
    /// <summary>
    /// Overwritten with the weight argument on each FindPath call.
    /// </summary>
    private static float w = 2f;

    /// <summary>
    /// 2D JPS pathfinding
    /// </summary>
    public static System.Collections.IEnumerator FindPath(IGridMap GridMap, (int x, int y) start, (int x, int y) target, float weight = 2f)
    {
        w = weight;
        infinityBreaker = 0;

        // The cast throws InvalidCastException if the argument is an IGridMap that is not a
        // GridMap.
        gridMap = (GridMap) GridMap;
        // Both endpoints are read straight from the jagged array, so coordinates outside it throw
        // IndexOutOfRangeException.
        startCell = gridMap.gridArrayXY[start.x][start.y];
        targetCell = gridMap.gridArrayXY[target.x][target.y];

        // State start point into open list
        PathUtil.SetGScore(startCell.x, startCell.y, 0);
        // The start's gScore is 0, so its priority is the heuristic alone.
        PathUtil.fScore.Enqueue(startCell, PathUtil.HursticDistance(startCell, targetCell, 1));
        PathUtil.SetOpen(startCell.x, startCell.y, true);

        // loop until can't find any path
        while (PathUtil.fScore.Count != 0)
        {
            // The total timer is paused here and restarted after the debug wait, so time spent
            // yielding between steps is not counted.
            PathUtil.totalWatch.Stop();

            // Records the peak open-list size seen at the top of any iteration.
            if (PathUtil.fScore.Count > PathUtil.maxOpenListLength)
            {
                PathUtil.maxOpenListLength = PathUtil.fScore.Count;
            }

            #region debug code
            // A StepDelay of 0 runs the whole search without yielding. A value of -1 waits for a
            // manual step, and any other value yields stepDelayWait once per expansion.
            if (PathUtil.StepDelay != 0)
            {
                PathUtil.StepDone();

                if (PathUtil.StepDelay == -1)
                {
                    // Yields manualDelayChecker until Go2NextStep is set. The flag is cleared only
                    // if manual mode is still on, so switching modes mid-wait leaves it set.
                    while (!PathUtil.Go2NextStep)
                    {
                        yield return PathUtil.manualDelayChecker;
                    }

                    if (PathUtil.StepDelay == -1)
                        PathUtil.Go2NextStep = false;
                }
                else
                    yield return PathUtil.stepDelayWait;
            }
            #endregion

            PathUtil.totalWatch.Start();
            PathUtil.ExpandWatch.Start();

            // dequeue node with lowest fScore in the open list
            GridCell currentGridCell = PathUtil.fScore.Dequeue();
            // The open flag is cleared when the cell leaves the queue, which keeps IsOpen matched
            // to queue membership for the enqueue-or-update choice below.
            PathUtil.SetOpen(currentGridCell.x, currentGridCell.y, false);
            PathUtil.expandedNode++;

            // check is target
            if (currentGridCell.IsEquals(targetCell))
            {
                PathUtil.totalWatch.Stop();
                // ReconstructPath follows the parents recorded by SetParent below. Its two items
                // are stored in result after the found flag.
                var path = PathUtil.ReconstructPath(currentGridCell, gridMap);
                PathUtil.result = (true, path.Item1, path.Item2);
                yield break;
            }

            // Closed cells are never re-expanded: Jump stops at them and IdentifySuccessor drops
            // them.
            PathUtil.SetClose(currentGridCell.x, currentGridCell.y);
            // ExpandWatch is paused around IdentifySuccessor, so successor search is excluded from
            // it. Only the Jump calls inside it are timed, by ScanWatch.
            PathUtil.ExpandWatch.Stop();

            // start find successors
            List<GridCell> successors = IdentifySuccessor(currentGridCell);

            PathUtil.ExpandWatch.Start();
            // loop through all successors, then evaluate them
            foreach (var succNode in successors)
            {
                // Successors can lie many cells away, so the step cost is the Euclidean distance.
                // From (2,3) to (7,3) it is 5, and from (2,3) to (5,6) it is sqrt(18), about 4.24.
                PathUtil.expandedNeighborNode++;
                // distance to this successor from current node
                var dstToSuccessor =
                    Mathf.Sqrt(Mathf.Pow(succNode.x - currentGridCell.x, 2f) + Mathf.Pow(succNode.y - currentGridCell.y, 2f));
                // distance calculated cost from start to this successor
                var newGScore = PathUtil.GetGScore(currentGridCell.x, currentGridCell.y) + dstToSuccessor;

                // check is this successor is better.
                if (newGScore < PathUtil.GetGScore(succNode.x, succNode.y))
                {
                    // update this successor gScore great
                    PathUtil.SetGScore(succNode.x, succNode.y, newGScore);

                    // update / set parent
                    PathUtil.SetParent(succNode.x, succNode.y, currentGridCell);
                    
                    // if this successor is not in Open List then add it to Open List
                    if (!PathUtil.IsOpen(succNode.x, succNode.y))
                    {
                        // Priority is f = g + heuristic, with the heuristic called with a weight
                        // argument of 1.
                        PathUtil.fScore.Enqueue(succNode,
                            newGScore + PathUtil.HursticDistance(succNode, targetCell, 1));
                        PathUtil.SetOpen(succNode.x, succNode.y, true);
                    }
                    else
                    {
                        // The cell is already queued, so only its priority changes, to the new
                        // lower f.
                        PathUtil.fScore.UpdatePriority(succNode,
                            newGScore + PathUtil.HursticDistance(succNode, targetCell, 1));
                    }
                }
            }

            PathUtil.ExpandWatch.Stop();
        }

        // The open list ran empty without reaching the target. Result holds false, 0 and null.
        PathUtil.result = (false, 0, null);
        yield break;
    }

    /// <summary>
    /// Reused by every IdentifySuccessor call, which returns this same list. Its contents are valid
    /// only until the next call.
    /// </summary>
    private static List<GridCell> successors = new List<GridCell>();

    /// <summary>
    /// Collects the jump points reachable from cell. Each pruned neighbour sets a direction, Jump
    /// scans along it, and any non-closed cell it returns becomes a successor.
    /// </summary>
    private static List<GridCell> IdentifySuccessor(GridCell cell)
    {
        successors.Clear();
        GridCell parent = null;

        // Only the start has no parent, and GetPrunedNeighbor then offers all eight directions.
        if (PathUtil.GetParent(cell.x, cell.y) != null)
        {
            parent = PathUtil.GetParent(cell.x, cell.y);
        }

        foreach (var n in GetPrunedNeighbor(parent, cell))
        {
            // Neighbours are adjacent, so dx and dy are each -1, 0 or 1. Together they give Jump
            // its direction of travel.
            int dx = n.x - cell.x;
            int dy = n.y - cell.y;


            // jump to get successor node
            PathUtil.ScanWatch.Start();
            GridCell successor = Jump(n, dx, dy);
            PathUtil.ScanWatch.Stop();

            // Jump may return a cell that has already been expanded. Such cells are skipped so
            // they are not scored again.
            if (successor != null && !PathUtil.IsClose(successor.x, successor.y))
            {
                successors.Add(successor);
            }

            // When the neighbour is the target, Jump has just returned it. The remaining
            // neighbours are skipped.
            if (targetCell.IsEquals(n))
            {
                return successors;
            }
        }

        return successors;
    }

    #region jump function

    /// <summary>
    /// Scans from neighborCell in direction (dx, dy) and returns the first jump point: the target,
    /// a cell with a forced neighbour, or, on diagonals, a cell whose straight runs reach one.
    /// Returns null at a closed cell, the map edge or a blocked cell.
    /// </summary>
    private static GridCell Jump(GridCell neighborCell, int dx, int dy)
    {
        // A closed cell ends the scan, even partway through a run.
        if (PathUtil.IsClose(neighborCell.x, neighborCell.y))
        {
            return null;
        }

        if (targetCell.IsEquals(neighborCell))
        {
            return neighborCell;
        }

        // cal diagonal
        if (dx != 0 && dy != 0)
        {
            // Worked case for moving (1,1) into (4,4): (4,4) is forced if (3,4) is blocked and
            // (3,5) open, or if (4,3) is blocked and (5,3) open.
            PathUtil.scanedNodeDiagonal++;
            // check forced neighbour
            if ((IsInsideMap(neighborCell.x - dx, neighborCell.y + dy)
                 && gridMap.gridArrayXY[neighborCell.x - dx][neighborCell.y + dy].weight != GridCell.MaxValue
                 && gridMap.gridArrayXY[neighborCell.x - dx][neighborCell.y].weight == GridCell.MaxValue)
                || (IsInsideMap(neighborCell.x + dx, neighborCell.y - dy)
                    && gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y - dy].weight != GridCell.MaxValue
                    && gridMap.gridArrayXY[neighborCell.x][neighborCell.y - dy].weight == GridCell.MaxValue))
            {
                return neighborCell;
            }

            // check horizontal & vertical jump
            if ((IsInsideMap(neighborCell.x + dx, neighborCell.y)
                 && IsWalkable(gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y])
                 && Jump(gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y], dx, 0) != null)
                || (IsInsideMap(neighborCell.x, neighborCell.y + dy)
                    && IsWalkable(gridMap.gridArrayXY[neighborCell.x][neighborCell.y + dy])
                    && Jump(gridMap.gridArrayXY[neighborCell.x][neighborCell.y + dy], 0, dy) != null))
            {
                // A straight run from here reaches a jump point, so this diagonal cell is returned
                // as the point to route through. The straight run's own result is discarded.
                return neighborCell;
            }
        } // straight movement check
        else
        {
            PathUtil.scanedNodeStraight++;
            // forced neighbour
            // horizontal
            if (dx != 0)
            {
                // Worked case for moving right into (4,2): (4,2) is returned if (4,3) is blocked
                // and (5,3) open, or if (4,1) is blocked and (5,1) open.
                if ((IsInsideMap(neighborCell.x + dx, neighborCell.y + 1)
                     && gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y + 1].weight !=
                     GridCell.MaxValue
                     && gridMap.gridArrayXY[neighborCell.x][neighborCell.y + 1].weight ==
                     GridCell.MaxValue)
                    || (IsInsideMap(neighborCell.x + dx, neighborCell.y - 1)
                        && gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y - 1].weight !=
                        GridCell.MaxValue
                        && gridMap.gridArrayXY[neighborCell.x][neighborCell.y - 1].weight ==
                        GridCell.MaxValue))
                {
                    return neighborCell;
                }
            } // vertical
            else
            {
                // Mirrors the horizontal test, looking at the columns x+1 and x-1 one row ahead.
                if ((IsInsideMap(neighborCell.x + 1, neighborCell.y + dy)
                     && gridMap.gridArrayXY[neighborCell.x + 1][neighborCell.y + dy].weight !=
                     GridCell.MaxValue
                     && gridMap.gridArrayXY[neighborCell.x + 1][neighborCell.y].weight ==
                     GridCell.MaxValue)
                    || (IsInsideMap(neighborCell.x - 1, neighborCell.y + dy)
                        && gridMap.gridArrayXY[neighborCell.x - 1][neighborCell.y + dy].weight !=
                        GridCell.MaxValue
                        && gridMap.gridArrayXY[neighborCell.x - 1][neighborCell.y].weight ==
                        GridCell.MaxValue))
                {
                    return neighborCell;
                }
            }
        }

        // check diagonal
        if (IsInsideMap(neighborCell.x + dx, neighborCell.y + dy) &&
            gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y + dy].weight != GridCell.MaxValue)
        {
            // With dx or dy zero, this same step continues a straight run, so all three cases
            // advance here. Each step recurses once more, and the scan ends with null below at the
            // edge or at a blocked cell.
            return Jump(gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y + dy], dx, dy);
        }

        return null;
    }

    #endregion

    #region IsInsideMap / IsWalkable

    /// <summary>
    /// Rows of the jagged array may differ in length, so y is bounded by the length of row x.
    /// </summary>
    static bool IsInsideMap(int xIndex, int yIndex)
    {
        // y is checked against the length of column x.
        if (xIndex >= 0 && xIndex < gridMap.gridArrayXY.Length
                        && yIndex >= 0 && yIndex < gridMap.gridArrayXY[xIndex].Length)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// A cell is blocked exactly when its weight equals GridCell.MaxValue.
    /// </summary>
    static bool IsWalkable(GridCell cell)
    {
        if (cell.weight != GridCell.MaxValue)
        {
            return true;
        }

        return false;
    }

    #endregion

    #region identify successor

    /// <summary>
    /// Shared scratch list, cleared on every call. It starts with capacity 4 but grows to hold up
    /// to eight cells for the start.
    /// </summary>
    static List<GridCell> neighbors = new List<GridCell>(4);


    /// <summary>
    /// Returns the walkable neighbours worth scanning from cell, given the cell it was reached
    /// from. The returned list is the shared field, overwritten by the next call.
    /// </summary>
    public static List<GridCell> GetPrunedNeighbor(GridCell parentCell, GridCell cell)
    {
        neighbors.Clear();

        // parent = null means node is starting (don't have neighber)
        if (parentCell == null)
        {
            // ALl side is neighbor

            // right nabour
            if (IsInsideMap(cell.x + 1, cell.y) && IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y]))
            {
                neighbors.Add(gridMap.gridArrayXY[cell.x + 1][cell.y]);
            }

            // left nabour
            if (IsInsideMap(cell.x - 1, cell.y) && IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y]))
            {
                neighbors.Add(gridMap.gridArrayXY[cell.x - 1][cell.y]);
            }

            // upper nabour
            if (IsInsideMap(cell.x, cell.y + 1) && IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + 1]))
            {
                neighbors.Add(gridMap.gridArrayXY[cell.x][cell.y + 1]);
            }

            // lower nabour
            if (IsInsideMap(cell.x, cell.y - 1) && IsWalkable(gridMap.gridArrayXY[cell.x][cell.y - 1]))
            {
                neighbors.Add(gridMap.gridArrayXY[cell.x][cell.y - 1]);
            }

            // TOP_RIGHT nabour
            if (IsInsideMap(cell.x + 1, cell.y + 1) &&
                IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y + 1]))
            {
                // Diagonal cells are added here with no check on the two orthogonal cells beside
                // them.
                neighbors.Add(gridMap.gridArrayXY[cell.x + 1][cell.y + 1]);
            }

            // BTM_LEFT nabour
            if (IsInsideMap(cell.x - 1, cell.y - 1) &&
                IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y - 1]))
            {
                neighbors.Add(gridMap.gridArrayXY[cell.x - 1][cell.y - 1]);
            }

            // BTM_RIGHT nabour
            if (IsInsideMap(cell.x + 1, cell.y - 1) &&
                IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y - 1]))
            {
                neighbors.Add(gridMap.gridArrayXY[cell.x + 1][cell.y - 1]);
            }

            // TOP_LEFT nabour
            if (IsInsideMap(cell.x - 1, cell.y + 1) &&
                IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y + 1]))
            {
                neighbors.Add(gridMap.gridArrayXY[cell.x - 1][cell.y + 1]);
            }
        } // decide neighbor base on direction (the head)
        else
        {
            // The parent can be many cells away after a jump, so each axis is reduced to its sign.
            // For parent (1,1) and cell (4,7), dx 3 becomes 1 and dy 6 becomes 1.
            int dx = cell.x - parentCell.x;

            if (dx != 0)
            {
                dx /= Mathf.Abs(dx);
            }

            int dy = cell.y - parentCell.y;

            if (dy != 0)
            {
                dy /= Mathf.Abs(dy);
            }

            // neighbor is base on this direction
            // neighbor is on hypotenuse
            if (dx != 0 && dy != 0)
            {
                // Natural neighbours for a diagonal move: straight ahead diagonally, plus the two
                // orthogonal cells along dx and dy.
                if (IsInsideMap(cell.x + dx, cell.y + dy)
                    && IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y + dy]))
                {
                    neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y + dy]);
                }

                if (IsInsideMap(cell.x + dx, cell.y)
                    && IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y]))
                {
                    neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y]);
                }

                if (IsInsideMap(cell.x, cell.y + dy)
                    && IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + dy]))
                {
                    neighbors.Add(gridMap.gridArrayXY[cell.x][cell.y + dy]);
                }

                if (IsInsideMap(cell.x + dx, cell.y - dy)
                    && IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y - dy])
                    && !IsWalkable(gridMap.gridArrayXY[cell.x][cell.y - dy]))
                {
                    // Forced neighbour: with (x, y-dy) blocked, the cell diagonally past it cannot
                    // be reached more cheaply without going through this cell.
                    neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y - dy]);
                }

                if (IsInsideMap(cell.x - dx, cell.y + dy)
                    && IsWalkable(gridMap.gridArrayXY[cell.x - dx][cell.y + dy])
                    && !IsWalkable(gridMap.gridArrayXY[cell.x - dx][cell.y]))
                {
                    // Mirror case, forced because (x-dx, y) is blocked.
                    neighbors.Add(gridMap.gridArrayXY[cell.x - dx][cell.y + dy]);
                }
            } // neighbor is on horizontal or vertical
            else
            {
                // vertical
                if (dx == 0)
                {
                    if (IsInsideMap(cell.x, cell.y + dy)
                        && IsWalkable(
                            gridMap.gridArrayXY[cell.x][cell.y + dy]))
                    {
                        // Moving vertically, the natural neighbour is the next cell in the same
                        // column.
                        neighbors.Add(gridMap.gridArrayXY[cell.x][cell.y + dy]);
                    }

                    if (IsInsideMap(cell.x + 1, cell.y + dy)
                        && IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y + dy])
                        && !IsWalkable(
                            gridMap.gridArrayXY[cell.x + 1][cell.y]))
                    {
                        // Diagonal forward-right is kept only when the cell to the right is
                        // blocked. The next check does the same on the left.
                        neighbors.Add(gridMap.gridArrayXY[cell.x + 1][cell.y + dy]);
                    }

                    if (IsInsideMap(cell.x - 1, cell.y + dy)
                        && IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y + dy])
                        && !IsWalkable(
                            gridMap.gridArrayXY[cell.x - 1][cell.y]))
                    {
                        neighbors.Add(gridMap.gridArrayXY[cell.x - 1][cell.y + dy]);
                    }
                } // horizontal
                else
                {
                    if (IsInsideMap(cell.x + dx, cell.y)
                        && IsWalkable(
                            gridMap.gridArrayXY[cell.x + dx][cell.y]))
                    {
                        // Moving horizontally, the natural neighbour is the next cell in the same
                        // row.
                        neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y]);
                    }

                    if (IsInsideMap(cell.x + dx, cell.y + 1)
                        && IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y + 1])
                        && !IsWalkable(
                            gridMap.gridArrayXY[cell.x][cell.y + 1]))
                    {
                        // Forward-up and forward-down are kept only when the cell directly above
                        // or below is blocked.
                        neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y + 1]);
                    }

                    if (IsInsideMap(cell.x + dx, cell.y - 1)
                        && IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y - 1])
                        && !IsWalkable(
                            gridMap.gridArrayXY[cell.x][cell.y - 1]))
                    {
                        neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y - 1]);
                    }
                }
            }
        }

        // Holds at most five cells for a diagonal direction and three for a straight one.
        return neighbors;
    }

    #endregion
}
