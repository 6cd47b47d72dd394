/*
 * Runs a weighted jump point search over a grid as a Unity coroutine and stores the outcome in
 * PathUtil.result as (found, path weight, cell path). FindPath runs an A*-style loop over
 * PathUtil's open queue and its g-score, parent, open and closed tables. For each dequeued node,
 * IdentifySuccessor takes the neighbors GetPrunedNeighbor keeps and has JumpStraight or
 * JumpDiagonal scan from each one to a jump point, the target or a dead end. Cells of weight
 * GridCell.MaxValue are blocked. Grid, start, target and weight sit in static fields set by
 * FindPath, so only one search can run at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

public class WJPS
{
	/// <summary>
	/// Set by FindPath from its IGridMap argument; every helper reads cells through
	/// gridArrayXY[x][y] with ±1 offsets and no bounds checks, so every cell reached must have all
	/// eight neighbors inside the array.
	/// </summary>
	private static GridMap gridMap;
	private static GridCell startCell = null;
	private static GridCell targetCell = null;
	/// <summary>
	/// Weight handed to PathUtil.HursticDistance for every priority; the initializer is replaced by
	/// FindPath's weight argument on each call.
	/// </summary>
	private static float w = 2f;
	/// <summary>
	/// Holds the latest jump result inside IdentifySuccessor; a new one is built for every pruned
	/// neighbor.
	/// </summary>
	private static StoredJumpNode jumpNode;
	

	/// <summary>
	/// Counts IdentifySuccessor calls in the current search; FindPath resets it to 0.
	/// </summary>
	private static int debugIndex = 0;
	/// <summary>
	/// Accumulates time spent in GetPrunedNeighbor during one search; FindPath resets it and every
	/// return path of GetPrunedNeighbor stops it.
	/// </summary>
	private static Stopwatch myWatch = new Stopwatch();

	/// <summary>
	/// Each loop iteration expands one node. When PathUtil.StepDelay is nonzero the coroutine
	/// yields before the expansion, so the search can be watched step by step. The caller must
	/// drive the enumerator until it ends and only then read PathUtil.result.
	/// </summary>
	public static IEnumerator FindPath(IGridMap GridMap, (int x, int y) start, (int x, int y) target, bool diagonalMoveAlowed = false, float weight= 2)
	{
		debugIndex = 0;
		myWatch.Reset();


		w = weight;

		// Hard cast: an IGridMap that is not a GridMap throws InvalidCastException here.
		gridMap = (GridMap)GridMap;

		// Start and target index gridArrayXY directly, so both must lie inside the grid. The start
		// gets g = 0, so its queue priority is the heuristic alone.
		startCell = gridMap.gridArrayXY[start.x][start.y];
		targetCell = gridMap.gridArrayXY[target.x][target.y];
		PathUtil.SetGScore(startCell.x, startCell.y, 0);
		PathUtil.fScore.Enqueue(startCell, PathUtil.HursticDistance(startCell, targetCell, w));
		// The open flag mirrors membership in fScore; the relaxation below uses it to choose
		// between Enqueue and UpdatePriority.
		PathUtil.SetOpen(startCell.x, startCell.y, true);

		// The queue empties only after every reachable jump point has been closed; the loop then
		// falls through to the failed result.
		while (PathUtil.fScore.Count != 0)
		{
			// totalWatch is paused for the step delay and restarted after it, so waiting time does
			// not count toward the search total.
			PathUtil.totalWatch.Stop();
			if (PathUtil.fScore.Count > PathUtil.maxOpenListLength)
				PathUtil.maxOpenListLength = PathUtil.fScore.Count;

			if (PathUtil.StepDelay != 0)
			{
				PathUtil.StepDone();

				// StepDelay -1 means manual stepping: yield manualDelayChecker until Go2NextStep
				// is set, then clear the flag so the next iteration waits again. Any other nonzero
				// value yields stepDelayWait once.
				if (PathUtil.StepDelay == -1)
				{
					while (!PathUtil.Go2NextStep)
						yield return PathUtil.manualDelayChecker;

					// Checked again after the wait; the flag is cleared only if StepDelay is still
					// -1 at that point.
					if (PathUtil.StepDelay == -1f)
						PathUtil.Go2NextStep = false;
				}
				else yield return PathUtil.stepDelayWait;
			}


			PathUtil.totalWatch.Start();
			PathUtil.ExpandWatch.Start();
			// The target is tested when it is dequeued, not when it is first reached, so a cheaper
			// route found in the meantime can still replace the first one.
			var node = PathUtil.fScore.Dequeue();
			PathUtil.SetOpen(node.x, node.y, false);
			PathUtil.expandedNode++;
			if (node.IsEquals(targetCell))
			{
				PathUtil.totalWatch.Stop();
				UnityEngine.Debug.Log(PathUtil.distNumber);
				UnityEngine.Debug.Log(PathUtil.distNumberAll);

				// ReconstructPath walks back from the target along the parents set during
				// relaxation below.
				var (weightOfPath, cellPath) = PathUtil.ReconstructPath(node, gridMap);
				PathUtil.result = (true, weightOfPath, cellPath);
				yield break;
			}



			// IdentifySuccessor drops closed cells, so this node is never relaxed again in this
			// search.
			PathUtil.SetClose(node.x, node.y);
			// ExpandWatch is paused around IdentifySuccessor; the jump scans inside it are timed
			// by ScanWatch instead.
			PathUtil.ExpandWatch.Stop();
			var successors = IdentifySuccessor(node);
			PathUtil.ExpandWatch.Start();

			foreach (var successor in successors){
				PathUtil.expandedNeighborNode++;
				// successor.distance is the summed cell weight along the jump, already scaled by
				// 1.41421 for diagonal jumps.
				float tentativeGScore = PathUtil.GetGScore(node.x, node.y) + successor.distance;
				// This relaxation needs GetGScore to report a value above any real path cost for
				// cells not yet reached; otherwise new cells would never be added.
				if (tentativeGScore < PathUtil.GetGScore(successor.cell.x, successor.cell.y))
				{
					PathUtil.SetGScore(successor.cell.x, successor.cell.y, tentativeGScore);
					PathUtil.SetParent(successor.cell.x, successor.cell.y, node);
					// A cell already in the queue has its priority changed in place. Any other
					// cell is inserted with priority g + heuristic.
					if (!PathUtil.IsOpen(successor.cell.x, successor.cell.y))
					{
						PathUtil.fScore.Enqueue(successor.cell, tentativeGScore + PathUtil.HursticDistance(successor.cell, targetCell, w));
						PathUtil.SetOpen(successor.cell.x, successor.cell.y, true);

					}
					else
					{
						PathUtil.fScore.UpdatePriority(successor.cell, tentativeGScore + PathUtil.HursticDistance(successor.cell, targetCell, w));
					}
				}

			}
			PathUtil.ExpandWatch.Stop();
		}

		// No path was found: the weight is 0 and the path is null.
		PathUtil.result = (false, 0, null);
		yield break;



	}

	/// <summary>
	/// A single list shared by every IdentifySuccessor call and cleared at the start of each one;
	/// FindPath must finish iterating it before the next expansion.
	/// </summary>
	static List<StoredJumpNode> successors = new List<StoredJumpNode>();
	//return neighborNodes which wanted to be compared later
	private static List<StoredJumpNode> IdentifySuccessor(GridCell cell)
	{
		// Turns one expanded cell into its successors. It takes the neighbors GetPrunedNeighbor
		// keeps given the cell's parent and jumps from each one along its own direction. It
		// returns the jump points that are not yet closed, each with the weight summed along the
		// way.
		successors.Clear();
		debugIndex++;
		GridCell parentCell = null;
		if (PathUtil.GetParent(cell.x, cell.y) != null)
			parentCell = PathUtil.GetParent(cell.x, cell.y);


		// The start cell has no parent, so the direction is only a placeholder:
		// GetPrunedNeighbor's null-parent branch ignores dx and dy and returns all eight walkable
		// neighbors.
		var dxdy = parentCell == null ? (-2, 0) : PathUtil.GetDxDy(parentCell, cell);


		// With a parent, the cell at cell − (dx, dy) is passed in its place, so pruning is judged
		// against the adjacent cell one step back.
		var prunedNeighbors = GetPrunedNeighbor(parentCell == null ? null : gridMap.gridArrayXY[cell.x - dxdy.Item1][cell.y - dxdy.Item2], cell, dxdy.Item1, dxdy.Item2);
		foreach (var node in prunedNeighbors)
		{
			// Offset from the cell to the pruned neighbor: a zero component means a straight step,
			// otherwise the step is diagonal.
			var newDX = node.x - cell.x;
			var newDY = node.y - cell.y;
			PathUtil.ScanWatch.Start();
			if (newDX == 0 || newDY == 0)
			{
				// The distance is the sum of the weights of every cell stepped onto, up to and
				// including the jump cell, not counting the cell itself; for example, steps over
				// weights 1, 1 and 2 give 4.
				var result = JumpStraight(cell, node, newDX, newDY);
				jumpNode = new StoredJumpNode(result.jumpCell, result.distance);

			}
			else
			{
				var result = JumpDiagonal(cell, node, newDX, newDY);
				// JumpDiagonal returns a plain weight sum; multiplying by 1.41421 (√2) makes it a
				// diagonal cost, so two weight-1 cells give 2 × 1.41421 ≈ 2.83.
				jumpNode = new StoredJumpNode(result.jumpCell, result.distance * 1.41421f);
			}

			PathUtil.ScanWatch.Stop();


			// A null jump cell means the scan ran into a wall. Jump points that are already closed
			// are also dropped.
			if (jumpNode != null && jumpNode.cell != null && !PathUtil.IsClose(jumpNode.cell.x, jumpNode.cell.y))
			{
				successors.Add(jumpNode);
			}


			
			// When the target itself is a neighbor, its jump result is the target, which is
			// already in the list, so the remaining neighbors are skipped.
			if (targetCell.IsEquals(node))
				return successors;
			
		}
		
		return successors;
	}

	/// <summary>
	/// Scans diagonally from currentCell through neighborCell, one cell per recursive call. It
	/// returns the first jump point with the summed weights of the cells entered, or (null, 0) when
	/// the next diagonal cell is blocked. checkAll chooses between the full eight-neighbor
	/// uniformity test and the cheaper test of only the cells newly in view after a diagonal step.
	/// </summary>
	private static (GridCell jumpCell, float distance) JumpDiagonal(GridCell currentCell, GridCell neighborCell, int dx, int dy, bool checkAll = true)
	{

		PathUtil.scanedNodeDiagonal++;
		// Reaching the target always ends the scan, whatever the surrounding weights.
		if (targetCell.IsEquals(neighborCell))
			return (neighborCell, neighborCell.weight);

		// In a uniform area, where every walkable neighbor shares this cell's weight, plain JPS
		// rules apply; otherwise weighted pruning decides.
		var newNeighborHasSameWeight = checkAll ? AllNeighborHasSameWeight(neighborCell) : AllNewDiagonalNeighborHasSameWeight(neighborCell, dx, dy) ;
		if (newNeighborHasSameWeight)
		{
			//forced neighbor of diagonal
			PathUtil.scanedNodeUniform++;
			PathUtil.weigtedWatch.Stop();
			PathUtil.uniformWatch.Start();
			// Plain diagonal forced neighbor: a back-diagonal cell is open while the orthogonal
			// cell between it and the path is blocked.
			if (
			((gridMap.gridArrayXY[neighborCell.x - dx][neighborCell.y + dy].weight != GridCell.MaxValue && gridMap.gridArrayXY[neighborCell.x - dx][neighborCell.y].weight == GridCell.MaxValue)) ||
			((gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y - dy].weight != GridCell.MaxValue && gridMap.gridArrayXY[neighborCell.x][neighborCell.y - dy].weight == GridCell.MaxValue)))
			{
				PathUtil.uniformWatch.Stop();
				return (neighborCell, neighborCell.weight);
			}
			else
			if (IsWalkable(gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y]) && JumpStraight(neighborCell, gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y], dx, 0).jumpCell != null)
			{
				// A diagonal cell is also a jump point when a straight scan along dx from it finds
				// a jump point.
				PathUtil.uniformWatch.Stop();
				return (neighborCell, neighborCell.weight);
			}
			else
			if (IsWalkable(gridMap.gridArrayXY[neighborCell.x][neighborCell.y + dy]) && JumpStraight(neighborCell, gridMap.gridArrayXY[neighborCell.x][neighborCell.y + dy], 0, dy).jumpCell != null)
			{
				// The same rule applies to the straight scan along dy.
				PathUtil.uniformWatch.Stop();
				return (neighborCell, neighborCell.weight);
			}

		}
		else
		{
			PathUtil.scanedNodeWeighted++;
			PathUtil.uniformWatch.Stop();
			PathUtil.weigtedWatch.Start();
			// Pruning is judged against currentCell, the previous cell on the diagonal.
			var prunedNeighbor = GetPrunedNeighbor(currentCell, neighborCell, dx, dy);
			//for non uniform path , we use JPS+ 

			//if any of pruned neighbors aren't in the same x or y , it means uniformity of weight was broken causing we need to add it to the path
			for (int i = 0; i < prunedNeighbor.Count; i++)
			{
				// The only neighbors of neighborCell that share a row or column with currentCell
				// are its back-diagonals, (x−dx, y+dy) and (x+dx, y−dy). Keeping either one makes
				// neighborCell a jump point.
				if (prunedNeighbor[i].x == currentCell.x || prunedNeighbor[i].y == currentCell.y)
				{
					PathUtil.weigtedWatch.Stop();

					return (neighborCell, neighborCell.weight);
				}
			}

			// Otherwise neighborCell is a jump point only if a kept orthogonal neighbor leads, by
			// straight scan, to a jump point.
			if ((prunedNeighbor.Contains(gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y])
			&& JumpStraight(neighborCell, gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y], dx, 0).jumpCell != null) ||
				(prunedNeighbor.Contains(gridMap.gridArrayXY[neighborCell.x][neighborCell.y + dy])
			&& JumpStraight(neighborCell, gridMap.gridArrayXY[neighborCell.x][neighborCell.y + dy], 0, dy).jumpCell != null))
			{
				PathUtil.weigtedWatch.Stop();
				return (neighborCell, neighborCell.weight);
			}
		}


		


		// The next diagonal cell is blocked, so this direction is a dead end.
		if (gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y + dy].weight == GridCell.MaxValue)
			return (null, 0);

		//we didn't find anything , continue to jumpt
		var finalResult = JumpDiagonal(neighborCell, gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y + dy], dx, dy, !newNeighborHasSameWeight);

		// The recursion passes !newNeighborHasSameWeight as checkAll: after a uniform cell only
		// the five new cells are tested, and after a weighted cell all eight are. Each level adds
		// its own cell's weight, so cells of weights 1, 1 and 3 give 5.
		return (finalResult.Item1, finalResult.Item2 + neighborCell.weight);
	}

	//All neighbor has same weight as cell except blocked ones
	private static bool AllNeighborHasSameWeight(GridCell cell)
	{
		// Uses exact float equality. A cell whose neighbors are all blocked also returns true.
		if (gridMap.gridArrayXY[cell.x + 1][cell.y + 1].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x + 1][cell.y + 1].weight != cell.weight) return false;
		if (gridMap.gridArrayXY[cell.x - 1][cell.y + 1].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x - 1][cell.y + 1].weight != cell.weight) return false;
		if (gridMap.gridArrayXY[cell.x - 1][cell.y - 1].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x - 1][cell.y - 1].weight != cell.weight) return false;
		if (gridMap.gridArrayXY[cell.x + 1][cell.y - 1].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x + 1][cell.y - 1].weight != cell.weight) return false;
		if (gridMap.gridArrayXY[cell.x + 1][cell.y].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x + 1][cell.y].weight != cell.weight) return false;
		if (gridMap.gridArrayXY[cell.x][cell.y + 1].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x][cell.y + 1].weight != cell.weight) return false;
		if (gridMap.gridArrayXY[cell.x - 1][cell.y].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x - 1][cell.y].weight != cell.weight) return false;
		if (gridMap.gridArrayXY[cell.x][cell.y - 1].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x][cell.y - 1].weight != cell.weight) return false;
		return true;
	}
	

	private static bool AllNewDiagonalNeighborHasSameWeight(GridCell cell, int dx, int dy)
	{
		// Compares only the five cells that come into view one diagonal step ahead: the forward
		// diagonal, both forward orthogonals and the two side diagonals. Blocked cells are
		// skipped.
		if (gridMap.gridArrayXY[cell.x + dx][cell.y + dy].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x + dx][cell.y + dy].weight != cell.weight) return false;
		if (gridMap.gridArrayXY[cell.x + dx][cell.y].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x + dx][cell.y].weight != cell.weight) return false;
		if (gridMap.gridArrayXY[cell.x][cell.y + dy].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x][cell.y + dy].weight != cell.weight) return false;
		if (gridMap.gridArrayXY[cell.x - dx][cell.y + dy].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x - dx][cell.y + dy].weight != cell.weight) return false;
		if (gridMap.gridArrayXY[cell.x + dx][cell.y - dy].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x + dx][cell.y - dy].weight != cell.weight) return false;
		return true;
	}

	/// <summary>
	/// Returns the neighbors of the cell worth exploring when it is entered from parentCell in
	/// direction (dx, dy). A neighbor is kept only if the route parent → cell → neighbor costs no
	/// more than the routes from the parent that reach it without the cell, priced by dist and
	/// BestPath. Diagonal arrivals keep ties (&lt;=) and straight arrivals drop them (&lt;). A null
	/// parent returns every walkable neighbor.
	/// </summary>
	public static List<GridCell> GetPrunedNeighbor(GridCell parentCell, GridCell cell, int dx, int dy)
	{
		myWatch.Start();
		if (parentCell == null)
		{
			List<GridCell> ret = new List<GridCell>(8);
			
			if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y]))
				ret.Add(gridMap.gridArrayXY[cell.x + 1][cell.y]);
			if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y]))
				ret.Add(gridMap.gridArrayXY[cell.x - 1][cell.y]);

			if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + 1]))
				ret.Add(gridMap.gridArrayXY[cell.x][cell.y + 1]);
			if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y - 1]))
				ret.Add(gridMap.gridArrayXY[cell.x][cell.y - 1]);

			if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y + 1]))
				ret.Add(gridMap.gridArrayXY[cell.x + 1][cell.y + 1]);
			if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y - 1]))
				ret.Add(gridMap.gridArrayXY[cell.x - 1][cell.y - 1]);

			if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y - 1]))
				ret.Add(gridMap.gridArrayXY[cell.x + 1][cell.y - 1]);
			if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y + 1]))
				ret.Add(gridMap.gridArrayXY[cell.x - 1][cell.y + 1]);
			myWatch.Stop();
			return ret;
		}


		if (dx != 0 && dy != 0)
		{
			List<GridCell> ret = new List<GridCell>(3);

			// Cheapest costs between pairs of diagonally adjacent cells around the cell: b1 from
			// (x−dx, y) to (x, y+dy), b2 from (x, y−dy) to (x+dx, y), and b3 from (x, y+dy) to
			// (x+dx, y).
			var b1 = BestPath(cell.x - dx, cell.y, cell.x, cell.y + dy);
			var b2 = BestPath(cell.x, cell.y - dy, cell.x + dx, cell.y);

			var b3 = BestPath(cell.x, cell.y + dy, cell.x + dx, cell.y);

			// Direct costs from the parent to the cell and to the two cells beside the parent's
			// step into the cell.
			var parentPreDistance = dist(parentCell, gridMap.gridArrayXY[cell.x - dx][cell.y]);
			float parentDistance = dist(parentCell, cell);
			var parentPostDistance = dist(parentCell, gridMap.gridArrayXY[cell.x][cell.y - dy]);
			//back bestPaths
			float neighbor5 = GridCell.MaxValue;
			float neighbor7 = GridCell.MaxValue;
			// neighbor7 prices parent → (x, y−dy) → (x+dx, y) → (x, y+dy), and neighbor5 prices
			// parent → (x−dx, y) → (x, y+dy) → (x+dx, y). Each stays MaxValue while a leg is
			// blocked.
			if (b2 != GridCell.MaxValue && b3 != GridCell.MaxValue)
			{
				neighbor7 = dist(parentCell, gridMap.gridArrayXY[cell.x][cell.y - dy]) + b2 + b3;
			}
			if (b1 != GridCell.MaxValue && b3 != GridCell.MaxValue)
			{
				neighbor5 = dist(parentCell, gridMap.gridArrayXY[cell.x - dx][cell.y]) + b1 + b3;
			}

			//post-catesians
			float prunedNeighbor4 = GridCell.MaxValue;
			// prunedNeighbor4 reaches (x, y+dy) through (x−dx, y); prunedNeighbor2 below reaches
			// (x+dx, y) through (x, y−dy).
			if (b1 != GridCell.MaxValue)
			{
				prunedNeighbor4 = dist(parentCell, gridMap.gridArrayXY[cell.x - dx][cell.y]) + b1;
			}


			float prunedNeighbor2 = GridCell.MaxValue;
			if (b2 != GridCell.MaxValue)
			{
				prunedNeighbor2 = dist(parentCell, gridMap.gridArrayXY[cell.x][cell.y - dy]) + b2;
			}


			//-----3 prunedNeighbors
			float preCatesianV;
			// The vertical neighbor is kept if going through the cell is no dearer than both
			// bypasses. With all weights 1 this gives 2.83 + 2 = 4.83, prunedNeighbor4 = 2 + 2.83
			// = 4.83 and neighbor7 = 7.66, so the tie keeps it. preCatesianV stores the best known
			// cost to it either way, for the diagonal tests below.
			if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + dy]))
			{
				float distanceToVertical = parentDistance + dist(cell, gridMap.gridArrayXY[cell.x][cell.y + dy]);
				if (distanceToVertical <= neighbor7 && distanceToVertical <= prunedNeighbor4)
				{
					preCatesianV = distanceToVertical;
					ret.Add(gridMap.gridArrayXY[cell.x][cell.y + dy]);
				}
				else preCatesianV = Math.Min(neighbor7, prunedNeighbor4);

			}
			else preCatesianV = GridCell.MaxValue;

			float postCatesianV;
			// The same test for the horizontal neighbor; postCatesianV stores its best known cost.
			if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y]))
			{
				float distanceToHorizontal = parentDistance + dist(cell, gridMap.gridArrayXY[cell.x + dx][cell.y]);
				if (distanceToHorizontal <= neighbor5 && distanceToHorizontal <= prunedNeighbor2)
				{
					postCatesianV = distanceToHorizontal;
					ret.Add(gridMap.gridArrayXY[cell.x + dx][cell.y]);
				}
				else postCatesianV = Math.Min(neighbor5, prunedNeighbor2);

			}
			else postCatesianV = GridCell.MaxValue;

			// The back-diagonal (x−dx, y+dy) is kept only if going through the cell is no dearer
			// than parent → (x−dx, y) → it, or than the vertical neighbor's best cost plus one
			// step.
			if (IsWalkable(gridMap.gridArrayXY[cell.x - dx][cell.y + dy]))
			{
				var distanceToDiagonal = parentDistance + dist(cell, gridMap.gridArrayXY[cell.x - dx][cell.y + dy]);
				//cause of float shenanigans sometimes +4096 can make number negative or same
				var viaVerticalDistanceToDiagonal = preCatesianV == GridCell.MaxValue ? GridCell.MaxValue : preCatesianV + dist(gridMap.gridArrayXY[cell.x][cell.y + dy], gridMap.gridArrayXY[cell.x - dx][cell.y + dy]);
				var viaPreDistanceToDiagonal = parentPreDistance == GridCell.MaxValue ? GridCell.MaxValue : parentPreDistance + dist(gridMap.gridArrayXY[cell.x - dx][cell.y], gridMap.gridArrayXY[cell.x - dx][cell.y + dy]);
				if (distanceToDiagonal <= viaPreDistanceToDiagonal && distanceToDiagonal <= viaVerticalDistanceToDiagonal)
					ret.Add(gridMap.gridArrayXY[cell.x - dx][cell.y + dy]);
			}

			// The mirror test for (x+dx, y−dy), via (x, y−dy) or via the horizontal neighbor's
			// best cost.
			if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y - dy]))
			{
				var distanceToDiagonal = parentDistance + dist(cell, gridMap.gridArrayXY[cell.x + dx][cell.y - dy]);
				//cause of float shenanigans sometimes +4096 can make number negative or same
				var viaHorizontalDistanceToDiagonal = postCatesianV == GridCell.MaxValue ? GridCell.MaxValue : postCatesianV + dist(gridMap.gridArrayXY[cell.x + dx][cell.y], gridMap.gridArrayXY[cell.x + dx][cell.y - dy]);
				var viaPostDistanceToDiagonal = parentPostDistance == GridCell.MaxValue ? GridCell.MaxValue : parentPostDistance + dist(gridMap.gridArrayXY[cell.x][cell.y - dy], gridMap.gridArrayXY[cell.x + dx][cell.y - dy]);

				if (distanceToDiagonal <= viaHorizontalDistanceToDiagonal && distanceToDiagonal <= viaPostDistanceToDiagonal)
					ret.Add(gridMap.gridArrayXY[cell.x + dx][cell.y - dy]);
			}

			// The forward diagonal is kept only if going through the cell beats reaching it from
			// either orthogonal neighbor's best cost.
			if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y + dy]))
			{
				var distanceToDiagonal = parentDistance + dist(cell, gridMap.gridArrayXY[cell.x + dx][cell.y + dy]);
				var viaHorizontalDistanceToDiagonal = postCatesianV == GridCell.MaxValue ? GridCell.MaxValue : postCatesianV + dist(gridMap.gridArrayXY[cell.x + dx][cell.y], gridMap.gridArrayXY[cell.x + dx][cell.y + dy]);
				var viaVerticalDistanceToDiagonal = preCatesianV == GridCell.MaxValue ? GridCell.MaxValue : preCatesianV + dist(gridMap.gridArrayXY[cell.x][cell.y + dy], gridMap.gridArrayXY[cell.x + dx][cell.y + dy]);
				if (distanceToDiagonal <= viaHorizontalDistanceToDiagonal && distanceToDiagonal <= viaVerticalDistanceToDiagonal)
					ret.Add(gridMap.gridArrayXY[cell.x + dx][cell.y + dy]);
			}
			myWatch.Stop();
			return ret;
		}
		else
		{
			List<GridCell> ret = new List<GridCell>(1);
			// The move runs along y, with the parent expected at (x, y−dy). n41, n43, n31 and n21
			// are BestPath costs between the side cells and the cells ahead of and behind the
			// cell.
			if (dx == 0)
			{
				//-----3 prunedNeighbors
				var n41 = BestPath(cell.x - 1, cell.y, cell.x, cell.y + dy);
				var n43 = BestPath(cell.x - 1, cell.y, cell.x, cell.y - dy);
				var n31 = BestPath(cell.x, cell.y - dy, cell.x + 1, cell.y);
				var n21 = BestPath(cell.x, cell.y + dy, cell.x + 1, cell.y);

				var parentDistance = dist(parentCell, cell);
				// neighbor2 is the cost of reaching the forward cell through the cell, or MaxValue
				// if that cell is blocked.
				var neighbor2 = gridMap.gridArrayXY[cell.x][cell.y + dy].weight == GridCell.MaxValue ? GridCell.MaxValue : parentDistance + dist(cell, gridMap.gridArrayXY[cell.x][cell.y + dy]);

				float prunedNeighbor4 = GridCell.MaxValue;
				float prunedNeighbor2 = GridCell.MaxValue;
				//back bestPaths
				if (n43 != GridCell.MaxValue && n41 != GridCell.MaxValue && n31 != GridCell.MaxValue && n21 != GridCell.MaxValue)
				{
					// Bypass costs that sum three BestPath legs around the cell; both stay
					// MaxValue unless all four legs are walkable.
					prunedNeighbor4 = n43 + n41 + n21;
					prunedNeighbor2 = n41 + n21 + n31;
				}


				// The side cell (x+1, y) is kept only if going through the cell is strictly
				// cheaper than stepping diagonally from the parent, going via (x+1, y−dy), or the
				// bypass. With all weights 1, the route through the cell costs 4 against a direct
				// 2.83, so the side cell is pruned.
				if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y]))
				{
					var toPlus1 = parentDistance + dist(cell, gridMap.gridArrayXY[cell.x + 1][cell.y]);
					var neighbor3Distance = gridMap.gridArrayXY[cell.x + 1][cell.y - dy].weight == GridCell.MaxValue ? GridCell.MaxValue : dist(parentCell, gridMap.gridArrayXY[cell.x + 1][cell.y - dy]) + dist(gridMap.gridArrayXY[cell.x + 1][cell.y - dy], gridMap.gridArrayXY[cell.x + 1][cell.y]);
					var basicPlus1 = dist(parentCell, gridMap.gridArrayXY[cell.x + 1][cell.y]);
					if (toPlus1 < basicPlus1 && toPlus1 < neighbor3Distance && toPlus1 < prunedNeighbor4)
						ret.Add(gridMap.gridArrayXY[cell.x + 1][cell.y]);
				}
				// The mirror test for the side cell (x−1, y).
				if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y]))
				{
					var toMines1 = parentDistance + dist(cell, gridMap.gridArrayXY[cell.x - 1][cell.y]);
					//cause of float shenanigans sometimes +4096 can make number negative or same
					var neighbor5Distance = gridMap.gridArrayXY[cell.x - 1][cell.y - dy].weight == GridCell.MaxValue ? GridCell.MaxValue : dist(parentCell, gridMap.gridArrayXY[cell.x - 1][cell.y - dy]) + dist(gridMap.gridArrayXY[cell.x - 1][cell.y - dy], gridMap.gridArrayXY[cell.x - 1][cell.y]);
					var basicMines1 = dist(parentCell, gridMap.gridArrayXY[cell.x - 1][cell.y]);
					if (toMines1 < basicMines1 && toMines1 < neighbor5Distance && toMines1 < prunedNeighbor2)
						ret.Add(gridMap.gridArrayXY[cell.x - 1][cell.y]);
				}

				float toPlus1Plusdy;
				// The forward diagonal (x+1, y+dy) is kept only if going through the cell is
				// strictly cheaper than the side route via n31, the route via the forward cell,
				// and the back bypass. toPlus1Plusdy stores the best known cost either way for the
				// forward test at the end.
				if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y + dy]))
				{
					var iMeanToPlus1Plusdy = n31 == GridCell.MaxValue ? GridCell.MaxValue : n31 + dist(gridMap.gridArrayXY[cell.x + 1][cell.y], gridMap.gridArrayXY[cell.x + 1][cell.y + dy]);
					var toPlus1Plusdy1 = parentDistance + dist(cell, gridMap.gridArrayXY[cell.x + 1][cell.y + dy]);
					//cause of float shenanigans sometimes +4096 can make number negative or same
					var neighbor2Distanceplus1d = dist(gridMap.gridArrayXY[cell.x][cell.y + dy], gridMap.gridArrayXY[cell.x + 1][cell.y + dy]);
					var neighbor2Plus1d = neighbor2 == GridCell.MaxValue || neighbor2Distanceplus1d == GridCell.MaxValue ? GridCell.MaxValue : neighbor2 + neighbor2Distanceplus1d;
					float backToPlus1Plusdy = GridCell.MaxValue;
					if (n43 != GridCell.MaxValue && n41 != GridCell.MaxValue && neighbor2Distanceplus1d != GridCell.MaxValue)
						backToPlus1Plusdy = n43 + n41 + neighbor2Distanceplus1d;

					//3 pruned neighbor catesian
					if (toPlus1Plusdy1 < iMeanToPlus1Plusdy && toPlus1Plusdy1 < neighbor2Plus1d && toPlus1Plusdy1 < backToPlus1Plusdy)
					{
						toPlus1Plusdy = toPlus1Plusdy1;
						ret.Add(gridMap.gridArrayXY[cell.x + 1][cell.y + dy]);
					}
					else toPlus1Plusdy = Math.Min(iMeanToPlus1Plusdy, Math.Min(neighbor2Plus1d, backToPlus1Plusdy));
				}
				else toPlus1Plusdy = GridCell.MaxValue;

				float toMines1Plusdy;
				// The mirror test for the forward diagonal (x−1, y+dy); toMines1Plusdy stores its
				// best known cost.
				if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y + dy]))
				{

					var mineDistanceToMines1d = n43 == GridCell.MaxValue ? GridCell.MaxValue : n43 + dist(gridMap.gridArrayXY[cell.x - 1][cell.y], gridMap.gridArrayXY[cell.x - 1][cell.y + dy]);
					var toMines1Plusdy1 = parentDistance + dist(cell, gridMap.gridArrayXY[cell.x - 1][cell.y + dy]);
					//cause of float shenanigans sometimes +4096 can make number negative or same
					var neighbor2DistanceMines1d = dist(gridMap.gridArrayXY[cell.x][cell.y + dy], gridMap.gridArrayXY[cell.x - 1][cell.y + dy]);
					var neighbor2Mines1d = neighbor2 == GridCell.MaxValue || neighbor2DistanceMines1d == GridCell.MaxValue ? GridCell.MaxValue : neighbor2 + neighbor2DistanceMines1d;
					float backToMines1Plusdy = GridCell.MaxValue;
					if (n31 != GridCell.MaxValue && n21 != GridCell.MaxValue && neighbor2DistanceMines1d != GridCell.MaxValue)
						backToMines1Plusdy = n31 + n21 + neighbor2DistanceMines1d;

					if (toMines1Plusdy1 < mineDistanceToMines1d && toMines1Plusdy1 < neighbor2Mines1d && toMines1Plusdy1 < backToMines1Plusdy)
					{
						toMines1Plusdy = toMines1Plusdy1;
						ret.Add(gridMap.gridArrayXY[cell.x - 1][cell.y + dy]);
					}
					else toMines1Plusdy = Math.Min(mineDistanceToMines1d, Math.Min(neighbor2Mines1d, backToMines1Plusdy));
				}
				else toMines1Plusdy = GridCell.MaxValue;

				// The forward cell is kept only if neighbor2 is strictly cheaper than a sideways
				// step from either forward diagonal's best cost. With all weights 1, neighbor2 = 4
				// while each diagonal's best is 4.83 + 2 = 6.83, so the forward cell is kept. The
				// diagonals' 4.83 via the cell is not below the side route's 4.83, so they are
				// pruned.
				if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + dy]))
				{
					var minePlus1d = toMines1Plusdy == GridCell.MaxValue ? GridCell.MaxValue : toMines1Plusdy + dist(gridMap.gridArrayXY[cell.x - 1][cell.y + dy], gridMap.gridArrayXY[cell.x][cell.y + dy]);
					var plus1Plus1d = toPlus1Plusdy == GridCell.MaxValue ? GridCell.MaxValue : toPlus1Plusdy + dist(gridMap.gridArrayXY[cell.x + 1][cell.y + dy], gridMap.gridArrayXY[cell.x][cell.y + dy]);
					if (neighbor2 < minePlus1d && neighbor2 < plus1Plus1d)
						ret.Add(gridMap.gridArrayXY[cell.x][cell.y + dy]);
				}

			}
			else //dy==0
			{
				//-----3 prunedNeighbors
				var n41 = BestPath(cell.x - dx, cell.y, cell.x, cell.y + 1);//(0, 1)
				var n43 = BestPath(cell.x - dx, cell.y, cell.x, cell.y - 1);//(0, -1)
				var n31 = BestPath(cell.x, cell.y - 1, cell.x + dx, cell.y);//(1, 0)
				var n21 = BestPath(cell.x, cell.y + 1, cell.x + dx, cell.y);//(1, 0)

				// The move runs along x, with the parent expected at (x−dx, y). These are the same
				// tests as the y branch with the axes swapped: side cells (x, y±1), forward
				// diagonals (x+dx, y±1) and the forward cell (x+dx, y).
				var parentDistance = dist(parentCell, cell);
				var neighbor2 = gridMap.gridArrayXY[cell.x + dx][cell.y].weight == GridCell.MaxValue ? GridCell.MaxValue : parentDistance + dist(cell, gridMap.gridArrayXY[cell.x + dx][cell.y]);
				float prunedNeighbor4 = GridCell.MaxValue;
				float prunedNeighbor2 = GridCell.MaxValue;
				if (n43 != GridCell.MaxValue && n41 != GridCell.MaxValue && n31 != GridCell.MaxValue && n21 != GridCell.MaxValue)
				{
					prunedNeighbor4 = n43 + n31 + n21;
					prunedNeighbor2 = n41 + n21 + n31;
				}

				// Side cell (x, y+1): strictly cheaper through the cell than directly from the
				// parent, via (x−dx, y+1), and the bypass.
				if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + 1]))
				{
					var toPlustd = parentDistance + dist(cell, gridMap.gridArrayXY[cell.x][cell.y + 1]);
					var neighbor3Distance = gridMap.gridArrayXY[cell.x - dx][cell.y + 1].weight == GridCell.MaxValue ? GridCell.MaxValue : dist(parentCell, gridMap.gridArrayXY[cell.x - dx][cell.y + 1]) + dist(gridMap.gridArrayXY[cell.x - dx][cell.y + 1], gridMap.gridArrayXY[cell.x][cell.y + 1]);
					var basicPlusTd = dist(parentCell, gridMap.gridArrayXY[cell.x][cell.y + 1]);
					if (toPlustd < basicPlusTd && toPlustd < neighbor3Distance && toPlustd < prunedNeighbor4)
						ret.Add(gridMap.gridArrayXY[cell.x][cell.y + 1]);
				}
				if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y - 1]))
				{

					var toMinestd = parentDistance + dist(cell, gridMap.gridArrayXY[cell.x][cell.y - 1]);
					//cause of float shenanigans sometimes +4096 can make number negative or same
					var neighbor5Distance = gridMap.gridArrayXY[cell.x - dx][cell.y - 1].weight == GridCell.MaxValue ? GridCell.MaxValue : dist(parentCell, gridMap.gridArrayXY[cell.x - dx][cell.y - 1]) + dist(gridMap.gridArrayXY[cell.x - dx][cell.y - 1], gridMap.gridArrayXY[cell.x][cell.y - 1]);
					var basicMinestd = dist(parentCell, gridMap.gridArrayXY[cell.x][cell.y - 1]);
					if (toMinestd < basicMinestd && toMinestd < neighbor5Distance && toMinestd < prunedNeighbor2)
						ret.Add(gridMap.gridArrayXY[cell.x][cell.y - 1]);
				}


				float toPlusdxPlus1;
				// Forward diagonal (x+dx, y+1); toPlusdxPlus1 stores its best known cost for the
				// forward test.
				if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y + 1]))
				{
					var iMeanToPlusdxPlus1 = n41 == GridCell.MaxValue ? GridCell.MaxValue : n41 + dist(gridMap.gridArrayXY[cell.x][cell.y + 1], gridMap.gridArrayXY[cell.x + dx][cell.y + 1]);
					var toPlusdxPlus1t1 = parentDistance + dist(cell, gridMap.gridArrayXY[cell.x + dx][cell.y + 1]);
					//cause of float shenanigans sometimes +4096 can make number negative or same
					var neighbor2Distanceplusdx1 = dist(gridMap.gridArrayXY[cell.x + dx][cell.y], gridMap.gridArrayXY[cell.x + dx][cell.y + 1]);
					var neighbor2Plusdx1 = neighbor2 == GridCell.MaxValue || neighbor2Distanceplusdx1 == GridCell.MaxValue ? GridCell.MaxValue : neighbor2 + neighbor2Distanceplusdx1;
					float backToPlusdxPlus1 = GridCell.MaxValue;
					if (n43 != GridCell.MaxValue && n31 != GridCell.MaxValue && neighbor2Distanceplusdx1 != GridCell.MaxValue)
						backToPlusdxPlus1 = n43 + n31 + neighbor2Distanceplusdx1;
					//3 pruned neighbor catesian
					if (toPlusdxPlus1t1 < iMeanToPlusdxPlus1 && toPlusdxPlus1t1 < neighbor2Plusdx1 && toPlusdxPlus1t1 < backToPlusdxPlus1)
					{
						toPlusdxPlus1 = toPlusdxPlus1t1;
						ret.Add(gridMap.gridArrayXY[cell.x + dx][cell.y + 1]);
					}
					else toPlusdxPlus1 = Math.Min(iMeanToPlusdxPlus1, Math.Min(neighbor2Plusdx1, backToPlusdxPlus1));
				}
				else toPlusdxPlus1 = GridCell.MaxValue;

				float toPlusdxMinus1;
				// Forward diagonal (x+dx, y−1); toPlusdxMinus1 stores its best known cost.
				if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y - 1]))
				{

					var minusdxDistancetodx1 = n43 == GridCell.MaxValue ? GridCell.MaxValue : n43 + dist(gridMap.gridArrayXY[cell.x][cell.y - 1], gridMap.gridArrayXY[cell.x + dx][cell.y - 1]);
					var toPlusdxMinustd1 = parentDistance + dist(cell, gridMap.gridArrayXY[cell.x + dx][cell.y - 1]);
					//cause of float shenanigans sometimes +4096 can make number negative or same
					var neighbor2Distanceplusdx1 = dist(gridMap.gridArrayXY[cell.x + dx][cell.y], gridMap.gridArrayXY[cell.x + dx][cell.y - 1]);
					var neighbor2Plusdx1 = neighbor2 == GridCell.MaxValue || neighbor2Distanceplusdx1 == GridCell.MaxValue ? GridCell.MaxValue : neighbor2 + neighbor2Distanceplusdx1;
					float backToPlusdxMinus1 = GridCell.MaxValue;
					if (n41 != GridCell.MaxValue && n21 != GridCell.MaxValue && neighbor2Distanceplusdx1 != GridCell.MaxValue)
						backToPlusdxMinus1 = n41 + n21 + neighbor2Distanceplusdx1;


					if (toPlusdxMinustd1 < minusdxDistancetodx1 && toPlusdxMinustd1 < neighbor2Plusdx1 && toPlusdxMinustd1 < backToPlusdxMinus1)
					{
						toPlusdxMinus1 = toPlusdxMinustd1;
						ret.Add(gridMap.gridArrayXY[cell.x + dx][cell.y - 1]);
					}
					else toPlusdxMinus1 = Math.Min(minusdxDistancetodx1, Math.Min(neighbor2Plusdx1, backToPlusdxMinus1));
				}
				else toPlusdxMinus1 = GridCell.MaxValue;

				// The forward cell is kept only if neighbor2 beats a sideways step from either
				// forward diagonal's best cost.
				if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y]))
				{
					var neighbor3ToDx = toPlusdxPlus1 == GridCell.MaxValue ? GridCell.MaxValue : toPlusdxPlus1 + dist(gridMap.gridArrayXY[cell.x + dx][cell.y + 1], gridMap.gridArrayXY[cell.x + dx][cell.y]);
					var neighbor5ToDx = toPlusdxMinus1 == GridCell.MaxValue ? GridCell.MaxValue : toPlusdxMinus1 + dist(gridMap.gridArrayXY[cell.x + dx][cell.y - 1], gridMap.gridArrayXY[cell.x + dx][cell.y]);
					if (neighbor2 < neighbor5ToDx && neighbor2 < neighbor3ToDx)
						ret.Add(gridMap.gridArrayXY[cell.x + dx][cell.y]);
				}
			}
			myWatch.Stop();
			return ret;
		}


	}
	/// <summary>
	/// The cost of one step is the sum of both cell weights, multiplied by 1.41421 when the cells
	/// share neither row nor column. Weights 1 and 3 give 4 straight and 5.66 diagonal. Adjacency
	/// and walkability are not checked, so a blocked cell adds GridCell.MaxValue to the sum.
	/// </summary>
	private static float dist(GridCell cell1, GridCell cell2)
	{
		if (cell1.x == cell2.x || cell1.y == cell2.y)
			return cell1.weight + cell2.weight;
		else
			return (cell1.weight + cell2.weight) * 1.41421f;
	}
	/// <summary>
	/// Cheapest link between two diagonally adjacent cells: either the direct diagonal (w1 +
	/// w2)·1.41421, or w1 + 2·wc + w2 through either corner cell, which is entered and left. With
	/// end weights 5 and 5 and a corner of 1, the diagonal costs 14.14 and the corner route 12, so
	/// the result is 12. Returns MaxValue if either end is blocked; a blocked corner is skipped.
	/// </summary>
	private static float BestPath(int x1, int y1, int x2, int y2)
	{
		if (!IsWalkable(gridMap.gridArrayXY[x1][y1]) || !IsWalkable(gridMap.gridArrayXY[x2][y2]))
			return GridCell.MaxValue;

		var cCorner = (gridMap.gridArrayXY[x1][y1].weight + gridMap.gridArrayXY[x2][y2].weight) * 1.41421f;
		var p1 = gridMap.gridArrayXY[x1][y2].weight == GridCell.MaxValue ? GridCell.MaxValue : gridMap.gridArrayXY[x1][y1].weight + gridMap.gridArrayXY[x1][y2].weight * 2 + gridMap.gridArrayXY[x2][y2].weight;
		var p2 = gridMap.gridArrayXY[x2][y1].weight == GridCell.MaxValue ? GridCell.MaxValue : gridMap.gridArrayXY[x1][y1].weight + gridMap.gridArrayXY[x2][y1].weight * 2 + gridMap.gridArrayXY[x2][y2].weight;
		if (p1 < cCorner) cCorner = p1;
		if (p2 < cCorner) cCorner = p2;
		return cCorner;
	}
	private static bool IsWalkable(GridCell cell)
	{
		// Blocked means a weight of exactly GridCell.MaxValue; every other weight is walkable.
		if (cell.weight == GridCell.MaxValue)
			return false;
		return true;
	}
	private static bool NewStraightNeighborHasSameWeight(GridCell cell, int dx, int dy)
	{
		// Incremental uniformity test after a straight step: only the three cells in the row or
		// column ahead are compared with this cell's weight, and blocked ones are ignored.
		if (dx != 0)
		{
			if (gridMap.gridArrayXY[cell.x + dx][cell.y].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x + dx][cell.y].weight != cell.weight) return false;
			if (gridMap.gridArrayXY[cell.x + dx][cell.y - 1].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x + dx][cell.y - 1].weight != cell.weight) return false;
			if (gridMap.gridArrayXY[cell.x + dx][cell.y + 1].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x + dx][cell.y + 1].weight != cell.weight) return false;
		}
		else
		{
			if (gridMap.gridArrayXY[cell.x][cell.y + dy].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x][cell.y + dy].weight != cell.weight) return false;
			if (gridMap.gridArrayXY[cell.x + 1][cell.y + dy].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x + 1][cell.y + dy].weight != cell.weight) return false;
			if (gridMap.gridArrayXY[cell.x - 1][cell.y + dy].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x - 1][cell.y + dy].weight != cell.weight) return false;
		}
		return true;
	}
	private static (GridCell jumpCell, float distance) JumpStraight(GridCell parentCell, GridCell cell, int dx, int dy, bool checkAll = true)
	{

		// Scans from parentCell through the cell in direction (dx, dy), one cell per recursive
		// call. It returns the first jump point with the summed weights of the cells entered, or
		// (null, 0) at a wall. JumpDiagonal also calls it as a probe and only checks whether
		// jumpCell is null.
		PathUtil.scanedNodeStraight++;
		PathUtil.StraightScanWatch.Start();
		if (targetCell.IsEquals(cell))
			return (cell, cell.weight);

		// checkAll chooses the full eight-neighbor test or the three-cell incremental test.
		var newNeighborHasSameWeight = checkAll ? AllNeighborHasSameWeight(cell) : NewStraightNeighborHasSameWeight(cell, dx, dy);
		if (newNeighborHasSameWeight)
		{
			PathUtil.scanedNodeUniform++;
			PathUtil.uniformWatch.Start();

			PathUtil.weigtedWatch.Stop();
			//Uniform path 
			if (dx != 0)
			{
				// Horizontal forced neighbor: a cell beside the path is blocked while the cell
				// diagonally ahead past it is open.
				if (
				((gridMap.gridArrayXY[cell.x + dx][cell.y + 1].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x][cell.y + 1].weight == GridCell.MaxValue)) ||
				((gridMap.gridArrayXY[cell.x + dx][cell.y - 1].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x][cell.y - 1].weight == GridCell.MaxValue)))
				{
					PathUtil.uniformWatch.Stop();
					PathUtil.StraightScanWatch.Stop();
					return (cell, cell.weight);
				}

			}
			else
			{

				// The same forced-neighbor rule for vertical movement, using the cells at x±1.
				if (
				((gridMap.gridArrayXY[cell.x + 1][cell.y + dy].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x + 1][cell.y].weight == GridCell.MaxValue)) ||
				((gridMap.gridArrayXY[cell.x - 1][cell.y + dy].weight != GridCell.MaxValue && gridMap.gridArrayXY[cell.x - 1][cell.y].weight == GridCell.MaxValue)))
				{
					PathUtil.uniformWatch.Stop();
					PathUtil.StraightScanWatch.Stop();
					return (cell, cell.weight);
				}

			}
		}
		else
		{
			PathUtil.scanedNodeWeighted++;
			PathUtil.uniformWatch.Stop();
			PathUtil.weigtedWatch.Start();
			// Pruning is judged against the previous cell. Several kept neighbors, or a single one
			// other than the cell straight ahead, mean the weights force a turn here, so the cell
			// is a jump point. No kept neighbor, or only the straight one, lets the scan continue.
			var prunedNeighbors = GetPrunedNeighbor(parentCell, cell, dx, dy);
			//for non uniform path , we use JPS+ 
			//if any of pruned neighbors aren't in the same x or y , it means uniformity of weight was broken causing we need to add it to the path
			if (prunedNeighbors.Count > 1)
			{
				PathUtil.weigtedWatch.Stop();
				PathUtil.StraightScanWatch.Stop();
				return (cell, cell.weight);
			}


			if (dx != 0)
			{
				var jumpAbleCell = gridMap.gridArrayXY[cell.x + dx][cell.y];
				for (int i = 0; i < prunedNeighbors.Count; i++)
				{
					if (prunedNeighbors[i] != jumpAbleCell)
					{
						PathUtil.weigtedWatch.Stop();
						PathUtil.StraightScanWatch.Stop();
						return (cell, cell.weight);
					}
				}
			}
			else
			{
				var jumpAbleCell = gridMap.gridArrayXY[cell.x][cell.y + dy];
				for (int i = 0; i < prunedNeighbors.Count; i++)
				{
					if (prunedNeighbors[i] != jumpAbleCell)
					{
						PathUtil.weigtedWatch.Stop();
						PathUtil.StraightScanWatch.Stop();
						return (cell, cell.weight);
					}
				}
			}





		}
		// The cell ahead is blocked, so the scan ends without a jump point.
		if (!IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y + dy]))
		{
			PathUtil.StraightScanWatch.Stop();
			return (null, 0);
		}



		//we didn't find anything , continue to jumpt
		var finalResult = JumpStraight(cell, gridMap.gridArrayXY[cell.x + dx][cell.y + dy], dx, dy, !newNeighborHasSameWeight);
		PathUtil.StraightScanWatch.Stop();
		// Each level adds its own cell's weight. The recursion passes !newNeighborHasSameWeight,
		// so after a uniform cell only the three newly seen cells are tested.
		return (finalResult.Item1, finalResult.Item2 + cell.weight);
	}
}
