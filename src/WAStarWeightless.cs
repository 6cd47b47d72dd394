/*
 * Runs a weighted A* search that ignores cell weights: every passable step costs 1, or 1.41421
 * diagonally, with diagonal moves always allowed and w fixed at 2. It shares PathUtil's scores,
 * flags, queue and result with the other searches and stops after a bounded number of expansions,
 * writing a failed result when the budget or the open queue runs out.
 */
using System.Collections.Generic;
using UnityEngine;

public class WAStarWeightless
{
    private const float infinityWeight = GridCell.MaxValue;

    private static float w = 2;
    private static List<GridCell> neighborList = new List<GridCell>();
    private static GridMap gridMap;

    public static void FindPath(IGridMap GridMap
                              , (int x, int y) start
                              , (int x, int y) target
                              ,int maxExpandNode)
    {
        // Only expandedNode is reset here; the rest of PathUtil's state is used as found.
        PathUtil.expandedNode = 0;
        w = 2;
        neighborList.Clear();
        gridMap = (GridMap)GridMap;

        GridCell startCell = gridMap.gridArrayXY[start.x][start.y];
        GridCell targetCell = gridMap.gridArrayXY[target.x][target.y];
        PathUtil.SetGScore(startCell.x, startCell.y, 0);
        PathUtil.fScore.Enqueue(startCell, PathUtil.HursticDistance(startCell, targetCell, 1f));
        PathUtil.SetOpen(startCell.x, startCell.y, true);


        // expandedNode is checked before it is incremented, so maxExpandNode = 0 still allows one
        // expansion and in general maxExpandNode + 1 cells are expanded.
        while ((PathUtil.fScore.Count != 0) && (PathUtil.expandedNode <= maxExpandNode))
        {
            if (PathUtil.fScore.Count > PathUtil.maxOpenListLength)
            {
                PathUtil.maxOpenListLength = PathUtil.fScore.Count;
            }
            GridCell current = PathUtil.fScore.Dequeue();
            PathUtil.SetOpen(current.x, current.y, false);
            PathUtil.expandedNode++;

            //We reached our Goal
            if (current.IsEquals(targetCell))
            {
                (float distance, List<IGridCell> path) = PathUtil.ReconstructPathWeightless(current);

                PathUtil.result = (true, distance, path);

                return;
            }

            PathUtil.SetClose(current.x, current.y);

            // Neighbors are always gathered with diagonals on, unlike WAStar's caller-chosen
            // setting.
            neighborList = PathUtil.GetNeighbor(current, gridMap.gridArrayXY, true);
            foreach (GridCell neighbor in neighborList)
            {
                PathUtil.expandedNeighborNode++;
                //We do not care about impassible cell
                if (neighbor.weight != infinityWeight && !PathUtil.IsClose(neighbor.x, neighbor.y))
                {
                    float tempGScore = 0;

                    // Example: g(current) = 3 gives 4 for a straight neighbor and 4.41421 for a
                    // diagonal one, whatever the cells weigh.
                    if (current.x == neighbor.x || current.y == neighbor.y)
                    {
                        tempGScore = PathUtil.GetGScore(current.x, current.y) + 1;
                    }
                    else
                    {
                        tempGScore = PathUtil.GetGScore(current.x, current.y) + 1*1.41421f;
                    }

                    if (tempGScore < PathUtil.GetGScore(neighbor.x, neighbor.y))
                    {
                        //Node discovered or reopened
                        PathUtil.SetParent(neighbor.x, neighbor.y, current);
                        PathUtil.SetGScore(neighbor.x, neighbor.y, tempGScore);

                        if (!PathUtil.IsOpen(neighbor.x, neighbor.y))
                        {
                            PathUtil.SetOpen(neighbor.x, neighbor.y, true);
                            PathUtil.fScore.Enqueue(neighbor, tempGScore + PathUtil.HursticDistance(neighbor, targetCell, w));
                        }
                        else
                        {
                            PathUtil.fScore.UpdatePriority(neighbor, tempGScore + PathUtil.HursticDistance(neighbor, targetCell, w));
                        }
                    }
                }
            }
        }
        // Reached both when the queue empties and when the expansion budget is used up; the two
        // cases give the same result.
        PathUtil.result = (false, 0, null);
    }
}
