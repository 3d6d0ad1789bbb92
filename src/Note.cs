/*
 * Plays its clip at the stored music volume when hit, then checks how many Visitor colliders lie
 * within 0.1 units of the note.
 */
using UnityEngine;

public class Note : MonoBehaviour {
    public AudioClip note;

    public void PlayNote() {
        AudioController.instance.audioSource.PlayOneShot(note, PlayerPrefs.GetFloat("bgm_volume"));

        CheckMusicMan();
    }

    private void CheckMusicMan() {
        var hitColliders = Physics2D.OverlapCircleAll(transform.position, 0.1f);
        int count = 0;
        foreach (var collider in hitColliders) {
            Visitor visitor = collider.GetComponent<Visitor>();
            if (visitor != null) {
                count++;
            }
        }
        // Exactly three is required, so four visitors on the note award nothing.
        if (count == 3) {
            AchievementStore.instance.CompleteAchievement(1, true);
        }
    }
}
