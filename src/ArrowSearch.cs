/*
 * Runs a weighted grid path search as a coroutine that works like A*. Queued cells sit in fScore,
 * keyed by g plus straight-line distance. A popped cell reached in a straight line is expanded
 * through GetPrunedNeighborNew. A cell reached diagonally is expanded through SearchArrow, which
 * sweeps the diagonal while the rectangle it spans stays uniform, and FindArrowSuccessor, which
 * queues that rectangle's far edges. All search state lives in static fields shared by every
 * instance, and FindPath clears it before starting the coroutine; the outcome lands in result when
 * the coroutine ends.
 */
using Assets.Scripts.GridMapPathFinding;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ArrowSearch : Singleton<ArrowSearch>
{
    /// <summary>
    /// Grid being searched, set by FindPath from its IGridMap argument; the cast throws if that
    /// argument is not a GridMap.
    /// </summary>
    public static GridMap gridMap;


    /// <summary>
    /// Maps each reached cell to the cell it was reached from; ReconstructPath follows these links
    /// back from the goal and stops at the first cell with no entry.
    /// </summary>
    public static Dictionary<GridCell, GridCell> cameFrom = new Dictionary<GridCell, GridCell>();
    /// <summary>
    /// Best known cost from the start to each cell; the start is seeded with 0.
    /// </summary>
    public static Dictionary<GridCell, float> gScore = new Dictionary<GridCell, float>();
    /// <summary>
    /// Open list keyed by f = g + CalculateH. The search always removes the entry the comparer
    /// sorts last, and a cost update finds a cell's entry by value, removes it and adds it again.
    /// </summary>
    public static SortedList<float, GridCell> fScore = new SortedList<float, GridCell>(new DuplicateKeyComparerDesc<float>());
    /// <summary>
    /// Mirrors the cells currently in fScore so membership checks avoid scanning the sorted list; a
    /// popped cell leaves it, so a later cheaper route can queue it again.
    /// </summary>
    public static HashSet<GridCell> openSet = new HashSet<GridCell>();
    public static Dictionary<GridCell, GridCell> closeSet = new Dictionary<GridCell, GridCell>();

    public static GridCell startCell = null;
    public static GridCell targetCell = null;

    /// <summary>
    /// Shared step counter for one search: main-loop iterations, SearchArrow steps and
    /// ReconstructPath links all add to it, and passing 1,000,000 abandons the work.
    /// </summary>
    public static int infinityBreaker = 0;

    /// <summary>
    /// Outcome as (found, cost, path), written only when the coroutine ends; a search stopped at
    /// the step cap in the main loop or sweep leaves it unwritten.
    /// </summary>
    public (bool, float, List<IGridCell>) result;

    /// <summary>
    /// Shared scratch list for one expansion; SearchArrow and FindArrowSuccessor both append to it,
    /// and FindArrowSuccessor returns this same list.
    /// </summary>
    private static List<GridCell> successors = new List<GridCell>();
    /// <summary>
    /// Reused result buffer of GetPrunedNeighborNew, so its contents change on the next call; the 4
    /// is only an initial capacity.
    /// </summary>
    private static List<GridCell> neighbors = new List<GridCell>(4);

    /// <summary>
    /// Start and target are (x, y) indexes into gridArrayXY. StartCoroutine runs the search up to
    /// its first yield at once, so with PathUtil.StepDelay 0 the whole search finishes before
    /// FindPath returns.
    /// </summary>
    public void FindPath(IGridMap GridMap, (int, int) start, (int, int) target, bool diagonalMoveAlowed = false)
    {
        infinityBreaker = 0;
        gridMap = (GridMap)GridMap;

        startCell = gridMap.gridArrayXY[start.Item1][start.Item2];
        targetCell = gridMap.gridArrayXY[target.Item1][target.Item2];

        gScore.Clear();
        cameFrom.Clear();
        fScore.Clear();
        openSet.Clear();
        closeSet.Clear();

        StartCoroutine(FindPathStepByStep(gridMap, start, target));
    }

    private IEnumerator FindPathStepByStep(IGridMap GridMap, (int, int) start, (int, int) target)
    {

        // The start is expanded in all directions (null parent) and each cell found is queued with
        // the start as parent; if none is passable the loop never runs and the result is not
        // found.
        gScore[startCell] = 0;
        foreach (var item in GetPrunedNeighborNew(null, startCell))
        {
            AddNode2OpenList(item, startCell);
        }

        while (fScore.Count != 0)
        {
            // StepDelay 0 runs without pausing; -1 waits until Go2NextStep is set, then clears it
            // so each request allows one step; any other value waits stepDelayWait between
            // expansions.
            if (PathUtil.StepDelay != 0)
            {
                PathUtil.StepDone();
                if (PathUtil.StepDelay == -1)
                {
                    while (!PathUtil.Go2NextStep)
                    {
                        yield return PathUtil.manualDelayChecker;
                    }
                    PathUtil.Go2NextStep = false;
                }
                else
                {
                    yield return PathUtil.stepDelayWait;
                }
            }


            infinityBreaker++;
            if (infinityBreaker > 1000000)
            {
                yield break;
            }

            // Removing the last entry of a SortedList avoids shifting the others.
            var current = fScore.Values[fScore.Count - 1];

            fScore.RemoveAt(fScore.Count - 1);

            openSet.Remove(current);

            if (current.IsEquals(targetCell))
            {
                var path = ReconstructPath(cameFrom, current);
                result = (true, path.Item1, path.Item2);
                yield break;
            }

            // Every queued cell got a cameFrom entry in AddNode2OpenList just before entering
            // fScore, so this lookup always finds a key.
            var parent = cameFrom[current];
            successors.Clear();
            // For parent (2,2) and current (3,3), dx = dy = 1; the sweep restarts at the parent
            // and may stop beyond (3,3), and then that stop cell is expanded in place of the
            // popped one.
            if (parent.x != current.x && parent.y != current.y)
            {
                int dx = parent.x < current.x ? 1 : -1;
                int dy = parent.y < current.y ? 1 : -1;

                var arrow = SearchArrow(parent, dx, dy);
                // Past the step cap the sweep gives up, and so does the search.
                if (arrow == null)
                {
                    yield break;
                }
                if (arrow != current)
                {
                    current = arrow;
                }

                // FindArrowSuccessor appends to the same static list, after any goal cell
                // SearchArrow put there, and returns it.
                successors = FindArrowSuccessor(parent, current);

            }
            else
            {
                // Copied out of the shared neighbors buffer so the goal check below sees this
                // expansion's cells.
                successors.AddRange(GetPrunedNeighborNew(parent, current));
                for (int i = 0; i < successors.Count; i++)
                {
                    AddNode2OpenList(successors[i], current);
                }
            }

            // Stopping as soon as the goal is queued skips further pops; the path follows whatever
            // cameFrom holds for the goal at this moment.
            foreach (var successor in successors)
            {
                if (successor.IsEquals(targetCell))
                {
                    var path = ReconstructPath(cameFrom, successor);
                    result = (true, path.Item1, path.Item2);
                    yield break;
                }
            }
        }

        // Reached only when the open list empties.
        result = (false, 0, null);
    }

    /// <summary>
    /// Queues node under newParent if that gives it a lower g. The step charges newParent's weight
    /// for each cell in between and node's weight for the last, times 1.41 on a diagonal. Example:
    /// newParent g 2 and weight 1, node three cells diagonally away with weight 2: 2 + 2*1.41*1 +
    /// 2*1.41 = 7.64.
    /// </summary>
    static void AddNode2OpenList(GridCell node, GridCell newParent)
    {
        int dx = node.x - newParent.x;
        int dy = node.y - newParent.y;
        float newGScore;

        if (dx != 0 && dy != 0)
        {
            newGScore = gScore[newParent] + (Mathf.Abs(dx) - 1) * 1.41f * newParent.weight + node.weight * 1.41f;
            // Diagonal jumps must be exact 45-degree lines; any other offset throws.
            if (Mathf.Abs(dx) != Mathf.Abs(dy))
            {
                throw new Exception("dx != dy !!!!");
            }
        }
        else
        {
            // One of dx, dy is 0 here, so |dx - dy| is the jump length; a straight jump of 4 from
            // weight 1 onto weight 3 adds 3 + 3.
            newGScore = gScore[newParent] + (Mathf.Abs(dx - dy) - 1) * newParent.weight + node.weight;
        }

        // An equal g keeps the existing parent.
        if (!gScore.ContainsKey(node) || newGScore < gScore[node])
        {
            gScore[node] = newGScore;
            cameFrom[node] = newParent;

            if (!openSet.Contains(node))
            {
                openSet.Add(node);
                fScore.Add(newGScore + CalculateH(node, targetCell), node);
            }
            else
            {
                // SortedList keys cannot be changed in place, so the old entry is removed and the
                // cell re-added under its new f.
                int idx = fScore.IndexOfValue(node);
                fScore.RemoveAt(idx);
                fScore.Add(gScore[node] + CalculateH(node, targetCell), node);
            }
        }
    }

    /// <summary>
    /// Picks the cell from which node, on the swept rectangle's far row or column, is reached by a
    /// straight move. Nodes sharing a row or column with parentCell, and current itself, keep
    /// parentCell. Otherwise it is the point on the parent's diagonal level with node: with parent
    /// (0,0) and current (3,3), node (1,3) gets (1,1) and node (3,2) gets (2,2).
    /// </summary>
    static GridCell findRealParent(GridCell parentCell, GridCell current, GridCell node)
    {
        if (parentCell == null)
        {
            return null;
        }
        if (node.x == parentCell.x || node.y == parentCell.y || node.IsEquals(current))
        {
            return parentCell;
        }

        if (current.x == node.x)
        {
            GridCell gridCell = null;
            try
            {
                int dx = parentCell.x < current.x ? 1 : -1;
                // An index outside the grid is caught and leaves null as the result.
                gridCell = gridMap.gridArrayXY[parentCell.x + Mathf.Abs(node.y - parentCell.y) * dx][node.y];
            }
            catch (Exception)
            {
            }
            return gridCell;
        }
        if (current.y == node.y)
        {
            int dy = parentCell.y < current.y ? 1 : -1;
            return gridMap.gridArrayXY[node.x][parentCell.y + Mathf.Abs(node.x - parentCell.x) * dy];
        }
        return current;
    }



    /// <summary>
    /// Walks the diagonal from parentCell and returns where it stops: the goal (also appended to
    /// successors), a wall, the last cell before the map edge, or the first cell whose rectangle
    /// edges back toward parentCell hold a wall or a weight unlike its own. Null means the step cap
    /// was passed.
    /// </summary>
    static GridCell SearchArrow(GridCell parentCell, int dx, int dy)
    {
        GridCell next = parentCell;
        while (true)
        {
            infinityBreaker++;
            if (infinityBreaker > 1000000)
            {
                return null;
            }
            // This step was bounds-checked by the IsInsideMap test of the previous pass.
            next = gridMap.gridArrayXY[next.x + dx][next.y + dy];

            if (next.IsEquals(targetCell))
            {
                successors.Add(next);
                return next;
            }

            if (next.weight == GridCell.MaxValue)
            {
                return next;
            }


            if (!IsInsideMap((next.x + dx), (next.y + dy)))
            {
                return next;
            }

            // For parent (0,0) and next (2,2), cells (0,2), (1,2), (2,0) and (2,1) must all share
            // next's weight for the sweep to go on.
            for (int i = parentCell.x; i != next.x; i += dx)
            {
                if (gridMap.gridArrayXY[i][next.y].weight == GridCell.MaxValue || gridMap.gridArrayXY[i][next.y].weight != next.weight)
                {
                    return next;
                }
            }

            for (int i = parentCell.y; i != next.y; i += dy)
            {
                if (gridMap.gridArrayXY[next.x][i].weight == GridCell.MaxValue || gridMap.gridArrayXY[next.x][i].weight != next.weight)
                {
                    return next;
                }
            }
        }
    }

    /// <summary>
    /// Queues each passable cell of the swept rectangle's far row and column, from parentCell's
    /// column and row up to but excluding currentCell, under the parent findRealParent gives it.
    /// Then, if currentCell is passable, it links currentCell to parentCell and queues its pruned
    /// neighbors.
    /// </summary>
    static List<GridCell> FindArrowSuccessor(GridCell parentCell, GridCell currentCell)
    {
        int dx = parentCell.x < currentCell.x ? 1 : -1;
        int dy = parentCell.y < currentCell.y ? 1 : -1;

        for (int i = parentCell.x; i != currentCell.x; i += dx)
        {
            if (gridMap.gridArrayXY[i][currentCell.y].weight != GridCell.MaxValue)
            {
                successors.Add(gridMap.gridArrayXY[i][currentCell.y]);
            }
        }

        for (int i = parentCell.y; i != currentCell.y; i += dy)
        {
            if (gridMap.gridArrayXY[currentCell.x][i].weight != GridCell.MaxValue)
            {
                successors.Add(gridMap.gridArrayXY[currentCell.x][i]);
            }
        }

        for (int i = 0; i < successors.Count; i++)
        {
            GridCell realParent = findRealParent(parentCell, currentCell, successors[i]);
            // A diagonal parent is first linked and given a g by SetCameFrom, since
            // AddNode2OpenList reads gScore for it.
            if (realParent != parentCell)
            {
                SetCameFrom(parentCell, realParent);
            }
            AddNode2OpenList(successors[i], realParent);
        }

        // A sweep that stopped on a wall queues only the edge cells.
        if (currentCell.weight != GridCell.MaxValue)
        {
            // Unlike AddNode2OpenList, this overwrites currentCell's parent and g without
            // comparing with earlier values.
            SetCameFrom(parentCell, currentCell);

            // Pruning uses the parent-to-current direction, which is diagonal here.
            List<GridCell> neighbors = GetPrunedNeighborNew(parentCell, currentCell);
            foreach (GridCell neighbor in neighbors)
            {
                AddNode2OpenList(neighbor, currentCell);
            }
            successors.AddRange(neighbors);
        }

        return successors;
    }

    /// <summary>
    /// Links cell to parent and sets its g with the same step cost as AddNode2OpenList,
    /// unconditionally; parent must already have a g or the dictionary lookup throws.
    /// </summary>
    static void SetCameFrom(GridCell parent, GridCell cell)
    {
        cameFrom[cell] = parent;


        int dx = cell.x - parent.x;
        int dy = cell.y - parent.y;

        gScore[cell] = gScore[parent] + Mathf.Min(dx, dy) * 1.41f * parent.weight + Mathf.Abs((dx - dy)) * parent.weight;
        if (dx != 0 && dy != 0)
        {
            gScore[cell] = gScore[parent] + (Mathf.Abs(dx) - 1) * 1.41f * parent.weight + cell.weight * 1.41f;
            if (Mathf.Abs(dx) != Mathf.Abs(dy))
            {
                throw new Exception("xDiff != yDiff !!!!");
            }
        }
        else
        {
            gScore[cell] = gScore[parent] + (Mathf.Abs(dx - dy) - 1) * parent.weight + cell.weight;
        }
    }

    /// <summary>
    /// x is tested before it indexes the array, and each column's own length bounds y.
    /// </summary>
    static bool IsInsideMap(int xIndex, int yIndex)
    {
        if (xIndex < 0 || xIndex >= gridMap.gridArrayXY.Length || yIndex < 0 || yIndex >= gridMap.gridArrayXY[xIndex].Length)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns cells to queue from cell given the direction it was entered from, each inside the
    /// map and not a wall. With no parent all four diagonals are candidates. The result is the
    /// shared neighbors buffer, overwritten by the next call.
    /// </summary>
    public static List<GridCell> GetPrunedNeighborNew(GridCell parentCell, GridCell cell)
    {
        neighbors.Clear();

        int dx = 1, dy = 1;

        if (parentCell != null)
        {
            try
            {
                // Reduced to -1, 0 or 1, so a jump of several cells still gives a unit direction.
                dx = cell.x - parentCell.x;
                if (dx != 0)
                {
                    dx /= Math.Abs(dx);
                }
                dy = cell.y - parentCell.y;
                if (dy != 0)
                {
                    dy /= Math.Abs(dy);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }


        // Cost of entering cell in that direction, used below as the threshold for forced moves;
        // for weight 1 on a diagonal it is 1.41.
        var g = cell.weight * (dx != 0 && dy != 0 ? 1.41f : 1);
        bool e0 = false, e1 = false, e2 = false, e3 = false;
        if (parentCell == null)
        {
            e0 = IsInsideMap((cell.x + dx), (cell.y + dy)) && !(gridMap.gridArrayXY[cell.x + dx][cell.y + dy].weight == GridCell.MaxValue);
            if (e0)
            {
                neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y + dy]);
            }

            e1 = IsInsideMap((cell.x - dx), (cell.y - dy)) && !(gridMap.gridArrayXY[cell.x - dx][cell.y - dy].weight == GridCell.MaxValue);
            if (e1)
            {
                neighbors.Add(gridMap.gridArrayXY[cell.x - dx][cell.y - dy]);
            }

            e2 = IsInsideMap((cell.x - dx), (cell.y + dy)) && !(gridMap.gridArrayXY[cell.x - dx][cell.y + dy].weight == GridCell.MaxValue);
            if (e2)
            {
                neighbors.Add(gridMap.gridArrayXY[cell.x - dx][cell.y + dy]);
            }

            e3 = IsInsideMap((cell.x + dx), (cell.y - dy)) && !(gridMap.gridArrayXY[cell.x + dx][cell.y - dy].weight == GridCell.MaxValue);
            if (e3)
            {
                neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y - dy]);
            }

            // Each straight move is added only when neither diagonal beside it was; (x+dx, y)
            // needs e0 and e3 false.
            if (!e0 && !e3 && IsInsideMap(cell.x + dx, cell.y) && gridMap.gridArrayXY[cell.x + dx][cell.y].weight != GridCell.MaxValue)
            {
                neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y]);
            }

            if (!e0 && !e2 && IsInsideMap(cell.x, cell.y + dy) && gridMap.gridArrayXY[cell.x][cell.y + dy].weight != GridCell.MaxValue)
            {
                neighbors.Add(gridMap.gridArrayXY[cell.x][cell.y + dy]);
            }

            if (!e1 && !e2 && IsInsideMap(cell.x - dx, cell.y) && gridMap.gridArrayXY[cell.x - dx][cell.y].weight != GridCell.MaxValue)
            {
                neighbors.Add(gridMap.gridArrayXY[cell.x - dx][cell.y]);
            }

            if (!e1 && !e3 && IsInsideMap(cell.x, cell.y - dy) && gridMap.gridArrayXY[cell.x][cell.y - dy].weight != GridCell.MaxValue)
            {
                neighbors.Add(gridMap.gridArrayXY[cell.x][cell.y - dy]);
            }
        }

        else if (dx != 0 && dy != 0)               // move diagonally
        {
            e0 = IsInsideMap((cell.x + dx), (cell.y + dy)) && !(gridMap.gridArrayXY[cell.x + dx][cell.y + dy].weight == GridCell.MaxValue);
            if (e0)
            {
                neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y + dy]);
            }

            // A turn around the cell behind is forced when that cell weighs more than twice g: for
            // weight 1, g = 1.41, so a neighbor of weight 3 exceeds 2.82.
            if (gridMap.gridArrayXY[cell.x - dx][cell.y].weight > g * 2)
            {
                e2 = IsInsideMap((cell.x - dx), (cell.y + dy)) && !(gridMap.gridArrayXY[cell.x - dx][cell.y + dy].weight == GridCell.MaxValue);
                if (e2)
                {
                    neighbors.Add(gridMap.gridArrayXY[cell.x - dx][cell.y + dy]);
                }
            }

            if (gridMap.gridArrayXY[cell.x][cell.y - dy].weight > g * 2)
            {
                e3 = IsInsideMap((cell.x + dx), (cell.y - dy)) && !(gridMap.gridArrayXY[cell.x + dx][cell.y - dy].weight == GridCell.MaxValue);
                if (e3)
                {
                    neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y - dy]);
                }
            }

            // Straight continuations are added only when the diagonals beside them were not.
            if (!e0 && !e3 && IsInsideMap(cell.x + dx, cell.y) && gridMap.gridArrayXY[cell.x + dx][cell.y].weight != GridCell.MaxValue)
            {
                neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y]);
            }

            if (!e0 && !e2 && IsInsideMap(cell.x, cell.y + dy) && gridMap.gridArrayXY[cell.x][cell.y + dy].weight != GridCell.MaxValue)
            {
                neighbors.Add(gridMap.gridArrayXY[cell.x][cell.y + dy]);
            }
        }
        else                                    // move laterally
        {
            // Forward continues when passable; a diagonal step to either side is added only when
            // the side cell weighs more than this cell, since g here is the cell's own weight.
            if (dx != 0)
            {
                if (IsInsideMap((cell.x + dx), cell.y) && gridMap.gridArrayXY[cell.x + dx][cell.y].weight != GridCell.MaxValue)
                {
                    neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y]);
                }

                if ((IsInsideMap(cell.x, cell.y - 1))
                    && (g < gridMap.gridArrayXY[cell.x][cell.y - 1].weight)
                    && (IsInsideMap(cell.x + dx, cell.y - 1))
                    && gridMap.gridArrayXY[cell.x + dx][cell.y - 1].weight != GridCell.MaxValue)
                {
                    neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y - 1]);
                }

                if ((IsInsideMap(cell.x, cell.y + 1))
                    && (g < gridMap.gridArrayXY[cell.x][cell.y + 1].weight)
                    && (IsInsideMap(cell.x + dx, cell.y + 1))
                    && gridMap.gridArrayXY[cell.x + dx][cell.y + 1].weight != GridCell.MaxValue)
                {
                    neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y + 1]);
                }
            }
            else
            {
                if ((IsInsideMap(cell.x, cell.y + dy)) && gridMap.gridArrayXY[cell.x][cell.y + dy].weight != GridCell.MaxValue)
                {
                    neighbors.Add(gridMap.gridArrayXY[cell.x][cell.y + dy]);
                }
                if ((IsInsideMap(cell.x - 1, cell.y))
                    && (g < gridMap.gridArrayXY[cell.x - 1][cell.y].weight)
                    && (IsInsideMap(cell.x - 1, cell.y + dy))
                    && gridMap.gridArrayXY[cell.x - 1][cell.y + dy].weight != GridCell.MaxValue)
                {
                    neighbors.Add(gridMap.gridArrayXY[cell.x - 1][cell.y + dy]);
                }
                if ((IsInsideMap(cell.x + 1, cell.y))
                    && (g < gridMap.gridArrayXY[cell.x + 1][cell.y].weight)
                    && (IsInsideMap(cell.x + 1, cell.y + dy))
                    && gridMap.gridArrayXY[cell.x + 1][cell.y + dy].weight != GridCell.MaxValue)
                {
                    neighbors.Add(gridMap.gridArrayXY[cell.x + 1][cell.y + dy]);
                }
            }
        }


        return neighbors;
    }

    /// <summary>
    /// Straight-line distance ignoring weights; from (0,0) to (3,4) it is 5.
    /// </summary>
    public static float CalculateH(GridCell current, GridCell target)
    {
        int dx = target.x - current.x;
        int dy = target.y - current.y;
        return Mathf.Sqrt(dx * dx + dy * dy);
    }

    /// <summary>
    /// Walks cameFrom from target, so the path lists target first and omits the final cell that has
    /// no entry. Each link costs its Euclidean length times the mean of its end weights: (0,0) to
    /// (3,3) between weights 1 and 2 costs 4.24 * 1.5 = 6.36, independent of gScore.
    /// </summary>
    static (float, List<IGridCell>) ReconstructPath(Dictionary<GridCell, GridCell> cameFrom, GridCell target)
    {
        float cost = 0;
        List<IGridCell> path = new List<IGridCell>();
        GridCell current = target;

        while (cameFrom.ContainsKey(current))
        {
            infinityBreaker++;
            if (infinityBreaker > 1000000)
            {
                // Past the cap the cost is -4 with a null path, and the caller still records it as
                // found.
                return (-4f, null);
            }
            cost += Mathf.Sqrt(Mathf.Pow((current.x - cameFrom[current].x), 2) + Mathf.Pow((current.y - cameFrom[current].y), 2)) * ((current.weight + cameFrom[current].weight) / 2);
            path.Add(current);
            current = cameFrom[current];
        }

        return (cost, path);
    }
}
