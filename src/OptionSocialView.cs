/*
 * Enables the Facebook button only while the player is logged in with the friends permission,
 * checked again each time the panel is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionSocialView : TableView
{
    public Button facebookButton;

    private void OnEnable()
    {
        facebookButton.interactable = FBController.instance.CheckLeaderboardPermission();
    }
}
