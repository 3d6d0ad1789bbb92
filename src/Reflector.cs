/*
 * A draggable gate that turns missiles through a right angle. A click outside a drag flips
 * orientationNW, and Update eases the mesh toward 0 or 90 degrees on z. A non-laser missile inside
 * the trigger is redirected once it is within 0.1 units of the centre, and the affected list stops
 * it being turned again until it leaves. Fast missiles track how many reflections in a row came
 * from this same reflector.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class Reflector : Gate, IPointerClickHandler, IBeginDragHandler, IEndDragHandler
{
    public bool orientationNW;
    public Transform mesh;

    /// <summary>
    /// Colliders already turned during their current stay; exit removes them so a later pass is
    /// turned again.
    /// </summary>
    public List<Collider2D> affected = new List<Collider2D>();
    private const float lerpSpeed = 15;

    /// <summary>
    /// True between begin and end drag, so a click that arrives while a drag is in progress does
    /// not flip the reflector.
    /// </summary>
    private bool isDragging;

    public AudioClip sfxFlip;
    public AudioClip sfxReflect;

    public new void OnBeginDrag(PointerEventData eventData)
    {
        base.OnBeginDrag(eventData);
        isDragging = true;
    }
    public new void OnEndDrag(PointerEventData eventData)
    {
        base.OnEndDrag(eventData);
        isDragging = false;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!isDragging)
        {
            ChangeOrientation();
            AchievementStore.instance.ProgressAchievement(4, true, 0, 1);
        }
    }

    public void ChangeOrientation()
    {
        orientationNW = !orientationNW;
        AudioController.instance.audioSource.PlayOneShot(sfxFlip, PlayerPrefs.GetFloat("sfx_volume"));
    }

    private new void Update()
    {
        base.Update();
        float new_z = 0;
        if (orientationNW)
        {
            new_z = 90;
        }
        Quaternion new_rotation = mesh.localRotation;
        Vector3 eulerAngles = new_rotation.eulerAngles;
	    // LerpAngle takes the shorter way round; at 60 fps the factor is about 0.25, so a turn
	    // from 0 to 90 moves about 22.5 degrees in the first frame and less in each later one,
	    // even at time scale zero.
	    eulerAngles.z = Mathf.LerpAngle(eulerAngles.z, new_z, Time.unscaledDeltaTime * lerpSpeed);
        new_rotation.eulerAngles = eulerAngles;
        mesh.localRotation = new_rotation;
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        if (isRepositioning) return;
        Missile missile = other.GetComponent<Missile>();
        if (missile != null && missile.MissileType != MissileType.Laser)
        {
            // Waiting until the missile is near the centre makes the turn happen on the
            // reflector's cell rather than where the trigger is first touched.
            if ((other.transform.position - transform.position).magnitude <= 0.1f)
            {
                if (affected.Contains(other))
                {
                    return;
                }
                affected.Add(other);
                Redirect(other.GetComponent<Rigidbody2D>());
            }
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        affected.Remove(other);
    }

    public void Redirect(Rigidbody2D otherBody)
    {
        // Speed is kept and the axis swaps: (3, 0) becomes (0, 3), or (0, -3) when orientationNW;
        // (0, 2) becomes (2, 0) or (-2, 0). Any x under 0.01 counts as vertical.
        if (Mathf.Abs(otherBody.velocity.x) > 0.01f)
        {
            otherBody.velocity = new Vector2(0, (orientationNW?-1:1)*otherBody.velocity.x);
        }
        else
        {
            otherBody.velocity = new Vector2((orientationNW?-1:1)*otherBody.velocity.y, 0);
        }
        // Snapping to the rounded reflector position removes the offset left by the 0.1 tolerance,
        // so the new path runs along the grid line.
        otherBody.position = new Vector2(Mathf.Round(transform.position.x), Mathf.Round(transform.position.y));

        Missile missile = otherBody.GetComponent<Missile>();
        if (missile != null && missile.MissileType == MissileType.Fast)
        {
            // Repeat reflections by the same reflector count up, while a different one resets the
            // count to 1; Teleporter checks for at least 2.
            if (this == missile.lastReflector)
            {
                missile.bounces++;
                Debug.Log("incrementing");
            }
            else
            {
                missile.bounces = 1;
                missile.lastReflector = this;
            }
        }

        AudioController.instance.audioSource.PlayOneShot(sfxReflect, PlayerPrefs.GetFloat("sfx_volume"));
    }
}
