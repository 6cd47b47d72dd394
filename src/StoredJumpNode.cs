using UnityEngine;



/// <summary>
/// Pairs a grid cell with a distance value.
/// </summary>
public class StoredJumpNode
{
    public GridCell cell;
    public float distance;

    public StoredJumpNode(GridCell cell, float dist)
    {
        this.cell = cell;
        distance = dist;
    }
}
