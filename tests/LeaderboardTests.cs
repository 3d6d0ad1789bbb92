// Jobs 5 (leaderboard) and 6 (Facebook) through the title and game scenes, then the rank and tier rules.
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

    // Runs the host's commands as typed, each one answered by a frame.
    static void Do(params string[] lines)
    {
        foreach (string line in lines)
        {
            Assert.Equal("", Play.Run(line));
            Play.Step(1);
        }
    }

    // Opens the leaderboard and waits for its first page.
    static void Open()
    {
        Do("click LeaderboardButton");
        Play.Until(() => Play.Shown("LoadingText") == null);
    }

    static string ServerPage() => new WebClient().DownloadString(Play.Server.Url + "?request=get-hiscore&index=0&length=50");

    [Fact]
    public void LeaderboardPagesShowsRankAndTierRenamesAndSwitchesMode()
    {
        Play.Start(1, () =>
        {
            for (int i = 11; i >= 1; i--) Play.OtherPlayer("P" + i, 10 * i, sd: 12 - i);
            ZPlayerPrefs.SetInt("hiscore", 15);
            PlayerPrefs.SetInt("pending_hiscore", 1);
        });
        Play.Until(() => PlayerPrefs.GetInt("pending_hiscore") == 0);
        Do("click LeaderboardButton");
        Play.Until(() => Play.Shown("LeaderboardNextButton") != null);
        Assert.Equal(10, Rows().Length);
        Assert.Equal("1 P11 110", Rows()[0]);
        Assert.Equal(("11", "TOP 91.67%", "PLATINUM 9 Tier"), (Play.Text("PlayerRankText"), Play.Text("TopRankText"), Play.Text("RankNameText")));
        Assert.NotNull(Play.Shown("Stripe3"));
        Assert.Null(Play.Shown("LeaderboardPrevButton"));
        Assert.Null(Play.Shown("SwitchModeButton"));

        Do("click LeaderboardNextButton");
        Play.Until(() => Rows().Length == 2);
        Assert.Equal(new[] { "11 Anonymous 15", "12 P1 10" }, Rows());
        Assert.Null(Play.Shown("LeaderboardNextButton"));
        Do("click LeaderboardPrevButton");
        Play.Until(() => Rows().Length == 10);
        Do("click PlayerTab");
        Play.Until(() => Rows().Length == 2);
        Assert.Equal("11 Anonymous 15", Rows()[0]);

        Do("click ChangeNameButton");
        Do("type NameField Zed");
        Do("click AcceptNameButton");
        Assert.Equal("Zed", PlayerPrefs.GetString("player_name"));
        Play.Until(() => PlayerPrefs.GetInt("pending_hiscore") == 0);
        Assert.Contains("\"Zed\"", ServerPage());
        Assert.Equal(("Zed", "11 Zed 15"), (Play.Text("PlayerNameText"), Rows()[0]));

        Do("click FriendTab");
        Assert.NotNull(Play.Shown("FacebookLoginButton"));

        Play.SetPaid(true);
        Play.Load(1);
        Do("click LeaderboardButton");
        Do("click SwitchModeButton");
        Assert.NotNull(Play.Shown("SuddenDeathModeLabel"));
        Play.Until(() => Rows().FirstOrDefault() == "1 P1 11");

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
        Do("click FriendTab");
        Do("click FacebookLoginButton");
        Assert.NotNull(Play.Shown("FacebookLoginButton"));
        Assert.False(ZPlayerPrefs.HasKey("facebook_id"));

        Environment.SetEnvironmentVariable("FB_STUB_USER", "me");
        Environment.SetEnvironmentVariable("FB_STUB_FRIENDS", "f1,f2");
        Do("click FacebookLoginButton");
        Assert.Equal("me", ZPlayerPrefs.GetString("facebook_id"));
        Play.Until(() => Rows().Length > 0);
        Assert.Equal(new[] { "1 Ann 50", "2 Bob 30" }, Rows().Where(r => !r.Contains("Anonymous")));
        Assert.Null(Play.Shown("FacebookLoginButton"));

        Do("click CloseLeaderboardButton");
        Do("click OptionsButton");
        Do("click SocialTab");
        Do("click FacebookLogoutButton");
        Assert.False(ZPlayerPrefs.HasKey("facebook_id"));
        Do("click CloseOptionsButton");
        Open();
        Do("click FriendTab");
        Assert.NotNull(Play.Shown("FacebookLoginButton"));

        PlayerPrefs.SetInt("tutorial_enabled", 0);
        Play.Load(2);
        Play.Until(() => Play.Shown("ShareButton") != null);
        var printed = new StringWriter();
        var console = Console.Out;
        Console.SetOut(printed);
        try { Do("click ShareButton"); }
        finally { Console.SetOut(console); }
        Assert.Contains("[FB] feed share:", printed.ToString());
        Assert.Contains("link=http://127.0.0.1/share", printed.ToString());
        Assert.Contains("I scored 0!", printed.ToString());
    }
}
