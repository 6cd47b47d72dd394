/*
 * Runs a weighted jump-point A* search over a grid map as a Unity coroutine and stores the outcome
 * in PathUtil.result instead of returning it. FindPath takes the cheapest open cell, asks
 * IdentifySuccessor for its jump points and relaxes their g-scores. Open, closed, parent and score
 * state lives in PathUtil, and every field here is static, so searches share it and cannot
 * overlap. IdentifySuccessor prunes neighbours with GetPrunedNeighbor, which compares route costs
 * built from dist and BestPath, then scans each kept direction with JumpStraightX, JumpStraightY
 * or JumpDiagonal. Those scans step cell by cell, use plain forced-neighbour tests while nearby
 * weights are uniform, fall back to weighted pruning otherwise, and sum the weights of the cells
 * they enter.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Diagnostics;
public class WJPS2
{

	/// <summary>
	/// Map, start and target are set by FindPath and read by every helper below, so the helpers
	/// only work during a search.
	/// </summary>
	private static GridMap gridMap;
	private static GridCell startCell = null;
	private static GridCell targetCell = null;
	/// <summary>
	/// Holds the weight argument of the latest FindPath call.
	/// </summary>
	private static float w = 2.0f;

	/// <summary>
	/// Scratch node written for each direction scanned in IdentifySuccessor before it is added to
	/// successors.
	/// </summary>
	private static StoredJumpNode jumpNode;
	/// <summary>
	/// Reused list returned by IdentifySuccessor; it is cleared on every call, so a caller must
	/// finish iterating it before asking for another cell's successors, as FindPath does.
	/// </summary>
	private static List<StoredJumpNode> successors = new List<StoredJumpNode>();

	/// <summary>
	/// Accumulates time spent in GetPrunedNeighbor; it is reset at the start of each FindPath.
	/// </summary>
	static Stopwatch myWatch = new Stopwatch();


	/// <summary>
	/// The grid argument must be a GridMap because it is cast. When PathUtil.StepDelay is non-zero
	/// the coroutine yields between expansions so the search can be watched: -1 waits until
	/// Go2NextStep is set, and any other value yields stepDelayWait.
	/// </summary>
	public static System.Collections.IEnumerator FindPath(IGridMap GridMap, (int X, int Y) start, (int X, int Y) target, bool diagonalMoveAlowed = false, float weight = 2)
	{
		// Caps the loop at 100000 expansions; past that the search reports failure and logs an
		// error instead of running on.
		int infinityBreaker = 0;
        myWatch.Reset();

		w = weight;

        gridMap = (GridMap)GridMap;
        startCell = gridMap.gridArrayXY[start.X][start.Y];
		targetCell = gridMap.gridArrayXY[target.X][target.Y];


		// Seeds the open list with the start cell at g = 0 and f equal to its heuristic distance
		// to the target.
		PathUtil.SetGScore(startCell.x, startCell.y, 0);
		PathUtil.fScore.Enqueue(startCell, PathUtil.HursticDistance(startCell, targetCell));
		PathUtil.SetOpen(startCell.x, startCell.y, true);

		while (PathUtil.fScore.Count != 0)
		{
            // totalWatch is paused across the optional yield and restarted after it, so waiting
            // time is not counted.
            PathUtil.totalWatch.Stop();

            if (PathUtil.fScore.Count > PathUtil.maxOpenListLength)
				PathUtil.maxOpenListLength = PathUtil.fScore.Count;

			if (PathUtil.StepDelay != 0)
			{
				PathUtil.StepDone();

				if (PathUtil.StepDelay == -1)
				{
					while (PathUtil.Go2NextStep == false)
						yield return PathUtil.manualDelayChecker;

					// Clearing the flag consumes one step, so each Go2NextStep advances a single
					// expansion; if StepDelay changed during the wait the flag stays set.
					if (PathUtil.StepDelay == -1) PathUtil.Go2NextStep = false;
				}
				else
					yield return PathUtil.stepDelayWait;
			}


			if (++infinityBreaker > 100000)
			{
				PathUtil.result = (false, 0, null);
				UnityEngine.Debug.LogError("Infinity");
				yield break;
			}


			PathUtil.totalWatch.Start();
            PathUtil.ExpandWatch.Start();
			var cell = PathUtil.fScore.Dequeue();
			PathUtil.SetOpen(cell.x, cell.y, false);
			PathUtil.expandedNode++;

			// The goal test runs when a cell is dequeued, not when it is generated, so the target
			// is accepted only once it has the lowest f in the open list.
			if (cell.IsEquals(targetCell))
			{
                PathUtil.totalWatch.Stop();
                UnityEngine.Debug.Log(PathUtil.distNumber);
                UnityEngine.Debug.Log(PathUtil.distNumberAll);

                // ReconstructPath follows the parents stored in PathUtil; result becomes (found,
                // length, path).
                var result = PathUtil.ReconstructPath(cell, gridMap);
				PathUtil.result = (true, result.pathLength, result.path);
				yield break;
			}
			// Closing the cell makes IdentifySuccessor drop it if a later scan lands on it again.
			PathUtil.SetClose(cell.x, cell.y);

            // ExpandWatch is paused around IdentifySuccessor so jump scanning is timed separately
            // by ScanWatch.
            PathUtil.ExpandWatch.Stop();
            var successorList = IdentifySuccessor(cell);
            PathUtil.ExpandWatch.Start();
            foreach (var successor in successorList)
				{
					PathUtil.expandedNeighborNode++;
					// successor.distance is the summed weight along the whole jump, e.g. g(cell) =
					// 3 plus a jump of distance 4 gives 7.
					float tentativegScore = PathUtil.GetGScore(cell.x, cell.y) + successor.distance;

					// Only a strictly cheaper route replaces the stored g-score and parent.
					if (tentativegScore < PathUtil.GetGScore(successor.cell.x, successor.cell.y))
					{
						PathUtil.SetGScore(successor.cell.x, successor.cell.y, tentativegScore);
						PathUtil.SetParent(successor.cell.x, successor.cell.y, cell);

						// A cell not yet open is enqueued with f = g + heuristic; an open one has
						// its priority changed in place, keeping one queue entry per cell.
						if (!PathUtil.IsOpen(successor.cell.x, successor.cell.y))
						{
							PathUtil.fScore.Enqueue(gridMap.gridArrayXY[successor.cell.x][successor.cell.y], tentativegScore + PathUtil.HursticDistance(successor.cell, targetCell));
						PathUtil.SetOpen(successor.cell.x, successor.cell.y, true);
						}
						else
						{
							PathUtil.fScore.UpdatePriority(successor.cell, tentativegScore + PathUtil.HursticDistance(successor.cell, targetCell));
						}
					}
				}

            PathUtil.ExpandWatch.Stop();
        }
		// An empty open list means the target cannot be reached.
		PathUtil.result = (false, 0, null);
		yield break;
	}




	/// <summary>
	/// Returns the jump points reachable from cell in the directions GetPrunedNeighbor keeps,
	/// leaving out closed ones.
	/// </summary>
	private static List<StoredJumpNode> IdentifySuccessor(GridCell cell)
	{
		GridCell parentCell = null;
		successors.Clear();
		if (PathUtil.GetParent(cell.x, cell.y) != null)
		{
			parentCell = PathUtil.GetParent(cell.x, cell.y);
		}

		// With no parent (the start cell) GetPrunedNeighbor receives a null parent and returns
		// every walkable neighbour, so the (-2, 0) pair is then not read.
		var (dx, dy) = parentCell == null ? (-2, 0) : PathUtil.GetDxDy(parentCell, cell);

		// The parent passed here is the cell one step back along the direction of travel, not the
		// stored parent, which may lie several cells away at the start of the jump.
		var neighborsPruned = GetPrunedNeighbor(
			parentCell == null ? null : gridMap.gridArrayXY[cell.x - dx][cell.y - dy],
			cell,
			dx,
			dy
			);

		foreach (var cellPruned in neighborsPruned)
		{
			int diffX = cellPruned.x - cell.x;
			int diffY = cellPruned.y - cell.y;

			PathUtil.ScanWatch.Start();

			// The offset to the pruned neighbour picks the scan: same column scans along Y, same
			// row along X, otherwise diagonally; checkAll is true because the first scanned cell
			// has no previously checked neighbourhood.
			if (diffX == 0)
			{
				var result = JumpStraightY(cell, gridMap.gridArrayXY[cell.x][cell.y + diffY], diffY, true);
				jumpNode = new StoredJumpNode(result.cell, result.distance);
			}
			else if (diffY == 0)
			{
				var result = JumpStraightX(cell, gridMap.gridArrayXY[cell.x + diffX][cell.y], diffX, true);
				// The X jump point is looked up again in gridArrayXY by its coordinates; a null
				// cell means the scan hit a wall.
				jumpNode = new StoredJumpNode(result.cell == null ? null : gridMap.gridArrayXY[result.cell.x][result.cell.y], result.distance);
			}
			else
			{
				var result = JumpDiagonal(cell, gridMap.gridArrayXY[cell.x + diffX][cell.y + diffY], diffX, diffY, true);
				// JumpDiagonal returns plain summed weights, so the diagonal factor is applied
				// once here, e.g. two entered cells of weight 1 give 2 × 1.41421 = 2.82842.
				jumpNode = new StoredJumpNode(result.cell, result.distance * Sqrt2);
			}

            PathUtil.ScanWatch.Stop();

            // A null cell from a scan means nothing was found in that direction.
            if (jumpNode != null && jumpNode.cell != null && !PathUtil.IsClose(jumpNode.cell.x, jumpNode.cell.y))
			{
				successors.Add(jumpNode);
			}

			// Once the target is an immediate pruned neighbour, the remaining directions are not
			// scanned.
			if (targetCell.IsEquals(cellPruned))
			{
				return successors;
			}
		}
		return successors;
	}



    /// <summary>
    /// Approximation of the square root of two used to scale diagonal costs.
    /// </summary>
    const float Sqrt2 = 1.41421f;


    /// <summary>
    /// Steps diagonally from currentCell into neighborCell and returns the first jump point on that
    /// line with the summed weights of the cells entered after currentCell, or (null, 0) if a wall
    /// ends the line. Recursive calls pass !uniform, so after a uniform cell only the five newly
    /// exposed neighbours are rechecked, and after a weighted cell all eight are.
    /// </summary>
    private static (GridCell cell, float distance) JumpDiagonal(GridCell currentCell, GridCell neighborCell, int dx, int dy, bool checkAll)
	{

        PathUtil.scanedNodeDiagonal++;

		if (targetCell.IsEquals(neighborCell))
		{
			return (neighborCell, neighborCell.weight);
		}
		// A uniform neighbourhood lets the plain jump-point rules apply.
		bool uniform = checkAll ? AllNeighborHasSameWeight(neighborCell) : AllNewDiagonalNeighborHasSameWeight(neighborCell, dx, dy);
		if (uniform)
        {
            PathUtil.scanedNodeUniform++;
            PathUtil.weigtedWatch.Stop();
            PathUtil.uniformWatch.Start();

			// Uniform case: a blocked side cell behind the move with the cell beyond it open
			// creates a forced neighbour, the plain jump-point condition.
			if ((gridMap.gridArrayXY[neighborCell.x - dx][neighborCell.y + dy].weight != WALL && gridMap.gridArrayXY[neighborCell.x - dx][neighborCell.y].weight == WALL) ||
				 gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y - dy].weight != WALL && gridMap.gridArrayXY[neighborCell.x][neighborCell.y - dy].weight == WALL)
			{
				PathUtil.uniformWatch.Stop();
				return (neighborCell, neighborCell.weight);
			}
			// A diagonal cell is also a jump point if a straight scan along either of its
			// components finds one.
			if ((IsWalkable(gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y]) && JumpStraightX(neighborCell, gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y], dx, true).cell != null)
			   || (IsWalkable(gridMap.gridArrayXY[neighborCell.x][neighborCell.y + dy]) && JumpStraightY(neighborCell, gridMap.gridArrayXY[neighborCell.x][neighborCell.y + dy], dy, true).cell != null))
			{
				PathUtil.uniformWatch.Stop();
				return (neighborCell, neighborCell.weight);
			}
		}
		else
		{
            PathUtil.scanedNodeWeighted++;

            PathUtil.uniformWatch.Stop();
            PathUtil.weigtedWatch.Start();

			// Weighted case: with currentCell as parent, a kept neighbour sharing currentCell's
			// row or column can only be one of the two back-diagonal cells, which makes
			// neighborCell a turning point.
			List<GridCell> neighborsPruned = GetPrunedNeighbor(currentCell, neighborCell, dx, dy);
			for (var i = 0; i < neighborsPruned.Count; i++)
			{
				if (neighborsPruned[i].x == currentCell.x || neighborsPruned[i].y == currentCell.y)
				{
					PathUtil.weigtedWatch.Stop();
					return (neighborCell, neighborCell.weight);
				}
			}

			// Straight sub-scans run only along components that the pruning kept.
			if ((neighborsPruned.Contains(gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y]) && JumpStraightX(neighborCell, gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y], dx, true).cell != null)
				 || (neighborsPruned.Contains(gridMap.gridArrayXY[neighborCell.x][neighborCell.y + dy]) && JumpStraightY(neighborCell, gridMap.gridArrayXY[neighborCell.x][neighborCell.y + dy], dy, true).cell != null))
			{
				PathUtil.weigtedWatch.Stop();
				return (neighborCell, neighborCell.weight);
			}
		}
		// Only the next diagonal cell itself is tested for a wall before continuing.
		if (gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y + dy].weight == WALL)
		{
			return (null, 0.0f);
		}

		// Each level adds its own cell's weight: three steps over weights 1, 2 and 1 ending at a
		// jump point return 1 + 2 + 1 = 4.
		var result = JumpDiagonal(neighborCell, gridMap.gridArrayXY[neighborCell.x + dx][neighborCell.y + dy], dx, dy, !uniform);

		return (result.cell, result.distance + neighborCell.weight);
	}

	/// <summary>
	/// True when every non-wall cell among the eight neighbours has cell's weight; walls are
	/// ignored, so a weight-1 cell ringed by walls and weight-1 cells is uniform, while a single
	/// weight-3 neighbour makes it non-uniform.
	/// </summary>
	private static bool AllNeighborHasSameWeight(GridCell cell)
	{
        if (gridMap.gridArrayXY[cell.x + 1][cell.y + 1].weight != WALL && gridMap.gridArrayXY[cell.x + 1][cell.y + 1].weight != cell.weight) { return false; }
		if (gridMap.gridArrayXY[cell.x - 1][cell.y + 1].weight != WALL && gridMap.gridArrayXY[cell.x - 1][cell.y + 1].weight != cell.weight) { return false; }
		if (gridMap.gridArrayXY[cell.x - 1][cell.y - 1].weight != WALL && gridMap.gridArrayXY[cell.x - 1][cell.y - 1].weight != cell.weight) { return false; }
		if (gridMap.gridArrayXY[cell.x + 1][cell.y - 1].weight != WALL && gridMap.gridArrayXY[cell.x + 1][cell.y - 1].weight != cell.weight) { return false; }
		if (gridMap.gridArrayXY[cell.x + 1][cell.y].weight != WALL && gridMap.gridArrayXY[cell.x + 1][cell.y].weight != cell.weight) { return false; }
        if (gridMap.gridArrayXY[cell.x][cell.y + 1].weight != WALL && gridMap.gridArrayXY[cell.x][cell.y + 1].weight != cell.weight) { return false; }
        if (gridMap.gridArrayXY[cell.x - 1][cell.y].weight != WALL && gridMap.gridArrayXY[cell.x - 1][cell.y].weight != cell.weight) { return false; }
        if (gridMap.gridArrayXY[cell.x][cell.y - 1].weight != WALL && gridMap.gridArrayXY[cell.x][cell.y - 1].weight != cell.weight) { return false; }
        return true;
	}

	/// <summary>
	/// Checks only the five cells that enter the neighbourhood after a diagonal step by (dx, dy);
	/// the other three were covered when the previous uniform cell, whose weight this cell must
	/// share, was checked.
	/// </summary>
	private static bool AllNewDiagonalNeighborHasSameWeight(GridCell cell, int dx, int dy)
	{
		if (gridMap.gridArrayXY[cell.x + dx][cell.y + dy].weight != WALL && gridMap.gridArrayXY[cell.x + dx][cell.y + dy].weight != cell.weight) { return false; }
		if (gridMap.gridArrayXY[cell.x + dx][cell.y].weight != WALL && gridMap.gridArrayXY[cell.x + dx][cell.y].weight != cell.weight) { return false; }
		if (gridMap.gridArrayXY[cell.x][cell.y + dy].weight != WALL && gridMap.gridArrayXY[cell.x][cell.y + dy].weight != cell.weight) { return false; }
		if (gridMap.gridArrayXY[cell.x - dx][cell.y + dy].weight != WALL && gridMap.gridArrayXY[cell.x - dx][cell.y + dy].weight != cell.weight) { return false; }
		if (gridMap.gridArrayXY[cell.x + dx][cell.y - dy].weight != WALL && gridMap.gridArrayXY[cell.x + dx][cell.y - dy].weight != cell.weight) { return false; }
		return true;
	}

	/// <summary>
	/// Returns the neighbours of cell worth expanding when arriving from parentCell in direction
	/// (dx, dy): a neighbour is kept only if parent → cell → neighbour is no dearer than the best
	/// alternative route from parentCell that avoids cell, costed with dist and BestPath. WALL
	/// stands for a missing route, so a comparison against it succeeds for any real cost below
	/// WALL.
	/// </summary>
	public static List<GridCell> GetPrunedNeighbor(GridCell parentCell, GridCell cell, int dx, int dy)
	{

		List<GridCell> prunedNeighbors;

        myWatch.Start();

        // A null parent keeps every walkable cell of the eight neighbours.
        if (parentCell == null)
		{
			prunedNeighbors = new List<GridCell>(8);

			if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y]))
			{
				prunedNeighbors.Add(gridMap.gridArrayXY[cell.x + 1][cell.y]);
			}
			if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y]))
			{
				prunedNeighbors.Add(gridMap.gridArrayXY[cell.x - 1][cell.y]);
			}
			if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + 1]))
			{
				prunedNeighbors.Add(gridMap.gridArrayXY[cell.x][cell.y + 1]);
			}
			if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y - 1]))
			{
				prunedNeighbors.Add(gridMap.gridArrayXY[cell.x][cell.y - 1]);
			}
			if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y + 1]))
			{
				prunedNeighbors.Add(gridMap.gridArrayXY[cell.x + 1][cell.y + 1]);
			}
			if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y - 1]))
			{
				prunedNeighbors.Add(gridMap.gridArrayXY[cell.x - 1][cell.y - 1]);
			}
			if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y - 1]))
			{
				prunedNeighbors.Add(gridMap.gridArrayXY[cell.x + 1][cell.y - 1]);
			}
			if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y + 1]))
			{
				prunedNeighbors.Add(gridMap.gridArrayXY[cell.x - 1][cell.y + 1]);
			}
		}
		else
		{
			// Diagonal arrival: candidates are the cells ahead in x, in y and in both, plus the
			// back-diagonals (x - dx, y + dy) and (x + dx, y - dy); these tests use <=, so ties
			// are kept.
			if (dx != 0 && dy != 0)
			{
                prunedNeighbors = new List<GridCell>(3);

				// ppP, qqQ and rrR are cheapest costs between pairs of cells around the move,
				// combined below into the detours xxX, sss, vvV and yyY that reach the orthogonal
				// neighbours without passing through cell.
				float ppP = BestPath(cell.x - dx, cell.y, cell.x, cell.y + dy);
				float qqQ = BestPath(cell.x, cell.y - dy, cell.x + dx, cell.y);
				float rrR = BestPath(cell.x, cell.y + dy, cell.x + dx, cell.y);

				float distPP = dist(parentCell, gridMap.gridArrayXY[cell.x - dx][cell.y]);
				float distP = dist(parentCell, cell);
				float distQQ = dist(parentCell, gridMap.gridArrayXY[cell.x][cell.y - dy]);

                float sss = WALL;
                float xxX = WALL;

				if (qqQ != WALL && rrR != WALL)
				{
					xxX = dist(parentCell, gridMap.gridArrayXY[cell.x][cell.y - dy]) + qqQ + rrR;
				}
				if (ppP != WALL && rrR != WALL)
				{
					sss = dist(parentCell, gridMap.gridArrayXY[cell.x - dx][cell.y]) + ppP + rrR;
				}

				float vvV = WALL;

                if (ppP != WALL)
				{
					vvV = dist(parentCell, gridMap.gridArrayXY[cell.x - dx][cell.y]) + ppP;
				}

				float yyY = WALL;

                if (qqQ != WALL)
				{
					yyY = dist(parentCell, gridMap.gridArrayXY[cell.x][cell.y - dy]) + qqQ;
				}


                // newCheckerPlus ends as the best known cost to (x, y + dy), through cell if it
                // was kept or else via the cheaper detour, and is reused to judge the diagonals
                // next to it.
                float newCheckerPlus = WALL;

                if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + dy]))
				{
					float distPR = distP + dist(cell, gridMap.gridArrayXY[cell.x][cell.y + dy]);

					if (distPR <= xxX && distPR <= vvV)
					{
						newCheckerPlus = distPR;
						prunedNeighbors.Add(gridMap.gridArrayXY[cell.x][cell.y + dy]);
					}
					else
					{
						newCheckerPlus = System.Math.Min(xxX, vvV);
					}
				}

                // newCheckerX plays the same role for (x + dx, y).
                float newCheckerX = WALL;

                if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y]))
				{
					float distPQ = distP + dist(cell, gridMap.gridArrayXY[cell.x + dx][cell.y]);
					if (distPQ <= sss && distPQ <= yyY)
					{
						newCheckerX = distPQ;
						prunedNeighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y]);
					}
					else
					{
						newCheckerX = System.Math.Min(sss, yyY);
					}
				}



				// A back-diagonal is kept only if reaching it through cell costs no more than
				// going round via the orthogonal neighbour ahead or via the cell beside
				// parentCell.
				if (IsWalkable(gridMap.gridArrayXY[cell.x - dx][cell.y + dy]))
				{

					float distPRR = distP + dist(cell, gridMap.gridArrayXY[cell.x - dx][cell.y + dy]);
					float a = newCheckerPlus == WALL ? WALL : newCheckerPlus + dist(gridMap.gridArrayXY[cell.x][cell.y + dy], gridMap.gridArrayXY[cell.x - dx][cell.y + dy]);
					float c = distPP == WALL ? WALL : distPP + dist(gridMap.gridArrayXY[cell.x - dx][cell.y], gridMap.gridArrayXY[cell.x - dx][cell.y + dy]);

					if (distPRR <= c && distPRR <= a)
					{
						prunedNeighbors.Add(gridMap.gridArrayXY[cell.x - dx][cell.y + dy]);
					}
				}

				// The other back-diagonal mirrors this test with newCheckerX and the route via (x,
				// y - dy).
				if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y - dy]))
				{
					float distPQQ = distP + dist(cell, gridMap.gridArrayXY[cell.x + dx][cell.y - dy]);
					float e = newCheckerX == WALL ? WALL : newCheckerX + dist(gridMap.gridArrayXY[cell.x + dx][cell.y], gridMap.gridArrayXY[cell.x + dx][cell.y - dy]);
					float a = distQQ == WALL ? WALL : distQQ + dist(gridMap.gridArrayXY[cell.x][cell.y - dy], gridMap.gridArrayXY[cell.x + dx][cell.y - dy]);

					if (distPQQ <= e && distPQQ <= a)
					{
						prunedNeighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y - dy]);
					}
				}
				// The forward diagonal is kept unless either orthogonal neighbour ahead offers a
				// strictly cheaper route to it.
				if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y + dy]))
				{
					float distPRQ = distP + dist(cell, gridMap.gridArrayXY[cell.x + dx][cell.y + dy]);
					float f = newCheckerX == WALL ? WALL : newCheckerX + dist(gridMap.gridArrayXY[cell.x + dx][cell.y], gridMap.gridArrayXY[cell.x + dx][cell.y + dy]);
					float g = newCheckerPlus == WALL ? WALL : newCheckerPlus + dist(gridMap.gridArrayXY[cell.x][cell.y + dy], gridMap.gridArrayXY[cell.x + dx][cell.y + dy]);

					if (distPRQ <= f && distPRQ <= g)
					{
						prunedNeighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y + dy]);
					}
				}
			}

			else
			{

				// Straight arrival: these tests use strict <, so ties are pruned.
				prunedNeighbors = new List<GridCell>(1);


				// dx == 0 is a move along Y; side cells are (x ± 1, y), forward diagonals (x ± 1,
				// y + dy) and the forward cell (x, y + dy).
				if (dx == 0)
				{
					float ppP = BestPath(cell.x - 1, cell.y, cell.x, cell.y + dy);
					float pPP = BestPath(cell.x - 1, cell.y, cell.x, cell.y - dy);
					float qqQ = BestPath(cell.x, cell.y - dy, cell.x + 1, cell.y);
					float rrR = BestPath(cell.x, cell.y + dy, cell.x + 1, cell.y);

					float distP = dist(parentCell, cell);
					// distR is the cost of going straight on through cell, or WALL if the forward
					// cell is blocked.
					float distR = gridMap.gridArrayXY[cell.x][cell.y + dy].weight == WALL ? WALL : distP + dist(cell, gridMap.gridArrayXY[cell.x][cell.y + dy]);

					float xxX = WALL;
					float sss = WALL;

					if (pPP != WALL &&
						ppP != WALL &&
						qqQ != WALL &&
						rrR != WALL)

					{
						sss = pPP + ppP + rrR;
						xxX = qqQ + rrR + ppP;
					}

					// A side cell is kept only if the route through cell is strictly cheaper than
					// going directly from parentCell, via the cell behind it, or round the other
					// side (sss).
					if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y]))
					{
						float distPQ = distP + dist(cell, gridMap.gridArrayXY[cell.x + 1][cell.y]);
						float distQq = gridMap.gridArrayXY[cell.x + 1][cell.y - dy].weight == WALL ? WALL : dist(parentCell, gridMap.gridArrayXY[cell.x + 1][cell.y - dy]) + dist(gridMap.gridArrayXY[cell.x + 1][cell.y - dy], gridMap.gridArrayXY[cell.x + 1][cell.y]);
						float distPq = dist(parentCell, gridMap.gridArrayXY[cell.x + 1][cell.y]);

						if (distPQ < distPq && distPQ < distQq && distPQ < sss)
						{
							prunedNeighbors.Add(gridMap.gridArrayXY[cell.x + 1][cell.y]);
						}
					}


					if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y]))
					{
						float distPLL = distP + dist(cell, gridMap.gridArrayXY[cell.x - 1][cell.y]);
						float distLI = gridMap.gridArrayXY[cell.x - 1][cell.y - dy].weight == WALL ? WALL : dist(parentCell, gridMap.gridArrayXY[cell.x - 1][cell.y - dy]) + dist(gridMap.gridArrayXY[cell.x - 1][cell.y - dy], gridMap.gridArrayXY[cell.x - 1][cell.y]);
						float distPLI = dist(parentCell, gridMap.gridArrayXY[cell.x - 1][cell.y]);

						if (distPLL < distPLI && distPLL < distLI && distPLL < xxX)
						{
							prunedNeighbors.Add(gridMap.gridArrayXY[cell.x - 1][cell.y]);
						}
					}

					// newChecker records the cheapest known cost to (x + 1, y + dy) so the forward
					// cell can be judged against arriving from that diagonal.
					float newChecker = WALL;

					if (IsWalkable(gridMap.gridArrayXY[cell.x + 1][cell.y + dy]))
					{
						float distQR = qqQ == WALL ? WALL : qqQ + dist(gridMap.gridArrayXY[cell.x + 1][cell.y], gridMap.gridArrayXY[cell.x + 1][cell.y + dy]);  //if(qqQ is exist and not infinity) else infinity
						float distPQR = distP + dist(cell, gridMap.gridArrayXY[cell.x + 1][cell.y + dy]);
						float distRQ = dist(gridMap.gridArrayXY[cell.x][cell.y + dy], gridMap.gridArrayXY[cell.x + 1][cell.y + dy]);
						float distPR = distR == WALL || distRQ == WALL ? WALL : distR + distRQ;

						float distPMQ = WALL;

						if (pPP != WALL &&
							ppP != WALL &&
							distRQ != WALL)

						{
							distPMQ = pPP + ppP + distRQ;
						}

						if (distPQR < distPR && distPQR < distQR && distPQR < distPMQ)
						{
							newChecker = distPQR;
							prunedNeighbors.Add(gridMap.gridArrayXY[cell.x + 1][cell.y + dy]);
						}
						else
						{
							newChecker = System.Math.Min(distPR, System.Math.Min(distQR, distPMQ));
						}
					}


					float newCheckerPlus = WALL;

					if (IsWalkable(gridMap.gridArrayXY[cell.x - 1][cell.y + dy]))
					{
						float distLR = pPP == WALL ? WALL : pPP + dist(gridMap.gridArrayXY[cell.x - 1][cell.y], gridMap.gridArrayXY[cell.x - 1][cell.y + dy]);   //if(pPP is exist and not infinity) else infinity
						float distPLR = distP + dist(cell, gridMap.gridArrayXY[cell.x - 1][cell.y + dy]);
						float distRLL = dist(gridMap.gridArrayXY[cell.x][cell.y + dy], gridMap.gridArrayXY[cell.x - 1][cell.y + dy]);
						float distPR = distR == WALL || distRLL == WALL ? WALL : distR + distRLL;

						float distPMLR = WALL;

						if (qqQ != WALL &&
							rrR != WALL &&
							distRLL != WALL)

						{
							distPMLR = qqQ + rrR + distRLL;
						}
						if (distPLR < distLR && distPLR < distPR && distPLR < distPMLR)
						{
							newCheckerPlus = distPLR;
							prunedNeighbors.Add(gridMap.gridArrayXY[cell.x - 1][cell.y + dy]);
						}
						else
						{
							newCheckerPlus = System.Math.Min(distLR, System.Math.Min(distPR, distPMLR));
						}
					}

					// The forward cell is pruned when reaching it from either forward diagonal is
					// at least as cheap as going straight on.
					if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + dy]))
					{
						float distLRr = newChecker == WALL ? WALL : newChecker + dist(gridMap.gridArrayXY[cell.x + 1][cell.y + dy], gridMap.gridArrayXY[cell.x][cell.y + dy]);
						float distLRRrr = newCheckerPlus == WALL ? WALL : newCheckerPlus + dist(gridMap.gridArrayXY[cell.x - 1][cell.y + dy], gridMap.gridArrayXY[cell.x][cell.y + dy]);


						if (distR < distLRr && distR < distLRRrr)
						{
							prunedNeighbors.Add(gridMap.gridArrayXY[cell.x][cell.y + dy]);
						}
					}
				}
				else
				{
					// Move along X: the same tests with x and y swapped, using (x, y ± 1) as side
					// cells and (x + dx, y ± 1) as forward diagonals.
					float ppP = BestPath(cell.x - dx, cell.y, cell.x, cell.y + 1);
					float pPP = BestPath(cell.x - dx, cell.y, cell.x, cell.y - 1);
					float qqQ = BestPath(cell.x, cell.y - 1, cell.x + dx, cell.y);
					float rrR = BestPath(cell.x, cell.y + 1, cell.x + dx, cell.y);

					float distP = dist(parentCell, cell);
					float distR = gridMap.gridArrayXY[cell.x + dx][cell.y].weight == WALL ? WALL : distP + dist(cell, gridMap.gridArrayXY[cell.x + dx][cell.y]);

					float xxX = WALL;
					float sss = WALL;

					if (pPP != WALL &&
						ppP != WALL &&
						qqQ != WALL &&
						rrR != WALL)

					{
						sss = pPP + qqQ + rrR;
						xxX = ppP + rrR + qqQ;
					}

					if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + 1]))
					{
						float distPQ = distP + dist(cell, gridMap.gridArrayXY[cell.x][cell.y + 1]);
						float distQq = gridMap.gridArrayXY[cell.x - dx][cell.y + 1].weight == WALL ? WALL : dist(parentCell, gridMap.gridArrayXY[cell.x - dx][cell.y + 1]) + dist(gridMap.gridArrayXY[cell.x - dx][cell.y + 1], gridMap.gridArrayXY[cell.x][cell.y + 1]);
						float distPq = dist(parentCell, gridMap.gridArrayXY[cell.x][cell.y + 1]);

						if (distPQ < distPq && distPQ < distQq && distPQ < sss)
						{
							prunedNeighbors.Add(gridMap.gridArrayXY[cell.x][cell.y + 1]);
						}
					}

					if (IsWalkable(gridMap.gridArrayXY[cell.x][cell.y - 1]))
					{
						float distPLL = distP + dist(cell, gridMap.gridArrayXY[cell.x][cell.y - 1]);
						float distLi = gridMap.gridArrayXY[cell.x - dx][cell.y - 1].weight == WALL ? WALL : dist(parentCell, gridMap.gridArrayXY[cell.x - dx][cell.y - 1]) + dist(gridMap.gridArrayXY[cell.x - dx][cell.y - 1], gridMap.gridArrayXY[cell.x][cell.y - 1]);
						float distPLI = dist(parentCell, gridMap.gridArrayXY[cell.x][cell.y - 1]);

						if (distPLL < distPLI && distPLL < distLi && distPLL < xxX)
						{
							prunedNeighbors.Add(gridMap.gridArrayXY[cell.x][cell.y - 1]);
						}
					}

					float newChecker = WALL;

					if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y + 1]))
					{
						float distQR = ppP == WALL ? WALL : ppP + dist(gridMap.gridArrayXY[cell.x][cell.y + 1], gridMap.gridArrayXY[cell.x + dx][cell.y + 1]);
						float distPQR = distP + dist(cell, gridMap.gridArrayXY[cell.x + dx][cell.y + 1]);
						float distRQ = dist(gridMap.gridArrayXY[cell.x + dx][cell.y], gridMap.gridArrayXY[cell.x + dx][cell.y + 1]);

						float distPR = distR == WALL || distRQ == WALL ? WALL : distR + distRQ;

						float distPMQ = WALL;

						if (pPP != WALL &&
							qqQ != WALL &&
							distRQ != WALL)

						{
							distPMQ = pPP + qqQ + distRQ;
						}

						if (distPQR < distPR && distPQR < distPMQ && distPQR < distQR)
						{
							newChecker = distPQR;
							prunedNeighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y + 1]);
						}
						else
						{
							newChecker = System.Math.Min(distQR, System.Math.Min(distPR, distPMQ));
						}
					}

					float newCheckerX = WALL;

					if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y - 1]))
					{
						float distLR = pPP == WALL ? WALL : pPP + dist(gridMap.gridArrayXY[cell.x][cell.y - 1], gridMap.gridArrayXY[cell.x + dx][cell.y - 1]);
						float distPLR = distP + dist(cell, gridMap.gridArrayXY[cell.x + dx][cell.y - 1]);
						float distRLR = dist(gridMap.gridArrayXY[cell.x + dx][cell.y], gridMap.gridArrayXY[cell.x + dx][cell.y - 1]);
						float distPR = distR == WALL || distRLR == WALL ? WALL : distR + distRLR;

						float distPMLR = WALL;

						if (ppP != WALL &&
							rrR != WALL &&
							distRLR != WALL)

						{
							distPMLR = ppP + rrR + distRLR;
						}

						if (distPLR < distLR && distPLR < distPMLR && distPLR < distPR)
						{
							newCheckerX = distPLR;
							prunedNeighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y - 1]);
						}
						else
						{
							newCheckerX = System.Math.Min(distLR, System.Math.Min(distPMLR, distPR));
						}
					}

					if (IsWalkable(gridMap.gridArrayXY[cell.x + dx][cell.y]))
					{
						float distQq = newChecker == WALL ? WALL : newChecker + dist(gridMap.gridArrayXY[cell.x + dx][cell.y + 1], gridMap.gridArrayXY[cell.x + dx][cell.y]);
						float distqQ = newCheckerX == WALL ? WALL : newCheckerX + dist(gridMap.gridArrayXY[cell.x + dx][cell.y - 1], gridMap.gridArrayXY[cell.x + dx][cell.y]);

						if (distR < distqQ && distR < distQq)
						{
							prunedNeighbors.Add(gridMap.gridArrayXY[cell.x + dx][cell.y]);
						}
					}
				}
			}
		}

        myWatch.Stop();

        return prunedNeighbors;
	}






	/// <summary>
	/// Cost of one step between adjacent cells: the sum of both weights, scaled by Sqrt2 when they
	/// differ in both coordinates, e.g. weights 1 and 3 give 4 straight and 5.65684 diagonally.
	/// </summary>
	private static float dist(GridCell cell1, GridCell cell2)
	{
		if (cell1.x == cell2.x || cell1.y == cell2.y)
		{
			return cell1.weight + cell2.weight;
		}
		else
		{
			return (cell1.weight + cell2.weight) * Sqrt2;
		}

	}
	/// <summary>
	/// Cheapest cost between two diagonally adjacent cells: the direct diagonal or a detour through
	/// either corner, where the corner weight counts twice because it ends one step and starts the
	/// next. With end weights 5 and 5 and a corner of 1 the diagonal costs 14.1421 and the detour
	/// 12, so 12 is returned; WALL if either end is blocked.
	/// </summary>
	private static float BestPath(int x1, int y1, int x2, int y2)
	{
        if (!IsWalkable(gridMap.gridArrayXY[x1][y1]) || !IsWalkable(gridMap.gridArrayXY[x2][y2]))
		{
			return WALL;
		}
		else
		{
			float dist1 = (gridMap.gridArrayXY[x1][y1].weight + gridMap.gridArrayXY[x2][y2].weight) * Sqrt2;
			float dist2 = gridMap.gridArrayXY[x1][y2].weight == WALL ? WALL : gridMap.gridArrayXY[x1][y1].weight + gridMap.gridArrayXY[x1][y2].weight * 2 + gridMap.gridArrayXY[x2][y2].weight;
			float dist3 = gridMap.gridArrayXY[x2][y1].weight == WALL ? WALL : gridMap.gridArrayXY[x1][y1].weight + gridMap.gridArrayXY[x2][y1].weight * 2 + gridMap.gridArrayXY[x2][y2].weight;

			if (dist2 < dist1)
			{
				dist1 = dist2;
			}
			if (dist3 < dist1)
			{
				dist1 = dist3;
			}
			return dist1;
		}
	}


    /// <summary>
    /// Weight marking an impassable cell, also used as "no route" in cost comparisons.
    /// </summary>
    const float WALL = GridCell.MaxValue;

	private static bool IsWalkable(GridCell cell)
	{
		if (cell.weight != WALL) return true;
		return false;

	}

	/// <summary>
	/// Checks only the three cells entering the neighbourhood on a straight step; a non-zero dx
	/// selects an X step, otherwise a Y step.
	/// </summary>
	private static bool NewStraightNeighborHasSameWeight(GridCell cell, int dx, int dy)
	{
		if (dx != 0)
		{
			if (gridMap.gridArrayXY[cell.x + dx][cell.y].weight != WALL && gridMap.gridArrayXY[cell.x + dx][cell.y].weight != cell.weight) { return false; }
			if (gridMap.gridArrayXY[cell.x + dx][cell.y - 1].weight != WALL && gridMap.gridArrayXY[cell.x + dx][cell.y - 1].weight != cell.weight) { return false; }
			if (gridMap.gridArrayXY[cell.x + dx][cell.y + 1].weight != WALL && gridMap.gridArrayXY[cell.x + dx][cell.y + 1].weight != cell.weight) { return false; }
		}
		else
		{
			if (gridMap.gridArrayXY[cell.x][cell.y + dy].weight != WALL && gridMap.gridArrayXY[cell.x][cell.y + dy].weight != cell.weight) { return false; }
			if (gridMap.gridArrayXY[cell.x + 1][cell.y + dy].weight != WALL && gridMap.gridArrayXY[cell.x + 1][cell.y + dy].weight != cell.weight) { return false; }
			if (gridMap.gridArrayXY[cell.x - 1][cell.y + dy].weight != WALL && gridMap.gridArrayXY[cell.x - 1][cell.y + dy].weight != cell.weight) { return false; }
		}
		return true;
	}

	/// <summary>
	/// Scans along X from cell and returns the first jump point with the summed weights of the
	/// cells entered, or (null, 0) at a wall; gridArrayYX is indexed row first.
	/// </summary>
	private static (GridCell cell, float distance) JumpStraightX(GridCell parentCell, GridCell cell, int dx, bool checkAll)
	{
        PathUtil.scanedNodeStraight++;
        PathUtil.StraightScanWatch.Start();

        if (targetCell.IsEquals(cell))
		{

			return (cell, cell.weight);
		}

		bool uniform = checkAll ? AllNeighborHasSameWeight(cell) : NewStraightNeighborHasSameWeight(cell, dx, 0);


		if (uniform)
		{
            PathUtil.scanedNodeUniform++;
            PathUtil.uniformWatch.Start();
			PathUtil.weigtedWatch.Stop();

            // Uniform case: a blocked side cell beside an open forward diagonal is a forced
            // neighbour.
            if ((gridMap.gridArrayYX[cell.y + 1][cell.x + dx].weight != WALL && gridMap.gridArrayYX[cell.y + 1][cell.x].weight == WALL) ||
				 gridMap.gridArrayYX[cell.y - 1][cell.x + dx].weight != WALL && gridMap.gridArrayYX[cell.y - 1][cell.x].weight == WALL)
			{
				PathUtil.uniformWatch.Stop();
				PathUtil.StraightScanWatch.Stop();
				return (cell, cell.weight);
			}
		}
		else
		{
            PathUtil.scanedNodeWeighted++;

            PathUtil.uniformWatch.Stop();
            PathUtil.weigtedWatch.Start();

            // Weighted case: more than one kept neighbour, or a single one that is not straight
            // ahead, makes this a jump point; none, or only the forward cell, lets the scan go on.
            var neigborsPruned = GetPrunedNeighbor(parentCell, cell, dx, 0);

			if (neigborsPruned.Count > 1)
			{
				PathUtil.weigtedWatch.Stop();
				PathUtil.StraightScanWatch.Stop();
				return (cell, cell.weight);
			}


			var lookedCellNeighbor = gridMap.gridArrayYX[cell.y][cell.x + dx];
			for (var i = 0; i < neigborsPruned.Count; i++)
			{
				if (neigborsPruned[i] != lookedCellNeighbor)
				{
					PathUtil.weigtedWatch.Stop();
					PathUtil.StraightScanWatch.Stop();
					return (cell, cell.weight);
				}
			}
		}
		// A wall ahead ends the scan with no jump point.
		if (!IsWalkable(gridMap.gridArrayYX[cell.y][cell.x + dx]))
		{
			PathUtil.StraightScanWatch.Stop();
			return (null, 0.0f);
		}

		// Passing !uniform means the next cell after a uniform one checks only its three new
		// neighbours, while one after a weighted cell checks all eight.
		var result = JumpStraightX(cell, gridMap.gridArrayYX[cell.y][cell.x + dx], dx, !uniform);

		PathUtil.StraightScanWatch.Stop();

		return (result.cell, result.distance + cell.weight);
	}


	/// <summary>
	/// Counterpart of JumpStraightX along Y, indexing gridArrayXY column first; the same uniform
	/// and weighted tests decide jump points.
	/// </summary>
	private static (GridCell cell, float distance) JumpStraightY(GridCell parentCell, GridCell cell, int dy, bool checkAll)
	{
        PathUtil.scanedNodeStraight++;

        PathUtil.StraightScanWatch.Start();

        if (targetCell.IsEquals(cell))
		{
			return (cell, cell.weight);
		}

		bool uniform = checkAll ? AllNeighborHasSameWeight(cell) : NewStraightNeighborHasSameWeight(cell, 0, dy);


		if (uniform)
		{
            PathUtil.scanedNodeUniform++;
            PathUtil.uniformWatch.Start();
			PathUtil.weigtedWatch.Stop();


            if ((gridMap.gridArrayXY[cell.x + 1][cell.y + dy].weight != WALL && gridMap.gridArrayXY[cell.x + 1][cell.y].weight == WALL) ||
				gridMap.gridArrayXY[cell.x - 1][cell.y + dy].weight != WALL && gridMap.gridArrayXY[cell.x - 1][cell.y].weight == WALL)
			{
				PathUtil.uniformWatch.Stop();
				PathUtil.StraightScanWatch.Stop();
				return (cell, cell.weight);
			}
		}
		else
		{
            PathUtil.scanedNodeWeighted++;

            PathUtil.uniformWatch.Stop();
            PathUtil.weigtedWatch.Start();

            var neigborsPruned = GetPrunedNeighbor(parentCell, cell, 0, dy);

			if(neigborsPruned.Count > 1)
			{
				PathUtil.weigtedWatch.Stop();
				PathUtil.StraightScanWatch.Stop();
				return (cell, cell.weight);
			}

			
			var lookedCellNeighbor = gridMap.gridArrayXY[cell.x][cell.y + dy];
			for (var i = 0; i < neigborsPruned.Count; i++)
			{
				if (neigborsPruned[i] != lookedCellNeighbor)
				{
					PathUtil.weigtedWatch.Stop();
					PathUtil.StraightScanWatch.Stop();
					return (cell, cell.weight);
				}
			}
		}

		// A wall ahead ends the scan with no jump point.
		if (!IsWalkable(gridMap.gridArrayXY[cell.x][cell.y + dy]))
		{
			PathUtil.StraightScanWatch.Stop();
			return (null, 0.0f);
		}

		var result = JumpStraightY(cell, gridMap.gridArrayXY[cell.x][cell.y + dy], dy, !uniform);

		PathUtil.StraightScanWatch.Stop();

		return (result.cell, result.distance + cell.weight);

	}

}
