/*
 * Keeps at most one child tutorial active, chosen by index.
 */
using UnityEngine;

public class TutorialDemonstrator : MonoBehaviour
{
    private int current = -1;
    private Tutorial[] tutorials;

    public void Load(int i)
    {
        // Inactive children are included, so tutorials that start disabled are found; the array is
        // filled once.
        if (tutorials == null) tutorials = GetComponentsInChildren<Tutorial>(true);
        // Asking for the current index again does nothing, which leaves its timers running.
        if (current == i) return;

        UnloadAll();
        current = i;
        tutorials[i].gameObject.SetActive(true);
        tutorials[i].LoadTutorial();
    }

    public void UnloadAll()
    {
        if (current >= 0)
        {
            tutorials[current].UnloadTutorial();
            tutorials[current].gameObject.SetActive(false);
        }
        current = -1;
    }
}
