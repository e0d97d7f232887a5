/*
 * A non-networked destroyable actor is given a physics rigid body whose shape, mass, group and
 * flags come from editable properties. ActivatePhysics discards any existing body and builds a new
 * one sized from the model's bounding box. Most setters call it again once a body exists, so
 * changing a property rebuilds the physics. Tick creates the body on demand, then either pins it
 * to the actor while selected or copies its transform back to the actor. It sets LifeTime to 0
 * when the object falls too low or stays out of view, and dedicated servers zero LifeTime at once.
 * RigidBodyObjectChangeable drops the model-file handling and takes its model from GetMyModel.
 */
using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using ScriptingSystem;

[Browsable(true)]
public class RigidBodyObject : DestroyableNotNetworked
{
       /// <summary>
       /// Chooses the shape ActivatePhysics builds. Values count up from BOX = 0, so inserting a
       /// member shifts the later numbers.
       /// </summary>
       public enum RBType
		{
			BOX = 0,
			SPHERE,
			CAPSULE,
			CYLINDER,
			CONVEX
       };

       /// <summary>
       /// Contact-point offset for AddImpulse: impulses act half a unit above Location rather than
       /// at the actor's origin.
       /// </summary>
       protected static MVector impulseOffset = new MVector(0, 0.5f, 0);

       protected ShapeGroups m_ShapeGroup = ShapeGroups.DEFAULT;
       protected int m_AdditionalScene=-1;
       [Description("Group ID of this NetRigidBody's Shapes.")]
       public ShapeGroups ShapeGroup
       {
              get { return m_ShapeGroup; }
              // Before a body exists, the new group is only stored and takes effect at the first
              // ActivatePhysics; after that, the body is rebuilt at once. The other physics
              // setters follow the same rule.
              set
              {
                     m_ShapeGroup = value;
                     if (rigidBody != null)
                            ActivatePhysics();
              }
       }
       [Description("If you have a scene created in code other than defaults, set this value to the scene order in creation.")]
       public int AdditionalScene
       {
              get { return m_AdditionalScene; }
              set { m_AdditionalScene = value; }
       }

       string m_ConvexModelFileName = "";
       [Description("Model file to load for Convex Hull using Convex rigid body type. (XML or REB)"),
              Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(UITypeEditor))]
       public string ConvexModelFileName
       {
              get { return m_ConvexModelFileName; }
              // Stripped like ModelXMLFileName but with no rebuild, so a new convex file applies
              // only at the next ActivatePhysics.
              set
              {
                     //rip off the folder
                     value = (value.Substring(value.LastIndexOf("\\") + 1));
                     m_ConvexModelFileName = value;
              }
       }

       /// <summary>
       /// Shared by every instance and passed as the material to each shape creation.
       /// </summary>
       static ushort MaterialIndex = 0;
       RBType m_RigidBodyType = RBType.BOX;
       public NxRigidBody rigidBody;
       float m_BoundingBoxScale = 1.0f;
       bool m_FXphysics = true;
       bool m_IsKinematic = false;
       bool m_DeleteOutOfView = false;
       float m_DeletionTimer = 15;
       float LastCheckedDeletionViewTime = 0;
       /// <summary>
       /// Counts consecutive ticks in which the body reported Sleeping; from the second such tick,
       /// Tick stops copying the body's transform.
       /// </summary>
       int SleepingFrames=0;

       [Description("Primitive type of the Rigid Body")]
       public RBType RigidBodyType
       {
              get { return m_RigidBodyType; }
              set
              {
                     m_RigidBodyType = value;
                     if (rigidBody != null)
                            ActivatePhysics();
              }
       }
       [Description("Mass of the Rigid Body")]
       public float Mass
       {
              // Backed by the inherited mass field, which ActivatePhysics passes to every shape.
              get { return mass; }
              set
              {
                     mass = value;
                     if (rigidBody != null)
                            ActivatePhysics();
              }
       }
       [Description("% scale of Model BBox to use for rigid body")]
       public float BoundingBoxScale
       {
              get { return m_BoundingBoxScale; }
              set
              {
                     m_BoundingBoxScale = value;
                     if (rigidBody != null)
                            ActivatePhysics();
              }
       }


       //special phsyics flags
       [Description("Whether this RigidBodyObject is an FX nxActor. FX nxActor's don't push regular gameplay Actors, they only exist for unsyhcronized visual fx (good for tiny pieces physics objects).")]
       public bool FXphysics
       {
              get { return m_FXphysics; }
              set
              {
                     m_FXphysics = value;
                     if (rigidBody != null)
                            ActivatePhysics();
              }
       }

       public bool IsKinematic
       {
              get { return m_IsKinematic; }
              set
              {
                     m_IsKinematic = value;
                     if (rigidBody != null)
                            ActivatePhysics();
              }
       }

       public bool DeleteOutOfView
       {
              get { return m_DeleteOutOfView; }
              set { m_DeleteOutOfView = value; }
       }

       public RigidBodyObject(MWorld world)
              : base(world)
       {
              // Props collide with players and push other objects by default; they belong to the
              // rigid body collision group and are on no team (0).
              PhysicsFlags = PHYSICS_FLAGS.PHYSICS_ALLOW_PLAYER_COLLISION | PHYSICS_FLAGS.PHYSICS_PUSH_OBJECTS;
              CollisionFlags = COLLISION_FLAGS.COLLISION_RIGIDBODY_CONTACTNOTIFY | COLLISION_FLAGS.COLLISION_IMPACT; ;

              UserCollisionFlag = (uint)MShapeGroups.PHYSICS_COLLISION_GROUP_RIGIDBODY;
              AllowLightIncludeExclude = false;
              Team = 0;


              MyModel = new MModel();

              // Dedicated servers get no physics object: LifeTime is zeroed here and again in
              // every Tick, and ActivatePhysics returns early.
              if (MHelpers.IsDedicated())
                     LifeTime = 0;
       }


       private string m_ModelXMLFileName="";
       public override string ToString()
       {
              return "";
       }
       [Description("Prefab XML Model file located in the Models subdirectory."),
       Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(UITypeEditor))]
       public virtual string ModelXMLFileName
       {
              get { return m_ModelXMLFileName; }
              set
              {

                     //rip off the folder
                     m_ModelXMLFileName = value.Substring(value.LastIndexOf("\\") + 1);

                     // InitCollisionMesh is cleared before Load so the model loads under that
                     // setting. The body is then rebuilt, if one exists, sized to the new model.
                     MyModel.InitCollisionMesh = false;
						   MyModel.Load(m_ModelXMLFileName, false);
                     if (rigidBody != null)
                            ActivatePhysics();
              }
       }




       /// <summary>
       /// Reads and writes the same countdown that Tick decrements. A value read during play is the
       /// time left, and setting it restarts the countdown.
       /// </summary>
       public float SelfDeletionTimer
       {
              get { return m_DeletionTimer; }
              set { m_DeletionTimer = value; }
       }

       public override void Tick()
       {
              if (MHelpers.IsDedicated())
              {
                     LifeTime = 0;
                     return;
              }

              // Builds the body lazily on the first tick and again after SetWorld has discarded
              // it.
              if (rigidBody == null)
              {
                     ActivatePhysics();
              }

              // While selected, the body is forced to the actor's transform with zero velocities,
              // so the actor drives the physics instead of the reverse.
              if (IsSelected)
              {
                     rigidBody.Location = Location;
                     rigidBody.Rotation = Rotation;
                     rigidBody.Velocity = MHelpers.NullVector;
                     rigidBody.AngularVelocity = MHelpers.NullVector;
              }
              else
              {

                     if(rigidBody.rigidBody.Sleeping)
                            SleepingFrames++;
                     else
                            SleepingFrames=0;

                     // With fewer than 2 sleeping ticks, the actor follows the body. Once the body
                     // has slept longer, both the transform copy and the MinimumY check are
                     // skipped until it wakes.
                     if(SleepingFrames<2)
                     {
                            if (Location.y < GameCore.MinimumY)
                            {
                                   LifeTime = 0;
                            }
                            rigidBody.rigidBody.CopyTransformationToActor(this);
                     }
              }
              // Out-of-view deletion runs only outside the editor. The timer counts down by
              // DeltaTime, and once it is negative the camera frustum is tested only when more
              // than 1 has passed in MHelpers.Seconds since the last test. With the default 15, a
              // visible object keeps being retested about a second apart until it is out of view.
              if (m_DeleteOutOfView && !MHelpers.EditorMode)
              {
                     m_DeletionTimer -= MHelpers.DeltaTime;

                     if (m_DeletionTimer < 0 && MHelpers.Seconds - LastCheckedDeletionViewTime > 1)
                     {
                            LastCheckedDeletionViewTime = MHelpers.Seconds;

                            if (!MCameraHandler.GetCamera().IsInFrustum(MyModel))
                            {
                                   LifeTime = 0;
                            }
                     }
              }

              // base.Tick runs last, after the body has moved the actor.
              base.Tick();
       }

       protected override void SetWorld(MWorld world)
       {
              // Joining a non-null world drops the old body, and Tick rebuilds it there; a null
              // world keeps the body.
              base.SetWorld(world);
              if (MyWorld != null)
              {
                     if (rigidBody != null)
                     {
                            rigidBody.Dispose();
                            rigidBody = null;
                     }
              }
       }







       /// <summary>
       /// Doesn't call the base, so damage here only pushes the body with 1.5 times the impact
       /// momentum at the impact point. Vehicle hits push nothing, and neither do hits where a
       /// vector or the body is missing.
       /// </summary>
       public override void Server_TakeDamage(DamageType damageType, int DamageAmount, MActor Attacker, MVector impactPoint, MVector momentumImpact, float KillMomentumAmount)
       {
              if (damageType != DamageType.HIT_BY_VEHICLE)
              {
                     if (momentumImpact != null && impactPoint != null && rigidBody != null)
                            rigidBody.AddImpulseContactPoint(momentumImpact * 1.5f, impactPoint);
              }
       }

       protected override void DisposeResources()
       {
              // The body is released before the base disposes the rest.
              if (rigidBody != null)
              {
                     rigidBody.Dispose();
                     rigidBody = null;
              }
              base.DisposeResources();
       }
       public override void AddImpulse(MVector impulse)
       {
              if (rigidBody != null)
              {
                     rigidBody.AddImpulseContactPoint(impulse, Location + impulseOffset);
              }
       }
       /// <summary>
       /// Settings go through the destination's setters, so each one rebuilds the destination's
       /// physics if it already has a body, and ModelXMLFileName reloads its model. base.Clone
       /// isn't called.
       /// </summary>
       public override void Clone(MActor dest)
       {
              RigidBodyObject obj = (RigidBodyObject)dest;
              obj.RigidBodyType = RigidBodyType;
              obj.Mass = Mass;
              obj.BoundingBoxScale = BoundingBoxScale;
              obj.ShadowType = ShadowType;
              obj.ModelXMLFileName = ModelXMLFileName;
              obj.ConvexModelFileName = ConvexModelFileName;
              obj.DeleteOutOfView = DeleteOutOfView;
              obj.FXphysics = FXphysics;
              obj.IsKinematic = IsKinematic;
              obj.ShapeGroup = ShapeGroup;
       }
       //physics stuff
       public virtual void ActivatePhysics()
       {
              // No body is built on dedicated servers or before the actor has a world. Otherwise
              // any existing body is disposed first, so only one exists.
              if (MHelpers.IsDedicated() || MyWorld == null)
                     return;

              if (rigidBody != null)
              {
                     rigidBody.Dispose();
                     rigidBody = null;
              }

              // The identity transform makes GetWorldBBoxMax below measure the model unplaced, not
              // at the actor's current position and rotation.
              MyModel.SetTransform(MHelpers.IdentityMatrix);

              // A scale of exactly 1 becomes 0.98, so default shapes are 2% smaller than the box;
              // any other value, such as 1.1, is used as given.
              float BBoxScaleFactor = m_BoundingBoxScale;
              if (BBoxScaleFactor == 1)
                     BBoxScaleFactor = .98f;
              switch (m_RigidBodyType)
              {
                     case RBType.BOX:
                            rigidBody = new NxBox();
                            // FXphysics, which is true by default, selects CreateFx over Create
                            // for every shape type.
                            if(m_FXphysics)
                                   ((NxBox)rigidBody).CreateFx(this, MyModel.GetWorldBBoxMax() * BBoxScaleFactor, mass, MaterialIndex, (ushort)m_ShapeGroup);
                            else
                                   ((NxBox)rigidBody).Create(this, MyModel.GetWorldBBoxMax() * BBoxScaleFactor, mass, MaterialIndex, (ushort)m_ShapeGroup);
                            break;
                     case RBType.SPHERE:
                            rigidBody = new NxSphere();
                            if(m_FXphysics)
                                   ((NxSphere)rigidBody).CreateFx(this, MyModel.GetWorldBBoxMax().Length() * BBoxScaleFactor, mass, MaterialIndex, (ushort)m_ShapeGroup);
                            else
                                   ((NxSphere)rigidBody).Create(this, MyModel.GetWorldBBoxMax().Length() * BBoxScaleFactor, mass, MaterialIndex, (ushort)m_ShapeGroup);
                            break;
                     case RBType.CAPSULE:
                            rigidBody = new NxCapsule();
                            // Capsule radius is the larger of x and z, and the height comes from
                            // y. At the default scale, (0.5, 2, 0.3) gives radius 0.49 and height
                            // 1.96.
                            MVector myBoundingBoxMax = MyModel.GetWorldBBoxMax();
                            float Radius = 0;
                            if (myBoundingBoxMax.x > myBoundingBoxMax.z)
                                   Radius = myBoundingBoxMax.x;
                            else
                                   Radius = myBoundingBoxMax.z;

                            if(m_FXphysics)
                                   ((NxCapsule)rigidBody).CreateFx(this, Radius * BBoxScaleFactor, myBoundingBoxMax.y * BBoxScaleFactor, mass, MaterialIndex, (ushort)m_ShapeGroup);
                            else
                                   ((NxCapsule)rigidBody).Create(this, Radius * BBoxScaleFactor, myBoundingBoxMax.y * BBoxScaleFactor, mass, MaterialIndex, (ushort)m_ShapeGroup);
                            break;
                     case RBType.CYLINDER:
                            rigidBody = new NxCylinder();
                            MVector myBoundingBoxMaxCyl = MyModel.GetWorldBBoxMax();
                            // The cylinder uses the same larger-of-x-and-z radius as the capsule.
                            float myRadius = myBoundingBoxMaxCyl.x;

                            if (myBoundingBoxMaxCyl.z > myBoundingBoxMaxCyl.x)
                                   myRadius = myBoundingBoxMaxCyl.z;

                            if(m_FXphysics)
                                   ((NxCylinder)rigidBody).CreateFx(this, myRadius * BBoxScaleFactor, myBoundingBoxMaxCyl.y * BBoxScaleFactor, mass, MaterialIndex, (ushort)m_ShapeGroup);
                            else
                                   ((NxCylinder)rigidBody).Create(this, myRadius * BBoxScaleFactor, myBoundingBoxMaxCyl.y * BBoxScaleFactor,mass, MaterialIndex, (ushort)m_ShapeGroup);
                            break;
                     case RBType.CONVEX:
                            rigidBody = new NxConvex();
                            // Convex shapes ignore the bounding box and scale, and load the hull
                            // from ConvexModelFileName instead.
                            if(m_FXphysics)
                                   ((NxConvex)rigidBody).CreateFx(this, GetConvexModel(ConvexModelFileName), mass, MaterialIndex, (ushort)m_ShapeGroup);
                            else
                                   ((NxConvex)rigidBody).Create(this, GetConvexModel(ConvexModelFileName), mass, MaterialIndex, (ushort)m_ShapeGroup);
                            break;
              }
              // The kinematic flag and the GameCore sleep thresholds are applied to the new body
              // after creation, whatever its shape.
              if (m_IsKinematic)
              {
                     rigidBody.rigidBody.RaiseBodyFlag(MNxBodyFlag.KINEMATIC);
              }
              rigidBody.rigidBody.SleepLinearVelocity = GameCore.RigidBodyObjectSleepLinearVelocity;
              rigidBody.rigidBody.SleepAngularVelocity = GameCore.RigidBodyObjectSleepAngularVelocity;

       }
       protected MModel GetConvexModel(string filename)
       {
              // Delegates to the static BreakableObject.AddConvexModel with the file name as
              // given.
              return BreakableObject.AddConvexModel(filename);
       }


       public override MNxActor GetNxActor()
       {
              // Returns null when no body has been built or the body has been disposed.
              if (rigidBody != null)
                     return rigidBody.rigidBody;
              else
                     return null;
       }
       public override void DeserializationComplete()
       {
              base.DeserializationComplete();

              // Outside the game application, the model falls back to BBox.reb if none has loaded,
              // and physics is built immediately. In the game, building waits for the first Tick.
              if (!MHelpers.IsGameApp())
              {
                     if (!MyModel.IsLoaded())
                            ModelXMLFileName = "BBox.reb";

                     ActivatePhysics();
              }
       }
}
[Browsable(true)]
[Localizable(true)]
public class RigidBodyObjectChangeable : RigidBodyObject
{

       /// <summary>
       /// Removes the model the base constructor created; DeserializationComplete later supplies
       /// one from GetMyModel.
       /// </summary>
       public RigidBodyObjectChangeable(MWorld world)
		: base(world)
	{
              if (MyModel != null)
              {
                     MyModel.Dispose();
                     MyModel = null;
              }
	}
	/// <summary>
	/// Model names are ignored: reads give an empty string, and writes, including those from Clone,
	/// do nothing.
	/// </summary>
	public override string ModelXMLFileName
	{
              get { return ""; }
              set {}
	}
	
	/// <summary>
	/// Skips the base, so there is no BBox.reb fallback. The model comes from GetMyModel before
	/// physics is built outside the game application.
	/// </summary>
	public override void DeserializationComplete()
	{
              MyModel = GetMyModel();

              if (!MHelpers.IsGameApp())
              {
                     ActivatePhysics();
              }
	}
}
