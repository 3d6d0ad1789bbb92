// Jobs 1-4 and 7: the title screen and its options, help, achievements and rate/visit buttons,
// played through the host's title scene; then the achievement store's and help screen's rules.
using System;
using System.Linq;
using System.Reflection;
using Facebook.Unity;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Xunit;

public class TitleTests
{
    /// <summary>
    /// Play.Run returns an empty string when the command succeeds.
    /// </summary>
    static void Click(params string[] names)
    {
        foreach (string name in names) Assert.Equal("", Play.Run("click " + name));
    }

    static bool On(string name) => Play.Shown(name) != null;

    static float Value(string name) => Play.Shown(name).GetComponent<Slider>().value;

    static float Fill(string name) => Play.Shown(name).GetComponent<Image>().fillAmount;

    /// <summary>
    /// Achievement cells show titles in upper case, so the expected text is the localized term in
    /// upper case.
    /// </summary>
    static string Title(string term) => ScriptLocalization.Get(term).ToUpper();

    [Fact]
    public void TitleStoresDefaultsMovesLegacyPrefsOncePlaysItselfAndLabelsTheGame()
    {
        // On a portrait screen the camera must grow to keep 5.2 units across.
        Screen.width = 1080;
        Screen.height = 1920;
        // The landscape size is restored in finally, so a failed start cannot leave later tests on
        // a portrait screen.
        try
        {
            // The hiscore and the achievement flag are set in plain PlayerPrefs before the scene
            // starts; the checks below find them moved into ZPlayerPrefs and counted.
            Play.Start(1, () => { PlayerPrefs.SetInt("hiscore", 40); PlayerPrefs.SetInt("ach_normal_2", 1); });
        }
        finally
        {
            Screen.width = 1920;
            Screen.height = 1080;
        }
        Assert.Equal((1, 1, .75f, 1, 1f, ""), (PlayerPrefs.GetInt("scale_at_start"), PlayerPrefs.GetInt("high_quality"),
            PlayerPrefs.GetFloat("bgm_volume"), PlayerPrefs.GetInt("tutorial_enabled"), PlayerPrefs.GetFloat("sfx_volume"),
            PlayerPrefs.GetString("player_name", null)));
        Assert.Equal((1, 40, 1, 1), (ZPlayerPrefs.GetInt("unlocked_tutorials"), ZPlayerPrefs.GetInt("hiscore"),
            ZPlayerPrefs.GetInt("ach_normal_2"), ZPlayerPrefs.GetInt("normal_achievements_completed")));
        // Keeping 5.2 units across a 1080 by 1920 screen needs an orthographic size of 5.2 × 1920
        // / 1080, about 9.24.
        Assert.Equal(5.2f * 1920 / 1080, Camera.main.orthographicSize, 3);
        Assert.True(Play.Find<BloomOptimized>().enabled);
        Assert.True(On("PremiumButton"));
        Assert.Equal("New Game", Play.Text("NewGameText"));

        // Hiscore 40 passes the thresholds 0, 0, 10 and 30; the AI moves them, planning on its own thread.
        var gates = GameObject.Find("Gates").transform;
        Assert.Equal(4, gates.childCount);
        var at = Enumerable.Range(0, 4).Select(i => gates.GetChild(i).position).ToArray();
        // Frames run until any of the four gates is more than half a unit from where it started.
        Play.Until(() => Enumerable.Range(0, 4).Any(i => Vector3.Distance(at[i], gates.GetChild(i).position) > .5f));
        Assert.True(GameObject.Find("Missiles").transform.childCount > 0);
        var thread = typeof(AIController).GetField("computations", BindingFlags.NonPublic | BindingFlags.Instance);
        Assert.True(((System.Threading.Thread)thread.GetValue(Play.Find<AIController>())).IsAlive);
        PlayerPrefs.SetInt("accurate_ai", 1);
        Play.Step(1);
        // With accurate_ai set, the next frame drops the computations thread, and the field reads
        // null.
        Assert.Null(thread.GetValue(Play.Find<AIController>()));

        // A saved normal game is continued only in normal mode; otherwise the label shows New Game+.
        PlayerPrefs.SetInt("has_save_file", 1);
        PlayerPrefs.SetString("save_file_mode", "NM");
        PlayerPrefs.SetInt("new_game_plus", 1);
        Play.Step(1);
        Assert.Equal("Continue", Play.Text("NewGameText"));
        PlayerPrefs.SetInt("sudden_death", 1);
        Play.Step(1);
        Assert.Equal(("New Game+", true), (Play.Text("NewGameText"), On("SuddenDeathModeIcon")));

        // A second start keeps what is stored and converts nothing again; paid hides the premium button.
        PlayerPrefs.SetInt("hiscore", 999);
        PlayerPrefs.SetFloat("bgm_volume", .2f);
        PlayerPrefs.SetInt("high_quality", 0);
        Play.SetPaid(true);
        Play.Load(1);
        Assert.Equal((40, .2f, false, false), (ZPlayerPrefs.GetInt("hiscore"), PlayerPrefs.GetFloat("bgm_volume"),
            Play.Find<BloomOptimized>().enabled, On("PremiumButton")));
    }

    [Fact]
    public void OptionsAreStoredAndShownAgainWithStatsPremiumTabAndFacebookLogout()
    {
        Play.Start(1, () => { PlayerPrefs.SetInt("game_number", 12); PlayerPrefs.SetFloat("game_average", 34.567f); });
        // The Social tab later finds this id stored under facebook_id.
        Environment.SetEnvironmentVariable(FB.UserEnv, "fb1");
        FBController.instance.Login(ok => { });
        string[] switches = { "ScalingSwitch", "ColorBlindSwitch", "TutorialSwitch", "AccurateAISwitch", "QualitySwitch" };
        Click("OptionsButton");
        Play.Run("slide BgmSlider 0.3");
        Play.Run("slide SfxSlider 0.4");
        Click(switches);
        Assert.Equal("30%", Play.Text("BgmSliderValue"));

        Click("PremiumTab");
        Play.Step(1);
        // Unpaid and with no store answer yet, the tab shows the unavailable text and a disabled
        // purchase button.
        Assert.Equal(("Loading...", false, true, false), (Play.Text("PurchaseText"), On("PremiumDescriptionText"),
            On("PremiumUnavailableText"), Play.Shown("PurchaseButton").GetComponent<Button>().interactable));

        Click("SocialTab");
        Play.Step(1);
        // The stored average of 34.567 is shown rounded to two places.
        Assert.Equal(("Games played: 12", "Average score: 34.57"), (Play.Text("GamesText"), Play.Text("AverageText")));
        Assert.Equal("fb1", ZPlayerPrefs.GetString("facebook_id"));
        Click("FacebookLogoutButton");
        Assert.False(FB.IsLoggedIn || ZPlayerPrefs.HasKey("facebook_id"));
        Play.Until(() => PlayerPrefs.GetInt("pending_hiscore") == 0);

        Play.SetPaid(true);
        Play.Load(1);
        Click("OptionsButton", "PremiumTab");
        Play.Step(1);
        Click("NewGamePlusSwitch", "SuddenDeathSwitch");
        Play.Load(1);
        Click("OptionsButton");
        Play.Wait(1);
        Assert.Equal((.3f, .4f), (Value("BgmSlider"), Value("SfxSlider")));
        // Each switch was clicked once. Scaling, tutorial and quality started at 1 (the defaults
        // checked in the first test), so they read 0 after the reload; the other two read 1.
        Assert.Equal(new[] { 0, 1, 0, 1, 0 }, switches.Select(s => Mathf.RoundToInt(Value(s + "Slider"))));
        Click("PremiumTab");
        Play.Wait(1);
        Assert.Equal((1, 1), (Mathf.RoundToInt(Value("NewGamePlusSwitchSlider")), Mathf.RoundToInt(Value("SuddenDeathSwitchSlider"))));
    }

    [Fact]
    public void HelpShowsUnlockedTutorialsWithLiveDemosAndNotesByHiscore()
    {
        Play.Start(1, () => { ZPlayerPrefs.SetInt("unlocked_tutorials", 3); ZPlayerPrefs.SetInt("hiscore", 120); });
        Click("HelpButton");
        // Three of five tutorials unlocked gives 3/5 and 0.6. A hiscore of 120 gives 3 of 7 notes.
        Assert.Equal(("3/5", .6f, "3/7", 3 / 7f), (Play.Text("TutorialsCount"), Fill("TutorialsPie"), Play.Text("NotesCount"), Fill("NotesPie")));
        Assert.False(On("HelpNextButton"));
        string[] demos = { "ReflectorTutorial", "LaserTutorial", "InhibitorTutorial", "AbsorberTutorial", "TeleporterTutorial" };
        // Help opens on the last unlocked page, so the walk goes backwards and the next arrow is
        // already hidden.
        for (int page = 3; page >= 1; page--)
        {
            if (page < 3) Click("HelpPrevButton");
            Play.Wait(1);
            Assert.True(On("TutorialPage" + page));
            // Only the current page's demo object is shown, and it holds at least one missile.
            Assert.Equal(new[] { demos[page - 1] }, demos.Where(On));
            Assert.NotEmpty(Play.Shown(demos[page - 1]).GetComponentsInChildren<Missile>(true));
        }
        Assert.False(On("HelpPrevButton"));

        Click("HelpNotesTab", "HelpNextButton", "HelpNextButton");
        Assert.True(On("Note3"));
        Click("HelpNextButton");
        // At hiscore 120 the fourth note is still locked, and the locked page names 150.
        Assert.Equal((false, true), (On("Note4"), On("LockedNote")));
        Assert.Contains("150", Play.Text("LockedNoteText"));
    }

    [Fact]
    public void AchievementsPageFourAtATimeAndTradeAFullSetForATrophyPoint()
    {
        // Five of the six normal achievements and one hidden one are completed before the scene
        // starts.
        Play.Start(1, () =>
        {
            Play.OtherPlayer("Ann", 10, star: 1);
            for (int i = 0; i < 5; i++) ZPlayerPrefs.SetInt("ach_normal_" + i, 1);
            ZPlayerPrefs.SetInt("ach_hidden_2", 1);
        });
        Click("AchievementsButton");
        // The other player's one star puts this player, with none, second on the trophy ranking.
        Play.Until(() => Play.Text("TrophyRankText") == "2");
        Assert.Equal(("5/6", 5 / 6f, "1/5", .2f, "0"), (Play.Text("StarProgress"), Fill("StarPie"), Play.Text("HiddenProgress"),
            Fill("HiddenPie"), Play.Text("TrophyPointsText")));
        Assert.False(On("GainPointWidget") || On("AchievementsPrevButton"));
        // Pages hold four cells, so the fourth cell of page one shows the key numbered 3.
        Assert.Equal(Title("Achievements/normal_3"), Play.Text("Cell4Title"));

        Click("AchievementsNextButton");
        Play.Step(1);
        Assert.Equal((Title("Achievements/normal_4"), Title("Achievements/normal_5")), (Play.Text("Cell1Title"), Play.Text("Cell2Title")));
        Assert.Equal((false, false, true), (On("AchievementCell3"), On("AchievementsNextButton"), On("Cell2Locked")));
        // Dragging the table back returns to the first page.
        Play.Run("drag AchievementTable 2 0");
        Assert.Equal(Title("Achievements/normal_0"), Play.Text("Cell1Title"));

        Click("HiddenTab");
        Play.Step(1);
        // A hidden achievement not yet completed shows ??? instead of its title.
        Assert.Equal(("???", Title("Achievements/hidden_2"), true), (Play.Text("Cell1Title"), Play.Text("Cell3Title"), On("Cell3Icon")));

        // Completing index 5 fills the normal set of six, so the point widget replaces the ranking
        // widget.
        AchievementStore.instance.CompleteAchievement(5, false);
        Play.Step(1);
        Assert.Equal((true, false), (On("GainPointWidget"), On("TrophyRankingWidget")));
        Click("GainPointButton");
        Play.Until(() => PlayerPrefs.GetInt("pending_hiscore") == 0);
        // Trading the set clears the normal flags and adds one trophy point.
        Assert.Equal((0, 1), (ZPlayerPrefs.GetInt("ach_normal_0"), ZPlayerPrefs.GetInt("trophy_points")));
        Click("CloseAchievementsButton", "AchievementsButton");
        Play.Until(() => Play.Text("TrophyRankText") == "1");
        Assert.Equal(("0/6", "1"), (Play.Text("StarProgress"), Play.Text("TrophyPointsText")));
    }

    [Fact]
    public void RateAndVisitButtonsOpenTwoAddresses()
    {
        Play.Start(1);
        int before = Application.openedURLs.Count;
        Click("RateButton", "VisitPageButton");
        var opened = Application.openedURLs.Skip(before).ToList();
        Assert.Equal(2, opened.Distinct().Count());
        Assert.All(opened, url => Assert.True(Uri.IsWellFormedUriString(url, UriKind.Absolute)));
    }

    [Fact]
    public void AnAchievementCompletesOnceAndAnIdPastTheEndIsIgnored()
    {
        Play.Start(1);
        var store = AchievementStore.instance;
        store.CompleteAchievement(1, false);
        Assert.True(On("AchievementToast"));
        Play.Wait(3);
        // Repeating id 1 counts nothing. Normal id 6 and hidden id 5 are past the six normal and
        // five hidden entries, so they are ignored.
        store.CompleteAchievement(1, false);
        store.CompleteAchievement(6, false);
        store.CompleteAchievement(5, true);
        Assert.False(On("AchievementToast"));
        Assert.Equal((1, 0, 1), (ZPlayerPrefs.GetInt("normal_achievements_completed"),
            ZPlayerPrefs.GetInt("hidden_achievements_completed"), PlayerPrefs.GetInt("pending_hiscore")));
    }

    [Fact]
    public void ProgressCompletesOnlyWhenEveryGoalIsMetThenStops()
    {
        Play.Start(1);
        var store = AchievementStore.instance;
        // The added entry takes normal index 6. It needs progress key a to reach 3 and key b to
        // reach 1.
        store.normalAchievements.Add(new Achievement
        {
            name = "two goals", playerPrefKey = "ach_two", progressPrefKeys = new[] { "a", "b" }, progressGoal = new[] { 3, 1 }
        });
        // a reaches 5 but b is still 0, so the achievement stays open.
        store.ProgressAchievement(6, false, 0, 5);
        Assert.Equal(0, ZPlayerPrefs.GetInt("ach_two"));
        store.ProgressAchievement(6, false, 1, 1);
        // With b met, the next progress on a completes it, and the completed count rises once.
        store.ProgressAchievement(6, false, 0, 5);
        Assert.Equal((1, 5, 1), (ZPlayerPrefs.GetInt("ach_two"), ZPlayerPrefs.GetInt("a"), ZPlayerPrefs.GetInt("normal_achievements_completed")));
    }

    [Fact]
    public void NotesUnlockAtTheirThresholdsAndTheArrowsStopAtBothEnds()
    {
        Play.Start(1, () => ZPlayerPrefs.SetInt("hiscore", 50));
        Click("HelpButton");
        // With a hiscore of 50 only one tutorial is open, so neither arrow shows.
        Assert.False(On("HelpPrevButton") || On("HelpNextButton"));
        Click("HelpNotesTab");
        Assert.Equal(("2/7", true, false), (Play.Text("NotesCount"), On("Note1"), On("HelpPrevButton")));
        Click("HelpNextButton");
        Assert.True(On("Note2"));
        for (int i = 3; i <= 7; i++) Click("HelpNextButton");
        Assert.Equal((true, false), (On("LockedNote"), On("HelpNextButton")));
        // Clicking past the seventh note lands on the locked page, which names 300.
        Assert.Contains("300", Play.Text("LockedNoteText"));

        ZPlayerPrefs.SetInt("hiscore", 300);
        Click("CloseHelpButton", "HelpButton");
        // At 300 all seven notes are open, and the walk ends on Note7 with no locked page.
        Assert.Equal(("7/7", true), (Play.Text("NotesCount"), On("Note1")));
        for (int i = 2; i <= 7; i++) Click("HelpNextButton");
        Assert.Equal((true, false), (On("Note7"), On("LockedNote")));
    }
}
