/*
 * Shows one page of achievements in a fixed set of child cells. Cells with no entry are hidden,
 * and a filler element stretches over the unused space so the layout keeps its height.
 */
using UnityEngine;
using UnityEngine.UI;

public class AchievementTableView : MonoBehaviour {

    private AchievementTableCellView[] cells = new AchievementTableCellView[0];

    public Toggle regularToggle;
    public Toggle hiddenToggle;
    public LayoutElement rowEnd;

    void Awake() {
        // Passing true also collects inactive cells, so cells hidden by an earlier page are still
        // found and reused.
        cells = GetComponentsInChildren<AchievementTableCellView>(true);
    }

    public void DisplayAchievements(Achievement[] achievements, bool isHidden) {
        int numDisplayed = 0;

        for (int i = 0; i < cells.Length; i++) {
            AchievementTableCellView cell = cells[i];

            bool shouldShow = achievements != null && i < achievements.Length && achievements[i] != null;
            cell.gameObject.SetActive(shouldShow);

            if (shouldShow) {
                cell.SetupWithAchievement(achievements[i], isHidden);
                numDisplayed++;
            }
        }

        regularToggle.isOn = !isHidden;
        hiddenToggle.isOn = isHidden;
        // Example: 4 cells with 2 entries shown give the filler a flexible height of 2.
        rowEnd.flexibleHeight = cells.Length - numDisplayed;
        bool active = (achievements == null || achievements.Length < cells.Length || achievements[achievements.Length - 1] == null);
        rowEnd.gameObject.SetActive(active);
    }
}
