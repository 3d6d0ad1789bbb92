/*
 * Runs the game scene. Start continues a saved game of this mode when its hash matches, or starts a
 * new one. While playing, missiles received by the centre or the teleporter score, missiles and
 * lasers that reach a wall cost HP, and lasers brought home give HP back. Gates and tutorials unlock
 * by score. With the tutorial enabled the game waits while the AI's plan asks for a gate to move.
 * Pausing and leaving save the game; a game over clears the save, stores the stats and the hiscore,
 * uploads it and asks for the world rank.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameController : MonoBehaviour {

    /// <summary>
    /// Entry i is the score at which reflector number i+1 appears, and it is read by Unlock. The
    /// first two entries are 0, so a new game starts with two reflectors: Unlock(0) adds one at i=0
    /// and one at i=1, then stops at i=2 because 10 &gt; 0.
    /// </summary>
    static readonly int[] REFLECTORS_AT = { 0, 0, 10, 30, 70, 150, 400, 1000 };
    const int INHIBITOR_AT = 40;
    const int ABSORBER_AT = 100;
    const int TELEPORTER_AT = 200;
    /// <summary>
    /// The number of entries at or below the score is the count of tutorials unlocked. For example,
    /// a score of 40 passes 0, 15 and 40, so three tutorials are unlocked.
    /// </summary>
    static readonly int[] TUTORIALS_AT = { 0, 15, 40, 100, 200 };

    public static GameController instance;

    public GameState gameState;
    public GameModel gameModel;
    public MissileController missileController;
    public AIController aiController;
    public GameView gameView;
    public OverView overView;
    public PausedView pausedView;
    public DIYTutorialView diyTutorialView;
    public Aperture centerAperture;
    public Border[] borders;
    public Transform gateParent;
    public Reflector reflectorPrefab;
    public Inhibitor inhibitorPrefab;
    public Absorber absorberPrefab;
    public Teleporter teleporterPrefab;
    public LeaderboardController leaderboardController;
    public string shareLink;

    List<Reflector> reflectors = new List<Reflector>();
    List<Absorber> absorbers = new List<Absorber>();
    List<Inhibitor> inhibitors = new List<Inhibitor>();
    Teleporter teleporter;
    /// <summary>
    /// Besides being the HP of a new game, this is the ceiling that healing in CountReceived never
    /// exceeds.
    /// </summary>
    int startingHP;

    void Awake() {
        instance = this;
        // Pause and GameOver leave the static time scale at 0 before scenes are reloaded, so it is
        // set back here.
        Time.timeScale = 1;
    }

    void Start() {
        // The mode must be set before LoadSave, because ModeName, and through it the save check,
        // depends on it.
        gameModel.gameMode = PlayerPrefs.GetInt("sudden_death") > 0 ? GameMode.SuddenDeath : GameMode.Normal;
        startingHP = IsSD() ? 1 : 3;

        GameSave save = LoadSave();
        if (save != null) {
            gameModel.hp = save.hp;
            gameModel.score = save.score;
            foreach (var g in save.reflectors) {
                // Each saved gate is rebuilt at its saved grid cell. The saved flag becomes the
                // reflector's orientation, or the absorber's or inhibitor's active state.
                AddGate(reflectorPrefab, reflectors, IndexToWorld(g)).orientationNW = g.flag;
            }
            foreach (var g in save.absorbers) {
                AddGate(absorberPrefab, absorbers, IndexToWorld(g)).isActive = g.flag;
            }
            foreach (var g in save.inhibitors) {
                AddGate(inhibitorPrefab, inhibitors, IndexToWorld(g)).isActive = g.flag;
            }
            // A teleporter is saved only when one existed, with its flag set to true, so the flag
            // marks whether to rebuild it.
            if (save.teleporter.flag) {
                teleporter = AddGate(teleporterPrefab, null, IndexToWorld(save.teleporter));
            }
            AchievementStore.instance.CompleteAchievement(2, true);
        } else {
            gameModel.hp = startingHP;
            gameModel.score = 0;
            // With new game plus, gates are unlocked up to the stored hiscore of this mode at
            // once. Otherwise only the score-0 unlocks apply.
            Unlock(PlayerPrefs.GetInt("new_game_plus") > 0 ? ZPlayerPrefs.GetInt(HiscoreKey()) : 0);
        }
        gameState = GameState.Playing;
        gameView.UpdateUI(gameModel);
    }

    void Update() {
        if (gameState == GameState.Over) {
            overView.UpdateUI(gameModel);
            return;
        }
        if (gameState == GameState.Paused) {
            return;
        }

        // In tutorial mode the AI plan is rebuilt every frame. While the tutorial view is waiting
        // for a gate move, the state becomes Tutorial and time stops. Missiles are then not
        // advanced at all.
        if (PlayerPrefs.GetInt("tutorial_enabled") > 0) {
            aiController.ForceScheduleAll();
            bool waiting = diyTutorialView.UpdateWithPlan(aiController.GetPlan());
            gameState = waiting ? GameState.Tutorial : GameState.Playing;
            Time.timeScale = waiting ? 0 : 1;
            if (waiting) {
                return;
            }
        }

        missileController.UpdateController(gameModel);
        CountReceived();
        gameView.UpdateUI(gameModel);

        // HP is checked after CountReceived, so wall hits in this frame can end the game.
        if (gameModel.hp <= 0) {
            GameOver();
        }
    }

    /// <summary>
    /// Every counter is read and then zeroed, so each arrival is counted exactly once. Each missile
    /// or laser reaching a border costs one HP. Healing is applied only if HP is still above zero
    /// after those hits, and it is capped. For example, at HP 2 with startingHP 3, healing 3 gives
    /// min(3, 5) = 3.
    /// </summary>
    private void CountReceived() {
        int scored = centerAperture.missilesReceived;
        int healed = centerAperture.lasersReceived;
        centerAperture.missilesReceived = 0;
        centerAperture.lasersReceived = 0;
        if (teleporter != null) {
            scored += teleporter.missilesReceived;
            healed += teleporter.lasersReceived;
            teleporter.missilesReceived = 0;
            teleporter.lasersReceived = 0;
        }
        foreach (Border border in borders) {
            gameModel.hp -= border.missilesReceived + border.lasersReceived;
            border.missilesReceived = 0;
            border.lasersReceived = 0;
        }
        if (IsSD()) {
            // Sudden death launches lasers only, so the lasers brought home are what scores.
            scored += healed;
        }
        if (healed > 0 && gameModel.hp > 0) {
            gameModel.hp = Mathf.Min(startingHP, gameModel.hp + healed);
        }
        if (scored > 0) {
            gameModel.score += scored;
            Unlock(gameModel.score);
            CheckScoreAchievements();
        }
    }

    private void CheckScoreAchievements() {
        if (gameModel.score >= 100) AchievementStore.instance.CompleteAchievement(1, false);
        if (gameModel.score >= 300) AchievementStore.instance.CompleteAchievement(2, false);
        if (gameModel.score >= 1000) AchievementStore.instance.CompleteAchievement(3, false);
        if (IsSD() && gameModel.score >= 100) AchievementStore.instance.CompleteAchievement(3, true);
    }

    private void Unlock(int score) {
        // The loop starts at the current reflector count, so only missing reflectors are added.
        // For example, with 2 reflectors and a score of 35, i=2 adds one (10 ≤ 35), i=3 adds one
        // (30 ≤ 35), and i=4 stops (70 > 35), leaving four.
        for (int i = reflectors.Count; i < REFLECTORS_AT.Length && REFLECTORS_AT[i] <= score; i++) {
            AddGate(reflectorPrefab, reflectors, FindFreeGrid()).orientationNW = Random.value > .5f;
        }
        // Each of these gates is added once at most: only when none exists yet and the score has
        // reached its threshold.
        if (inhibitors.Count == 0 && score >= INHIBITOR_AT) AddGate(inhibitorPrefab, inhibitors, FindFreeGrid());
        if (absorbers.Count == 0 && score >= ABSORBER_AT) AddGate(absorberPrefab, absorbers, FindFreeGrid());
        if (teleporter == null && score >= TELEPORTER_AT) teleporter = AddGate(teleporterPrefab, null, FindFreeGrid());

        int tutorials = 0;
        while (tutorials < TUTORIALS_AT.Length && TUTORIALS_AT[tutorials] <= score) {
            tutorials++;
        }
        // The stored tutorial count is only ever raised, so a lower score in a later game never
        // locks tutorials again.
        if (tutorials > ZPlayerPrefs.GetInt("unlocked_tutorials")) {
            ZPlayerPrefs.SetInt("unlocked_tutorials", tutorials);
        }
    }

    /// <summary>
    /// Both the transform and the target position are set, so the gate starts at rest on its cell.
    /// The list is null for the teleporter, which is held in its own field instead.
    /// </summary>
    private T AddGate<T>(T prefab, List<T> list, Vector2 position) where T : Gate {
        T gate = Instantiate(prefab, gateParent);
        gate.transform.position = position;
        gate._targetPosition = position;
        if (list != null) {
            list.Add(gate);
        }
        return gate;
    }

    /// <summary>
    /// A random cell of the 9 × 5 grid is drawn and tested for any collider tagged Obstacle within
    /// 0.1 units of it. The draw repeats until such a cell is free.
    /// </summary>
    private Vector2 FindFreeGrid() {
        do {
            var target = DIYTutorialView.IndexToWorld(Random.Range(0, 9), Random.Range(0, 5));
            if (!System.Array.Exists(Physics2D.OverlapCircleAll(target, .1f), hit => hit.CompareTag("Obstacle"))) {
                return target;
            }
        } while (true);
    }

    private static Vector2 IndexToWorld(GameSave.GateSave g) {
        return DIYTutorialView.IndexToWorld(g.x, g.y);
    }

    /// <summary>
    /// The target position is used rather than the transform, so a gate that is still moving is
    /// saved where it is heading. The offsets turn it into indices: for example, target (-4, 2)
    /// becomes (0, 4).
    /// </summary>
    private static GameSave.GateSave ToGateSave(Gate gate, bool flag) {
        return new GameSave.GateSave(Mathf.RoundToInt(gate.targetPosition.x) + 4, Mathf.RoundToInt(gate.targetPosition.y) + 2, flag);
    }

    private bool IsSD() {
        return gameModel.gameMode == GameMode.SuddenDeath;
    }

    private string HiscoreKey() {
        return IsSD() ? "sd_hiscore" : "hiscore";
    }

    private string ModeName() {
        return IsSD() ? "SD" : "NM";
    }

    /// <summary>
    /// The hash is computed last, over every other field including the timestamp, so LoadSave can
    /// compare it against the stored values.
    /// </summary>
    private void SaveGame() {
        GameSave save = new GameSave();
        save.hp = gameModel.hp;
        save.score = gameModel.score;
        save.timestamp = (int)System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        save.gameMode = (int)gameModel.gameMode;
        save.reflectors = reflectors.ConvertAll(r => ToGateSave(r, r.orientationNW)).ToArray();
        save.absorbers = absorbers.ConvertAll(a => ToGateSave(a, a.isActive)).ToArray();
        save.inhibitors = inhibitors.ConvertAll(i => ToGateSave(i, i.isActive)).ToArray();
        if (teleporter != null) {
            save.teleporter = ToGateSave(teleporter, true);
        }
        save.hash = Hash(save);

        PlayerPrefs.SetString("save_file", JsonUtility.ToJson(save));
        PlayerPrefs.SetString("save_file_mode", ModeName());
        PlayerPrefs.SetInt("has_save_file", 1);
    }

    private GameSave LoadSave() {
        // A save from the other mode is ignored here but left in place, so it is still there when
        // that mode is played.
        if (PlayerPrefs.GetInt("has_save_file") == 0 || !PlayerPrefs.GetString("save_file_mode").Equals(ModeName())) {
            return null;
        }
        GameSave save = null;
        try {
            save = JsonUtility.FromJson<GameSave>(PlayerPrefs.GetString("save_file"));
        } catch (System.Exception e) {
            Debug.LogException(e);
        }
        // A save that fails to parse, or whose values no longer hash to its stored hash, is marked
        // as absent.
        if (save == null || save.hash != Hash(save)) {
            Debug.Log("The saved game can't be read or does not match its hash: it is dropped.");
            PlayerPrefs.SetInt("has_save_file", 0);
            return null;
        }
        return save;
    }

    /// <summary>
    /// Fields are joined with '|' and the gate groups are separated by '/', with a null group
    /// adding nothing. Moving a gate from one group to another therefore changes the string, and so
    /// changes the MD5.
    /// </summary>
    private static string Hash(GameSave save) {
        StringBuilder values = new StringBuilder();
        values.Append(save.hp).Append('|').Append(save.score).Append('|').Append(save.timestamp).Append('|').Append(save.gameMode);
        foreach (var gates in new[] { save.reflectors, save.absorbers, save.inhibitors, new[] { save.teleporter } }) {
            values.Append('/');
            foreach (var g in gates ?? new GameSave.GateSave[0]) {
                values.Append('|').Append(g.x).Append(',').Append(g.y).Append(',').Append(g.flag);
            }
        }
        return ServiceController.Md5(values.ToString());
    }

    private void GameOver() {
        gameState = GameState.Over;
        Time.timeScale = 0;
        // The save is cleared first, so a finished game cannot be continued.
        PlayerPrefs.SetInt("has_save_file", 0);

        int plays = PlayerPrefs.GetInt("game_number");
        float average = PlayerPrefs.GetFloat("game_average");
        // This is a running mean. For example, 4 plays averaging 10 followed by a score of 30
        // gives (40 + 30) / 5 = 14.
        PlayerPrefs.SetFloat("game_average", (average * plays + gameModel.score) / (plays + 1));
        PlayerPrefs.SetInt("game_number", plays + 1);

        overView.gameObject.SetActive(true);
        if (gameModel.score == 0) {
            AchievementStore.instance.CompleteAchievement(0, true);
        }
        if (gameModel.score > ZPlayerPrefs.GetInt(HiscoreKey())) {
            ZPlayerPrefs.SetInt(HiscoreKey(), gameModel.score);
            overView.PlayNewHiscoreAnimation();
        }
        // This flag marks the score as waiting for upload. FindRank polls it until it is cleared.
        PlayerPrefs.SetInt("pending_hiscore", 1);
        ServiceController.instance.CheckPendingUpdate();
        StartCoroutine(FindRank());
        overView.UpdateUI(gameModel);
    }

    /// <summary>
    /// Unscaled time is used because GameOver sets the time scale to 0, so scaled delta time would
    /// never reach the five-second limit.
    /// </summary>
    IEnumerator FindRank() {
        // The rank is asked for once the upload has been answered, or given up after a few seconds.
        float t = 0;
        while (PlayerPrefs.GetInt("pending_hiscore") > 0 && t < 5f) {
            t += Time.unscaledDeltaTime;
            yield return null;
        }
        // The over view's transition is released whether or not the rank lookup succeeded. The
        // rank and total are filled in only on success.
        ServiceController.instance.FindHiscore(IsSD(), (bool success, int rank, int total) => {
            if (success) {
                gameModel.rank = rank;
                gameModel.total = total;
            }
            overView.transitionOver = true;
        });
    }

    public void OnUselessTrigger() {
        // The AI rebuilds all of its plans.
        aiController.RecalculateAll();
    }

    public void Pause() {
        // After a game over, pausing does nothing, so the cleared save is not written again.
        if (gameState == GameState.Over) {
            return;
        }
        gameState = GameState.Paused;
        Time.timeScale = 0;
        pausedView.gameObject.SetActive(true);
        SaveGame();
    }

    public void Resume() {
        gameState = GameState.Playing;
        Time.timeScale = 1;
        pausedView.gameObject.SetActive(false);
    }

    public void ToTitle() {
        // Leaving saves the game unless it is over, which keeps a finished game's save cleared.
        if (gameState != GameState.Over) {
            SaveGame();
        }
        SceneManager.LoadScene(1);
    }

    public void Retry() {
        // The save flag is cleared before the scene reloads, so Start begins a new game instead of
        // loading the old one.
        PlayerPrefs.SetInt("has_save_file", 0);
        SceneManager.LoadScene(2);
    }

    public void Share() {
        FBController.instance.ShareScore(gameModel.score, shareLink);
    }

    public void OpenLeaderboard() {
        // With no player name stored, the name prompt is opened before the leaderboard of the
        // current mode is loaded.
        if (PlayerPrefs.GetString("player_name").Length == 0) {
            leaderboardController.OnChangeName(true);
        }
        leaderboardController.LoadLeaderboard(IsSD());
    }

    public void CloseLeaderboard() {
        leaderboardController.UnloadLeaderboard();
    }
}
