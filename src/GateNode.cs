/*
 * Keeps one reflector's schedule as a linked list of reservations ordered by target start. Target
 * bookings say where and in which orientation the gate must stand. Positioning entries are
 * generated before each target booking to cover the move from the previous target and end as it
 * starts. Book inserts a target booking, evicts whatever conflicts, and regenerates the
 * positioning entries through Remove and FixMovement. Find, FindAll, OrientationAt and PositionAt
 * tell callers what the gate does at a given time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GateNode : ScheduleNode, ICloneable {
    private readonly LinkedList<GateReservation> reservations = new LinkedList<GateReservation>();
    public int x;
    public int y;
    public Reflector gate;
    /// <summary>
    /// Static timing values set by AIController.Start and shared by every node.
    /// </summary>
    public static float MoveTime;
    public static float TurnTime;

    /// <summary>
    /// Handle of the running re-enable coroutine, carried into clones.
    /// </summary>
    public Coroutine reenableCoroutine;

    /// <summary>
    /// Expects the list to hold no positioning entries, since Remove strips them first. Before each
    /// target booking it inserts a move from the previous target, or from this node's cell and
    /// orientation for the first, ending at that booking's start. Example: (3, 3) to (5, 4) with a
    /// flip, MoveTime 0.1 and TurnTime 0.2, takes 0.4 s.
    /// </summary>
    private void FixMovement() {
        LinkedListNode<GateReservation> node = reservations.First;
        int prevX = x;
        int prevY = y;
        bool isNW = gate.orientationNW;
        while (node != null) {
            GateReservation booking = node.Value;
            float turnTime = booking.isOrientationNW != isNW ? TurnTime : 0;
            float newDuration = Steps(prevX, prevY, booking.targetX, booking.targetY) * MoveTime + turnTime;
            GateReservation newReservation = new GateReservation(booking.missile, prevX, prevY, booking.targetX, booking.targetY,
                booking.start - newDuration, newDuration, booking.isOrientationNW) { isPositioning = true };
            reservations.AddBefore(node, newReservation);
            prevX = booking.targetX;
            prevY = booking.targetY;
            isNW = booking.isOrientationNW;
            node = node.Next;
        }
    }

    /// <summary>
    /// Returns an empty reservation when the list is empty.
    /// </summary>
    public GateReservation First() {
        if (reservations.First != null) return reservations.First.Value;
        return new GateReservation();
    }

    /// <summary>
    /// Flags the first reservation of m covering t; the changed value is stored back into its list
    /// node.
    /// </summary>
    public void MarkSatisfied(Missile m, float t) {
        for (LinkedListNode<GateReservation> node = reservations.First; node != null; node = node.Next) {
            GateReservation r = node.Value;
            if (r.missile == m && r.start <= t && t <= r.start + r.duration) {
                r.satisfied = true;
                node.Value = r;
                return;
            }
        }
    }

    /// <summary>
    /// Books target reservation r and returns the missiles it displaced. travelTime is the gate's
    /// move time into r. Returns null if r's missile was displaced or the move would start before
    /// time.
    /// </summary>
    public HashSet<Missile> Book(GateReservation r, out float travelTime, float time) {
        HashSet<Missile> disrupted = new HashSet<Missile>();

        // cache ends on the last target booking starting no later than r, and curr on the first
        // target booking after it.
        LinkedListNode<GateReservation> cache = null;
        LinkedListNode<GateReservation> curr = reservations.First;
        while (curr != null) {
            if (curr.Value.isPositioning) {
                curr = curr.Next;
                continue;
            }
            if (curr.Value.start > r.start) {
                break;
            }
            cache = curr;
            curr = curr.Next;
        }

        float sTime = 0, turnTime = 0;

        // Walks backwards and removes every entry overlapping r's window, widened at the front by
        // the travel time from that booking's target. Non-overlapping positioning entries are
        // passed over, and the first target booking that fits stops the walk.
        while (cache != null) {
            GateReservation cr = cache.Value;
            if (!cr.isPositioning) {
                turnTime = cr.isOrientationNW != r.isOrientationNW ? TurnTime : 0;
                sTime = Steps(cr.targetX, cr.targetY, r.targetX, r.targetY) * MoveTime + turnTime;
            }
            if (Overlaps(r.start - sTime, r.start + r.duration, cr.start, cr.start + cr.duration)) {
                disrupted.Add(cr.missile);
                LinkedListNode<GateReservation> auxCache = cache;
                cache = cache.Previous;
                reservations.Remove(auxCache);
                continue;
            }
            if (cr.isPositioning) {
                cache = cache.Previous;
                continue;
            }
            break;
        }

        // Walks forwards and removes later target bookings that start before r ends plus the
        // travel between the two targets, together with their own positioning move. The first one
        // that fits stops the walk.
        while (curr != null) {
            GateReservation cr = curr.Value;
            if (!cr.isPositioning) {
                turnTime = cr.isOrientationNW != r.isOrientationNW ? TurnTime : 0;
                sTime = Steps(cr.targetX, cr.targetY, r.targetX, r.targetY) * MoveTime + turnTime;
                LinkedListNode<GateReservation> posCache = curr.Previous;
                if (posCache == null || posCache.Value.missile != cr.missile || !posCache.Value.isPositioning) posCache = null;
                if (r.start + r.duration > cr.start - sTime) {
                    disrupted.Add(cr.missile);
                    if (posCache != null) reservations.Remove(posCache);
                    LinkedListNode<GateReservation> auxCurr = curr;
                    curr = curr.Next;
                    reservations.Remove(auxCurr);
                    continue;
                }
                break;
            }
            curr = curr.Next;
        }

        if (disrupted.Contains(r.missile)) {
            travelTime = 0;
            return null;
        }

        // r goes after every entry starting at or before it, so equal starts keep arrival order.
        LinkedListNode<GateReservation> cursor = reservations.First;
        while (cursor != null) {
            GateReservation cr = cursor.Value;
            if (cr.isPositioning || cr.start <= r.start) {
                cursor = cursor.Next;
                continue;
            }
            break;
        }

        LinkedListNode<GateReservation> added;
        if (cursor == null) {
            added = reservations.AddLast(r);
        } else {
            added = reservations.AddBefore(cursor, r);
        }
        // Remove also strips all positioning entries and rebuilds them, so the move into r is
        // created here even when nothing was displaced.
        Remove(disrupted);

        // travelTime is the positioning move right before r if it belongs to r's missile. A null
        // return here does not undo the insertion or removals made above.
        LinkedListNode<GateReservation> positioning = added.Previous;
        if (positioning == null || positioning.Value.missile != r.missile || !positioning.Value.isPositioning) positioning = null;
        travelTime = positioning != null ? positioning.Value.duration : 0;
        if (r.start - travelTime < time) {
            travelTime = 0;
            return null;
        }

        return disrupted;
    }

    /// <summary>
    /// Returns the first reservation covering t, with both ends inclusive, or an empty one.
    /// </summary>
    public GateReservation Find(float t) {
        foreach (GateReservation r in reservations) {
            if (r.start <= t && t <= r.start + r.duration) {
                return r;
            }
        }
        return new GateReservation();
    }

    public List<GateReservation> FindAll(float t) {
        List<GateReservation> list = new List<GateReservation>();
        foreach (GateReservation r in reservations) {
            if (r.start <= t && t <= r.start + r.duration) {
                list.Add(r);
            }
        }
        return list;
    }

    /// <summary>
    /// Removes every positioning entry and every reservation of the given missiles, then
    /// regenerates the moves.
    /// </summary>
    public void Remove(ICollection<Missile> conflicts) {
        LinkedListNode<GateReservation> node = reservations.First;
        while (node != null) {
            if (node.Value.isPositioning || conflicts.Contains(node.Value.missile)) {
                LinkedListNode<GateReservation> removed = node;
                node = node.Next;
                reservations.Remove(removed);
                continue;
            }
            node = node.Next;
        }
        FixMovement();
    }

    /// <summary>
    /// Starts from the reflector's present orientation and takes that of the last target booking
    /// starting at or before t. Positioning entries are ignored.
    /// </summary>
    public bool OrientationAt(float t) {
        bool isNW = gate.orientationNW;
        for (LinkedListNode<GateReservation> curr = reservations.First; curr != null; curr = curr.Next) {
            if (curr.Value.start > t) break;
            if (curr.Value.isPositioning) continue;
            isNW = curr.Value.isOrientationNW;
        }
        return isNW;
    }

    /// <summary>
    /// Starts from this node's cell and takes the target of the last target booking starting at or
    /// before t.
    /// </summary>
    public void PositionAt(float t, out int x, out int y) {
        x = this.x;
        y = this.y;
        for (LinkedListNode<GateReservation> curr = reservations.First; curr != null; curr = curr.Next) {
            if (curr.Value.start > t) break;
            if (curr.Value.isPositioning) continue;
            x = curr.Value.targetX;
            y = curr.Value.targetY;
        }
    }

    /// <summary>
    /// Flags the first reservation covering t as already turned, so Act does not flip the gate
    /// twice.
    /// </summary>
    public void MarkTurned(float t) {
        for (LinkedListNode<GateReservation> curr = reservations.First; curr != null; curr = curr.Next) {
            if (curr.Value.start <= t && curr.Value.start + curr.Value.duration >= t) {
                GateReservation r = curr.Value;
                r.turned = true;
                curr.Value = r;
                return;
            }
        }
    }

    /// <summary>
    /// The clone has its own list of the same reservations and shares the reflector and coroutine
    /// handle.
    /// </summary>
    public object Clone() {
        GateNode clone = new GateNode() {
            x = this.x,
            y = this.y,
            gate = this.gate,
            reenableCoroutine = this.reenableCoroutine
        };
        for (LinkedListNode<GateReservation> curr = reservations.First; curr != null; curr = curr.Next) {
            clone.reservations.AddLast(curr.Value);
        }
        return clone;
    }

    /// <summary>
    /// Chebyshev distance, so a diagonal step counts as one: (3, 3) to (5, 4) is 2.
    /// </summary>
    public static int Steps(int sx, int sy, int gx, int gy) {
        int dx = Mathf.Abs(gx - sx);
        int dy = Mathf.Abs(gy - sy);
        return Mathf.Max(dx, dy);
    }

    public override string ToString() {
        string ret = "[GateNode " + gate.name + "]\n";
        foreach (GateReservation r in reservations) {
            ret += r + "\n";
        }
        ret += "[End]";
        return ret;
    }
}
