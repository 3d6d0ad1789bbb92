/*
 * Shows up to three life bars and, when HP rises between updates, a short "+n" popup; a rise of
 * two or more at once also completes achievement 5.
 */
using I2.Loc;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class HPView : MonoBehaviour
{
    public GameObject bar1;
    public GameObject bar2;
    public GameObject bar3;
    public Text oneUpText;
    /// <summary>
    /// Starts at 3, so the first update shows a popup only if HP already exceeds 3.
    /// </summary>
    private int lastHP = 3;    // ライフ増加を調べるときに参照する

    public void UpdateUI(GameModel gameModel)
    {
        // ライフ増加があれば画面に表示する
        bar1.SetActive(gameModel.hp > 0);
        bar2.SetActive(gameModel.hp > 1);
        bar3.SetActive(gameModel.hp > 2);

        if (lastHP < gameModel.hp)
        {
            // Example: lastHP 1 and hp 3 show "+2" and trigger the achievement.
            oneUpText.text = "+" + (gameModel.hp - lastHP);
            StopCoroutine("OneUpAnimation");
            StartCoroutine("OneUpAnimation");

            // 一度に2以上回復したら、実績解除
            if (gameModel.hp - lastHP >= 2)
                AchievementStore.instance.CompleteAchievement(5, false);
        }
        lastHP = gameModel.hp;
    }

    /// <summary>
    /// Fades the text in while sliding it from y -10 to 0 over 0.5 s, holds it for 1 s, then hides
    /// it. It uses scaled time, so it freezes while Time.timeScale is 0.
    /// </summary>
    IEnumerator OneUpAnimation()
    {
        oneUpText.gameObject.SetActive(true);
        var pos = oneUpText.rectTransform.anchoredPosition;
        var c = oneUpText.color;
        c.a = 0;
        pos.y = -10;
        oneUpText.color = c;
        oneUpText.rectTransform.anchoredPosition = pos;
        
        c.a = 1;
        pos.y = 0;
        float t = 0;
        while (t < 0.5f)
        {
            t += Time.deltaTime;
            oneUpText.color = Color.Lerp(oneUpText.color, c, t);
            oneUpText.rectTransform.anchoredPosition = Vector2.Lerp(oneUpText.rectTransform.anchoredPosition, pos, t);
            yield return 0;
        }

        yield return new WaitForSeconds(1f);
        oneUpText.gameObject.SetActive(false);
    }
}
