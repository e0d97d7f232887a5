// Stand-in for the game engine's scripting API (not the engine): 2D/3D canvas drawing and fonts (draws nothing).
using System;
using System.Collections.Generic;

namespace ScriptingSystem
{
    /// <summary>
    /// The screen canvas. Draw calls do nothing; fonts are ids with a face and a height so that
    /// text sizes can be measured (a fixed-width estimate).
    /// </summary>
    public static class MCanvas
    {
        private class FontInfo
        {
            public string Face;
            public int Height;
        }

        private static readonly List<FontInfo> fonts = new List<FontInfo>();

        public static readonly int SmallFont = RegisterFont("Arial", 10, false);
        public static readonly int MediumFont = RegisterFont("Arial", 14, false);
        public static readonly int HUDFont = RegisterFont("Arial", 12, true);

        static MCanvas()
        {
            Width = 1024;
            Height = 768;
            ScaleX = 1.0f;
            ScaleY = 1.0f;
        }

        public static int Width { get; set; }
        public static int Height { get; set; }
        public static float ScaleX { get; private set; }
        public static float ScaleY { get; private set; }

        internal static int RegisterFont(string face, int height, bool bold)
        {
            FontInfo font = new FontInfo();
            font.Face = face ?? "";
            font.Height = height > 0 ? height : 12;
            fonts.Add(font);
            return fonts.Count - 1;
        }

        public static int LoadCustomFont(string face, int height, bool bold, bool antialiased, bool outlined)
        {
            return RegisterFont(face, height, bold);
        }

        public static int LoadCustomFontShadow(string face, int height, bool bold, bool antialiased, int shadowX, int shadowY, bool outlined)
        {
            return RegisterFont(face, height, bold);
        }

        private static int FontHeight(int font)
        {
            return font >= 0 && font < fonts.Count ? fonts[font].Height : 12;
        }

        public static int GetTextSizeX(int font, string text)
        {
            return (text ?? "").Length * ((FontHeight(font) + 1) / 2);
        }

        public static int GetTextSizeY(int font, string text)
        {
            return FontHeight(font);
        }

        public static void GetTextSize(int font, string text, ref float width, ref float height)
        {
            width = GetTextSizeX(font, text);
            height = GetTextSizeY(font, text);
        }

        public static void SetScaling(float scaleX, float scaleY)
        {
            ScaleX = scaleX;
            ScaleY = scaleY;
        }

        public static void SetTransform(MMatrix transform)
        {
        }

        public static void Textf(int font, uint color, float x, float y, string text)
        {
        }

        public static void TextCenteredf(int font, uint color, float x, float y, string text)
        {
        }

        public static void Box(uint color, float x, float y, float width, float height, MTexture texture)
        {
        }

        public static void Box(uint color, float x, float y, float width, float height, MBlendMode sourceBlend, MBlendMode destBlend)
        {
        }

        public static void Box(uint color, float x, float y, float width, float height, MTexture texture, MBlendMode sourceBlend, MBlendMode destBlend)
        {
        }

        public static void Box(uint color, float x, float y, float width, float height, float textureWidth, float textureHeight, MTexture texture, MBlendMode sourceBlend, MBlendMode destBlend)
        {
        }

        public static void RotatedBox(uint color, float x, float y, float width, float height, float angle, MTexture texture, MBlendMode sourceBlend, MBlendMode destBlend)
        {
        }

        public static void RotatedBox(uint color, float x, float y, float width, float height, float angle, MVector center, MTexture texture, MBlendMode sourceBlend, MBlendMode destBlend)
        {
        }

        public static void BillBoard(MVector location, float size, uint color, MTexture texture, MBlendMode sourceBlend, MBlendMode destBlend)
        {
        }

        public static void InitLine3D()
        {
        }

        public static void Line3D(MVector from, MVector to, uint color)
        {
        }

        public static void EndLine3D()
        {
        }
    }
}
