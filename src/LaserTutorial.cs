/*
 * Launches a laser from one site every launchRate seconds of unscaled time; loading primes the
 * timer so the first shot comes half a second in.
 */
using UnityEngine;

public class LaserTutorial : Tutorial
{
    public float launchRate = 8;
    public LaunchSite launchSite;
    public Missile laserPrefab;

    public float dt = 8;

    private void Update()
    {
        dt += Time.unscaledDeltaTime;
        if (dt > launchRate)
        {
            dt -= launchRate;
            launchSite.LaunchMissile(MissileType.Laser, laserPrefab);
        }
    }

    public override void LoadTutorial()
    {
        dt = launchRate - 0.5f;
    }

    public override void UnloadTutorial()
    {
        launchSite.CancelLaunch();
    }

}
