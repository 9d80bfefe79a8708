// Stand-in for Vectrosity, the line drawing plug-in: a line keeps its points, width and
// visibility, and drawing it draws nothing. A plain replacement written from its callers in src/.
using UnityEngine;

namespace Vectrosity
{
    public class VectorLine
    {
        public Vector2[] points2;
        public float lineWidth = 1;
        public bool active = true;

        public static VectorLine SetLine(Color color, params Vector2[] points)
        {
            return new VectorLine { points2 = points };
        }

        public void Draw()
        {
        }
    }
}
