/*
 * Moves a ghost marker toward targetPosition and turns its mesh toward targetRotation, both
 * smoothed in unscaled time. While the target is more than 0.3 from gatePosition, it draws a green
 * Vectrosity line from the ghost to just short of the gate. When the target is that close and
 * shouldTurn is set, it shows a looping tap hint instead.
 */
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

public class GateGhost : MonoBehaviour
{
    public Vector2 targetPosition;
    public Vector3 gatePosition;

    private const float lerpSpeed = 4;

    public float targetRotation;
    public SpriteRenderer tapSprite;
    public TextMesh tooltip;
    public Transform mesh; //Transform for the actual gate part which transitions between the different rotations.

    public bool shouldTurn = false;

    private float t;
    private const float duration = .5f;

    VectorLine line;

    void Awake()
    {
        targetPosition = transform.position;
        line = new VectorLine("GG", new List<Vector3>(), 30);
        line.endCap = "default";
        Color c = new Color32(120, 193, 50, 255);
        line.color = c;
        line.SetEndCapColor(c);
        line.layer = 2;
    }

    void Update()
    {
        float tLerp = Time.unscaledDeltaTime * lerpSpeed;
        transform.position = Vector2.Lerp(transform.position, targetPosition, tLerp);
        mesh.eulerAngles = Vector3.Lerp(mesh.eulerAngles, new Vector3(0, 0, targetRotation), tLerp);

        bool closeEnough = ((Vector2)gatePosition - targetPosition).magnitude < .3f;
        tapSprite.gameObject.SetActive(closeEnough && shouldTurn);

        if (shouldTurn && closeEnough)
        {
            TapAnimation();
        }

        // The points are cleared and redrawn every frame, so the line vanishes as soon as the
        // target comes within 0.3 of the gate.
        line.points3.Clear();

        if ((targetPosition - (Vector2)gatePosition).magnitude > .3f)
        {
            line.points3.Add(transform.position);
            line.points3.Add(gatePosition + (transform.position - gatePosition).normalized * .25f);
        }

        line.Draw3D();
    }

    /// <summary>
    /// Clearing the points and drawing the empty line removes it from view while the ghost is
    /// disabled.
    /// </summary>
    void OnDisable()
    {
        line.points3.Clear();
        line.Draw3D();
    }

    private void TapAnimation()
    {
        Vector2 pos1 = new Vector2(.45f, -.6f);
        Vector2 pos2 = new Vector2(.30f, -.4f);
        Color c1 = new Color(0.9137255f, 0.9137255f, 0.9137255f, 0.2f);
        Color c2 = new Color(0.9137255f, 0.9137255f, 0.9137255f, 0.8f);

        t += Time.unscaledDeltaTime;
        if (t > 1f)
        {
            t = 0f;
        }
        // t wraps at 1, but progress is t divided by 0.5 and Lerp clamps. So the hint slides and
        // brightens during the first half second and holds still during the second.
        float progress = t / duration;
        tapSprite.transform.localPosition = Vector2.Lerp(pos1, pos2, progress);
        Color c = Color.Lerp(c1, c2, progress);
        tapSprite.color = c;
        tooltip.color = c;
    }
}
