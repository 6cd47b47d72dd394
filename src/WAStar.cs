/*
 * Runs a weighted A* search as a Unity coroutine so it can pause between expansions. Scores,
 * parents, open and closed flags, the priority queue, counters, stopwatches and the result all
 * live in PathUtil; this method drives the loop, and the caller reads PathUtil.result once the
 * coroutine finishes. Neighbor f scores pass w to the heuristic.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class WAStar
{
    private const float infinityWeight = GridCell.MaxValue;

    private static float w = 2;
    private static List<GridCell> neighborList = new List<GridCell>();
    private static GridMap gridMap;
        
    public static IEnumerator FindPath(IGridMap GridMap
                                     , (int x, int y) start
                                     , (int x, int y) target
                                     , bool diagonalMoveAlowed = false
                                     , float weight = 2)
    {
        w = weight;
        neighborList.Clear();
        gridMap = (GridMap)GridMap;

        GridCell startCell = gridMap.gridArrayXY[start.x][start.y];
        GridCell targetCell = gridMap.gridArrayXY[target.x][target.y];

        PathUtil.SetGScore(startCell.x, startCell.y, 0);
        // The start is queued with heuristic factor 1 while later cells use w; as the queue holds
        // only the start, this does not affect the order.
        PathUtil.fScore.Enqueue(startCell, PathUtil.HursticDistance(startCell, targetCell, 1f));
        PathUtil.SetOpen(startCell.x, startCell.y, true);


        while (PathUtil.fScore.Count != 0)
        {
            // totalWatch is stopped before any wait and restarted after it, so pauses are not
            // counted in the total time.
            PathUtil.totalWatch.Stop();
            if (PathUtil.fScore.Count > PathUtil.maxOpenListLength)
            {
                PathUtil.maxOpenListLength = PathUtil.fScore.Count;
            }

            // StepDelay 0 runs without pausing, -1 waits for Go2NextStep, checking at each
            // manualDelayChecker yield, and any other value yields stepDelayWait once per
            // expansion.
            if (PathUtil.StepDelay != 0)
            {
                PathUtil.StepDone();
                if (PathUtil.StepDelay == -1)
                {
                    while (!PathUtil.Go2NextStep)
                    {
                        yield return PathUtil.manualDelayChecker;
                    }
                    // Go2NextStep is cleared only when manual mode is still on after the wait, so
                    // each request advances one expansion.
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

            GridCell current = PathUtil.fScore.Dequeue();
            PathUtil.SetOpen(current.x, current.y, false);

            //just a measurement, we do not need it
            PathUtil.expandedNode++;

            //We reached our Goal
            if (current.IsEquals(targetCell))
            {
                PathUtil.totalWatch.Stop();
                PathUtil.ExpandWatch.Stop();
                (float distance, List<IGridCell> path) = PathUtil.ReconstructPath(current, gridMap);

                // The result goes through PathUtil because a coroutine cannot return a value.
                PathUtil.result = (true, distance, path);

                yield break;
            }

            PathUtil.SetClose(current.x, current.y);

            neighborList = PathUtil.GetNeighbor(current, gridMap.gridArrayXY, diagonalMoveAlowed);
            foreach (GridCell neighbor in neighborList)
            {
                PathUtil.expandedNeighborNode++;
                //We do not care about impassible cell
                if (neighbor.weight != infinityWeight
                    && !PathUtil.IsClose(neighbor.x, neighbor.y))
                {
                    float tempGScore = 0;

                    if (current.x == neighbor.x || current.y == neighbor.y)
                    {
                        tempGScore = PathUtil.GetGScore(current.x, current.y) + neighbor.weight;
                    }
                    else
                    {
                        // Diagonal cost uses GetDiagonalWeight for the pair of cells instead of
                        // the neighbor's own weight, times 1.41421.
                        tempGScore = PathUtil.GetGScore(current.x, current.y) + PathUtil.GetDiagonalWeight(gridMap.gridArrayXY, current.x, current.y, neighbor.x, neighbor.y) * 1.41421f;
                    }

                    // A neighbor is updated only on a strictly lower score than the one PathUtil
                    // stores for it, so that stored value decides whether unreached cells are
                    // discovered.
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
            PathUtil.ExpandWatch.Stop();            
        }


        // The open queue emptied without the target being popped.
        PathUtil.result = (false, 0, null);
    }
}
