/*
 * Overlaps treats intervals as closed, so [0,1] and [1,2] count as overlapping.
 */
using UnityEngine;

public abstract class ScheduleNode
{
    protected bool Overlaps(float s1, float e1, float s2, float e2)
    {
        return (s1 <= e2) && (s2 <= e1);
    }
}
