/*
 * Fills the leaderboard screen from a LeaderboardModel. UpdateView picks the rank for the first
 * widget and derives the percentile and medal tier from the world rank in the second. It shows the
 * regular or SD panel in the third, then sets the page, the arrows and the tab toggles. Every rank
 * text reads unranked when there is no local high score in the board's mode, whatever rank the
 * model holds.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardView : MonoBehaviour
{
    /// <summary>
    /// Used only to decide whether the right arrow shows; it stays 10 until CalculateRowsPerPage
    /// copies the table's own page size.
    /// </summary>
    private int rowsPerPage = 10;
    public GameObject leftButton;
    public GameObject rightButton;
    public Text loadingText;
    public GameObject container;
    public Toggle globalToggle;
    public Toggle playerToggle;
    public Toggle friendToggle;
    public HiscoreTableView tableView;

    public GameObject facebookButton;

    public Text nameText;
    public Text playerRankText;
    public Text rankTitleText;
    public MedalView medalView;
    public Text topRankText;
    public Text rankNameText;

    public GameObject regularModeView;
    public GameObject sdModeView;

    public GameObject switchModeView;

    public NameChangeView nameChangeView;

    private string hiscoreKey = "hiscore";

    public int CalculateRowsPerPage()
    {
        rowsPerPage = tableView.CalculateItemsPerPage();
        return rowsPerPage;
    }

    public void UpdateView(LeaderboardModel model)
    {
        hiscoreKey = model.isSD ? "sd_hiscore" : "hiscore";
        // The login button replaces the table only on the friend tab, and only when the stored id
        // or the friends permission is missing.
        bool showFBLogin = (model.state == LeaderboardState.Friend)
            && (!ZPlayerPrefs.HasKey("facebook_id")
                || !FBController.instance.CheckLeaderboardPermission());

        // Widget 1
        if (model.state == LeaderboardState.Friend)
        {
            // The friend rank is still compared with the world total, so a friend rank beyond that
            // total reads as unranked.
            UpdateWidget1(model.friendRank, model.totalPlayers, true);
        }
        else
        {
            UpdateWidget1(model.playerRank, model.totalPlayers, false);
        }

        // Widget 2
        UpdateWidget2(model.playerRank, model.totalPlayers);        

        // Widget 3
        UpdateWidget3(model.isSD);
        
        // Page
        int total;
        // Friend pages run over the loaded friend list, which counts as 0 while it is null.
        if (model.state == LeaderboardState.Friend)
        {
            total = model.friendRankings == null ? 0 : model.friendRankings.Length;            
        }
        else
        {
            total = model.totalPlayers;
        }
        UpdatePage(model.currentPage, model.pageStart, total, showFBLogin, model.isSD);

        // The medal is hidden while the name editor is open.
        medalView.gameObject.SetActive(!nameChangeView.gameObject.activeInHierarchy);

        // Tabs
        globalToggle.isOn = model.state == LeaderboardState.Global;
        playerToggle.isOn = model.state == LeaderboardState.Player;
        friendToggle.isOn = model.state == LeaderboardState.Friend;
    }

    private void UpdateWidget1(int rank, int total, bool isFriend)
    {
        // Player rank
        if (isFriend)
        {
            rankTitleText.text = I2.Loc.ScriptLocalization.Get("Leaderboard/ldbd_friend_rank");
        }
        else
        {
            rankTitleText.text = I2.Loc.ScriptLocalization.Get("Leaderboard/ldbd_world_rank");
        }

        // A rank below 1 means no rank yet and shows a dash; otherwise a rank of 12345 shows as
        // 12,345.
        if (ZPlayerPrefs.GetInt(hiscoreKey) < 1 || rank > total)
        {
            playerRankText.text = I2.Loc.ScriptLocalization.Get("Leaderboard/ldbd_unranked").ToUpper();
        }
        else if (rank < 1)
        {
            playerRankText.text = "-";
        }
        else
        {
            playerRankText.text = string.Format("{0:N0}", rank);
        }

        // Player name
        nameText.text = PlayerPrefs.GetString("player_name");
        if (nameText.text.Equals(""))
        {
            nameText.text = I2.Loc.ScriptLocalization.Get("Leaderboard/ldbd_default_name");
        }
    }

    private void UpdateWidget2(int rank, int total)
    {
        // Player rank
        if (ZPlayerPrefs.GetInt(hiscoreKey) < 1 || rank > total)
        {
            topRankText.text = I2.Loc.ScriptLocalization.Get("Leaderboard/ldbd_unranked").ToUpper();
            rankNameText.text = I2.Loc.ScriptLocalization.Get("Leaderboard/ldbd_untiered").ToUpper();
            medalView.SetTier(0, 0, 0);
            return;
        }
        else if (total < 1)
        {
            topRankText.text = "TOP -";
            rankNameText.text = "-";
            medalView.SetTier(0, 0, 0);
            return;
        }

        // The floor of 0.0001 makes the best possible text TOP 0.01%; rank 50 of 20,000 gives
        // 0.0025, shown as TOP 0.25%.
        float percentage = Mathf.Max(0.0001f, (float)rank / total);
        topRankText.text = string.Format("TOP {0:N2}%", percentage * 100);

        // Calculate color and title
        int mainTier = 0;
        int subTier = 0;
        int subsubTier = 0;
        // Ranks above 1,000,000 match no branch and keep these defaults: bronze, shown as tier 1.
        string rankGrade = I2.Loc.ScriptLocalization.Get("Leaderboard/ldbd_bronze").ToUpper();
        if (rank <= 1000)
        {
            mainTier = 3;
            subTier = 2;
            subsubTier = 2;
            rankGrade = I2.Loc.ScriptLocalization.Get("Leaderboard/ldbd_platinum").ToUpper();
            // Ranks 1 to 40 keep tier 2/2. Above that, bands of 120 ranks step subsubTier and
            // bands of 360 step subTier: rank 41 gives 120/360=0, so subTier 2, and 120/120%3=1,
            // so subsubTier 1; rank 1000 gives 1079/360=2, so subTier 0, and 8%3=2, so subsubTier
            // 0.
            if (rank > 40)
            {
                subTier = 2 - (rank + 79) / 360;
                subsubTier = 2 - ((rank + 79) / 120) % 3;
            }
        }
        else if (rank <= 10000)
        {
            mainTier = 2;
            // Same banding with 1000 and 3000 ranks counted from 1001: rank 1001 gives 2/2, and
            // rank 10000 gives 8999/3000=2, so subTier 0, and 8%3=2, so subsubTier 0. Silver and
            // bronze scale this by 10 and by 100.
            subTier = 2 - (rank - 1001) / 3000;
            subsubTier = 2 - ((rank - 1001) / 1000) % 3;
            rankGrade = I2.Loc.ScriptLocalization.Get("Leaderboard/ldbd_golden").ToUpper();
        }
        else if (rank <= 100000)
        {
            mainTier = 1;
            subTier = 2 - (rank - 10001) / 30000;
            subsubTier = 2 - ((rank - 10001) / 10000) % 3;
            rankGrade = I2.Loc.ScriptLocalization.Get("Leaderboard/ldbd_silver").ToUpper();
        }
        else if (rank <= 1000000)
        {
            mainTier = 0;
            subTier = 2 - (rank - 100001) / 300000;
            subsubTier = 2 - ((rank - 100001) / 100000) % 3;
            rankGrade = I2.Loc.ScriptLocalization.Get("Leaderboard/ldbd_bronze").ToUpper();
        }
        medalView.SetTier(mainTier, subTier, subsubTier);

        // Maps the pair to 1 through 9 with 9 best: 2/2 gives 9 and 0/0 gives 1.
        int displaySubTier = 3 * subTier + subsubTier + 1;
        string tierText = I2.Loc.ScriptLocalization.Get("Leaderboard/ldbd_tier");
        rankNameText.text = string.Format("{0} {1} {2}", rankGrade, displaySubTier, tierText);
    }

    private void UpdateWidget3(bool isSD)
    {
        bool isPurchased = ZPlayerPrefs.GetInt("premium_purchased") > 0;
        switchModeView.SetActive(isPurchased);

        regularModeView.SetActive(!isSD);
        sdModeView.SetActive(isSD);
    }

    private void UpdatePage(Hiscore[] scores, int start, int total, bool showFBLogin, bool isSD)
    {
        facebookButton.SetActive(showFBLogin);
        if (showFBLogin)
        {
            loadingText.gameObject.SetActive(false);
            container.SetActive(false);
            leftButton.SetActive(false);
            rightButton.SetActive(false);
            globalToggle.interactable = true;

            // Here, as in the loaded branch, the player tab needs a high score in the current mode.
            playerToggle.interactable = ZPlayerPrefs.GetInt(hiscoreKey) > 0;
            
            friendToggle.interactable = true;
        }
        else
        {
            // A null page means the results are still loading, so the loading text shows and every
            // tab is disabled.
            loadingText.gameObject.SetActive(scores == null);
            container.SetActive(scores != null);
            leftButton.SetActive(scores != null && start > 0);
            // With start 0, 10 rows and a total of 25 the arrow shows; start 20 hides it since 30
            // ≥ 25.
            rightButton.SetActive(scores != null && start + rowsPerPage < total);
            globalToggle.interactable = scores != null;
            playerToggle.interactable = scores != null && ZPlayerPrefs.GetInt(hiscoreKey) > 0;
            friendToggle.interactable = scores != null;
            tableView.DisplayHiscore(scores, start, isSD);
        }
    }
}
