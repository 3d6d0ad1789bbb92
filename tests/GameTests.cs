// Jobs 8 (a game from the title, played to its end) and 10 (pause, save and continue), then the
// rules of GameController and MissileController that they rest on.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// Every test begins with Play.Start, which resets the engine, the preferences, the Facebook login
/// and the server before it loads a scene, so nothing carries from one test to the next.
/// </summary>
public class GameTests
{
    /// <summary>
    /// Read on every access rather than stored, so it always gives the controller of the scene
    /// loaded last.
    /// </summary>
    static GameController Game => GameController.instance;

    /// <summary>
    /// GetComponentsInChildren without true leaves inactive components out, so the counts used
    /// below are only the gates that are active under the object named Gates.
    /// </summary>
    static T[] Gates<T>() where T : Gate => GameObject.Find("Gates").GetComponentsInChildren<T>();

    /// <summary>
    /// Sets no trigger counts itself: callers set them first, and the single frame lets the game
    /// count them before score and HP are read.
    /// </summary>
    static (int, int) Frame()
    {
        Play.Step(1);
        return (Game.gameModel.score, Game.gameModel.hp);
    }

    // Plays as a player would: when a site lights up, drags a reflector onto the missile's row or
    // column beside the centre and flips it so that the missile turns into the centre.
    static void Steer(HashSet<string> seen)
    {
        foreach (var site in Object.FindObjectsOfType<LaunchSite>())
        {
            var m = site.launchingMissile;
            // seen.Add returns false for a name that is already there, so each missile is steered
            // at most once, on the first pass that sees its site launching.
            if (!site.isLaunching || m == null || !seen.Add(m.name)) continue;
            Vector2 p = site.transform.position, d = m.initialVelocity.normalized;
            // Takes away the part of the site's position that lies along the flight direction,
            // which leaves the point on the missile's line nearest the centre: a site at (5, 1)
            // firing along (-1, 0) gives a dot product of -5 and a cell of (0, 1).
            Vector2 cell = p - d * Vector2.Dot(p, d);
            // Missiles with even numbers use Reflector#1 and those with odd numbers use
            // Reflector#2; k is also the index into Gates<Reflector>().
            int k = int.Parse(m.name) % 2;
            Play.Run($"drag Reflector#{k + 1} {Mathf.Round(cell.x)} {Mathf.Round(cell.y)}");
            // The wanted orientation is whether (cell.x + cell.y) * (d.x + d.y) is positive: for
            // cell (0, 1) and d (-1, 0) that is -1, so a reflector whose orientationNW is true
            // gets clicked, and a click flips that flag.
            if (Gates<Reflector>()[k].orientationNW != (cell.x + cell.y) * (d.x + d.y) > 0) Play.Run($"click Reflector#{k + 1}");
        }
    }

    [Fact]
    public void ANewGameIsPlayedToAGameOverThatIsScoredStoredAndUploaded()
    {
        Play.Start(1, () =>
        {
            // Three games with an average of 10 before this one make the expected new average (10
            // * 3 + score) / 4.
            PlayerPrefs.SetInt("tutorial_enabled", 0);
            PlayerPrefs.SetInt("game_number", 3);
            PlayerPrefs.SetFloat("game_average", 10);
        });
        // With 1000 above and 5 below, any final score from 15 to 29 puts the player second in the
        // world.
        Play.OtherPlayer("Ann", 1000);
        Play.OtherPlayer("Bob", 5);
        Play.Run("click NewGameButton");
        Play.Step(2);
        Assert.Equal(("0", 2), (Play.Text("ScoreText"), Gates<Reflector>().Length));
        Assert.NotNull(Play.Shown("HPBar3"));
        bool nw = Gates<Reflector>()[0].orientationNW;
        Play.Run("click Reflector");
        Assert.NotEqual(nw, Gates<Reflector>()[0].orientationNW);

        // Steered up to 15 points, then left alone until the walls have taken the three HP.
        var seen = new HashSet<string>();
        // The cap is 2000 passes of 6 frames each.
        for (int i = 0; Game.gameState != GameState.Over; i++)
        {
            Assert.True(i < 2000, "no game over in 200 s");
            // Steering stops at 15 points, so the final score lands from 15 up; staying under 30
            // keeps the three reflectors and two tutorials that the unlock table gives for that
            // range.
            if (Game.gameModel.score < 15) Steer(seen);
            Play.Step(6);
        }
        int score = Game.gameModel.score;
        Assert.InRange(score, 15, 29);
        Assert.Equal((3, 2), (Gates<Reflector>().Length, ZPlayerPrefs.GetInt("unlocked_tutorials")));
        Assert.Equal(score.ToString(), Play.Text("ScoreText"));
        // HPBar1 hidden means the last HP is gone.
        Assert.Null(Play.Shown("HPBar1"));

        Assert.Equal("SCORE " + score, Play.Text("OverScoreText"));
        Assert.True(Play.Shown("NewHiscoreText") != null, "the new hiscore is not shown");
        // The fresh start left no hiscore, so any score above zero becomes the new one.
        Assert.Equal(score, ZPlayerPrefs.GetInt("hiscore"));
        // For example, a score of 20 gives game number 4 and an average of 12.5.
        Assert.Equal((4, (30 + score) / 4f), (PlayerPrefs.GetInt("game_number"), PlayerPrefs.GetFloat("game_average")));
        // Polled in real time, because the rank comes back from the server.
        Play.Until(() => Play.Shown("WorldRankText") != null);
        Assert.Equal("World Rank 2", Play.Text("WorldRankText"));
        using (var web = new WebClient())
            Assert.Contains("\"score\":" + score + ",", web.DownloadString(Play.Server.Url + "?request=get-hiscore&index=0&length=9"));
    }

    /// <summary>
    /// Sorted so that the order FindObjectsOfType returns does not matter; gates that are neither
    /// reflector, absorber nor inhibitor add no state after their position.
    /// </summary>
    static string Snapshot() => Game.gameModel.score + " " + Game.gameModel.hp + string.Concat(Object.FindObjectsOfType<Gate>()
        .Select(g => " " + g.GetType().Name + g.targetPosition + (g is Reflector r ? r.orientationNW : g is Absorber a ? a.isActive : (g as Inhibitor)?.isActive))
        .OrderBy(s => s));

    [Fact]
    public void APausedGameResumesOrIsSavedAndContinuedFromTheTitleUnlessTampered()
    {
        Play.Start(1, () =>
        {
            PlayerPrefs.SetInt("tutorial_enabled", 0);
            ZPlayerPrefs.SetString("facebook_id", "f1");
        });
        Play.Run("click NewGameButton");
        Play.Step(2);
        // 200 missiles home and one at a wall, as the triggers count them: every gate is unlocked.
        Game.centerAperture.missilesReceived = 200;
        Game.borders[0].missilesReceived = 1;
        // One missile at a wall costs one of the three HP.
        Assert.Equal((200, 2), Frame());
        Play.Run("click Absorber");
        Play.Run("click Inhibitor");
        Play.Run("click Reflector#3");
        // After the clicks above, both the absorber and the inhibitor read as inactive.
        Assert.Equal((false, false), (Gates<Absorber>()[0].isActive, Gates<Inhibitor>()[0].isActive));
        var taken = Object.FindObjectsOfType<Gate>().Select(g => g.targetPosition).Append(Vector2.zero).ToList();
        // Builds the 9 by 5 grid of cells, x from -4 to 4 and y from -2 to 2 (i = 0 gives (-4,
        // -2), i = 44 gives (4, 2)), and picks the last cell that holds no gate and is not the
        // centre.
        var free = Enumerable.Range(0, 45).Select(i => new Vector2(i % 9 - 4, i / 9 - 2)).Last(c => !taken.Contains(c));
        Play.Run($"drag Teleporter {free.x} {free.y}");
        Assert.Equal(free, Gates<Teleporter>()[0].targetPosition);
        string played = Snapshot();

        Play.Run("click PauseButton");
        // Pausing stops time by setting timeScale to 0; resuming puts it back to 1.
        Assert.Equal((0f, true), (Time.timeScale, Play.Shown("Paused") != null));
        Play.Run("click ResumeButton");
        Assert.Equal((1f, false), (Time.timeScale, Play.Shown("Paused") != null));
        Play.Run("click PauseButton");
        Play.Run("click QuitButton");
        Play.Step(2);
        // A quit from the pause menu leaves a save, so the title button reads Continue.
        Assert.Equal("Continue", Play.Text("NewGameText"));
        Play.Run("click NewGameButton");
        Play.Step(2);
        Assert.Equal(played, Snapshot());
        // HPBar3 stays hidden because the continued game kept HP 2.
        Assert.Equal(("200", false), (Play.Text("ScoreText"), Play.Shown("HPBar3") != null));

        Play.Run("click PauseButton");
        Play.Run("click QuitButton");
        Play.Step(2);
        string save = PlayerPrefs.GetString("save_file");
        Assert.Contains("\"score\":200,", save);
        // Only the score text changes, so the stored save no longer matches what it was saved
        // with, and the continue below starts a new game at 0 with two reflectors.
        PlayerPrefs.SetString("save_file", save.Replace("\"score\":200,", "\"score\":999,"));
        Play.Run("click NewGameButton");
        Play.Step(2);
        Assert.Equal(("0", 2), (Play.Text("ScoreText"), Gates<Reflector>().Length));
        // The refused save is dropped: the title offers a new game again.
        Play.Load(1);
        Assert.Equal("New Game", Play.Text("NewGameText"));
    }

    [Fact]
    public void MissilesHomeScoreWallsCostHPAndLasersHomeGiveItBackUpToTheStart()
    {
        // New Game+ starts with what the hiscore has unlocked, the teleporter included.
        Play.Start(2, () =>
        {
            PlayerPrefs.SetInt("new_game_plus", 1);
            ZPlayerPrefs.SetInt("hiscore", 200);
        });
        // These counts match the unlock table's row for a score of 200, while the score itself
        // starts at 0.
        Assert.Equal((6, 1, 1, 0), (Gates<Reflector>().Length, Gates<Inhibitor>().Length, Gates<Absorber>().Length, Game.gameModel.score));
        var tp = Gates<Teleporter>().Single();
        var centre = Game.centerAperture;
        var walls = Game.borders;

        centre.missilesReceived = 1;
        tp.missilesReceived = 1;
        centre.lasersReceived = 1;
        // A missile home and a missile into the teleporter score one point each; the laser home
        // adds no HP because HP is already at its starting 3.
        Assert.Equal((2, 3), Frame());
        walls[0].missilesReceived = 1;
        walls[3].lasersReceived = 1;
        // A missile and a laser at the walls each cost one HP.
        Assert.Equal((2, 1), Frame());
        tp.lasersReceived = 1;
        // A laser into the teleporter gives back one HP, as the centre does.
        Assert.Equal((2, 2), Frame());
        centre.lasersReceived = 2;
        // Two lasers home from HP 2 would make 4, but HP stops at the starting 3.
        Assert.Equal((2, 3), Frame());
        // A laser home in the frame that the last HP is lost does not save the game.
        walls[1].missilesReceived = 3;
        centre.lasersReceived = 1;
        Assert.Equal((2, 0), Frame());
        Assert.Equal(GameState.Over, Game.gameState);
    }

    [Fact]
    public void GatesAndTutorialsUnlockAtTheirScores()
    {
        // Without New Game+ the hiscore unlocks nothing at the start.
        Play.Start(2, () => ZPlayerPrefs.SetInt("hiscore", 200));
        // score, reflectors, inhibitors, absorbers, teleporters, unlocked tutorials
        int[,] t =
        {
            { 0, 2, 0, 0, 0, 1 }, { 9, 2, 0, 0, 0, 1 }, { 10, 3, 0, 0, 0, 1 }, { 14, 3, 0, 0, 0, 1 }, { 15, 3, 0, 0, 0, 2 },
            { 29, 3, 0, 0, 0, 2 }, { 30, 4, 0, 0, 0, 2 }, { 39, 4, 0, 0, 0, 2 }, { 40, 4, 1, 0, 0, 3 }, { 69, 4, 1, 0, 0, 3 },
            { 70, 5, 1, 0, 0, 3 }, { 99, 5, 1, 0, 0, 3 }, { 100, 5, 1, 1, 0, 4 }, { 149, 5, 1, 1, 0, 4 }, { 150, 6, 1, 1, 0, 4 },
            { 199, 6, 1, 1, 0, 4 }, { 200, 6, 1, 1, 1, 5 }, { 399, 6, 1, 1, 1, 5 }, { 400, 7, 1, 1, 1, 5 }, { 999, 7, 1, 1, 1, 5 },
            { 1000, 8, 1, 1, 1, 5 },
        };
        // Rows come in pairs around each threshold (9 and 10, 29 and 30, and so on), so every
        // unlock is checked on both sides of its score.
        for (int i = 0; i < t.GetLength(0); i++)
        {
            // Each missile home adds one point, so setting the difference makes the score reach
            // the row's value in one frame: 9 to 10 sets 1.
            Game.centerAperture.missilesReceived = t[i, 0] - Game.gameModel.score;
            Play.Step(1);
            var row = new[] { Game.gameModel.score, Gates<Reflector>().Length, Gates<Inhibitor>().Length, Gates<Absorber>().Length,
                Gates<Teleporter>().Length, ZPlayerPrefs.GetInt("unlocked_tutorials") };
            // Compared as joined strings so that a failure shows the whole row.
            Assert.Equal(string.Join(",", Enumerable.Range(0, 6).Select(j => t[i, j])), string.Join(",", row));
        }
    }

    [Fact]
    public void ASaveIsContinuedOnlyInItsModeAndWhileItMatchesItsHash()
    {
        Play.Start(2, () => ZPlayerPrefs.SetString("facebook_id", "f1"));
        Game.centerAperture.missilesReceived = 12;
        Game.borders[0].missilesReceived = 1;
        // The frame counts 12 missiles home and one at a wall, so the pause below saves score 12
        // and HP 2.
        Play.Step(1);
        Play.Run("click PauseButton");
        string save = PlayerPrefs.GetString("save_file");
        (int, int) Continued(string json, string mode = "NM", int has = 1)
        {
            PlayerPrefs.SetInt("has_save_file", has);
            PlayerPrefs.SetString("save_file", json);
            PlayerPrefs.SetString("save_file_mode", mode);
            // Reloading the game scene makes it read the three save keys again.
            Play.Load(2);
            return (Game.gameModel.score, Game.gameModel.hp);
        }
        Assert.Equal((12, 2), Continued(save));
        // Edited HP, a cleared reflector list, a mode other than the one the save was made in,
        // text that is not JSON, or has_save_file 0 each start a fresh game at (0, 3).
        Assert.Equal((0, 3), Continued(save.Replace("\"hp\":2,", "\"hp\":3,")));
        Assert.Equal((0, 3), Continued(Regex.Replace(save, "\"reflectors\":\\[[^\\]]*\\]", "\"reflectors\":[]")));
        Assert.Equal((0, 3), Continued(save, "SD"));
        Assert.Equal((0, 3), Continued("{"));
        Assert.Equal((0, 3), Continued(save, has: 0));
    }

    static List<Missile> Missiles() =>
        GameObject.Find("Missiles").GetComponentsInChildren<Missile>(true).OrderBy(m => int.Parse(m.name)).ToList();

    [Fact]
    public void BurstsTakeTheirDifficultyFromTheScoreOrElseTheModesHiscoreAndNumberTheirMissiles()
    {
        // Difficulty 15 brings the first laser: 1 + a hiscore of 14 while scaling is off, but not
        // the sudden death hiscore in a normal game, nor the hiscore while scaling is on.
        foreach (var (scale, key, first) in new[] { (0, "hiscore", MissileType.Laser), (0, "sd_hiscore", MissileType.Slow), (1, "hiscore", MissileType.Slow) })
        {
            Play.Start(2, () =>
            {
                PlayerPrefs.SetInt("scale_at_start", scale);
                ZPlayerPrefs.SetInt(key, 14);
            });
            Assert.Equal(first, Missiles()[0].MissileType);
        }
        // With scaling on, a score of 14 brings it in the next burst.
        Game.centerAperture.missilesReceived = 14;
        var seen = new List<string>();
        for (int i = 0; !Missiles().Any(m => m.MissileType == MissileType.Laser); i++)
        {
            Assert.True(i < 600, "no laser in 10 s");
            // Union keeps names in the order they first appear, so seen lists missiles in the
            // order they were found.
            seen = seen.Union(Missiles().Select(m => m.name)).ToList();
            Play.Step(1);
        }
        // The names seen are 1 to n with no gap, so the numbering goes on from burst to burst.
        Assert.Equal(Enumerable.Range(1, seen.Count).Select(n => n.ToString()), seen);
        // The first laser takes the next number after the last missile seen before it.
        Assert.Equal(seen.Count + 1, int.Parse(Missiles().First(m => m.MissileType == MissileType.Laser).name));
    }
}
