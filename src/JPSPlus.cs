/*
 * Finds a grid path with JPS+. PreProcessGrid first stores, for each cell and each of four
 * straight directions, where a straight run from that cell stops. FindPath then runs a weighted A*
 * whose successors are jump points only. Each expansion calls IdentifySuccessor, which prunes
 * neighbours by the direction of travel from the parent. It turns each remaining neighbour into a
 * jump point through a table lookup (GetStraightJP) or a diagonal walk (JumpDiagonal). Open and
 * closed flags, g scores, parents, the open queue, debug counters and the result all live in
 * PathUtil's static state, which must be sized and reset before a search.
 */
using Priority_Queue;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class JPSPlus
{
	/// <summary>
	/// Set by FindPath and read by the jump helpers, which compare scanned cells with targetCell so
	/// the target is returned as a jump point even where it has no forced neighbour.
	/// </summary>
	private static GridCell startCell = null, targetCell = null;
	private static int infinityBreaker = 0;
	/// <summary>
	/// Heuristic weight for the running search; above 1 the search leans toward the target, and the
	/// path found may cost more than the cheapest one.
	/// </summary>
	private static float w = 2;
	/// <summary>
	/// Returned by IdentifySuccessor and cleared at the start of each call, so a caller must finish
	/// with it before the next expansion.
	/// </summary>
	private static List<GridCell> successors = new List<GridCell>();

	private static GridMap gridMap;

	public static int[] gScores;
	/// <summary>
	/// jp[x][y][d] is where a straight run from (x, y) stops in direction d: E for +x, W for -x, S
	/// for +y, N for -y. Each entry is either a jump point or the first blocked cell of the run.
	/// </summary>
	public static GridCell[][][] jp;
	private static GridCell jumpNode;

	/// <summary>
	/// Coroutine that yields only in step-debugging mode and reports by assigning PathUtil.result,
	/// not by a return value. start and target are (x, y) indexes into gridArrayXY. GridMap must be
	/// a GridMap, or the as-cast gives null and the next line throws.
	/// </summary>
	public static IEnumerator FindPath(IGridMap GridMap, (int, int) start, (int, int) target, float weight = 2)
	{
		w = weight;
		infinityBreaker = 0;
		gridMap = GridMap as GridMap;
		startCell = gridMap.gridArrayXY[start.Item1][start.Item2];
		targetCell = gridMap.gridArrayXY[target.Item1][target.Item2];

		PathUtil.SetGScore(startCell.x, startCell.y, 0);
		PathUtil.fScore.Enqueue(startCell, PathUtil.HursticDistance(startCell, targetCell));
		PathUtil.SetOpen(startCell.x, startCell.y, true);

		while (PathUtil.fScore.Count != 0)
		{
			#region Debugging
			PathUtil.totalWatch.Stop();

			if (PathUtil.fScore.Count > PathUtil.maxOpenListLength)
				PathUtil.maxOpenListLength = PathUtil.fScore.Count;

			// for debugging
			if (PathUtil.StepDelay != 0)
			{
				PathUtil.StepDone();

				// -1 means manual step mode, otherwise fixed speed mode
				if (PathUtil.StepDelay == -1)
				{
					while (!PathUtil.Go2NextStep)
						yield return PathUtil.manualDelayChecker;

					if (PathUtil.StepDelay == -1)   // can be changed during the loop
						PathUtil.Go2NextStep = false;
				}
				else
				{
					yield return PathUtil.stepDelayWait;
				}
			}
			PathUtil.totalWatch.Start();
			PathUtil.ExpandWatch.Start();
			#endregion

			GridCell currentCell = PathUtil.fScore.Dequeue();

			// Clearing the open flag as the cell leaves the queue keeps openSet equal to queue
			// membership, which decides between Enqueue and UpdatePriority below.
			PathUtil.SetOpen(currentCell.x, currentCell.y, false);

			// for debugging
			PathUtil.expandedNode++;

			// The goal test runs on dequeue, not on discovery, so a cheaper route found later can
			// still replace the target's parent first.
			if (currentCell.IsEquals(targetCell))
			{
				PathUtil.totalWatch.Stop();
				PathUtil.ExpandWatch.Stop();
				var resultPath = PathUtil.ReconstructPath(currentCell, gridMap);

				PathUtil.result = (true, resultPath.pathLength, resultPath.path);
				yield break;
			}

			PathUtil.SetClose(currentCell.x, currentCell.y);

			#region Debugging
			PathUtil.ExpandWatch.Stop();
			#endregion

			List<GridCell> successors = IdentifySuccessor(currentCell);

			#region Debugging
			PathUtil.ExpandWatch.Start();
			#endregion

			foreach (GridCell neighborCell in successors)
			{
				#region Debugging
				PathUtil.expandedNeighborNode++;
				#endregion

				// Step cost is the straight-line distance to the jump point, with terrain weights
				// ignored. For example, the 45-degree segment (2,3) to (5,6) adds sqrt(18), about
				// 4.24.
				float tentativeGScore = Mathf.Sqrt(Mathf.Pow(neighborCell.x - currentCell.x, 2)
					+ Mathf.Pow(neighborCell.y - currentCell.y, 2)) + PathUtil.GetGScore(currentCell.x, currentCell.y);

				// Unreached cells hold ImpassableCost. A jump point listed twice in one expansion
				// gets the same tentative value both times, and the strict comparison ignores the
				// second copy.
				if (tentativeGScore < PathUtil.GetGScore(neighborCell.x, neighborCell.y))
				{
					PathUtil.SetGScore(neighborCell.x, neighborCell.y, tentativeGScore);
					PathUtil.SetParent(neighborCell.x, neighborCell.y, currentCell);

					if (!PathUtil.IsOpen(neighborCell.x, neighborCell.y))
					{
						// The heuristic is the Euclidean distance weighted by the w taken by FindPath.
						PathUtil.fScore.Enqueue(neighborCell, tentativeGScore + PathUtil.HursticDistance(neighborCell, targetCell, w));
						PathUtil.SetOpen(neighborCell.x, neighborCell.y, true);
					}
					else
					{	//It is inside the queue so we Update its priority
						PathUtil.fScore.UpdatePriority(neighborCell, tentativeGScore + PathUtil.HursticDistance(neighborCell, targetCell, w));
					}
				}
			}
			#region Debugging
			PathUtil.ExpandWatch.Stop();
			#endregion
		}

		PathUtil.totalWatch.Stop();
		PathUtil.result = (false, 0, null);

	}

	private static List<GridCell> IdentifySuccessor(GridCell cell)
	{
		successors.Clear();

		GridCell parent = null;
		if (PathUtil.GetParent(cell.x, cell.y) != null)
		{
			parent = PathUtil.GetParent(cell.x, cell.y);
		}

		List<GridCell> neighbors = GetPrunedNeighbor(parent, cell);
		foreach (var neighborCell in neighbors)
		{
			// Neighbours are adjacent, so dx and dy are each -1, 0 or 1, and they choose between
			// the straight table lookup and the diagonal walk.
			int dx = neighborCell.x - cell.x;
			int dy = neighborCell.y - cell.y;

			if (dx == 0 || dy == 0)
				jumpNode = GetStraightJP(neighborCell, dx, dy);
			else
			{
				PathUtil.ScanWatch.Start();
				jumpNode = JumpDiagonal(neighborCell, dx, dy);
				PathUtil.ScanWatch.Stop();
			}


			// if exist, add to successors
			if (jumpNode != null && !PathUtil.IsClose(jumpNode.x, jumpNode.y))
			{
				successors.Add(jumpNode);
			}

			// Both jump helpers return the target itself when handed it, so it has just been added
			// and the remaining neighbours are not scanned.
			if (targetCell.IsEquals(neighborCell))
			{
				return successors;
			}
		}

		return successors;
	}

	/// <summary>
	/// Walks diagonally one cell per recursive call and returns the first cell that is the target,
	/// has a forced neighbour, or starts a straight run that reaches a stop other than a wall. It
	/// returns null on entering a closed cell or when the next diagonal cell is blocked. Cells at
	/// x±1 and y±1 are read without bounds checks, so the walk must stay off the array's outer
	/// edge.
	/// </summary>
	private static GridCell JumpDiagonal(GridCell neighborCell, int dx, int dy)
	{
		if (PathUtil.IsClose(neighborCell.x, neighborCell.y))
			return null;

		#region Debugging
		PathUtil.scanedNodeDiagonal++;
		#endregion

		if (targetCell.IsEquals(neighborCell))
			return neighborCell;



		// Forced neighbours: moving (+1,+1) at (5,5), LPRCore holds when (4,6) is open but (4,5)
		// is blocked, and RPRCore holds when (6,4) is open but (5,4) is blocked.
		bool LPRCore = gridMap.gridArrayXY[neighborCell.x - dx][neighborCell.y + dy].weight != GridCell.MaxValue
					&& gridMap.gridArrayXY[neighborCell.x - dx][neighborCell.y].weight == GridCell.MaxValue;
		bool RPRCore = gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y - dy].weight != GridCell.MaxValue
					&& gridMap.gridArrayXY[neighborCell.x][neighborCell.y - dy].weight == GridCell.MaxValue;

		if (LPRCore || RPRCore)
			return neighborCell;

		// A straight run from the next cell that returns a non-null stop makes this diagonal cell
		// a jump point too. GetStraightJP gives null when the run ends at a wall.
		bool horizontalScanSuccess = IsWalkable(gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y]) &&
									GetStraightJP(gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y], dx, 0) != null;
		bool verticalScanSuccess = IsWalkable(gridMap.gridArrayXY[neighborCell.x][neighborCell.y + dy]) &&
									GetStraightJP(gridMap.gridArrayXY[neighborCell.x][neighborCell.y + dy], 0, dy) != null;

		if (horizontalScanSuccess || verticalScanSuccess)
			return neighborCell;

		if (gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y + dy].weight == GridCell.MaxValue)
			return null;

		return JumpDiagonal(gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y + dy], dx, dy);
	}

	private static bool IsWalkable(GridCell cell)
	{
		if (cell.weight != GridCell.MaxValue)
			return true;

		return false;
	}

	static List<GridCell> neighbors = new List<GridCell>(4);
	/// <summary>
	/// Picks the neighbours worth scanning, given the direction of travel from parentCell. The
	/// parent can be a jump point several cells away, so the offset is reduced to its sign. The
	/// returned list is shared and is cleared by the next call.
	/// </summary>
	public static List<GridCell> GetPrunedNeighbor(GridCell parentCell, GridCell cell)
	{
		neighbors.Clear();
		// for first time
		if (parentCell == null)
		{
			if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y]))
				neighbors.Add(gridMap.gridArrayXY[cell.x + 1][cell.y]);
			if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y]))
				neighbors.Add(gridMap.gridArrayXY[cell.x - 1][cell.y]);
			if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + 1]))
				neighbors.Add(gridMap.gridArrayXY[cell.x][cell.y + 1]);
			if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y - 1]))
				neighbors.Add(gridMap.gridArrayXY[cell.x][cell.y - 1]);

			if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y + 1]))
				neighbors.Add(gridMap.gridArrayXY[cell.x + 1][cell.y + 1]);
			if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y - 1]))
				neighbors.Add(gridMap.gridArrayXY[cell.x - 1][cell.y - 1]);
			if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y - 1]))
				neighbors.Add(gridMap.gridArrayXY[cell.x + 1][cell.y - 1]);
			if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y + 1]))
				neighbors.Add(gridMap.gridArrayXY[cell.x - 1][cell.y + 1]);
		}
		else
		{
			// Example: parent (2,2) and cell (7,2) give dx = 5, then 1, and dy = 0, so the
			// horizontal branch runs.
			int dx = cell.x - parentCell.x;
			if (dx != 0) dx /= Math.Abs(dx);
			int dy = cell.y - parentCell.y;
			if (dy != 0) dy /= Math.Abs(dy);

			if (dx != 0 && dy != 0)
			{
				if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y + dy]))
					neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y + dy]);

				if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y]))
					neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y]);

				if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + dy]))
					neighbors.Add(gridMap.gridArrayXY[cell.x][cell.y + dy]);

				// For example, moving (+1,+1) at (5,5) adds (6,4) only when (5,4) is blocked.
				if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y - dy])
					&& !IsWalkable(gridMap.gridArrayXY[cell.x][cell.y - dy]))
					neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y - dy]);

				if (IsWalkable(gridMap.gridArrayXY[cell.x - dx][cell.y + dy])
					&& !IsWalkable(gridMap.gridArrayXY[cell.x - dx][cell.y]))
					neighbors.Add(gridMap.gridArrayXY[cell.x - dx][cell.y + dy]);
			}
			else if (dx == 0)
			{
				if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + dy]))
					neighbors.Add(gridMap.gridArrayXY[cell.x][cell.y + dy]);
				if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y + dy]) &&
					                                !IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y]))
					neighbors.Add(gridMap.gridArrayXY[cell.x + 1][cell.y + dy]);
				if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y + dy]) &&
					                                !IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y]))
					neighbors.Add(gridMap.gridArrayXY[cell.x - 1][cell.y + dy]);
			}
			else
			{
				if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y]))
					neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y]);
				if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y + 1]) &&
												!IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + 1]))
					neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y + 1]);
				if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y - 1]) &&
													!IsWalkable(gridMap.gridArrayXY[cell.x][cell.y - 1]))
					neighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y - 1]);
			}

		}

		return neighbors;
	}

	/// <summary>
	/// Replaces a straight scan with one table lookup, then lets the target win when it lies on the
	/// run before the stored stop. Going right from (3,4) with stored stop (9,4), a target at (6,4)
	/// is returned instead. A target at (12,4) is ignored because the stored stop comes first.
	/// </summary>
	private static GridCell GetStraightJP(GridCell cell, int dx, int dy)
	{
		PathUtil.StraightScanWatch.Start();
		PathUtil.scanedNodeStraight++;

		GridCell storedCell;

		if (dx == -1) // go left
		{
			storedCell = jp[cell.x][cell.y][(int)Direction.W];
			if (targetCell.y == cell.y && targetCell.x <= cell.x)
			{

				if (storedCell == null || targetCell.x > storedCell.x)
					storedCell = targetCell;
			}
		}
		else if (dx == 1) // go right
		{
			storedCell = jp[cell.x][cell.y][(int)Direction.E];
			if (targetCell.y == cell.y && targetCell.x >= cell.x)
			{
				if (storedCell == null || targetCell.x < storedCell.x)
					storedCell = targetCell;
			}
		}
		else if (dy == -1) // go down
		{
			storedCell = jp[cell.x][cell.y][(int)Direction.N];
			if (targetCell.x == cell.x && targetCell.y <= cell.y)
			{
				if (storedCell == null || targetCell.y > storedCell.y)
					storedCell = targetCell;
			}
		}
		else // go up
		{
			storedCell = jp[cell.x][cell.y][(int)Direction.S];
			if (targetCell.x == cell.x && targetCell.y >= cell.y)
			{
				if (storedCell == null || targetCell.y < storedCell.y)
					storedCell = targetCell;
			}
		}

		PathUtil.StraightScanWatch.Stop();

		// A blocked stop means the run ends at a wall with no jump point, so this direction yields
		// nothing.
		if (storedCell != null && storedCell.weight == GridCell.MaxValue)
			return null;

		return storedCell;
	}

	/// <summary>
	/// PathUtil.width and height must already match gridArrayXY, since they size the table and
	/// bound the loops. Every row and column must reach a blocked cell before the array edge for
	/// JumpStraight to stop.
	/// </summary>
	public static void PreProcessGrid(IGridMap map)
	{
		gridMap = map as GridMap;

		jp = new GridCell[PathUtil.width][][];
		for (int i = 0; i < PathUtil.width; i++)
		{
			jp[i] = new GridCell[PathUtil.height][];
			for (int j = 0; j < PathUtil.height; j++)
			{
				jp[i][j] = new GridCell[4];
			}
		}

		// right
		for (int i = 0; i < PathUtil.height; i++)
		{
			// Each JumpStraight result is written into the E entry of every cell from j through
			// the result itself. j-- then undoes the loop's overshoot so scanning resumes just
			// past the result. Example: walkable cells 1 to 8, a jump point at 4 and a wall at 9
			// give cells 1 to 4 the stop (4) and cells 5 to 9 the wall (9).
			for (int j = 0; j < PathUtil.width; j++)
			{
				if (gridMap.gridArrayXY[j][i].weight != GridCell.MaxValue)
				{
					GridCell jumpPoint = JumpStraight(gridMap.gridArrayXY[j][i], 1, 0);
					if (jumpPoint == null) break;
					for (; j <= jumpPoint.x; j++)
					{
						jp[j][i][(int)Direction.E] = jumpPoint;
					}
					j--;
				}
			}
		}


		// left
		for (int i = 0; i < PathUtil.height; i++)
		{
			for (int j = PathUtil.width - 1; j >= 0; j--)
			{
				if (gridMap.gridArrayXY[j][i].weight != GridCell.MaxValue)
				{
					GridCell jumpPoint = JumpStraight(gridMap.gridArrayXY[j][i], -1, 0);
					if (jumpPoint == null) break;
					for (; j >= jumpPoint.x; j--)
					{
						jp[j][i][(int)Direction.W] = jumpPoint;
					}

					j++;
				}
			}
		}


		// down to top
		for (int i = 0; i < PathUtil.width; i++)
		{
			for (int j = 0; j < PathUtil.height; j++)
			{
				if (gridMap.gridArrayXY[i][j].weight != GridCell.MaxValue)
				{
					GridCell jumpPoint = JumpStraight(gridMap.gridArrayXY[i][j], 0, 1);
					if (jumpPoint == null) break;
					for (; j <= jumpPoint.y; j++)
					{
						jp[i][j][(int)Direction.S] = jumpPoint;
					}
					j--;
				}
			}
		}


		// up to down
		for (int i = 0; i < PathUtil.width; i++)
		{
			for (int j = PathUtil.height - 1; j >= 0; j--)
			{
				if (gridMap.gridArrayXY[i][j].weight != GridCell.MaxValue)
				{
					GridCell jumpPoint = JumpStraight(gridMap.gridArrayXY[i][j], 0, -1);
					if (jumpPoint == null) break;
					for (; j >= jumpPoint.y; j--)
					{
						jp[i][j][(int)Direction.N] = jumpPoint;
					}

					j++;
				}
			}
		}
	}

	/// <summary>
	/// Walks one cell per recursive call and returns the first cell with a forced neighbour, or
	/// else the blocked cell ahead. It never returns null; GetStraightJP later treats a blocked
	/// result as no jump point.
	/// </summary>
	private static GridCell JumpStraight(GridCell cell, int dx, int dy)
	{
		if (dx != 0)
		{
			bool UPRCore = gridMap.gridArrayXY[cell.x + dx][cell.y + 1].weight != GridCell.MaxValue
							&& gridMap.gridArrayXY[cell.x][cell.y + 1].weight == GridCell.MaxValue;
			bool BPRCore = gridMap.gridArrayXY[cell.x + dx][cell.y - 1].weight != GridCell.MaxValue
							&& gridMap.gridArrayXY[cell.x][cell.y - 1].weight == GridCell.MaxValue;

			if (UPRCore || BPRCore)
				return cell;
		}
		else
		{
			bool RPRCore = gridMap.gridArrayXY[cell.x + 1][cell.y + dy].weight != GridCell.MaxValue
				&& gridMap.gridArrayXY[cell.x + 1][cell.y].weight == GridCell.MaxValue;

			bool LPRCore = gridMap.gridArrayXY[cell.x - 1][cell.y + dy].weight != GridCell.MaxValue
				&& gridMap.gridArrayXY[cell.x - 1][cell.y].weight == GridCell.MaxValue;

			if (RPRCore || LPRCore)
				return cell;
		}

		if (!IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y + dy]))
			return gridMap.gridArrayXY[cell.x + dx][cell.y + dy];

		return JumpStraight(gridMap.gridArrayXY[cell.x + dx][cell.y + dy], dx, dy);
	}
}
