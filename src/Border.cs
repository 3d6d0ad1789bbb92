/*
 * Counts missiles and lasers that leave the field and destroys them at once, skipping Missile's
 * death fade, then plays an exit sound.
 */
using UnityEngine;

public class Border : MonoBehaviour
{
    public int missilesReceived = 0;
    public int lasersReceived = 0;

    public AudioClip sfxOut;

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Missile"))
        {
            // Assumes every object tagged Missile carries a Missile component.
            if (other.GetComponent<Missile>().MissileType != MissileType.Laser)
            {
                missilesReceived++;
            }
            else
            {
                lasersReceived++;
            }
            Destroy(other.gameObject);

            AudioController.instance.audioSource.PlayOneShot(sfxOut, PlayerPrefs.GetFloat("sfx_volume")); 
        }
    }
}
