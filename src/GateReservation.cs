/// <summary>
/// Records a missile's claim on a gate: the cell it moves from and to, the start time and duration,
/// and whether the gate faces NW. The positioning, turned and satisfied flags all start false, and
/// ToString prints the from-cell before the target.
/// </summary>
public struct GateReservation
{
    public Missile missile;
    public int targetX;
    public int targetY;
    public float start;
    public float duration;
    public bool isOrientationNW;
    public bool isPositioning;
    public int fromX;
    public int fromY;
    public bool turned;
    public bool satisfied;

    public GateReservation(Missile m, int fx, int fy, int tx, int ty, float s, float t, bool isNW)
    {
        missile = m;
        start = s;
        fromX = fx;
        fromY = fy;
        targetX = tx;
        targetY = ty;
        duration = t;
        isOrientationNW = isNW;
        isPositioning = false;
        turned = false;
        satisfied = false;
    }

    public override string ToString()
    {
        return string.Format("M: {0}\t({7},{8})->({1},{2})\tNW?: {3}\ts: {4:N}\tt: {5:N}\tRepos: {6}", missile.name, targetX, targetY, isOrientationNW, start, duration, isPositioning, fromX, fromY);
    }
}
