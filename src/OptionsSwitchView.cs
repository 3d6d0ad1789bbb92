/*
 * Every frame, shows each options panel exactly when its tab toggle is on, so the toggles alone
 * decide visibility and switching tabs only means turning a toggle on.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionsSwitchView : MonoBehaviour
{
    public Toggle gameOptionsToggle;
    public Toggle socialToggle;
    public Toggle premiumToggle;
    public GameObject gameOptions;
    public GameObject social;
    public GameObject premium;

    private void Update()
    {
        gameOptions.SetActive(gameOptionsToggle.isOn);
        social.SetActive(socialToggle.isOn);
        premium.SetActive(premiumToggle.isOn);
    }
}
