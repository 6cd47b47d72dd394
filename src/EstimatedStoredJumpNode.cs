using UnityEngine;

/// <summary>
/// Pairs a cell with an average weight and an integer that the constructor takes from its first
/// parameter.
/// </summary>
public class EstimatedStoredJumpNode
{
    public GridCell cell;
    public float averageWeight;
    public int otherSideValue;

    public EstimatedStoredJumpNode(GridCell  c, float weight, int first)
    {
        cell = c;
        averageWeight = weight;
        otherSideValue = first;
    }
}
