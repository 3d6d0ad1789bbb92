/*
 * Base for switchable demos: LoadTutorial starts one and UnloadTutorial stops it.
 */
using UnityEngine;

public abstract class Tutorial : MonoBehaviour {
    public abstract void LoadTutorial();
    public abstract void UnloadTutorial();
}
