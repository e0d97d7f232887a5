/*
 * Draws a screen-space lens flare as a chain of textured boxes placed along a line from a point in
 * front of the camera toward a light source, plus a burn-out overlay when the camera looks almost
 * directly at it. A plain flare from the first constructor is cancelled at creation if a camera
 * ray to the source is blocked, and its opacity shrinks with remaining LifeTime. A sun flare from
 * the second constructor registers itself in the static SunFlare. Its visibility comes from an
 * occlusion query that RenderOcclusion issues, and RenderOcclusion also moves it to the sun's
 * position. FinalRender moves fadeFactor toward IsVisible each frame, and Destroy unregisters the
 * sun flare and disposes the query.
 */
using ScriptingSystem;
using CellFactor;

public class LensFlare : FXSystem
{
    public static string ClassName = "LensFlare";

    private static bool HasCached = false;
    public static void Precache() { HasCached = MPrecacher.Precache(ClassName, HasCached); }

    //<precache>
    static MTexture BurntOutTex = MPrecacher.PrecacheTexture(ClassName, "burnout.dds");
    /// <summary>
    /// Textures indexed by FinalRender: entry 0 is drawn at the source itself, and the others are
    /// drawn along the flare line.
    /// </summary>
    static MTexture[] flare =
        new MTexture[] {
            MPrecacher.PrecacheTexture(ClassName, "lensflare0.png"),
            MPrecacher.PrecacheTexture(ClassName, "lensflare1.png"),
            MPrecacher.PrecacheTexture(ClassName, "lensflare2.png"),
            MPrecacher.PrecacheTexture(ClassName, "lensflare3.png"),
            MPrecacher.PrecacheTexture(ClassName, "lensflare4.png"),
            MPrecacher.PrecacheTexture(ClassName, "lensflare5.png"),
            MPrecacher.PrecacheTexture(ClassName, "lensflare6.png"),
            MPrecacher.PrecacheTexture(ClassName, "lensflare7.png"),
            MPrecacher.PrecacheTexture(ClassName, "lensflare8.png"),
            MPrecacher.PrecacheTexture(ClassName, "lensflare9.png"),
            MPrecacher.PrecacheTexture(ClassName, "lensflare10.png")
    };


    /// <summary>
    /// Fade-in amount from 0 to 1, moved by FinalRender toward 1 while IsVisible is true and toward
    /// 0 while it is false.
    /// </summary>
    float fadeFactor;
    /// <summary>
    /// Cosine between the camera's forward direction and the direction to the source. It stays -1
    /// until FinalRender first computes it.
    /// </summary>
    float angle;

    /// <summary>
    /// Camera position saved at the end of a drawn frame. A jump of more than 7 units from it makes
    /// the fade snap to its target.
    /// </summary>
    MVector previousCamPos = new MVector();
    float originalOpacityFactor;
    float originalLifeTime;
    float opacityFactor;
    bool IsSunLensFlare;
    bool IsVisible;

    public LensFlare(MWorld world, MVector sourcePos, float opacity, float lifeTime)
        : base(world)
    {
        Precache();
        // On a dedicated server the constructor returns right after precaching, leaving every
        // field at its default.
        if ( MHelpers.IsDedicated() )
            return;

        Location = sourcePos;

        fadeFactor = 0.0f;
        originalOpacityFactor = opacity;
        opacityFactor = originalOpacityFactor;
        originalLifeTime = lifeTime;
        LifeTime = originalLifeTime;
        IsSunLensFlare = false;
        IsVisible = true;

        angle = -1;



        // The ray ignores the object that the local player reports from GetOwnerToIgnore, when the
        // local avatar is a PlayerBase.
        MActor from = null;
        if (GameCore.Game.LocalAvatar != null && GameCore.Game.LocalAvatar is PlayerBase)
            from = ((PlayerBase)GameCore.Game.LocalAvatar).GetOwnerToIgnore();

        // The ray runs from the camera to one unit above the source. If it hits anything, LifeTime
        // becomes 0, so the flare starts already expired.
        if (MyWorld.CollisionCheckRay(
            from,
            MCameraHandler.GetCamera().Location,
            Location + MHelpers.VectorUp,
            MCheckType.COLLISIONCHECKTYPE_CAMERACOLLISION,
            null))
        {
            LifeTime = 0;
        }
    }

    public LensFlare(MWorld world, MVector sourcePos, float opacity, float lifeTime, bool isSunLensFlare)
        : base(world)
    {
        Precache();

        if (MHelpers.IsDedicated())
            return;

        Location = sourcePos;

        fadeFactor = 0.0f;
        originalOpacityFactor = opacity;
        // A sun flare starts transparent and not visible; RenderOcclusion decides visibility from
        // query results.
        opacityFactor = 0.0f;
        originalLifeTime = lifeTime;
        LifeTime = originalLifeTime;
        IsSunLensFlare = true;
        IsVisible = false;
        angle = -1;

        // The occlusion query needs pixel shader 2.0 or higher. Without it RenderOcclusion does
        // nothing, so IsVisible stays false and the sun flare never fades in.
        if (MRenderWrap.PixelShaderVersion >= 2.0f)
        {
            occlusionQuery = new MOcclusionQuery();
            occlusionQuery.Create();
        }

        SunFlare = this;
    }

    /// <summary>
    /// The current sun flare, if any. Each sun-flare constructor replaces it, and Destroy clears it
    /// only when it still points at the flare being destroyed.
    /// </summary>
    public static LensFlare SunFlare = null;
    public override void Destroy()
    {
        if (SunFlare == this)
            SunFlare = null;

        if (occlusionQuery != null)
        {
            occlusionQuery.Dispose();
            occlusionQuery = null;
        }
    }

    public override void FinalRender(MCamera camera)
    {
        if (MHelpers.EditorMode)
            return;

        if (IsVisible)
        {
            if (fadeFactor < 1.0f)
            {
                // At 9 per second the fade goes from 0 to 1 in about 0.11 s. A camera jump of more
                // than 7 units since the last drawn frame snaps it straight to 1, or to 0 in the
                // branch below.
                fadeFactor += 9.0f * MHelpers.DeltaTime;
                if ((fadeFactor > 1.0f) || ((previousCamPos - camera.Location).Length() > 7.0f))
                {
                    fadeFactor = 1.0f;
                }
            }
        }
        else
        {
            if (fadeFactor > 0.0f)
            {
                fadeFactor -= 9.0f * MHelpers.DeltaTime;
                if ((fadeFactor < 0.0f) || ((previousCamPos - camera.Location).Length() > 7.0f))
                {
                    fadeFactor = 0.0f;
                }
            }
        }

        if (fadeFactor > 0.0f)
        {
            if (IsSunLensFlare)
            {
                float hourOfDayFloat = MSkyController.GetDayTime();

                if (hourOfDayFloat > 370.0f && hourOfDayFloat < 440.0f)
                {
                    opacityFactor = 1.0f - ((440 - hourOfDayFloat) / 70.0f);
                }
                else if (hourOfDayFloat > 440.0f && hourOfDayFloat < 1200.0f)
                {
                    opacityFactor = 1.0f;
                }
                else if (hourOfDayFloat > 1200.0f && hourOfDayFloat < 1300.0f)
                {
                    opacityFactor = (1300 - hourOfDayFloat) / 100.0f;
                }
                opacityFactor = 1.0f;
            }

            // Any LifeTime other than -1 scales opacity by the remaining fraction. For example,
            // opacity 0.8 with 500 of 1000 left gives 0.4.
            if(LifeTime != -1f)
                opacityFactor = originalOpacityFactor * (LifeTime / originalLifeTime);

            if (opacityFactor <= 0)
                return;

            MVector sunlessForward = camera.View.Inverse().GetDir();
            MVector focalPointInWorldView = camera.Location + 5.0f * sunlessForward;
            // Dot product of two unit vectors: 1 when looking straight at the source, falling off
            // as it moves away from screen centre.
            angle = sunlessForward.Dot((Location - camera.Location).Normalized());
            // For example, an angle of 0.8 gives (0.06 × 1600) = 96. The value is clamped to 0–170
            // and then scaled by 0.2–0.35 per box, so at full opacity and fade the largest alpha
            // used is 170 × 0.35 ≈ 59.
            float burnoutAmount = (angle - 0.74f) * 1600.0f;
            if (burnoutAmount > 170)
                burnoutAmount = 170;
            if (burnoutAmount < 0)
                burnoutAmount = 0;

            // Nothing is drawn unless the source is within about 41 degrees of the view direction,
            // where the cosine is 0.75.
            if (angle < 0.75f)
                return;

            // Each box below is placed at the focal point 5 units ahead of the camera. It is then
            // moved a set distance toward the source for positive factors, or away from it for
            // negative ones, and projected to the screen, so the chain lines up through screen
            // centre.
            MVector sourceToCamera = Location - focalPointInWorldView;
            MVector screenCoords;

            screenCoords = camera.GetCoords_ScreenFromWorld(focalPointInWorldView + sourceToCamera.Normalized() * 7.65f, false);
            MCanvas.Box(MHelpers.ColorFromRGBA(255, 255, 255, (int)(opacityFactor * fadeFactor * burnoutAmount * 0.30f)), (int)screenCoords.x - 90, (int)screenCoords.y - 90, 180, 180, flare[1], MBlendMode.BLENDMODE_BLEND, MBlendMode.BLENDMODE_ALPHAADD);

            screenCoords = camera.GetCoords_ScreenFromWorld(focalPointInWorldView + sourceToCamera.Normalized() * 4.70f, false);
            MCanvas.Box(MHelpers.ColorFromRGBA(255, 255, 255, (int)(opacityFactor * fadeFactor * burnoutAmount * 0.3f)), (int)screenCoords.x - 55, (int)screenCoords.y - 55, 110, 110, flare[2], MBlendMode.BLENDMODE_BLEND, MBlendMode.BLENDMODE_ALPHAADD);

            screenCoords = camera.GetCoords_ScreenFromWorld(focalPointInWorldView + sourceToCamera.Normalized() * 1.40f, false);
            MCanvas.Box(MHelpers.ColorFromRGBA(255, 255, 255, (int)(opacityFactor * fadeFactor * burnoutAmount * 0.3f)), (int)screenCoords.x - 100, (int)screenCoords.y - 100, 200, 200, flare[4], MBlendMode.BLENDMODE_BLEND, MBlendMode.BLENDMODE_ALPHAADD);

            screenCoords = camera.GetCoords_ScreenFromWorld(focalPointInWorldView + sourceToCamera.Normalized() * 0.90f, false);
            MCanvas.Box(MHelpers.ColorFromRGBA(255, 255, 255, (int)(opacityFactor * fadeFactor * burnoutAmount * 0.3f)), (int)screenCoords.x - 100, (int)screenCoords.y - 100, 200, 200, flare[5], MBlendMode.BLENDMODE_BLEND, MBlendMode.BLENDMODE_ALPHAADD);

            screenCoords = camera.GetCoords_ScreenFromWorld(focalPointInWorldView - sourceToCamera.Normalized() * 0.65f, false);
            MCanvas.Box(MHelpers.ColorFromRGBA(255, 255, 255, (int)(opacityFactor * fadeFactor * burnoutAmount * 0.3f)), (int)screenCoords.x - 80, (int)screenCoords.y - 80, 160, 160, flare[6], MBlendMode.BLENDMODE_BLEND, MBlendMode.BLENDMODE_ALPHAADD);

            screenCoords = camera.GetCoords_ScreenFromWorld(focalPointInWorldView + sourceToCamera.Normalized() * 0.36f, false);
            MCanvas.Box(MHelpers.ColorFromRGBA(255, 255, 255, (int)(opacityFactor * fadeFactor * burnoutAmount * 0.3f)), (int)screenCoords.x - 155, (int)screenCoords.y - 155, 310, 310, flare[7], MBlendMode.BLENDMODE_BLEND, MBlendMode.BLENDMODE_ALPHAADD);
            screenCoords = camera.GetCoords_ScreenFromWorld(focalPointInWorldView - sourceToCamera.Normalized() * 1.20f, false);
            MCanvas.Box(MHelpers.ColorFromRGBA(255, 255, 255, (int)(opacityFactor * fadeFactor * burnoutAmount * 0.2f)), (int)screenCoords.x - 104, (int)screenCoords.y - 104, 208, 208, flare[8], MBlendMode.BLENDMODE_BLEND, MBlendMode.BLENDMODE_ALPHAADD);
            screenCoords = camera.GetCoords_ScreenFromWorld(focalPointInWorldView + sourceToCamera.Normalized() * 0.1f, false);
            MCanvas.Box(MHelpers.ColorFromRGBA(255, 255, 255, (int)(opacityFactor * fadeFactor * burnoutAmount * 0.3f)), (int)screenCoords.x - 100, (int)screenCoords.y - 100, 200, 200, flare[9], MBlendMode.BLENDMODE_BLEND, MBlendMode.BLENDMODE_ALPHAADD);
            screenCoords = camera.GetCoords_ScreenFromWorld(focalPointInWorldView - sourceToCamera.Normalized() * 2.0f, false);

            MCanvas.Box(MHelpers.ColorFromRGBA(255, 255, 255, (int)(opacityFactor * fadeFactor * burnoutAmount * 0.35f)), (int)screenCoords.x - 165, (int)screenCoords.y - 165, 330, 330, flare[10], MBlendMode.BLENDMODE_BLEND, MBlendMode.BLENDMODE_ALPHAADD);
            // The last box is drawn at the source's own screen position. These coordinates are
            // reused below to centre the burn-out overlay.
            screenCoords = camera.GetCoords_ScreenFromWorld(Location, false);

            MCanvas.Box(MHelpers.ColorFromRGBA(255, 255, 255, (int)(opacityFactor * fadeFactor * burnoutAmount * 0.30f)), (int)screenCoords.x - 100, (int)screenCoords.y - 100, 200, 200, flare[0], MBlendMode.BLENDMODE_BLEND, MBlendMode.BLENDMODE_ALPHAADD);

            // Reached only on frames that draw, so the camera-jump check compares against the last
            // drawn frame.
            camera.Location.Copy(previousCamPos);
            if (angle != -1.0f && angle > 0.84f)
            {
                // The overlay only becomes visible above an angle of 0.89. For example, 0.95 gives
                // 0.06 × 1880 ≈ 112, and 0.9257 or more reaches the 255 limit.
                burnoutAmount = (angle - 0.89f) * 1880.0f;
                if (burnoutAmount > 255)
                    burnoutAmount = 255;
                if (burnoutAmount < 0)
                    burnoutAmount = 0;
                MCanvas.Box(MHelpers.ColorFromRGBA(255, 255, 255, (int)(burnoutAmount * opacityFactor * fadeFactor)), (int)screenCoords.x - 1000, (int)screenCoords.y - 1000, 2000, 2000, BurntOutTex, MBlendMode.BLENDMODE_BLEND, MBlendMode.BLENDMODE_ALPHAADD);
            }
        }
    }

    private MOcclusionQuery occlusionQuery;
    /// <summary>
    /// Must be called each frame for the sun flare to update. GetPixels is read before the new
    /// query begins, so IsVisible reflects the previous query and more than 2000 visible pixels
    /// count as visible.
    /// </summary>
    public void RenderOcclusion(MCamera camera)
    {
        if (MHelpers.EditorMode)
            return;

        if (occlusionQuery != null)
        {
            float hourOfDayFloat = MSkyController.GetDayTime();

            // Outside day times 370 to 1300 the sun flare is hidden without issuing a query.
            if (hourOfDayFloat > 370.0f && hourOfDayFloat < 1300.0f)
            {
                Location = MSkyController.GetSunPosition();
                IsVisible = (occlusionQuery.GetPixels() > 2000);

                // Colour writes are turned off so the black billboard affects only the pixel
                // count, not the image; they are turned back on after the query.
                MRenderWrap.SetRS(RenderStateType.D3DRS_COLORWRITEENABLE, 0);
                occlusionQuery.Begin();
                // The test billboard is kept at a tenth of the far clip distance and scaled with
                // that distance. For example, a FarClip of 5000 gives a distance of 500 and a size
                // of 42.5.
                float distance = (0.1f) * camera.FarClip;
                MCanvas.BillBoard(camera.Location + (Location - camera.Location).Normalized() * distance, (85f) * (distance / 1000f), MHelpers.ColorFromRGBA(0, 0, 0, 0), null, MBlendMode.BLENDMODE_NONE, MBlendMode.BLENDMODE_NONE);
                occlusionQuery.End();
                MRenderWrap.SetRS(RenderStateType.D3DRS_COLORWRITEENABLE, (uint)MHelpers.FullBrightColor);
            }
            else
            {
                IsVisible = false;
            }
        }
    }
}
