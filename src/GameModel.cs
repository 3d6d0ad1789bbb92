/*
 * Plain serializable data that the controllers hand to the views: the running score and HP, the
 * world rank and player total found at game over, and the mode being played.
 */
using UnityEngine;

[System.Serializable]
public class GameModel {
	public int score;
	public int hp;
	public int rank;
	public int total;
	public GameMode gameMode;
}
