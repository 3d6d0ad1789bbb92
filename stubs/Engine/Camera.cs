// Stand-in for the engine's Camera: an orthographic camera looking down the z axis from its transform's
// position; it converts between screen pixels (Screen.width x Screen.height, origin bottom left) and world
// units. Camera.main is the first active, enabled camera on an object tagged "MainCamera".
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.SceneObjects())
                    if (go.activeInHierarchy && go.CompareTag("MainCamera"))
                    {
                        var cam = go.GetComponent<Camera>();
                        if (cam != null && cam.enabled)
                            return cam;
                    }
                return null;
            }
        }

        float UnitsPerPixel => 2f * orthographicSize / Screen.height;

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (position.x - Screen.width / 2f) * UnitsPerPixel,
                c.y + (position.y - Screen.height / 2f) * UnitsPerPixel, c.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            return new Vector3((position.x - c.x) / UnitsPerPixel + Screen.width / 2f,
                (position.y - c.y) / UnitsPerPixel + Screen.height / 2f, position.z - c.z);
        }
    }
}
