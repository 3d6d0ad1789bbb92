/*
 * Spins a Rigidbody2D: it starts the body with twice torque as angular velocity, then adds torque
 * every frame.
 */
using UnityEngine;

public class Rotate : MonoBehaviour {

    Rigidbody2D body;
    public float torque;

    // Use this for initialization
    void Start ()
    {
        body = GetComponent<Rigidbody2D>();
        body.angularVelocity = 2 * torque;
	}
	
	// Update is called once per frame
	void Update ()
    {
        body.AddTorque(torque);
	}
}
