/*
 * Lays out leaderboard rows and fills them from a page of scores whose ranks count on from start.
 * The rows are created on the first DisplayHiscore call, and their count is fitted to the
 * container height. A filler element takes up the space of unused rows.
 */
using UnityEngine;
using UnityEngine.UI;

public class HiscoreTableView : MonoBehaviour {
    private HiscoreTableRowView[] rows;
    
    public LayoutElement rowEnd;
    public Vector2 itemSize;
    public RectTransform container;
    public HiscoreTableRowView hiscoreTableRowPrefab;

    public int rowCount;

    private void InitializeCells() {
        CalculateItemsPerPage();

        rows = new HiscoreTableRowView[rowCount];
        for (var i = 0; i < rowCount; i++) {
            var hiscoreTableRow = Instantiate(hiscoreTableRowPrefab);
            hiscoreTableRow.transform.SetParent(container, false);
            // Only even rows keep their background image, which gives alternating stripes.
            hiscoreTableRow.GetComponent<Image>().enabled = i % 2 == 0;

            rows[i] = hiscoreTableRow;
        }
        // Keeps the filler element after all newly created rows.
        rowEnd.transform.SetAsLastSibling();
    }

    public int CalculateItemsPerPage() {
        float containerHeight = container.rect.height;
        // Rounds to the nearest multiple of 5, with a minimum of 5. Example: an 800-high container
        // with 60-high items gives 13.3, which is 2.67 fives, rounded to 3, so 15 rows.
        rowCount =  Mathf.Max(1, Mathf.RoundToInt(containerHeight / itemSize.y / 5)) * 5;

        return rowCount;
    }

    public void DisplayHiscore(Hiscore[] scores, int start, bool isSD) {
        int numDisplayed = 0;
        if (rows == null) {
            InitializeCells();
        }
        for (int i = 0; i < rows.Length; i++) {
            HiscoreTableRowView rowView = rows[i];
            rowView.gameObject.SetActive(scores != null && i < scores.Length);

            if (rowView.gameObject.activeSelf) {
                // Ranks are one-based: with start 20 the first row shows rank 21.
                rowView.SetHiscore(scores[i], start + i + 1, isSD);
                numDisplayed++;
            }
        }
        rowEnd.flexibleHeight = rows.Length - numDisplayed;
        bool active = (scores == null || scores.Length < rows.Length);
        rowEnd.gameObject.SetActive(active);
    }
}
