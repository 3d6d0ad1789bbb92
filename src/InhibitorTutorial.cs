/*
 * Every launchRate seconds of unscaled time, launches a medium, a slow and a fast missile from
 * three sites together, and cancels all three sites on unload.
 */
using UnityEngine;

public class InhibitorTutorial : Tutorial
{
    public float launchRate = 8;
    public LaunchSite launchSite1;
    public LaunchSite launchSite2;
    public LaunchSite launchSite3;
    public Missile missilePrefab;

    public float dt;


    private void Update()
    {
        dt += Time.unscaledDeltaTime;
        if (dt > launchRate)
        {
            dt -= launchRate;
            launchSite1.LaunchMissile(MissileType.Medium, missilePrefab);
            launchSite2.LaunchMissile(MissileType.Slow, missilePrefab);
            launchSite3.LaunchMissile(MissileType.Fast, missilePrefab);
        }
    }

    public override void LoadTutorial()
    {
        // With the default launchRate of 8 the timer starts at 7.5, so the first volley fires 0.5
        // s after loading rather than 8 s.
        dt = launchRate - 0.5f;
    }

    public override void UnloadTutorial()
    {
        launchSite1.CancelLaunch();
        launchSite2.CancelLaunch();
        launchSite3.CancelLaunch();
    }
}
