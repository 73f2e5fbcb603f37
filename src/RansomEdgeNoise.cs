/*
 * Draws flickering pixel noise in two rounded-rectangle bands along the screen edges, on a
 * full-screen overlay canvas. Awake builds two textures and two stretched RawImages under a canvas
 * that starts hidden, and SetVisible shows or hides that canvas, redrawing at once when it is
 * shown. While the canvas is visible, Update redraws every FlickerInterval seconds. Regenerate
 * clears both pixel buffers, tests the centre of each 3x3 block against BandDepth, fills some
 * blocks at random with PickNoiseColor and uploads both textures.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;

namespace MyMonsterMod
{
    public class RansomEdgeNoise : MonoBehaviour
    {
        private const int TextureWidth = 640;
        private const int TextureHeight = 360;
        /// <summary>
        /// Thickness and radius are fractions of the normalized 0..1 coordinates, and x is divided
        /// by 640 while y is divided by 360, so the outer band is about 19 pixels wide at the sides
        /// and about 11 pixels at the top and bottom.
        /// </summary>
        private const float OuterThickness = 0.03f;
        private const float InnerThickness = 0.01f;
        private const float CornerRadius = 0.12f;
        private const float Density = 0.8f;
        private const float OuterOpacity = 0.20f;
        private const float InnerOpacity = 0.55f;
        private const float FlickerInterval = 0.08f;
        /// <summary>
        /// 360 divides by 3 exactly, but 640 does not, so the last column of blocks is cut off by
        /// the bounds check in FillBlock.
        /// </summary>
        private const int PixelSize = 3;

        private readonly Random random = new Random();
        private GameObject canvasObject;
        private Texture2D outerTexture;
        private Texture2D innerTexture;
        private Color32[] outerPixels;
        private Color32[] innerPixels;
        /// <summary>
        /// Holds the unscaled seconds since the last redraw.
        /// </summary>
        private float updateTimer;

        private void Awake()
        {
            outerTexture = CreateTexture();
            innerTexture = CreateTexture();
            outerPixels = new Color32[TextureWidth * TextureHeight];
            innerPixels = new Color32[TextureWidth * TextureHeight];

            canvasObject = new GameObject("RansomEdgeNoiseCanvas");
            canvasObject.transform.SetParent(transform, false);

            Canvas canvas = canvasObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 996;

            CreateImage(canvasObject.transform, outerTexture, "OuterNoise");
            CreateImage(canvasObject.transform, innerTexture, "InnerNoise");

            // Update returns early while the canvas is inactive, so no noise is drawn until
            // SetVisible(true).
            canvasObject.SetActive(false);
        }

        public void SetVisible(bool visible)
        {
            // Returning when the canvas is already in the requested state means repeated calls do
            // not reset the timer or force extra redraws.
            if (canvasObject == null || canvasObject.activeSelf == visible)
            {
                return;
            }

            canvasObject.SetActive(visible);

            if (visible)
            {
                // Redrawing immediately replaces whatever the textures held when the canvas was
                // last hidden.
                updateTimer = 0.0f;
                Regenerate();
            }
        }

        private Texture2D CreateTexture()
        {
            Texture2D texture = new Texture2D(TextureWidth, TextureHeight, TextureFormat.RGBA32, false);
            // Point filtering keeps the blocks hard-edged when the texture is stretched to the
            // screen.
            texture.filterMode = FilterMode.Point;
            texture.wrapMode = TextureWrapMode.Clamp;
            return texture;
        }

        private void CreateImage(Transform parent, Texture2D texture, string objectName)
        {
            GameObject imageObject = new GameObject(objectName);
            imageObject.transform.SetParent(parent, false);

            RawImage image = imageObject.AddComponent<RawImage>();
            image.texture = texture;
            // With raycasting off, the overlay does not catch pointer input meant for UI
            // underneath it.
            image.raycastTarget = false;

            RectTransform rectTransform = image.rectTransform;
            rectTransform.anchorMin = Vector2.zero;
            rectTransform.anchorMax = Vector2.one;
            rectTransform.offsetMin = Vector2.zero;
            rectTransform.offsetMax = Vector2.zero;
        }

        private void Update()
        {
            if (canvasObject == null || !canvasObject.activeSelf)
            {
                return;
            }

            // Unscaled time keeps the flicker going even when Time.timeScale is zero.
            updateTimer += Time.unscaledDeltaTime;
            if (updateTimer < FlickerInterval)
            {
                return;
            }

            // The timer is reset rather than reduced by the interval, so there is at most one
            // redraw per frame and leftover time is dropped.
            updateTimer = 0.0f;
            Regenerate();
        }

        /// <summary>
        /// Returns the signed distance to a rectangle inset by thickness on each side, with corners
        /// rounded by radius, so positive values lie in the band near the screen edge. For nx 0.01,
        /// ny 0.5, thickness 0.03: halfAxis 0.47, r 0.12, qx 0.14, qy -0.35, giving 0.14 - 0.12 =
        /// 0.02.
        /// </summary>
        private static float BandDepth(float nx, float ny, float thickness, float radius)
        {
            float halfSpanX = Mathf.Abs(nx - 0.5f);
            float halfSpanY = Mathf.Abs(ny - 0.5f);
            float halfAxis = 0.5f - thickness;
            float r = Mathf.Min(radius, halfAxis);
            float qx = halfSpanX - (halfAxis - r);
            float qy = halfSpanY - (halfAxis - r);
            float outsideX = Mathf.Max(qx, 0.0f);
            float outsideY = Mathf.Max(qy, 0.0f);
            float outsideDistance = Mathf.Sqrt(outsideX * outsideX + outsideY * outsideY);
            float insideDistance = Mathf.Min(Mathf.Max(qx, qy), 0.0f);
            return outsideDistance + insideDistance - r;
        }

        private void Regenerate()
        {
            // Only filled blocks are written, so clearing leaves every other pixel fully
            // transparent.
            Array.Clear(outerPixels, 0, outerPixels.Length);
            Array.Clear(innerPixels, 0, innerPixels.Length);

            for (int y = 0; y < TextureHeight; y += PixelSize)
            {
                for (int x = 0; x < TextureWidth; x += PixelSize)
                {
                    float nx = (x + PixelSize * 0.5f) / TextureWidth;
                    float ny = (y + PixelSize * 0.5f) / TextureHeight;
                    float outerDepth = BandDepth(nx, ny, OuterThickness, CornerRadius);
                    float innerDepth = BandDepth(nx, ny, InnerThickness, CornerRadius);

                    if (outerDepth > 0.0f)
                    {
                        // Weight rises from 0.6 at the band's inner edge to 1.0 at a depth of one
                        // thickness, so the outer fill chance runs from 0.312 to 0.52.
                        float outerT = Mathf.Lerp(0.6f, 1.0f, Mathf.Clamp01(outerDepth / OuterThickness));
                        if (random.NextDouble() < Density * 0.65f * outerT)
                        {
                            FillBlock(outerPixels, x, y, PickNoiseColor(false, OuterOpacity));
                        }
                    }

                    if (innerDepth > 0.0f)
                    {
                        float innerT = Mathf.Lerp(0.6f, 1.0f, Mathf.Clamp01(innerDepth / InnerThickness));
                        // The inner band's fill chance runs from 0.264 to 0.44 by the same scheme.
                        if (random.NextDouble() < Density * 0.55f * innerT)
                        {
                            FillBlock(innerPixels, x, y, PickNoiseColor(true, InnerOpacity));
                        }
                    }
                }
            }

            outerTexture.SetPixels32(outerPixels);
            // Skipping mipmaps and keeping the texture readable lets the next SetPixels32 write
            // into it again.
            outerTexture.Apply(false, false);
            innerTexture.SetPixels32(innerPixels);
            innerTexture.Apply(false, false);
        }

        private void FillBlock(Color32[] pixels, int startX, int startY, Color32 color)
        {
            for (int blockY = 0; blockY < PixelSize; blockY++)
            {
                for (int blockX = 0; blockX < PixelSize; blockX++)
                {
                    int x = startX + blockX;
                    int y = startY + blockY;
                    if (x < TextureWidth && y < TextureHeight)
                    {
                        pixels[y * TextureWidth + x] = color;
                    }
                }
            }
        }

        private Color32 PickNoiseColor(bool inner, float opacity)
        {
            double roll = random.NextDouble();
            byte red;
            byte green;
            byte blue;

            // Random.Next excludes its upper bound, hence the 256. About 82% of picks are strong
            // red and 16% are dark red, with rare yellow, green and blue.
            if (roll < 0.82)
            {
                red = (byte)random.Next(inner ? 175 : 85, 256);
                green = (byte)random.Next(0, inner ? 45 : 65);
                blue = (byte)random.Next(0, inner ? 40 : 55);
            }
            else if (roll < 0.98)
            {
                red = (byte)random.Next(15, 110);
                green = (byte)random.Next(0, 20);
                blue = (byte)random.Next(0, 25);
            }
            else if (roll < 0.987)
            {
                red = 255;
                green = (byte)random.Next(150, 256);
                blue = (byte)random.Next(0, 35);
            }
            else if (roll < 0.995)
            {
                red = (byte)random.Next(0, 35);
                green = (byte)random.Next(150, 256);
                blue = (byte)random.Next(0, 40);
            }
            else
            {
                red = (byte)random.Next(0, 35);
                green = (byte)random.Next(25, 100);
                blue = (byte)random.Next(160, 256);
            }

            int minAlpha = inner ? 150 : 35;
            // Outer alpha lands between 7 and 51 (0.2 times 35 to 255), and inner alpha lands
            // between about 82 and 140.
            byte alpha = (byte)Mathf.Clamp(Mathf.RoundToInt(opacity * random.Next(minAlpha, 256)), 0, 255);

            return new Color32(red, green, blue, alpha);
        }

        /// <summary>
        /// Textures made with new are not freed along with the GameObject, so they are destroyed
        /// here, while the canvas goes with its parent.
        /// </summary>
        private void OnDestroy()
        {
            if (outerTexture != null)
            {
                Destroy(outerTexture);
            }

            if (innerTexture != null)
            {
                Destroy(innerTexture);
            }
        }
    }
}
