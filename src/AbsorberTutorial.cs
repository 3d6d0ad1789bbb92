/*
 * Launches a medium missile from both sites at once every launchRate seconds of unscaled time, so
 * Time.timeScale does not slow it.
 */
using UnityEngine;

public class AbsorberTutorial : Tutorial
{
    public float launchRate = 8;
    public LaunchSite launchSite1;
    public LaunchSite launchSite2;
    public Missile missilePrefab;

    public float dt;

    private void Update()
    {
        dt += Time.unscaledDeltaTime;
        if (dt > launchRate)
        {
            dt -= launchRate;
            launchSite1.LaunchMissile(MissileType.Medium, missilePrefab);
            launchSite2.LaunchMissile(MissileType.Medium, missilePrefab);
        }
    }

    public override void LoadTutorial()
    {
        // Priming the timer half a second short of the period makes the first pair fire about 0.5
        // s after loading.
        dt = launchRate - 0.5f;
    }

    public override void UnloadTutorial()
    {
        launchSite1.CancelLaunch();
        launchSite2.CancelLaunch();
    }
}
