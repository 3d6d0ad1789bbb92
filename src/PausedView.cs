/*
 * An empty view component whose Start and Update do nothing.
 */
using UnityEngine;

public class PausedView : MonoBehaviour {

	// Use this for initialization
	void Start ()
    {
        
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
