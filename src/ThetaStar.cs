/*
 * Runs an any-angle A* search on a weighted grid: cells are expanded from an open list keyed by g
 * plus straight-line distance, and a neighbor may take the parent of the expanded cell as its own
 * parent when a walked line between them crosses no impassable cell. FindPath resets the search
 * state and drives the loop, UpdateVertex chooses between that shortcut and the ordinary step,
 * SetParent applies the ordinary step, and LineOfSight with FindNextNeighbor walks the line cell
 * by cell. All state is static and reset per call, so two concurrent searches would overwrite each
 * other.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.GridMapPathFinding;
using UnityEngine;

public class ThetaStar
{
    private const float infinityWeight = GridCell.MaxValue;

    /// <summary>
    /// g score per reached cell; a cell absent here counts as unreached.
    /// </summary>
    private static Dictionary<GridCell, float> gScore;
    /// <summary>
    /// Parent link per cell; after a shortcut a parent may be several cells away.
    /// </summary>
    private static Dictionary<GridCell, GridCell> cameFrom;
    /// <summary>
    /// Open list keyed by f = g + h; entries are removed by scanning values in RemoveFromOpenSet
    /// because the key is a score, not the cell.
    /// </summary>
    private static SortedList<float, GridCell> openSet;
    private static Dictionary<GridCell, GridCell> closeSet;
    private static GridMap gridMap;
    /// <summary>
    /// Stored by FindPath so the walk in LineOfSight follows the same diagonal rule as neighbor
    /// expansion.
    /// </summary>
    private static bool diagonalAlowed = false;

    public static (bool routeFound, float weight, List<IGridCell> route) FindPath(IGridMap GridMap
                                                                            , (int x,int y) start
                                                                            , (int x,int y) target
                                                                            , bool diagonalMoveAlowed = false)
    {
        gridMap = (GridMap)GridMap;
        diagonalAlowed = diagonalMoveAlowed;

        // Cells are indexed [x][y]; out-of-range coordinates throw here.
        GridCell startCell = gridMap.gridArrayXY[start.x][start.y];
        GridCell targetCell = gridMap.gridArrayXY[target.x][target.y];

        gScore = new Dictionary<GridCell, float>();
        cameFrom = new Dictionary<GridCell, GridCell>();
        openSet = new SortedList<float, GridCell>(new DuplicateKeyComparerDesc<float>());
        closeSet = new Dictionary<GridCell, GridCell>();

        gScore[startCell] = 0;
        openSet.Add(gScore[startCell] + CalculateH(startCell, targetCell), startCell);

        while (openSet.Count != 0)
        {
            // Takes the last entry in the comparer's order; the search is best-first only if that
            // order puts the lowest f last.
            GridCell currentCell = openSet.Values[openSet.Count - 1];
            openSet.RemoveAt(openSet.Count - 1);
            if (currentCell.IsEquals(targetCell))
            {
                (float dist, List<IGridCell> path) = ReconstructPath(cameFrom, currentCell);
                return (true, dist, path);
            }
            // Dictionary.Add throws on a second close; each cell is expanded once because it
            // leaves the open list when popped and closed cells are never passed to UpdateVertex.
            closeSet.Add(currentCell, currentCell);

            foreach(GridCell neighbor in PathUtil.GetNeighbor(currentCell, gridMap.gridArrayXY, diagonalMoveAlowed))
            {
                //We do not care about impassible cell
                if (neighbor.weight != infinityWeight && !closeSet.ContainsKey(neighbor))
                {
                    UpdateVertex(targetCell, currentCell, neighbor);
                }
            }
        }

        return (false, 0, null);
    }

    /// <summary>
    /// Relaxes one neighbor of current. The ordinary cost adds the neighbor's weight, times 1.41
    /// for a diagonal step; if current has a parent and the line from that parent to the neighbor
    /// is clear, the summed cost along that line can replace it, making current's parent the
    /// neighbor's parent.
    /// </summary>
    private static void UpdateVertex(GridCell targetCell, GridCell current, GridCell neighbor)
    {
        float tempGScore = 0;

        // Example: g(current) = 4 and a neighbor of weight 2 give 6 for a straight step and 4 +
        // 2.82 = 6.82 for a diagonal one.
        if (current.x == neighbor.x || current.y == neighbor.y)
        {
            tempGScore = gScore[current] + neighbor.weight;
        }
        else
        {
            tempGScore = gScore[current] + neighbor.weight * 1.41f;
        }

        //See if can go from cameFrom[current] to neighbor
        List<GridCell> pathbetween = null;
        if (cameFrom.ContainsKey(current))
        {
            // The start cell has no parent, so its neighbors always take the ordinary step.
            pathbetween = LineOfSight(cameFrom[current], neighbor);
        }
        if (pathbetween != null)
        {
            // Must be read now: the list is the shared tempPath, which the next LineOfSight call
            // clears.
            float tempGScore2 = CalcPathScore(pathbetween);

            // The shortcut is taken only when it is no worse than the neighbor's own g score.
            if (gScore[cameFrom[current]] + tempGScore2 <= tempGScore
                && (!gScore.ContainsKey(neighbor) || gScore[cameFrom[current]] + tempGScore2 <= gScore[neighbor]))
            {
                if (gScore.ContainsKey(neighbor))
                {
                    gScore[neighbor] = gScore[cameFrom[current]] + tempGScore2;
                }
                else
                {
                    gScore.Add(neighbor, gScore[cameFrom[current]] + tempGScore2);
                }

                if (cameFrom.ContainsKey(neighbor))
                {
                    cameFrom[neighbor] = cameFrom[current];
                }
                else
                {
                    cameFrom.Add(neighbor, cameFrom[current]);
                }

                RemoveFromOpenSet(neighbor);
                openSet.Add(gScore[neighbor] + CalculateH(neighbor, targetCell), neighbor);
            }
            else
            {
                SetParent(targetCell, current, neighbor, tempGScore);
            }
        }
        else
        {
            SetParent(targetCell, current, neighbor, tempGScore);
        }
    }

    /// <summary>
    /// Writes tempGScore and parent current when the neighbor is unreached or the new score is
    /// strictly lower; on a tie nothing changes. The old open entry is removed before the new f is
    /// inserted, keeping one entry per cell.
    /// </summary>
    private static void SetParent(GridCell targetCell, GridCell current, GridCell neighbor, float tempGScore)
    {
        if (gScore.ContainsKey(neighbor))
        {
            if (tempGScore < gScore[neighbor])
            {
                gScore[neighbor] = tempGScore;

                //Set Parent
                if (cameFrom.ContainsKey(neighbor))
                {
                    cameFrom[neighbor] = current;
                }
                else
                {
                    cameFrom.Add(neighbor, current);
                }

                RemoveFromOpenSet(neighbor);
                openSet.Add(gScore[neighbor] + CalculateH(neighbor, targetCell), neighbor);
            }

        }
        else
        {
            gScore.Add(neighbor, tempGScore);

            //Set Parent
            if (cameFrom.ContainsKey(neighbor))
            {
                cameFrom[neighbor] = current;
            }
            else
            {
                cameFrom.Add(neighbor, current);
            }

            RemoveFromOpenSet(neighbor);
            openSet.Add(gScore[neighbor] + CalculateH(neighbor, targetCell), neighbor);
        }
    }

    /// <summary>
    /// Scans from the end and removes at most one matching entry; does nothing when the cell is not
    /// open.
    /// </summary>
    private static void RemoveFromOpenSet(GridCell neighbor)
    {
        for (int i = openSet.Count - 1; i >= 0; i--)
        {
            if (openSet.Values[i].IsEquals(neighbor))
            {
                openSet.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// Sums the weights of every cell after the first, whose cost is already in its g score;
    /// diagonal moves cost 1.41 times the weight, as in UpdateVertex. Example: a straight step onto
    /// weight 1 then a diagonal onto weight 2 gives 1 + 2.82 = 3.82.
    /// </summary>
    private static float CalcPathScore(List<GridCell> pathbetween)
    {
        float v = 0;
        for(int i = 1; i < pathbetween.Count; i++)
        {
            if(pathbetween[i-1].x == pathbetween[i].x || pathbetween[i - 1].y == pathbetween[i].y)
            {
                v += pathbetween[i].weight;
            }
            else
            {
                v += pathbetween[i].weight * 1.41f;
            }
        }

        return v;
    }

    private static List<GridCell> tempPath = new List<GridCell>();
    /// <summary>
    /// Walks from startCell toward targetCell one grid step at a time, recomputing the direction
    /// from each cell reached, and returns every cell visited including both ends. Returns null as
    /// soon as a step lands on an impassable cell. The result is the shared tempPath, so each call
    /// overwrites the previous one.
    /// </summary>
    private static List<GridCell> LineOfSight(GridCell startCell, GridCell targetCell)
    {
        tempPath.Clear();
        tempPath.Add(startCell);
        float angleOfLine = 0;
        GridCell current = startCell;

        do
        {
            angleOfLine = AngleBetweenVector2(new Vector2(current.x, current.y)
                                             , new Vector2(targetCell.x, targetCell.y));
            current = FindNextNeighbor(current, angleOfLine, diagonalAlowed);

            if(current.weight == infinityWeight)
                return null;

            tempPath.Add(current);

            if (current.IsEquals(targetCell))
                return tempPath;
        } while (current.weight != infinityWeight);

        Debug.LogError("WHYYYYY");

        return null;
    }

    /// <summary>
    /// Maps a direction angle to one adjacent cell. Angles follow AngleBetweenVector2: 0 points to
    /// x + 1 and negative angles point toward larger y. Without diagonals the four sectors split at
    /// ±45 and ±145; with diagonals eight sectors split near ±23, ±68, ±113 and ±158. A step that
    /// would leave the grid returns null.
    /// </summary>
    private static GridCell FindNextNeighbor(GridCell currentCell, float angle, bool diagonal)
    {
        // Vector2.Angle gives 0 to 180, so angles from AngleBetweenVector2 already lie in
        // -180..180; these lines only fold other inputs into that range.
        if (angle > 180)
            angle = angle - 360;
        if (angle < -180)
            angle = angle + 360;

        if (!diagonal)
        {
            // Example: from (0, 0) toward (3, 1) the angle is about -18.4, which falls in the x +
            // 1 sector.
            if (angle < -(127 + 18) || angle > (127 + 18))
            {
                if (currentCell.x <= 0)
                {
                    return null;
                }
                return gridMap.gridArrayXY[currentCell.x - 1][currentCell.y];
            }
            else if (angle < -45)
            {
                if (currentCell.y >= gridMap.gridArrayXY[currentCell.x].Length - 1)
                {
                    return null;
                }
                return gridMap.gridArrayXY[currentCell.x][currentCell.y + 1];
            }
            else if (angle < (31 + 14))
            {
                if (currentCell.x >= gridMap.gridArrayXY.Length - 1)
                {
                    return null;
                }
                return gridMap.gridArrayXY[currentCell.x + 1][currentCell.y];
            }
            else
            {
                if (currentCell.y <= 0)
                {
                    return null;
                }
                return gridMap.gridArrayXY[currentCell.x][currentCell.y - 1];
            }
        }
        else
        {
            if (angle < -(135 + 23) || angle > (135 + 22))
            {
                if (currentCell.x <= 0)
                {
                    return null;
                }
                return gridMap.gridArrayXY[currentCell.x - 1][currentCell.y];
            }
            else if (angle < -(45 + 68))
            {
                if (currentCell.y >= gridMap.gridArrayXY[currentCell.x].Length - 1 || currentCell.x <= 0)
                {
                    return null;
                }
                return gridMap.gridArrayXY[currentCell.x - 1][currentCell.y + 1];
            }
            else if (angle < -68)
            {
                if (currentCell.y >= gridMap.gridArrayXY[currentCell.x].Length - 1)
                {
                    return null;
                }
                return gridMap.gridArrayXY[currentCell.x][currentCell.y + 1];
            }
            else if (angle < -23)
            {
                if (currentCell.y >= gridMap.gridArrayXY[currentCell.x].Length - 1 || currentCell.x >= gridMap.gridArrayXY.Length - 1)
                {
                    return null;
                }
                return gridMap.gridArrayXY[currentCell.x + 1][currentCell.y + 1];
            }
            else if (angle < 22)
            {
                if (currentCell.x >= gridMap.gridArrayXY.Length - 1)
                {
                    return null;
                }
                return gridMap.gridArrayXY[currentCell.x + 1][currentCell.y];
            }
            else if (angle < 67)
            {
                if (currentCell.y <= 0 || currentCell.x >= gridMap.gridArrayXY.Length - 1)
                {
                    return null;
                }
                return gridMap.gridArrayXY[currentCell.x + 1][currentCell.y - 1];
            }
            else if (angle < 112)
            {
                if (currentCell.y <= 0)
                {
                    return null;
                }
                return gridMap.gridArrayXY[currentCell.x][currentCell.y - 1];
            }
            else
            {
                if (currentCell.y <= 0 || currentCell.x <= 0)
                {
                    return null;
                }
                return gridMap.gridArrayXY[currentCell.x - 1][currentCell.y - 1];
            }
        }
    }

    /// <summary>
    /// Returns the unsigned angle from +x to the difference, negated when vec2 has the larger y;
    /// (0, 0) to (1, 3) gives about -71.6.
    /// </summary>
    private static float AngleBetweenVector2(Vector2 vec1, Vector2 vec2)
    {
        Vector2 diference = vec2 - vec1;
        float sign = (vec2.y > vec1.y) ? -1.0f : 1.0f;
        return Vector2.Angle(Vector2.right, diference) * sign;
    }
    /// <summary>
    /// Straight-line distance in cells, ignoring weights; (0, 0) to (3, 4) gives 5.
    /// </summary>
    public static float CalculateH(GridCell current, GridCell target)
    {
        int x = target.x - current.x;
        int y = target.y - current.y;
        return Mathf.Sqrt(x * x + y * y);
    }

    /// <summary>
    /// Follows parent links from the target until a cell with no parent, normally the start. The
    /// path lists the target first and leaves out that last cell, and the distance is the Euclidean
    /// length of the links, not the weighted g score: one link from (0, 0) to (3, 4) gives distance
    /// 5 and a one-cell path.
    /// </summary>
    private static (float, List<IGridCell>) ReconstructPath(Dictionary<GridCell, GridCell> cameFrom, GridCell target)
    {
        float distance = 0;
        GridCell current = target;
        List<IGridCell> path = new List<IGridCell>();
        while (cameFrom.ContainsKey(current))
        {
            distance += Mathf.Sqrt(Mathf.Pow(current.x - cameFrom[current].x, 2)
                                 + Mathf.Pow(current.y - cameFrom[current].y, 2));
            path.Add(current);
            current = cameFrom[current];
        }

        return (distance, path);
    }
}
