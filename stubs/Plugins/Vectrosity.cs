// Stand-in for the line-drawing plug-in (Vectrosity): the line data the game sets; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public enum EndCap { None, Front, Back, Both, Mirror }

    public class VectorLine
    {
        static readonly Dictionary<string, EndCap> endCaps = new Dictionary<string, EndCap>();

        public string name;
        public List<Vector3> points3;
        public float lineWidth;
        public Color color = Color.white;
        public string endCap;
        public Color endCapColor = Color.white;
        public int layer;

        public VectorLine(string name, List<Vector3> points, float width)
        {
            this.name = name;
            points3 = points;
            lineWidth = width;
        }

        // Registers a named end cap that lines can refer to through endCap.
        public static void SetEndCap(string name, EndCap capType, float offsetFront, float offsetBack, params Texture2D[] textures)
        {
            endCaps[name] = capType;
        }

        public void SetEndCapColor(Color color)
        {
            endCapColor = color;
        }

        // Nothing is drawn headless.
        public void Draw3D()
        {
        }
    }
}
