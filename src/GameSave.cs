/*
 * Plain serializable data with public fields; each gate kind is stored as GateSave entries holding
 * grid x, y and one flag.
 */
using UnityEngine;

[System.Serializable]
public class GameSave {
	[System.Serializable]
	public struct GateSave {
		public int x;
		public int y;
		public bool flag;

		public GateSave(int x, int y, bool flag) {
			this.x = x;
			this.y = y;
			this.flag = flag;
		}
	}

	public int hp;
	public int score;
	public int timestamp;
	public string hash;
	public int gameMode;
	public GateSave[] reflectors;
	public GateSave[] absorbers;
	public GateSave[] inhibitors;
	public GateSave teleporter;
}
