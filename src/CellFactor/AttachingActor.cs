/*
 * An editor-placed actor that keeps itself at a fixed offset from a target actor, or from a named
 * model frame of that actor, and can push its own pose onto a second actor. UpdateActorBindings
 * resolves the names to actors whenever a name changes, once more on the second Tick, and once on
 * the first render. Each render the actor follows the target using the stored offsets. While it is
 * selected, it instead recomputes the offsets from where it now stands. It shows an arrow model in
 * the editor and is hidden in the game.
 */
using System;
using System.ComponentModel;

using ScriptingSystem;

namespace CellFactor
{
	/// <summary>
	/// A simple Actor which is attached (both position and rotation) to a specified Actor.
	/// </summary>
    [Browsable(true)]
	public class AttachingActor : MActor
    {
		public static string ClassName = "AttachingActor";
        private static bool HasCached = false;
        private static MModel StaticModel = MPrecacher.PrecacheModel(ClassName, "ArrowTiny.xml", false);

		/// <summary>
		/// DO NOT CALL.
		/// </summary>
        public static void Precache()
        {
            HasCached = MPrecacher.Precache(ClassName, HasCached);
        }

		[Description("Whether this attachment is only run on the Server.")]
		public bool ServerOnly
		{
			get
			{
				return m_ServerOnly;
			}
			set
			{
				// Turning this on in a world that is not the server sets LifeTime to 0 at once.
				// Turning it off again does not restore LifeTime.
				m_ServerOnly = value;
				if (m_ServerOnly && MyWorld.IsServer == false)
				{
					LifeTime = 0;
				}
			}
		}

		/// <summary>
		/// Sets the relative location that this Actor should take, based on the position of the Actor it is attached to.
		/// </summary>
		public MVector LocOffset
		{
			get
			{
				return m_LocOffset;
			}
			set
			{
				value.Copy(m_LocOffset);
			}
		}
		/// <summary>
		/// Sets the relative rotation that this Actor should take, based on the position of the Actor it is attached to.
		/// </summary>
		public MVector RotOffset0
		{
			get
			{
				// RotOffset0, 1 and 2 expose the m0, m1 and m2 vectors of the rotation offset used
				// in OnRender. Setting one replaces that vector of the matrix.
				return m_RotMatOffset.m0;
			}
			set
			{
				m_RotMatOffset.m0 = value;
			}
		}
		public MVector RotOffset1
		{
			get
			{
				return m_RotMatOffset.m1;
			}
			set
			{
				m_RotMatOffset.m1 = value;
			}
		}
		public MVector RotOffset2
		{
			get
			{
				return m_RotMatOffset.m2;
			}
			set
			{
				m_RotMatOffset.m2 = value;
			}
		}

		[Description("The Name of the Actor that you want to be Attached.")]
		public string AttachFromActorName
		{
			get
			{
				return m_AttachFromActorName;
			}
			set
			{
				m_AttachFromActorName = value;
				UpdateActorBindings();
			}
		}
		[Description("The Name of the Actor that you want to Attach To.")]
		public string AttachToActorName
		{
			get
			{
				return m_AttachToActorName;
			}
			set
			{
				m_AttachToActorName = value;
				UpdateActorBindings();
			}
		}
		[Description("The Name of the ModelFrame (if any) in the Actor that you want to Attach To. (must also have set AttachToActorName)")]
		public string AttachToModelFrameName
		{
			get
			{
				return m_AttachToModelFrameName;
			}
			set
			{
				m_AttachToModelFrameName = value;
				UpdateActorBindings();
			}
		}

		/// <summary>
		/// Position and rotation relative to the target. UpdateMyBindingOffset writes them, and
		/// OnRender reads them to place this actor.
		/// </summary>
		MVector m_LocOffset = new MVector();
        MMatrix m_RotMatOffset = new MMatrix();

        protected bool m_ServerOnly = false;

        protected MActor AttachFromActor = null;
        protected MActor AttachToActor = null;
        protected MModelFrame AttachToModelFrame = null;

        protected string m_AttachFromActorName = "";
        protected string m_AttachToActorName = "";
        protected string m_AttachToModelFrameName = "";

        /// <summary>
        /// One-shot flags for the delayed binding lookups in Tick and OnRender.
        /// </summary>
        bool HasTicked = false;
        bool HasTickedTwice = false;
        bool HasRendered = false;

		/// <summary>
		/// DO NOT CALL.  Object-Construction is covered by the Scripting System.
		/// </summary>
		/// <param name="world"></param>
        public AttachingActor(MWorld world)
            : base(world)
        {
            Precache();

            if (ServerOnly && MyWorld.IsServer == false)
            {
                LifeTime = 0;
                return;
            }

            // In the editor each instance gets its own copy of the cached arrow model. In the game
            // it has no model and is hidden.
            if (!MHelpers.IsGameApp())
            {
                MyModel = new MModel();
                StaticModel.CreateNewInstance(MyModel);
            }
            else
            {
                IsHidden = true;
            }

            GhostObject = true;
        }

        /// <summary>
        /// Inverse of the placement in OnRender. The location offset is the current location
        /// relative to the target, rotated into the target's frame. The rotation offset is Rotation
        /// times the target's inverse rotation. With the target unrotated at (10,0,0) and this
        /// actor at (12,1,0), m_LocOffset becomes (2,1,0), so moving the target to (20,0,0) puts
        /// this actor at (22,1,0). Nothing changes when there is no target.
        /// </summary>
        void UpdateMyBindingOffset()
        {
            if (AttachToActor != null)
            {
                if (AttachToModelFrame != null)
                {
                    MMatrix iM = AttachToModelFrame.CombinedTransformationMatrix.GetRotationMatrix().Inverse();
                    // m3 serves as the frame's world position, and only the rotation part of the
                    // frame's matrix is inverted.
                    m_LocOffset = iM * (Location - AttachToModelFrame.CombinedTransformationMatrix.m3);
                    m_RotMatOffset = Rotation * iM;
                }
                else
                {
                    MMatrix iM = AttachToActor.Rotation.Inverse();
                    m_LocOffset = iM * (Location - AttachToActor.Location);
                    m_RotMatOffset = Rotation * iM;
                }
            }
        }

        /// <summary>
        /// Re-resolves all three names, and an empty name clears its binding. A frame is looked up
        /// only when a target actor with a model exists.
        /// </summary>
        void UpdateActorBindings()
        {
            if (m_AttachFromActorName.Length > 0)
            {
                AttachFromActor = MyWorld.FindActor(m_AttachFromActorName);
            }
            else
            {
                AttachFromActor = null;
            }

            if (m_AttachToActorName.Length > 0)
            {
                MActor oldActor = AttachToActor;
                AttachToActor = MyWorld.FindActor(m_AttachToActorName);

                // Switching from one target to another clears the frame name. Its setter re-enters
                // this method, where the target no longer changes, so the recursion stops after
                // one level and the frame ends up null.
                if ((AttachToActor != oldActor) && (oldActor != null))
                {
                    AttachToModelFrameName = "";
                }
            }
            else
            {
                AttachToActor = null;
            }

            if (m_AttachToModelFrameName.Length > 0 && AttachToActor != null && AttachToActor.MyModel != null)
            {
                AttachToModelFrame = AttachToActor.MyModel.GetModelFrame(m_AttachToModelFrameName);
            }
            else
            {
                AttachToModelFrame = null;
            }
        }

		/// <summary>
		/// DO NOT CALL.  Called by the Scripting System.
		/// </summary>
        public override void Tick()
        {
            // Re-resolves the bindings exactly once, on the second call. After that it only passes
            // through to the base Tick.
            if (HasTickedTwice == false)
            {
                if (HasTicked == true)
                {
                    UpdateActorBindings();
                    HasTickedTwice = true;
                }

                HasTicked = true;
            }

            base.Tick();
        }

		/// <summary>
		/// DO NOT CALL.  Called by the Scripting System.
		/// </summary>
        public override void OnRender(MCamera camera)
        {
            // The first render resolves the bindings once more, separately from the lookup in
            // Tick.
            if (HasRendered == false)
            {
                UpdateActorBindings();
                HasRendered = true;
            }

            if (AttachToActor != null)
            {
                if (IsSelected == false)
                {
                    // Placement: location = frame position + frame rotation × m_LocOffset, and
                    // rotation = m_RotMatOffset × frame rotation. The branch below does the same
                    // with the actor's own pose.
                    if (AttachToModelFrame != null)
                    {
                        MMatrix AttachModelMat = AttachToModelFrame.CombinedTransformationMatrix.GetRotationMatrix();
                        Location = AttachToModelFrame.CombinedTransformationMatrix.m3 + AttachModelMat * m_LocOffset;
                        Rotation = m_RotMatOffset * AttachModelMat;
                    }
                    else
                    {
                        Location = AttachToActor.Location + AttachToActor.Rotation * m_LocOffset;
                        Rotation = m_RotMatOffset * AttachToActor.Rotation;
                    }
                }
                else
                {
                    // While selected the actor is not moved. Its current pose becomes the new
                    // offset instead, so dragging it in the editor redefines the attachment.
                    UpdateMyBindingOffset();
                }

                // The driven actor copies this actor's pose, but only while a target is bound.
                if (AttachFromActor != null)
                {
                    AttachFromActor.Location = Location;
                    AttachFromActor.Rotation = Rotation;
                }
            }
        }
	}
	
}
