/*
 * Counts missiles and lasers that enter this opening, kills each one as scored and plays an absorb
 * sound at the saved effects volume.
 */
using UnityEngine;

public class Aperture : MonoBehaviour
{
    public int missilesReceived = 0;
    public int lasersReceived = 0;

    public AudioClip sfxAbsorb;

    public bool isCenter = false;

    void OnTriggerEnter2D(Collider2D other)
    {
        var missile = other.GetComponent<Missile>();
        if (missile)
        {
            if (missile.MissileType != MissileType.Laser)
            {
                missilesReceived++;
            }
            else
            {
                lasersReceived++;
            }
            // A fast missile that reaches the center opening after at least two bounces completes
            // achievement 4.
            if (isCenter && missile.MissileType == MissileType.Fast && missile.bounces >= 2)
            {
                AchievementStore.instance.CompleteAchievement(4, false);
            }
            missile.Kill(true);
            AudioController.instance.audioSource.PlayOneShot(sfxAbsorb, PlayerPrefs.GetFloat("sfx_volume"));           
        }
    }
}
