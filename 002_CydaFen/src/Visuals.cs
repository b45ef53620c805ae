/*
 * Builds the shared sprite material and a set of sprites generated in code, each on first use, and
 * caches them in static fields so every map object reuses the same instances. All generated pixels
 * are white and only alpha varies, so colour comes from each SpriteRenderer's tint. The template
 * methods return inactive objects that persist across scenes, which map object classes turn into
 * prefabs. CreateSprite attaches tinted child sprites to them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CydaFen
{
    // Shared material and sprites for the map objects
    internal static class Visuals
    {
        private static Material s_material;
        private static Sprite s_square;
        private static Sprite s_circle;
        private static Sprite s_squareLeftPivot;
        private static Sprite s_portalGlow;
        private static Sprite s_portalCore;
        private static Sprite s_ring;
        private static Sprite s_softGlow;
        /// <summary>
        /// Holds one swirl sprite per seed for the whole session.
        /// </summary>
        private static readonly Dictionary<int, Sprite> s_portalSwirls = new Dictionary<int, Sprite>();

        public static Material Material
        {
            get
            {
                return s_material ?? (s_material = new Material(Shader.Find("Sprites/Default")));
            }
        }

        public static Sprite Square
        {
            get
            {
                if (s_square == null)
                {
                    Texture2D white = Texture2D.whiteTexture;
                    // Pixels per unit equal the texture width, so the sprite is exactly 1 world
                    // unit and the transform scale sets its size directly.
                    s_square = Sprite.Create(white, new Rect(0, 0, white.width, white.height), new Vector2(0.5f, 0.5f), white.width);
                }

                return s_square;
            }
        }

        // Unit square (1 world unit) with the pivot on the left edge
        public static Sprite SquareLeftPivot
        {
            get
            {
                if (s_squareLeftPivot == null)
                {
                    Texture2D white = Texture2D.whiteTexture;
                    s_squareLeftPivot = Sprite.Create(white, new Rect(0, 0, white.width, white.height), new Vector2(0f, 0.5f), white.width);
                }

                return s_squareLeftPivot;
            }
        }

        // Solid object on the ground layer with a kinematic body; returned inactive. A template
        // that is not solid gets a trigger collider, which does not block.
        public static GameObject CreateSolidTemplate(string name, bool leftPivot = false, bool solid = true)
        {
            GameObject template = new GameObject(name);
            // The template is deactivated before components are added and is kept across scene
            // loads, so it never updates or collides itself.
            template.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(template);

            GameObject ground = MapsExt.MapObjectManager.LoadCustomAsset<GameObject>("Ground");
            // The object copies the Ground asset's layer so it collides the way ground tiles do.
            // It falls back to layer 0 if the asset cannot be loaded.
            template.layer = ground != null ? ground.layer : 0;

            SpriteRenderer sprite = template.AddComponent<SpriteRenderer>();
            sprite.sprite = leftPivot ? SquareLeftPivot : Square;
            sprite.material = Material;

            BoxCollider2D collider = template.AddComponent<BoxCollider2D>();
            collider.size = Vector2.one;
            collider.isTrigger = !solid;
            // With the left pivot, the sprite spans x from 0 to 1 in local space, so the collider
            // is shifted half a unit to cover it.
            collider.offset = leftPivot ? new Vector2(0.5f, 0f) : Vector2.zero;

            Rigidbody2D body = template.AddComponent<Rigidbody2D>();
            // A kinematic body moves only when code moves it, such as MoveRotation in FlipperMono.
            // Full kinematic contacts let it also report contacts with kinematic and static
            // bodies.
            body.isKinematic = true;
            body.useFullKinematicContacts = true;
            body.interpolation = RigidbodyInterpolation2D.Interpolate;
            return template;
        }

        // Trigger-only object on the background layer; returned inactive
        public static GameObject CreateTriggerTemplate(string name)
        {
            GameObject template = new GameObject(name);
            template.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(template);
            template.layer = LayerMask.NameToLayer("BackgroundObject");

            BoxCollider2D collider = template.AddComponent<BoxCollider2D>();
            collider.size = Vector2.one;
            collider.isTrigger = true;
            return template;
        }

        // White circle with a sharp faded edge
        public static Sprite Circle
        {
            get
            {
                if (s_circle == null)
                {
                    const int size = 128;
                    Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
                    float center = size / 2f;
                    for (int y = 0; y < size; y++)
                    {
                        for (int x = 0; x < size; x++)
                        {
                            float dist = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(center, center)) / center;
                            // Alpha is 1 inside 11/12 of the radius and falls to 0 over the last
                            // twelfth. For example, at 0.95 of the radius alpha is 0.6.
                            texture.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Clamp01((1f - dist) * 12f)));
                        }
                    }

                    texture.Apply();
                    s_circle = Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), size);
                }

                return s_circle;
            }
        }

        // Radial effect sprites for portals
        public static Sprite PortalGlow
        {
            get
            {
                return s_portalGlow ?? (s_portalGlow = PolarSprite((r, a) =>
                {
                    // A Gaussian halo peaks at r = 0.72, plus a faint fill that is 0.22 inside r =
                    // 0.45 and fades to 0 at r = 0.75.
                    float halo = Mathf.Exp(-Sq((r - 0.72f) / 0.20f));
                    float fill = 0.22f * Mathf.Clamp01((0.75f - r) / 0.30f);
                    return Mathf.Clamp01(0.7f * halo + fill) * EdgeFade(r);
                }));
            }
        }

        public static Sprite PortalSwirl(int seed)
        {
            Sprite swirl;
            if (!s_portalSwirls.TryGetValue(seed, out swirl))
            {
                // The seed shifts the phases of the three arm sets by different amounts, which
                // changes how they line up.
                float tau = seed * 2.1f;
                swirl = PolarSprite((r, a) =>
                {
                    float band = Mathf.Exp(-Sq((r - 0.74f) / 0.14f));
                    // Adding 3.2 r to the angle bends the arms into spirals. The whole-number arm
                    // counts 4, 7 and 11 keep the pattern seamless where Atan2 jumps from pi to
                    // -pi.
                    float twist = a + 3.2f * r;
                    // Raising each 0..1 sine to a high power narrows it into thin streaks, and the
                    // sets with more arms get sharper streaks.
                    float wave = Mathf.Pow(0.5f + 0.5f * Mathf.Sin(4f * twist + tau), 5f)
                                 + 0.7f * Mathf.Pow(0.5f + 0.5f * Mathf.Sin(7f * twist + 2.3f * tau), 9f)
                                 + 0.5f * Mathf.Pow(0.5f + 0.5f * Mathf.Sin(11f * twist - tau), 14f);
                    return Mathf.Clamp01(band * (0.20f + 1.10f * wave)) * EdgeFade(r);
                });
                s_portalSwirls[seed] = swirl;
            }

            return swirl;
        }

        public static Sprite PortalCore
        {
            get
            {
                return s_portalCore ?? (s_portalCore = PolarSprite((r, a) =>
                {
                    // A narrow band centred on r = 0.66. At r = 0.92 it is already about one
                    // millionth, so it needs no EdgeFade.
                    float core = Mathf.Exp(-Sq((r - 0.66f) / 0.07f));
                    float twist = a + 4f * r;
                    float wave = Mathf.Pow(0.5f + 0.5f * Mathf.Sin(5f * twist + 0.7f), 12f)
                                 + Mathf.Pow(0.5f + 0.5f * Mathf.Sin(3f * twist + 2.9f), 16f);
                    return Mathf.Clamp01(core * 1.4f * wave);
                }));
            }
        }

        public static Sprite Ring
        {
            get
            {
                // A linear ridge peaks at r = 0.97 and is visible only for r between 0.945 and
                // 0.995, which makes a thin outline at the rim.
                return s_ring ?? (s_ring = PolarSprite((r, a) => Mathf.Clamp01(1f - Mathf.Abs(r - 0.97f) / 0.025f)));
            }
        }

        public static Sprite SoftGlow
        {
            get
            {
                return s_softGlow ?? (s_softGlow = PolarSprite((r, a) => Sq(1f - r)));
            }
        }

        private static float Sq(float x)
        {
            return x * x;
        }

        private static float EdgeFade(float r)
        {
            // Returns 1 up to r = 0.92, then falls linearly to 0 at r = 1, so no shape ends in a
            // hard edge at the circle's boundary.
            return Mathf.Clamp01((1f - r) / 0.08f);
        }

        // Alpha is a function of radius and angle; color stays white
        private static Sprite PolarSprite(Func<float, float, float> alpha)
        {
            const int size = 256;
            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            // Clamp wrapping stops pixels from the opposite side bleeding into the edges when the
            // texture is sampled.
            texture.wrapMode = TextureWrapMode.Clamp;
            Color[] pixels = new Color[size * size];
            float center = size / 2f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // r is measured from the texture centre in half-widths, so r = 1 is the edge
                    // of the inscribed circle and the corners reach about 1.41. Pixels outside r =
                    // 1 stay transparent without calling alpha. The angle comes from Atan2 in
                    // radians, from -pi to pi. At 256 pixels per unit, every such sprite is 1
                    // world unit wide.
                    float dx = (x + 0.5f - center) / center;
                    float dy = (y + 0.5f - center) / center;
                    float r = Mathf.Sqrt(dx * dx + dy * dy);
                    float a = r < 1f ? alpha(r, Mathf.Atan2(dy, dx)) : 0f;
                    pixels[y * size + x] = new Color(1f, 1f, 1f, a);
                }
            }

            texture.SetPixels(pixels);
            texture.Apply();
            return Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), size);
        }

        // Child sprite with the shared material
        public static SpriteRenderer CreateSprite(string name, Transform parent, Sprite sprite, Color color, int sortingOrder)
        {
            GameObject holder = new GameObject(name);
            // Passing false keeps the new child at an identity local transform, so it takes the
            // parent's position, rotation and scale.
            holder.transform.SetParent(parent, false);
            SpriteRenderer renderer = holder.AddComponent<SpriteRenderer>();
            renderer.sprite = sprite;
            renderer.material = Material;
            renderer.color = color;
            renderer.sortingOrder = sortingOrder;
            return renderer;
        }
    }
}
