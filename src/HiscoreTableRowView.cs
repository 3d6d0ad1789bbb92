/*
 * Fills one leaderboard row from a Hiscore. The row whose id matches the stored network id shows
 * the locally saved player name in gold, and other rows show the server name in light grey. The
 * score column switches between the normal score and the sudden death score.
 */
using UnityEngine;
using UnityEngine.UI;

public class HiscoreTableRowView : MonoBehaviour {
    
    public Text rankText;
    public Text nameText;
    public Text scoreText;
    public Text trophyText;

    public GameObject trophy;

    public void SetHiscore(Hiscore hiscore, int rank, bool isSD) {
        rankText.text = rank.ToString();
        if (ZPlayerPrefs.GetInt("network_id") == hiscore.id) {
            nameText.text = PlayerPrefs.GetString("player_name");
            rankText.color = new Color(1, .84313726f, 0);
            nameText.color = new Color(1, .84313726f, 0);
        } else {
            nameText.text = hiscore.name;
            rankText.color = new Color(.9137255f, .9137255f, .9137255f);
            nameText.color = new Color(.9137255f, .9137255f, .9137255f);
        }

        // Covers both an empty local name and an empty server name.
        if (nameText.text.Equals("")) {
            nameText.text = I2.Loc.ScriptLocalization.Get("Leaderboard/ldbd_default_name");
        }

        if (isSD) {
            scoreText.text = hiscore.sdScore.ToString();
        } else {
            scoreText.text = hiscore.score.ToString();
        }

        trophy.SetActive(hiscore.star > 0 && !isSD);
        trophyText.text = hiscore.star.ToString();
    }
}
