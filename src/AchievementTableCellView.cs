/*
 * Fills one achievement cell. A positive stored value under the achievement's key counts as
 * unlocked. A hidden achievement that is still locked shows placeholder text instead of its name
 * and tooltip, and the unlocked state decides which of the two icons is visible.
 */
using UnityEngine;
using UnityEngine.UI;

public class AchievementTableCellView : MonoBehaviour {
    public Text titleText;
    public Text tooltipText;
    public Image defaultIcon;
    public Image icon;

    public void SetupWithAchievement(Achievement achievement, bool isHidden) {
        bool isUnlocked = ZPlayerPrefs.GetInt(achievement.playerPrefKey) > 0;

        if(isHidden && !isUnlocked) {
            titleText.text = I2.Loc.ScriptLocalization.Get("Achievements/ach_hidden");
            tooltipText.text = I2.Loc.ScriptLocalization.Get("Achievements/ach_hidden_desc");
        } else {
            titleText.text = I2.Loc.ScriptLocalization.Get(achievement.name).ToUpper();
            tooltipText.text = I2.Loc.ScriptLocalization.Get(achievement.tooltip);
        }

        defaultIcon.gameObject.SetActive(!isUnlocked);
        icon.gameObject.SetActive(isUnlocked);
        // The sprite is set even while locked, but it only appears once icon is active.
        icon.sprite = achievement.image;
    }
}
