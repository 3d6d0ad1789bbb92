/*
 * Holds one leaderboard entry: an id, a player name, two scores, a star count and an fbId string.
 */
using UnityEngine;

public struct Hiscore
{
    public int id;
    public string name;
    public int score;
    public int star;
    public string fbId;
    public int sdScore;

    /// <summary>
    /// The parameter order puts sdScore before star, unlike the field order.
    /// </summary>
    public Hiscore(int id, string name, int score, int sdScore, int star, string fbId)
    {
        this.id = id;
        this.name = name;
        this.score = score;
        this.star = star;
        this.fbId = fbId;
        this.sdScore = sdScore;
    }
}
