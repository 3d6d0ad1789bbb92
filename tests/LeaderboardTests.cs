// Jobs 5 (leaderboard) and 6 (Facebook) through the title and game scenes, then the leaderboard's rank,
// tier and friend-page rules.
using System;
using System.IO;
using System.Linq;
using System.Net;
using UnityEngine;
using Xunit;

public class LeaderboardTests
{
    // The shown table rows, "rank name score" each.
    static string[] Rows() => UnityEngine.Object.FindObjectsOfType<HiscoreTableRowView>()
        .Select(r => r.rankText.text + " " + r.nameText.text + " " + r.scoreText.text).ToArray();

    // Runs the host's commands as typed, each one followed by a frame.
    static void Do(params string[] lines)
    {
        foreach (string line in lines)
        {
            // Stricter than Play.Run's own check: any printed text fails, and one frame more
            // follows the frame that Play.Run already steps.
            Assert.Equal("", Play.Run(line));
            Play.Step(1);
        }
    }

    // Opens the leaderboard and waits for its first page.
    static void Open()
    {
        Do("click LeaderboardButton");
        // Play.Shown also returns null for an object that is absent, so this ends once the loading
        // text is hidden or gone.
        Play.Until(() => Play.Shown("LoadingText") == null);
    }

    /// <summary>
    /// GetInt returns 0 for a missing key too, so this also passes when the flag was never set.
    /// </summary>
    static void Uploaded() => Play.Until(() => PlayerPrefs.GetInt("pending_hiscore") == 0);

    // Runs the steps with the console captured, and returns what they printed.
    static string Printed(Action<StringWriter> steps)
    {
        var printed = new StringWriter();
        var console = Console.Out;
        // Put back in finally, so a failed assertion inside the steps does not leave the console
        // captured; the writer is handed to the steps so they can poll it while they run.
        Console.SetOut(printed);
        try { steps(printed); }
        finally { Console.SetOut(console); }
        return printed.ToString();
    }

    [Fact]
    public void LeaderboardPagesShowsRankAndTierRenamesAndSwitchesMode()
    {
        Play.Start(1, () =>
        {
            // P11 has the top hiscore of 110, while the sudden death scores run the other way, 12
            // - i, so P1 leads that board with 11.
            for (int i = 11; i >= 1; i--) Play.OtherPlayer("P" + i, 10 * i, sd: 12 - i);
            ZPlayerPrefs.SetInt("hiscore", 15);
            // The pending flag makes the title upload the hiscore of 15; Uploaded waits until that
            // is done.
            PlayerPrefs.SetInt("pending_hiscore", 1);
        });
        Uploaded();
        Do("click LeaderboardButton");
        Play.Until(() => Play.Shown("LeaderboardNextButton") != null);
        Assert.Equal(10, Rows().Length);
        Assert.Equal("1 P11 110", Rows()[0]);
        // A hiscore of 15 places the player 11th of 12, above P1's 10, and 11 / 12 shows as
        // 91.67%.
        Assert.Equal(("11", "TOP 91.67%", "PLATINUM 9 Tier"), (Play.Text("PlayerRankText"), Play.Text("TopRankText"), Play.Text("RankNameText")));
        Assert.NotNull(Play.Shown("Stripe3"));
        Assert.Null(Play.Shown("LeaderboardPrevButton"));
        // Hidden while nothing is paid; once SetPaid(true) and a reload turn the receipts on, it
        // is clicked.
        Assert.Null(Play.Shown("SwitchModeButton"));

        Do("click LeaderboardNextButton");
        Play.Until(() => Rows().Length == 2);
        // The player has no name yet, so the row reads Anonymous.
        Assert.Equal(new[] { "11 Anonymous 15", "12 P1 10" }, Rows());
        Assert.Null(Play.Shown("LeaderboardNextButton"));
        Do("click LeaderboardPrevButton");
        Play.Until(() => Rows().Length == 10);
        Do("click PlayerTab");
        Play.Until(() => Rows().Length == 2);
        // The player tab opens on the page that holds the player's rank.
        Assert.Equal("11 Anonymous 15", Rows()[0]);

        Do("click ChangeNameButton", "type NameField Zed", "click AcceptNameButton");
        Assert.Equal("Zed", PlayerPrefs.GetString("player_name"));
        // The new name goes up with the hiscore, and the server's list is checked for it
        // afterwards.
        Uploaded();
        using (var web = new WebClient())
            Assert.Contains("\"Zed\"", web.DownloadString(Play.Server.Url + "?request=get-hiscore&index=0&length=20"));
        Assert.Equal(("Zed", "11 Zed 15"), (Play.Text("PlayerNameText"), Rows()[0]));

        Do("click FriendTab");
        Assert.NotNull(Play.Shown("FacebookLoginButton"));

        Play.SetPaid(true);
        // The reload lets the title read the receipts again.
        Play.Load(1);
        Do("click LeaderboardButton", "click SwitchModeButton");
        Assert.NotNull(Play.Shown("SuddenDeathModeLabel"));
        Play.Until(() => Rows().FirstOrDefault() == "1 P1 11");

        // The first look at the leaderboard from a game over asks for a name.
        Play.Start(2, () => PlayerPrefs.SetInt("tutorial_enabled", 0));
        Play.Until(() => Play.Shown("RankButton") != null);
        Do("click RankButton");
        Assert.Equal("Enter Your Name", Play.Text("NameChangeTitle"));
    }

    [Fact]
    public void FacebookLoginListsFriendsScoresLogoutAndShare()
    {
        Play.Start(1, () =>
        {
            Play.OtherPlayer("Ann", 50, fbid: "f1");
            Play.OtherPlayer("Bob", 30, fbid: "f2");
            Play.OtherPlayer("Cy", 70);
        });
        Open();
        // No stub user is set, so the login fails: the button stays and no id is stored.
        Do("click FriendTab", "click FacebookLoginButton");
        Assert.NotNull(Play.Shown("FacebookLoginButton"));
        Assert.False(ZPlayerPrefs.HasKey("facebook_id"));

        // Fresh clears these two variables, so only this test's login sees a user "me" with
        // friends f1 and f2.
        Environment.SetEnvironmentVariable("FB_STUB_USER", "me");
        Environment.SetEnvironmentVariable("FB_STUB_FRIENDS", "f1,f2");
        Do("click FacebookLoginButton");
        Assert.Equal("me", ZPlayerPrefs.GetString("facebook_id"));
        Play.Until(() => Rows().Length > 0);
        // The player's own row (no score) may come too, depending on when its upload lands.
        Assert.Equal(new[] { "1 Ann 50", "2 Bob 30" }, Rows().Where(r => !r.Contains("Anonymous")));
        Assert.Null(Play.Shown("FacebookLoginButton"));

        Do("click CloseLeaderboardButton", "click OptionsButton", "click SocialTab", "click FacebookLogoutButton");
        // Logging out from the options clears the stored id and the login.
        Assert.False(ZPlayerPrefs.HasKey("facebook_id") || Facebook.Unity.FB.IsLoggedIn);
        Do("click CloseOptionsButton");
        Open();
        Do("click FriendTab");
        Assert.NotNull(Play.Shown("FacebookLoginButton"));

        PlayerPrefs.SetInt("tutorial_enabled", 0);
        Play.Load(2);
        Play.Until(() => Play.Shown("ShareButton") != null);
        // The share prints a line to the console, which Printed captures.
        string printed = Printed(_ => Do("click ShareButton", "click FacebookShareButton"));
        Assert.Contains("[FB] feed share:", printed);
        Assert.Contains("link=http://127.0.0.1/share", printed);
        Assert.Contains("I scored 0!", printed);
    }

    // A failed id request at the start does not keep later ones from asking again.
    [Fact]
    public void AnIdRequestThatFailedIsAskedAgainOnceTheServerAnswers()
    {
        Play.Start(1, () => ServiceController.SERVICE_URL = "http://127.0.0.1:1/api/service.php");
        Printed(printed =>
        {
            Do("click LeaderboardButton");
            // Polls the captured text until the title reports the failed request.
            Play.Until(() => printed.ToString().Contains("Failed to get player score information."));
        });
        Do("click CloseLeaderboardButton");
        ServiceController.SERVICE_URL = Play.Server.Url;
        Open();
        // The id is stored only once a request gets an answer, which shows the failure did not
        // stop later requests.
        Play.Until(() => ZPlayerPrefs.HasKey("network_id"));
    }

    // The sudden death board ranks the player by the sudden death hiscore, in the pages' order.
    [Fact]
    public void TheSuddenDeathBoardRanksByItsHiscoreAndTiesInThePagesOrder()
    {
        Play.Start(1, () =>
        {
            Play.OtherPlayer("Ace", 0, sd: 50);
            // Ten players tie with the player's 20, all below Ace's 50.
            for (int i = 1; i <= 10; i++) Play.OtherPlayer("T" + i, 0, sd: 20);
            ZPlayerPrefs.SetInt("sd_hiscore", 20);
            PlayerPrefs.SetInt("pending_hiscore", 1);
        });
        Uploaded();
        Play.SetPaid(true);
        Play.Load(1);
        Do("click LeaderboardButton", "click SwitchModeButton");
        // Ranked after Ace and all ten ties, 12th of 12, which shows as TOP 100.00%.
        Play.Until(() => Play.Text("PlayerRankText") == "12" && Rows().Length == 10);
        Assert.Equal("TOP 100.00%", Play.Text("TopRankText"));
        Do("click PlayerTab");
        Play.Until(() => Rows().Contains("12 Anonymous 20"));
    }

    // UpdateView's rank texts and medal for a world rank: "rank|TOP percent|tier|stripe and particles".
    [Fact]
    public void TheWorldRankGivesTheTopPercentAndTheMedalTier()
    {
        Play.Start(1);
        var view = Play.Find<TitleController>().leaderboardController.leaderboardView;
        var m = view.medalView;
        string Show(int rank, int total)
        {
            // Sets only the state, rank and total, so each line below checks the texts and medal
            // that UpdateView derives from those alone.
            view.UpdateView(new LeaderboardModel { state = LeaderboardState.Global, playerRank = rank, totalPlayers = total });
            // The last two characters give which stripe is active (1 to 3) and which particles are
            // shown (P, G, S, or - for none).
            return view.playerRankText.text + "|" + view.topRankText.text + "|" + view.rankNameText.text + "|"
                + (m.stripe1.activeSelf ? 1 : m.stripe2.activeSelf ? 2 : 3)
                + (m.platinumParticles.activeSelf ? "P" : m.goldParticles.activeSelf ? "G" : m.silverParticles.activeSelf ? "S" : "-");
        }
        // With no hiscore stored the player reads as unranked, whatever rank is passed.
        Assert.Equal("UNRANKED|UNRANKED|NO TIER|1-", Show(1, 10));
        ZPlayerPrefs.SetInt("hiscore", 1);
        // With a hiscore stored, a rank above the total still reads as unranked.
        Assert.Equal("UNRANKED|UNRANKED|NO TIER|1-", Show(11, 10));
        // Rank and total of 0 give dashes in place of numbers.
        Assert.Equal("-|TOP -|-|1-", Show(0, 0));
        Assert.Equal("1|TOP 0.01%|PLATINUM 9 Tier|3P", Show(1, 1000000));
        Assert.Equal("41|TOP 0.04%|PLATINUM 8 Tier|2P", Show(41, 100000));
        Assert.Equal("1,000|TOP 5.00%|PLATINUM 1 Tier|1P", Show(1000, 20000));
        Assert.Equal("1,001|TOP 5.01%|GOLD 9 Tier|3G", Show(1001, 20000));
        Assert.Equal("4,001|TOP 10.00%|GOLD 6 Tier|3G", Show(4001, 40010));
        Assert.Equal("10,000|TOP 10.00%|GOLD 1 Tier|1G", Show(10000, 100000));
        Assert.Equal("10,001|TOP 10.00%|SILVER 9 Tier|3S", Show(10001, 100010));
        Assert.Equal("100,001|TOP 50.00%|BRONZE 9 Tier|3-", Show(100001, 200002));
        Assert.Equal("1,000,000|TOP 50.00%|BRONZE 1 Tier|1-", Show(1000000, 2000000));
        // Past rank 1,000,000 the tier stays at BRONZE 1.
        Assert.Equal("1,000,001|TOP 50.00%|BRONZE 1 Tier|1-", Show(1000001, 2000002));
    }

    // The friend tab opens on the page holding the player, shows the friend rank, and pages the friends;
    // after a mode switch it lists the friends by that mode's scores.
    [Fact]
    public void TheFriendTabOpensOnThePlayersPageAndPagesTheFriends()
    {
        Play.Start(1, () =>
        {
            // F1 to F12 are all friends, with hiscores 10 to 120; Cy is not a friend but outranks
            // them all.
            for (int i = 1; i <= 12; i++) Play.OtherPlayer("F" + i, 10 * i, fbid: "f" + i);
            Play.OtherPlayer("Cy", 500);
            Environment.SetEnvironmentVariable("FB_STUB_USER", "me");
            Environment.SetEnvironmentVariable("FB_STUB_FRIENDS", string.Join(",", Enumerable.Range(1, 12).Select(i => "f" + i)));
            Facebook.Unity.FB.LogInWithReadPermissions(new[] { "user_friends" }, null);
            ZPlayerPrefs.SetString("facebook_id", "me");
            ZPlayerPrefs.SetInt("hiscore", 5);
            PlayerPrefs.SetInt("pending_hiscore", 1);
        });
        Uploaded();
        Play.SetPaid(true);
        Play.Load(1);
        Open();
        // Globally the player with 5 is 14th, behind Cy and the twelve friends.
        Play.Until(() => Play.Text("PlayerRankText") == "14");
        Do("click FriendTab");
        Play.Until(() => Rows().Length == 3);
        // Among the twelve friends and the player, the player is 13th, so the friend tab opens on
        // the second page, ranks 11 to 13.
        Assert.Equal(new[] { "11 F2 20", "12 F1 10", "13 Anonymous 5" }, Rows());
        Assert.Equal(("Friend Rank", "13"), (Play.Text("RankTitleText"), Play.Text("PlayerRankText")));
        Assert.Null(Play.Shown("LeaderboardNextButton"));
        Do("click LeaderboardPrevButton");
        Assert.Equal(new[] { "1 F12 120", "10 F3 30" }, new[] { Rows()[0], Rows()[9] });
        Do("click LeaderboardNextButton");
        Assert.Equal(3, Rows().Length);
        Do("click SwitchModeButton");
        Play.Until(() => Play.Shown("LoadingText") == null);
        Do("click FriendTab");
        // OtherPlayer left every friend's sudden death score at 0, so after the switch the friends
        // list with 0.
        Play.Until(() => Rows().FirstOrDefault() == "11 F11 0");
    }
}
