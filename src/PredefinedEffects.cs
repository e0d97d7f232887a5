/*
 * Defines a set of one-shot visual effects, each a subclass of FXSystem. Each constructor
 * precaches its class's assets, then registers decals, particle systems, lasers or lights with
 * MFXManager; most classes keep no further state. The two distortion blobs look up a networked
 * actor by ID on every OnRender, follow it and grow their decal as LifeTime falls, and hide the
 * decal once the lookup fails. Explosion and HeliRocketExplosion also apply game rules: on the
 * server they damage and push Destroyable actors inside a sphere, on any world they push nearby
 * physics bodies, and only near the camera do they add light, sound, particles, smoke and camera
 * shake. BulletTracer moves a laser segment each Tick and releases it in Destroy.
 */
using System.Collections.Generic;
using ScriptingSystem;
using CellFactor;

    public class SmallDistortionBlob : FXSystem
    {
        /// <summary>
        /// Handle returned by AddSurfaceDecalHash in the constructor; OnRender uses it to move,
        /// resize or hide that same decal.
        /// </summary>
        FXSystemHash systemHash;
        public static string ClassName = "SmallDistortionBlob";
        /// <summary>
        /// Passed into MPrecacher.Precache and overwritten with what it returns; the shown code
        /// never sets it any other way.
        /// </summary>
        static bool HasCached = false;
        /// <summary>
        /// Keeps the actor's ID rather than a reference, so OnRender must look the actor up each
        /// frame and treats a failed lookup as the actor being gone.
        /// </summary>
        ushort AttachedActorID;
        /// <summary>
        /// Offset stored in the actor's local frame, so that rotating it by the actor's current
        /// rotation in OnRender keeps the decal at the same spot relative to the actor as it turns.
        /// </summary>
        MVector locOffset;

        public static void Precache()
        {
            HasCached = MPrecacher.Precache(ClassName, HasCached);
        }

        /// <summary>
        /// Static initializer, so the material is requested when the class is first used, before
        /// any constructor runs.
        /// </summary>
        public static MMaterial EffectMat = MPrecacher.PrecacheMaterial(ClassName, "ExpDistortionSmall.xml");
        public SmallDistortionBlob(MNetworkActor attachedActor, MVector locationOffset)
            : base(attachedActor.MyWorld)
        {
            Precache();

            AttachedActorID = attachedActor.objectID;

            // Undoing the actor's current rotation converts the world-space offset into local
            // space; OnRender applies the rotation again.
            locOffset = attachedActor.Rotation.Inverse() * locationOffset;

            // The decal first appears at the world-space offset. The 0.02 passed here equals the
            // size OnRender computes while LifeTime is still at its full 0.4.
            systemHash = MFXManager.AddSurfaceDecalHash(attachedActor.MyWorld, EffectMat, MHelpers.FullBrightColor,
                attachedActor.Location + locationOffset, MHelpers.NullVector,
                0.02f, 350f / 1000f, 350f / 1000f);

            // Evaluates to 0.4. OnRender divides by the same 0.4 to get the fraction of life that
            // has passed.
            LifeTime = 400f / 1000f * 1f;
        }
        public override void OnRender(MCamera camera)
        {
            MNetworkActor a = MNetworkActor.FindFromID(AttachedActorID);

            if (a != null)
            {
                MFXManager.SetSurfaceDecalTransformation(systemHash, a.Location + a.Rotation * locOffset, MHelpers.NullVector);
                // Size grows linearly from 0.02 at full life to 0.42 when LifeTime reaches zero.
                // For example, LifeTime 0.2 gives 0.02 + 0.4 * (1 - 0.5) = 0.22.
                MFXManager.SetSurfaceDecalSize(systemHash, 0.02f + (400f / 1000f) * (1f - LifeTime / (400f / 1000f)));
            }
            else
            {
                // The decal is only hidden here, not destroyed, and later frames hide it again
                // while the actor stays missing.
                MFXManager.SetEffectHidden(systemHash, true);
            }
        }
    }

    /// <summary>
    /// Works like SmallDistortionBlob, but the decal sits on the actor's location with no offset
    /// and grows over a one-unit lifetime.
    /// </summary>
    public class LargeDistortionBlob : FXSystem
    {
        FXSystemHash systemHash;
        public static string ClassName = "SmallDistortionBlob";
        static bool HasCached = false;
        ushort AttachedActorID;
        float fRadius;
        /// <summary>
        /// Used both as the starting LifeTime and as the divisor in OnRender, so the two stay in
        /// step if this value changes.
        /// </summary>
        float MaxLifeTime = 1f;

        public static void Precache()
        {
            HasCached = MPrecacher.Precache(ClassName, HasCached);
        }

        public static MMaterial EffectMat = MPrecacher.PrecacheMaterial(ClassName, "ExpDistortionSmall.xml");
        public LargeDistortionBlob(MNetworkActor attachedActor, float fRadius)
            : base(attachedActor.MyWorld)
        {
            Precache();

            AttachedActorID = attachedActor.objectID;

            this.fRadius = fRadius;

            systemHash = MFXManager.AddSurfaceDecalHash(attachedActor.MyWorld, EffectMat, MHelpers.FullBrightColor,
                attachedActor.Location, MHelpers.NullVector,
                0.02f, 350f / 1000f, 350f / 1000f);

            LifeTime = MaxLifeTime;
        }
        public override void OnRender(MCamera camera)
        {
            MNetworkActor a = MNetworkActor.FindFromID(AttachedActorID);

            if (a != null)
            {
                MFXManager.SetSurfaceDecalTransformation(systemHash, a.Location, MHelpers.NullVector);
                // Size goes from 0.02 at full life to 1.02 at zero. For example, LifeTime 0.25
                // gives 0.02 + 1 * 0.75 = 0.77.
                MFXManager.SetSurfaceDecalSize(systemHash, 0.02f + (MaxLifeTime) * (1f - LifeTime / MaxLifeTime));
            }
            else
            {
                MFXManager.SetEffectHidden(systemHash, true);
            }
        }
    }

    /// <summary>
    /// Adds a single surface decal with the decal_expmetal.xml material at the given point and
    /// normal, tinted by the ambient color at that point. It keeps no state afterwards.
    /// </summary>
    public class DecalExplosionMetal : FXSystem
    {
        static bool HasCached = false;
        public static string ClassName = "DecalExplosionMetal";
        public static void Precache()
        {
            HasCached = MPrecacher.Precache(ClassName, HasCached);
        }
        static MMaterial EffectTexture = MPrecacher.PrecacheMaterial(ClassName, "decal_expmetal.xml");

        public DecalExplosionMetal(MWorld world, MVector location, MVector normal)
            : base(world, 0f) //client only fx
        {
            // Precaches under a literal that matches ClassName, so it shares the same cache flag
            // as Precache().
            HasCached = MPrecacher.Precache("DecalExplosionMetal", HasCached);
            // The 3f is a fixed size. The decal's color comes from the ambient lighting sampled at
            // the impact location.
            MFXManager.AddSurfaceDecal(MyWorld, EffectTexture, GameCore.GetAmbientColor(location), location, normal,
                3f, 40, 20);
        }
    }

    /// <summary>
    /// Adds one bullet-hole decal whose size varies slightly from hole to hole. It keeps no state
    /// after the constructor.
    /// </summary>
    public class BulletHoleMetal : FXSystem
    {
        static bool HasCached = false;
        public static string ClassName = "BulletHoleMetal";
        public static void Precache()
        {
            HasCached = MPrecacher.Precache(ClassName, HasCached);
        }
        static MMaterial BulletHoleTex = MPrecacher.PrecacheMaterial(ClassName, "decal_bulletmetal.xml");

        public BulletHoleMetal(MWorld world, MVector location, MVector normal)
            : base(world, 0f) //client only fx
        {
            HasCached = MPrecacher.Precache("BulletHoleMetal", HasCached);
            // Size is 0.04 plus NextDouble()/32, so it ranges from 0.04 up to just under 0.07125.
            // Unlike DecalExplosionMetal, the ambient color is read without a location.
            MFXManager.AddSurfaceDecal(MyWorld, BulletHoleTex, GameCore.GetAmbientColor(), location, normal,
                0.04f + (float)MHelpers.random.NextDouble() / 32f, 50, 10);
        }
    }

    /// <summary>
    /// Spawns one short particle burst of the blood material at a point, with no acceleration
    /// applied.
    /// </summary>
    public class TinyBloodExplosion : FXSystem
    {
        static bool HasCached = false;
        public static string ClassName = "TinyBloodExplosion";
        public static void Precache()
        {
            HasCached = MPrecacher.Precache(ClassName, HasCached);
        }
        static MMaterial bloodParticle = MPrecacher.PrecacheMaterial(ClassName, "bloodParticle.xml");
        /// <summary>
        /// A zero vector, so the particles are given no constant acceleration.
        /// </summary>
        static MVector Acceleration = new MVector(0f, 0f, 0f);
        public TinyBloodExplosion(MWorld world, MVector location)
            : base(world, 0f) //client only fx
        {
            Precache();
            Location = location;
            // Grey tint (95, 95, 95) with alpha 30, so the particles are faint.
            MFXManager.AddParticleSystem(MyWorld, bloodParticle, MHelpers.ColorFromRGBA(95, 95, 95, 30), 0f, 500, 500,
                Location, MHelpers.NullVector, Acceleration, 1.3f, 2f, 0.25f, 300f, 75f, 400f, 0.18f, 0.1f, 375f, true);
        }
    }
    /// <summary>
    /// Full-size explosion. It applies capped, line-of-sight damage and force to Destroyable actors
    /// on the server, pushes loose physics bodies and cloth everywhere, and then, if near the
    /// camera, adds light, sound, debris particles, smoke, ground impact effects, a lens flare, a
    /// shockwave and camera shake.
    /// </summary>
    public class Explosion : FXSystem
    {
        static bool HasCached = false;
        public static string ClassName = "Explosion";
        public static void Precache()
        {
            HasCached = MPrecacher.Precache(ClassName, HasCached);
        }
        static MMaterial explosionChunk = MPrecacher.PrecacheMaterial(ClassName, "exp-chunk.xml");
        /// <summary>
        /// Ray two units straight down from the centre, used to find the ground for impact effects.
        /// </summary>
        MVector downVec = new MVector(0, -2f, 0);

        /// <summary>
        /// Must equal the length of ExplosionSounds. Next(5) returns 0 to 4, which indexes all five
        /// sounds.
        /// </summary>
        static int NumExplosionSounds = 5;
        /// <summary>
        /// Public and static so HeliRocketExplosion can play these same sounds.
        /// </summary>
        public static MSound[] ExplosionSounds = new MSound[]
        {
            MPrecacher.PrecacheSound(ClassName, "Explosion0.wav", false),
            MPrecacher.PrecacheSound(ClassName, "Explosion1.wav", false),
            MPrecacher.PrecacheSound(ClassName, "Explosion2.wav", false),
            MPrecacher.PrecacheSound(ClassName, "Explosion3.wav", false),
            MPrecacher.PrecacheSound(ClassName, "Explosion4.wav", false)
        };

        static uint ParticleColor = MHelpers.ColorFromRGBA(255, 255, 255, 200);
        public Explosion(MWorld world, MVector location, MActor Creator)
            : base(world, 0f)
        {
            Precache();
            this.Location = location;

            //**** Game Rules****
            if (MyWorld.IsServer)
            {
                //working explosion damage
                int damageMultiplier = 1;

                // The damage multiplier is taken from the creator's current weapon only when the
                // creator is a Pawn holding one.
                if (Creator != null && Creator is Pawn && ((Pawn)Creator).HasCurrentWeapon())
                    damageMultiplier = ((Pawn)Creator).CurrentWeapon.GetDamageMultiplier();

                // Exactly 1, the default, becomes 2. Any other weapon multiplier passes through
                // unchanged.
                if (damageMultiplier == 1)
                    damageMultiplier = 2;

                // Gathers candidates in a 12.5 radius. The damage test below uses a tighter 12.1.
                List<MActor> affectedActors = MyWorld.EnumerateActorsInSphere(Location, 12.5f);
                // Sorting matters because the cap below stops the whole loop after a fixed count,
                // so the actors that come first in the order are the only ones affected.
                Destroyable.SortActors(affectedActors, Location, true, true);

                // One counter shared by all three branches, so particle effects and ordinary
                // destroyables use up the same cap.
                int destroyablesAffected = 0;
                foreach (MActor a in affectedActors)
                {
                    if (a is Destroyable)
                    {
                        // Skipped before any counting, so these pickups neither take damage nor
                        // use up the cap.
                        if (a is PickupInfinitePsiPower)
                            continue;

                        if (a is Effect_PhysicsParticles)
                        {
                            // Breaks rather than continues: once the cap is reached, every
                            // remaining actor in the list is ignored.
                            if (destroyablesAffected == GameCore.MaxNumberOfObjectsAffectedByExplosions)
                                break;

                            destroyablesAffected++;

                            ((Effect_PhysicsParticles)a).ApplyForceFrom(Location, 0.7f, true, true);
                        }
                        else if (a is Effect_MultiTexPhysicsParticles)
                        {
                            if (destroyablesAffected == GameCore.MaxNumberOfObjectsAffectedByExplosions)
                                break;

                            destroyablesAffected++;

                            ((Effect_MultiTexPhysicsParticles)a).ApplyForceFrom(Location, 0.7f, true, true);
                        }
                        else
                        {
                            if (destroyablesAffected == GameCore.MaxNumberOfObjectsAffectedByExplosions)
                                break;

                            destroyablesAffected++;

                            Destroyable d = (Destroyable)a;
                            // Distance from the blast centre to the actor, clamped to at least
                            // 0.1.
                            float phi = (Location - d.Location).Length();
                            if (phi < 0.1f)
                                phi = 0.1f;
                            // Actors between 12.1 and 12.5 away still count toward the cap but
                            // take no damage.
                            if (phi < 12.1f)
                            {
                                // The ray starts one up-vector above the centre, and any world
                                // geometry between that point and the actor blocks both damage and
                                // force.
                                if (!MyWorld.CollisionCheckRay(null,
                                    Location + MHelpers.VectorUp, d.Location, MCheckType.WORLD))
                                {
                                    // Radial push plus an upward lift, both fading to zero at
                                    // 12.1. At phi 6.05 the factor is 0.5, giving radial 22 and up
                                    // 12.5, a length of about 25.3. At phi 0.1 the length is about
                                    // 50, which the clamp below cuts to 26.
                                    MVector dmgForce = (d.Location - Location).Normalized() * (float)((1f - phi / (12.1f)) * 44f) + new MVector(0, (1f - phi / (12.1f)) * 25, 0);

                                    if (dmgForce.Length() > 26f)
                                        dmgForce = dmgForce.Normalized() * 26f;
                                    if (Creator is MNetworkActor)
                                    {
                                        // Tags the destroyable with the creator's object ID before
                                        // damage is applied; this happens only for networked
                                        // creators.
                                        d.SetHeldActor(((MNetworkActor)Creator).objectID);
                                    }
                                    // Beyond 4 units, damage falls from 45 per multiplier step at
                                    // phi 4 to 0 at 12.1. At phi 8.05 with multiplier 2 this gives
                                    // 45. Inside 4 units it is a flat 50 per step. The force
                                    // passed is 1.5 times the clamped vector, so up to 39.
                                    if (phi > 4f)
                                    {
                                        d.Server_TakeDamage(DamageType.EXPLOSIVE, (int)((1f - (phi - 4f) / 8.1f) * 45 * damageMultiplier), Creator, Location, dmgForce * 1.5f, 500f);
                                    }
                                    else
                                    {
                                        d.Server_TakeDamage(DamageType.EXPLOSIVE, 50 * damageMultiplier, Creator, Location, dmgForce * 1.5f, 500f);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // This pass runs on the server and on clients alike, pushing raw physics bodies that
            // were not handled above.
            List<MNxActor> Nxa = MNxPhysics.GetNxActors(false);
            foreach (MNxActor a in Nxa)
            {
                // Destroyables already received damage and force in the server pass.
                if (MyWorld.IsServer && a.Parent != null && a.Parent is Destroyable)
                    continue;//already taken care of

                // Clients leave bodies of networked actors alone and only push local ones.
                if (!MyWorld.IsServer && a.Parent != null && a.Parent is MNetworkActor && ((MNetworkActor)a.Parent).IsNetworked)
                    continue;


                if (a.Parent is PickupInfinitePsiPower)
                    continue;

                float phi = (a.Position - Location).Length();
                if (phi < 0.1f)
                    phi = 0.1f;

                MVector pos = a.Position;
                // The physics push uses a fixed 12-unit radius.
                if (phi < 12f)
                {
                    if (!MyWorld.CollisionCheckRay(null, Location + MHelpers.VectorUp, pos, MCheckType.WORLD))
                    {
                        // Unlike the damage pass, the radial part fades over 20.1 while the lift
                        // fades over 12.1. At phi 10, radial is (1 - 10/20.1) * 44 ≈ 22.1 and lift
                        // is (1 - 10/12.1) * 25 ≈ 4.3.
                        MVector dmgForce = (pos - Location).Normalized() * (float)((1f - phi / (20.1f)) * 44f) + new MVector(0, (1f - phi / (12.1f)) * 25, 0);

                        if (dmgForce.Length() > 26f)
                            dmgForce = dmgForce.Normalized() * 26f;

                        //Push back force scaled by gameimpulsecofficient

                        if (a.Parent != null && a.Parent is RigidActor)
                        {
                            // Scaling happens after the 26 clamp, so a coefficient above 1 can
                            // push the force past 26.
                            dmgForce *= ((RigidActor)a.Parent).GameImpulseCofficient;
                        }

                        // Kinematic bodies get no push. For the rest, the impulse is applied at
                        // the blast centre, not at the body's own position.
                        if (!a.ReadBodyFlag(MNxBodyFlag.BF_KINEMATIC))
                            a.AddForceAtPos(dmgForce, Location, MNxForceMode.IMPULSE);
                    }
                }
            }



            // Runs before the camera-range check, so cloth reacts even when the explosion is far
            // from the camera.
            Cloth.StaticExplode(location, 12f);

            // The game effects above always happen. Only the audiovisual parts below are skipped
            // when the explosion is out of camera range.
            if (!IsWithinCameraRange(location, DefaultSpawnCameraRange))
                return;

            // The light starts at intensity 0 and is driven by keyframes at 0.25, 0.4 and 0.7; the
            // last one matches the 0.7 LifeTime.
            MLight light = new MLight(MyWorld);
            light.Diffuse.Set(1.5f, 1.05f, 0f, 1f);
            light.Range = 14f;
            light.Intensity = 0.0f;
            light.Location = Location + 7f * MHelpers.VectorUp;
            light.LifeTime = 0.7f;
            light.AddKeyFrame(14f, light.Diffuse, 1.5f, 0.25f);
            light.AddKeyFrame(14f, light.Diffuse, 1.85f, 0.4f);
            light.AddKeyFrame(4f, light.Diffuse, 0.0f, 0.7f);

            // Picks one of the five precached sounds at random and plays it at the blast centre.
            ExplosionSounds[MHelpers.random.Next(NumExplosionSounds)].Play(Location, MHelpers.NullVector);

            MFXManager.AddParticleSystem(MyWorld, explosionChunk, ParticleColor, 0f,
                        30, 30, Location, MHelpers.NullVector, MHelpers.NullVector, 3.2f, 1f, 1.7f,
                        370f, 110f, 280f, 1f, 0.2f, 500f, true);

            // Four extra debris bursts, each offset by 0 up to just under 0.9 on every axis,
            // always in the positive direction.
            for (int i = 0; i < 4; ++i)
            {
                MFXManager.AddParticleSystem(MyWorld, explosionChunk, ParticleColor, 0f,
                        30, 30, Location + new MVector((float)MHelpers.random.NextDouble() * 0.9f,
                        (float)MHelpers.random.NextDouble() * 0.9f,
                        (float)MHelpers.random.NextDouble() * 0.9f), MHelpers.NullVector, MHelpers.NullVector,
                        4f, 1f, 1.6f, 370f, 110f, 280f, 1f, 0.13f, 500f, true);
            }

            SpawnResidualSmokeEmitter();

            // Each component of randVec is Next(200)/100 - 1, so it lies between -1 and 0.99 in
            // steps of 0.01. The same vector is used as both the spawn offset and the velocity of
            // each of the 13 smoke puffs.
            for (int i = 0; i < 13; ++i)
            {
                MVector randVec = new MVector((float)MHelpers.random.Next(200) / 100f - 1f, (float)MHelpers.random.Next(200) / 100f - 1f, (float)MHelpers.random.Next(200) / 100f - 1f);
                BigSmoke fx = new BigSmoke(MyWorld, Location + randVec, 2.6f);
                fx.Velocity = randVec;
            }
            MCollisionInfo c = new MCollisionInfo();
            // If the downward ray hits world geometry, impact effects for the surface material are
            // played at the hit point and normal.
            if (MyWorld.CollisionCheckRay(null, Location, Location + downVec, MCheckType.WORLD, c))
            {
                MaterialHelper.Instance.DoImpactFX(MyWorld,
                    MaterialHelper.ImpactSound.MATERIAL_IMPACTSOUND_NONE, c.mat,
                    c.point, c.normal, 0, 0, MaterialHelper.ImpactFX.MATERIAL_IMPACTFX_EXPLOSIVE,
                    c.touched);
            }

            new LensFlare(MyWorld, location, 0.85f, 0.5f);
            new ExplosionShockwave(MyWorld, location + 2.25f * MHelpers.VectorUp);

            // The camera shake strength is scaled by the camera's distance from the blast.
            CameraEffects.AddCameraEffect(CameraEffectType.Explosion, CameraEffects.ScaleEffectPower(Location, 20f, 0.75f), 0.8f);
        }
        void SpawnResidualSmokeEmitter()
        {
        }

    }
    /// <summary>
    /// A smaller variant of Explosion. It uses a 9-unit damage sphere with no sort or cap, higher
    /// damage, weaker pushes without the 1.5 multiplier, fewer effects and reduced impact effects,
    /// and it does no cloth, lens flare or shockwave.
    /// </summary>
    public class HeliRocketExplosion : FXSystem
    {
        static bool HasCached = false;
        public static string ClassName = "HeliRocketExplosion";
        public static void Precache()
        {
            HasCached = MPrecacher.Precache(ClassName, HasCached);
        }
        static MMaterial explosionChunk = MPrecacher.PrecacheMaterial(ClassName, "exp-chunk.xml");
        MVector downVec = new MVector(0, -2f, 0);
        /// <summary>
        /// Static and reassigned on every construction from the length of Explosion's sound array.
        /// </summary>
        static int nNumExplosionSounds;

        static uint ParticleColor = MHelpers.ColorFromRGBA(255, 255, 255, 200);
        public HeliRocketExplosion(MWorld world, MVector location, MActor Creator)
            : base(world, 0f)
        {
            // Explosion's assets must be precached because its sound array is played below.
            Explosion.Precache();
            Precache();

            this.Location = location;

            nNumExplosionSounds = Explosion.ExplosionSounds.Length; //This makes it so the exact sounds in Explosion sound get played, and not 5 sounds in the heliexplosion directory even if they are not the same in the Explosionsound and only 2 of them are defined

            //**** GAME RULES ****
            if (MyWorld.IsServer)
            {
                //working explosion damage, same as explosion with a different radius and damage dealt
                int damageMultiplier = 1;

                if (Creator != null && Creator is Pawn && ((Pawn)Creator).HasCurrentWeapon())
                    damageMultiplier = ((Pawn)Creator).CurrentWeapon.GetDamageMultiplier();

                if (damageMultiplier == 1)
                    damageMultiplier = 2;

                // Every actor in the 9-unit sphere is visited in whatever order the enumeration
                // returns, with no limit on how many are affected.
                List<MActor> affectedActors = MyWorld.EnumerateActorsInSphere(Location, 9f);

                foreach (MActor a in affectedActors)
                {
                    // Particle effects are tested before Destroyable, so they only ever get the
                    // push and never take damage.
                    if (a is Effect_PhysicsParticles)
                    {
                        ((Effect_PhysicsParticles)a).ApplyForceFrom(Location, 0.7f, true, true);
                    }
                    else if (a is Effect_MultiTexPhysicsParticles)
                    {
                        ((Effect_MultiTexPhysicsParticles)a).ApplyForceFrom(Location, 0.7f, true, true);
                    }
                    else if (a is Destroyable)
                    {
                        Destroyable d = (Destroyable)a;
                        float phi = (Location - d.Location).Length();
                        if (phi < 0.1f)
                            phi = 0.1f;
                        if (phi < 9.1f)
                        {
                            if (!MyWorld.CollisionCheckRay(null,
                                Location + MHelpers.VectorUp, d.Location, MCheckType.WORLD))
                            {
                                // At phi 4.55 the factor is 0.5, giving radial about 6.05 and lift
                                // 2.5. At phi 0.1 the length is about 12.9, which the clamp cuts
                                // to 12.
                                MVector dmgForce = (d.Location - Location).Normalized() * (float)((1f - phi / (9.1f)) * 12.1f)
                                    + new MVector(0, (1f - phi / (9.1f)) * 5f, 0);
                                if (dmgForce.Length() > 12f)
                                    dmgForce = dmgForce.Normalized() * 12f;

                                if (Creator is MNetworkActor)
                                {
                                    d.SetHeldActor(((MNetworkActor)Creator).objectID);
                                }

                                if (phi > 2f)
                                {
                                    // The falloff starts at phi = 2, where the full-damage branch
                                    // ends, and reaches zero at the 9.1 edge. At phi = 3 it is
                                    // (1 - 1/7.1) * 80 ≈ 69 per multiplier step. At phi = 9 it is
                                    // (1 - 7/7.1) * 80 ≈ 1.
                                    d.Server_TakeDamage(DamageType.EXPLOSIVE, (int)((1f - (phi - 2f) / 7.1f) * 80 * damageMultiplier), Creator,
                                        Location, dmgForce, 500f);
                                }
                                else
                                {
                                    // Inside 2 units the damage is a flat 100 per multiplier step,
                                    // so it drops from 100 to 80 at phi 2.
                                    d.Server_TakeDamage(DamageType.EXPLOSIVE, 100 * damageMultiplier, Creator,
                                        Location, dmgForce, 500f);
                                }
                            }
                        }
                    }
                }
            }


            // The physics push keeps the full-size Explosion's 12-unit radius and 44/25 force, not
            // the 9-unit values used for damage.
            List<MNxActor> Nxa = MNxPhysics.GetNxActors(false);
            foreach (MNxActor a in Nxa)
            {
                if (MyWorld.IsServer && a.Parent != null && (a.Parent is Destroyable))
                    continue;

                if (!MyWorld.IsServer && a.Parent != null && (a.Parent is MNetworkActor) && ((MNetworkActor)a.Parent).IsNetworked)
                    continue;

                if (a.Parent is PickupInfinitePsiPower)
                    continue;

                float phi = (a.Position - Location).Length();
                if (phi < 0.1f)
                    phi = 0.1f;

                MVector pos = a.Position;
                if (phi < 12f)
                {
                    if (!MyWorld.CollisionCheckRay(null, Location + MHelpers.VectorUp, pos, MCheckType.WORLD))
                    {
                        MVector dmgForce = (pos - Location).Normalized() * (float)((1f - phi / (20.1f)) * 44f) + new MVector(0, (1f - phi / (12.1f)) * 25, 0);

                        if (dmgForce.Length() > 26f)
                            dmgForce = dmgForce.Normalized() * 26f;

                        //Push back force scaled by gameimpulsecofficient?
                        if (a.Parent != null && a.Parent is RigidActor)
                        {
                            dmgForce *= ((RigidActor)a.Parent).GameImpulseCofficient;
                        }

                        if (!a.ReadBodyFlag(MNxBodyFlag.BF_KINEMATIC))
                            a.AddForceAtPos(dmgForce, Location, MNxForceMode.IMPULSE);
                    }
                }
            }

            // From here on, only visual and audio effects run; unlike Explosion, there is no cloth
            // call before this check.
            if (!IsWithinCameraRange(location, DefaultSpawnCameraRange))
                return;
            //   -- FX --

            //flash of light
            MLight light = new MLight(MyWorld);
            light.Diffuse.Set(1.5f, 1.05f, 0f, 1f);
            // Both the range and the height above the centre are about half of Explosion's light.
            light.Range = 7f;
            light.Intensity = 0.0f;
            light.Location = Location + 4f * MHelpers.VectorUp;
            light.LifeTime = 0.7f;
            light.AddKeyFrame(7f, light.Diffuse, 1.5f, 0.2f);
            light.AddKeyFrame(6f, light.Diffuse, 1.5f, 0.4f);
            light.AddKeyFrame(4f, light.Diffuse, 0.0f, 0.7f);

            //explosion sound
            Explosion.ExplosionSounds[MHelpers.random.Next(nNumExplosionSounds)].Play(Location, MHelpers.NullVector);

            MFXManager.AddParticleSystem(MyWorld, explosionChunk, ParticleColor, 0f, 30, 30,
               Location, MHelpers.NullVector, MHelpers.NullVector, 3.2f, 1f, 1.7f, 370f, 110f, 280f, 1f, 0.2f, 500f, true);

            // Same four offset debris bursts as Explosion, but with smaller size and timing
            // arguments.
            for (int i = 0; i < 4; ++i)
            {
                MFXManager.AddParticleSystem(MyWorld, explosionChunk, ParticleColor, 0f,
                        30, 30, Location + new MVector((float)MHelpers.random.NextDouble() * 0.9f,
                        (float)MHelpers.random.NextDouble() * 0.9f,
                        (float)MHelpers.random.NextDouble() * 0.9f), MHelpers.NullVector, MHelpers.NullVector,
                        2.5f, 1f, 1.2f, 370f, 110f, 280f, 0.67f, 0.1f, 500f, true);
            }

            SpawnResidualSmokeEmitter();

            // Six smoke puffs instead of thirteen; both the offset and the velocity are scaled by
            // 0.7.
            for (int i = 0; i < 6; ++i)
            {
                MVector randVec = new MVector((float)MHelpers.random.Next(200) / 100f - 1f, (float)MHelpers.random.Next(200) / 100f - 1f, (float)MHelpers.random.Next(200) / 100f - 1f);
                BigSmoke fx = new BigSmoke(MyWorld, Location + randVec * 0.7f, 2.6f);
                fx.Velocity = randVec * 0.7f;
            }

            MCollisionInfo c = new MCollisionInfo();
            // Uses the reduced explosive impact effect for the ground hit.
            if (MyWorld.CollisionCheckRay(null, Location, Location + downVec, MCheckType.WORLD, c))
            {
                MaterialHelper.Instance.DoImpactFX(MyWorld,
                    MaterialHelper.ImpactSound.MATERIAL_IMPACTSOUND_NONE, c.mat,
                    c.point, c.normal, 0, 0, MaterialHelper.ImpactFX.MATERIAL_IMPACTFX_EXPLOSIVE_REDUCED,
                    c.touched);
            }

            CameraEffects.AddCameraEffect(CameraEffectType.Explosion, CameraEffects.ScaleEffectPower(
                Location, 20f, 0.75f), 0.8f);
        }
        void SpawnResidualSmokeEmitter()
        {
            
        }

    }
    /// <summary>
    /// Draws a short laser segment that flies from the muzzle toward a target and lives just long
    /// enough to arrive.
    /// </summary>
    public class BulletTracer : FXSystem
    {
        static bool HasCached = false;
        public static string ClassName = "BulletTracer";
        public static void Precache()
        {
            HasCached = MPrecacher.Precache(ClassName, HasCached);
        }
        static MMaterial TracerTex = MPrecacher.PrecacheMaterial(ClassName, "tracer.xml");
        MVector dir;
        FXSystemHash laserSystemHash;

        /// <summary>
        /// Uses a default width of 0.1.
        /// </summary>
        public BulletTracer(MWorld world, MVector location, MVector velocity, MVector target)
            : this(world, location, velocity, target, 0.1f)
        {
        }
        public BulletTracer(MWorld world, MVector location, MVector velocity, MVector target, float width)
            : base(world)
        {
            HasCached = MPrecacher.Precache("BulletTracer", HasCached);
            Location = location;
            // The tracer moves at 1.5 to just under 1.75 times the given velocity.
            Velocity = velocity + (float)(0.5f + 0.25f * MHelpers.random.NextDouble()) * velocity;
            // A segment of length 2 to 3 along the direction of travel. It sets the starting
            // offset and the drawn length.
            dir = (float)(2f + 1f * MHelpers.random.NextDouble()) * Velocity.Normalized();
            // Starts the tracer one segment-length ahead of the given location.
            Location += dir;
            if (target != null)
            {
                // Flight time is the distance from the original location minus one unit, divided
                // by speed. For example, a distance of 41 at speed 100 gives 0.4.
                LifeTime = (((target - location).Length() - 1f) / Velocity.Length());
            }
            else
            {
                LifeTime = 3f;
            }
            // The width gets up to 0.009 of random extra. The initial segment points forward from
            // Location.
            laserSystemHash = MFXManager.AddLaser(world, TracerTex, MHelpers.FullBrightColor,
                width + 0.009f * (float)MHelpers.random.NextDouble(), Location, Location + dir);
        }
        public override void Tick()
        {
            // Advances by one frame's travel. The segment is then drawn from Location back toward
            // Location - dir, trailing behind.
            Location += MHelpers.DeltaTime * Velocity;
            MFXManager.SetLaserEndPoints(laserSystemHash, Location, Location - dir);
            // The base Tick runs after the move and the endpoint update.
            base.Tick();
        }
        public override void Destroy()
        {
            // Releases the laser created in the constructor.
            MFXManager.DestroyEffect(laserSystemHash);
        }
    }
    /// <summary>
    /// Sprays a random number of short laser-style sparks under gravity along a direction, only
    /// when near the camera.
    /// </summary>
    public class BouncySparks : FXSystem
    {
        static bool HasCached = false;
        public static string ClassName = "BouncySparks";
        public static void Precache()
        {
            HasCached = MPrecacher.Precache(ClassName, HasCached);
        }
        static MMaterial sparksTex = MPrecacher.PrecacheMaterial(ClassName, "spark.xml");
        static MVector Gravity = new MVector(0f, -12f, 0f);
        public BouncySparks(MWorld world, MVector location, MVector sprayDir)
            : base(world, 0f)
        {
            HasCached = MPrecacher.Precache("BouncySparks", HasCached);
            // Precaching happens even when the effect is out of range and nothing is spawned.
            if (!IsWithinCameraRange(location, DefaultSpawnCameraRange))
                return;

            // Next(18) returns 0 to 17, so each burst has 5 to 22 sparks.
            int num = 5 + MHelpers.random.Next(18);
            // Widths range from 0.02 up to 0.055, and the two other random values range from 0.22
            // up to 0.77 and from 0.008 up to 0.021.
            MFXManager.AddLaserParticleSystem(MyWorld, sparksTex, true, 0.02f + (float)MHelpers.random.NextDouble() * 0.035f, 0f,
                num, num, location, sprayDir, Gravity, 0.22f + (float)MHelpers.random.NextDouble() * 0.55f, 0.45f, 3, 2000f, 500f, 1000f,
                0.008f + (float)MHelpers.random.NextDouble() * 0.013f, 0.006f, 2500f, true);
        }
    }
    /// <summary>
    /// Same as BouncySparks, with the sparkblue.xml material instead.
    /// </summary>
    public class BouncySparksBlue : FXSystem
    {
        static bool HasCached = false;
        public static string ClassName = "BouncySparksBlue";
        public static void Precache()
        {
            HasCached = MPrecacher.Precache(ClassName, HasCached);
        }
        static MMaterial sparksTex = MPrecacher.PrecacheMaterial(ClassName, "sparkblue.xml");
        static MVector Gravity = new MVector(0f, -12f, 0f);
        public BouncySparksBlue(MWorld world, MVector location, MVector sprayDir)
            : base(world, 0f)
        {
            HasCached = MPrecacher.Precache("BouncySparksBlue", HasCached);
            if (!IsWithinCameraRange(location, DefaultSpawnCameraRange))
                return;

            int num = 5 + MHelpers.random.Next(18);
            MFXManager.AddLaserParticleSystem(MyWorld, sparksTex, true, 0.02f + (float)MHelpers.random.NextDouble() * 0.035f, 0f,
                num, num, location, sprayDir, Gravity, 0.22f + (float)MHelpers.random.NextDouble() * 0.55f, 0.45f, 3, 2000f, 500f, 1000f,
                0.008f + (float)MHelpers.random.NextDouble() * 0.013f, 0.006f, 2500f, true);
        }
    }
    /// <summary>
    /// Throws 90 metal-chunk particles from a surface normal, only when near the camera.
    /// </summary>
    public class BouncyMetalChunks : FXSystem
    {
        static bool HasCached = false;
        public static string ClassName = "BouncyMetalChunks";
        public static void Precache()
        {
            HasCached = MPrecacher.Precache(ClassName, HasCached);
        }
        static MMaterial EffectTexture = MPrecacher.PrecacheMaterial(ClassName, "metalchunk.xml");
        /// <summary>
        /// Pulls down at 19, stronger than the 12 used for the sparks.
        /// </summary>
        static MVector Acceleration = new MVector(0f, -19f, 0f);
        public BouncyMetalChunks(MWorld world, MVector location, MVector normal)
            : base(world, 0f) //client only effect
        {
            HasCached = MPrecacher.Precache("BouncyMetalChunks", HasCached);
            if (!IsWithinCameraRange(location, DefaultSpawnCameraRange))
                return;
            // Tinted by the ambient color at the hit point, with the surface normal as the spray
            // direction.
            MFXManager.AddBouncyParticleSystem(MyWorld, EffectTexture, GameCore.GetAmbientColor(location), 0f, 90, 90, location, normal, Acceleration, 4f, 0.77f, 10f, 4000f, 1000f, 1000f, 0.082f, 0.063f, 5000f, true);
        }
    }
