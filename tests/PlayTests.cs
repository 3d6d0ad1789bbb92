// Jobs 9 and 11 to 14 played through the host's scenes (sudden death, in-game tutorial, achievements
// in play, music box, AI debug field), then the rules they rest on: achievements, the AI's booking for
// one missile and the visitors' turns.
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using O = UnityEngine.Object;

public class PlayTests
{
    static void Do(params string[] lines)
    {
        foreach (var line in lines) Assert.Equal("", Play.Run(line));
    }

    static int Z(string key) => ZPlayerPrefs.GetInt(key);

    // The host's name of a shown reflector ("Reflector#2").
    static string Name(Reflector r) => "Reflector#" + (Array.IndexOf(O.FindObjectsOfType<Reflector>(), r) + 1);

    static Reflector Nearest(Vector2 p) => O.FindObjectsOfType<Reflector>().OrderBy(r => ((Vector2)r.transform.position - p).magnitude).First();

    // Where a launching missile's line crosses the centre row or column, and the turn that sends it home.
    static (Vector2 cell, bool nw) Home(LaunchSite site)
    {
        Vector2 p = site.transform.position, v = site.launchingMissile.initialVelocity;
        return Mathf.Abs(v.x) > Mathf.Abs(v.y) ? (new Vector2(0, p.y), p.y * v.x > 0) : (new Vector2(p.x, 0), p.x * v.y > 0);
    }

    // Moves a reflector to a cell as the player does, and turns it when it faces the wrong way.
    static void Put(Reflector r, Vector2 cell, bool nw)
    {
        Do($"drag {Name(r)} {cell.x} {cell.y}", "wait 0.2");
        Assert.Equal(cell, r.targetPosition);
        if (r.orientationNW != nw) Do($"click {Name(r)}");
    }

    // Whether the toast is shown, and the normal and hidden achievements completed.
    static (bool, int, int) Toast() =>
        (Play.Shown("AchievementToast") != null, Z("normal_achievements_completed"), Z("hidden_achievements_completed"));

    [Fact]
    public void SuddenDeathIsPremiumWithLasersOneHpAndItsOwnHiscoreAndBoard()
    {
        Play.Start(1);
        // Unpaid, the premium tab has no sudden death switch.
        Do("click OptionsButton", "click PremiumTab", "wait 0.1");
        Assert.Null(Play.Shown("SuddenDeathSwitch"));
        Play.OtherPlayer("Ann", 50);
        Play.SetPaid(true);
        Play.Load(1);
        Do("click OptionsButton", "wait 0.1", "click TutorialSwitch", "click PremiumTab", "wait 0.1", "click SuddenDeathSwitch",
            "click CloseOptionsButton", "click NewGameButton", "wait 0.1");
        Assert.NotNull(Play.Shown("HPBar1"));
        Assert.Null(Play.Shown("HPBar2"));
        // The player sends the first laser home; a laser at a wall ends the game.
        var home = Home(O.FindObjectsOfType<LaunchSite>().First(s => s.isLaunching));
        Put(Nearest(home.cell), home.cell, home.nw);
        Play.Until(() => Play.Text("ScoreText") == "1");
        Do("click PauseButton");
        Assert.Equal("SD", PlayerPrefs.GetString("save_file_mode"));
        Do("click ResumeButton");
        Play.Until(() =>
        {
            Assert.All(O.FindObjectsOfType<LaunchSite>().Where(s => s.isLaunching), s => Assert.Equal(MissileType.Laser, s.launchingMissile.MissileType));
            return Play.Shown("WorldRankText") != null;
        });
        int score = int.Parse(Play.Text("ScoreText"));
        Assert.Equal("World Rank 1", Play.Text("WorldRankText"));
        Assert.Equal((score, false), (Z("sd_hiscore"), ZPlayerPrefs.HasKey("hiscore")));
        // The sudden death board lists sudden death scores only (Ann has none).
        Do("click RankButton");
        Play.Until(() => Play.Shown("HiscoreRow(Clone)") != null);
        Assert.NotNull(Play.Shown("SuddenDeathModeLabel"));
        Assert.Equal(score.ToString(), O.FindObjectsOfType<HiscoreTableRowView>().Single().scoreText.text);
    }

    [Fact]
    public void TheTutorialWaitsUntilTheGatesMatchTheGhostsThenPlaysOn()
    {
        Play.Start(1);
        Do("click NewGameButton", "wait 0.1");
        // The game time stands still while a ghost asks for a move; following the ghosts brings every missile home.
        var game = GameController.instance;
        Assert.Equal((GameState.Tutorial, 0f), (game.gameState, Time.timeScale));
        float time = Time.time;
        Play.Wait(1);
        Assert.Equal(time, Time.time);
        Play.Until(() =>
        {
            foreach (var ghost in O.FindObjectsOfType<GateGhost>())
            {
                var r = Nearest(ghost.gatePosition);
                if (game.gameState == GameState.Tutorial && (r.targetPosition, r.orientationNW) != (ghost.targetPosition, ghost.targetRotation > 0))
                    Put(r, ghost.targetPosition, ghost.targetRotation > 0);
            }
            return Play.Text("ScoreText") == "1";
        });
        Assert.NotNull(Play.Shown("HPBar3"));
    }

    [Fact]
    public void FlippingReflectorsAHundredTimesShowsTheToastAndCountsOnce()
    {
        Play.Start(2);
        for (int i = 1; i < 100; i++) Do("click Reflector");
        Assert.Equal((false, 0, 0), Toast());
        Assert.Equal(99, Z("ach_hidden_4_flips"));
        Do("click Reflector#2");
        Assert.Equal((true, 0, 1), Toast());
        Do("wait 3", "click Reflector");
        Assert.Equal(((false, 0, 1), 100), (Toast(), Z("ach_hidden_4_flips")));
    }

    // Runs frames until the visitors take a step, and checks that each moved one cell.
    static void Beat(Visitor[] visitors)
    {
        var before = visitors.Select(v => v.transform.position).ToArray();
        Play.Until(() => !visitors.Select(v => v.transform.position).SequenceEqual(before));
        Assert.All(visitors.Select((v, i) => (v.transform.position - before[i]).magnitude), d => Assert.Equal(1f, d, 3));
    }

    [Fact]
    public void VisitorsWalkACellABeatAndTurnOnAReflector()
    {
        Play.Start(2);
        var visitors = O.FindObjectsOfType<Visitor>();
        Assert.Equal(4, visitors.Length);
        Beat(visitors);
        float beat = Time.unscaledTime;
        var visitor = visitors.First(v => !Physics2D.OverlapCircleAll(v.transform.position, .1f).Any(c => c.CompareTag("Obstacle")));
        Vector2 at = visitor.transform.position;
        Put(Nearest(at), at, true);
        bool across = visitor.vx != 0;
        Beat(visitors);
        Assert.Equal(60f / MusicBox.instance.bpm, Time.unscaledTime - beat, 1);
        Assert.Equal((across, across), (visitor.vx == 0, visitor.transform.position.x == at.x));
    }

    [Fact]
    public void TheAIDebugFieldSteersFastMissilesIntoTheCentre()
    {
        // The AI's worker thread keeps real time, which the tests' frames outrun: play with the accurate AI
        // option (planned every frame). The player turns the gate the first missile needs; the AI turns it back.
        Play.Start(3, () => PlayerPrefs.SetInt("accurate_ai", 1));
        Do("click Reflector3", "wait 13");
        Assert.Equal(2, GameObject.Find("CenterAperture").GetComponent<Aperture>().missilesReceived);
        Assert.True(GameObject.Find("Reflector3").GetComponent<Reflector>().orientationNW);
        Assert.Equal(new Vector2(2, 0), GameObject.Find("Reflector2").GetComponent<Reflector>().targetPosition);
    }

    [Fact]
    public void ScoreMilestonesHpGainedAtOnceAndTheSuddenDeathCentury()
    {
        Play.Start(2);
        var game = GameController.instance;
        int[] scores = { 99, 100, 299, 300, 999, 1000 }, counts = { 0, 1, 1, 2, 2, 3 };
        for (int i = 0; i < scores.Length; i++)
        {
            game.centerAperture.missilesReceived = scores[i] - game.gameModel.score;
            Play.Step(1);
            Assert.Equal(counts[i], Z("normal_achievements_completed"));
        }
        foreach (int gain in new[] { 1, 2 })
        {
            game.gameModel.hp = 3 - gain;
            Play.Step(1);
            game.centerAperture.lasersReceived = gain;
            Play.Step(1);
            Assert.Equal(("+" + gain, 3, gain - 1), (Play.Text("OneUpText"), game.gameModel.hp, Z("ach_normal_5")));
        }
        Assert.Equal((true, 4, 0), Toast());

        Play.Start(2, () => PlayerPrefs.SetInt("sudden_death", 1));
        GameController.instance.centerAperture.lasersReceived = 100;
        Play.Step(1);
        Assert.Equal((true, 1, 1), Toast());
        Assert.Equal(1, Z("ach_hidden_3"));
    }

    [Fact]
    public void LaserSurvivorTrickShotAndMusicManRules()
    {
        Play.Start(2);
        var game = GameController.instance;
        Missile Shoot(MissileType type, Vector2 at, Vector2 velocity, int bounces)
        {
            var m = O.Instantiate(game.missileController.missilePrefab);
            m.MissileType = type;
            m.transform.position = at;
            m.initialVelocity = velocity;
            m.bounces = bounces;
            return m;
        }
        // A laser standing clear of every obstacle lives on: the survivor counts after a second.
        Shoot(MissileType.Laser, new Vector2(.5f, 1.5f), Vector2.zero, 0);
        Play.Wait(.9f);
        Assert.Equal(0, Z("ach_normal_0"));
        Play.Wait(.2f);
        Assert.Equal(1, Z("ach_normal_0"));

        // A fast missile into the centre or the teleporter (unlocked at 200) counts after two bounces; a wall never.
        game.centerAperture.missilesReceived = 200;
        Play.Step(1);
        Vector2 teleporter = Play.Find<Teleporter>().transform.position;
        bool Trick(Vector2 target, int bounces)
        {
            ZPlayerPrefs.SetInt("ach_normal_4", 0);
            Shoot(MissileType.Fast, target - new Vector2(.3f, 0), new Vector2(6.4f, 0), bounces);
            Play.Step(5);
            return Z("ach_normal_4") == 1;
        }
        Assert.Equal(new[] { false, true, false, false, true },
            new[] { Trick(Vector2.zero, 1), Trick(Vector2.zero, 2), Trick(new Vector2(5, 0), 2), Trick(teleporter, 1), Trick(teleporter, 2) });

        // Music man: three visitors playing one note, not two.
        var visitors = O.FindObjectsOfType<Visitor>();
        var notes = MusicBox.instance.noteObjects;
        foreach (int onFirst in new[] { 2, 3 })
        {
            for (int i = 0; i < 4; i++) visitors[i].transform.position = notes[i < onFirst ? 0 : 1].transform.position;
            Beat(visitors);
            Assert.Equal(onFirst == 3, Z("ach_hidden_1") == 1);
        }
    }

    [Fact]
    public void TheAIBooksTheReflectorThatTurnsAMissileIntoTheCentre()
    {
        Play.Start(2);
        // The first burst is one missile; the AI books the reflector to move to its turning cell, facing home.
        var site = O.FindObjectsOfType<LaunchSite>().Single(s => s.isLaunching);
        var home = Home(site);
        var booking = GameController.instance.aiController.GetPlan().Values.Single(r => r.missile != null);
        Assert.Equal(site.launchingMissile, booking.missile);
        Assert.Equal((home.cell, home.nw), (DIYTutorialView.IndexToWorld(booking.targetX, booking.targetY), booking.isOrientationNW));
    }

    [Fact]
    public void AVisitorTurnsByTheReflectorsFacingAndBouncesOffWalls()
    {
        Play.Fresh();
        GameObject Block(float x, float y)
        {
            var go = new GameObject("Block") { tag = "Obstacle" };
            go.transform.position = new Vector2(x, y);
            go.AddComponent<CircleCollider2D>().radius = .45f;
            return go;
        }
        var reflector = Block(0, 0).AddComponent<Reflector>();
        Block(3, 0);
        var visitor = new GameObject("Visitor").AddComponent<Visitor>();
        (float, float, int, int) Walk(bool nw, float x, int vx, int vy)
        {
            reflector.orientationNW = nw;
            visitor.transform.position = new Vector2(x, 0);
            (visitor.vx, visitor.vy) = (vx, vy);
            visitor.Move();
            return (visitor.transform.position.x, visitor.transform.position.y, visitor.vx, visitor.vy);
        }
        // On a reflector: NE turns right to up and up to right, NW right to down and up to left.
        Assert.Equal((0f, 1f, 0, 1), Walk(false, 0, 1, 0));
        Assert.Equal((1f, 0f, 1, 0), Walk(false, 0, 0, 1));
        Assert.Equal((0f, -1f, 0, -1), Walk(true, 0, 1, 0));
        Assert.Equal((-1f, 0f, -1, 0), Walk(true, 0, 0, 1));
        // A wall ahead sends it back a cell; a gate ahead lets it on; a gate being moved does not turn it.
        Assert.Equal((1f, 0f, -1, 0), Walk(true, 2, 1, 0));
        Assert.Equal((0f, 0f, -1, 0), Walk(true, 1, -1, 0));
        reflector.isRepositioning = true;
        Assert.Equal((1f, 0f, 1, 0), Walk(true, 0, 1, 0));
    }
}
