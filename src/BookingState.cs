/*
 * Holds one candidate plan: a grid of cell bookings plus one GateNode per reflector. World and
 * grid coordinates map so that world (0, 0) is the centre cell. Clone gives AIController's search
 * an independent copy to book into. EvaluatePriority replays a missile's path through the current
 * bookings to rank it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;

public class BookingState : ICloneable {
    public GridNode[,] gridNodes;
    public List<GateNode> gateNodes = new List<GateNode>();

    public BookingState() { }

    public BookingState(int gameWidth, int gameHeight) {
        gridNodes = new GridNode[gameWidth, gameHeight];
        for (int i = 0; i < gameWidth; ++i)
            for (int j = 0; j < gameHeight; ++j)
                gridNodes[i, j] = new GridNode();
    }

    /// <summary>
    /// The new gate node starts on the cell of the reflector's target position, with no
    /// reservations.
    /// </summary>
    public void AddGate(Reflector reflector) {
        GateNode g = new GateNode();
        WorldToIndex(reflector.targetPosition, out g.x, out g.y);
        g.gate = reflector;
        gateNodes.Add(g);
    }

    /// <summary>
    /// Walks the missile forward from where it is, turning at any cell whose booking names a gate,
    /// in that gate's orientation at that moment. Returns 10 once the path reaches the centre cell;
    /// otherwise returns the time it leaves the grid, at most 10.
    /// </summary>
    public float EvaluatePriority(Missile missile, float delay, float time) {
        float mLastTime = delay;
        Vector2 cachedPosition = missile.position;
        Vector2 finalPosition = cachedPosition;
        Vector2 dir = missile.timeUntilLaunch > 0 ? missile.initialVelocity : missile.cachedVelocity;
        int gW = gridNodes.GetLength(0);
        int gH = gridNodes.GetLength(1);

        if (missile.MissileType != MissileType.Laser) {
            if (dir.x > 0.01f) {
                finalPosition.x = Mathf.Ceil(cachedPosition.x);
            } else if (dir.x < -0.01f) {
                finalPosition.x = Mathf.Floor(cachedPosition.x);
            } else if (dir.y > 0.01f) {
                finalPosition.y = Mathf.Ceil(cachedPosition.y);
            } else if (dir.y < -0.01f) {
                finalPosition.y = Mathf.Floor(cachedPosition.y);
            }
            // Example: delay 1 at (2.3, 0) heading +x at speed 2 starts from (3, 0) at 1 + 0.7 / 2
            // = 1.35 s, and each further cell adds 0.5 s.
            mLastTime += (finalPosition - cachedPosition).magnitude / missile.initialSpeed;
            cachedPosition = finalPosition;
            while (mLastTime < 10f) {
                WorldToIndex(cachedPosition, out int newNodeX, out int newNodeY);
                if (newNodeX < 0 || newNodeX >= gW || newNodeY < 0 || newNodeY >= gH) break;
                if (newNodeX == gW / 2 && newNodeY == gH / 2) return 10f;
                GridReservation r = gridNodes[newNodeX, newNodeY].Find(time + mLastTime);
                if (r.gate != null) {
                    bool isNW = r.gate.Find(time + mLastTime).isOrientationNW;
                    if (Mathf.Abs(dir.x) > 0.01f) {
                        dir = new Vector2(0, (isNW ? -1 : 1) * dir.x);
                    } else {
                        dir = new Vector2((isNW ? -1 : 1) * dir.y, 0);
                    }
                }
                finalPosition = cachedPosition + dir.normalized;
                mLastTime += (finalPosition - cachedPosition).magnitude / missile.initialSpeed;
                cachedPosition = finalPosition;
            }
            // A non-laser's value is its exit time plus 0.5, capped at 10.
            mLastTime += 0.5f;

            return Mathf.Min(mLastTime, 10f);
        }

        // A laser jumps cell by cell with no time passing; each straight segment adds 0.05 s. A
        // gate cell ends the scan, which restarts one cell along the new heading.
        while (mLastTime < 10f) {
            WorldToIndex(cachedPosition, out int nodeX, out int nodeY);
            Vector2 nDir = dir.normalized;

            for (int step = 0; step < Mathf.Max(gW, gH); ++step) {
                if (nodeX < 0 || nodeX >= gW || nodeY < 0 || nodeY >= gH) return Mathf.Min(mLastTime, 10f);
                if (nodeX == gW / 2 && nodeY == gH / 2) return 10f;
                GridReservation r = gridNodes[nodeX, nodeY].Find(time + mLastTime);
                if (r.gate != null) {
                    bool isNW = r.gate.Find(time + mLastTime).isOrientationNW;
                    if (Mathf.Abs(dir.x) > 0.01f) {
                        dir = new Vector2(0, (isNW ? -1 : 1) * dir.x); break;
                    } else {
                        dir = new Vector2((isNW ? -1 : 1) * dir.y, 0); break;
                    }
                }
                nodeX += Mathf.RoundToInt(nDir.x);
                nodeY += Mathf.RoundToInt(nDir.y);
            }
            cachedPosition = IndexToWorld(nodeX, nodeY) + dir.normalized;

            mLastTime += 0.05f;
        }
        mLastTime += 0.01f;

        return Mathf.Min(mLastTime, 10f);
    }

    /// <summary>
    /// Rebuilds an empty grid of the same size and drops all gate nodes.
    /// </summary>
    public void Reset() {
        gateNodes.Clear();
        int gW = gridNodes.GetLength(0);
        int gH = gridNodes.GetLength(1);
        gridNodes = new GridNode[gW, gH];
        for (int i = 0; i < gW; ++i)
            for (int j = 0; j < gH; ++j)
                gridNodes[i, j] = new GridNode();
    }

    public void RemoveMissile(ICollection<Missile> m) {
        // An empty set leaves every node untouched.
        if (m.Count == 0) { return; }
        foreach (GateNode g in gateNodes) {
            g.Remove(m);
        }
        foreach (GridNode node in gridNodes) {
            node.Remove(m);
        }
    }

    /// <summary>
    /// Takes over the other state's grid and gate list by reference, not by copy, and logs each
    /// gate.
    /// </summary>
    public void Replace(BookingState copy) {
        gridNodes = copy.gridNodes;
        gateNodes = copy.gateNodes;
        foreach (GateNode n in copy.gateNodes) {
            Debug.Log(n);
        }
    }

    /// <summary>
    /// Each grid node and gate node is cloned into a new array and list, so the copy's containers
    /// belong to it alone.
    /// </summary>
    public object Clone() {
        BookingState c = new BookingState();
        int gW = gridNodes.GetLength(0);
        int gH = gridNodes.GetLength(1);
        c.gridNodes = new GridNode[gW, gH];
        for (int i = 0; i < gW; ++i)
            for (int j = 0; j < gH; ++j)
                c.gridNodes[i, j] = (GridNode)gridNodes[i, j].Clone();
        foreach (GateNode g in gateNodes) {
            c.gateNodes.Add((GateNode)g.Clone());
        }
        return c;
    }

    /// <summary>
    /// Rounds to the nearest cell and shifts by half the size: on an 11-wide grid, world x 0 maps
    /// to index 5 and -5 maps to 0.
    /// </summary>
    public void WorldToIndex(Vector2 worldPos, out int x, out int y) {
        int gW = gridNodes.GetLength(0);
        int gH = gridNodes.GetLength(1);
        x = Mathf.RoundToInt(worldPos.x) + gW / 2;
        y = Mathf.RoundToInt(worldPos.y) + gH / 2;
    }

    /// <summary>
    /// Inverse of WorldToIndex: index 5 on an 11-wide grid gives world 0.
    /// </summary>
    public Vector2 IndexToWorld(int x, int y) {
        int gW = gridNodes.GetLength(0);
        int gH = gridNodes.GetLength(1);
        return new Vector2(x - gW / 2, y - gH / 2);
    }

    public override string ToString() {
        string s = "[BookingState]\n";
        foreach (GateNode n in gateNodes) {
            s += n + "\n";
        }
        return s + "\n[End]";
    }
}
