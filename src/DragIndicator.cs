/*
 * Shows a movement arrow on each side of a dragged piece unless an obstacle lies within one unit
 * in that direction.
 */
using UnityEngine;

public class DragIndicator : MonoBehaviour
{
    public GameObject upIndicator;
    public GameObject downIndicator;
    public GameObject leftIndicator;
    public GameObject rightIndicator;

    /// <summary>
    /// Each direction casts one ray of length 1. Any Obstacle-tagged hit other than this object's
    /// parent marks that side as blocked and hides its arrow, so a neighbour one cell above hides
    /// only the up arrow.
    /// </summary>
    public void updateIndicators() {
        RaycastHit2D[] hitsUp = Physics2D.RaycastAll(transform.position, Vector2.up, 1f);
        RaycastHit2D[] hitsDown = Physics2D.RaycastAll(transform.position, Vector2.down, 1f);
        RaycastHit2D[] hitsLeft = Physics2D.RaycastAll(transform.position, Vector2.left, 1f);
        RaycastHit2D[] hitsRight = Physics2D.RaycastAll(transform.position, Vector2.right, 1f);

        bool up = false;
        bool down = false;
        bool left = false;
        bool right = false;

        foreach (RaycastHit2D hit in hitsUp) {
            if ((hit.transform != transform.parent) && (hit.transform.CompareTag("Obstacle"))) {
                up = true;
            }
        }

        foreach (RaycastHit2D hit in hitsDown) {
            if ((hit.transform != transform.parent)&& (hit.transform.CompareTag("Obstacle"))) {
                down = true;
            }
        }

        foreach (RaycastHit2D hit in hitsLeft) {
            if ((hit.transform != transform.parent)&& (hit.transform.CompareTag("Obstacle"))) {
                left = true;
            }
        }

        foreach (RaycastHit2D hit in hitsRight) {
            if ((hit.transform != transform.parent)&& (hit.transform.CompareTag("Obstacle"))) {
                right = true;
            }
        }
  
        // Arrows show where a side is free. Gate calls this every frame while the piece is
        // dragged.
        upIndicator.SetActive(!up);
        downIndicator.SetActive(!down);
        leftIndicator.SetActive(!left);
        rightIndicator.SetActive(!right);
    }
}
