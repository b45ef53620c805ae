/*
 * Stand-in for the Unity engine's drawing types (UnityEngine). Nothing is drawn: sprites,
 * textures, materials, renderers, meshes, lines and curves only hold the values they are given.
 */
namespace UnityEngine
{
    public enum TextureFormat { RGBA32 }

    public enum TextureWrapMode { Repeat, Clamp }

    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; }
    }

    public class Texture2D : Object
    {
        private static Texture2D s_white;
        private readonly Color[] _pixels;

        public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipChain = false)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if (s_white == null)
                {
                    s_white = new Texture2D(4, 4);
                    s_white.SetPixels(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Repeat(Color.white, 16)));
                }

                return s_white;
            }
        }

        public int width { get; }
        public int height { get; }
        public TextureWrapMode wrapMode { get; set; }

        public Color GetPixel(int x, int y) => _pixels[y * width + x];
        public void SetPixel(int x, int y, Color color) => _pixels[y * width + x] = color;
        public void SetPixels(Color[] colors) => colors.CopyTo(_pixels, 0);

        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        // Size from the rect in pixels per unit, centred against the pivot
        public Bounds bounds
        {
            get
            {
                Vector2 size = rect.size / pixelsPerUnit;
                return new Bounds(new Vector2(size.x / 2f - pivot.x / pixelsPerUnit, size.y / 2f - pivot.y / pixelsPerUnit), size);
            }
        }

        // The pivot is given as a fraction of the rect, as the engine takes it.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
            };
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material;
        public int sortingOrder;
        public int sortingLayerID;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class SpriteMask : Renderer
    {
        public Sprite sprite;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Color[] colors = new Color[0];
        public int[] triangles = new int[0];
        public Bounds bounds;

        public void RecalculateBounds()
        {
            Vector2 min = Vector2.zero, max = Vector2.zero;
            foreach (Vector3 v in vertices)
            {
                min = new Vector2(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y));
                max = new Vector2(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y));
            }

            bounds = new Bounds((min + max) / 2f, max - min);
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class MeshRenderer : Renderer
    {
    }

    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    public class AnimationCurve
    {
        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public Keyframe[] keys { get; }
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[0];

        public bool useWorldSpace = true;
        public int numCapVertices;
        public int numCornerVertices;
        public AnimationCurve widthCurve;
        public float widthMultiplier = 1f;
        public Color startColor = Color.white;
        public Color endColor = Color.white;

        public int positionCount
        {
            get => _positions.Length;
            set => System.Array.Resize(ref _positions, value);
        }

        public Vector3 GetPosition(int index) => _positions[index];

        public void SetPositions(Vector3[] positions) => System.Array.Copy(positions, _positions, Mathf.Min(positions.Length, _positions.Length));
    }
}
