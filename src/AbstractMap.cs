/*
 * Plain data holders for a coarse map: an AbstractCell keeps one PathData for each ordered pair of
 * its four sides (twelve fields), and an AbstractMap keeps a level and a jagged array of such
 * cells.
 */
using UnityEngine;

public class AbstractCell
{
    public PathData up2Right;
    public PathData up2Down;
    public PathData up2Left;
    
    public PathData down2Right;
    public PathData down2Up;
    public PathData down2Left;

    public PathData left2Up;
    public PathData left2Right;
    public PathData left2Down;

    public PathData right2Up;
    public PathData right2Left;
    public PathData right2Down;

}

public class AbstractMap
{
    public int level;
    public AbstractCell[][] abstractCells;

}

public class PathData
{
    public float Length;
    public int pathIndex;

    /// <summary>
    /// The integer length is widened to float when stored.
    /// </summary>
    public PathData(int pathLength, int index)
    {
        Length = pathLength;
        pathIndex = index;
    }
}
