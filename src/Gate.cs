/*
 * Base for grid pieces the player drags: dragging sets isRepositioning, and pointer positions snap
 * to whole-unit cells. A move is accepted only into a cell holding no other Obstacle, and the
 * accepted cell becomes the target position. Each frame the piece slides toward that target and
 * fades to half opacity while dragged. It uses unscaled time, so it still moves when game time is
 * stopped.
 */
using UnityEngine;
using UnityEngine.EventSystems;


/*
 * All gates are dragable, which updates isRepositioning.
 */
public class Gate : MonoBehaviour,
    IBeginDragHandler,
    IDragHandler,
    IEndDragHandler
{
    public bool isRepositioning = false;
    public MeshFader fader;
    public DragIndicator dragIndicator;

    private const float lerpSpeed = 15;

    public Vector2 _targetPosition;

    public Vector2 targetPosition
    {
        get { return _targetPosition; }
        set
        {
            // The setter rounds to a whole cell and ignores repeated and blocked cells, so the
            // move sound plays once per new cell rather than on every drag event.
            Vector2 snapped = new Vector2(Mathf.Round(value.x), Mathf.Round(value.y));

            if (!_targetPosition.Equals(snapped) && !isBlocked(snapped))
            {
                _targetPosition = snapped;

                AudioController.instance.audioSource.PlayOneShot(sfxMove, PlayerPrefs.GetFloat("sfx_volume"));
            }
        }
    }

    public AudioClip sfxMove;

    public void OnBeginDrag(PointerEventData eventData)
    {
        isRepositioning = true;
    }

    public void OnDrag(PointerEventData eventData)
    {
        AttemptMoveTo(Camera.main.ScreenToWorldPoint(eventData.position));
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        isRepositioning = false;
    }

    /*
     * This function is a tad sloppy. There's a lot of checks that need to be done.
     * 
     * Check against the user's original position.
     * Find the axis of movement.
     * If blocked, check along the other axis.
     * 
     */
    public void AttemptMoveTo(Vector2 position)
    {
        Vector2 pos = position;
        pos.x = Mathf.Round(pos.x);
        pos.y = Mathf.Round(pos.y);

        if (isBlocked(pos)) //Need to cancel at least one of the axes of movement.
        {
            // Example: at (1,1), dragging to a blocked (3,2) gives diff (2,1). x dominates, so
            // (3,1) is tried first, then (1,2), and the drag is ignored if both are blocked.
            Vector2 diff = pos - (Vector2)transform.position;
            Vector2 diff2 = diff;
            if (Mathf.Abs(diff.x) > Mathf.Abs(diff.y))
            {
                diff.y = 0;
                diff2.x = 0;
            }
            else
            {
                diff.x = 0;
                diff2.y = 0;
            }
            // transform.position may be partway through its slide, so the sum is rounded again.
            pos = diff + (Vector2)transform.position;
            pos.x = Mathf.Round(pos.x);
            pos.y = Mathf.Round(pos.y);
            if (isBlocked(pos))
            {
                pos = diff2 + (Vector2)transform.position;
                pos.x = Mathf.Round(pos.x);
                pos.y = Mathf.Round(pos.y);
                if (isBlocked(pos))
                {
                    return;
                }
            }
        }

        targetPosition = pos;
    }

    protected void Start()
    {
        _targetPosition = transform.position;
        fader.SetOpacity(0);
    }

    protected void Update()
    {
        dragIndicator.gameObject.SetActive(isRepositioning);
        if (isRepositioning)
        {
            dragIndicator.updateIndicators();
        }

        float tOpacity = isRepositioning ? .5f : 1f;
        // At 60 frames per second tLerp is 0.25, so each frame the piece covers a quarter of the
        // remaining distance and the opacity an eighth.
        float tLerp = Time.unscaledDeltaTime * lerpSpeed;

        fader.SetOpacity(Mathf.Lerp(fader.GetOpacity(), tOpacity, tLerp / 2));
        transform.position = Vector2.Lerp(transform.position, targetPosition, tLerp);
    }

    public void SetOpacity(float opacity)
    {
        fader.SetOpacity(opacity);
    }

    private bool isBlocked(Vector2 potentialPos)
    {
        // A probe of radius 0.1 at the cell center finds any collider overlapping it. The piece's
        // own collider is excluded so it never blocks itself.
        Collider2D[] hits = Physics2D.OverlapCircleAll(potentialPos, .1f);
        foreach (Collider2D hit in hits)
        {
            if (hit.CompareTag("Obstacle") && hit.transform != transform) //Not us!
            {
                return true;
            }
        }
        return false;
    }

    public void SetRepositioning(bool isRepos)
    {
        isRepositioning = isRepos;
    }
}
