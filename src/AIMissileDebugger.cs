/*
 * Fires fast missiles from two launch sites on separate unscaled-time timers, and marks both sites
 * as tutorial sites first; every launch takes the next number from one shared counter, so the
 * first launch from either site is numbered 1.
 */
using UnityEngine;

public class AIMissileDebugger : MonoBehaviour
{
    public float launchRate1 = 8;
    public float launchRate2 = 8;
    public LaunchSite launchSite1;
    public LaunchSite launchSite2;
    public Missile missilePrefab;

    private int count;
    public float dt1;
    public float dt2;

    private void Start()
    {
        launchSite1.isTutorial = true;
        launchSite2.isTutorial = true;
    }
    private void Update()
    {
        dt1 += Time.unscaledDeltaTime;
        dt2 += Time.unscaledDeltaTime;
        if (dt1 > launchRate1)
        {
            // Subtracting the period instead of zeroing keeps the overshoot: at 8.3 the timer
            // drops to 0.3, so the next launch comes after 7.7 more seconds.
            dt1 -= launchRate1;
            launchSite1.LaunchMissile(MissileType.Fast, missilePrefab, ++count);
        }
        if (dt2 > launchRate2)
        {
            dt2 -= launchRate2;
            launchSite2.LaunchMissile(MissileType.Fast, missilePrefab, ++count);
        }
    }
}
