/*
 * Lists the statistics a leaderboard can be ranked by.
 */
using UnityEngine;

public enum LeaderboardType
{
	Score,GoalAgainst,GoalFor,Winrate,playedGame
}
