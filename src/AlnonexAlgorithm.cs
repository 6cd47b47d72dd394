/*
 * Searches a grid for a route by walking straight toward the target and, when a blocked cell stops
 * the walk, branching around it. FindPath resets the static state, looks up both cells and calls
 * FindPathBetween. That method walks with Advance2Target, picks open cells on either side of the
 * block with FindNextOpenPerpendicularTo, then recurses on start-to-waypoint and
 * waypoint-to-target and joins the halves. Cells whose weight equals GridCell.MaxValue count as
 * blocked. The grid, diagonal flag and counters are static fields that every FindPath call
 * overwrites and that the stepping helpers read; PrunePath finally drops waypoints a straight walk
 * can skip.
 */
using System.Collections.Generic;
using UnityEngine;

public class AlnonexAlgorithm
{
    /// <summary>
    /// Weight that marks a cell as blocked; it is compared by equality throughout.
    /// </summary>
    private const float maxWeight = GridCell.MaxValue;

    /// <summary>
    /// Deepest nesting FindPathBetween reached in the current search, logged at the end.
    /// </summary>
    static int maxDepth;
    /// <summary>
    /// Counts FindPathBetween calls across the whole search; past 100000, every later call returns
    /// null at once.
    /// </summary>
    static int infinityBreaker;
    /// <summary>
    /// Grid read by the stepping helpers; it is set by a cast, so the caller's map must be a
    /// GridMap.
    /// </summary>
    static GridMap gridMap;
    /// <summary>
    /// Whether Advance2Target may step diagonally; the perpendicular scans pass true regardless.
    /// </summary>
    static bool diagonalAllowd;
    /// <summary>
    /// Step cap for one perpendicular scan, reset before each of the two scans.
    /// </summary>
    static int nextPerpendicularBreaker = 0;

    /// <summary>
    /// Returns (found, cost, path). The cost is 0 on both returns; the path starts at the start
    /// cell and ends at the target cell, with turning cells between, and is null on failure. start
    /// and target are (x, y) indices into gridArrayXY and are not range-checked.
    /// </summary>
    public static (bool, float, List<IGridCell>) FindPath(IGridMap GridMap, (int, int) start, (int, int) target, bool diagonalMoveAlowed = false, bool prune = true)
    {
        // These statics otherwise carry over from the previous search.
        maxDepth = 0;
        infinityBreaker = 0;
        gridMap = (GridMap) GridMap;
        diagonalAllowd = diagonalMoveAlowed;
        GridCell startGridCell = gridMap.gridArrayXY[start.Item1][start.Item2];
        GridCell targetGridCell = gridMap.gridArrayXY[target.Item1][target.Item2];
        var list = FindPathBetween(startGridCell, targetGridCell, null, 0);

        // This threshold is lower than the 100000 cap FindPathBetween enforces, so any search
        // making 10000 or more calls is logged.
        if (infinityBreaker >= 10000)
        {
            Debug.LogError("infinityBreaker");
        }
        Debug.Log("Max depth:" + maxDepth.ToString());
        if (list != null)
        {
            // Pruning edits the list in place before it is copied into the IGridCell list.
            if(prune)
                list = PrunePath(list);

            List<IGridCell> pointList = new List<IGridCell>();
            pointList.AddRange(list);
            return (true, 0, pointList);
        }
        return (false, 0, null);
    }


    /// <summary>
    /// Returns a list that begins with startCell and ends with targetCell, or null. visitedPoints
    /// is copied, not modified; perpendicular candidates found in it are dropped, so a waypoint is
    /// not tried twice along one branch.
    /// </summary>
    static List<GridCell> FindPathBetween(GridCell startCell, GridCell targetCell, List<GridCell> visitedPoints, int depth)
    {
        // depth is a local nesting count, used only to update maxDepth.
        depth++;
        if(depth > maxDepth)
        {
            maxDepth = depth;
        }

        infinityBreaker++;
        if (infinityBreaker > 100000)
        {
            return null;
        }
        List<GridCell> firstPartPoints = null;
        List<GridCell> secondPartPoints = null;
        // Visited set for this level: both endpoints plus everything the caller passed.
        List<GridCell> currentVisitedPoints = new List<GridCell>();
        currentVisitedPoints.Add(startCell);
        currentVisitedPoints.Add(targetCell);
        if (visitedPoints != null)
        {
            currentVisitedPoints.AddRange(visitedPoints);
        }

        GridCell findedBlock = Advance2Target(startCell, targetCell); //المسافة إلى الهدف أو إلى حين وجود عقبة

        // Null means the straight walk ran off the map edge, which ends this branch.
        if(findedBlock == null)
        {
            return null;
        }

        // Nothing blocks the straight line, so the two endpoints alone form the path; cells walked
        // in between are not listed.
        if(findedBlock.IsEquals(targetCell))
        {
            List<GridCell> list = new List<GridCell>();
            list.Add(startCell);
            list.Add(targetCell);
            return list;
        }

        // The last open cell found on each side, so the next loop turn scans further out instead
        // of returning the same candidates.
        GridCell lastNearestPerpendicularUp = null;
        GridCell lastNearestPerpendicularDown = null;

        
        
        do
        {
            firstPartPoints = null;
            secondPartPoints = null;
            // The scan runs perpendicular to the start-to-target angle, not to the walk's last
            // step.
            var nearest = FindNextOpenPerpendicularTo(AngleBetweenVector2(new Vector2(startCell.x, startCell.y), new Vector2(targetCell.x, targetCell.y)), 
                                                            findedBlock, lastNearestPerpendicularUp, lastNearestPerpendicularDown);
            if(nearest.Up != null)
            {
                lastNearestPerpendicularUp = nearest.Up;
            }
            if(nearest.Down != null)
            {
                lastNearestPerpendicularDown = nearest.Down;
            }

            // Candidates are remembered before visited ones are discarded, so the next scan still
            // starts past them.
            nearest = RemoveOldPointFromNearest(nearest, currentVisitedPoints);

            // No new candidate on either side: this branch fails and null is returned.
            if(nearest.Up == null && nearest.Down == null)
            {
                break;
            }

            if (nearest.Up != null)
            {
                // The second half gets the first half's cells added to its visited list, so it
                // cannot route back through them.
                firstPartPoints = FindPathBetween(startCell, nearest.Up, currentVisitedPoints, depth);
                if (firstPartPoints != null)
                {
                    List<GridCell> newList = new List<GridCell>(firstPartPoints);
                    newList.AddRange(currentVisitedPoints);
                    secondPartPoints = FindPathBetween(nearest.Up, targetCell, newList, depth);
                }

                if (firstPartPoints != null && secondPartPoints != null)
                {
                    break;
                }
            }
            // Reached when there is no upper candidate or either half through it failed.
            if (nearest.Down != null)
            {
                firstPartPoints = FindPathBetween(startCell, nearest.Down, currentVisitedPoints, depth);
                if (firstPartPoints != null)
                {
                    List<GridCell> newList = new List<GridCell>(firstPartPoints);
                    newList.AddRange(currentVisitedPoints);
                    secondPartPoints = FindPathBetween(nearest.Down, targetCell, newList, depth);
                }

                if (firstPartPoints != null && secondPartPoints != null)
                {
                    break;
                }
            }

        } while (firstPartPoints == null || secondPartPoints == null);

        if(firstPartPoints == null || secondPartPoints == null)
        {
            return null;
        }

        // The waypoint ends the first half and starts the second, so one copy is removed before
        // joining. Example: [S, W] and [W, T] become [S, W, T].
        firstPartPoints.RemoveAt(firstPartPoints.Count - 1);
        firstPartPoints.AddRange(secondPartPoints);
        return firstPartPoints;
    }

    /// <summary>
    /// For each kept index i, scans from the far end for the furthest later cell j that a straight
    /// walk from list1[i] reaches, and removes every cell between them. The list is changed in
    /// place; its first and last cells are never removed. Example: [A, B, C, D] where A walks
    /// straight to D becomes [A, D].
    /// </summary>
    static List<GridCell> PrunePath(List<GridCell> list1)
    {
        for (int i = 0; i < list1.Count; i++)
        {
            // j stops at i + 2, since adjacent entries have nothing between them.
            for (int j = list1.Count - 1; j > i + 1; j--)
            {
                var advanceCell = Advance2Target(list1[i], list1[j]);
                if (advanceCell.IsEquals(list1[j]))
                {
                    list1.RemoveRange(i + 1, j - i - 1);
                    // Only the furthest shortcut is taken; after removal, list1[i + 1] is the cell
                    // that was reached.
                    break;
                }
            }
        }
        return list1;
    }

    /// <summary>
    /// The tuple is a value, so cleared fields reach the caller only through the returned copy.
    /// </summary>
    static (GridCell Up, GridCell Down) RemoveOldPointFromNearest((GridCell Up, GridCell Down) nearest, List<GridCell> findedPoints)
    {
        if (findedPoints != null)
        {
            for (int i = 0; i < findedPoints.Count; i++)
            {
                if (nearest.Up != null && nearest.Up.IsEquals(findedPoints[i]))
                {
                    nearest.Up = null;
                }
                if (nearest.Down != null && nearest.Down.IsEquals(findedPoints[i]))
                {
                    nearest.Down = null;
                }
            }
        }
        return nearest;
    }

    /// <summary>
    /// Starting from the block, or from the last candidate found on that side, steps at angle + 90
    /// until it reaches an unblocked cell or leaves the map (null), then does the same at angle -
    /// 90.
    /// </summary>
    static (GridCell Up, GridCell Down) FindNextOpenPerpendicularTo(float angle, GridCell findedBlock, GridCell lastNearestPerpendicularUp, GridCell lastNearestPerpendicularDown)
    {
        nextPerpendicularBreaker = 0;

        GridCell cellUP = lastNearestPerpendicularUp != null ? lastNearestPerpendicularUp : findedBlock;
        GridCell cellDown = lastNearestPerpendicularDown != null ? lastNearestPerpendicularDown : findedBlock;

        do
        {
            nextPerpendicularBreaker++;
            // After 1000 steps the scan returns the cells reached so far, which may still be
            // blocked; cellDown is then still its starting cell.
            if (nextPerpendicularBreaker > 1000)
            {
                Debug.LogError("NextOpenPerpendicular Up Loop");
                return (cellUP, cellDown);
            }
            cellUP = FindNextNeighbor(cellUP, angle + 90, true);

        } while (cellUP != null && cellUP.weight == maxWeight);

        nextPerpendicularBreaker = 0;
        do
        {
            nextPerpendicularBreaker++;
            if (nextPerpendicularBreaker > 1000)
            {
                Debug.LogError("NextOpenPerpendicular Down Loop");
                return (cellUP, cellDown);
            }
            cellDown = FindNextNeighbor(cellDown, angle - 90, true);

        } while (cellDown != null && cellDown.weight == maxWeight);

        return (cellUP, cellDown);
    }

    /// <summary>
    /// Steps one neighbor at a time, re-aiming at the target from each new cell, and returns the
    /// first cell that is the target or blocked, or null when a step would leave the map. At least
    /// one step is always taken, so the start cell is never tested.
    /// </summary>
    static GridCell Advance2Target(GridCell startCell, GridCell targetCell)
    {
        float angle = 0;
        GridCell nextCell = startCell;
        // The target test comes before the weight test, so a blocked target still counts as
        // reached.
        do
        {
            angle = AngleBetweenVector2(new Vector2(nextCell.x, nextCell.y), new Vector2(targetCell.x, targetCell.y));
            nextCell = FindNextNeighbor(nextCell, angle, diagonalAllowd);
        } while (nextCell != null && !nextCell.IsEquals(targetCell) && nextCell.weight != maxWeight);

        return nextCell;
    }


    /// <summary>
    /// The angle is first wrapped into -180 to 180 degrees. 0 means x+1, and positive angles move
    /// toward y-1. It returns null where the step would leave the map.
    /// </summary>
    static GridCell FindNextNeighbor(GridCell currentCell, float angle, bool diagonal)
    {
        // One wrap each way covers the -270 to 270 range that a -180 to 180 angle plus or minus 90
        // can produce.
        if (angle > 180)
        {
            angle -= 360;
        }
        if (angle < -180)
        {
            angle += 360;
        }
        // Four-way sectors: beyond 145 either way steps x - 1, -145 to -45 steps y + 1, -45 to 45
        // steps x + 1, and 45 to 145 steps y - 1. Example: 140 steps y - 1.
        if (!diagonal)
        {
            if (angle < -145 || angle > 145)
            {
                if (currentCell.x > 0)
                    return gridMap.gridArrayXY[currentCell.x - 1][currentCell.y];
                else
                    return null;
            }
            if (angle < -45)
            {
                // The y bound comes from the length of the current x row.
                if (currentCell.y < gridMap.gridArrayXY[currentCell.x].Length - 1)
                    return gridMap.gridArrayXY[currentCell.x][currentCell.y + 1];
                else
                    return null;
            }
            if (angle < 45)
            {
                if (currentCell.x < gridMap.gridArrayXY.Length - 1)
                    return gridMap.gridArrayXY[currentCell.x + 1][currentCell.y];
                else
                    return null;
            }
            if (currentCell.y > 0)
                return gridMap.gridArrayXY[currentCell.x][currentCell.y - 1];
            else
                return null;
        }

        // Eight sectors of about 45 degrees each; diagonal steps need both axes to stay inside the
        // map. Example: 30 is below 67 and steps to (x + 1, y - 1).
        if (angle < -158 || angle > 157)
        {
            if (currentCell.x > 0)
                return gridMap.gridArrayXY[currentCell.x - 1][currentCell.y];
            else
                return null;
        }
        if (angle < -113)
        {
            if (currentCell.y < gridMap.gridArrayXY[currentCell.x].Length - 1 && currentCell.x > 0)
                return gridMap.gridArrayXY[currentCell.x - 1][currentCell.y + 1];
            else
                return null;
        }
        if (angle < -68)
        {
            if (currentCell.y < gridMap.gridArrayXY[currentCell.x].Length - 1)
                return gridMap.gridArrayXY[currentCell.x][currentCell.y + 1];
            else
                return null;
        }
        if (angle < -23)
        {
            if (currentCell.y < gridMap.gridArrayXY[currentCell.x].Length - 1 && currentCell.x < gridMap.gridArrayXY.Length - 1)
                return gridMap.gridArrayXY[currentCell.x + 1][currentCell.y + 1];
            else
                return null;
        }
        if (angle < 22)
        {
            if (currentCell.x < gridMap.gridArrayXY.Length - 1)
                return gridMap.gridArrayXY[currentCell.x + 1][currentCell.y];
            else
                return null;
        }
        if (angle < 67)
        {
            if (currentCell.y > 0 && currentCell.x < gridMap.gridArrayXY.Length - 1)
                return gridMap.gridArrayXY[currentCell.x + 1][currentCell.y - 1];
            else
                return null;
        }
        if (angle < 112)
        {
            if (currentCell.y > 0)
                return gridMap.gridArrayXY[currentCell.x][currentCell.y - 1];
            else
                return null;
        }
        if (currentCell.y > 0 && currentCell.x > 0)
            return gridMap.gridArrayXY[currentCell.x - 1][currentCell.y - 1];
        else
            return null;
    }

    /// <summary>
    /// Vector2.Angle gives an unsigned 0 to 180 degrees from the +x axis; the result is negated
    /// when vec2 has the larger y, matching FindNextNeighbor, where negative angles step y + 1.
    /// Example: (0, 0) to (0, 3) gives -90.
    /// </summary>
    static float AngleBetweenVector2(Vector2 vec1, Vector2 vec2)
    {
        Vector2 difference = vec2 - vec1;
        float sign = (vec2.y > vec1.y) ? -1.0f : 1.0f;
        return Vector2.Angle(Vector2.right, difference) * sign;
    }

}
