/*
 * Holds the achievement page state, normal or trophy mode plus the first row index, and hands it
 * to achievementView every frame. Paging moves four rows at a time, and switching mode returns to
 * the first page.
 */
using UnityEngine;
using UnityEngine.UI;

public class AchievementController : MonoBehaviour
{
    public AchievementView achievementView;
    const int ROWS_PER_PAGE = 4;        // 実績ページ上のボックスは4つまで表示できる
    bool isDisplayingNormal = true;     // 解除可能実績を表示モードなら真、トロフィーを表示モードなら偽
    int displayIndex = 0;               // 前に表示したトロフィー番号

    public void PreviousPage()
    {
        displayIndex -= ROWS_PER_PAGE;
    }

    public void NextPage()
    {
        displayIndex += ROWS_PER_PAGE;
    }

    public void SwitchToStar()
    {
        // SwitchToStar selects the normal list, and SwitchToHidden selects the trophy list.
        displayIndex = 0;
        isDisplayingNormal = true;
    }

    public void SwitchToHidden()
    {
        displayIndex = 0;
        isDisplayingNormal = false;
    }

    void Update()
    {
        achievementView.UpdateView(isDisplayingNormal, displayIndex);

    }

    /// <summary>
    /// あるボタンが押された時の呼び出される：トロフィー獲得ポイントと解除可能実績の状態を更新する
    /// </summary>
    public void GainTrophyPoint()
    {
        // Resets the normal achievements, then adds one trophy point and flags a pending upload
        // before asking ServiceController to check it.
        AchievementStore.instance.ResetNormal();
        int point = ZPlayerPrefs.GetInt("trophy_points");
        ZPlayerPrefs.SetInt("trophy_points", point + 1);

        // トロフィーを獲ってもサーバー上の獲得トロフィー数は0なので同期する
        PlayerPrefs.SetInt("pending_hiscore", 1);
        ServiceController.instance.CheckPendingUpdate();
    }
}
