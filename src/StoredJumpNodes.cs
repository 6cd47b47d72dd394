using UnityEngine;

/// <summary>
/// A jump target together with the cost of reaching it from the cell that was expanded.
/// </summary>
public class StoredJumpNode
{

	#region Fields
	
	/// <summary>
	/// Jump Node ( or Pruned Jump Node in Efficient JPS+)
	/// </summary>
	public GridCell cell;
	
	/// <summary>
	/// Cost or Distance or nStep between current node and jump node
	/// </summary>
	public float distance;

	#endregion

	public StoredJumpNode (GridCell cell, float distance)
	{
		this.cell = cell;
		this.distance = distance;
	}
}

/// <summary>
/// A cached straight jump point that covers a run of cells on one line, from the jump cell to
/// otherSideValue.
/// </summary>
public class EstimatedStoredJumpNode
{
	public GridCell cell;

	/// <summary>
	/// Holds an x for row caches and a y for column caches.
	/// </summary>
	public float otherSideValue;

	/// <summary>
	/// Mean cell weight over the covered run; -1 marks a run that ends on a blocked cell.
	/// </summary>
	public float averageWeight;

	public EstimatedStoredJumpNode(GridCell jumpCell, float weight, float otherSideValue)
	{
		this.cell = jumpCell;
		this.averageWeight = weight;
		this.otherSideValue = otherSideValue;
	}
}
