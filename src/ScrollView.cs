/*
 * Turns a drag on this area into page turns by clicking the left or right button. Each click needs
 * a stretch of drag longer than 6% of the screen width along the drag's main axis.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class ScrollView : MonoBehaviour, IBeginDragHandler, IDragHandler
{
    public Button leftButton;
    public Button rightButton;

    private Vector2 startPos;
    private const float threshold = 0.06f;

    public void OnBeginDrag(PointerEventData eventData)
    {
        startPos = eventData.position;
    }

    public void OnDrag(PointerEventData eventData)
    {
        Vector2 drag = eventData.position - startPos;

        // The distance is measured against screen width: on a screen 1080 pixels wide a page turn
        // needs about 65 pixels.
        if (drag.magnitude / Screen.width > threshold)
        {
            if (Mathf.Abs(drag.x) > Mathf.Abs(drag.y))
            {
                drag.y = 0;
            }
            else
            {
                drag.x = 0;
            }

            // Dragging right or down pages left, and dragging left or up pages right; a button
            // that is hidden is never clicked.
            if (drag.x > 0 || drag.y < 0)
            {
                // Shifting left
                if (leftButton.gameObject.activeInHierarchy)
                {
                    leftButton.onClick.Invoke();
                }
            }
            else
            {
                // Shifting right
                if (rightButton.gameObject.activeInHierarchy)
                {
                    rightButton.onClick.Invoke();
                }
            }
            // Restarting from here lets one long drag turn several pages.
            startPos = eventData.position;
        }
    }
}
