/*
 * Every launchRate seconds of unscaled time, fires lasers from the first and third sites and fast
 * missiles from the second and fourth. Loading primes the timer so the first volley comes 0.5 s
 * in, and unloading cancels all four sites.
 */
using UnityEngine;

public class TeleporterTutorial : Tutorial
{
    public float launchRate = 8;
    public LaunchSite launchSite1;
    public LaunchSite launchSite2;
    public LaunchSite launchSite3;
    public LaunchSite launchSite4;
    public Missile missilePrefab;

    public float dt;

    private void Update()
    {
        dt += Time.unscaledDeltaTime;
        if (dt > launchRate)
        {
            dt -= launchRate;
            launchSite1.LaunchMissile(MissileType.Laser, missilePrefab);
            launchSite2.LaunchMissile(MissileType.Fast, missilePrefab);
            launchSite3.LaunchMissile(MissileType.Laser, missilePrefab);
            launchSite4.LaunchMissile(MissileType.Fast, missilePrefab);
        }
    }

    public override void LoadTutorial()
    {
        // With the default launchRate of 8 the timer starts at 7.5, so the first volley fires
        // after half a second.
        dt = launchRate - 0.5f;
    }

    public override void UnloadTutorial()
    {
        launchSite1.CancelLaunch();
        launchSite2.CancelLaunch();
        launchSite3.CancelLaunch();
        launchSite4.CancelLaunch();
    }
}
