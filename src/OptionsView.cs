/*
 * Runs the options screen, which mirrors settings to and from PlayerPrefs. Start loads each stored
 * value into its slider or switch, fills in the version and play statistics, then runs Update
 * once. Update repeats every frame: it picks the premium or non-premium tab from the stored
 * purchase flag and, for non-premium, enables purchase only once a price is shown. Each handler
 * writes back one setting, with switches stored as 1 or 0.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class OptionsView : MonoBehaviour
{
    public SliderView bgmSliderView;
    public SliderView sfxSliderView;
    public SwitchView scalingDifficultySwitchView;
    public SwitchView colorBlindnessSwitchView;
    public SwitchView tutorialSwitchView;
    public SwitchView accurateAISwitchView;
    public SwitchView highQualitySwitchView;
    public SwitchView newGamePlusSwitchView;
    public SwitchView suddenDeathSwitchView;
    public Button purchaseButton;
    public Text purchaseText;
    public Text priceText;
    public Text premiumDescriptionText;
    public Text premiumUnavailableText;
    public GameObject restoreIAPButton;
    public Text gameVersionText;
    public Text premiumText;
    public Image cogImage;
    public GameObject nonPremiumTab;
    public GameObject premiumTab;
    public Text gamesText;
    public Text avgText;
    
    public OptionsSwitchView tabView;

    private void Update()
    {
        // The restore button is forced hidden again on every frame.
        restoreIAPButton.SetActive(false);
        
        // Premium tab
        if (ZPlayerPrefs.GetInt("premium_purchased") > 0)
        {
            // Returning early means the price logic never runs once premium is owned.
            premiumTab.SetActive(true);
            nonPremiumTab.SetActive(false);
            cogImage.color = new Color32(255, 204, 0, 255);
            premiumText.text = I2.Loc.ScriptLocalization.Get("Options/optn_premium");
            return;
        }
        // The price text's own content serves as the price: empty or "0" counts as not loaded,
        // which disables purchase and shows the loading label and the unavailable note instead of
        // the description.
        bool isPriceAvailable = priceText.text.Length > 0 && !priceText.text.Equals("0");
        purchaseButton.interactable = isPriceAvailable;
        premiumDescriptionText.gameObject.SetActive(isPriceAvailable);
        premiumUnavailableText.gameObject.SetActive(!isPriceAvailable);
        if (!isPriceAvailable)
        {
            purchaseText.text = I2.Loc.ScriptLocalization.Get("Options/optn_iap_load");
        }
        else
        {
            purchaseText.text = priceText.text;
        }        
        premiumTab.SetActive(false);
        nonPremiumTab.SetActive(true);
        cogImage.color = new Color32(192, 192, 192, 255);
        premiumText.text = I2.Loc.ScriptLocalization.Get("Options/optn_nonpremium");

    }

    void Start()
    {
        // Keys never saved read as 0, so on a fresh install the sliders start at 0 and the
        // switches start off.
        bgmSliderView.slider.value = PlayerPrefs.GetFloat("bgm_volume");
        sfxSliderView.slider.value = PlayerPrefs.GetFloat("sfx_volume");
        scalingDifficultySwitchView.switchOn = PlayerPrefs.GetInt("scale_at_start") > 0;
        colorBlindnessSwitchView.switchOn = PlayerPrefs.GetInt("color_blind_mode") > 0;
        tutorialSwitchView.switchOn = PlayerPrefs.GetInt("tutorial_enabled") > 0;
        newGamePlusSwitchView.switchOn = PlayerPrefs.GetInt("new_game_plus") > 0;
        suddenDeathSwitchView.switchOn = PlayerPrefs.GetInt("sudden_death") > 0;
        accurateAISwitchView.switchOn = PlayerPrefs.GetInt("accurate_ai") > 0;
        highQualitySwitchView.switchOn = PlayerPrefs.GetInt("high_quality") > 0;
        gameVersionText.text = string.Format("{0}: {1}", I2.Loc.ScriptLocalization.Get("Options/optn_game_version"), Application.version);

        int plays = PlayerPrefs.GetInt("game_number");
        float average = PlayerPrefs.GetFloat("game_average");

        gamesText.text = string.Format("{0} {1}", I2.Loc.ScriptLocalization.Get("Options/optn_games_played"), plays);
        // The average is shown with two decimals, so 12.345 shows as 12.35.
        avgText.text = string.Format("{0} {1:N2}", I2.Loc.ScriptLocalization.Get("Options/optn_game_average"), average);

        // Running Update here applies the tab choice before the first regular Update.
        Update();
    }

    public void SwitchToPremiumTab()
    {
        // Only the toggle changes here; OptionsSwitchView shows the premium panel on its next
        // Update.
        tabView.premiumToggle.isOn = true;
    }

    public void OnSwitchScalingDifficulty()
    {
        // Each switch handler stores 1 for on and 0 for off, which matches the > 0 reads in Start.
        PlayerPrefs.SetInt("scale_at_start", scalingDifficultySwitchView.switchOn ? 1 : 0);
    }

    public void OnSwitchColorBlindness()
    {
        PlayerPrefs.SetInt("color_blind_mode", colorBlindnessSwitchView.switchOn ? 1 : 0);
    }

    public void OnSwitchNewGamePlus()
    {
        PlayerPrefs.SetInt("new_game_plus", newGamePlusSwitchView.switchOn ? 1 : 0);
    }    

    public void OnSwitchSuddenDeath()
    {
        PlayerPrefs.SetInt("sudden_death", suddenDeathSwitchView.switchOn ? 1 : 0);
    }

    public void OnBGMChange(float volume)
    {
        // Volumes are stored as the raw slider value.
        PlayerPrefs.SetFloat("bgm_volume", volume);
    }

    public void OnSFXChange(float volume)
    {
        PlayerPrefs.SetFloat("sfx_volume", volume);
    }

    public void OnSwitchTutorial()
    {
        PlayerPrefs.SetInt("tutorial_enabled", tutorialSwitchView.switchOn ? 1 : 0);
    }

    public void OnSwitchQuality()
    {
        PlayerPrefs.SetInt("high_quality", highQualitySwitchView.switchOn ? 1 : 0);
    }

    public void OnSwitchAccurateAI()
    {
        PlayerPrefs.SetInt("accurate_ai", accurateAISwitchView.switchOn ? 1 : 0);
    }
}
