/*
 * Keeps one grid cell's reservations sorted by start time. Booking first finds each missile that
 * holds a time-overlapping reservation here for a different gate. It then drops all of that
 * missile's reservations on this cell, inserts the new one and returns the displaced missiles.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public struct GridReservation
{
    public Missile missile;
    public GateNode gate;
    public float duration;
    public float start;
    public GridReservation(Missile m, GateNode g, float s, float t)
    {
        missile = m;
        gate = g;
        duration = t;
        start = s;
    }

    public override string ToString()
    {
        return string.Format("{0} {1} {2:N} {3:N}", missile.name, gate, start, duration);
    }
}

public class GridNode : ScheduleNode, System.ICloneable
{
    /// <summary>
    /// Kept in start-time order; only Book inserts into an existing node, and Clone copies in the
    /// same order.
    /// </summary>
    private readonly LinkedList<GridReservation> reservations = new LinkedList<GridReservation>();

    private HashSet<Missile> Check(GridReservation r)
    {
        var set = new HashSet<Missile>();
        for (var node = reservations.First; node != null; node = node.Next)
        {
            var item = node.Value;

            // Two reservations without a gate never conflict, and neither do two for the same
            // gate.
            if (item.gate == null && r.gate == null)
            {
                continue;
            }

            if (item.gate == r.gate)
            {
                continue;
            }

            // Example: A on [0,1] for gate g1 and B on [2,3] with no gate both clash with a new
            // [0.5,2.5] for g2, so Book removes A and B.
            if (!Overlaps(item.start, item.start + item.duration, r.start, r.start + r.duration))
            {
                continue;
            }

            set.Add(item.missile);
        }
        return set;
    }

    public HashSet<Missile> Book(GridReservation r)
    {
        var overlapping = Check(r);
        var node = reservations.First;
        while (node != null)
        {
            if (overlapping.Contains(node.Value.missile))
            {
                var curr = node;
                node = node.Next;
                reservations.Remove(curr);
            }
            else
            {
                node = node.Next;
            }
        }

        node = reservations.First;
        while (node != null)
        {
            // The test is a strictly later start, so a new reservation goes after existing ones
            // with the same start.
            if (node.Value.start > r.start)
            {
                reservations.AddBefore(node, r);
                return overlapping;
            }
            node = node.Next;
        }

        reservations.AddLast(r);

        return overlapping;
    }

    public GridReservation First()
    {
        if (reservations.First != null)
        {
            return reservations.First.Value;
        }
        else
        {
            // With no reservations this returns the default struct, whose missile and gate are
            // null.
            return new GridReservation();
        }
    }

    public GridReservation Find(float t)
    {
        foreach (var item in reservations)
        {
            // Both ends of the interval are inclusive, and the earliest-starting match wins.
            if (item.start <= t && item.start + item.duration >= t)
            {
                return item;
            }
        }
        return new GridReservation();

    }

    public void Remove(ICollection<Missile> m)
    {
        var node = reservations.First;
        while (node != null)
        {
            if (m.Contains(node.Value.missile))
            {
                var curr = node;
                node = node.Next;
                reservations.Remove(curr);
            }
            else
            {
                node = node.Next;
            }
        }
    }

    public object Clone()
    {
        // Copies only the list: the structs are copied, but the Missile and gate references are
        // shared with the original.
        var c = new GridNode();
        for (var node = reservations.First; node != null; node = node.Next)
        {
            c.reservations.AddLast(node.Value);
        }
        return c;
    }

}
