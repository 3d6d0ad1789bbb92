/*
 * Keeps a particle system moving while the time scale is near zero by stepping it by hand with
 * unscaled time.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class UnscaledParticleSystem : MonoBehaviour
{
    private ParticleSystem particles;

    private void Start()
    {
        particles = GetComponent<ParticleSystem>();

        if (particles == null)
        {
            Destroy(this);
        }
    }

    void Update()
    {
        // Only update when timescale is paused
        if (Time.timeScale < 0.01f)
        {
            float dt = Time.unscaledDeltaTime * particles.main.simulationSpeed;
            // Advances from the current state without restarting and includes child systems,
            // scaled by the system's own simulation speed.
            particles.Simulate(dt, true, false);
        }
    }
}
