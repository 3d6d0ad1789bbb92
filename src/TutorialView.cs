/*
 * Runs a two-tab help screen: tutorial pages counted by unlocked_tutorials, and notes unlocked by
 * hiscore thresholds. Enabling it recounts unlocked notes, reopens the selected tab and fills both
 * progress pies; disabling it hides the shown tutorial and the demonstrator. One pair of arrow
 * buttons serves both tabs, and isTutorial chooses which page index they move.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialView : MonoBehaviour {
    public Button leftButton;
    public Button rightButton;

    // 遊び方タブ
    public Transform tutorialContainer;
    public TutorialDemonstrator demonstrator;
    public Image tutorialPieImage;
    public Text tutorialCountText;
    int tutorialCurrent = -1;
    bool isTutorial = true;
    const int TOTAL_TUTORIALS = 5;

    // 情報タブ
    public Transform notesContainer;
    public Image notesPieImage;
    public Text notesCountText;
    public Text notesLockedText;
    int notesCurrent = 0;
    /// <summary>
    /// The hiscore each note needs. notesContainer holds one extra child after these, which is
    /// shown for locked notes.
    /// </summary>
    int[] NOTE_UNLOCKED_AT = new int[] { 0, 50, 100, 150, 200, 250, 300 };

    void OnEnable ()
    {
        // SetupTutorial writes unlocked_notes, which SetupWidget2 reads, so it must run first.
        SetupTutorial();
        SetupWidget1();
        SetupWidget2();
	}

    void OnDisable()
    {
        UnloadAllTutorials();
        demonstrator.UnloadAll();
        demonstrator.gameObject.SetActive(false);
    }

    void SetupWidget1()
    {
        int unlockedTutorials = ZPlayerPrefs.GetInt("unlocked_tutorials");
        tutorialPieImage.fillAmount = ((float)unlockedTutorials / TOTAL_TUTORIALS);
        tutorialCountText.text = unlockedTutorials + "/" + TOTAL_TUTORIALS;
    }

    void SetupWidget2()
    {
        int unlockedNotes = PlayerPrefs.GetInt("unlocked_notes");
        // Example: 3 unlocked notes give a fill of 3/7 ≈ 0.43 and the text "3/7".
        notesPieImage.fillAmount = ((float)unlockedNotes / NOTE_UNLOCKED_AT.Length);
        notesCountText.text = unlockedNotes + "/" + NOTE_UNLOCKED_AT.Length;
    }

    public void SetupTutorial()
    {
        // 「遊び方」の既読数を更新する
        int unlockedTutorials = ZPlayerPrefs.GetInt("unlocked_tutorials");
        ZPlayerPrefs.SetInt("viewed_tutorials", unlockedTutorials);

        // 「情報」の解除数をハイスコアから求める
        int hiscore = ZPlayerPrefs.GetInt("hiscore");
        notesCurrent = 0;
        // Counts the thresholds up to the hiscore: a hiscore of 120 passes 0, 50 and 100,
        // unlocking 3 notes.
        for (int i = 0; i < NOTE_UNLOCKED_AT.Length; ++i)
        {
            if (NOTE_UNLOCKED_AT[i] > hiscore)
                break;
            notesCurrent++;
        }
        PlayerPrefs.SetInt("unlocked_notes", notesCurrent);
        // notesCurrent was reused as a counter above, so it is reset here and the notes tab opens
        // at the first note.
        notesCurrent = 0;

        // 選択中のタブを表示する
        if (isTutorial)
        {
            SwitchToTutorial();
            SetupTutorial(unlockedTutorials - 1);
        }
        else
        {
            SwitchToNotes();
            SetupNotes(notesCurrent);
        }
    }

    private void SetupTutorial(int i)
    {
        // The arrows update before the early return, so they are refreshed even when the page
        // stays the same.
        leftButton.gameObject.SetActive(i > 0);
        rightButton.gameObject.SetActive(i < ZPlayerPrefs.GetInt("unlocked_tutorials") - 1);

        if (tutorialCurrent == i)
            return;

        UnloadAllTutorials();
        tutorialContainer.GetChild(i).gameObject.SetActive(true);
        demonstrator.gameObject.SetActive(true);
        demonstrator.Load(i);
        tutorialCurrent = i;
    }

    private void SetupNotes(int i)
    {
        UnloadAllNotes();

        // A locked note shows the placeholder child at index NOTE_UNLOCKED_AT.Length, together
        // with its threshold.
        if (ZPlayerPrefs.GetInt("hiscore") >= NOTE_UNLOCKED_AT[i])
        {
            notesContainer.GetChild(i).gameObject.SetActive(true);
        }
        else
        {
            notesContainer.GetChild(NOTE_UNLOCKED_AT.Length).gameObject.SetActive(true);
            notesLockedText.text = string.Format("This note can be unlocked by reaching {0} points.", NOTE_UNLOCKED_AT[i]);
        }
        leftButton.gameObject.SetActive(i > 0);
        // The right arrow reaches the last note even if that note is locked.
        rightButton.gameObject.SetActive(i < NOTE_UNLOCKED_AT.Length - 1);
        notesCurrent = i;
    }

    private void UnloadAllNotes()
    {
        for (int i = 0; i < notesContainer.childCount; ++i)
        {
            notesContainer.GetChild(i).gameObject.SetActive(false);
        }
    }

    private void UnloadAllTutorials()
    {
        // Only the shown page needs hiding, and -1 forces the next SetupTutorial to reload.
        if (tutorialCurrent >= 0)
            tutorialContainer.GetChild(tutorialCurrent).gameObject.SetActive(false);
        tutorialCurrent = -1;
    }

    public void PreviousTutorial()
    {
        // The index stays in range only because the arrow at a closed end is hidden.
        if (isTutorial)
            SetupTutorial(tutorialCurrent - 1);
        else
            SetupNotes(notesCurrent - 1);
    }

    public void NextTutorial()
    {
        if (isTutorial)
            SetupTutorial(tutorialCurrent + 1);
        else
            SetupNotes(notesCurrent + 1);
    }

    public void SwitchToTutorial()
    {
        tutorialContainer.gameObject.SetActive(true);
        notesContainer.gameObject.SetActive(false);

        // A reset selection opens the latest unlocked tutorial; otherwise the current page is
        // refreshed. The repeated call after this only reapplies the arrows, because the index
        // already matches.
        if (tutorialCurrent == -1) // 選択がリセットされているなら
        {
            SetupTutorial(ZPlayerPrefs.GetInt("unlocked_tutorials") - 1);
        }
        else
        {
            SetupTutorial(tutorialCurrent);
        }

        // ２回目、SetupTutorialしないと動かなかった
        SetupTutorial(tutorialCurrent);

        isTutorial = true;

    }

    public void SwitchToNotes()
    {
        tutorialContainer.gameObject.SetActive(false);
        notesContainer.gameObject.SetActive(true);

        // isTutorial is set before SetupNotes so the arrows then move through notes.
        isTutorial = false;
        SetupNotes(notesCurrent);
    }
}
