/*
 * Lazily built shared assets for the mod's flat visuals: one material, a centred and a left-pivot
 * white square, and a soft-edged circle. Each is created on first access and cached in a static
 * field. CreateSolidTemplate builds the inactive prefab that solid map objects clone. CreateSprite
 * adds coloured child sprites using the same material.
 */
using UnityEngine;
using MapsExt;

namespace CydaFen
{
    // Flat 2D visuals for the map objects. Everything shares one unlit Sprites/Default
    // material.
    internal static class Visuals
    {
        private static Material s_material;
        private static Sprite s_square;
        private static Sprite s_circle;
        private static Sprite s_squareLeftPivot;

        /// <summary>
        /// The shader is looked up only once, on first use.
        /// </summary>
        public static Material Material =>
            s_material ?? (s_material = new Material(Shader.Find("Sprites/Default")));

        public static Sprite Square
        {
            get
            {
                if (s_square == null)
                {
                    var tex = Texture2D.whiteTexture;
                    // A pixels-per-unit equal to the texture width makes the sprite one world unit
                    // across, pivoted at its centre.
                    s_square = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f), tex.width);
                }
                return s_square;
            }
        }

        public static Sprite SquareLeftPivot
        {
            get
            {
                if (s_squareLeftPivot == null)
                {
                    var tex = Texture2D.whiteTexture;
                    // A pivot at the left edge, halfway up, lets x scale stretch the sprite to the
                    // right and rotation turn it about its left end.
                    s_squareLeftPivot = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0f, 0.5f), tex.width);
                }
                return s_squareLeftPivot;
            }
        }

        // The inactive template every instance clones from: Ground's layer, the shared 2D
        // material, and a kinematic body so scripted platforms carry the players
        // standing on them.
        public static GameObject CreateSolidTemplate(string name, bool leftPivot)
        {
            var go = new GameObject(name);
            // Kept inactive so the template itself takes no part in the scene. DontDestroyOnLoad
            // keeps the cached object alive across scene loads.
            go.SetActive(false);
            Object.DontDestroyOnLoad(go);

            var ground = MapObjectManager.LoadCustomAsset<GameObject>("Ground");
            // Falls back to layer 0 when the Ground asset can't be loaded.
            go.layer = ground != null ? ground.layer : 0;

            var sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = leftPivot ? SquareLeftPivot : Square;
            sr.material = Material;

            var collider = go.AddComponent<BoxCollider2D>();
            collider.size = Vector2.one;
            // The 0.5 offset lines the collider up with the left-pivot sprite, so both span x from
            // 0 to 1.
            collider.offset = leftPivot ? new Vector2(0.5f, 0f) : Vector2.zero;

            var body = go.AddComponent<Rigidbody2D>();
            body.isKinematic = true;
            // Full kinematic contacts let the kinematic body report contacts with static and
            // kinematic colliders too. Interpolation smooths its rendered motion between physics
            // steps.
            body.useFullKinematicContacts = true;
            body.interpolation = RigidbodyInterpolation2D.Interpolate;
            return go;
        }

        public static Sprite Circle
        {
            get
            {
                if (s_circle == null)
                {
                    const int size = 128;
                    var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
                    float radius = size / 2f;
                    for (int y = 0; y < size; y++)
                    {
                        for (int x = 0; x < size; x++)
                        {
                            // Pixel centres are measured from the texture centre and divided by
                            // the radius, so dist is 1 at the circle's edge.
                            float dist = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(radius, radius)) / radius;
                            // Crisp edge, softened over the outermost twelfth of the radius.
                            float alpha = Mathf.Clamp01((1f - dist) * 12f);
                            tex.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                        }
                    }
                    // Apply uploads the SetPixel changes; without it the sprite would not show the
                    // drawn circle.
                    tex.Apply();
                    // 128 pixels per unit makes the circle one world unit across.
                    s_circle = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), size);
                }
                return s_circle;
            }
        }

        public static SpriteRenderer CreateSprite(string name, Transform parent, Sprite sprite, Color color, int sortingOrder)
        {
            var go = new GameObject(name);
            // Passing false makes the child take the parent's local space, so it sits at the
            // parent's origin with unit local scale.
            go.transform.SetParent(parent, false);
            var sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = sprite;
            sr.material = Material;
            sr.color = color;
            sr.sortingOrder = sortingOrder;
            return sr;
        }
    }
}
