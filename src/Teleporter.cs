/*
 * Absorbs anything tagged Missile that enters its trigger. It counts the arrival as a missile or a
 * laser, destroys it with Kill(true), notifies the game controller if one exists, and plays a
 * sound. A fast missile that arrives with two or more consecutive bounces off one reflector
 * completes achievement 4.
 */
using UnityEngine;

public class Teleporter : Gate
{
    public int missilesReceived;
    public int lasersReceived;
    public AudioClip sfxTeleport;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Missile"))
        {
            Missile missile = other.GetComponent<Missile>();
            if (missile.MissileType != MissileType.Laser)
            {
                missilesReceived++;
            }
            else
            {
                lasersReceived++;
            }

            if (missile.MissileType == MissileType.Fast && missile.bounces >= 2)
            {
                AchievementStore.instance.CompleteAchievement(4, false);
            }

            missile.Kill(true);
            var gc = GameController.instance;
            if (gc != null)
            {
                gc.OnUselessTrigger();
            }

            AudioController.instance.audioSource.PlayOneShot(sfxTeleport, PlayerPrefs.GetFloat("sfx_volume"));
        }
    }
    private new void Update() {
        base.Update();
        // Set after the base Update so that full opacity wins over any change made earlier in the
        // frame.
        fader.SetOpacity(1);
    }
}
