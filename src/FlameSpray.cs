/*
 * Renders additive flame billboards. FlameSpray is a free particle that moves by its Velocity and
 * grows while fading. FixedFlameSpray draws only the Size and Alpha its owner sets.
 * FixedFlameSprays owns a row of FixedFlameSpray objects: each Update call lays them out along a
 * direction with growing sizes and fades their alpha in or out by the draw flag. Dispose sets each
 * flame's LifeTime to 0 and empties the list.
 */
using System;
using System.Collections.Generic;
using ScriptingSystem;
using CellFactor;


public class FlameSpray : FXSystem
{
    public static string ClassName = "FlameSpray";
    private static bool HasCached = false;

    public static void Precache()
    {
        HasCached = MPrecacher.Precache(ClassName, HasCached);
    }

    private static MMaterial FlameTexture =
        MPrecacher.PrecacheMaterial(ClassName,"exp-chunk.xml");

    /// <summary>
    /// Extra growth in [0.35, 0.6), so each particle ends at a slightly different size.
    /// </summary>
    float IncreaseSize = 0.35f + 0.25f * (float)MHelpers.random.NextDouble();
    float OriginalLifetime;

    public FlameSpray(MWorld world, MVector location,MVector velIn,float lifeTime) :
        base(world)
    {
        Precache();
        this.Location = location;
        this.LifeTime = lifeTime;
        this.OriginalLifetime = this.LifeTime;

        this.Velocity = velIn;
    }

    public override void Tick()
    {
        this.Location += this.Velocity * MHelpers.DeltaTime;
    }

    public override void HDRRender(MCamera camera)
    {
        // The ONE destination blend adds the flame onto the scene; size grows from 0.15 by
        // IncreaseSize while alpha falls from 255 to 0 with LifeTime/OriginalLifetime.
        MFXManager.QueueShadedBillBoard(camera, Location,
            0.15f + IncreaseSize * (1.0f - (LifeTime / OriginalLifetime)),
            MHelpers.ColorSetAlpha(MHelpers.FullBrightColor, (int)(255f * (LifeTime / OriginalLifetime))), FlameTexture,
            MBlendMode.ALPHABLENDMODE_SRCALPHA, MBlendMode.ALPHABLENDMODE_ONE);
    }
}

public class FixedFlameSpray : FXSystem
{
    public static string ClassName = "FixedFlameSpray";
    private static bool HasCached = false;

    public static void Precache()
    {
        HasCached = MPrecacher.Precache(ClassName, HasCached);
    }

    private static MMaterial FlameTexture =
        MPrecacher.PrecacheMaterial(ClassName,"exp-chunk.xml");

    public float Size;
    public int Alpha;

    public FixedFlameSpray(MWorld world) :
        base(world)
    {
        Precache();
    }

    public override void HDRRender(MCamera camera)
    {
        // Nothing is queued until the owner has set both a positive alpha and a positive size.
        if (Alpha > 0 && Size > 0)
        {
            MFXManager.QueueShadedBillBoard(camera, Location,
                Size,
                MHelpers.ColorSetAlpha(MHelpers.FullBrightColor, Alpha), FlameTexture,
                MBlendMode.ALPHABLENDMODE_SRCALPHA, MBlendMode.ALPHABLENDMODE_ONE);
        }
    }
}

public class FixedFlameSprays
{
    List<FixedFlameSpray> m_Flames = new List<FixedFlameSpray>();
    float Spacing;
    float IncreaseSize;
    float StartSize;

    /// <summary>
    /// For example, Length 4, startSize 0.2, endSize 1.0 and number 4 give Spacing 1, a size step
    /// of 0.2, four flames and base sizes 0.2, 0.4, 0.6 and 0.8.
    /// </summary>
    public FixedFlameSprays(MWorld world, float Length, float startSize, float endSize, float number)
    {
        Spacing = Length / number;
        StartSize = startSize;
        IncreaseSize = (endSize - startSize) / number;
        for (int i = 0; i < number; i++)
        {
            m_Flames.Add(new FixedFlameSpray(world));
        }
    }

    public void Update(bool bDraw,MVector location,MVector direction)
    {
        MVector curPos = location;

        float curSize = StartSize;
        for (int i = 0; i < m_Flames.Count; i++)
        {
            // Places each flame at curPos, the same Copy pattern the bolt constructors use to fill
            // their stored points, then adds up to 0.15 of random size jitter on every call.
            curPos.Copy(m_Flames[i].Location);
            m_Flames[i].Size = curSize + (float)MHelpers.random.NextDouble() * 0.15f;

            if (bDraw)
            {
                // The alpha cap falls with index; with four flames the caps are 255, 205, 155 and
                // 105.
                int maxAlpha = 55 + (int)(200f * (1.0f - ((float)(i) / (float)m_Flames.Count)));
                if (m_Flames[i].Alpha < maxAlpha)
                {
                    // The fade-in rate shrinks with index, 765 per second for the first of four
                    // flames; the int cast drops fractions each frame, so 0.016 s at 765 adds 12.
                    m_Flames[i].Alpha += (int)(MHelpers.DeltaTime * 1020 * (1.0f - (float)(i + 1) / (float)m_Flames.Count));
                    if (m_Flames[i].Alpha > maxAlpha)
                        m_Flames[i].Alpha = maxAlpha;
                }
            }
            else
            {
                if (m_Flames[i].Alpha > 0)
                {
                    // Fade-out is faster further along the row; with four flames the speeds are
                    // 400 (raised from 255), 510, 765 and 1020 per second.
                    float fadeSpeed = 1020f * ((float)(i+1) / (float)m_Flames.Count);
                    if (fadeSpeed < 400)
                        fadeSpeed = 400;
                    m_Flames[i].Alpha -= (int)(MHelpers.DeltaTime * fadeSpeed);
                    if (m_Flames[i].Alpha < 0)
                        m_Flames[i].Alpha = 0;
                }
            }

            curPos += direction * Spacing;

            curSize += IncreaseSize;
        }
    }

    public void Dispose()
    {
        for (int i = 0; i < m_Flames.Count; i++)
        {
            // Each flame gets LifeTime 0, the same value other constructors here give to spawns
            // outside camera range, before the list is emptied so later Updates touch none of
            // them.
            m_Flames[i].LifeTime = 0.0f; 
        }
        m_Flames.Clear();
    }
}
