/*
 * Pages through the children of its own transform, activating only the window that starts at
 * currentIndex, and shows the up and down buttons when content lies before or after that window.
 */
using UnityEngine;
using UnityEngine.UI;

public class TableView : MonoBehaviour
{
    public Vector2 itemSize;
    public int currentIndex;
    public GameObject upButton;
    public GameObject downButton;
    public LayoutElement tableFooter;

    private int itemsPerPage = 4;

    void Start()
    {
        RectTransform rect = transform as RectTransform;
        
        float width = rect.rect.width;
        float height = rect.rect.height;
        float aspect = itemSize.x / itemSize.y;
        
        itemsPerPage = CalculateItemsPerPage(width, height, aspect);
        
        UpdateTable();
    }

    private int CalculateItemsPerPage(float width, float height, float ratio)
    {
        // Only height is used; for example, a 400-high rect with 95-high items gives
        // RoundToInt(4.21) = 4 per page.
        return Mathf.RoundToInt(height / itemSize.y);
    }

    private void OnEnable()
    {
        UpdateTable();
    }

    private void Update()
    {
        UpdateButtons();
    }

    /// <summary>
    /// Update stops while disabled, so the buttons are hidden here rather than left showing.
    /// </summary>
    private void OnDisable()
    {
        upButton.SetActive(false);
        downButton.SetActive(false);
    }

    private void UpdateTable()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            GameObject item = transform.GetChild(i).gameObject;
            item.SetActive(i >= currentIndex && i < (currentIndex + itemsPerPage));

            if (tableFooter != null && tableFooter.Equals(item.GetComponent<LayoutElement>()))
            {
                // The footer stretches over the slots its page leaves empty: with 4 per page, a
                // footer at child 6 gets 4 - 2 = 2.
                tableFooter.flexibleHeight = itemsPerPage - (i % itemsPerPage);
            }
        }

        UpdateButtons();
    }

    private void UpdateButtons()
    {
        upButton.SetActive(currentIndex > 0);
        // Compares against childCount minus one: with 8 children and 4 per page, index 0 shows the
        // button (4 < 7), but index 4 hides it (8 is not below 7).
        downButton.SetActive(currentIndex + itemsPerPage < transform.childCount - 1);
    }

    public void PageDown()
    {
        currentIndex += itemsPerPage;
        UpdateTable();
    }
    
    public void PageUp()
    {
        currentIndex -= itemsPerPage;
        UpdateTable();
    }
}
