/*
 * Steps one grid unit per Move call in direction (vx, vy). Before stepping, it turns on any
 * reflector at its current position that is not repositioning, and plays any note there. Then, if
 * the target cell holds an Obstacle that is neither a reflector nor a gate, it reverses direction
 * and lands on the opposite side instead.
 */
using UnityEngine;

public class Visitor : MonoBehaviour {
    public int vx; //1 or -1
    public int vy; //1 or -1

    public void Move() {
        // A zero-direction raycast returns the colliders that overlap the point itself.
        RaycastHit2D[] hits1 = Physics2D.RaycastAll(transform.position, Vector2.zero);
        foreach (var hit in hits1) {
            Reflector reflector = hit.transform.GetComponent<Reflector>();
            if (reflector != null)
            {
                if (reflector.isRepositioning)
                {
                    continue;
                }
                if (reflector.orientationNW) {
                    // The turn matches Reflector.Redirect. With orientationNW, vx = 1 gives vy =
                    // -1 and vy = 1 gives vx = -1; otherwise the sign is kept.
                    if (Mathf.Abs(vx) > 0) {
                        vy = -vx;
                        vx = 0;
                    } else {
                        vx = -vy;
                        vy = 0;
                    }
                } else {
                    if (Mathf.Abs(vx) > 0) {
                        vy = vx;
                        vx = 0;
                    } else {
                        vx = vy;
                        vy = 0;
                    }
                }
            } else
            {
                Note note = hit.transform.GetComponent<Note>();
                if (note != null)
                {
                    note.PlayNote();
                }
            }
        }
        Vector2 newPos = new Vector2(transform.position.x + vx, transform.position.y + vy);
        RaycastHit2D[] hits2 = Physics2D.RaycastAll(newPos, Vector2.zero);
        foreach (var hit in hits2) {
            if (hit.transform.CompareTag("Obstacle")) {
                // Obstacle-tagged reflectors and gates do not block, so the step goes onto them;
                // only the first obstacle found is considered.
                if (hit.transform.GetComponent<Reflector>() != null || hit.transform.GetComponent<Gate>() != null) {
                    break;
                }
                // Moving right from x = 3 into a wall at 4 puts the visitor at 2, one step back
                // past its start, heading left.
                newPos.x -= 2 * vx;
                newPos.y -= 2 * vy;
                vx = -vx;
                vy = -vy;
                break;
            }
        }
        transform.position = newPos;
    }
}
