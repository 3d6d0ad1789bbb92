/*
 * A missile or laser body. Setting its type sets its colour, based on colour-blind mode, and its
 * speed, rescaling any current velocity. Each frame it mirrors its position and remembers its last
 * non-zero velocity, and lasers step through obstacles on a fixed tick. After Kill it stops,
 * fades, and is destroyed one second later.
 */
using UnityEngine;

public class Missile : MonoBehaviour
{
    private MissileType missileType;

    public bool inhibited = false;

    /// <summary>
    /// Holds the last velocity above 0.01, so OnEnable can restore motion after the object is
    /// disabled and re-enabled.
    /// </summary>
    public Vector2 cachedVelocity;

    private float lifeTime;

    private const float LASER_BOUNCE_TIME = 0.03f; //33.3... Hz
    private float dt;

    public MissileType MissileType
    {
        get { return missileType; }
        set
        {
            missileType = value;
            bool isCB = PlayerPrefs.GetInt("color_blind_mode") == 1;
            switch (missileType)
            {
                case MissileType.Slow:
                    if (isCB)
                    {
                        SetColor(Color.yellow);
                    }
                    else
                    {
                        SetColor(new Color32(219, 59, 0, 255));
                    }
                    // Speeds double per tier: 1.6, 3.2 and 6.4, with lasers at 0.1.
                    initialSpeed = 1.6f;
                    break;

                case MissileType.Medium:
                    if (isCB)
                    {
                        SetColor(new Color32(60, 131, 195, 255));

                    }
                    else
                    {
                        SetColor(new Color32(97, 193, 50, 255));
                    }
                    initialSpeed = 3.2f;
                    break;

                case MissileType.Fast:
                    if (isCB)
                    {
                        SetColor(new Color(.25f, .25f, 1f));
                    }
                    else
                    {
                        SetColor(new Color32(60, 131, 195, 255));
                    }
                    initialSpeed = 6.4f;
                    break;

                case MissileType.Laser:
                    if (isCB)
                    {
                        SetColor(Color.white);
                    }
                    else
                    {
                        SetColor(Color.yellow);
                    }
                    initialSpeed = .1f;
                    break;
            }

            if (body.velocity.magnitude > 0)
            {
                // Keeps the heading and sets the speed: a fast missile moving at (0,-6.4) that
                // turns medium moves at (0,-3.2). A still body stays still.
                body.velocity *= initialSpeed / body.velocity.magnitude;
            }
        }
    }
    private float deathTimer = 1f;
    public bool isScored;

    public Reflector lastReflector;
    public int bounces = 0;

    public float timeUntilLaunch;

    public Vector2 position;

    public float initialSpeed;
    public Vector2 initialVelocity;

    public Rigidbody2D body;
    SpriteRenderer coreRenderer;
    TrailRenderer trailRenderer;

    Transform laserCurrent;

    public bool isDead;

    private Color missileColor;

    void Awake()
    {
        body = GetComponent<Rigidbody2D>();
        coreRenderer = GetComponent<SpriteRenderer>();
        trailRenderer = GetComponent<TrailRenderer>();
    }

    void Start()
    {
        // initialVelocity must be set before the first frame the missile is active.
        body.velocity = initialVelocity;
    }

    void OnEnable()
    {
        if (cachedVelocity.magnitude > .01f)
        {
            body.velocity = cachedVelocity;
        }
    }

    void Update()
    {
        position = transform.position;

        lifeTime += Time.deltaTime;

        if (body.velocity.magnitude > .01f)
        {
            cachedVelocity = body.velocity;
        }
        if (missileType == MissileType.Laser && !isDead)
        {
            // Example at 60 frames per second: dt reaches 0.017 and the method returns; next frame
            // dt is 0.033, so a step runs and 0.003 carries over. A step therefore runs about
            // every other frame.
            dt += Time.deltaTime;
            if (dt < LASER_BOUNCE_TIME)
            {
                return;
            }
            else
            {
                dt -= LASER_BOUNCE_TIME;
            }

            if (lifeTime > 1f)
            {
                AchievementStore.instance.CompleteAchievement(0, false);
            }

            // The ray follows the current velocity with no length limit.
            var hits = Physics2D.RaycastAll(transform.position, body.velocity);
            foreach (var hit in hits)
            {
                if (hit.collider.CompareTag("Obstacle"))
                {
                    var reflector = hit.collider.GetComponent<Reflector>();
                    // laserCurrent stops the laser redirecting off the reflector it was just
                    // placed on. A reflector that is being dragged is skipped.
                    if (reflector != null && !reflector.isRepositioning && laserCurrent != hit.transform) //Quick fix for the bug where the missile gets stuck in a deflector
                    {
                        laserCurrent = hit.transform;
                        // The laser jumps to the collider's center before its body is passed to
                        // Redirect; at speed 0.1 its progress comes mostly from these jumps.
                        transform.position = (Vector2)hit.transform.position + hit.collider.offset;
                        reflector.Redirect(body);
                        break;
                    }
                    else if (hit.collider.GetComponent<Aperture>()
                        || hit.collider.GetComponent<Teleporter>())
                    {
                        // An opening named Border takes the laser at the exact hit point; other
                        // apertures and teleporters take it at their collider center.
                        if (hit.transform.name.Equals("Border"))
                        {
                            transform.position = hit.point;
                            break;
                        }
                        else
                        {
                            transform.position = (Vector2)hit.transform.position + hit.collider.offset;
                            break;
                        }

                    }
                }
            }
        }

        if (isDead)
        {
            deathTimer -= Time.deltaTime;
            // Alpha shrinks by a factor of 1.1 each frame. At 60 frames per second it falls to
            // about 0.003 of its start within the one second before destruction.
            missileColor.a /= 1.1f;
            SetColor(missileColor);
            if (deathTimer < 0)
            {
                Destroy(gameObject);
            }
        }
    }

    public void SetColor(Color c)
    {
        missileColor = c;

        coreRenderer.color = c;
        c.a = .75f;
        // The trail starts at alpha 0.75 and fades to transparent at its end.
        trailRenderer.startColor = c;

        c.a = 0;
        trailRenderer.endColor = c;
    }

    public Color GetColor()
    {
        return missileColor;
    }

    public void Kill(bool scored)
    {
        // Zeroing the velocity leaves cachedVelocity at its pre-death value, since Update caches
        // only speeds above 0.01.
        isScored = scored;
        isDead = true;
        body.velocity = Vector2.zero;
    }
}
