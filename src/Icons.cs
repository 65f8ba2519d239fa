/*
 * Builds a tinted copy of a sprite. Each pixel is turned grey with standard luma weights and
 * multiplied by the tint colour, while alpha is kept. The source texture is copied through a
 * temporary RenderTexture, so it does not need to be readable.
 */
using System;
using UnityEngine;

namespace Fertilizer
{
    internal static class Icons
    {
        internal static Sprite Recolour(Sprite source, Color tint)
        {
            if (source == null)
            {
                return null;
            }

            Texture2D original = source.texture;
            Rect rect = source.textureRect;
            int width = Mathf.Max(1, (int)rect.width);
            int height = Mathf.Max(1, (int)rect.height);

            RenderTexture readable = RenderTexture.GetTemporary(original.width, original.height, 0, RenderTextureFormat.ARGB32);
            RenderTexture previous = RenderTexture.active;
            try
            {
                // Blitting the whole texture and reading back only the sprite's rect lets a sprite
                // from an atlas be recoloured on its own.
                Graphics.Blit(original, readable);
                RenderTexture.active = readable;

                Texture2D copy = new Texture2D(width, height, TextureFormat.ARGB32, false);
                copy.ReadPixels(new Rect(rect.x, rect.y, width, height), 0, 0);

                Color[] pixels = copy.GetPixels();
                for (int i = 0; i < pixels.Length; i++)
                {
                    Color p = pixels[i];
                    // Example: pure red (1,0,0) has lightness 0.299, and with tint (1,0.5,0) it
                    // becomes (0.299,0.1495,0).
                    float light = p.r * 0.299f + p.g * 0.587f + p.b * 0.114f;
                    pixels[i] = new Color(light * tint.r, light * tint.g, light * tint.b, p.a);
                }

                copy.SetPixels(pixels);
                copy.Apply();
                return Sprite.Create(copy, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f), source.pixelsPerUnit);
            }
            catch (Exception e)
            {
                Jotunn.Logger.LogWarning("Could not tint icon, keeping the original: " + e.Message);
                // Returns null on failure, as it does for a null source.
                return null;
            }
            finally
            {
                // The previously active target is restored and the temporary texture released
                // however the block above exits.
                RenderTexture.active = previous;
                RenderTexture.ReleaseTemporary(readable);
            }
        }
    }
}
