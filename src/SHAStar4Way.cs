/*
 * Builds coarse layers over the grid map, where each abstract cell covers the block starting at
 * grid cell (i*2, j*2) and stores, per side-to-side direction, an index naming which of a few
 * fixed chains of grid cells is open. PreprocessGridMap creates the layer array and calls
 * InitMapLayer for each layer; InitMapLayer sizes a square layer and calls InvestigateCellPath for
 * every cell. A grid cell counts as open when its weight differs from GridCell.MaxValue. All state
 * is static, and gridMap must be set before preprocessing.
 */
using UnityEngine;

public class SHAStar4Way
{    
    /// <summary>
    /// Number of layers PreprocessGridMap builds, indexed 0 to maxLayer - 1.
    /// </summary>
    private const int maxLayer = 4;
    /// <summary>
    /// Grid weight that marks a blocked cell; every test below treats any other weight as open.
    /// </summary>
    private const float maxWeight = GridCell.MaxValue;

    private static GridMap gridMap;
    /// <summary>
    /// Entry k holds layer k once PreprocessGridMap has run.
    /// </summary>
    private static AbstractMap4Way[] mapLayers;

    /// <summary>
    /// Each layer reads only gridMap and writes only its own entry, so no layer depends on another.
    /// </summary>
    private static void PreprocessGridMap()
    {
        mapLayers = new AbstractMap4Way[maxLayer];
        for(int i = 0; i < mapLayers.Length; i++)
        {
            InitMapLayer(i);
        }
    }

    /// <summary>
    /// Each layer halves the one below. With 64 rows this gives 32, 16, 8 and 4 cells per side for
    /// layers 0 to 3.
    /// </summary>
    private static void InitMapLayer(int layerIndex)
    {
       // 2 << layerIndex is 2, 4, 8 or 16. The row count sets both dimensions, and integer
       // division drops leftover rows: 50 rows give 25 at layer 0 and 3 at layer 3.
       int layerLen = gridMap.gridArrayXY.Length / (2 << layerIndex);
        mapLayers[layerIndex].abstractCells = new AbstractCell4Way[layerLen][];

        for (int i = 0; i < layerLen; i++)
        {
            mapLayers[layerIndex].abstractCells[i] = new AbstractCell4Way[layerLen];
            for (int j = 0; j < layerLen; j++)
            {
                InvestigateCellPath(layerIndex, i, j);
            }
        }
    }

    /// <summary>
    /// Writes a pathIndex for each direction: -1 when no listed chain is fully open, otherwise 0, 1
    /// or 2 for the first open chain, tried in that order. Each direction is guarded so its reads
    /// of i*2-1, i*2+2, j*2-1 or j*2+2 stay inside the grid; a skipped direction is not written.
    /// The grid indices do not depend on the layer.
    /// </summary>
    private static void InvestigateCellPath(int layerIndex,int i, int j)
    {
        int pathIndex;
        // up2Right: only layer 0 can get a value other than -1, since each branch tests layerIndex
        // == 0. Index 0 needs (2i+1,2j) and (2i+2,2j); index 1 needs (2i+1,2j), (2i+1,2j+1) and
        // (2i+2,2j+1).
        if (i < mapLayers[layerIndex].abstractCells.Length - 1)
        {
            pathIndex = -1;
            if (layerIndex == 0 && gridMap.gridArrayXY[i * 2 + 1][j * 2].weight != maxWeight)
            {
                if (gridMap.gridArrayXY[i * 2 + 2][j * 2].weight != maxWeight)
                {
                    pathIndex = 0;
                }
                else if (gridMap.gridArrayXY[i * 2 + 1][j * 2 + 1].weight != maxWeight &&
                        gridMap.gridArrayXY[i * 2 + 2][j * 2 + 1].weight != maxWeight)
                {
                    pathIndex = 1;
                }
            }
            // Index 2 is the longer chain (2i,2j), (2i,2j+1), (2i+1,2j+1), (2i+2,2j+1). Example:
            // with (2i+1,2j) blocked and those four open, the result is 2.
            if (layerIndex == 0 && pathIndex == -1 &&
                gridMap.gridArrayXY[i * 2][j * 2].weight != maxWeight &&
                gridMap.gridArrayXY[i * 2][j * 2+1].weight != maxWeight &&
                gridMap.gridArrayXY[i * 2+1][j * 2+1].weight != maxWeight &&
                gridMap.gridArrayXY[i * 2+2][j * 2+1].weight != maxWeight)
            {
                pathIndex = 2;
            }
            mapLayers[layerIndex].abstractCells[i][j].up2Right.pathIndex = pathIndex;
        }
        

        // up2Left, with no layer test: index 0 needs (2i,2j) and (2i-1,2j); index 1 needs (2i,2j),
        // (2i,2j+1) and (2i-1,2j+1); index 2 needs (2i+1,2j), (2i+1,2j+1), (2i,2j+1) and
        // (2i-1,2j+1).
        if (i > 0)
        {
            pathIndex = -1;
            if (gridMap.gridArrayXY[i * 2][j * 2].weight != maxWeight)
            {
                if (gridMap.gridArrayXY[i * 2 - 1][j * 2].weight != maxWeight)
                {
                    pathIndex = 0;
                }
                else if (gridMap.gridArrayXY[i * 2][j * 2 + 1].weight != maxWeight &&
                        gridMap.gridArrayXY[i * 2 - 1][j * 2 + 1].weight != maxWeight)
                {
                    pathIndex = 1;
                }
            }
            if (pathIndex == -1 &&
                gridMap.gridArrayXY[i * 2 + 1][j * 2].weight != maxWeight &&
                gridMap.gridArrayXY[i * 2 + 1][j * 2 + 1].weight != maxWeight &&
                gridMap.gridArrayXY[i * 2][j * 2 + 1].weight != maxWeight &&
                gridMap.gridArrayXY[i * 2 - 1][j * 2 + 1].weight != maxWeight)
            {
                    pathIndex = 2;
            }
            mapLayers[layerIndex].abstractCells[i][j].up2Left.pathIndex = pathIndex;
        }
        
        // This direction reads column j*2+2, one column beyond the block, so it is skipped for
        // the last column.
        if (j < mapLayers[layerIndex].abstractCells[i].Length - 1)
        {
            // up2Down: index 0 when row 2i is open across columns 2j to 2j+2, else 1 when row 2i+1
            // is.
            pathIndex = -1;
            if (gridMap.gridArrayXY[i * 2][j * 2].weight != maxWeight &&
               gridMap.gridArrayXY[i * 2][j * 2 + 1].weight != maxWeight &&
               gridMap.gridArrayXY[i * 2][j * 2 + 2].weight != maxWeight)
            {
                pathIndex = 0;
            }
            else if (gridMap.gridArrayXY[i * 2 + 1][j * 2].weight != maxWeight &&
                    gridMap.gridArrayXY[i * 2 + 1][j * 2 + 1].weight != maxWeight &&
                    gridMap.gridArrayXY[i * 2 + 1][j * 2 + 2].weight != maxWeight)
            {
                pathIndex = 1;
            }
            mapLayers[layerIndex].abstractCells[i][j].up2Down.pathIndex = pathIndex;
        }
        

        // left2Up: index 0 needs (2i,2j) and (2i,2j-1); index 1 needs (2i,2j+1), (2i+1,2j+1),
        // (2i+1,2j) and (2i+1,2j-1).
        if (j > 0)
        {
            pathIndex = -1;
            if (gridMap.gridArrayXY[i * 2][j * 2].weight != maxWeight &&
                gridMap.gridArrayXY[i * 2][j * 2 - 1].weight != maxWeight)
            {
                pathIndex = 0;
            }
            else if (gridMap.gridArrayXY[i * 2][j * 2 + 1].weight != maxWeight &&
                    gridMap.gridArrayXY[i * 2 + 1][j * 2 + 1].weight != maxWeight &&
                    gridMap.gridArrayXY[i * 2 + 1][j * 2].weight != maxWeight &&
                    gridMap.gridArrayXY[i * 2 + 1][j * 2 - 1].weight != maxWeight)
            {
                pathIndex = 1;
            }
            mapLayers[layerIndex].abstractCells[i][j].left2Up.pathIndex = pathIndex;
        }
        

        // Both bounds are needed: the index 0 chain reads column 2j+2 and the index 1 chain reads
        // column 2j-1. Index 0 needs (2i,2j+1) and (2i,2j+2); index 1 reuses left2Up's four-cell
        // chain.
        if (j > 0 && j < mapLayers[layerIndex].abstractCells[i].Length - 1)
        {
            pathIndex = -1;
            if (gridMap.gridArrayXY[i * 2][j * 2+1].weight != maxWeight &&
                gridMap.gridArrayXY[i * 2][j * 2 + 2].weight != maxWeight)
            {
                pathIndex = 0;
            }
            else if (gridMap.gridArrayXY[i * 2][j * 2 + 1].weight != maxWeight &&
                    gridMap.gridArrayXY[i * 2 + 1][j * 2 + 1].weight != maxWeight &&
                    gridMap.gridArrayXY[i * 2 + 1][j * 2].weight != maxWeight &&
                    gridMap.gridArrayXY[i * 2 + 1][j * 2 - 1].weight != maxWeight)
            {
                pathIndex = 1;
            }
            mapLayers[layerIndex].abstractCells[i][j].left2Down.pathIndex = pathIndex;
        }
        

        // left2Right: index 0 when column 2j is open across rows 2i to 2i+2, else 1 when column
        // 2j+1 is.
        if (i < mapLayers[layerIndex].abstractCells.Length - 1)
        {
            pathIndex = -1;
            if (gridMap.gridArrayXY[i * 2][j * 2].weight != maxWeight &&
                gridMap.gridArrayXY[i * 2+1][j * 2].weight != maxWeight &&
                gridMap.gridArrayXY[i * 2+2][j * 2].weight != maxWeight)
            {
                pathIndex = 0;
            }
            else if (gridMap.gridArrayXY[i * 2][j * 2 + 1].weight != maxWeight &&
                    gridMap.gridArrayXY[i * 2 + 1][j * 2 + 1].weight != maxWeight &&
                    gridMap.gridArrayXY[i * 2 + 2][j * 2 + 1].weight != maxWeight)
            {
                pathIndex = 1;
            }
            mapLayers[layerIndex].abstractCells[i][j].left2Right.pathIndex = pathIndex;
        }
        

        // down2Right: index 0 needs (2i+1,2j+1) and (2i+2,2j+1); index 1 needs (2i,2j+1), (2i,2j),
        // (2i+1,2j) and (2i+2,2j).
        if (i < mapLayers[layerIndex].abstractCells.Length - 1)
        {
            pathIndex = -1;
            if (gridMap.gridArrayXY[i * 2 + 1][j * 2 + 1].weight != maxWeight &&
                gridMap.gridArrayXY[i * 2 + 2][j * 2 + 1].weight != maxWeight)
            {
                pathIndex = 0;
            }
            else if (gridMap.gridArrayXY[i * 2][j * 2 + 1].weight != maxWeight &&
                    gridMap.gridArrayXY[i * 2][j * 2].weight != maxWeight &&
                    gridMap.gridArrayXY[i * 2+1][j * 2].weight != maxWeight &&
                    gridMap.gridArrayXY[i * 2 + 2][j * 2].weight != maxWeight)
            {
                pathIndex = 1;
            }
            mapLayers[layerIndex].abstractCells[i][j].down2Right.pathIndex = pathIndex;
        }
        

        // down2Left: index 0 needs (2i,2j+1) and (2i-1,2j+1); index 1 needs (2i+1,2j+1),
        // (2i+1,2j), (2i,2j) and (2i-1,2j).
        if (i > 0)
        {
            pathIndex = -1;
            if (gridMap.gridArrayXY[i * 2][j * 2 + 1].weight != maxWeight &&
               gridMap.gridArrayXY[i * 2 - 1][j * 2 + 1].weight != maxWeight)
            {
                pathIndex = 0;
            }
            else if (gridMap.gridArrayXY[i * 2 + 1][j * 2 + 1].weight != maxWeight &&
                    gridMap.gridArrayXY[i * 2 + 1][j * 2].weight != maxWeight &&
                    gridMap.gridArrayXY[i * 2][j * 2].weight != maxWeight &&
                    gridMap.gridArrayXY[i * 2 - 1][j * 2].weight != maxWeight)
            {
                pathIndex = 1;
            }
            mapLayers[layerIndex].abstractCells[i][j].down2Left.pathIndex = pathIndex;
        }
        

        // This direction reads column j*2-1, so it is skipped for the first column, as up2Down
        // is for the last.
        if (j > 0)
        {
            // down2Up: index 0 when row 2i is open across columns 2j+1 to 2j-1, else 1 when row
            // 2i+1 is.
            pathIndex = -1;
            if (gridMap.gridArrayXY[i * 2][j * 2 + 1].weight != maxWeight &&
               gridMap.gridArrayXY[i * 2][j * 2].weight != maxWeight &&
               gridMap.gridArrayXY[i * 2][j * 2 - 1].weight != maxWeight)
            {
                pathIndex = 0;
            }
            else if (gridMap.gridArrayXY[i * 2 + 1][j * 2 + 1].weight != maxWeight &&
                    gridMap.gridArrayXY[i * 2 + 1][j * 2].weight != maxWeight &&
                    gridMap.gridArrayXY[i * 2 + 1][j * 2 - 1].weight != maxWeight)
            {
                pathIndex = 1;
            }
            mapLayers[layerIndex].abstractCells[i][j].down2Up.pathIndex = pathIndex;
        }
        

        // right2Up: index 0 needs (2i+1,2j) and (2i+1,2j-1); index 1 needs (2i+1,2j+1), (2i,2j+1),
        // (2i,2j) and (2i,2j-1).
        if (j > 0)
        {
            pathIndex = -1;
            if (gridMap.gridArrayXY[i * 2+1][j * 2].weight != maxWeight &&
                gridMap.gridArrayXY[i * 2+1][j * 2-1].weight != maxWeight)
            {
                pathIndex = 0;
            }
            else if (gridMap.gridArrayXY[i * 2 +1][j * 2 + 1].weight != maxWeight &&
                    gridMap.gridArrayXY[i * 2][j * 2 + 1].weight != maxWeight &&
                    gridMap.gridArrayXY[i * 2][j * 2].weight != maxWeight &&
                    gridMap.gridArrayXY[i * 2][j * 2 - 1].weight != maxWeight)
            {
                pathIndex = 1;
            }
            mapLayers[layerIndex].abstractCells[i][j].right2Up.pathIndex = pathIndex;
        }
        
        // right2Down reads column 2j+2, hence the upper bound. Index 0 needs (2i+1,2j+1) and
        // (2i+1,2j+2); index 1 needs (2i+1,2j), (2i,2j), (2i,2j+1) and (2i,2j+2).
        if (j < mapLayers[layerIndex].abstractCells[i].Length - 1)
        {
            pathIndex = -1;
            if (gridMap.gridArrayXY[i * 2 + 1][j * 2 + 1].weight != maxWeight &&
                gridMap.gridArrayXY[i * 2 + 1][j * 2+2].weight != maxWeight)
            {
                pathIndex = 0;
            }
            else if (gridMap.gridArrayXY[i * 2 + 1][j * 2].weight != maxWeight &&
                    gridMap.gridArrayXY[i * 2][j * 2].weight != maxWeight &&
                    gridMap.gridArrayXY[i * 2][j * 2 + 1].weight != maxWeight &&
                    gridMap.gridArrayXY[i * 2][j * 2 + 2].weight != maxWeight)
            {
                pathIndex = 1;
            }
            mapLayers[layerIndex].abstractCells[i][j].right2Down.pathIndex = pathIndex;
        }
        

        // right2Left: index 0 when column 2j is open across rows 2i+1 to 2i-1, else 1 when column
        // 2j+1 is.
        if (i > 0)
        {
            pathIndex = -1;
            if (gridMap.gridArrayXY[i * 2 + 1][j * 2].weight != maxWeight &&
                gridMap.gridArrayXY[i * 2][j *2 ].weight != maxWeight &&
                gridMap.gridArrayXY[i * 2-1][j * 2].weight != maxWeight)
            {
                pathIndex = 0;
            }
            else if (gridMap.gridArrayXY[i * 2 + 1][j * 2 + 1].weight != maxWeight &&
                    gridMap.gridArrayXY[i * 2][j * 2 + 1].weight != maxWeight &&
                    gridMap.gridArrayXY[i * 2 - 1][j * 2 + 1].weight != maxWeight)
            {
                pathIndex = 1;
            }
            mapLayers[layerIndex].abstractCells[i][j].right2Left.pathIndex = pathIndex;
        }
    }

}
