/*
 * Shows a skinned model loaded from an XML file, optionally playing an animation from a separate
 * file. Both file names are stored without their directory. In the game app Tick loads the model
 * and animation once, on the first tick. Elsewhere Tick runs every frame and reloads whatever
 * changed, using the m_Last* fields to hold the values last applied. Clone passes the file names
 * on to copies.
 */
using System;
using System.ComponentModel;
using ScriptingSystem;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;

namespace CellFactor
{
    [Browsable(true)]
    public class AnimatedModel : MActor
    {
        /// <summary>
        /// Set only by the non-game path, so AnimationSpeed changes take effect only there. -1
        /// means no animation loaded yet.
        /// </summary>
        protected int AnimHandle = -1;

        public AnimatedModel(MWorld world)
            : base(world)
        {
            StaticObject = false;
            AllowLightIncludeExclude = true;

            // Collides as geometry but is physically static.
            CollisionFlags = COLLISION_FLAGS.GEOMETRY;
            PhysicsFlags = PHYSICS_FLAGS.STATIC;

            MyModel = new MModel();
            MyModel.OnlyRootFrameCulling = true;
        }

        /// <summary>
        /// Holds the name last loaded on the non-game path; a difference between the two triggers a
        /// reload.
        /// </summary>
        string m_ModelXMLFileName = "";
        string m_LastModelXMLFileName = "";
        [Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Description("Skinned XML Model file located in the Models subdirectory.")]
        public string ModelXMLFileName
        {
            get
            {
                return m_ModelXMLFileName;
            }
            set
            {
                // Keeps only the part after the last backslash, so "Models\\crate.xml" becomes
                // "crate.xml". With no backslash, LastIndexOf gives -1 and the whole string is
                // kept.
                value = value.Substring(value.LastIndexOf("\\") + 1);
                m_ModelXMLFileName = value;
            }
        }

        private bool m_FlipYZAxes = false;
        [Description("Flip animation YZ axes.")]
        public bool FlipYZAxes
        {
            get
            {
                return m_FlipYZAxes;
            }
            set
            {
                m_FlipYZAxes = value;
            }
        }

        string m_XAnimationFileName = "";
        string m_LastXAnimationFileName = "";
        [Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Description("X Animation file that corresponds to the XML model.")]
        public string XAnimationFileName
        {
            get
            {
                return m_XAnimationFileName;
            }
            set
            {
                // Stripped the same way as ModelXMLFileName.
                value = value.Substring(value.LastIndexOf("\\") + 1);
                m_XAnimationFileName = value;
            }
        }

        private float m_AnimationSpeed = 1.0f;
        /// <summary>
        /// Speed last passed to SetAnimationSpeed; compared each tick to detect edits.
        /// </summary>
        private float m_LastAnimationSpeed = 1.0f;
        [Description("Animation speed.")]
        public float AnimationSpeed
        {
            get
            {
                return m_AnimationSpeed; 
            }
            set
            {
                m_AnimationSpeed = value;
            }
        }

        /// <summary>
        /// Set only on the game-app path, so elsewhere the block below runs on every tick.
        /// </summary>
        protected bool HasTicked;

        public override void Tick()
        {
            if (HasTicked == false)
            {
                if (MHelpers.IsGameApp())
                {
                    HasTicked = true;

                    if (m_ModelXMLFileName.Length > 0)
                    {
                        MyModel.InitCollisionMesh = false;
                        // The game-app path loads by bare name without findMedia and blends the
                        // animation in over 0.1.
                        MyModel.Load(m_ModelXMLFileName, true);

                        if (m_XAnimationFileName.Length > 0)
                        {
                            MyModel.TransitionToAnimation(MyModel.LoadAnimation(m_XAnimationFileName, true, m_FlipYZAxes), .1f);
                        }
                    }
                }
                else
                {
                    // Reloads only when the name changed and is non-empty. If findMedia fails, the
                    // last name stays unchanged, so the lookup is retried every tick.
                    if (m_ModelXMLFileName != m_LastModelXMLFileName && m_ModelXMLFileName.Length > 0)
                    {
                        string path = m_ModelXMLFileName + "";

                        if (MHelpers.findMedia(ref path, "Models"))
                        {
                            m_LastModelXMLFileName = m_ModelXMLFileName;

                            MyModel.InitCollisionMesh = false;
                            MyModel.Load(path, true);
                        }
                    }

                    // Waits until the model has loaded. findMedia only checks that the file
                    // exists; LoadAnimation receives the bare name.
                    if (MyModel.IsLoaded() && m_XAnimationFileName != m_LastXAnimationFileName && m_XAnimationFileName.Length > 0)
                    {
                        string path2 = m_XAnimationFileName + "";

                        if (MHelpers.findMedia(ref path2, "Models"))
                        {
                            m_LastXAnimationFileName = m_XAnimationFileName;
                            AnimHandle = MyModel.LoadAnimation(m_XAnimationFileName, true, m_FlipYZAxes);
                            MyModel.TransitionToAnimation(AnimHandle, 0.1f);
                            MyModel.SetAnimationSpeed(AnimHandle, m_AnimationSpeed);
                            // Recorded so the speed check below does not apply the same value
                            // twice.
                            m_LastAnimationSpeed = m_AnimationSpeed;
                        }
                    }

                    if (m_AnimationSpeed != m_LastAnimationSpeed && AnimHandle != -1)
                    {
                        MyModel.SetAnimationSpeed(AnimHandle, m_AnimationSpeed);
                        m_LastAnimationSpeed = m_AnimationSpeed;
                    }
                }
            }

            base.Tick();
        }

        /// <summary>
        /// Only the file names are copied, through the setters, before the base copy; FlipYZAxes
        /// and AnimationSpeed are not copied.
        /// </summary>
        public override void Clone(MActor dest)
        {
            ((AnimatedModel)dest).ModelXMLFileName = ModelXMLFileName;
            ((AnimatedModel)dest).XAnimationFileName = XAnimationFileName;
            base.Clone(dest);
        }
    }
}
