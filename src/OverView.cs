/*
 * Shows the game-over screen. UpdateUI writes the localized score and, once transitionOver is set
 * and a rank is known, fills in and fades in the world rank a single time. The hiscore hook slides
 * in the new-hiscore label and starts the two NoticeMeView buttons wobbling. All animations use
 * unscaled time, so they run while the game is paused.
 */
using UnityEngine;
using System.Collections;
using I2.Loc;
using UnityEngine.UI;

public class OverView : MonoBehaviour
{
    public Text scoreText;
    public Text newHiscoreText;
    public Text worldRankText;
    public bool transitionOver; // schedulerの始め方が違ったのでtransitionOverフラグで調整した

    public GameObject mainView;
    public GameObject shareView;

    public NoticeMeView shareButton;
    public NoticeMeView rankButton;

    public void UpdateUI(GameModel gameModel)
    {
        scoreText.text = I2.Loc.ScriptLocalization.Get("Game/Over/over_score").ToUpper() + " " + gameModel.score;

        // The inactive check stops repeated UpdateUI calls from restarting the rank animation,
        // because RankAnimation activates the text.
        if (transitionOver && !worldRankText.gameObject.activeSelf && gameModel.rank > 0)
        {
            string rankNoticeTextForUser = I2.Loc.ScriptLocalization.Get("Game/Over/over_world_rank");
            if (gameModel.rank < 10000)
                worldRankText.text = rankNoticeTextForUser + " " + gameModel.rank;
            else
            {
                // Ranks of 10000 and above show a percentile rounded to a whole number by N0: rank
                // 12345 of 100000 shows TOP 12%.
                worldRankText.text = string.Format("{0} TOP {1:N0}%", rankNoticeTextForUser, (float)gameModel.rank / gameModel.total * 100f);
            }
            Color textColor = new Color(233f / 255f, 233f / 255f, 233f / 255f);
            StartCoroutine(RankAnimation(textColor));
        }
    }

    public void ShowShareUI(bool shouldShow)
    {
        mainView.SetActive(!shouldShow);
        shareView.SetActive(shouldShow);
    }

    public void PlayNewHiscoreAnimation()
    {
        StartCoroutine(NewHiscoreAnimation());
        // The tiny countdowns start both buttons wobbling almost at once, with share no later than
        // rank.
        shareButton.startTime = 0.01f;
        rankButton.startTime = 0.02f;
    }

    IEnumerator NewHiscoreAnimation()
    {
        newHiscoreText.gameObject.SetActive(true);
        var pos = newHiscoreText.rectTransform.anchoredPosition;
        var c = newHiscoreText.color;
        c.a = 0;
        pos.y = -10;
        newHiscoreText.color = c;
        newHiscoreText.rectTransform.anchoredPosition = pos;

        c.a = 1;
        pos.y = 10;
        float t = 0;
        while (t < 0.5f)
        {
            t += Time.unscaledDeltaTime;
            newHiscoreText.color = Color.Lerp(newHiscoreText.color, c, t);
            newHiscoreText.rectTransform.anchoredPosition = Vector2.Lerp(newHiscoreText.rectTransform.anchoredPosition, pos, t);
            yield return 0;
        }
    }

    /// <summary>
    /// Rises from 10 units below the text's current position back to it while fading from clear to
    /// textColor. The new-hiscore label instead moves between the fixed heights -10 and 10.
    /// </summary>
    IEnumerator RankAnimation(Color textColor)
    {
        worldRankText.gameObject.SetActive(true);
        var pos = worldRankText.rectTransform.anchoredPosition;
        var c = textColor;
        c.a = 0;
        pos.y -= 10;
        worldRankText.color = c;
        worldRankText.rectTransform.anchoredPosition = pos;

        c.a = 1;
        pos.y += 10;
        float t = 0;
        while (t < 0.5f)
        {
            t += Time.unscaledDeltaTime;
            worldRankText.color = Color.Lerp(worldRankText.color, c, t);
            worldRankText.rectTransform.anchoredPosition = Vector2.Lerp(worldRankText.rectTransform.anchoredPosition, pos, t);
            yield return 0;
        }
    }
}
