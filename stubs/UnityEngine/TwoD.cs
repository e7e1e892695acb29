// Stand-in for the Unity engine's 2D types: vectors, sprites, textures, the sprite renderer and
// the polygon collider, with only the members that src/, the example and the tests call.
namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);

        public override string ToString() => $"({x:0.##}, {y:0.##})";
    }

    public struct Vector4
    {
        public static readonly Vector4 zero;
    }

    public struct Rect
    {
        public float width;
        public float height;

        /// <summary>
        /// Drops x and y, which Unity's Rect keeps.
        /// </summary>
        public Rect(float x, float y, float width, float height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; }
        public int height { get; }
    }

    public enum SpriteMeshType { FullRect }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }
        public Texture2D texture { get; private set; }

        /// <summary>
        /// Ignores pivot, pixels per unit, extrude, mesh type and border, unlike Unity.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
            => new Sprite { rect = rect, texture = texture };
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }

        public abstract bool OverlapPoint(Vector2 point);
    }

    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points { get; set; } = new Vector2[0];

        /// <summary>Even-odd ray cast; the object sits at the origin, so points are world points.</summary>
        public override bool OverlapPoint(Vector2 point)
        {
            // Unity applies the object's transform and the collider's offset to the points first;
            // here they are used as given.
            bool inside = false;
            for (int i = 0, j = points.Length - 1; i < points.Length; j = i++)
            {
                Vector2 a = points[i], b = points[j];
                if ((a.y > point.y) != (b.y > point.y) && point.x < (b.x - a.x) * (point.y - a.y) / (b.y - a.y) + a.x)
                {
                    inside = !inside;
                }
            }
            return inside;
        }
    }
}
