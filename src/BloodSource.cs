/*
 * Emits fluid near a damaged spot on a player and keeps the emitter attached as the player moves.
 * The constructor records its position in the player's local frame, and each tick maps that
 * position back to world space before the base tick runs.
 */
using ScriptingSystem;
using Scripting;
using System.ComponentModel;

[Browsable(false)]
class BloodSource : FluidSource
{
    PlayerBase sourcePlayer;
    MVector relLocation;

    public BloodSource(MWorld world, PlayerBase player, MVector damagePos)
        : base(world)
    {
        this.sourcePlayer = player;
        
        MVector bleedLocation = new MVector(damagePos);
        bleedLocation.y -= 0.2f;
        MVector dir = 0.7f * (sourcePlayer.Location - bleedLocation);

        Location = sourcePlayer.Location + dir;
        Location.y = bleedLocation.y;
        
        Rotation = MMatrix.LookTowards(dir); 

        MMatrix m = new MMatrix(sourcePlayer.Rotation);
        m.m3 = new MVector(sourcePlayer.Location);
        // Inverting the player's rotation-plus-translation matrix gives the local offset that Tick
        // reuses.
        relLocation = m.Inverse() * Location;
        
        LifeTime = 15;
    }

    public override void Tick()
    {
        Location = sourcePlayer.Location + sourcePlayer.Rotation * relLocation; 
        base.Tick();
    }
}
