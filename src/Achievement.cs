/*
 * Plain data holder with no behavior; [Serializable] lets Unity save and edit its public fields.
 */
using System;
using UnityEngine;


[Serializable]
public class Achievement {
    public string name;
    public string playerPrefKey;
    public string[] progressPrefKeys;
    public int[] progressGoal;
    public string tooltip;
    public Sprite image;
}
