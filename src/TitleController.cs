/*
 * Runs the title screen. Start prepares saved settings, migrates old saved values, restores a
 * purchase and spawns reflector gates based on the best score. Update keeps the missile
 * controller, music volume, new game label and premium button current each frame. Menus that pause
 * set Time.timeScale to 0 when opened and back to 1 when closed; the tutorial view does not pause.
 * Most lasting values go through ZPlayerPrefs, while settings such as volume and mode stay in
 * PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class TitleController : MonoBehaviour {

    /// <summary>
    /// The score needed for each gate; a score of 0 already spawns two gates. An entry is set to
    /// int.MaxValue once it has been used, so a later pass cannot spawn it again.
    /// </summary>
    int[] reflectorThresholds = new[] { 0, 0, 10, 30, 70, 150, 400, 1000 };

    public MissileController missileController;
    public LeaderboardController leaderboardController;
    public GameModel gameModel;
    public Text newGameText;
    public Image regularGameIcon;
    public Image deathMatchGameIcon;

    public GameObject titleView;
    public OptionsView optionsView;
    public GameObject tutorialView;
    public GameObject achievementView;
    
    public Reflector reflectorPrefab;
    public Transform gateParent;

    public GameObject premiumButton;

    AudioSource audioSource;

    void Awake() {
        // Time.timeScale persists across scene loads, so a pause left over from before is cleared
        // here.
        Time.timeScale = 1;
    }

    // Use this for initialization
    void Start() {
        audioSource = GetComponent<AudioSource>();
        // Must run before the hiscore read below, because on first run it copies hiscore from
        // PlayerPrefs into ZPlayerPrefs, and GenerateGates depends on that score.
        InitializePlayerPrefs();
        gameModel.score = ZPlayerPrefs.GetInt("hiscore");

        ServiceController.instance.CheckPendingUpdate();

        RetrieveProducts();

        GenerateGates();
    }

    // Update is called once per frame
    void Update() {
        missileController.UpdateController(gameModel);
        // Read every frame, so a newly stored volume applies on the next frame.
        audioSource.volume = PlayerPrefs.GetFloat("bgm_volume");

        UpdateNewGameButton();

        premiumButton.SetActive(ZPlayerPrefs.GetInt("premium_purchased") == 0);
    }

    private void UpdateNewGameButton() {
        string mode = "NM";
        if (PlayerPrefs.GetInt("sudden_death") > 0) {
            mode = "SD";
            regularGameIcon.gameObject.SetActive(false);
            deathMatchGameIcon.gameObject.SetActive(true);
        } else {
            regularGameIcon.gameObject.SetActive(true);
            deathMatchGameIcon.gameObject.SetActive(false);
        }

        // Continue is offered only when the save was made in the currently selected mode, matched
        // by the NM or SD code.
        if (PlayerPrefs.GetInt("has_save_file") > 0 && PlayerPrefs.GetString("save_file_mode").Equals(mode)) {
            newGameText.text = I2.Loc.ScriptLocalization.Get("Title/title_continue");
        } else {
            newGameText.text = I2.Loc.ScriptLocalization.Get("Title/title_new_game");
            // Example: with new_game_plus set and no matching save, the label gets a trailing plus
            // sign.
            if (PlayerPrefs.GetInt("new_game_plus") > 0) {
                newGameText.text += "+";
            }
        }
    }

    private void GenerateGates() {
        for (var i = 0; i < reflectorThresholds.Length; i++) {
            if (gameModel.score >= reflectorThresholds[i]) {
                reflectorThresholds[i] = int.MaxValue;
                var reflector = Instantiate(reflectorPrefab, gateParent);
                // Example: a score of 35 meets the thresholds 0, 0, 10 and 30, so four gates are
                // placed on free grid cells, each with a random orientation.
                reflector.transform.position = FindFreeGrid();
                reflector.orientationNW = Random.value > .5f;
                reflector._targetPosition = reflector.transform.position;
            }
        }
    }

    public void StartGame() {
        // Loads by build index, so the order of scenes in the build settings matters.
        SceneManager.LoadScene(2);
    }

    public void OpenOptions() {
        Time.timeScale = 0;
        optionsView.gameObject.SetActive(true);
    }

    public void OpenPremium() {
        Time.timeScale = 0;
        optionsView.gameObject.SetActive(true);
        optionsView.SwitchToPremiumTab();

    }

    public void CloseOptions() {
        Time.timeScale = 1;
        optionsView.gameObject.SetActive(false);
    }

    public void OpenTutorial() {
        tutorialView.SetActive(true);
    }

    public void CloseTutorial() {
        tutorialView.SetActive(false);
    }

    public void OpenLeaderboard() {
        Time.timeScale = 0;
        leaderboardController.LoadLeaderboard(PlayerPrefs.GetInt("sudden_death") > 0);
    }

    public void CloseLeaderboard() {
        Time.timeScale = 1;
        leaderboardController.UnloadLeaderboard();
    }

    public void OpenAchievement() {
        Time.timeScale = 0;
        achievementView.SetActive(true);
    }

    public void CloseAchievement() {
        Time.timeScale = 1;
        achievementView.SetActive(false);
    }

    private void InitializePlayerPrefs() {
        // Each default is written only when its key is missing, so values that already exist are
        // kept.
        if (!PlayerPrefs.HasKey("scale_at_start")) {
            PlayerPrefs.SetInt("scale_at_start", 1);
        }
        if (!PlayerPrefs.HasKey("high_quality")) {
            PlayerPrefs.SetInt("high_quality", 1);
        }
        if (!PlayerPrefs.HasKey("bgm_volume")) {
            PlayerPrefs.SetFloat("bgm_volume", .75f);
        }
        if (!PlayerPrefs.HasKey("tutorial_enabled")) {
            PlayerPrefs.SetInt("tutorial_enabled", 1);
        }
        if (!PlayerPrefs.HasKey("sfx_volume")) {
            PlayerPrefs.SetFloat("sfx_volume", 1f);
        }
        if (!PlayerPrefs.HasKey("player_name")) {
            PlayerPrefs.SetString("player_name", "");
        }

        if (!ZPlayerPrefs.HasKey("unlocked_tutorials")) {
            ZPlayerPrefs.SetInt("unlocked_tutorials", 1);
        }

        //To ensure backwards compatibility while switching to ZPlayerPrefs,
        //check for the legacy flag to see if the value has been copied over.
        //If it has not, then check if the value exists in the legacy PlayerPrefs.
        //If so, then copy it over.
        if (!ZPlayerPrefs.HasKey("converted_legacy")) {
            // Only these int keys and each achievement's unlock and progress keys are migrated;
            // any key absent from PlayerPrefs is skipped.
            string[] keys = { "hiscore", "network_id", "unlocked_tutorials", "viewed_tutorials" };

            foreach (string key in keys) {
                if (PlayerPrefs.HasKey(key)) {
                    ZPlayerPrefs.SetInt(key, PlayerPrefs.GetInt(key));
                }
            }

            foreach (var normal in AchievementStore.instance.normalAchievements) {
                if (PlayerPrefs.HasKey(normal.playerPrefKey)) {
                    ZPlayerPrefs.SetInt(normal.playerPrefKey, PlayerPrefs.GetInt(normal.playerPrefKey));
                }
                foreach (string key in normal.progressPrefKeys) {
                    if (PlayerPrefs.HasKey(key)) {
                        ZPlayerPrefs.SetInt(key, PlayerPrefs.GetInt(key));
                    }
                }
            }

            foreach (var hidden in AchievementStore.instance.hiddenAchievements) {
                if (PlayerPrefs.HasKey(hidden.playerPrefKey)) {
                    ZPlayerPrefs.SetInt(hidden.playerPrefKey, PlayerPrefs.GetInt(hidden.playerPrefKey));
                }
                foreach (string key in hidden.progressPrefKeys) {
                    if (PlayerPrefs.HasKey(key)) {
                        ZPlayerPrefs.SetInt(key, PlayerPrefs.GetInt(key));
                    }
                }
            }

            //Update the configured count after migrating PlayerPrefs.
            ZPlayerPrefs.SetInt("converted_legacy", 1);
            AchievementStore.instance.CheckAchievementCount();
        }

        //Save the network ID to keychain if it exists.
        //If the network ID exists, then the user has already played and they are eligble for being restored.
        //If it doesn't exist, then the user is new and may be eligble for restoration.
        if (ZPlayerPrefs.HasKey("network_id")) {
            ServiceController.SaveNetworkIdToKeychain();
        } else {
            ServiceController.RestoreNetworkIdFromKeychain();
        }

        //Clear the network ID from old v1.5 bug.
        if (ZPlayerPrefs.GetInt("network_id") == 130 ) {
            ZPlayerPrefs.DeleteKey("network_id");
        }
    }

    /// <summary>
    /// Sets the flag that Update checks to hide premiumButton.
    /// </summary>
    public void PurchaseSucceeded(Product product) {
        ZPlayerPrefs.SetInt("premium_purchased", 1);
    }

    private void RetrieveProducts() {
        Product premium = CodelessIAPStoreListener.Instance.GetProduct("MultitaskerPremium");
        // A product that already has a receipt sets the premium flag again on each start.
        if (premium != null && premium.hasReceipt) {
            PurchaseSucceeded(premium);
        }
    }

    private Vector2 FindFreeGrid() {
        var maxCoord = new Vector2(9, 5);
        do {
            var coordX = Random.Range(0, (int) maxCoord.x);
            var coordY = Random.Range(0, (int) maxCoord.y);
            // The grid is centred on the origin, with x from -4 to 4 and y from -2 to 2 in whole
            // units, because Random.Range with ints excludes the maximum.
            var target = new Vector2((1 - maxCoord.x) / 2 + coordX, (1 - maxCoord.y) / 2 + coordY);
            // A short upward ray detects a collider at the cell, and the loop keeps trying random
            // cells until it finds one with none.
            var hit = Physics2D.Raycast(target, Vector2.up, .1f);

            if (!hit.collider) {
                return target;
            }
        } while (true);
    }

    public void LogoutFacebook() {
        FBController.instance.Logout();
        // Forgets the stored id and marks the hiscore pending, as UpdateName in
        // LeaderboardController does.
        ZPlayerPrefs.DeleteKey("facebook_id");
        PlayerPrefs.SetInt("pending_hiscore", 1);
        ServiceController.instance.CheckPendingUpdate();
    }

    public void RateGame() {
        Application.OpenURL("market://details?id=com.lorrirel.multitasker");
    }

    public void VisitFacebookPage() {
        Application.OpenURL("http://www.facebook.com/multitaskergame");
    }
}
