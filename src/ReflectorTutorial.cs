/*
 * Shows a reflector being moved and flipped against slow missiles from two sites. When a site's
 * timer fires, it launches a missile and starts a coroutine. After a delay, that coroutine walks
 * the reflector one cell per 0.1 s along a fixed path with repositioning on, then turns
 * repositioning off and flips the orientation 0.3 s later. Unloading stops every coroutine and
 * puts the reflector back at (20, 1) with orientationNW false, so the next load starts from that
 * layout.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ReflectorTutorial : Tutorial
{
    public float launchRate1 = 8;
    public float launchRate2 = 8;
    public LaunchSite launchSite1;
    public LaunchSite launchSite2;
    public Missile missilePrefab;

    public Reflector reflector;

    public float dt1;
    public float dt2;

    private void Update()
    {
        dt1 += Time.unscaledDeltaTime;
        dt2 += Time.unscaledDeltaTime;
        if (dt1 > launchRate1)
        {
            dt1 -= launchRate1;
            launchSite1.LaunchMissile(MissileType.Slow, missilePrefab);

            // Site 1's walk starts 3.2 s after its launch and site 2's after 1.2 s, so each
            // reflector move is timed against its own missile.
            StartCoroutine(Anim1(3.2f));
        }
        if (dt2 > launchRate2)
        {
            dt2 -= launchRate2;
            launchSite2.LaunchMissile(MissileType.Slow, missilePrefab);

            StartCoroutine(Anim2(1.2f));
        }
    }

    IEnumerator Anim1(float initialWait)
    {
        yield return new WaitForSecondsRealtime(initialWait);
        // Six moves at 0.1 s intervals take 0.5 s, so with a 3.2 s wait the walk runs from 3.2 s
        // to 3.7 s after the launch, and the flip comes at 4.0 s.
        reflector.SetRepositioning(true);
        reflector.AttemptMoveTo(new Vector2(21, 1));
        yield return new WaitForSecondsRealtime(0.1f);
        reflector.AttemptMoveTo(new Vector2(21, 0));
        yield return new WaitForSecondsRealtime(0.1f);
        reflector.AttemptMoveTo(new Vector2(21, -1));
        yield return new WaitForSecondsRealtime(0.1f);
        reflector.AttemptMoveTo(new Vector2(20, -1));
        yield return new WaitForSecondsRealtime(0.1f);
        reflector.AttemptMoveTo(new Vector2(19, -1));
        yield return new WaitForSecondsRealtime(0.1f);
        reflector.AttemptMoveTo(new Vector2(19, 0));
        // Repositioning ends before the pause, so the reflector is back in play at its new cell
        // for 0.3 s before it flips.
        reflector.SetRepositioning(false);
        yield return new WaitForSecondsRealtime(0.3f);
        reflector.ChangeOrientation();
    }

    IEnumerator Anim2(float initialWait)
    {
        yield return new WaitForSecondsRealtime(initialWait);
        reflector.SetRepositioning(true);
        // Here the walk runs from 1.2 s to 1.7 s after site 2's launch and ends at (20, 1), the
        // cell that unloading restores.
        reflector.AttemptMoveTo(new Vector2(19, -1));
        yield return new WaitForSecondsRealtime(0.1f);
        reflector.AttemptMoveTo(new Vector2(20, -1));
        yield return new WaitForSecondsRealtime(0.1f);
        reflector.AttemptMoveTo(new Vector2(21, -1));
        yield return new WaitForSecondsRealtime(0.1f);
        reflector.AttemptMoveTo(new Vector2(21, 0));
        yield return new WaitForSecondsRealtime(0.1f);
        reflector.AttemptMoveTo(new Vector2(21, 1));
        yield return new WaitForSecondsRealtime(0.1f);
        reflector.AttemptMoveTo(new Vector2(20, 1));
        reflector.SetRepositioning(false);
        yield return new WaitForSecondsRealtime(0.3f);
        reflector.ChangeOrientation();
    }

    public override void LoadTutorial()
    {
        // Loading behaves as if site 1 had launched 2.5 s earlier: it launches now with the site
        // clock at 2.5, and 0.7 + 2.5 = 3.2 matches the usual walk delay; the next site 1 launch
        // comes 5.5 s later with the default rate.
        dt1 = 2.5f;
        launchSite1.LaunchMissile(MissileType.Slow, missilePrefab);
        launchSite1.currentTime = 2.5f; // so that launch time looks synchronized
        StartCoroutine(Anim1(0.7f));

        // With the default rate site 2's timer starts at 5.5, so its first launch comes 2.5 s
        // after loading.
        dt2 = launchRate2 - 2.5f;
    }

    public override void UnloadTutorial()
    {
        launchSite1.CancelLaunch();
        launchSite2.CancelLaunch();
        // Stopping the coroutines first halts any walk midway, so the reset position and
        // orientation below are not overwritten by later steps.
        StopAllCoroutines();
        reflector.transform.position = new Vector2(20, 1);
        reflector.orientationNW = false;
    }
}
