/*
 * Emits fluid from one model frame, aimed along the line from a second frame to it, and re-aims
 * every tick so the stream follows the animated frames. Both frames' world positions come from the
 * translation row m3 of their combined matrices. On disposal it clears any player's
 * goreBloodSource reference to itself before base cleanup, so no player keeps pointing at a
 * disposed source.
 */
using ScriptingSystem;
using Scripting;

public class GoreBloodSource : FluidSource
{
    MModelFrame startFrame;
    MModelFrame targetFrame;
    
    public GoreBloodSource(MWorld world, MModelFrame startFrame, MModelFrame targetFrame)
        : base(world)
    {
        this.startFrame = startFrame;
        this.targetFrame = targetFrame;

        MVector dir = targetFrame.CombinedTransformationMatrix.m3 - 
            startFrame.CombinedTransformationMatrix.m3;

        dir.Normalize();

        Rotation = MMatrix.LookTowards(dir);
        Location = targetFrame.CombinedTransformationMatrix.m3;
        
        LifeTime = 25;
    }

    public override void Tick()
    {
        MVector dir = targetFrame.CombinedTransformationMatrix.m3 - 
            startFrame.CombinedTransformationMatrix.m3;

        dir.Normalize();

        Rotation = MMatrix.LookTowards(dir);

        Location = targetFrame.CombinedTransformationMatrix.m3;
        
        base.Tick();
    }

    protected override void DisposeResources()
    {
        foreach (PlayerBase player in PlayerBase.Players)
        {
            if (player.goreBloodSource == this)
            {
                player.goreBloodSource = null;
            }
        }

        base.DisposeResources();
    }
}
