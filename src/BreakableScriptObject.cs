/*
 * Three breakable props differ in what they do when hit or broken. BreakableCrate and
 * BreakableLargeBox store the type of the latest damage in Server_TakeDamage. Their Break
 * overrides read it on the server to decide whether to spawn a pickup where the object broke, and
 * then hand off to the base break. MegaCrate reacts to physics contacts on the server. Heavy hits
 * on vehicles deal crushing damage. Hits that touch no actor play a throttled impact sound, which
 * the server also sends to clients as a tick message carrying the force.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using ScriptingSystem;


[Browsable(true)]
class BreakableCrate : BreakableObject
{
       public BreakableCrate(MWorld world) : base(world) { }
       /// <summary>
       /// Stores the cause before forwarding, so a later Break sees the type of the most recent
       /// hit.
       /// </summary>
       public override void Server_TakeDamage(DamageType damageType, int DamageAmount, MActor Attacker, MVector impactPoint, MVector momentumImpact, float KillMomentumAmount)
       {
              m_DamageType = damageType;
              base.Server_TakeDamage(damageType, DamageAmount, Attacker, impactPoint, momentumImpact, KillMomentumAmount);
       }


       protected override void Break(float normalForceMagnitude)
       {
              // Pickups spawn only on the server, but base.Break still runs everywhere.
              if (MyWorld.IsServer)
              {
                     if (m_DamageType == DamageType.BULLET ||
                            m_DamageType == DamageType.HIT_BY_VEHICLE)
                     {
                            // Ammo spawns when Next(10) returns 0 to 3.
                            if ( MHelpers.random.Next(10) < 4)
                            {
                                   PickupAmmoEx ammo=new PickupAmmoEx(MyWorld);
                                   // Copy writes the crate's location and rotation into the new
                                   // pickup.
                                   Location.Copy(ammo.Location);
                                   this.Rotation.Copy(ammo.Rotation);
                            }
                     }
              }
              base.Break(normalForceMagnitude);
       }
}

[Browsable(true)]
class MegaCrate : BreakableObject
{
       /// <summary>
       /// PlayImpactSound writes this id ahead of the force, and Client_HandleTickMessage matches
       /// it, so both sides must agree on it.
       /// </summary>
       protected internal const byte MSGID_MEGACRATE_IMPACTSOUND = 90;
       public static string ClassName = "MegaCrate";
       private static bool HasCached=false;
       private static MSound[] CollisionSounds = { 
                     MPrecacher.PrecacheSound(ClassName, "impacts_large1.wav", false), 
                     MPrecacher.PrecacheSound(ClassName, "impacts_large2.wav", false),  
                     MPrecacher.PrecacheSound(ClassName, "impacts_large3.wav", false),  
                     MPrecacher.PrecacheSound(ClassName, "impacts_large4.wav", false),  
                     MPrecacher.PrecacheSound(ClassName, "impacts_large5.wav", false),  
                     MPrecacher.PrecacheSound(ClassName, "impacts_large6.wav", false),  
                     MPrecacher.PrecacheSound(ClassName, "impacts_large7.wav", false)};
       
       /// <summary>
       /// HasCached stops repeat calls once MPrecacher.Precache has returned true.
       /// </summary>
       public static void Precache()
       {
              if (!HasCached)
                     HasCached=MPrecacher.Precache(ClassName, HasCached);
       }

       /// <summary>
       /// Impact sounds that come closer than this to the last one, measured by MHelpers.Seconds,
       /// are dropped.
       /// </summary>
       float m_fImpactDelay = 0.25f;
       float m_fLastImpactTime=0;

       public MegaCrate(MWorld world) : base(world) { }

       public override void ActivatePhysics()
       {
              base.ActivatePhysics();

              if (MyWorld.IsServer)
              {
                     if (rigidBody != null && rigidBody.rigidBody != null && rigidBody.rigidBody.IsValid())
                     {
                            rigidBody.rigidBody.Group = 5;
                     }
              }
       }


       public override void RigidBodyContact(MCollisionInfo info)
       {
              if (!MyWorld.IsServer)
                     return;

              // Force is mass times speed. Mass 1000 at speed 20 gives 20000, which is over the
              // 15000 vehicle threshold, and deals 20000/35 = 571 damage after the int cast.
              float impactForceMagnitude = rigidBody.rigidBody.Mass * Velocity.Length();
              //deal damage to vehicles, make him car-go
              if (info.touched is Vehicle && impactForceMagnitude > 15000)
              {
                     // The last holder is blamed only if m_LastHeldTime is at most 4 seconds old;
                     // otherwise the damage has no attacker.
                     MNetworkActor attacker = MNetworkActor.FindFromID((ushort)m_LastHeldActorID);
                     if (MHelpers.Seconds - m_LastHeldTime > 4)
                            attacker=null;


                     ((Vehicle)info.touched).Server_TakeDamage(DamageType.CRUSHED_BY_OBJECT, (int)(impactForceMagnitude / 35), attacker, Location, Velocity, 300);
              }
              // Contacts that touch no actor at a speed above 3 pass speed × 800 as the force, so
              // speed 5 gives 4000.
              if (info.touched == null && Velocity.Length() > 3)
              {
                     PlayImpactSound(Velocity.Length() * 800);
              }
       }
       protected override void PlayImpactSound(float impactForceMagnitude)
       {
              if (MHelpers.Seconds - m_fLastImpactTime > m_fImpactDelay)
              {
                     // The server queues the force behind the message id so clients replay the
                     // call, and it also plays the sound itself. The throttle applies on each side
                     // separately.
                     if (MyWorld.IsServer)
                     {
                            WriteMessageType(MSGID_MEGACRATE_IMPACTSOUND);
                            WriteFloat(impactForceMagnitude);
                     }

                     // Forces of 9000 or more play at full volume, 2500 or less at 0.4, and others
                     // at force/9000, so 4000 gives about 0.44.
                     float volume = .25f;
                     if (impactForceMagnitude >= 9000)
                            volume = 1.0f;
                     else if (impactForceMagnitude <= 2500)
                            volume = .4f;
                     else
                            volume = impactForceMagnitude / 9000;

                     int index = MHelpers.random.Next(CollisionSounds.Length);
                     CollisionSounds[index].Play(Location, Velocity, 1200, MSoundFlags.NONE, volume);

                     m_fLastImpactTime = MHelpers.Seconds;
              }
       }
       public override void Client_HandleTickMessage(byte message, MReadPacketBuffer packetBuffer)
       {
              // The force is read right after the id, in the order PlayImpactSound writes it;
              // other ids go to the base.
              switch (message)
              {
                     case MSGID_MEGACRATE_IMPACTSOUND:
                            PlayImpactSound(ReadFloat(packetBuffer));
                            break;
                     default:
                            base.Client_HandleTickMessage(message, packetBuffer);
                            break;
              }

       }
}


[Browsable(true)]
class BreakableLargeBox : BreakableObject
{
       public BreakableLargeBox(MWorld world) : base(world) { }
       public override void Server_TakeDamage(DamageType damageType, int DamageAmount, MActor Attacker, MVector impactPoint, MVector momentumImpact, float KillMomentumAmount)
       {

              m_DamageType = damageType;
              base.Server_TakeDamage(damageType, DamageAmount, Attacker, impactPoint, momentumImpact, KillMomentumAmount);
       }


       protected override void Break(float normalForceMagnitude)
       {
              if (MyWorld.IsServer)
              {
                     // Unlike BreakableCrate, crushing by an object also allows a drop.
                     if (m_DamageType == DamageType.BULLET ||
                            m_DamageType == DamageType.HIT_BY_VEHICLE ||
                            m_DamageType== DamageType.CRUSHED_BY_OBJECT)
                     {
                            // A drop needs Next(6) to return exactly 1.
                            if ( MHelpers.random.Next(6) == 1)
                            {

                                   PickupInfinitePsiPower ammo=new PickupInfinitePsiPower(MyWorld);

                                   Location.Copy(ammo.Location);
                                   
                                   // The pickup gets a π/2 rotation from SetRotations combined
                                   // with the box's own rotation.
                                   MMatrix m=new MMatrix();
                                   m.SetRotations((float)Math.PI/2, 0,0);

                                   m=m*Rotation;
                                   m.Copy(ammo.Rotation);
                            }
                     }
              }
              base.Break(normalForceMagnitude);
       }
}
