/*
 * Runs the name editor popup. Each time it is enabled it shows the saved name, or the default
 * name, as the placeholder and takes keyboard focus in the next Update. Accept saves the typed
 * text as player_name and closes; dismiss clears the field and closes. A title set by
 * SetTitleFirstTime lasts one showing, because disabling restores the normal title.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class NameChangeView : MonoBehaviour
{
    public InputField field;
    public Button acceptButton;
    public Localize titleLocalize;

    private bool focused;

    private void OnEnable()
    {
        string savedName = PlayerPrefs.GetString("player_name");
        if (savedName.Length == 0)
        {
            ((Text)field.placeholder).text = I2.Loc.ScriptLocalization.Get("Leaderboard/ldbd_default_name");
        }
        else
        {
            ((Text)field.placeholder).text = savedName;
        }
        focused = false;
    }

    private void OnDisable()
    {
        titleLocalize.SetTerm("Leaderboard/ldbd_change_name_title");
    }

    void Update()
    {
        if (!focused && !field.isFocused)
        {
            field.contentType = InputField.ContentType.Standard;
            field.ActivateInputField();
            field.Select();
            focused = true;
        }
    }

    public void OnDismiss()
    {
        field.text = "";
        gameObject.SetActive(false);
    }

    public void OnAccept()
    {
        // An empty entry is saved as it is, and LeaderboardView then shows the default name.
        PlayerPrefs.SetString("player_name", field.text);
        OnDismiss();
    }

    public void SetTitleFirstTime()
    {
        titleLocalize.SetTerm("Leaderboard/ldbd_change_name_title_first_time");
    }
}
