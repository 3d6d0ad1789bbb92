/*
 * Prepares and fires missiles from a site. LaunchMissile builds the missile hidden, picks its
 * sounds, colours the three indicator lights and plays a warning. UpdateSite then counts down,
 * lighting one more stage per third of the countdown, and calls Launch to show the missile and
 * play the launch sound. Tutorial sites advance themselves with unscaled time; others advance only
 * when UpdateSite is called. CancelLaunch destroys any pending missile and resets the countdown.
 */
using UnityEngine;

public class LaunchSite : MonoBehaviour
{
    public AudioClip slowWarning, mediumWarning, fastWarning, laserWarning;
    public AudioClip slowLaunch, mediumLaunch, fastLaunch, laserLaunch;

    private AudioClip warningSfx;
    private AudioClip launchSfx;

    public bool isLaunching;

    public SpriteRenderer indicatorStage1;
    public SpriteRenderer indicatorStage2;
    public SpriteRenderer indicatorStage3;
    public SpriteRenderer helperSprite;

    public Sprite[] helpers;

    private AudioSource source;

    public Missile launchingMissile;
    public Transform missileParent;

    public float launchTime;

    public float currentTime;

    public bool isTutorial;

    void Awake()
    {
        source = GetComponent<AudioSource>();
        if (source == null)
        {
            source = AudioController.instance.audioSource;
        }
        else // A site with its own AudioSource pans its sounds to where it stands.
        {
            // Example: a site at x = 3 pans its sounds to 0.5, toward the right.
            source.panStereo = transform.position.x / 6;
        }
    }

    public void LaunchMissile(MissileType type, Missile prefab, int count = 0)
    {
        isLaunching = true;
        // The countdown is fixed at three seconds, so each indicator stage lasts one second.
        launchTime = 3f;

        if (missileParent == null)
            missileParent = transform.parent;

        launchingMissile = Instantiate(prefab, missileParent);
        launchingMissile.name = count.ToString();
        // The type must be set before initialSpeed is read below, because the setter is what
        // assigns the speed.
        launchingMissile.MissileType = type;
        launchingMissile.transform.position = transform.position;
        launchingMissile.position = transform.position;

        // A rotation of 0 gives an angle of -90 degrees and a heading of (0,-1), straight down; a
        // rotation of 90 points right.
        float angleR = (transform.eulerAngles.z - 90) * Mathf.Deg2Rad;
        launchingMissile.initialVelocity = new Vector2(Mathf.Cos(angleR), Mathf.Sin(angleR)) * launchingMissile.initialSpeed;

        // Index into helpers for colour-blind mode: 0 slow, 1 medium, 2 fast, 3 laser.
        var ledColor = 0;

        switch (launchingMissile.MissileType)
        {
            case MissileType.Slow:
                warningSfx = slowWarning;
                launchSfx = slowLaunch;
                break;

            case MissileType.Medium:
                warningSfx = mediumWarning;
                launchSfx = mediumLaunch;
                ledColor = 1;
                break;

            case MissileType.Fast:
                warningSfx = fastWarning;
                launchSfx = fastLaunch;
                ledColor = 2;
                break;

            case MissileType.Laser:
                warningSfx = laserWarning;
                launchSfx = laserLaunch;
                ledColor = 3;
                break;
        }

        bool isCB = PlayerPrefs.GetInt("color_blind_mode") == 1;

        helperSprite.gameObject.SetActive(isCB);

        if (isCB)
        {
            helperSprite.sprite = helpers[ledColor];
        }

        indicatorStage1.color = launchingMissile.GetColor();
        indicatorStage2.color = launchingMissile.GetColor();
        indicatorStage3.color = launchingMissile.GetColor();
        // The missile stays inactive until Launch, which also defers its Start and the velocity
        // Start sets.
        launchingMissile.gameObject.SetActive(false);

        source.PlayOneShot(warningSfx, PlayerPrefs.GetFloat("sfx_volume"));
    }

    public void CancelLaunch()
    {
        if (launchingMissile != null)
        {
            Destroy(launchingMissile.gameObject);
        }

        indicatorStage1.gameObject.SetActive(false);
        indicatorStage2.gameObject.SetActive(false);
        indicatorStage3.gameObject.SetActive(false);
        helperSprite.gameObject.SetActive(false);

        isLaunching = false;
        // LaunchMissile sets launchTime but not currentTime, so both are cleared here for the next
        // countdown.
        currentTime = 0;
        launchTime = 0;
    }

    void Launch()
    {
        indicatorStage1.gameObject.SetActive(false);
        indicatorStage2.gameObject.SetActive(false);
        indicatorStage3.gameObject.SetActive(false);
        helperSprite.gameObject.SetActive(false);

        // The AI reads the heading from cachedVelocity, which the missile only fills on its first
        // Update; without it a missile just launched has no heading and the AI's walk never ends.
        launchingMissile.cachedVelocity = launchingMissile.initialVelocity;
        launchingMissile.gameObject.SetActive(true);

        source.PlayOneShot(launchSfx, PlayerPrefs.GetFloat("sfx_volume"));
    }

    void Update()
    {
        if (isTutorial)
        {
            UpdateSite(Time.unscaledDeltaTime);
        }
    }

    public void UpdateSite(float dt)
    {
        if (isLaunching)
        {
            currentTime += dt;
            launchingMissile.timeUntilLaunch = launchTime - currentTime;
            // Example: at 1.5 of 3 seconds the first test fails and the second passes, so two
            // lights show.
            if (currentTime < launchTime / 3)
            {
                indicatorStage1.gameObject.SetActive(true);
                indicatorStage2.gameObject.SetActive(false);
                indicatorStage3.gameObject.SetActive(false);
            }
            else if (currentTime < 2 * launchTime / 3)
            {
                indicatorStage1.gameObject.SetActive(true);
                indicatorStage2.gameObject.SetActive(true);
                indicatorStage3.gameObject.SetActive(false);
            }
            else
            {
                indicatorStage1.gameObject.SetActive(true);
                indicatorStage2.gameObject.SetActive(true);
                indicatorStage3.gameObject.SetActive(true);
            }
            if (currentTime >= launchTime)
            {
                launchingMissile.timeUntilLaunch = 0;
                // State is reset before Launch, so a later LaunchMissile counts from zero.
                currentTime = 0;
                launchTime = 0;
                isLaunching = false;
                Launch();
            }
        }
    }
}
