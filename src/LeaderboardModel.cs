/*
 * Holds the leaderboard screen state that LeaderboardController fills and its view reads. isSD is
 * derived from gameMode and not stored.
 */
using System.Collections.Generic;

public class LeaderboardModel {
    public Hiscore[] currentPage;
    public LeaderboardState state;
    public GameMode gameMode;

    public int pageStart;

    public int playerRank;
    public int totalPlayers;
    public int friendRank;

    public List<string> friendIds;
    public Hiscore[] friendRankings;

    public bool isSD {
        get {
            return gameMode == GameMode.SuddenDeath;
        }
    }
}
