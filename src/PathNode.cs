/*
 * Holds one step of a path search, queued in a FastPriorityQueue. It stores the cell, arrival time
 * t, the direction stepped in, the g and h costs, the booking state and the missiles this step
 * disrupts.
 */
using System.Collections.Generic;
using UnityEngine;

public class PathNode : PriorityQueue.FastPriorityQueueNode
{
    public float g;
    public float h;

    public BookingState state;

    public Vector2 direction;
    public int x;
    public int y;
    public float t;
    public float disrupted;
    public HashSet<Missile> disruptedMissiles = new HashSet<Missile>();

    public PathNode() { }

    public PathNode(float g, float h, BookingState state, Vector2 direction, int x, int y, float t)
    {
        this.g = g;
        this.h = h;
        this.state = state;
        this.direction = direction;
        this.x = x;
        this.y = y;
        this.t = t;
    }

    public override string ToString()
    {
        // The previous cell is x,y minus direction: x 4, y 2 with direction (1,0) prints
        // (3,2)->(4,2).
        return string.Format("[PathNode]\ng:{0:N}\th:{1:N}\t({2},{7})->({3},{4})\tt:{5}\td:{6}\n", g, h, Mathf.RoundToInt(x - direction.x), x, y, t, disrupted, Mathf.RoundToInt(y - direction.y))
            + state.ToString()
            + "\n[End]";
    }
}
