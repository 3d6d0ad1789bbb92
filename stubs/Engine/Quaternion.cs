// Stand-in for the engine's Quaternion: a rotation kept as its Euler angles, which is all the 2D game
// reads and writes (a transform's localRotation and its eulerAngles).
namespace UnityEngine
{
    public struct Quaternion
    {
        Vector3 m_Euler;

        public static Quaternion Euler(Vector3 euler) => new Quaternion { m_Euler = euler };

        // Read back as angles in [0, 360).
        public Vector3 eulerAngles
        {
            get { return new Vector3(Mathf.Repeat(m_Euler.x, 360f), Mathf.Repeat(m_Euler.y, 360f), Mathf.Repeat(m_Euler.z, 360f)); }
            set { m_Euler = value; }
        }
    }
}
