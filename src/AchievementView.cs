/*
 * Drives the achievements screen. UpdateView copies a four-entry page of normal or hidden
 * achievements from AchievementStore, starting at index, into the table view, sets the paging
 * arrows, and refreshes three progress widgets from counters in ZPlayerPrefs. The player's rank is
 * requested asynchronously each time the view is enabled, and it is written into the ranking text
 * only when the call succeeds.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;

public class AchievementView : MonoBehaviour {

    private const int ROWS_PER_PAGE = 4;

    public GameObject leftButton;
    public GameObject rightButton;
    public AchievementTableView tableView;

    public Image pieStar;
    public Text progressStar;
    public Image pieHidden;
    public Text progressHidden;

    public GameObject gainPtWidget;
    public GameObject tpRankingWidget;
    public Text topText;
    public Text tpText;

    void OnEnable() {
        ServiceController.instance.FindHistar((bool success, int rank) => {
            if (success) {
                // N0 adds group separators with no decimals, so a rank of 12345 reads 12,345 in a
                // culture that groups with commas.
                topText.text = string.Format("{0:N0}", rank);
            }
        });
    }

    public void UpdateView(bool isNormal, int index) {
        // Slots past the end of the list stay null, and the table treats them as empty cells.
        // Example: with 10 normal achievements, index 8 fills two slots, and the right arrow hides
        // because 8 + 4 is not below 10.
        Achievement[] achievements = new Achievement[ROWS_PER_PAGE];
        int normalAchievementCount = AchievementStore.instance.NormalAchievementCount();
        int hiddenAchievementCount = AchievementStore.instance.HiddenAchievementCount();

        if (isNormal) {
            for (int i = 0; i < ROWS_PER_PAGE && i < normalAchievementCount - index; i++) {
                achievements[i] = AchievementStore.instance.normalAchievements[i + index];
            }
        } else {
            for (int i = 0; i < ROWS_PER_PAGE && i < hiddenAchievementCount - index; i++) {
                achievements[i] = AchievementStore.instance.hiddenAchievements[i + index];
            }
        }
        tableView.DisplayAchievements(achievements, !isNormal);
        leftButton.SetActive(index > 0);
        rightButton.SetActive(index + ROWS_PER_PAGE < (isNormal ? normalAchievementCount : hiddenAchievementCount));

        UpdateWidget1();
        UpdateWidget2();
        UpdateWidget3();
    }

    private void UpdateWidget1() { //Stars
        int unlocked = ZPlayerPrefs.GetInt("normal_achievements_completed");
        int total = AchievementStore.instance.NormalAchievementCount();

        // The cast to float comes before the division, so the pie fill is a fraction between 0 and
        // 1 instead of an integer quotient.
        pieStar.fillAmount = (float) unlocked / total;
        progressStar.text = string.Format("{0}/{1}", unlocked, total);
    }

    private void UpdateWidget2() { //Hidden
        int unlocked = ZPlayerPrefs.GetInt("hidden_achievements_completed");
        int total = AchievementStore.instance.HiddenAchievementCount();

        pieHidden.fillAmount = (float)unlocked / total;
        progressHidden.text = string.Format("{0}/{1}", unlocked, total);
    }

    private void UpdateWidget3() { //Top ranking
        int unlocked = ZPlayerPrefs.GetInt("normal_achievements_completed");
        int total = AchievementStore.instance.NormalAchievementCount();
        
        // Exactly one of the two widgets is active: gainPtWidget once every normal achievement is
        // unlocked, and the ranking widget otherwise.
        gainPtWidget.SetActive(unlocked == total);
        tpRankingWidget.SetActive(unlocked != total);

        tpText.text = ZPlayerPrefs.GetInt("trophy_points").ToString();
    }
}
