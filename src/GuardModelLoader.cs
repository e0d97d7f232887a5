/*
 * Loads the guard character's ragdoll actors and animation clips once, then gives each player the
 * resulting animation indices and its own cloned actor. Precache splits the skeleton into two
 * frame-name sets: a lower half (both thigh subtrees, the pelvis and the root) and an upper half
 * (the spine subtree minus anything already in the lower half). It loads each clip onto the base
 * model against one of those sets or the whole skeleton, then hands the base model to the two team
 * models through CloneAnimations. SetupPlayer calls Precache first, copies every stored index onto
 * the player, picks the base or a team template by game mode and team, and configures the clone's
 * model, bounding box, gore and bone references. All state is static and shared by every player;
 * the index fields that have an initializer hold -1 until Precache assigns them.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using ScriptingSystem;
using CellFactor;

/// <summary>
/// Every member is static, so there is one set of templates and indices for the whole program,
/// filled on the first Precache call and read by every later SetupPlayer call.
/// </summary>
public class GuardModelLoader
{
    /// <summary>
    /// Template actor resolved from StaticRigidActorPointer; its model receives every LoadAnimation
    /// call in Precache and is the model that clones outside team games are pointed at.
    /// </summary>
    public static RigidActorAnimated StaticRigidActor;
    /// <summary>
    /// Template for team 1, resolved from StaticRigidActorPointer1; its model gets the base model's
    /// animations through CloneAnimations rather than loading its own.
    /// </summary>
    public static RigidActorAnimated StaticRigidActor1;
    /// <summary>
    /// Template for team 2 and for any team value other than 1 in a team game; it is set up the
    /// same way as the team 1 template.
    /// </summary>
    public static RigidActorAnimated StaticRigidActor2;

    /// <summary>
    /// These crouch indices have no initializer, so before Precache runs they read 0, not the -1
    /// that the index fields further down start with.
    /// </summary>
    public static int StaticAnimCrouchIdle;
    public static int StaticAnimCrouchForward;
    public static int StaticAnimCrouchBackward;
    public static int StaticAnimCrouchLeft;
    public static int StaticAnimCrouchRight;
    public static int StaticAnimCrouchIdleUpper;
    public static int StaticAnimCrouchForwardUpper;
    public static int StaticAnimCrouchBackwardUpper;
    public static int StaticAnimCrouchLeftUpper;
    public static int StaticAnimCrouchRightUpper;

    /// <summary>
    /// Builds the upper and lower frame sets, loads every clip onto the base template's model, and
    /// stores each returned index in a static field. It then prepares the two team templates from
    /// that model. The method is idempotent: only the first call does any work.
    /// </summary>
    public static void Precache()
    {
        // Guard that makes every call after the first return at once; SetupPlayer relies on this
        // to call Precache for each player without reloading.
        if (!initStatics)
        {
            // The flag is set before any loading, so a call that throws partway leaves it set, and
            // later calls do not retry; the indices not yet reached keep their initial values.
            initStatics = true;

            // HasCached is passed in and replaced by the result, so the precacher sees the value
            // from any previous call for this class name.
            HasCached = MPrecacher.Precache(ClassName, HasCached);
            // The pointer comes from the static initializer in the PRECACHE region, which has
            // already run because this is a static method of the same class; the cast assumes the
            // pointed-to actor is a RigidActorAnimated.
            StaticRigidActor = (RigidActorAnimated)MActor.GetFromPointer(StaticRigidActorPointer);
            // The same GhostObject, CreateFramesList and StopPhysicsControl sequence is applied to
            // each of the three templates.
            StaticRigidActor.GhostObject = true;
            StaticRigidActor.CreateFramesList();
            StaticRigidActor.StopPhysicsControl();
            MModel tempModel = StaticRigidActor.MyModel;
            // The animation limit is raised before the first LoadAnimation call. The team models
            // get the same limit before CloneAnimations.
            StaticRigidActor.MyModel.MaxNumAnimations = 100;

            // These locals hide the static lists of the same names declared at the end of the
            // class, so the sets built and passed to LoadAnimation in this method are these local
            // ones.
            System.Collections.ArrayList UpperBodyFrameNames = new System.Collections.ArrayList();
            System.Collections.ArrayList LowerBodyFrameNames = new System.Collections.ArrayList();

            //get the hip and all its child frames
            ArrayList temp = tempModel.GetModelFrame("Bip01_L_Thigh").EnumerateFrames();
            // Collects the name of every frame returned for the left thigh into the lower set.
            foreach (MModelFrame frame in temp)
            {
                LowerBodyFrameNames.Add(frame.Name);
            }
            // Same for the right thigh; duplicates are not filtered here, so a name returned by
            // both thighs would appear twice in the lower set.
            foreach (MModelFrame frame in tempModel.GetModelFrame("Bip01_R_Thigh").EnumerateFrames())
            {
                LowerBodyFrameNames.Add(frame.Name);
            }
            //include the pelvis! This is crucial!
            LowerBodyFrameNames.Add("Bip01_Pelvis");

            //for the torso
            temp = tempModel.GetModelFrame("Bip01_Spine").EnumerateFrames();
            // Each spine frame is checked by a linear search of the lower set and added to the
            // upper set only if absent. For example, if the spine enumeration also returned
            // Bip01_Pelvis, it would stay only in the lower set, because the pelvis was added just
            // before this loop.
            foreach (MModelFrame frame in temp)
            {
                bool exists = false;
                foreach (string s in LowerBodyFrameNames)
                {
                    if (s == frame.Name)
                    {
                        exists = true;
                        break;
                    }
                }
                // The result is that no name is in both sets, except that Bip01 is added to the
                // lower set after this check runs.
                if (!exists)
                {
                    UpperBodyFrameNames.Add(frame.Name);
                }
            }
            ////now add the root frame to the lower frame names
            LowerBodyFrameNames.Add("Bip01");

            //////now we have the frame names to build our animations on!
            StaticAnimIdle = tempModel.LoadAnimation("gc_stand.X", true, LowerBodyFrameNames,true);
            // Stand and movement files are loaded here against the lower set. Most of the same
            // files are loaded again further down against the upper set, so one file yields two
            // separate indices, one per half of the skeleton.
            StaticAnimIdleSniper = tempModel.LoadAnimation("gc_r5styxzoomidle.X", true, LowerBodyFrameNames, true);
            StaticAnimRunForward = tempModel.LoadAnimation("gc_jogforward.x", true, LowerBodyFrameNames, true);
            StaticAnimRunBackward = tempModel.LoadAnimation("gc_jogbackward.X", true, LowerBodyFrameNames, true);
            StaticAnimStrafeLeft = tempModel.LoadAnimation("gc_jogleft.X", true, LowerBodyFrameNames, true);
            StaticAnimStrafeRight = tempModel.LoadAnimation("gc_jogright.X", true, LowerBodyFrameNames, true);
            StaticAnimFall = tempModel.LoadAnimation("gc_fall.x", true, LowerBodyFrameNames, true);
            StaticAnimBigFall = tempModel.LoadAnimation("gc_bigfall.x", true, LowerBodyFrameNames, true);
            StaticAnimRunFastForward = tempModel.LoadAnimation("gc_runforward.x", true, LowerBodyFrameNames, true);
            StaticAnimRunFastForwardShooting = tempModel.LoadAnimation("gc_runforward_shoot.X", true, LowerBodyFrameNames, true);
            // The three hurt clips fill slots 0 to 2 of the three-element arrays, using only the
            // upper set; no lower-set index is loaded for them.
            StaticAnimHurt[0] = tempModel.LoadAnimation("gc_hurt1.X", false, UpperBodyFrameNames, true);
            StaticAnimHurt[1] = tempModel.LoadAnimation("gc_hurt2.X", false, UpperBodyFrameNames, true);
            StaticAnimHurt[2] = tempModel.LoadAnimation("gc_hurt3.X", false, UpperBodyFrameNames, true);
            StaticAnimPsyPowerHurt[0] = tempModel.LoadAnimation("gc_psypower_hurt1.X", false, UpperBodyFrameNames, true);
            StaticAnimPsyPowerHurt[1] = tempModel.LoadAnimation("gc_psypower_hurt2.X", false, UpperBodyFrameNames, true);
            StaticAnimPsyPowerHurt[2] = tempModel.LoadAnimation("gc_psypower_hurt3.X", false, UpperBodyFrameNames, true);

            // Upper-set counterparts of the lower-set clips above, using the same file names;
            // SetupPlayer stores them in the player's matching Upper fields.
            StaticAnimIdleUpper = tempModel.LoadAnimation("gc_stand.X", true, UpperBodyFrameNames, true);
            StaticAnimIdleSniperUpper = tempModel.LoadAnimation("gc_r5styxzoomidle.X", true, UpperBodyFrameNames, true);
            StaticAnimRunForwardUpper = tempModel.LoadAnimation("gc_jogforward.x", true, UpperBodyFrameNames, true);
            StaticAnimRunBackwardUpper = tempModel.LoadAnimation("gc_jogbackward.X", true, UpperBodyFrameNames, true);
            StaticAnimStrafeLeftUpper = tempModel.LoadAnimation("gc_jogleft.X", true, UpperBodyFrameNames, true);
            StaticAnimStrafeRightUpper = tempModel.LoadAnimation("gc_jogright.X", true, UpperBodyFrameNames, true);
            StaticAnimBigFallUpper = tempModel.LoadAnimation("gc_bigfall.x", true, UpperBodyFrameNames, true);

            // Fly clips follow the same pattern: five files loaded once for the lower set and
            // again for the upper set.
            StaticAnimFlyIdle = tempModel.LoadAnimation("gc_fly_stand.X", true, LowerBodyFrameNames, true);
            StaticAnimFlyForward = tempModel.LoadAnimation("gc_fly_forward.X", true, LowerBodyFrameNames, true);
            StaticAnimFlyBackward = tempModel.LoadAnimation("gc_fly_backward.X", true, LowerBodyFrameNames, true);
            StaticAnimFlyLeft = tempModel.LoadAnimation("gc_fly_left.X", true, LowerBodyFrameNames, true);
            StaticAnimFlyRight = tempModel.LoadAnimation("gc_fly_right.X", true, LowerBodyFrameNames, true);
            StaticAnimFlyIdleUpper = tempModel.LoadAnimation("gc_fly_stand.X", true, UpperBodyFrameNames, true);
            StaticAnimFlyForwardUpper = tempModel.LoadAnimation("gc_fly_forward.X", true, UpperBodyFrameNames, true);
            StaticAnimFlyBackwardUpper = tempModel.LoadAnimation("gc_fly_backward.X", true, UpperBodyFrameNames, true);
            StaticAnimFlyLeftUpper = tempModel.LoadAnimation("gc_fly_left.X", true, UpperBodyFrameNames, true);
            StaticAnimFlyRightUpper = tempModel.LoadAnimation("gc_fly_right.X", true, UpperBodyFrameNames, true);

            // Flag clips are loaded only against the upper set; none of these files gets a
            // lower-set index.
            StaticAnimFlagIdle = tempModel.LoadAnimation("gc_flag_stand.X", true, UpperBodyFrameNames, true);
            StaticAnimFlagForward = tempModel.LoadAnimation("gc_flag_jogforward.X", true, UpperBodyFrameNames, true);
            StaticAnimFlagBackward = tempModel.LoadAnimation("gc_flag_jogbackwards.X", true, UpperBodyFrameNames, true);
            StaticAnimFlagLeft = tempModel.LoadAnimation("gc_flag_jogfleft.X", true, UpperBodyFrameNames, true);
            StaticAnimFlagRight = tempModel.LoadAnimation("gc_flag_jogright.X", true, UpperBodyFrameNames, true);
            StaticAnimFlagRunForward = tempModel.LoadAnimation("gc_flag_runforward.X", true, UpperBodyFrameNames, true);
            // StaticAnimFlagAttack has one slot, so only index 0 is filled.
            StaticAnimFlagAttack[0] = tempModel.LoadAnimation("gc_flag_attack2.X", false, UpperBodyFrameNames, true); 

            // Weapon actions (fire, sniper fire, reload, grenade, melee) use only the upper set,
            // like the hurt clips.
            StaticAnimShoot = tempModel.LoadAnimation("gc_r5styxprimaryfire.X", false, UpperBodyFrameNames, true);
            StaticAnimShootSniper = tempModel.LoadAnimation("gc_r5styxzoomfire.x", false, UpperBodyFrameNames, true);
            StaticAnimReload = tempModel.LoadAnimation("gc_r5styxprimaryreload.x", false, UpperBodyFrameNames, true);
            StaticAnimThrowGrenade = tempModel.LoadAnimation("gc_throwgrenade.x", false, UpperBodyFrameNames, true);
            StaticAnimPistolWhip = tempModel.LoadAnimation("gc_r5styxmelee.x", false, UpperBodyFrameNames, true);

            // This three-argument overload takes no frame list, unlike the split loads above.
            // StaticAnimJump and StaticAnimJumpPsyReady load the same file and receive separate
            // indices.
            StaticAnimJump = tempModel.LoadAnimation("gc_jump.x", false, true);
            StaticAnimFlagJump = tempModel.LoadAnimation("gc_flag_jump.X", false, true);
            StaticAnimJumpPsyReady = tempModel.LoadAnimation("gc_jump.x", false, true);

            // The passenger pose is split into lower and upper indices, while the gunner and
            // driver poses below use the overload with no frame list.
            StaticAnimIdlePassengerLower = tempModel.LoadAnimation("gc_buggy_passengerpose.X", true, LowerBodyFrameNames, true);
            StaticAnimIdlePassengerUpper = tempModel.LoadAnimation("gc_buggy_passengerpose.X", true, UpperBodyFrameNames, true);
            StaticAnimIdleGunner = tempModel.LoadAnimation("gc_buggy_gunnerpose.X", true, true);
            StaticAnimIdleDriver = tempModel.LoadAnimation("gc_buggy_drivepose.X", true, true);
            
            // Crouch clips follow the lower/upper split, five files each loaded twice, filling the
            // fields that have no initializer.
            StaticAnimCrouchIdle = tempModel.LoadAnimation("gc_duckstand.X", true, LowerBodyFrameNames, true);
            StaticAnimCrouchForward = tempModel.LoadAnimation("gc_duckforward.X", true, LowerBodyFrameNames, true);
            StaticAnimCrouchBackward = tempModel.LoadAnimation("gc_duckbackward.X", true, LowerBodyFrameNames, true);
            StaticAnimCrouchLeft = tempModel.LoadAnimation("gc_duckleft.X", true, LowerBodyFrameNames, true);
            StaticAnimCrouchRight = tempModel.LoadAnimation("gc_duckright.X", true, LowerBodyFrameNames, true);
            StaticAnimCrouchIdleUpper = tempModel.LoadAnimation("gc_duckstand.X", true, UpperBodyFrameNames, true);
            StaticAnimCrouchForwardUpper = tempModel.LoadAnimation("gc_duckforward.X", true, UpperBodyFrameNames, true);
            StaticAnimCrouchBackwardUpper = tempModel.LoadAnimation("gc_duckbackward.X", true, UpperBodyFrameNames, true);
            StaticAnimCrouchLeftUpper = tempModel.LoadAnimation("gc_duckleft.X", true, UpperBodyFrameNames, true);
            StaticAnimCrouchRightUpper = tempModel.LoadAnimation("gc_duckright.X", true, UpperBodyFrameNames, true);

            // Flag crouch clips, like the other flag clips, get only an upper-set index.
            StaticAnimFlagCrouchIdle = tempModel.LoadAnimation("gc_flag_duckstand.X", true, UpperBodyFrameNames, true);
            StaticAnimFlagCrouchForward = tempModel.LoadAnimation("gc_flag_duckforward.X", true, UpperBodyFrameNames, true);
            StaticAnimFlagCrouchBackward = tempModel.LoadAnimation("gc_flag_duckbackward.X", true, UpperBodyFrameNames, true);
            StaticAnimFlagCrouchLeft = tempModel.LoadAnimation("gc_flag_duckleft.X", true, UpperBodyFrameNames, true);
            StaticAnimFlagCrouchRight = tempModel.LoadAnimation("gc_flag_duckright.X", true, UpperBodyFrameNames, true);

            // Boarding, unboarding, vehicle hurt and turret fire clips all use the overload with
            // no frame list.
            StaticAnimBoardDriver = tempModel.LoadAnimation("gc_buggy_driverboarding.x", false, true);
            StaticAnimUnboardDriver = tempModel.LoadAnimation("gc_buggy_driverunboarding.x", false, true);
            StaticAnimBoardPassenger = tempModel.LoadAnimation("gc_buggy_passengerboarding.x", false, true);
            StaticAnimUnboardPassenger = tempModel.LoadAnimation("gc_buggy_passengerunboarding.x", false, true);
            StaticAnimBoardGunner = tempModel.LoadAnimation("gc_buggy_gunnerboarding.x", false, true);
            StaticAnimUnboardGunner = tempModel.LoadAnimation("gc_buggy_gunnerunboarding.x", false, true);
            StaticAnimHurtDriver = tempModel.LoadAnimation("gc_buggy_drivepose_hurt.X", false, true);
            StaticAnimHurtTurretGunner = tempModel.LoadAnimation("gc_buggy_gunnerpose_hurt.X", false, true);
            StaticAnimTurretGunnerFire = tempModel.LoadAnimation("gc_buggy_gunnerpose_fire.X", false, true);

            // Weapon switch, R5 secondary fire and reload, and the psi power clips below use only
            // the upper set.
            StaticAnimSwitchWeapon = tempModel.LoadAnimation("gc_switchweapon.X", false, UpperBodyFrameNames, true);

            StaticAnimR5SecondaryShoot = tempModel.LoadAnimation("gc_r5styxsecondaryfire.X", false, UpperBodyFrameNames, true);
            StaticAnimR5SecondaryReload = tempModel.LoadAnimation("gc_r5styxsecondaryreload.X", false, UpperBodyFrameNames, true);

            //psi Power
            StaticAnimPsyPowerAttract = tempModel.LoadAnimation("gc_r5styx_psypower_attract.X", true, UpperBodyFrameNames, true);
            StaticAnimPsyPowerAttractFire = tempModel.LoadAnimation("gc_r5styx_psypower_attract_fire.X", false, UpperBodyFrameNames, true);
            StaticAnimPsyPowerReady = tempModel.LoadAnimation("gc_r5styx_psypower_psyready.X", true, UpperBodyFrameNames, true);
            StaticAnimPsyPowerReadyFire = tempModel.LoadAnimation("gc_r5styx_psypower_psyready_fire.X", false, UpperBodyFrameNames, true);
            StaticAnimPsyPowerPush = tempModel.LoadAnimation("gc_r5styx_psypower_push.X", true, UpperBodyFrameNames, true);
            StaticAnimPsyPowerPushFire = tempModel.LoadAnimation("gc_r5styx_psypower_push_fire.X", false, UpperBodyFrameNames, true);
            StaticAnimPsyPowerHyperCharge = tempModel.LoadAnimation("gc_r5styx_psypower_charge.X", true, UpperBodyFrameNames, true);
            StaticAnimPsyPowerHyperChargeFire = tempModel.LoadAnimation("gc_r5styx_psypower_charge_fire.X", false, UpperBodyFrameNames, true);
            StaticAnimPsyPowerUp = tempModel.LoadAnimation("gc_psipowerup.x", false, UpperBodyFrameNames, true);

            // ArmsFrameNames is the static list, not a local. These two adds run only once because
            // of the initStatics guard, so the aim clips are built on exactly these two frames.
            ArmsFrameNames.Add("Bip01_Head");
            ArmsFrameNames.Add("Bip01_Spine1");
            // Aim up and aim down use only the head and Spine1 frames, a far narrower set than the
            // upper half.
            StaticAnimAimUp = tempModel.LoadAnimation("gc_aimup.X", true, ArmsFrameNames, true);
            StaticAnimAimDown = tempModel.LoadAnimation("gc_aimdown.X", true, ArmsFrameNames, true);

            //dh anims
            StaticAnimBoardDHDriverR = tempModel.LoadAnimation("gc_hawker_driver_board_right.X", false, true);
            // The DH boarding and unboarding clips use the overload with no frame list.
            StaticAnimBoardDHDriverL = tempModel.LoadAnimation("gc_hawker_driver_board_left.X", false, true);
            StaticAnimBoardDHGunnerR = tempModel.LoadAnimation("gc_hawker_gunner_board_right.X", false, true);
            StaticAnimBoardDHGunnerL = tempModel.LoadAnimation("gc_hawker_gunner_board_left.X", false, true);
            StaticAnimUNBoardDHDriver = tempModel.LoadAnimation("gc_hawker_driver_unboard_right.X", false, true);
            StaticAnimUNBoardDHGunner = tempModel.LoadAnimation("gc_hawker_gunner_unboard_left.X", false, true);

            StaticAnimThrowProxMine = tempModel.LoadAnimation("gc_throwproximitymine.X", false, UpperBodyFrameNames, true);


            /// for Team1
            StaticRigidActor1 = (RigidActorAnimated)MActor.GetFromPointer(StaticRigidActorPointer1);
            // Team 1 template setup repeats the base sequence but loads no clips of its own.
            StaticRigidActor1.GhostObject = true;
            StaticRigidActor1.CreateFramesList();
            StaticRigidActor1.StopPhysicsControl();
            // The animation limit is set before CloneAnimations, matching the order used on the
            // base model.
            StaticRigidActor1.MyModel.MaxNumAnimations = 100;
            // CloneAnimations receives tempModel only after every LoadAnimation call above has
            // run. The indices SetupPlayer hands out were returned by the base model's loads,
            // whichever template a player is cloned from.
            StaticRigidActor1.MyModel.CloneAnimations(tempModel);

            /// for Team2
            StaticRigidActor2 = (RigidActorAnimated)MActor.GetFromPointer(StaticRigidActorPointer2);
            StaticRigidActor2.GhostObject = true;
            StaticRigidActor2.CreateFramesList();
            StaticRigidActor2.StopPhysicsControl();
            StaticRigidActor2.MyModel.MaxNumAnimations = 100;
            // Same as the team 1 step, for the team 2 template.
            StaticRigidActor2.MyModel.CloneAnimations(tempModel);
        }
    }

    /// <summary>
    /// These lookups return the frame with a fixed name from whatever model is passed in;
    /// SetupPlayer uses the head, spine and neck ones to build the gore entry for each player.
    /// </summary>
    public static MModelFrame GetSpinBone(MModel model)
    {
        return model.GetModelFrame("Bip01_Spine");
    }

    public static MModelFrame GetHeadBone(MModel model)
    {
        return model.GetModelFrame("Bip01_Head");
    }

    public static MModelFrame GetNeckBone(MModel model)
    {
        return model.GetModelFrame("Bip01_Neck");
    }

    public static MModelFrame GetGunBone(MModel model)
    {
        return model.GetModelFrame("gun_bone");
    }

    /// <summary>
    /// Call this once the player is created to add the model and animations
    /// </summary>
    public static void SetupPlayer(PlayerBase player, int team)
    {
        // check if we have precached once yet, or else precache
        Precache();


        //set all our animations
        player.AnimIdle = StaticAnimIdle;
        // Every index is copied by value from the shared statics, so a player's fields hold
        // whatever Precache stored, or the initial value if Precache never reached that load.
        player.AnimIdleSniper = StaticAnimIdleSniper;
        player.AnimRunForward = StaticAnimRunForward;
        player.AnimRunBackward = StaticAnimRunBackward;
        player.AnimStrafeLeft = StaticAnimStrafeLeft;
        player.AnimStrafeRight = StaticAnimStrafeRight;
        player.AnimFall = StaticAnimFall;
        player.AnimRunFastForward = StaticAnimRunFastForward;
        player.AnimRunFastForwardShooting = StaticAnimRunFastForwardShooting;

        player.AnimFlyIdle = StaticAnimFlyIdle;
        player.AnimFlyForward = StaticAnimFlyForward;
        player.AnimFlyBackward = StaticAnimFlyBackward;
        player.AnimFlyLeft = StaticAnimFlyLeft;
        player.AnimFlyRight = StaticAnimFlyRight;
        player.AnimFlyIdleUpper = StaticAnimFlyIdleUpper;
        player.AnimFlyForwardUpper = StaticAnimFlyForwardUpper;
        player.AnimFlyBackwardUpper = StaticAnimFlyBackwardUpper;
        player.AnimFlyLeftUpper = StaticAnimFlyLeftUpper;
        player.AnimFlyRightUpper = StaticAnimFlyRightUpper;

        player.AnimIdleUpper = StaticAnimIdleUpper;
        player.AnimIdleSniperUpper = StaticAnimIdleSniperUpper;
        player.AnimRunForwardUpper = StaticAnimRunForwardUpper;
        player.AnimRunBackwardUpper = StaticAnimRunBackwardUpper;
        player.AnimStrafeLeftUpper = StaticAnimStrafeLeftUpper;
        player.AnimStrafeRightUpper = StaticAnimStrafeRightUpper;
        player.AnimIdlePassengerLower = StaticAnimIdlePassengerLower;
        player.AnimIdlePassengerUpper = StaticAnimIdlePassengerUpper;
        player.AnimIdleGunner = StaticAnimIdleGunner;
        player.AnimIdleDriver = StaticAnimIdleDriver;
        player.AnimBigFall = StaticAnimBigFall;
        player.AnimBigFallUpper = StaticAnimBigFallUpper;
        player.AnimJump = StaticAnimJump;
        player.AnimJumpPsyReady = StaticAnimJumpPsyReady;
        player.AnimShoot = StaticAnimShoot;
        player.AnimShootSniper = StaticAnimShootSniper;

        // Hurt indices are copied slot by slot into the arrays the player already holds, so each
        // player keeps its own arrays.
        player.AnimHurt[0] = StaticAnimHurt[0];
        player.AnimHurt[1] = StaticAnimHurt[1];
        player.AnimHurt[2] = StaticAnimHurt[2];

        player.AnimPsyPowerHurt[0] = StaticAnimPsyPowerHurt[0];
        player.AnimPsyPowerHurt[1] = StaticAnimPsyPowerHurt[1];
        player.AnimPsyPowerHurt[2] = StaticAnimPsyPowerHurt[2];

        player.AnimReload = StaticAnimReload;
        player.AnimThrowGrenade = StaticAnimThrowGrenade;
        player.AnimPistolWhip = StaticAnimPistolWhip;

        player.AnimBoardDriver = StaticAnimBoardDriver;
        player.AnimUnboardDriver = StaticAnimUnboardDriver;
        player.AnimBoardPassenger = StaticAnimBoardPassenger;
        player.AnimUnboardPassenger = StaticAnimUnboardPassenger;
        player.AnimBoardGunner = StaticAnimBoardGunner;
        player.AnimUnboardGunner = StaticAnimUnboardGunner;
        player.AnimHurtDriver = StaticAnimHurtDriver;
        player.AnimHurtTurretGunner = StaticAnimHurtTurretGunner;
        player.AnimTurretGunnerFire = StaticAnimTurretGunnerFire;
        player.AnimSwitchWeapon = StaticAnimSwitchWeapon;

        player.AnimCrouchIdle = StaticAnimCrouchIdle;
        player.AnimCrouchForward = StaticAnimCrouchForward;
        player.AnimCrouchBackward = StaticAnimCrouchBackward;
        player.AnimCrouchLeft = StaticAnimCrouchLeft;
        player.AnimCrouchRight = StaticAnimCrouchRight;
        player.AnimCrouchIdleUpper = StaticAnimCrouchIdleUpper;
        player.AnimCrouchForwardUpper = StaticAnimCrouchForwardUpper;
        player.AnimCrouchBackwardUpper = StaticAnimCrouchBackwardUpper;
        player.AnimCrouchLeftUpper = StaticAnimCrouchLeftUpper;
        player.AnimCrouchRightUpper = StaticAnimCrouchRightUpper;

        player.AnimR5SecondaryShoot = StaticAnimR5SecondaryShoot;
        player.AnimR5SecondaryReload = StaticAnimR5SecondaryReload;

        //psi Power
        player.AnimPsyPowerAttract = StaticAnimPsyPowerAttract;
        player.AnimPsyPowerAttractFire = StaticAnimPsyPowerAttractFire;
        player.AnimPsyPowerReady = StaticAnimPsyPowerReady;
        player.AnimPsyPowerReadyFire = StaticAnimPsyPowerReadyFire;
        player.AnimPsyPowerPush = StaticAnimPsyPowerPush;
        player.AnimPsyPowerPushFire = StaticAnimPsyPowerPushFire;
        player.AnimPsyPowerHyperCharge = StaticAnimPsyPowerHyperCharge;
        player.AnimPsyPowerHyperChargeFire = StaticAnimPsyPowerHyperChargeFire;
        player.AnimPsyPowerUp = StaticAnimPsyPowerUp;

        player.AnimAimUp = StaticAnimAimUp;
        player.AnimAimDown = StaticAnimAimDown;

        player.AnimBoardDHDriverR = StaticAnimBoardDHDriverR;
        player.AnimBoardDHDriverL = StaticAnimBoardDHDriverL;
        player.AnimBoardDHGunnerR = StaticAnimBoardDHGunnerR;
        player.AnimBoardDHGunnerL = StaticAnimBoardDHGunnerL;
        player.AnimUnboardDHDriver = StaticAnimUNBoardDHDriver;
        player.AnimUnBoardDHGunner = StaticAnimUNBoardDHGunner;

        player.AnimThrowProxMine = StaticAnimThrowProxMine;
        player.AnimFlagIdle = StaticAnimFlagIdle;
        player.AnimFlagForward = StaticAnimFlagForward;
        player.AnimFlagBackward = StaticAnimFlagBackward;
        player.AnimFlagRight = StaticAnimFlagRight;
        player.AnimFlagLeft = StaticAnimFlagLeft;
        player.AnimFlagRunForward = StaticAnimFlagRunForward;
        // Here the array reference itself is assigned, not its contents, so every player set up
        // here shares the one StaticAnimFlagAttack array; a write through any player's field is
        // seen by all.
        player.AnimFlagAttack = StaticAnimFlagAttack;
        player.AnimFlagJump = StaticAnimFlagJump;

        player.AnimFlagCrouchIdle = StaticAnimFlagCrouchIdle;
        player.AnimFlagCrouchForward = StaticAnimFlagCrouchForward;
        player.AnimFlagCrouchBackward = StaticAnimFlagCrouchBackward;
        player.AnimFlagCrouchLeft = StaticAnimFlagCrouchLeft;
        player.AnimFlagCrouchRight = StaticAnimFlagCrouchRight;

        //clone the set model
        if (!GameState.Instance.IsTeamGame())
        {
            // Outside team games every player is cloned from the base template, whatever team
            // value was passed.
            player.MyRigidActor = (RigidActorAnimated)MActor.CloneFromPointer(player.MyWorld, StaticRigidActorPointer);

            // hack to fix the technical issue
            player.MyRigidActor.StaticModelToUse = StaticRigidActor.MyModel;
        }
        else
        {
            // In a team game only team equal to 1 selects the team 1 template; any other value,
            // such as 0, 2 or 3, falls to the team 2 template.
            if (team == 1)
            {
                player.MyRigidActor = (RigidActorAnimated)MActor.CloneFromPointer(player.MyWorld, StaticRigidActorPointer1);
                // The clone is pointed at the model of the template it was cloned from, so team 1
                // clones reference the team 1 template's model.
                player.MyRigidActor.StaticModelToUse = StaticRigidActor1.MyModel;
            }
            else
            {
                player.MyRigidActor = (RigidActorAnimated)MActor.CloneFromPointer(player.MyWorld, StaticRigidActorPointer2);
                player.MyRigidActor.StaticModelToUse = StaticRigidActor2.MyModel;
            }
        }

        // The clone gets the same frame list and physics stop as the templates, before any of its
        // frames are looked up below.
        player.MyRigidActor.CreateFramesList();
        player.MyRigidActor.StopPhysicsControl();
        // The clone starts hidden, with automatic model transformation and model lighting updates
        // turned off.
        player.MyRigidActor.IsHidden = true;
        player.MyRigidActor.AutoUpdateModelTransformation = false;
        player.MyRigidActor.UpdateMyModelLighting = false;
        // Parent links the actor back to the player that owns it.
        player.MyRigidActor.Parent = player;
        // player.MyModel must be assigned here, before the bounding box, gore and bone lookups
        // below, because they all read it.
        player.MyModel = player.MyRigidActor.MyModel;
        //then set the bbox on it
        player.MyModel.SetUserBBox(VisibleBoxMin, VisibleBoxMax);
        // Root-frame-only culling and mesh-only box updates are enabled right after the fixed box
        // is set.
        player.MyModel.OnlyRootFrameCulling = true;
        player.MyModel.UpdateBBoxMeshOnly = true;

        // One gore entry per player, built from that player's own head, spine and neck frames plus
        // the shared neck model loaded in the static initializers.
        player.MyRigidActor.m_GoreList.Add(new Gore(GetHeadBone(player.MyModel), GetSpinBone(player.MyModel), GetNeckBone(player.MyModel), "BrainChunk", 0.4f,StaticNeckModel));
        // Hand frame and root physics actor are looked up by fixed names on the new clone, so a
        // model without these frame names would leave the fields with whatever those lookups
        // return.
        player.leftHandBone = player.MyModel.GetModelFrame("Bip01_L_Hand");
        player.BodyFrame = player.MyRigidActor.GetNxActorOfFrame("Bip01");
    }

    #region PRECACHE
    /// <summary>
    /// Static initializers run in textual order, so ClassName must stay above the three pointer
    /// fields and the neck model field that pass it to the precacher; moved below them, those calls
    /// would receive null.
    /// </summary>
    static String ClassName = "GuardModelLoader";
    /// <summary>
    /// Holds the flag that Precache passes to MPrecacher.Precache and replaces with its result.
    /// </summary>
    static bool HasCached = false;
    /// <summary>
    /// The three actor pointers are obtained while the type is initialized, before Precache runs,
    /// which then resolves them into the template actors.
    /// </summary>
    public static int StaticRigidActorPointer = MPrecacher.PrecacheActorPointer(ClassName, "GuardUnit_Ragdoll.reb");
    public static int StaticRigidActorPointer1 = MPrecacher.PrecacheActorPointer(ClassName, "GuardUnit_Ragdoll_T1.reb");
    public static int StaticRigidActorPointer2 = MPrecacher.PrecacheActorPointer(ClassName, "GuardUnit_Ragdoll_T2.reb");
    /// <summary>
    /// Shared neck model given to every player's gore entry.
    /// </summary>
    public static MModel StaticNeckModel = MPrecacher.PrecacheModel(ClassName, "Neck.reb", false);
    #endregion

    /// <summary>
    /// -1 marks an index that Precache has not yet assigned; these initializers run when the type
    /// is initialized, before the first Precache call.
    /// </summary>
    public static int StaticAnimIdle = -1;
    public static int StaticAnimIdleSniper = -1;
    public static int StaticAnimIdlePassengerLower = -1;
    public static int StaticAnimIdlePassengerUpper = -1; 
    public static int StaticAnimIdleGunner = -1;
    public static int StaticAnimIdleDriver = -1;

    public static int StaticAnimStrafeLeft = -1;
    public static int StaticAnimStrafeRight = -1;
    public static int StaticAnimRunForward = -1;
    public static int StaticAnimRunBackward = -1;
    public static int StaticAnimRunFastForwardShooting = -1;
    public static int StaticAnimFall = -1;

    public static int StaticAnimIdleUpper = -1;
    public static int StaticAnimIdleSniperUpper = -1;
    public static int StaticAnimStrafeLeftUpper = -1;
    public static int StaticAnimStrafeRightUpper = -1;
    public static int StaticAnimRunForwardUpper = -1;
    public static int StaticAnimRunBackwardUpper = -1;

    public static int StaticAnimFlyIdle = -1;
    public static int StaticAnimFlyForward = -1;
    public static int StaticAnimFlyBackward = -1;
    public static int StaticAnimFlyLeft = -1;
    public static int StaticAnimFlyRight = -1;
    public static int StaticAnimFlyIdleUpper = -1;
    public static int StaticAnimFlyForwardUpper = -1;
    public static int StaticAnimFlyBackwardUpper = -1;
    public static int StaticAnimFlyLeftUpper = -1;
    public static int StaticAnimFlyRightUpper = -1;

    public static int StaticAnimJump = -1;
    public static int StaticAnimJumpPsyReady = -1;
    public static int StaticAnimBigFall = -1;
    public static int StaticAnimRunFastForward = -1;
    public static int StaticAnimBigFallUpper = -1;
    public static int StaticAnimShoot = -1;
    public static int StaticAnimShootSniper = -1;
    /// <summary>
    /// Fixed at three slots, matching the three hurt files loaded into indices 0 to 2.
    /// </summary>
    public static int[] StaticAnimHurt = new int[3] { -1, -1, -1 };
    public static int[] StaticAnimPsyPowerHurt = new int[3] { -1, -1, -1 };
    public static int StaticAnimReload = -1;
    public static int StaticAnimThrowGrenade = -1;
    public static int StaticAnimPistolWhip = -1;

    //buggy animations
    public static int StaticAnimBoardDriver = -1;
    public static int StaticAnimUnboardDriver = -1;
    public static int StaticAnimBoardPassenger = -1;
    public static int StaticAnimUnboardPassenger = -1;
    public static int StaticAnimBoardGunner = -1;
    public static int StaticAnimUnboardGunner = -1;
    public static int StaticAnimHurtDriver = -1;
    public static int StaticAnimHurtTurretGunner = -1;
    public static int StaticAnimTurretGunnerFire = -1;
    //weapon animations
    public static int StaticAnimSwitchWeapon = -1;

    public static int StaticAnimR5SecondaryShoot = -1;
    public static int StaticAnimR5SecondaryReload = -1;

    //psi Power
    public static int StaticAnimPsyPowerAttract = -1;
    public static int StaticAnimPsyPowerAttractFire = -1;
    public static int StaticAnimPsyPowerReady = -1;
    public static int StaticAnimPsyPowerReadyFire = -1;
    public static int StaticAnimPsyPowerPush = -1;
    public static int StaticAnimPsyPowerPushFire = -1;
    public static int StaticAnimPsyPowerHyperCharge = -1;
    public static int StaticAnimPsyPowerHyperChargeFire = -1;
    public static int StaticAnimPsyPowerUp = -1;

    public static int StaticAnimAimUp = -1;
    public static int StaticAnimAimDown = -1;

    public static int StaticAnimBoardDHDriverR = -1;
    public static int StaticAnimBoardDHDriverL = -1;
    public static int StaticAnimBoardDHGunnerR = -1;
    public static int StaticAnimBoardDHGunnerL = -1;
    public static int StaticAnimUNBoardDHDriver = -1;
    public static int StaticAnimUNBoardDHGunner = -1;

    public static int StaticAnimThrowProxMine = -1;

    public static int StaticAnimFlagIdle = -1;
    public static int StaticAnimFlagForward = -1;
    public static int StaticAnimFlagBackward = -1;
    public static int StaticAnimFlagLeft = -1;
    public static int StaticAnimFlagRight = -1;
    public static int StaticAnimFlagJump = -1;

    public static int StaticAnimFlagCrouchIdle = -1;
    public static int StaticAnimFlagCrouchLeft = -1;
    public static int StaticAnimFlagCrouchRight = -1;
    public static int StaticAnimFlagCrouchForward = -1;
    public static int StaticAnimFlagCrouchBackward = -1;
    public static int StaticAnimFlagRunForward = -1;

    public static int[] StaticAnimFlagAttack = new int[1] { -1 };

    public static System.Collections.ArrayList UpperBodyFrameNames = new System.Collections.ArrayList();
    public static System.Collections.ArrayList LowerBodyFrameNames = new System.Collections.ArrayList();

    /// <summary>
    /// Filled only inside Precache with the head and Spine1 frame names, and used only for the aim
    /// clips.
    /// </summary>
    public static System.Collections.ArrayList ArmsFrameNames = new System.Collections.ArrayList();

    //cell collision bbox values
    private static MVector VisibleBoxMin = new MVector(-1.3f, -1.25f, -1.3f);
    private static MVector VisibleBoxMax = new MVector(1.3f, 1.25f, 1.3f);

    /// <summary>
    /// Set once by the first Precache call and never cleared, so all later calls skip loading.
    /// </summary>
    private static bool initStatics = false;
}
