/*
 * Emits oil from a barrel leak and keeps the emitter fixed to the barrel as it moves. The
 * constructor records position and rotation relative to the barrel, and Tick reapplies them while
 * oilBarrel is non-null.
 */
using ScriptingSystem;
using Scripting;

class OilSource : FluidSource
{
    public OilBarrel oilBarrel;
    MVector relLocation;
    MMatrix relRotation;

    public OilSource(MWorld world, OilBarrel barrel, MVector leakPos)
        : base(world)
    {
        this.oilBarrel = barrel;
        
        MVector pos = new MVector(leakPos);
        // Places the source 70% of the way from the barrel centre toward the leak, facing outward.
        MVector dir = 0.7f * (pos - oilBarrel.Location);

        Location = oilBarrel.Location + dir;
        
        Rotation = MMatrix.LookTowards(dir);

        relRotation = Rotation * barrel.Rotation.Inverse();

        MMatrix m = new MMatrix(oilBarrel.Rotation);
        m.m3 = new MVector(oilBarrel.Location);
        relLocation = m.Inverse() * Location;
    }

    public override void Tick()
    {
        if (oilBarrel != null)
        {
            Location = oilBarrel.Location + oilBarrel.Rotation * relLocation;
            Rotation = relRotation * oilBarrel.Rotation;
        }
        base.Tick();
    }
}
