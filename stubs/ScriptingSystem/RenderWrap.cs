// Stand-in for the game engine's scripting API (not the engine): renderer settings, render states and post effects.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ScriptingSystem
{
    // Blend factors and blend modes; every spelling of one meaning shares its value.
    public enum MBlendMode
    {
        None = 0,
        BLENDMODE_NONE = 0,
        MBLEND_SOLID = 0,

        Zero = 1,
        ZERO = 1,

        One = 2,
        ONE = 2,
        MBLEND_ONE = 2,
        BLEND_ONE = 2,
        ALPHABLENDMODE_ONE = 2,

        SrcColor = 3,

        InvSrcColor = 4,
        INVSRCCOLOR = 4,

        SrcAlpha = 5,
        SRCALPHA = 5,
        SRC_ALPHA = 5,
        BLEND_SRCALPHA = 5,
        BLEND_SRC_ALPHA = 5,
        BM_SRC_ALPHA = 5,
        MBLEND_SRCALPHA = 5,
        MBLEND_SOURCE_ALPHA = 5,
        ALPHABLENDMODE_SRCALPHA = 5,
        TRANSPARENT_ALPHA = 5,

        InvSrcAlpha = 6,
        INVSRCALPHA = 6,
        INVSRC_ALPHA = 6,
        BLEND_INVSRCALPHA = 6,
        BM_INV_SRC_ALPHA = 6,
        MBLEND_INVSRCALPHA = 6,
        MBLEND_INV_SOURCE_ALPHA = 6,
        ALPHABLENDMODE_INVSRCALPHA = 6,

        DestAlpha = 7,
        BLEND_DEST_ALPHA = 7,

        InvDestAlpha = 8,
        DestColor = 9,
        InvDestColor = 10,

        Additive = 20,
        ADD = 20,
        ADDITIVEBLEND = 20,
        BLENDMODE_ADDITIVE = 20,
        BLENDMODE_ADDITIVE1 = 20,

        AlphaAdd = 21,
        BLENDMODE_ALPHAADD = 21,

        AlphaBlend = 22,
        BLENDMODE_BLEND = 22,
        BLENDMODE_ALPHABLEND = 22,

        Max = 23,

        AddAttenuate = 24,
    }

    public enum RenderStateType
    {
        RS_ZWRITEENABLE = 14,
        RS_ALPHABLENDENABLE = 27,
        RS_FOGENABLE = 28,
        RS_LIGHTING = 137,
        RS_COLORWRITEENABLE = 168,
        D3DRS_COLORWRITEENABLE = 168,
    }

    public enum SamplerStateType
    {
        AddressU = 1,
        ADDRESSU = 1,
        SS_ADDRESSU = 1,
        AddressV = 2,
        ADDRESSV = 2,
        SS_ADDRESSV = 2,
        MagFilter = 5,
        MAGFILTER = 5,
        SS_MAGFILTER = 5,
        MinFilter = 6,
        MINFILTER = 6,
        SS_MINFILTER = 6,
        MipFilter = 7,
        MIPFILTER = 7,
        SS_MIPFILTER = 7,
    }

    // Sampler values: texture filters and texture address modes.
    public enum SSFilterType
    {
        None = 0,
        NONE = 0,
        Disabled = 0,
        SSFILTER_NONE = 0,
        Point = 1,
        Linear = 2,
        LINEAR = 2,
        SSFILTER_LINEAR = 2,
        Anisotropic = 3,
        ANISOTROPIC = 3,
        SSFILTER_ANISOTROPIC = 3,
        Wrap = 11,
        Mirror = 12,
        Clamp = 13,
    }

    public enum TextureStageStateType
    {
        TSS_COLOROP = 1,
        TSS_COLORARG1 = 2,
        TSS_COLORARG2 = 3,
        TSS_ALPHAOP = 4,
        TSS_ALPHAARG1 = 5,
        TSS_ALPHAARG2 = 6,
    }

    public enum TextureArgument
    {
        TA_DIFFUSE = 0,
        TA_CURRENT = 1,
        TA_TEXTURE = 2,
        TA_TFACTOR = 3,
        TA_SPECULAR = 4,
    }

    public static class MRenderWrap
    {
        static readonly Dictionary<long, SSFilterType> samplerStates = new Dictionary<long, SSFilterType>();
        static readonly Dictionary<RenderStateType, uint> renderStates = new Dictionary<RenderStateType, uint>();
        static readonly Dictionary<long, TextureArgument> stageStates = new Dictionary<long, TextureArgument>();

        public static float TextureSizePercent = 100f;
        public static float ShadowmapSizePercent = 1f;
        public static float VisibleRange = 1f;
        public static bool DisableLODsAndVisibleRange;
        public static float PixelShaderVersion = 2.0f;
        public static bool DropShadows = true;
        public static bool RenderShadowMaps = true;
        public static bool FullScreen;
        public static bool VSync;
        public static int DisplayWidth = 1024;
        public static int DisplayHeight = 768;
        public static int DisplayBitsPerPixel = 32;
        public static bool HDRenabled;
        public static bool ToneMapping;
        public static bool BlueShift;
        public static float HDRexposure = 1f;
        public static float ToneMappingMinLuminance;
        public static float ToneMappingMaxLuminance;
        public static float BlueShiftLuminanceBias;
        public static int AnisotropyLevel = 1;
        public static bool GammaEnabled;
        public static float Contrast = 1f;
        public static float Brightness = 1f;
        public static float Gamma = 1f;
        public static MMatrix World = new MMatrix();
        public static MMatrix Projection = BuildProjection(90f, 0.02f, 1f);
        public static int FramesRendered;

        static long Key(int index, int state)
        {
            return ((long)index << 32) | (uint)state;
        }

        public static void SetSS(int sampler, SamplerStateType type, SSFilterType value)
        {
            samplerStates[Key(sampler, (int)type)] = value;
        }

        public static SSFilterType GetSS(int sampler, SamplerStateType type)
        {
            SSFilterType value;
            if (samplerStates.TryGetValue(Key(sampler, (int)type), out value))
            {
                return value;
            }
            if (type == SamplerStateType.AddressU || type == SamplerStateType.AddressV)
            {
                return SSFilterType.Wrap;
            }
            return SSFilterType.Linear;
        }

        public static void SetRS(RenderStateType type, uint value)
        {
            renderStates[type] = value;
        }

        public static uint GetRS(RenderStateType type)
        {
            uint value;
            return renderStates.TryGetValue(type, out value) ? value : 0;
        }

        public static void SetTSS(int stage, TextureStageStateType type, TextureArgument value)
        {
            stageStates[Key(stage, (int)type)] = value;
        }

        public static TextureArgument GetTSS(int stage, TextureStageStateType type)
        {
            TextureArgument value;
            return stageStates.TryGetValue(Key(stage, (int)type), out value) ? value : TextureArgument.TA_CURRENT;
        }

        public static void ResetAllStates()
        {
            samplerStates.Clear();
            renderStates.Clear();
            stageStates.Clear();
        }

        public static void SetWorld(MMatrix world)
        {
            if (world != null)
            {
                World = new MMatrix(world, world.m3);
            }
        }

        public static void SetProjection(MMatrix projection)
        {
            if (projection != null)
            {
                Projection = projection;
            }
        }

        // Left-handed perspective projection; fov is the vertical field of view in degrees.
        public static MMatrix BuildProjection(float fov, float nearClip, float farClip)
        {
            float aspect = DisplayHeight > 0 ? (float)DisplayWidth / DisplayHeight : 1f;
            float ys = 1f / (float)Math.Tan(fov * Math.PI / 360.0);
            float xs = ys / aspect;
            float range = farClip - nearClip;
            float zs = range != 0 ? farClip / range : 1f;
            MMatrix m = new MMatrix();
            m.m0.Set(xs, 0, 0);
            m.m1.Set(0, ys, 0);
            m.m2.Set(0, 0, zs);
            m.m3.Set(0, 0, -nearClip * zs);
            m.p0 = 0;
            m.p1 = 0;
            m.p2 = 1;
            m.p3 = 0;
            return m;
        }

        public static void SetShaderViewProjection()
        {
        }

        public static void EndHDR()
        {
        }

        public static void ClearZBuffer()
        {
        }

        // Once a frame: models follow their actors.
        public static void Tick()
        {
            MActor.UpdateModels();
        }

        // The game asks for a frame to be drawn; the engine's frame draws it (FrameRender), so this
        // only counts the request.
        public static void DoRendering()
        {
            FramesRendered++;
        }

        internal static void ResetStatics()
        {
            ResetAllStates();
            TextureSizePercent = 100f;
            ShadowmapSizePercent = 1f;
            VisibleRange = 1f;
            DisableLODsAndVisibleRange = false;
            DropShadows = true;
            RenderShadowMaps = true;
            FullScreen = false;
            VSync = false;
            DisplayWidth = 1024;
            DisplayHeight = 768;
            DisplayBitsPerPixel = 32;
            HDRenabled = false;
            ToneMapping = false;
            BlueShift = false;
            HDRexposure = 1f;
            ToneMappingMinLuminance = 0f;
            ToneMappingMaxLuminance = 0f;
            BlueShiftLuminanceBias = 0f;
            AnisotropyLevel = 1;
            GammaEnabled = false;
            Contrast = 1f;
            Brightness = 1f;
            Gamma = 1f;
            World = new MMatrix();
            Projection = BuildProjection(90f, 0.02f, 1f);
            FramesRendered = 0;
        }

        public static void SetDisplayMode(int width, int height, int bitsPerPixel, bool fullScreen, bool vSync)
        {
            DisplayWidth = width;
            DisplayHeight = height;
            DisplayBitsPerPixel = bitsPerPixel;
            FullScreen = fullScreen;
            VSync = vSync;
        }

        public static List<Point> GetDeviceResolutions()
        {
            List<Point> list = new List<Point>();
            list.Add(new Point(640, 480));
            list.Add(new Point(800, 600));
            list.Add(new Point(1024, 768));
            list.Add(new Point(1280, 1024));
            Point current = new Point(DisplayWidth, DisplayHeight);
            if (!list.Contains(current))
            {
                list.Add(current);
            }
            return list;
        }

        // contrast, brightness, gamma
        public static void SetGammaLevel(bool enable, float contrast, float brightness, float gamma)
        {
            GammaEnabled = enable;
            Contrast = contrast;
            Brightness = brightness;
            Gamma = gamma;
        }
    }

    public class MPostProcessEffect
    {
        static readonly List<MPostProcessEffect> effects = new List<MPostProcessEffect>();

        public static bool MotionBlurUsed;

        readonly Dictionary<string, float> floatVars = new Dictionary<string, float>();
        readonly Dictionary<string, MTexture> textureVars = new Dictionary<string, MTexture>();

        public string FileName;
        public string Technique;
        public bool ActiveThisFrame;
        public int TimesRendered;

        internal static void ResetStatics()
        {
            effects.Clear();
            MotionBlurUsed = false;
        }

        public MPostProcessEffect(string fileName, string technique)
        {
            FileName = fileName;
            Technique = technique;
            effects.Add(this);
        }

        public void SetFloatVar(string name, float value)
        {
            floatVars[name] = value;
        }

        public float GetFloatVar(string name)
        {
            float value;
            return floatVars.TryGetValue(name, out value) ? value : 0f;
        }

        public void SetTextureVar(string name, MTexture texture)
        {
            textureVars[name] = texture;
        }

        public MTexture GetTextureVar(string name)
        {
            MTexture value;
            return textureVars.TryGetValue(name, out value) ? value : null;
        }

        public void ActivateOneFrame()
        {
            ActiveThisFrame = true;
        }

        // Runs the effects activated this frame, then clears the activation.
        public static void RenderEffects()
        {
            foreach (MPostProcessEffect effect in effects)
            {
                if (effect.ActiveThisFrame)
                {
                    effect.TimesRendered++;
                    effect.ActiveThisFrame = false;
                }
            }
        }
    }

    // Nothing is drawn, so a query counts no pixels.
    public class MOcclusionQuery
    {
        bool created;
        bool open;

        public void Create()
        {
            created = true;
        }

        public void Begin()
        {
            open = created;
        }

        public void End()
        {
            open = false;
        }

        public int GetPixels()
        {
            return 0;
        }

        public void Dispose()
        {
            created = false;
            open = false;
        }
    }
}
