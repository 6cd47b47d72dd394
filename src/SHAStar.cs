/*
 * Precomputes, for each 2x2 block of grid cells, the cheapest short routes across the block into
 * neighbouring blocks, and stores each route's summed cell weight and the index of the winning
 * candidate in per-layer arrays of abstract cells. PreprocessGridMap allocates maxLayer layers and
 * fills them through InitMapLayer, which sizes one layer and calls InvestigateCellPath for every
 * abstract cell. All work reads the static gridMap, which has to hold the grid before
 * preprocessing starts, and writes into the static mapLayers array. Route data is computed for
 * layer index 0; InvestigateCellPath writes nothing for higher indices.
 */
using UnityEngine;

public class SHAStar : MonoBehaviour
{
    /// <summary>
    /// Number of layers built; since each layer halves the side again, the grid needs at least
    /// 2^maxLayer = 16 rows for the last layer to get one cell per side.
    /// </summary>
    private const int maxLayer = 4;
    /// <summary>
    /// Weight that marks a grid cell as impassable: a candidate route is rejected as soon as one of
    /// its cells has exactly this weight, and it is also the Length stored when no candidate
    /// survives.
    /// </summary>
    private const float infinityWeight = GridCell.MaxValue;

    /// <summary>
    /// Grid that supplies the cell weights; this class only reads it.
    /// </summary>
    private static GridMap gridMap;
    /// <summary>
    /// One AbstractMap per layer, indexed by layer number.
    /// </summary>
    private static AbstractMap[] mapLayers;

    /// <summary>
    /// Replaces any earlier layer array, so results of a previous run are discarded even when the
    /// grid has not changed.
    /// </summary>
    private static void PreprocessGridMap()
    {
        mapLayers = new AbstractMap[maxLayer];

        for (int i = 0; i < mapLayers.Length; i++)
        {
            InitMapLayer(i);
        }
    }

    /// <summary>
    /// Layer k gets gridArrayXY.Length / 2^(k+1) abstract cells per side, so with 64 rows layer 0
    /// has 32, layer 1 has 16, layer 2 has 8 and layer 3 has 4.
    /// </summary>
    private static void InitMapLayer(int layerIndex)
    {
        // Integer division drops leftover rows: 65 rows give 65 / 2 = 32 cells per side on layer
        // 0, and a grid with too few rows for a layer gives 0 cells, leaving that layer with empty
        // arrays.
        int abstractNodeCount = gridMap.gridArrayXY.Length / (2 << layerIndex);
        // Both dimensions are sized from the grid's row count, so each layer is square whatever
        // the length of the grid rows.
        mapLayers[layerIndex].abstractCells = new AbstractCell[abstractNodeCount][];

        for (int i = 0; i < abstractNodeCount; i++)
        {
            mapLayers[layerIndex].abstractCells[i] = new AbstractCell[abstractNodeCount];
            for (int j = 0; j < abstractNodeCount; j++)
            {
                // Each abstract cell is computed from the grid alone, so the order of these loops
                // does not change the results.
                InvestigateCellPath(layerIndex, i, j);
            }
        }
    }

    /// <summary>
    /// Abstract cell (i, j) covers grid cells (2i..2i+1, 2j..2j+1). For that block the method fills
    /// up to four connections, up2Right, up2Left, up2Down and left2Right, each with the smallest
    /// summed weight among a fixed set of two- or three-cell grid routes and the pathIndex of that
    /// route. Candidates are tried in index order and replace the best only when strictly cheaper,
    /// so on a tie the lower index wins; with no passable candidate the connection gets Length =
    /// infinityWeight and pathIndex = -1. Connections that would read outside the grid are not
    /// written.
    /// </summary>
    private static void InvestigateCellPath(int layerIndex, int i, int j)
    {
        float minWeight;
        int pathIndex;

        if(layerIndex == 0)
        {
            if (i < mapLayers[layerIndex].abstractCells.Length - 1)
            {
                // Start from no route, so the first passable candidate is always accepted.
                pathIndex = -1;
                minWeight = infinityWeight;

                // Candidates 0 and 1 start at grid cell (2i+1, 2j) and end at (2i+2, 2j) or (2i+2,
                // 2j+1), so the last abstract row is skipped to stay inside the grid.
                if (gridMap.gridArrayXY[(i * 2) + 1][j * 2].weight != infinityWeight)
                {
                    if (gridMap.gridArrayXY[(i * 2) + 2][j * 2].weight != infinityWeight)
                    {
                        // The first candidate needs no comparison because minWeight is still
                        // infinityWeight here. With all four cells weighing 1, candidate 0 costs
                        // 2, candidate 1 also costs 2 and is not strictly smaller, so pathIndex
                        // stays 0.
                        pathIndex = 0;
                        minWeight = (gridMap.gridArrayXY[(i * 2) + 1][j * 2].weight + gridMap.gridArrayXY[(i * 2) + 2][j * 2].weight);
                    }

                    if (gridMap.gridArrayXY[(i * 2) + 2][(j * 2) + 1].weight != infinityWeight
                        && (gridMap.gridArrayXY[(i * 2) + 1][j * 2].weight + gridMap.gridArrayXY[(i * 2) + 2][(j * 2) + 1].weight) < minWeight)
                    {
                        pathIndex = 1;
                        minWeight = (gridMap.gridArrayXY[(i * 2) + 1][j * 2].weight + gridMap.gridArrayXY[(i * 2) + 2][(j * 2) + 1].weight);
                    }
                }


                // Candidates 2 and 3 run (2i, 2j), then (2i+1, 2j+1), then (2i+2, 2j) or (2i+2,
                // 2j+1); d holds the shared first two cells, so with unit weights they cost 3 and
                // lose to a two-cell route.
                if (gridMap.gridArrayXY[i * 2][j * 2].weight != infinityWeight
                    && gridMap.gridArrayXY[(i * 2) + 1][(j * 2) + 1].weight != infinityWeight)
                {
                    float d = (gridMap.gridArrayXY[i * 2][j * 2].weight + gridMap.gridArrayXY[(i * 2) + 1][(j * 2) + 1].weight);
                    if (gridMap.gridArrayXY[(i * 2) + 2][j * 2].weight != infinityWeight
                        && d + gridMap.gridArrayXY[(i * 2) + 2][j * 2].weight < minWeight)
                    {
                        pathIndex = 2;
                        minWeight = d + gridMap.gridArrayXY[(i * 2) + 2][j * 2].weight;
                    }
                    if (gridMap.gridArrayXY[(i * 2) + 2][(j * 2) + 1].weight != infinityWeight
                        && d + gridMap.gridArrayXY[(i * 2) + 2][(j * 2) + 1].weight < minWeight)
                    {
                        pathIndex = 3;
                        minWeight = d + gridMap.gridArrayXY[(i * 2) + 2][(j * 2) + 1].weight;
                    }
                }

                mapLayers[layerIndex].abstractCells[i][j].up2Right.Length = minWeight;
                mapLayers[layerIndex].abstractCells[i][j].up2Right.pathIndex = pathIndex;
            }

            // up2Left reaches back to grid row 2i-1, so it is built only for i > 0. Candidates 0
            // and 1 run from (2i, 2j) to (2i-1, 2j) or (2i-1, 2j+1); candidates 2 and 3 first pass
            // (2i+1, 2j) and (2i, 2j+1), whose sum is d, then end on the same two cells.
            if (i > 0)
            {
                pathIndex = -1;
                minWeight = infinityWeight;

                if (gridMap.gridArrayXY[(i * 2)][j * 2].weight != infinityWeight)
                {
                    if (gridMap.gridArrayXY[(i * 2) - 1][j * 2].weight != infinityWeight)
                    {
                        pathIndex = 0;
                        minWeight = (gridMap.gridArrayXY[(i * 2)][j * 2].weight + gridMap.gridArrayXY[(i * 2) - 1][j * 2].weight);
                    }

                    if (gridMap.gridArrayXY[(i * 2) - 1][(j * 2) + 1].weight != infinityWeight
                        && (gridMap.gridArrayXY[(i * 2)][j * 2].weight + gridMap.gridArrayXY[(i * 2) - 1][(j * 2) + 1].weight) < minWeight)
                    {
                        pathIndex = 1;
                        minWeight = gridMap.gridArrayXY[(i * 2)][j * 2].weight + gridMap.gridArrayXY[(i * 2) - 1][(j * 2) + 1].weight;
                    }
                }


                if (gridMap.gridArrayXY[(i * 2) + 1][j * 2].weight != infinityWeight
                    && gridMap.gridArrayXY[i * 2][(j * 2) + 1].weight != infinityWeight)
                {
                    float d = gridMap.gridArrayXY[(i * 2) + 1][j * 2].weight + gridMap.gridArrayXY[i * 2][(j * 2) + 1].weight;
                    if (gridMap.gridArrayXY[(i * 2) - 1][j * 2].weight != infinityWeight
                        && d + gridMap.gridArrayXY[(i * 2) - 1][j * 2].weight < minWeight)
                    {
                        pathIndex = 2;
                        minWeight = d + gridMap.gridArrayXY[(i * 2) - 1][j * 2].weight;
                    }
                    if (gridMap.gridArrayXY[(i * 2) - 1][(j * 2) + 1].weight != infinityWeight
                        && d + gridMap.gridArrayXY[(i * 2) - 1][(j * 2) + 1].weight < minWeight)
                    {
                        pathIndex = 3;
                        minWeight = d + gridMap.gridArrayXY[(i * 2) - 1][(j * 2) + 1].weight;
                    }
                }
                mapLayers[layerIndex].abstractCells[i][j].up2Left.Length = minWeight;
                mapLayers[layerIndex].abstractCells[i][j].up2Left.pathIndex = pathIndex;
            }

            // up2Down reads column 2j+2 and is skipped on the last abstract column. Its eight
            // three-cell candidates have an index that encodes the cells used: add 4 if the start
            // is (2i, 2j) instead of (2i+1, 2j), 2 if the middle is (2i, 2j+1) instead of (2i+1,
            // 2j+1), and 1 if the end is (2i, 2j+2) instead of (2i+1, 2j+2); index 5 is (2i, 2j),
            // (2i+1, 2j+1), (2i, 2j+2).
            if (j < mapLayers[layerIndex].abstractCells[i].Length - 1)
            {
                pathIndex = -1;
                minWeight = infinityWeight;

                // When (2i+1, 2j) is impassable, candidates 0 to 3 are all skipped and only 4 to
                // 7, which start at (2i, 2j), can set the result.
                if (gridMap.gridArrayXY[(i * 2) + 1][j * 2].weight != infinityWeight)
                {
                    if (gridMap.gridArrayXY[(i * 2) + 1][(j * 2) + 1].weight != infinityWeight)
                    {
                        float d = gridMap.gridArrayXY[(i * 2) + 1][j * 2].weight + gridMap.gridArrayXY[(i * 2) + 1][(j * 2) + 1].weight;
                        if (gridMap.gridArrayXY[(i * 2) + 1][(j * 2) + 2].weight != infinityWeight)
                        {
                            pathIndex = 0;
                            // Candidate 0 is tried first, so like the other first candidates it is
                            // taken without comparing against minWeight.
                            minWeight = d + gridMap.gridArrayXY[(i * 2) + 1][(j * 2) + 2].weight;
                        }
                        if (gridMap.gridArrayXY[i * 2][(j * 2) + 2].weight != infinityWeight
                            && d + gridMap.gridArrayXY[i * 2][(j * 2) + 2].weight < minWeight)
                        {
                            pathIndex = 1;
                            minWeight = d + gridMap.gridArrayXY[i * 2][(j * 2) + 2].weight;
                        }
                    }

                    if (gridMap.gridArrayXY[i * 2][(j * 2) + 1].weight != infinityWeight)
                    {
                        float d = gridMap.gridArrayXY[(i * 2) + 1][j * 2].weight + gridMap.gridArrayXY[i * 2][(j * 2) + 1].weight;
                        if (gridMap.gridArrayXY[(i * 2) + 1][(j * 2) + 2].weight != infinityWeight
                            && d + gridMap.gridArrayXY[(i * 2) + 1][(j * 2) + 2].weight < minWeight)
                        {
                            pathIndex = 2;
                            minWeight = d + gridMap.gridArrayXY[(i * 2) + 1][(j * 2) + 2].weight;
                        }
                        if (gridMap.gridArrayXY[i * 2][(j * 2) + 2].weight != infinityWeight
                            && d + gridMap.gridArrayXY[i * 2][(j * 2) + 2].weight < minWeight)
                        {
                            pathIndex = 3;
                            minWeight = d + gridMap.gridArrayXY[i * 2][(j * 2) + 2].weight;
                        }
                    }
                }


                // Example: with unit weights except (2i+1, 2j) = 5, candidates 0 to 3 cost at
                // least 7, while candidate 4 costs 1 + 1 + 1 = 3 and replaces them.
                if (gridMap.gridArrayXY[i * 2][j * 2].weight != infinityWeight)
                {
                    if (gridMap.gridArrayXY[(i * 2) + 1][(j * 2) + 1].weight != infinityWeight)
                    {
                        float d = gridMap.gridArrayXY[i * 2][j * 2].weight + gridMap.gridArrayXY[(i * 2) + 1][(j * 2) + 1].weight;
                        if (gridMap.gridArrayXY[(i * 2) + 1][(j * 2) + 2].weight != infinityWeight
                            && d + gridMap.gridArrayXY[(i * 2) + 1][(j * 2) + 2].weight < minWeight)
                        {
                            pathIndex = 4;
                            minWeight = d + gridMap.gridArrayXY[(i * 2) + 1][(j * 2) + 2].weight;
                        }
                        if (gridMap.gridArrayXY[i * 2][(j * 2) + 2].weight != infinityWeight
                            && d + gridMap.gridArrayXY[i * 2][(j * 2) + 2].weight < minWeight)
                        {
                            pathIndex = 5;
                            minWeight = d + gridMap.gridArrayXY[i * 2][(j * 2) + 2].weight;
                        }
                    }

                    if (gridMap.gridArrayXY[i * 2][(j * 2) + 1].weight != infinityWeight)
                    {
                        float d = gridMap.gridArrayXY[i * 2][j * 2].weight + gridMap.gridArrayXY[i * 2][(j * 2) + 1].weight;
                        if (gridMap.gridArrayXY[(i * 2) + 1][(j * 2) + 2].weight != infinityWeight
                            && d + gridMap.gridArrayXY[(i * 2) + 1][(j * 2) + 2].weight < minWeight)
                        {
                            pathIndex = 6;
                            minWeight = d + gridMap.gridArrayXY[(i * 2) + 1][(j * 2) + 2].weight;
                        }
                        if (gridMap.gridArrayXY[i * 2][(j * 2) + 2].weight != infinityWeight
                            && d + gridMap.gridArrayXY[i * 2][(j * 2) + 2].weight < minWeight)
                        {
                            pathIndex = 7;
                            minWeight = d + gridMap.gridArrayXY[i * 2][(j * 2) + 2].weight;
                        }
                    }
                }

                mapLayers[layerIndex].abstractCells[i][j].up2Down.Length = minWeight;
                mapLayers[layerIndex].abstractCells[i][j].up2Down.pathIndex = pathIndex;
            }

            // left2Right steps along the first index into grid row 2i+2, so like up2Right it stops
            // one abstract row short of the end. Index encoding: add 4 if the start is (2i, 2j+1)
            // instead of (2i, 2j), 2 if the middle is (2i+1, 2j+1) instead of (2i+1, 2j), and 1 if
            // the end is (2i+2, 2j+1) instead of (2i+2, 2j).
            if (i < mapLayers[layerIndex].abstractCells.Length - 1)
            {
                pathIndex = -1;
                minWeight = infinityWeight;

                if (gridMap.gridArrayXY[i * 2][j * 2].weight != infinityWeight)
                {
                    if (gridMap.gridArrayXY[(i * 2) + 1][j * 2].weight != infinityWeight)
                    {
                        float d = gridMap.gridArrayXY[i * 2][j * 2].weight + gridMap.gridArrayXY[(i * 2) + 1][j * 2].weight;
                        if (gridMap.gridArrayXY[(i * 2) + 2][j * 2].weight != infinityWeight)
                        {
                            pathIndex = 0;
                            minWeight = d + gridMap.gridArrayXY[(i * 2) + 2][j * 2].weight;
                        }
                        if (gridMap.gridArrayXY[(i * 2) + 2][(j * 2) + 1].weight != infinityWeight
                            && d + gridMap.gridArrayXY[(i * 2) + 2][(j * 2) + 1].weight < minWeight)
                        {
                            pathIndex = 1;
                            minWeight = d + gridMap.gridArrayXY[(i * 2) + 2][(j * 2) + 1].weight;
                        }
                    }
                    if (gridMap.gridArrayXY[(i * 2) + 1][(j * 2) + 1].weight != infinityWeight)
                    {
                        float d = gridMap.gridArrayXY[i * 2][j * 2].weight + gridMap.gridArrayXY[(i * 2) + 1][(j * 2) + 1].weight;
                        if (gridMap.gridArrayXY[(i * 2) + 2][j * 2].weight != infinityWeight
                            && d + gridMap.gridArrayXY[(i * 2) + 2][j * 2].weight < minWeight)
                        {
                            pathIndex = 2;
                            minWeight = d + gridMap.gridArrayXY[(i * 2) + 2][j * 2].weight;
                        }
                        if (gridMap.gridArrayXY[(i * 2) + 2][(j * 2) + 1].weight != infinityWeight
                            && d + gridMap.gridArrayXY[(i * 2) + 2][(j * 2) + 1].weight < minWeight)
                        {
                            pathIndex = 3;
                            minWeight = d + gridMap.gridArrayXY[(i * 2) + 2][(j * 2) + 1].weight;
                        }
                    }
                }

                if (gridMap.gridArrayXY[i * 2][(j * 2) + 1].weight != infinityWeight)
                {
                    if (gridMap.gridArrayXY[(i * 2) + 1][j * 2].weight != infinityWeight)
                    {
                        float d = gridMap.gridArrayXY[i * 2][(j * 2) + 1].weight + gridMap.gridArrayXY[(i * 2) + 1][j * 2].weight;
                        if (gridMap.gridArrayXY[(i * 2) + 2][j * 2].weight != infinityWeight
                            && d + gridMap.gridArrayXY[(i * 2) + 2][j * 2].weight < minWeight)
                        {
                            pathIndex = 4;
                            minWeight = d + gridMap.gridArrayXY[(i * 2) + 2][j * 2].weight;
                        }
                        if (gridMap.gridArrayXY[(i * 2) + 2][(j * 2) + 1].weight != infinityWeight
                            && d + gridMap.gridArrayXY[(i * 2) + 2][(j * 2) + 1].weight < minWeight)
                        {
                            pathIndex = 5;
                            minWeight = d + gridMap.gridArrayXY[(i * 2) + 2][(j * 2) + 1].weight;
                        }
                    }
                    if (gridMap.gridArrayXY[(i * 2) + 1][(j * 2) + 1].weight != infinityWeight)
                    {
                        float d = gridMap.gridArrayXY[i * 2][(j * 2) + 1].weight + gridMap.gridArrayXY[(i * 2) + 1][(j * 2) + 1].weight;
                        if (gridMap.gridArrayXY[(i * 2) + 2][j * 2].weight != infinityWeight
                            && d + gridMap.gridArrayXY[(i * 2) + 2][j * 2].weight < minWeight)
                        {
                            pathIndex = 6;
                            minWeight = d + gridMap.gridArrayXY[(i * 2) + 2][j * 2].weight;
                        }
                        if (gridMap.gridArrayXY[(i * 2) + 2][(j * 2) + 1].weight != infinityWeight
                            && d + gridMap.gridArrayXY[(i * 2) + 2][(j * 2) + 1].weight < minWeight)
                        {
                            pathIndex = 7;
                            minWeight = d + gridMap.gridArrayXY[(i * 2) + 2][(j * 2) + 1].weight;
                        }
                    }
                }

                // Length is the summed weight of the route's cells, not a count of cells; unit
                // weights give Length 3 and pathIndex 0 here.
                mapLayers[layerIndex].abstractCells[i][j].left2Right.Length = minWeight;
                mapLayers[layerIndex].abstractCells[i][j].left2Right.pathIndex = pathIndex;
            }
        }
    }
}
