/*
 * Shows a single toast with an achievement's icon. It hides itself at start; each
 * DisplayAchievement call shows it and restarts a coroutine that slides it in from 30 units to the
 * right while fading its parts in, holds it, then hides it again. Timing uses unscaled time, so
 * the toast runs while the game is paused.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class AchievementToastView : MonoBehaviour
{
    public static AchievementToastView instance;        // シングルトン

    public Image placeholderImage;
    public Image borderImage;
    public Image iconImage;
    public Text titleText;
    public Text placeholderText;

    // The toast's own place and colours, read once so that a restarted fade-in still ends on them.
    Vector2 toastPos;
    Color borderColor, placeholderTextColor, placeholderBGColor, titleColor;

    void Awake()
    {
        // A second copy destroys itself, so instance keeps pointing at the first one.
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;

        toastPos = GetComponent<RectTransform>().anchoredPosition;
        borderColor = borderImage.color;
        placeholderTextColor = placeholderText.color;
        placeholderBGColor = placeholderImage.color;
        titleColor = titleText.color;
        gameObject.SetActive(false);
    }

    public void DisplayAchievement(Achievement achievement)
    {
        // 実績アイコンがあれば表示する
        iconImage.sprite = achievement.image;
        iconImage.gameObject.SetActive(iconImage.sprite != null);

        // 表示中のアニメーションは止めてやり直す
        gameObject.SetActive(true);
        // Stopping by name works because the coroutine is also started by name, so a toast already
        // on screen restarts from the beginning.
        StopCoroutine("FadeInAnimation");
        StartCoroutine("FadeInAnimation");
    }

    IEnumerator FadeInAnimation()
    {
        GetComponent<RectTransform>().anchoredPosition = toastPos + new Vector2(30, 0);

        titleText.color = Color.clear;
        placeholderImage.color = Color.clear;
        iconImage.color = Color.clear;
        placeholderText.color = Color.clear;
        borderImage.color = Color.clear;

        float t = 0;
        while (t < 0.5f)
        {
            t += Time.unscaledDeltaTime;
            // Each frame moves every colour and the position a growing fraction t of the remaining
            // way, so the approach speeds up over the 0.5 s.
            titleText.color = Color.Lerp(titleText.color, titleColor, t);
            placeholderImage.color = Color.Lerp(placeholderImage.color, placeholderBGColor, t);
            iconImage.color = Color.Lerp(iconImage.color, Color.white, t);
            placeholderText.color = Color.Lerp(placeholderText.color, placeholderTextColor, t);
            borderImage.color = Color.Lerp(borderImage.color, borderColor, t);

            GetComponent<RectTransform>().anchoredPosition = Vector2.Lerp(GetComponent<RectTransform>().anchoredPosition, toastPos, t);

            // 0.5秒間animation
            yield return new WaitForEndOfFrame();
        }

        // 2秒間表示
        yield return new WaitForSecondsRealtime(2f);

        gameObject.SetActive(false);
    }
}
