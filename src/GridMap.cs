/*
 * Holds the weighted grid that path searches read. Each GridCell stores its coordinates, a float
 * move weight and a terrain character, and a weight equal to MaxValue marks a wall. GridMap keeps
 * two jagged arrays of cells, one indexed [x][y] and one [y][x], each padded with a one-cell wall
 * border. Its public methods take zero-based interior coordinates and add 1 to reach the padded
 * arrays. Each write goes to both arrays, because they hold separate cell objects, and clears
 * GridWorldManager's JPS and weighted JPS preprocess flags.
 */
using Priority_Queue;
using UnityEngine;

/// <summary>
/// Derives from FastPriorityQueueNode, so a cell can be queued directly in a search's open list
/// without a wrapper.
/// </summary>
public class GridCell : FastPriorityQueueNode, IGridCell
{
    /// <summary>
    /// The weight of a wall, as the map border and every search compare against.
    /// </summary>
    public const int MaxValue = 4096;

    bool hasSoldier;
    public int x;
    public int y;
    public float weight;
    public char myChar = '~';

    public GridCell(int x, int y, float weight)
    {
        this.x = x;
        this.y = y;
        this.weight = weight;
    }

    public override string ToString()
    {
        return '(' + x.ToString() + ',' + y.ToString() + ')';
    }

    public int GetX()
    {
        return x;
    }
    public int GetY()
    {
        return y;
    }
    public float GetWeight()
    {
        return weight;
    }

    /// <summary>
    /// Compares coordinates only, so two distinct cell objects at the same position count as equal;
    /// other is dereferenced and must not be null.
    /// </summary>
    public bool IsEquals(GridCell other)
    {
        return other.x == x && other.y == y;
    }

    public void SetWeight(float weight)
    {
        this.weight = weight;
    }

    bool IGridCell.HasSoldier()
    {
        if (hasSoldier)
        {
            return true;
        }
        return false;
    }
    public void SetSoldier(bool value)
    {
        hasSoldier = value;
    }

    public char GetChar()
    {
        return myChar;
    }
    public void UpdateCell(float weight,char ch)
    {
        this.weight = weight;
        myChar = ch;
    }

    /// <summary>
    /// Restores the weight from the GridWorldManager.terrainData entry for myChar, undoing any
    /// weight set through SetWeight or UpdateCell while keeping the character.
    /// </summary>
    public void ResetCellWeight()
    {
          weight = GridWorldManager.terrainData[myChar].weight;
    }

}

public class GridMap : IGridMap
{
    //x is horizontal
    public GridCell[][] gridArrayXY;

    //x is horizontal
    public GridCell[][] gridArrayYX;

    /// <summary>
    /// Both arrays get a one-cell border on every side. Example: width 3, height 2 gives
    /// gridArrayXY 5 columns of 4 cells, with interior x 1..3 and y 1..2. Every cell starts at
    /// weight 1 before the border is walled.
    /// </summary>
    public GridMap(int width, int height)
    {
        //Init GridArrayXY
        gridArrayXY = new GridCell[width + 2][];
        for (int x = 0; x < gridArrayXY.Length; x++)
        {
            gridArrayXY[x] = new GridCell[height + 2];
            for (int y = 0; y < gridArrayXY[0].Length; y++)
            {
                gridArrayXY[x][y] = new GridCell(x, y, 1);
            }
        }

        // The loop variable walks the first dimension here, walling the first and last cell of
        // every column; the next loop walls the first and last column.
        for (int y = 0; y < gridArrayXY.Length; y++)
        {
            gridArrayXY[y][0].SetWeight(GridCell.MaxValue);
            gridArrayXY[y][gridArrayXY[0].Length - 1].SetWeight(GridCell.MaxValue);
        }

        for (int x = 0; x < gridArrayXY[0].Length; x++)
        {
            gridArrayXY[0][x].SetWeight(GridCell.MaxValue);
            gridArrayXY[gridArrayXY.Length - 1][x].SetWeight(GridCell.MaxValue);
        }

        //Init GridArrayYX
        gridArrayYX = new GridCell[height + 2][];
        for (int y = 0; y < gridArrayYX.Length; y++)
        {
            gridArrayYX[y] = new GridCell[width + 2];
            for (int x = 0; x < gridArrayYX[0].Length; x++)
            {
                gridArrayYX[y][x] = new GridCell(y, x, 1);
            }
        }

        for (int y = 0; y < gridArrayYX.Length; y++)
        {
            gridArrayYX[y][0].SetWeight(GridCell.MaxValue);
            gridArrayYX[y][gridArrayYX[0].Length - 1].SetWeight(GridCell.MaxValue);
        }

        for (int x = 0; x < gridArrayYX[0].Length; x++)
        {
            gridArrayYX[0][x].SetWeight(GridCell.MaxValue);
            gridArrayYX[gridArrayYX.Length - 1][x].SetWeight(GridCell.MaxValue);
        }

    }

    /// <summary>
    /// The +1 skips the border: (0,0) resets gridArrayXY[1][1] and gridArrayYX[1][1].
    /// </summary>
    public void ResetCellWeight(int x,int y)
    {
        gridArrayXY[x+1][y+1].ResetCellWeight();
        gridArrayYX[y+1][x+1].ResetCellWeight();
        GridWorldManager.Instance.isPreprocessJPSValid = false;
        GridWorldManager.Instance.isPreprocessWJPSValid = false;
    }
    public void UpdateCell(int x,int y,float weight,char ch)
    {
        // '~' as ch means keep the stored character and change only the weight; the XY cell is
        // read before either array is written.
        if (ch == '~')
        {
            ch = gridArrayXY[x + 1][y + 1].GetChar();
        }
        gridArrayXY[x+1][y+1].UpdateCell(weight,ch);
        gridArrayYX[y+1][x+1].UpdateCell(weight,ch);
        GridWorldManager.Instance.isPreprocessJPSValid = false;
        GridWorldManager.Instance.isPreprocessWJPSValid = false;
    }

    /// <summary>
    /// Exponentiation by squaring: for ipow(3,5) the bits of 101 multiply ret by 3 and then by 81,
    /// giving 243. A zero or negative exp returns 1.
    /// </summary>
    int ipow(int val, int exp)
    {
        int ret = 1;
        while (exp > 0)
        {
            if ((exp & 1) != 0)
            {
                ret *= val;
            }
            exp >>= 1;
            val *= val;

        }
        return ret;
    }

    public bool IsWalkable(int x, int y)
    {
        // Only an exact match with MaxValue is a wall; any other weight, even a larger one, is
        // walkable.
        return gridArrayXY[x+1][y+1].weight != GridCell.MaxValue;
    }

    public  IGridCell GetCell(int x, int y)
    {
        return gridArrayXY[x+1][y+1];
    }
}
