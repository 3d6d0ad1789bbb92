// Stand-in for the engine's ParticleSystem: keeps the main module's simulation speed; simulating draws
// and moves nothing.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        [SerializeField] float m_SimulationSpeed = 1f;

        // A view of the system's main settings: writing through it changes the system.
        public struct MainModule
        {
            readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system)
            {
                m_System = system;
            }

            public float simulationSpeed
            {
                get { return m_System.m_SimulationSpeed; }
                set { m_System.m_SimulationSpeed = value; }
            }
        }

        public MainModule main => new MainModule(this);

        public void Simulate(float t, bool withChildren, bool restart)
        {
        }
    }
}
