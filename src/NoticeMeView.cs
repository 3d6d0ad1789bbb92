/*
 * Wobbles a UI element around its resting z angle in bursts. It swings between -angleDelta and
 * +angleDelta for animationTime seconds, rests for intermittentTime seconds, and repeats until
 * stopped. Setting startTime above zero starts the wobble after that many unscaled seconds.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class NoticeMeView : MonoBehaviour {

    public float animationSpeed = (1f / 8);
    public float intermittentTime = 1f;
    public float animationTime = 1f;
    public float angleDelta = 2.2918313f;
    public int sign = 1;

    /// <summary>
    /// A countdown in unscaled seconds; StartAnimation fires on the frame it reaches zero or below.
    /// </summary>
    public float startTime;

    float curr;

    Vector3 defaultAngles;

	// Use this for initialization
	void Start () {
        GetDefaults();
    }
	
	// Update is called once per frame
	void Update () {
        if (startTime > 0)
        {
            startTime -= Time.unscaledDeltaTime;
            if (startTime <= 0)
                StartAnimation();
        }
    }

    void GetDefaults()
    {
        defaultAngles = transform.localEulerAngles;
    }

    void RestoreDefaults()
    {
        transform.localEulerAngles = defaultAngles;
    }

    public void StartAnimation()
    {
        StopAllCoroutines();
        GetDefaults();
        StartCoroutine("Animation");
    }

    public void StopAnimation()
    {
        StopAllCoroutines();
        RestoreDefaults();
    }

    IEnumerator Animation()
    {
        while (true)
        {
            float t = 0;
            curr = 0;
            while (t < animationTime)
            {
                t += Time.unscaledDeltaTime;
                // The angle moves angleDelta / animationSpeed degrees per second, which is eight
                // angleDelta with the default, so a full swing from one limit to the other takes
                // 0.25 s.
                curr += sign * (Time.unscaledDeltaTime / animationSpeed) * angleDelta;
                if (curr >= angleDelta)
                    sign = -1;
                else if (curr <= -angleDelta)
                    sign = 1;
                var p = defaultAngles;
                p.z += curr;
                transform.localEulerAngles = p;

                yield return 0;
            }
            // Resets to the rest angle between bursts. sign is kept, so the next burst starts in
            // the direction the last one was heading.
            transform.localEulerAngles = defaultAngles;
            yield return new WaitForSecondsRealtime(intermittentTime);
        }
    }
}
