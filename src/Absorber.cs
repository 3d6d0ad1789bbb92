/*
 * Swallows one non-laser missile, then waits out a five-second cooldown that shows a countdown
 * label. Clicking toggles the absorber on or off, but only when it is neither cooling down nor
 * being dragged.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Absorber : Gate, IPointerClickHandler
{
    public bool isActive = true;

    public const float CD = 5f;
    public TextMesh indicator;

    float charge;

    void Update()
    {
        // Gate's drag, fade and movement run first, so the half opacity set below for an inactive
        // or charging absorber wins for this frame.
        base.Update();

        charge = Mathf.Max(0, charge - Time.deltaTime);
        indicator.gameObject.SetActive(charge > 0);

        if (!isActive)
        {
            fader.SetOpacity(.5f);
        }

        if (charge > 0)
        {
            fader.SetOpacity(.5f);
            // t is one minus the fractional part of charge. At charge 3.7 the label reads 4 and t
            // is 0.3, so within each second the digit rises, shrinks and fades.
            float t = 1 - charge + (int)charge;
            indicator.text = Mathf.CeilToInt(charge).ToString();
            var v = (Vector2)indicator.transform.localPosition;
            v.y = Mathf.Lerp(0, .2f, t);
            indicator.transform.localPosition = v;
            indicator.characterSize = Mathf.Lerp(.08f, .06f, t);
            indicator.color = Color.Lerp(Color.white, new Color(1, 1, 1, .2f), t);
        }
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
            if (missile.MissileType != MissileType.Laser && charge <= 0)
            {
                charge = CD;
                missile.Kill(false);
                if (GameController.instance != null)
                {
                    GameController.instance.OnUselessTrigger();
                }
            }
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (charge > 0 || isRepositioning) return;
        isActive = !isActive;
    }


}
