/*
 * A toggleable gate that slows each missile once. Slow missiles are killed unscored, medium ones
 * become slow and fast ones become medium. The missile is then marked inhibited, so staying in the
 * trigger has no further effect.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Inhibitor : Gate, IPointerClickHandler
{
    public bool isActive = true;

    public Rigidbody2D mesh;

    void OnEnable()
    {
        // Spins the mesh body at 30 degrees per second each time the inhibitor is enabled.
        mesh.angularVelocity = 30f;
    }

    void OnTriggerStay2D(Collider2D other)
    {
        if (isRepositioning || !isActive)
        {
            return;
        }

        var missile = other.GetComponent<Missile>();
        if (missile != null)
        {
            if (!missile.inhibited)
            {
                switch (missile.MissileType)
                {
                    case MissileType.Slow:
                        missile.Kill(false);
                        break;
                    case MissileType.Medium:
                        missile.MissileType = MissileType.Slow;
                        break;
                    case MissileType.Fast:
                        missile.MissileType = MissileType.Medium;
                        break;
                }
                // Lasers pass through unchanged but are still marked and reported.
                missile.inhibited = true;
                if (GameController.instance != null)
                {
                    GameController.instance.OnUselessTrigger();
                }
            }
        }
    }

    void Update()
    {
        // Gate's update runs first, so the half opacity for an inactive inhibitor takes effect
        // this frame.
        base.Update();
        if (!isActive)
        {
            fader.SetOpacity(.5f);
        }
    }
    public void OnPointerClick(PointerEventData eventData)
    {
        if (isRepositioning) return;
        isActive = !isActive;
    }


}
