using ScriptingSystem;

namespace Scripting
{
	[System.ComponentModel.Browsable(true)]
	public class FluidSource :
		ScriptingSystem.MActor
	{
		const string DefaultFEF = "cellfactor1.fef";
		/// <summary>
		/// This is the maximum number of simultaneously loaded fluids across all sources, enforced
		/// by LimitNumberOfFluids whenever a new fluid is created outside editor mode.
		/// </summary>
		const int MaxNumOfLoadedNovodexFluids = 6;
		
		private bool	loaded = false;
        private string fileName;

        ///<summary>
        /// Gets the number of active novodex fluids present in the scene
        ///</summary>
        ///<returns>The number of loaded fluids</returns>
		public static int GetActiveFluidCount() {
			int nFluidCount = 0;
			foreach(FluidSource pFluidSource in ms_FluidSources) {
				if (pFluidSource.m_Fluid != null) {
					if (pFluidSource.m_Fluid.IsLoaded()) {
						nFluidCount++;
					}
				}
			}
			return nFluidCount;
		}

        ///<summary>
        /// Gets the oldest fluid source object
        ///</summary>
		public static FluidSource GetOldestFluidSource() {
			FluidSource pOldestFluidSource = null;
			foreach(FluidSource pFluidSource in ms_FluidSources) {
				if (pFluidSource.m_Fluid != null) {
					if (pFluidSource.m_Fluid.IsLoaded()) {
						if (pOldestFluidSource == null) {
							pOldestFluidSource = pFluidSource;
						} else {
							if (pFluidSource.m_FluidSpawnTime < pOldestFluidSource.m_FluidSpawnTime) {
								pOldestFluidSource = pFluidSource;
							}
						}
					}
				}
			}
			return pOldestFluidSource;
		}

		/// <summary>
		/// Frees one slot by unloading the oldest loaded fluid, but only when the loaded count
		/// equals the maximum exactly.
		/// </summary>
		public static void LimitNumberOfFluids() {
			if (GetActiveFluidCount() == MaxNumOfLoadedNovodexFluids) {
				FluidSource pFluidSource = GetOldestFluidSource();
				if (pFluidSource != null) {
					// Unload leaves the evicted source's m_Fluid in place, so its properties stay
					// readable. Only IsLoaded turns false, which removes it from
					// GetActiveFluidCount and from future oldest-fluid searches.
					pFluidSource.m_Fluid.Unload();
				}
			}
		}

		/// <summary>
		/// The spawn time starts at -1 and is set only when a fluid is created outside editor mode,
		/// so it orders fluids for eviction only among game-mode loads.
		/// </summary>
		private float			m_FluidSpawnTime = -1;
		
		public MNovodexFluid	m_Fluid;

        public static uint ms_FluidSourceCount = 0;
        public static uint ms_MNovodexFluidCount = 0;
        public static uint ms_NumberOfMaxFluidParticles = 0;
        /// <summary>
        /// The list holds every constructed source and is shared across the whole process. The
        /// limit logic iterates it with a typed foreach, so it must contain only FluidSource
        /// instances.
        /// </summary>
        public static System.Collections.ArrayList ms_FluidSources = new System.Collections.ArrayList();

		public FluidSource(ScriptingSystem.MWorld world)
			: base(world)
		{
            // In the game application no file is assigned here, so m_Fluid stays null until
            // FileName is set externally. Outside it, the default effect file is loaded
            // immediately.
            if (!MHelpers.IsGameApp())
            {
                FileName = DefaultFEF;
            }
            // The constructor makes the actor a ghost object.
            GhostObject = true;
			// Every constructed source registers itself in the static list that the fluid-limit
			// logic scans. Nothing shown removes it, so disposed sources stay in the list; this is
			// harmless for counting, because they are skipped once m_Fluid is null.
			ms_FluidSources.Add(this);
			ms_FluidSourceCount++;
		}

        /// <summary>
        /// Clones this instance into another
        /// </summary>
		public override void Clone(MActor dest)
		{
            base.Clone(dest);
            FluidSource fluidSource = (FluidSource)dest;
            fluidSource.FileName = FileName;
        }

        ///<summary>
        /// Gets or sets the fluid's FEF filename
        ///</summary>
        [System.ComponentModel.Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public virtual string FileName
		{
            get { return fileName; }
			set {

                // With fluids hidden in preferences, nothing is stored. Both fileName and m_Fluid
                // keep their previous values, so FileName still returns the old name, and m_Fluid
                // can remain null.
                if (!GamePrefs.Instance.DisplayFluids)
                {
                    return;
                }

				// The loaded flag is set before the load is attempted, so Tick stops re-applying
				// the default file even if loading fails. When DisplayFluids is off, the setter
				// returns before this line; loaded stays false, and outside the game app Tick then
				// assigns the default file on every frame.
				loaded = true;
                fileName = value;
				// In editor mode the existing fluid object is reused and reloaded in place. It is
				// not counted in ms_MNovodexFluidCount or ms_NumberOfMaxFluidParticles here, and
				// the six-fluid limit is not applied.
				if (MHelpers.EditorMode) {
                    if (m_Fluid == null)
                    {
                        m_Fluid = new MNovodexFluid(this);
                    }
                    // The loader is chosen by MNxPhysics.IsUsingFxScene on every load, so the same
                    // file can go through either LoadFx or Load depending on the scene type at
                    // that moment.
                    if (MNxPhysics.IsUsingFxScene) {
                        m_Fluid.LoadFx(fileName);
                    }
                    else {
                        m_Fluid.Load(fileName);
                    }
                } else {
                    // Outside editor mode, the previous fluid's contribution is removed from both
                    // static tallies before it is disposed, because DisposeResources subtracts
                    // only for the fluid that is current at that time.
                    if (m_Fluid != null)
                    {
                        ms_MNovodexFluidCount--;
                        // The particle total is an unsigned running sum. This subtraction must
                        // mirror the addition made when this same fluid was loaded, so that the
                        // total stays equal to the sum over all live fluids.
                        ms_NumberOfMaxFluidParticles -= (uint)m_Fluid.GetMaxParticlesCount();
                        m_Fluid.Dispose();
                        m_Fluid = null;
                    }
                    // The cap is enforced before the new fluid is created, so the count of loaded
                    // fluids excludes this source's own previous fluid, which was disposed just
                    // above. Eviction runs only when the count is exactly
                    // MaxNumOfLoadedNovodexFluids; with six loaded, the oldest is unloaded,
                    // leaving five, and the new load brings it back to six.
                    LimitNumberOfFluids();
                    // The spawn time is stamped before the new fluid exists, and
                    // GetOldestFluidSource compares these stamps. A source that never went through
                    // this branch keeps the initial -1 and would rank as the oldest if its fluid
                    // were loaded.
                    m_FluidSpawnTime = MHelpers.Seconds;
                    m_Fluid = new MNovodexFluid(this);
                    ms_MNovodexFluidCount++;
                    // The transform is set before the load, so the fluid starts at the actor's
                    // current rotation and location rather than at a default pose. Tick keeps it
                    // in sync afterwards.
                    m_Fluid.Transformation = new MMatrix(Rotation, Location);
                    if (MNxPhysics.IsUsingFxScene)
                    {
                        m_Fluid.LoadFx(fileName);
                    }
                    else
                    {
                        m_Fluid.Load(fileName);
                    }
                    // The particle count is read only after the load, because it comes from the
                    // file that was just loaded. DisposeResources later subtracts the same value.
                    ms_NumberOfMaxFluidParticles += (uint)m_Fluid.GetMaxParticlesCount();
                }
			}
		}

        ///<summary>
        /// Gets or sets the fef filename to save to
        ///</summary>
        [System.ComponentModel.Editor(typeof(FileSaveEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [SaveMethod(MethodName="SaveFileMethod")]
        public string SaveFile
        {
            get { return saveFile; }
            set { saveFile = value; }
        }
        /// <summary>
        /// The save path starts empty, so a path must be chosen before saving.
        /// </summary>
        private string saveFile = "";

        ///<summary>
        /// Saves the Current FEF to a .fef file
        ///</summary>
        public void SaveFileMethod()
        {
            // Writes the fluid's current in-memory settings, including any edits made through the
            // properties below, to the path in SaveFile. This requires m_Fluid to exist.
            m_Fluid.Save(SaveFile);
        }

		/// <summary>
		/// Releases this source's fluid and keeps the static counters consistent. The particle
		/// total and fluid count drop only when a fluid exists, while the source count always drops
		/// once. Base cleanup runs last.
		/// </summary>
		protected override void DisposeResources() {
            // decrement the number of particles for this fluid from the overall count
			if (m_Fluid != null) {
				ms_NumberOfMaxFluidParticles -= (uint)m_Fluid.GetMaxParticlesCount();
				m_Fluid.Dispose();
				m_Fluid = null;
				ms_MNovodexFluidCount--;
			}
			ms_FluidSourceCount--;
			base.DisposeResources();
		}

		//----------------------------- FLUID MAIN
        #region Fluid

        ///<summary>
        /// Gets or sets the fluid source's viscosity
        ///</summary>
		[System.ComponentModel.Category("Fluid Source")]
		public float Viscosity {
			// This and the other fluid, sprite, surface and rendering properties forward straight
			// to m_Fluid with no null check. They are usable only after a file has been accepted
			// by the FileName setter.
			get { return m_Fluid.Viscosity; }
			set	{ m_Fluid.Viscosity = value; }
		}

        ///<summary>
        /// Gets or Sets the fluid source's stiffness
        ///</summary>
		[System.ComponentModel.Category("Fluid Source")]
		public float Stiffness {
			get { return m_Fluid.Stiffness; }
			set	{ m_Fluid.Stiffness = value; }
		}

        ///<summary>
        /// Gets or sets the fluid source's damping
        ///</summary>
		[System.ComponentModel.Category("Fluid Source")]
		public float Damping {
			get { return m_Fluid.Damping; }
			set	{ m_Fluid.Damping = value; }
		}

        ///<summary>
        /// Gets or sets the fluid source's dynamic adhesion
        ///</summary>
		[System.ComponentModel.Category("Fluid Source")]
		public float DynamicCollisionAdhesion {
			get { return m_Fluid.DynamicCollisionAdhesion; }
			set	{ m_Fluid.DynamicCollisionAdhesion = value; }
		}

        ///<summary>
        /// Gets the fluid source's motion limit multiplier
        ///</summary>
		[System.ComponentModel.Category("Fluid Source")]
		public float MotionLimitMultiplier { get { return m_Fluid.MotionLimitMultiplier; } }

        ///<summary>
        /// Gets or sets the fluid source's dynamic collision restitution
        ///</summary>
		[System.ComponentModel.Category("Fluid Source")]
		public float DynamicCollisionRestitution {
			get { return m_Fluid.DynamicCollisionRestitution; }
			set	{ m_Fluid.DynamicCollisionRestitution = value; }
		}

        ///<summary>
        /// Gets or sets the fluid source's static collision adhesion
        ///</summary>
		[System.ComponentModel.Category("Fluid Source")]
		public float StaticCollisionAdhesion {
			get { return m_Fluid.StaticCollisionAdhesion; }
			set	{ m_Fluid.StaticCollisionAdhesion = value; }
		}

        ///<summary>
        /// Gets or sets the fluid source's static collision restitution
        ///</summary>
		[System.ComponentModel.Category("Fluid Source")]
		public float StaticCollisionRestitution {
			get { return m_Fluid.StaticCollisionRestitution; }
			set	{ m_Fluid.StaticCollisionRestitution = value; }
		}

        #endregion

        //----------------------------- SPRITE
        #region Sprite

        ///<summary>
        /// Gets or sets the alpha component of the 0th sprite layer
        ///</summary>
        [System.ComponentModel.Description("Sprite Layer 0 Alpha component")]
        [System.ComponentModel.Editor(typeof(SliderEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [SliderRange(MinValue = 0, Factor = 100, MaxValue = 100)]
        [System.ComponentModel.Category("Sprite Layer 0")]
		public float SpriteAlpha_0 {
			// Sprite layers are addressed by fixed indices 0, 1 and 2, and each group of
			// properties repeats the same set of fields for one layer.
			get { return m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(0).SpriteAlpha; }
			set	{ m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(0).SpriteAlpha = value; }
		}

        ///<summary>
        /// Gets or sets the blue component of the 0th sprite layer
        ///</summary>
        [System.ComponentModel.Description("Sprite Layer 0 Blue component")]
        [System.ComponentModel.Editor(typeof(SliderEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[SliderRange(MinValue = 0, Factor = 100, MaxValue = 100)]
		[System.ComponentModel.Category("Sprite Layer 0")]
		public float SpriteBlue_0 {
			get { return m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(0).SpriteBlue; }
			set	{ m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(0).SpriteBlue = value; }
		}

        ///<summary>
        /// Gets or sets the green component of the 0th sprite layer
        ///</summary>
        [System.ComponentModel.Description("Sprite Layer 0 Green component")]
        [System.ComponentModel.Editor(typeof(SliderEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [SliderRange(MinValue = 0, Factor = 100, MaxValue = 100)]
        [System.ComponentModel.Category("Sprite Layer 0")]
		public float SpriteGreen_0 {
			get { return m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(0).SpriteGreen; }
			set	{ m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(0).SpriteGreen = value; }
		}

        ///<summary>
        /// Gets or sets the red component of the 0th sprite layer
        ///</summary>
        [System.ComponentModel.Description("Sprite Layer 0 Red component")]
        [System.ComponentModel.Editor(typeof(SliderEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [SliderRange(MinValue = 0, Factor = 100, MaxValue = 100)]
        [System.ComponentModel.Category("Sprite Layer 0")]
		public float SpriteRed_0 {
			get { return m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(0).SpriteRed; }
			set	{ m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(0).SpriteRed = value; }
		}

        ///<summary>
        /// Gets or sets the scale component of the 0th sprite layer
        ///</summary>
        [System.ComponentModel.Description("Sprite Layer 0 Scale")]
        [System.ComponentModel.Editor(typeof(SliderEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.Category("Sprite Layer 0")]
        [SliderRange(MinValue = 0, Factor = 1, MaxValue = 10000)]
        public float SpriteScale_0 {
			get { return m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(0).SpriteScale; }
			set	{ m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(0).SpriteScale = value; }
		}

        ///<summary>
        /// Gets or sets the density minimum component of the 0th sprite layer
        ///</summary>
        [System.ComponentModel.Description("Sprite Layer 0 DensityMin")]
        [SliderRange(MinValue = 0, Factor = 1, MaxValue = 10000)]
        [System.ComponentModel.Editor(typeof(SliderEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.Category("Sprite Layer 0")]
        public float SpriteDensityMin_0 {
			get { return m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(0).DensityMin; }
			set	{ m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(0).DensityMin = value; }
		}

        ///<summary>
        /// Gets or sets the density scale component of the 0th sprite layer
        ///</summary>
        [System.ComponentModel.Description("Sprite Layer 0 Density Scale")]
        [SliderRange(MinValue = 0, Factor = 1, MaxValue = 10000)]
        [System.ComponentModel.Editor(typeof(SliderEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.Category("Sprite Layer 0")]
		public float SpriteDensityScale_0 {
			get { return m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(0).DensityScale; }
			set	{ m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(0).DensityScale = value; }
		}

        ///<summary>
        /// Gets or sets the density size component of the 0th sprite layer
        ///</summary>
        [System.ComponentModel.Description("Sprite Layer 0 Density Size")]
        [SliderRange(MinValue = 0, Factor = 1, MaxValue = 10000)]
        [System.ComponentModel.Editor(typeof(SliderEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.Category("Sprite Layer 0")]
		public float SpriteDensitySize_0 {
			get { return m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(0).DensitySize; }
			set	{ m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(0).DensitySize = value; }
		}

        ///<summary>
        /// Gets or sets the density start component of the 0th sprite layer
        ///</summary>
        [System.ComponentModel.Description("Sprite Layer 0 Density Start")]
        [SliderRange(MinValue = 0, Factor = 1, MaxValue = 10000)]
        [System.ComponentModel.Editor(typeof(SliderEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.Category("Sprite Layer 0")]
		public float SpriteDensityStart_0 {
			get { return m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(0).DensityStart; }
			set	{ m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(0).DensityStart = value; }
		}

        ///<summary>
        /// Gets or sets the texture component of the 0th sprite layer
        ///</summary>
        [System.ComponentModel.Description("Sprite Layer 0 Texture")]
        [System.ComponentModel.Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.Category("Sprite Layer 0")]
        public string SpriteTexture_0 {
			get { return m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(0).SpriteTexture; }
			set	{ m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(0).SpriteTexture = value; }
		}

        ///<summary>
        /// Gets or sets the alpha component of the 1st sprite layer
        ///</summary>
        [System.ComponentModel.Description("Sprite Layer 1 Alpha component")]
        [System.ComponentModel.Editor(typeof(SliderEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [SliderRange(MinValue = 0, Factor = 100, MaxValue = 100)]
        [System.ComponentModel.Category("Sprite Layer 1")]
		public float SpriteAlpha_1 {
			get { return m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(1).SpriteAlpha; }
			set	{ m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(1).SpriteAlpha = value; }
		}

        ///<summary>
        /// Gets or sets the blue component of the 1st sprite layer
        ///</summary>
        [System.ComponentModel.Description("Sprite Layer 1 Blue component")]
        [System.ComponentModel.Editor(typeof(SliderEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [SliderRange(MinValue = 0, Factor = 100, MaxValue = 100)]
        [System.ComponentModel.Category("Sprite Layer 1")]
		public float SpriteBlue_1 {
			get { return m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(1).SpriteBlue; }
			set	{ m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(1).SpriteBlue = value; }
		}

        ///<summary>
        /// Gets or sets the green component of the 1st sprite layer
        ///</summary>
        [System.ComponentModel.Description("Sprite Layer 1 Green component")]
        [System.ComponentModel.Editor(typeof(SliderEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [SliderRange(MinValue = 0, Factor = 100, MaxValue = 100)]
        [System.ComponentModel.Category("Sprite Layer 1")]
		public float SpriteGreen_1 {
			get { return m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(1).SpriteGreen; }
			set	{ m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(1).SpriteGreen = value; }
		}

        ///<summary>
        /// Gets or sets the red component of the 1st sprite layer
        ///</summary>
        [System.ComponentModel.Description("Sprite Layer 1 Red component")]
        [System.ComponentModel.Editor(typeof(SliderEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [SliderRange(MinValue = 0, Factor = 100, MaxValue = 100)]
        [System.ComponentModel.Category("Sprite Layer 1")]
		public float SpriteRed_1 {
			get { return m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(1).SpriteRed; }
			set	{ m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(1).SpriteRed = value; }
		}

        ///<summary>
        /// Gets or sets the scale component of the 1st sprite layer
        ///</summary>
        [System.ComponentModel.Description("Sprite Layer 1 Scale")]
        [System.ComponentModel.Editor(typeof(SliderEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.Category("Sprite Layer 1")]
        [SliderRange(MinValue = 0, Factor = 1, MaxValue = 10000)]
        public float SpriteScale_1 {
			get { return m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(1).SpriteScale; }
			set	{ m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(1).SpriteScale = value; }
		}

        ///<summary>
        /// Gets or sets the density minimum component of the 1st sprite layer
        ///</summary>
        [System.ComponentModel.Description("Sprite Layer 1 DensityMin")]
        [SliderRange(MinValue = 0, Factor = 1, MaxValue = 10000)]
        [System.ComponentModel.Editor(typeof(SliderEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.Category("Sprite Layer 1")]
        public float SpriteDensityMin_1 {
			get { return m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(1).DensityMin; }
			set	{ m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(1).DensityMin = value; }
		}

        ///<summary>
        /// Gets or sets the density scale component of the 1st sprite layer
        ///</summary>
        [System.ComponentModel.Description("Sprite Layer 1 Density Scale")]
        [SliderRange(MinValue = 0, Factor = 1, MaxValue = 10000)]
        [System.ComponentModel.Editor(typeof(SliderEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.Category("Sprite Layer 1")]
        public float SpriteDensityScale_1 {
			get { return m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(1).DensityScale; }
			set	{ m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(1).DensityScale = value; }
		}

        ///<summary>
        /// Gets or sets the density size component of the 1st sprite layer
        ///</summary>
        [System.ComponentModel.Description("Sprite Layer 1 Density Size")]
        [SliderRange(MinValue = 0, Factor = 1, MaxValue = 10000)]
        [System.ComponentModel.Editor(typeof(SliderEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.Category("Sprite Layer 1")]
		public float SpriteDensitySize_1 {
			get { return m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(1).DensitySize; }
			set	{ m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(1).DensitySize = value; }
		}

        ///<summary>
        /// Gets or sets the density start component of the 1st sprite layer
        ///</summary>
        [System.ComponentModel.Description("Sprite Layer 1 Density Start")]
        [SliderRange(MinValue = 0, Factor = 1, MaxValue = 10000)]
        [System.ComponentModel.Editor(typeof(SliderEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.Category("Sprite Layer 1")]
		public float SpriteDensityStart_1 {
			get { return m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(1).DensityStart; }
			set	{ m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(1).DensityStart = value; }
		}

        ///<summary>
        /// Gets or sets the texture component of the 1st sprite layer
        ///</summary>
        [System.ComponentModel.Description("Sprite Layer 1 Texture")]
        [System.ComponentModel.Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.Category("Sprite Layer 1")]
        public string SpriteTexture_1 {
			get { return m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(1).SpriteTexture; }
			set	{ m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(1).SpriteTexture = value; }
		}

        ///<summary>
        /// Gets or sets the alpha component of the 2nd sprite layer
        ///</summary>
        [System.ComponentModel.Description("Sprite Layer 2 Alpha component")]
        [System.ComponentModel.Editor(typeof(SliderEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [SliderRange(MinValue = 0, Factor = 100, MaxValue = 100)]
        [System.ComponentModel.Category("Sprite Layer 2")]
		public float SpriteAlpha_2 {
			get { return m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(2).SpriteAlpha; }
			set	{ m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(2).SpriteAlpha = value; }
		}

        ///<summary>
        /// Gets or sets the blue component of the 2nd sprite layer
        ///</summary>
        [System.ComponentModel.Description("Sprite Layer 2 Blue component")]
        [SliderRange(MinValue = 0, Factor = 100, MaxValue = 100)]
        [System.ComponentModel.Editor(typeof(SliderEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.Category("Sprite Layer 2")]
		public float SpriteBlue_2 {
			get { return m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(2).SpriteBlue; }
			set	{ m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(2).SpriteBlue = value; }
		}

        ///<summary>
        /// Gets or sets the green component of the 2nd sprite layer
        ///</summary>
        [System.ComponentModel.Description("Sprite Layer 2 Green component")]
        [System.ComponentModel.Editor(typeof(SliderEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [SliderRange(MinValue = 0, Factor = 100, MaxValue = 100)]
        [System.ComponentModel.Category("Sprite Layer 2")]
		public float SpriteGreen_2 {
			get { return m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(2).SpriteGreen; }
			set	{ m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(2).SpriteGreen = value; }
		}

        ///<summary>
        /// Gets or sets the red component of the 2nd sprite layer
        ///</summary>
        [System.ComponentModel.Description("Sprite Layer 2 Red component")]
        [System.ComponentModel.Editor(typeof(SliderEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [SliderRange(MinValue = 0, Factor = 100, MaxValue = 100)]
        [System.ComponentModel.Category("Sprite Layer 2")]
		public float SpriteRed_2 {
			get { return m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(2).SpriteRed; }
			set	{ m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(2).SpriteRed = value; }
		}

        ///<summary>
        /// Gets or sets the scale component of the 2nd sprite layer
        ///</summary>
        [System.ComponentModel.Description("Sprite Layer 2 Scale")]
        [System.ComponentModel.Editor(typeof(SliderEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.Category("Sprite Layer 2")]
        [SliderRange(MinValue = 0, Factor = 1, MaxValue = 10000)]
        public float SpriteScale_2 {
			get { return m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(2).SpriteScale; }
			set	{ m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(2).SpriteScale = value; }
		}

        ///<summary>
        /// Gets or sets the density minimum of teh 2nd sprite layer
        ///</summary>
        [System.ComponentModel.Description("Sprite Layer 2 DensityMin")]
        [SliderRange(MinValue = 0, Factor = 1, MaxValue = 10000)]
        [System.ComponentModel.Editor(typeof(SliderEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.Category("Sprite Layer 2")]
        public float SpriteDensityMin_2 {
			get { return m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(2).DensityMin; }
			set	{ m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(2).DensityMin = value; }
		}

        ///<summary>
        /// Gets or sets the density scale of the 2nd sprite layer
        ///</summary>
        [System.ComponentModel.Description("Sprite Layer 2 Density Scale")]
        [SliderRange(MinValue = 0, Factor = 1, MaxValue = 10000)]
        [System.ComponentModel.Editor(typeof(SliderEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.Category("Sprite Layer 2")]
        public float SpriteDensityScale_2 {
			get { return m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(2).DensityScale; }
			set	{ m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(2).DensityScale = value; }
		}

        ///<summary>
        /// Gets or sets the density size of the 2nd sprite layer
        ///</summary>
        [System.ComponentModel.Description("Sprite Layer 2 Density Size")]
        [SliderRange(MinValue = 0, Factor = 1, MaxValue = 10000)]
        [System.ComponentModel.Editor(typeof(SliderEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.Category("Sprite Layer 2")]
		public float SpriteDensitySize_2 {
			get { return m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(2).DensitySize; }
			set	{ m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(2).DensitySize = value; }
		}

        ///<summary>
        /// Gets or sets the density start of the 2nd sprite layer
        ///</summary>
        [System.ComponentModel.Description("Sprite Layer 2 Density Start")]
        [SliderRange(MinValue = 0, Factor = 1, MaxValue = 10000)]
        [System.ComponentModel.Editor(typeof(SliderEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.Category("Sprite Layer 2")]
		public float SpriteDensityStart_2 {
			get { return m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(2).DensityStart; }
			set	{ m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(2).DensityStart = value; }
		}

        ///<summary>
        /// Gets or sets the texture of the 2nd sprite layer
        ///</summary>
        [System.ComponentModel.Description("Sprite Layer 2 Texture")]
        [System.ComponentModel.Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.Category("Sprite Layer 2")]
        public string SpriteTexture_2 {
			get { return m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(2).SpriteTexture; }
			set	{ m_Fluid.RenderingOptions.Sprite.GetFluidSpriteLayer(2).SpriteTexture = value; }
		}

        ///<summary>
        /// Gets or sets the refraction type
        ///</summary>
        [System.ComponentModel.Category("Sprite")]
        public string SpriteRefractType {
			get { return m_Fluid.RenderingOptions.Sprite.RefractType; }
			set	{ m_Fluid.RenderingOptions.Sprite.RefractType = value; }
		}

        ///<summary>
        /// Gets or sets the sprite shader
        ///</summary>
        [System.ComponentModel.Category("Sprite")]
        public string SpriteShader {
			get { return m_Fluid.RenderingOptions.Sprite.SpriteShader; }
			set	{ m_Fluid.RenderingOptions.Sprite.SpriteShader = value; }
		}

        ///<summary>
        /// Gets or sets the sprite sort setting
        ///</summary>
        [System.ComponentModel.Category("Sprite")]
        public bool SpriteSort {
			get { return m_Fluid.RenderingOptions.Sprite.SpriteSort; }
			set	{ m_Fluid.RenderingOptions.Sprite.SpriteSort = value; }
		}

        ///<summary>
        /// Gets or sets the sprite material refract setting
        ///</summary>
        [System.ComponentModel.Category("Sprite")]
        public bool SpriteRefract {
			get { return m_Fluid.RenderingOptions.Sprite.SpriteRefract; }
			set	{ m_Fluid.RenderingOptions.Sprite.SpriteRefract = value; }
		}
        #endregion

        //----------------------------- SURFACE 2D
        #region Surface 2D

        ///<summary>
        /// Gets or sets the surface 2d fluid texture
        ///</summary>
        [System.ComponentModel.Category("Surface2D")]
        [System.ComponentModel.Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string SurfaceFluidTexture {
			get { return m_Fluid.RenderingOptions.Surface2d.FluidTexture; }
			set	{ m_Fluid.RenderingOptions.Surface2d.FluidTexture = value; }
		}

        ///<summary>
        /// Gets or sets the shader technique
        ///</summary>
        [System.ComponentModel.Category("Surface2D")]
        public string ShaderTechnique {
			get { return m_Fluid.RenderingOptions.Surface2d.ShaderTechnique; }
			set	{ m_Fluid.RenderingOptions.Surface2d.ShaderTechnique = value; }
		}

        ///<summary>
        /// Gets or sets the number of iterations to smooth the surface
        ///</summary>
        [System.ComponentModel.Category("Surface2D")]
        public uint SmoothingIterations {
			get { return m_Fluid.RenderingOptions.Surface2d.SmoothingIterations; }
			set	{ m_Fluid.RenderingOptions.Surface2d.SmoothingIterations = value; }
		}

        ///<summary>
        /// Gets or sets the surface fade time
        ///</summary>
        [System.ComponentModel.Category("Surface2D")]
        public float SurfaceFadeTime {
			get { return m_Fluid.RenderingOptions.Surface2d.SurfaceFadeTime; }
			set	{ m_Fluid.RenderingOptions.Surface2d.SurfaceFadeTime = value; }
		}

        ///<summary>
        /// Gets or sets the 2d surface's level
        ///</summary>
        [System.ComponentModel.Category("Surface2D")]
        public uint SurfaceLevel {
			get { return m_Fluid.RenderingOptions.Surface2d.SurfaceLevel; }
			set	{ m_Fluid.RenderingOptions.Surface2d.SurfaceLevel = value; }
		}

        ///<summary>
        /// Gets or sets the radius of the avg fluid density metaly ball
        ///</summary>
        [System.ComponentModel.Category("Surface2D")]
        public float SurfaceRadius {
			get { return m_Fluid.RenderingOptions.Surface2d.SurfaceRadius; }
			set	{ m_Fluid.RenderingOptions.Surface2d.SurfaceRadius = value; }
		}

        ///<summary>
        /// Gets or sets the 2d surface's spacing
        ///</summary>
        [System.ComponentModel.Category("Surface2D")]
        public float SurfaceSpacing {
			get { return m_Fluid.RenderingOptions.Surface2d.SurfaceSpacing; }
			set	{ m_Fluid.RenderingOptions.Surface2d.SurfaceSpacing = value; }
		}
        #endregion

        //----------------------------- EMITTER
        #region Emmitter

        ///<summary>
        /// Gets the emitters
        ///</summary>
		public ScriptingSystem.MNxFluidEmitter[] Emitters {
			// The setter is empty, so assigning to Emitters is ignored. The array itself comes
			// from the loaded fluid.
			get { return m_Fluid.Emitters; }
			set { }
		}

        ///<summary>
        /// Gets or sets the emitter rate
        ///</summary>
        [System.ComponentModel.Category("Emitter")]
        [SliderRange(MaxValue = 1000, MinValue = 0, Factor=1.0f)]
        [System.ComponentModel.Editor(typeof(SliderEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public float Rate
		{
			get { if (m_Fluid.Emitters[0] != null)
					return m_Fluid.Emitters[0].Rate;
				return 0;
				}
			set
			{ if (m_Fluid.Emitters[0] != null)
					m_Fluid.Emitters[0].Rate = value;
				}
        }

        ///<summary>
        /// Togles whether to cull the novodex fluid in the view frustum
        ///</summary>
        public bool AllowFluidFrustumCulling
        {
            // This is the only property here that tolerates a missing fluid. It reads false and
            // ignores writes until m_Fluid exists.
            get { return m_Fluid != null && m_Fluid.AllowFluidFrustumCulling; }
            set {
                if (m_Fluid != null)
                {
                    m_Fluid.AllowFluidFrustumCulling = value;
                }
            }
        }

        ///<summary>
        /// Gets the emitter dimention X
        ///</summary>
        [System.ComponentModel.Category("Emitter")]
		public float DimensionX
		{
			get { if (m_Fluid.Emitters[0] != null)
					return m_Fluid.Emitters[0].DimensionX;
				return 0;
				}
		}

        ///<summary>
        /// Gets the emitter dimention Y
        ///</summary>
        [System.ComponentModel.Category("Emitter")]
        public float DimensionY
		{
			get { if (m_Fluid.Emitters[0] != null)
					return m_Fluid.Emitters[0].DimensionY;
				return 0;
				}
		}

        ///<summary>
        /// Gets or sets the emitter's random angle
        ///</summary>
        [System.ComponentModel.Category("Emitter")]
        [SliderRange(MaxValue = 1000, MinValue = 0, Factor = 100.0f)]
        [System.ComponentModel.Editor(typeof(SliderEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public float RandomAngle
		{
			get { if (m_Fluid.Emitters[0] != null)
					return m_Fluid.Emitters[0].RandomAngle;
				return 0;
				}
			set { if (m_Fluid.Emitters[0] != null)
					m_Fluid.Emitters[0].RandomAngle = value;
				}
        }

        ///<summary>
        /// Gets or sets the emitter velocity magnitude
        ///</summary>
        [System.ComponentModel.Category("Emitter")]
        [SliderRange(MaxValue = 1000, MinValue = 0, Factor = 10.0f)]
        [System.ComponentModel.Editor(typeof(SliderEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public float FluidVelocityMagnitude
		{
			get { if (m_Fluid.Emitters[0] != null)
					return m_Fluid.Emitters[0].FluidVelocityMagnitude;
				return 0;
				}
			set { if (m_Fluid.Emitters[0] != null)
					m_Fluid.Emitters[0].FluidVelocityMagnitude = value;
				}
        }

        ///<summary>
        /// Gets or sets the emitter random pos
        ///</summary>
        [System.ComponentModel.Category("Emitter")]
        public MVector RandomPos {
			get { if (m_Fluid.Emitters[0] != null)
					return m_Fluid.Emitters[0].RandomPos;
				// When there is no first emitter, a default vector is returned, and writes are
				// dropped.
				return new MVector();
				}
			set { if (m_Fluid.Emitters[0] != null)
					m_Fluid.Emitters[0].RandomPos = value;
				}
        }

        ///<summary>
        /// Gets or sets the emitter's orientation
        ///</summary>
        [System.ComponentModel.Category("Emitter")]
        public MMatrix Orientation {
			get { if (m_Fluid.Emitters[0] != null)
					return m_Fluid.Emitters[0].Orientation;
				// When there is no first emitter, a default matrix is returned, and writes are
				// dropped.
				return new MMatrix();
				}
			set { if (m_Fluid.Emitters[0] != null)
					m_Fluid.Emitters[0].Orientation = value;
				}
        }
        #endregion

        //----------------------------- RENDERING OPTIONS
        #region Rendering Options

        ///<summary>
        /// Gets or sets the fluid blur count
        ///</summary>
        [System.ComponentModel.Category("Rendering Options")]
        [SliderRange(MaxValue = 100, MinValue = 0, Factor = 1.0f)]
        [System.ComponentModel.Editor(typeof(SliderEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public uint BlurCount {
			get { return m_Fluid.RenderingOptions.BlurCount; }
			set	{ m_Fluid.RenderingOptions.BlurCount = value; }
		}

        ///<summary>
        /// Gets or sets the fluid life
        ///</summary>
        [System.ComponentModel.Category("Rendering Options")]
        [SliderRange(MaxValue = 10000, MinValue = 0, Factor = 1000.0f)]
        [System.ComponentModel.Editor(typeof(SliderEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public float FluidLife {
			get { return m_Fluid.RenderingOptions.FluidLife; }
			set	{ m_Fluid.RenderingOptions.FluidLife = value; }
		}

        ///<summary>
        /// Gets or sets the fluid scale
        ///</summary>
        [System.ComponentModel.Category("Rendering Options")]
        [SliderRange(MaxValue = 1000, MinValue = 0, Factor = 100.0f)]
        [System.ComponentModel.Editor(typeof(SliderEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public float FluidScale {
			get { return m_Fluid.RenderingOptions.FluidScale; }
			set	{ m_Fluid.RenderingOptions.FluidScale = value; }
		}

        ///<summary>
        /// Gets or sets the fluid's position scale
        ///</summary>
        [System.ComponentModel.Category("Rendering Options")]
        [SliderRange(MaxValue = 1000, MinValue = 0, Factor = 100.0f)]
        [System.ComponentModel.Editor(typeof(SliderEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public float FluidPosScale {
			get { return m_Fluid.RenderingOptions.FluidPosScale; }
			set	{ m_Fluid.RenderingOptions.FluidPosScale = value; }
		}

        ///<summary>
        /// Gets or sets the refraction distance
        ///</summary>
        [System.ComponentModel.Category("Rendering Options")]
        [SliderRange(MaxValue = 1000, MinValue = 0, Factor = 1000.0f)]
        [System.ComponentModel.Editor(typeof(SliderEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public float RefractDistance {
			get { return m_Fluid.RenderingOptions.RefractDistance; }
			set	{ m_Fluid.RenderingOptions.RefractDistance = value; }
		}

        ///<summary>
        /// Gets or sets the refraction strength
        ///</summary>
        [System.ComponentModel.Category("Rendering Options")]
        [SliderRange(MaxValue = 5000, MinValue = 0, Factor = 1000.0f)]
        [System.ComponentModel.Editor(typeof(SliderEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public float RefractStrength {
			get { return m_Fluid.RenderingOptions.RefractStrength; }
			set	{ m_Fluid.RenderingOptions.RefractStrength = value; }
		}

        ///<summary>
        /// Gets or sets the fluid mode
        ///</summary>
        [System.ComponentModel.Category("Rendering Options")]
        public MFluidRenderMode Mode {
			get { return m_Fluid.RenderingOptions.Mode; }
			set	{ m_Fluid.RenderingOptions.Mode = value; }
		}

        ///<summary>
        /// Gets or sets whether to clip the fuid region
        ///</summary>
        [System.ComponentModel.Category("Rendering Options")]
        public bool ShowClipRegion {
			get { return m_Fluid.RenderingOptions.ShowClipRegion; }
			set	{ m_Fluid.RenderingOptions.ShowClipRegion = value; }
		}

        ///<summary>
        /// Gets or sets whether to display the z axis as up
        ///</summary>
        [System.ComponentModel.Category("Rendering Options")]
        public bool Zup {
			get { return m_Fluid.RenderingOptions.Zup; }
			set	{ m_Fluid.RenderingOptions.Zup = value; }
		}
        #endregion

		/// <summary>
		/// Once per tick, this lazily assigns the default effect when not running as the game and
		/// no file has been accepted yet. It then copies the actor's rotation and location into the
		/// fluid, so that moving the actor moves the fluid.
		/// </summary>
		public override void Tick()	{
            // The check relies on the loaded flag, not on m_Fluid, so a source whose fluid was
            // evicted by the limit is not reloaded here.
            if (!MHelpers.IsGameApp() && !loaded)
            {
                FileName = DefaultFEF;
            }
            if (m_Fluid != null)
            {
                m_Fluid.Transformation = new MMatrix(Rotation, Location);
            }
		}
	}
}
