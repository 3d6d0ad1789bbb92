// Stand-in for the engine's asset types Sprite, Texture2D and AudioClip: named placeholders (no image or
// sound data). They can be made with new so that the host can give scenes their assets.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
    }

    public sealed class Texture2D : Object
    {
        public Texture2D()
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; }

        public int height { get; }
    }

    public sealed class AudioClip : Object
    {
    }
}
