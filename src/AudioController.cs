/*
 * Keeps a single AudioSource holder across scene loads: the first instance registers itself and
 * persists, and any later copy destroys its own GameObject.
 */
using UnityEngine;

public class AudioController : MonoBehaviour
{
    public AudioSource audioSource;

    public static AudioController instance;

    void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }
}
