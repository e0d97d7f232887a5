/*
 * Runs a simulated cloth actor. Its property-grid settings fill a cloth descriptor, and Tick uses
 * that descriptor to build the physics cloth, either from a loaded model or as a generic
 * width-by-height sheet, on the tick after the actor first ticks. Each later tick pushes the
 * distance cap, attaches the cloth once, refreshes its mesh at a rate that falls with camera
 * distance, and applies the stored constant or wind acceleration. With a separate physics scene,
 * ResynchShapesInSoftware mirrors nearby networked actors into that scene as kinematic copies. A
 * static list of live cloths lets StaticShoot and StaticExplode reach all of them, and in the
 * editor stopping the simulation tears the cloth down and restores the saved position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms.Design;
    using System.ComponentModel;
    using System.Drawing.Design;
    using System.Drawing.Imaging;
    using System.Windows.Forms;

using ScriptingSystem;

/// <summary>
/// Marked browsable so the editor's property grid shows the settings grouped under "Cloth
/// Properties".
/// </summary>
[Browsable(true)]
public class Cloth: MActor
{
/// <summary>
/// The physics cloth; null until the second tick builds it, and set back to null when the editor
/// stops the simulation or the actor is disposed.
/// </summary>
public MNxCloth	cloth ;
	/// <summary>
	/// One entry of the mark-and-sweep table in SynchedShapes: the source actor's physics body, its
	/// copy in the separate scene, the key it is stored under, and whether this pass found it
	/// again.
	/// </summary>
	public class SynchShapes
	{
		/// <summary>
		/// The copy starts null and unfound; ResynchShapesInSoftware fills nxClothActor and sets
		/// the flag once the copy is created.
		/// </summary>
		public SynchShapes (MNxActor nxActorIn, int keyIn)
		{
			nxActor = nxActorIn;
			nxClothActor = null;
			foundThisPass = false;
			Key = keyIn;
		}
		
		public MNxActor nxActor;
		public MNxActor nxClothActor;
		public bool foundThisPass;
		public int Key;
	};
	public static string ClassName = "Cloth";
	/// <summary>
	/// Every Cloth adds itself here on construction and removes itself in DisposeResources, so
	/// StaticShoot and StaticExplode reach each live instance.
	/// </summary>
	private static List<Cloth> ClothList = new List<Cloth>();
	public static bool ClothPitPlaneCreated = false;
	public static MNxActor ClothPitPlane = null;
	/// <summary>
	/// Precached once at type initialisation; it is the default material for a generic sheet when
	/// SetMaterial gave no override.
	/// </summary>
	public static MMaterial CoronaTex = MPrecacher.PrecacheMaterial(Cloth.ClassName, "FabricMat.xml");
    private static bool initStatics = false;
    private static bool HasCached = false;
	
	public static bool UseSeperateScene = false;
	/// <summary>
	/// Maps an actor's s_actorKey to its SynchShapes entry, so each nearby actor gets at most one
	/// copy in the separate scene.
	/// </summary>
	private Hashtable SynchedShapes = new Hashtable ();
	
	/// <summary>
	/// Every new instance rewrites the shared UseSeperateScene flag from the current PhysX setting,
	/// so all cloths follow the most recent construction.
	/// </summary>
	public Cloth(MWorld world) : base(world)
	{
        Precache();
		GhostObject = true;
		StaticObject = true;
        ForceBSPUpdate = true;
		Location.Set(0, 0, 0);
		AutoUpdateModelTransformation = false;
		MyModel = null;
		
		UseSeperateScene = MNxPhysics.PhysXEnabled;
		
		// In the game with cloths turned off in preferences, the actor gets a lifetime of 0.
		if (!GamePrefs.Instance.EnableCloths && MHelpers.IsGameApp())
			this.LifeTime = 0;
		
		ClothList.Add(this);
	}
	
	
	[Category("Cloth Properties"),Editor(typeof(FileNameEditor), typeof(System.Drawing.Design.UITypeEditor)),Description("Model for Cloth.")]
	public string ModelXMLFileName {
		get {
			return m_ModelXMLFileName;
		}
		set {
			// LastIndexOf returns -1 when there is no backslash, so Substring(0) keeps the whole
			// name; "Models\\Flag.xml" becomes "Flag.xml".
			value = value.Substring(value.LastIndexOf("\\")+1);						//Don't leave the "...Models\Facepalm.xml" crap.
			m_ModelXMLFileName = value;
			// Only outside the game is the model reloaded right away, disposing any previous one
			// first; in the game DeserializationComplete does the load.
			if (!MHelpers.IsGameApp() && m_ModelXMLFileName.Length > 0)			//Also the reason why I don't do this on deseriealization.
            {
                if (MyModel != null)
				{
                    MyModel.Dispose();
                    MyModel = null;
                }
				
                MyModel = new MModel();
                MyModel.Load(m_ModelXMLFileName, true);
            }
		}
	}
	public string m_ModelXMLFileName = "";
	
	/// <summary>
	/// Like the other descriptor settings, this is read only when Tick builds the cloth, so a
	/// change has no effect on a live cloth until it is rebuilt. Width and height are used only for
	/// the generic sheet, when no model is loaded.
	/// </summary>
	[Description("Width of the cloth in meters. (if not using loaded Model)")]
	[Category("Cloth Properties")]
	public float ClothWidth {
		get {
			return m_ClothWidth;
		}
		set {
			m_ClothWidth = value;
		}
	}
	private float m_ClothWidth = 12.0f;
	
	/// <summary>
	/// Scales the shot direction in ShootMe; a unit direction with the default of 10 pushes the hit
	/// vertex with a force of length 10.
	/// </summary>
	[Category("Cloth Properties"),Description("When shot force multiplier.")]
	public float ClothForceMultiplier {
		get {
			return m_ClothForceMultiplier;
		}
		set {
			m_ClothForceMultiplier = value;
		}
	}
	private float m_ClothForceMultiplier = 10.0f;
	
	[Category("Cloth Properties"),Description("When exploded force multiplier.")]
	public float ClothForceExplodeMultiplier {
		get {
			return m_ClothForceExplodeMultiplier;
		}
		set {
			m_ClothForceExplodeMultiplier = value;
		}
	}
	private float m_ClothForceExplodeMultiplier = 10.0f;
	
	
	[Description("Height of the cloth in meters. (if not using loaded Model)")]
	[Category("Cloth Properties")]
	public float ClothHeight {
		get {
			return m_ClothHeight;
		}
		set {
			m_ClothHeight = value;
		}
	}
	private float m_ClothHeight = 5.0f;
	
	[Category("Cloth Properties")]
	[Description("Density of the cloth (mass per area).")]
	public float ClothDensity {
		get {
			return m_ClothDensity;
		}
		set {
			m_ClothDensity = value;
		}
	}
	private float m_ClothDensity = 0.5f;
	
	[Description("Thickness of the cloth collision detection depth.")]
	[Category("Cloth Properties")]
	public float Thickness {
		get {
			return m_Thickness;
		}
		set {
			m_Thickness= value;
		}
	}
	private float m_Thickness= 0.45f;
	
	[Description("Stiffness of cloth bending.")]
	[Category("Cloth Properties")]
	public float SleepLinearVelocity {
		get {
			return m_SleepLinearVelocity;
		}
		set {
			m_SleepLinearVelocity = value;
		}
	}
	private float m_SleepLinearVelocity = -1f;
	
	[Description("Stiffness of cloth bending.")]
	[Category("Cloth Properties")]
	public float BendingStiffness {
		get {
			return m_BendingStiffness;
		}
		set {
			m_BendingStiffness = value;
		}
	}
	private float m_BendingStiffness = 0.1f;
	
	[Description("Stiffness of cloth stretching.")]
	[Category("Cloth Properties")]
	public float StretchingStiffness {
		get {
			return m_StretchingStiffness;
		}
		set {
			m_StretchingStiffness= value;
		}
	}
	private float m_StretchingStiffness= 1.0f;
	
	[Category("Cloth Properties"),Description("Friction of the cloth.")]
	public float ClothFriction {
		get {
			return m_ClothFriction;
		}
		set {
			m_ClothFriction = value;
		}
	}
	private float m_ClothFriction = 0.1f;
	
	[Category("Cloth Properties"),Description("Max Cloth Physics Distance.")]
	public float MaxClothPhysicsDistance {
		get {
			return m_MaxClothPhysicsDistance;
		}
		set {
			m_MaxClothPhysicsDistance = value;
		}
	}
	/// <summary>
	/// Unlike most settings, this is pushed to the live cloth on every tick, so edits take effect
	/// without a rebuild.
	/// </summary>
	private float m_MaxClothPhysicsDistance = 100000f;
	
	[Category("Cloth Properties")]
	[Description("Number of simulation steps used for the cloth. More is slower, but yields better accuracy.")]
	public int SolverIterations {
		get {
			return m_SolverIterations;
		}
		set {
			m_SolverIterations = value;
		}
	}
	private int m_SolverIterations = 1;
	
	/// <summary>
	/// Upper end of the mesh refresh rate; it is also the interval divisor whenever the camera is
	/// within ClothStartUpdateDistance.
	/// </summary>
	[Category("Cloth Properties"),Description("Max Ammount of Times the cloth can update it visuals per second (binormals, tangents, and normals) (1-60)")]
	public int NormBiTangUpdatesPerSecondMax {
		get {
			return m_NormBiTangUpdatesPerSecondMax;
		}
		set {
			m_NormBiTangUpdatesPerSecondMax = value;
		}
	}
	private int m_NormBiTangUpdatesPerSecondMax = 60;
	
	/// <summary>
	/// Lower bound of the refresh rate and the rate used at or beyond ClothEndUpdateDistance.
	/// </summary>
	[Category("Cloth Properties"),Description("Min Ammount of Times the cloth can update it visuals per second (binormals, tangents, and normals) (1-60)")]
	public int NormBiTangUpdatesPerSecondMin {
		get {
			return m_NormBiTangUpdatesPerSecondMin;
		}
		set {
			m_NormBiTangUpdatesPerSecondMin = value;
		}
	}
	private int m_NormBiTangUpdatesPerSecondMin= 10;
	
	[Category("Cloth Properties"),Description("Where cloth start to slowly degrade the updating of visuals.")]
	public int ClothStartUpdateDistance {
		get {
			return m_ClothStartUpdateDistance;
		}
		set {
			m_ClothStartUpdateDistance = value;
		}
	}
	private int m_ClothStartUpdateDistance = 50;
	
	[Category("Cloth Properties"),Description("Where cloth ends and NormBiTangUpdatesPerSecondMin will be used as the update.")]
	public int ClothEndUpdateDistance {
		get {
			return m_ClothEndUpdateDistance;
		}
		set {
			m_ClothEndUpdateDistance= value;
		}
	}
	private int m_ClothEndUpdateDistance = 800;
	
	[Category("Cloth Properties"),Description("Defines a factor for the impulse transfer from cloth to colliding rigid bodies in the range of 0 to 1.")]
	public float CollisionResponseCoefficient {
		get {
			return m_CollisionResponseCoefficient;
		}
		set {
			m_CollisionResponseCoefficient = value;
		}
	}
	private float m_CollisionResponseCoefficient = 0.01f;
	
	[Category("Cloth Properties"),Description("Cloth Tear Factor 0 - Inf. (Default 1.5)")]
	public float TearFactor {
		get {
			return m_TearFactor;
		}
		set {
			m_TearFactor = value;
		}
	}
	private float m_TearFactor = 1.5f;
	
	[Category("Cloth Properties"),Description("Defines a factor for the impulse transfer from cloth to attached rigid bodies in the range of 0 to 1.")]
	public float AttachmentResponseCoefficient {
		get {
			return m_AttachmentResponseCoefficient;
		}
		set {
			m_AttachmentResponseCoefficient = value;
		}
	}
	private float m_AttachmentResponseCoefficient = 0.01f;
	
	[Category("Cloth Properties"),Description("Spring damping of the cloth in the range 0 to 1.")]
	public float DampingCoefficient {
		get {
			return m_DampingCoefficient;
		}
		set {
			m_DampingCoefficient = value;
		}
	}
	private float m_DampingCoefficient = 0.5f;
	
	[Category("Cloth Properties"),Description("Enable/disable gravity. If off, the cloth is not subject to the gravitational force of the rigid body scene.")]
	public bool ClothGravity {
		get {
			return m_ClothGravity;
		}
		set {
			m_ClothGravity = value;
		}
	}
	private bool m_ClothGravity = true;
	
	[Category("Cloth Properties"),Description("Enable/disable bending resistance. Select the bending resistance through NxClothDesc.bendingStiffness. Two bending modes can be selected via the NX_CLF_BENDING_ORTHO flag.")]
	public bool ClothBending {
		get {
			return m_ClothBending;
		}
		set {
			m_ClothBending = value;
		}
	}
	private bool m_ClothBending = true;
	
	[Category("Cloth Properties"),Description("When Rendered it Updates the tangents.")]
	public bool UpdateTangents {
		get {
			return m_UpdateTangents;
		}
		set {
			m_UpdateTangents = value;
		}
	}
	private bool m_UpdateTangents = true;
	
	[Category("Cloth Properties"),Description("When Rendered it Updates the binormals.")]
	public bool UpdateBinormals {
		get {
			return m_UpdateBinormals;
		}
		set {
			m_UpdateBinormals = value;
		}
	}
	private bool m_UpdateBinormals = true;
	
	[Category("Cloth Properties"),Description("When Rendered it Updates the normals.")]
	public bool UpdateNormals {
		get {
			return m_UpdateNormals;
		}
		set {
			m_UpdateNormals = value;
		}
	}
	private bool m_UpdateNormals = true;
	
	[Category("Cloth Properties"),Description("Enable/disable orthogonal bending resistance. This flag has an effect only if NX_CLF_BENDING is set. If NX_CLF_BENDING_ORTHO is not set, bending is modeled via an additional distance constraint. This mode is fast but not independent of stretching resistance. If NX_CLF_BENDING_ORTHO is set, bending is modeled via an angular spring between adjacent triangles. This mode is slower but independent of stretching resistance.")]
	public bool ClothBendingOrtho {
		get {
			return m_ClothBendingOrtho;
		}
		set {
			m_ClothBendingOrtho= value;
		}
	}
	private bool m_ClothBendingOrtho = true;
	
	[Category("Cloth Properties"),Description("Enable/disable collision detection and handling between different pieces of cloth and within a single piece of cloth.")]
	public bool SelfCollision {
		get {
			return m_SelfCollision;
		}
		set {
			m_SelfCollision = value;
		}
	}
	private bool m_SelfCollision;
	
	[Category("Cloth Properties"),Description("Enable/disable cloth capability of being torn.")]
	public bool Tearable {
		get {
			return m_Tearable;
		}
		set {
			m_Tearable = value;
		}
	}
	private bool m_Tearable;
	
	[Description("Enable/disable pressure simulation. Note: Pressure simulation only produces meaningful results for closed meshes.")]
	[Category("Cloth Properties")]
	public bool ClothPressure {
		get {
			return m_ClothPressure;
		}
		set {
			m_ClothPressure = value;
		}
	}
	private bool m_ClothPressure;
	
	[Category("Cloth Properties")]
	[Description("Whether Cloth Spawns Attatched to Shapes.")]
	public bool ClothSpawnAttatched {
		get {
			return m_ClothSpawnAttatched;
		}
		set {
			m_ClothSpawnAttatched = value;
		}
	}
	private bool m_ClothSpawnAttatched;
	
	[Category("Cloth Properties"),Description("Whether Cloth affects the physics of Rigid Body Objects it collides with.")]
	public bool TwoWayCollisions {
		get {
			return m_TwoWayCollisions;
		}
		set {
			m_TwoWayCollisions = value;
		}
	}
	private bool m_TwoWayCollisions;
	
	[Description("Whether Cloth affects the physics of Rigid Body Objects it attaches to.")]
	[Category("Cloth Properties")]
	public bool TwoWayAttachment {
		get {
			return m_TwoWayAttachment;
		}
		set {
			m_TwoWayAttachment = value;
		}
	}
	private bool m_TwoWayAttachment;
	
	[Description("Enable/disable damping of internal velocities.")]
	[Category("Cloth Properties")]
	public bool Damping {
		get {
			return m_Damping;
		}
		set {
			m_Damping = value;
		}
	}
	private bool m_Damping;
	
	/// <summary>
	/// When off in the game, Tick uses the enlarged static box from DeserializationComplete,
	/// shifted to the current Location, instead of a dynamic one.
	/// </summary>
	[Category("Cloth Properties"),Description("Whether cloth updates its bbox dynamically or only uses static Model BBox.")]
	public bool UpdateBBox {
		get {
			return m_UpdateBBox;
		}
		set {
			m_UpdateBBox= value;
		}
	}
	private bool m_UpdateBBox = true;
	
/// <summary>
/// Position saved before the simulation runs; the editor restores it after the simulation stops.
/// </summary>
public	MVector LastLocation = new MVector(0.0f, 0.0f, 0.0f);		//Last Location of Cloth Actor

private MVector LastClothLocation = new MVector();

/// <summary>
/// Left null unless DeserializationComplete runs in the game with UpdateBBox off; Tick checks for
/// null before using them.
/// </summary>
private MVector ClothBoxMin;
private MVector ClothBoxMax;
	
/// <summary>
/// Set at the end of every enabled tick; because creation requires it, the cloth is built on the
/// second tick, not the first.
/// </summary>
public bool HasTicked ;

/// <summary>
/// Set on each simulated tick so that, once the editor stops the simulation, Location goes back to
/// LastLocation exactly once.
/// </summary>
private bool		ResetLocation;
/// <summary>
/// Cleared when the cloth is built, so the attachment step after base.Tick runs one more time on
/// the first simulated frame and then stops.
/// </summary>
private bool		ClothAttatchedFrame;

/// <summary>
/// Set by ExplodeMe so the next tick skips the constant acceleration; Tick clears it afterwards.
/// </summary>
private bool	JustExploded;

private MNxShape attatchedTo;

/// <summary>
/// Runs the class precache once per process, guarded by initStatics; the constructor calls it for
/// every instance.
/// </summary>
public static void Precache()
{
	if (!initStatics)
    {
		HasCached = MPrecacher.Precache(ClassName, HasCached);

		initStatics = true;
	}
}

public bool UpdateClothVisuals = true;

public override void DeserializationComplete()
{
	base.DeserializationComplete();
        // In the game the model is loaded here, not in the ModelXMLFileName setter, which skips
        // loading there.
        if (MHelpers.IsGameApp() && ModelXMLFileName.Length > 0)
        {
            MyModel = new MModel();
            MyModel.Load(m_ModelXMLFileName,true);
			
			if(!UpdateBBox)
			{
				// The transform uses rotation only, so the box is relative to the actor's origin;
				// Tick adds Location later. A Min of (-2,-1,-2) becomes (-3,-1.5,-3), then y
				// becomes -2.25.
				this.MyModel.SetTransform(Rotation);		//Initialize the model in world space to get its real BBox.
				this.ClothBoxMin = MyModel.GetWorldBBox().Min* (1.5f);					//So cloth doesn't do more work than it should do. Also so it doesn't pop.
				this.ClothBoxMin.y *= (1.5f);
				this.ClothBoxMax = MyModel.GetWorldBBox().Max* (1.5f);
			}
			
			// The model is then placed at the actor's full pose.
			MyModel.SetTransform(Rotation, Location);	
        }
}


public override void Tick()
{
	
	// With cloths disabled, the method returns before base.Tick, so HasTicked stays false and no
	// cloth is ever built.
	if(!GamePrefs.Instance.EnableCloths)
		return;
		
		
	GhostObject = true;
		
	// The copies are kept in sync before any cloth exists and while it is active; an inactive
	// cloth leaves them where they are.
	if(UseSeperateScene)
	{
		if(this.cloth==null)
		{
			
			this.ResynchShapesInSoftware();
		}
		
		else if(cloth.IsActive())
		{
			this.ResynchShapesInSoftware();
		}
	}
		
	// Editor only: while the simulation is stopped, the cloth is torn down and the actor behaves
	// as a plain posed model.
	if(MNxPhysics.SimulationStopped && !MHelpers.IsGameApp())
	{
		if(ResetLocation)
		{
			this.Location = new MVector(LastLocation);
			ResetLocation = false;
		}
		
		if(cloth!=null)
		{
			cloth.CleanUp();
			cloth=null;
			if (MyModel != null)
				{
                    MyModel.Dispose();
                    MyModel = null;
                }
				
				// Assigning the property to itself runs its setter, which reloads the model from
				// file outside the game.
				ModelXMLFileName = ModelXMLFileName;
		}
		
		LastLocation = new MVector(Location);
		// Without a file name, MyModel stays null after the teardown above.
		if(ModelXMLFileName.Length>0)
			MyModel.SetTransform(Rotation, Location);
			
		base.Tick();
		return;
	}

	// Builds the cloth once, on the first tick after HasTicked has been set.
	if (this.HasTicked && cloth == null)
	{
		// Outside the game, the model is reloaded fresh from file, so a sheet from a previous run
		// is not reused.
		if (!MHelpers.IsGameApp())
		{
		if (MyModel != null)
			{
                MyModel.Dispose();
                MyModel = null;
            }
			
			if(m_ModelXMLFileName != "")
			{
				MyModel = new MModel();
                MyModel.Load(m_ModelXMLFileName, true);
			}
			
		}
		
		MMatrix mat = new MMatrix (Rotation, Location);
		
		// Stores the starting pose for the restore that follows an editor stop.
		LastLocation = new MVector(Location);
		cloth = new MNxCloth();
		
		MNxClothDesc nxClothDesc = new MNxClothDesc();
			
		nxClothDesc.density				= this.m_ClothDensity;
		nxClothDesc.thickness			= this.m_Thickness;
		nxClothDesc.bendingStiffness	= this.m_BendingStiffness;
		nxClothDesc.stretchingStiffness	= this.m_StretchingStiffness;
		nxClothDesc.friction			= this.m_ClothFriction;
		nxClothDesc.solverIterations = this.m_SolverIterations;
		nxClothDesc.collisionResponseCoefficient = this.m_CollisionResponseCoefficient;
		nxClothDesc.attachmentResponseCoefficient = this.m_AttachmentResponseCoefficient;
		nxClothDesc.dampingCoefficient = this.m_DampingCoefficient;		
		nxClothDesc.tearFactor			= this.m_TearFactor;


		nxClothDesc.Flags = 0;					//http://www.ageia.com/physx/api/2.6.1/d9/dd3/_nx_cloth_8h.html
		if (this.m_ClothGravity)
			nxClothDesc.Flags |= (1<<5);																	// NX_CLOTH_GRAVITY
		if (this.m_ClothBending)	
			nxClothDesc.Flags |= (1<<6);																	//NX_CLOTH_BENDING
		if (this.m_ClothBendingOrtho)	
			nxClothDesc.Flags |= (1<<7);																	//NX_CLOTH_BENDING_ORTHO
		if (this.m_SelfCollision)
			nxClothDesc.Flags |= (1<<3);																	//NX_CLOTH_SELFCOLLISION
 		if (this.m_ClothPressure)	
			nxClothDesc.Flags |= (1 << 0);																	// 1
		if (this.m_TwoWayCollisions)	
			nxClothDesc.Flags |= (1<<9);																	// TWOWAY COLLISIONS :D
		if (this.m_Damping)	
			nxClothDesc.Flags |= (1 << 8);																	// Damping
		if (this.m_Tearable)	
			nxClothDesc.Flags |= (1 << 12);																	//Tearable Cloth. 

        nxClothDesc.sleepLinearVelocity = m_SleepLinearVelocity;
		nxClothDesc.GlobalPose = mat;
		
		// A loaded model supplies the mesh; otherwise a flat sheet is generated from ClothWidth,
		// ClothHeight and ClothDensity, and a new empty MModel is bound to the cloth to draw it.
		if(this.MyModel != null)
		{
			//Model was loaded for cloth.
			
			if(UseSeperateScene)
			{
				this.cloth.CreateCloth(MyModel, nxClothDesc, MNxPhysics.GetFxScene());
			}
			else
				this.cloth.CreateCloth(MyModel, nxClothDesc);
		}
		else
		{
			
			if(UseSeperateScene)
				cloth.CreateGenericCloth(ClothWidth, ClothHeight, ClothDensity, nxClothDesc, MNxPhysics.GetFxScene());
			else
				cloth.CreateGenericCloth(ClothWidth, ClothHeight, ClothDensity, nxClothDesc);
			
			// matOverride from SetMaterial takes precedence over the shared default material.
			if (matOverride != null)
				cloth.GenerateClothMesh(matOverride);
			else
				cloth.GenerateClothMesh(CoronaTex);
		
		
					MyModel = new MModel();
					cloth.SetMModel(MyModel);
					MyModel.SetTransform(MHelpers.IdentityMatrix);
		}
		
		// In editor mode the collision box comes from the model's world box with an identity
		// transform.
		if(MHelpers.EditorMode)
		{
			MyModel.SetTransform(MHelpers.IdentityMatrix);
			CollisionBox = MyModel.GetWorldBBox();
		}
		
		// Attaching is done here right after creation and again once after base.Tick, with two-way
		// or one-way interaction chosen by TwoWayAttachment.
		ClothAttatchedFrame = false;
		if(ClothSpawnAttatched)
		{
			if(this.m_TwoWayAttachment)
				cloth.AttachToCollidingShapes(MNxClothInteractionMode.TWOWAY);
			else	
				cloth.AttachToCollidingShapes(MNxClothInteractionMode.ONEWAY);
		}
		
		if(attatchedTo!=null)
		{
			cloth.AttatchToShape(attatchedTo);
		}
		
	}
	
	
	base.Tick();
	
	// The rest of the work runs only on ticks where a cloth exists, which includes the tick that
	// just built it.
	if (this.HasTicked && cloth!=null)
		{
		cloth.MaxClothPhysicsDistance = this.m_MaxClothPhysicsDistance;
		
		if(ClothSpawnAttatched||this.attatchedTo!=null)
			if(!ClothAttatchedFrame)
			{
				ClothAttatchedFrame = true;
				if(ClothSpawnAttatched)
				{
					if(this.m_TwoWayAttachment)
						cloth.AttachToCollidingShapes(MNxClothInteractionMode.TWOWAY);
					else	
						cloth.AttachToCollidingShapes(MNxClothInteractionMode.ONEWAY);
				}
		
				if(attatchedTo!=null)
				{
					cloth.AttatchToShape(attatchedTo);
				}
			}
			
		
		float wantedUpdates = this.NormBiTangUpdatesPerSecondMax;
		
		// Camera falloff: within ClothStartUpdateDistance the rate is
		// NormBiTangUpdatesPerSecondMax; beyond it the rate falls linearly from Max at Start to
		// NormBiTangUpdatesPerSecondMin at End (distance capped at End), floored at Min. With
		// defaults 60/10/50/800, a camera at 800 m gives 10 updates per second, and at 300 m
		// gives about 43.
		float camDist = (MCameraHandler.GetCameraLocation()-this.Location).Length();
		if(camDist>this.ClothStartUpdateDistance)
		{
			if(camDist>ClothEndUpdateDistance)
				camDist = ClothEndUpdateDistance;
			   
			// Equal or inverted start and end distances would divide by zero or by a negative
			// span, so the minimum rate is used directly.
			if(ClothEndUpdateDistance > ClothStartUpdateDistance)
				wantedUpdates = NormBiTangUpdatesPerSecondMax - (NormBiTangUpdatesPerSecondMax - NormBiTangUpdatesPerSecondMin) * (camDist - ClothStartUpdateDistance) / (float)(ClothEndUpdateDistance - ClothStartUpdateDistance);
			else
				wantedUpdates = NormBiTangUpdatesPerSecondMin;
			if(wantedUpdates<NormBiTangUpdatesPerSecondMin)
				wantedUpdates = NormBiTangUpdatesPerSecondMin;
		}
		
		// Accumulates frame time; the normal, tangent and binormal flags are set only when more
		// than 1/wantedUpdates seconds have built up. At 60 that is about 0.0167 s, and at 10 it
		// is 0.1 s.
		DeltaTimeCount+=MHelpers.DeltaTime;
		
		if(UpdateClothVisuals)
		{
			bool update = false;
			if(DeltaTimeCount > (1f/wantedUpdates))
			{
				update = true;
				DeltaTimeCount = 0.0f;
			}
			
			// Flag 16 is always sent. The bits for tangents, binormals and normals are added only
			// when their property is on and the interval has elapsed.
			UInt32 flags = 0;
			
			flags |= 16;
			
			
			// A dynamic bbox (flag 8) is used when UpdateBBox is on or outside the game. Otherwise
			// the static box from DeserializationComplete is offset by the current Location; when
			// ClothBoxMin and ClothBoxMax were not filled there, the dynamic bbox is used as well.
			if(UpdateBBox || !MHelpers.IsGameApp() || ClothBoxMin == null || ClothBoxMax == null)
			flags |=8;
			else
			{
				// The static box is offset by the current Location because DeserializationComplete
				// computed it around the origin.
				MyModel.SetUserBBox(ClothBoxMin+Location, ClothBoxMax+Location);
			}
			
			
			if (UpdateTangents)
			{
				if(update)
					flags |= 2;
			}

			if (UpdateBinormals)			
			{
				if(update)
					flags |= 4;
			}

			if (UpdateNormals)			
			{
				if(update)
					flags |= 1;
			}
			
			cloth.UpdateClothMesh(flags ,MCameraHandler.GetCamera(), Location);
		}
		
		
			// ResetLocation is set so that an editor stop restores LastLocation.
			LastClothLocation = cloth.GetLocation();
			ResetLocation = true;
			// Skipped on the tick after an explosion, so the blast push is not mixed with the
			// constant acceleration that frame.
			if(!JustExploded)
			{
				if(IsAccelerationWind)
				{
					// Wind mode rotates the stored acceleration about Y by a fresh random amount
					// between 0 and 30 each tick.
					MMatrix random = new MMatrix();
					random.RotateY((float)MHelpers.random.NextDouble()*30);
        	        cloth.AddAccelerationToCloth(random*this.accelerationConstant);
				}else
        	        cloth.AddAccelerationToCloth(this.accelerationConstant);
			}
			
			// The model is kept at identity after the cloth update.
			MyModel.SetTransform(MHelpers.IdentityMatrix);
			JustExploded = false;
        }
			
		HasTicked = true;
	
}

/// <summary>
/// Mark-and-sweep over the separate scene. Every entry is marked unfound, nearby networked actors
/// are copied in or moved, and entries still unmarked are then released.
/// </summary>
public void ResynchShapesInSoftware()
{
	
	// Only actors within 20 units of the cloth's Location are considered.
	List<MActor> actorsInSphere = this.MyWorld.EnumerateActorsInSphere(this.Location ,20.0f);
	ICollection coll = this.SynchedShapes.Values;
	foreach (object obj in coll)
	{
		Cloth.SynchShapes synch = (Cloth.SynchShapes)obj;
		synch.foundThisPass = false;
	}
	
	foreach (MActor actor in actorsInSphere)
	{
		bool isKinematic = false;
		if(actor is Cloth)
			continue;
		
		if(!(actor is MNetworkActor))
			continue;
		
		MNxActor nxActor = actor.GetNxActor();
		
		// Players contribute their kinematic box's rigid body instead of their own physics actor.
		if(actor is PlayerBase)
		{
			isKinematic = true;
			nxActor = ((PlayerBase)actor).KinematicFXBox.rigidBody;
		}
		if(nxActor==null)
			continue;

		if(!this.SynchedShapes.Contains(actor.s_actorKey))
		{
			Cloth.SynchShapes synch = new Cloth.SynchShapes(nxActor, actor.s_actorKey);
			
			MNxActorDesc actorDesc = new MNxActorDesc();
			nxActor.SaveToDesc(actorDesc);
			
			MNxBodyDesc bodyDesc = new MNxBodyDesc();
			nxActor.SaveBodyToDesc(bodyDesc);
			
			actorDesc.Body = bodyDesc;
			
			ArrayList shapeList = nxActor.GetShapes();
			// An actor without shapes gets no entry, so it is tried again on the next pass.
			if(shapeList.Count == 0)
				continue;
				
				
			// Only the first shape is copied, and only boxes, spheres, capsules and convex meshes.
			// Other types leave the descriptor without a shape.
			switch(((MNxShape)shapeList[0]).ShapeType)
			{
			case MNxShapeType.NX_SHAPE_BOX:
			{	
				MNxBoxShapeDesc boxDesc = new MNxBoxShapeDesc();
				MNxBoxShape storedBox = new MNxBoxShape((MNxShape)shapeList[0]);
				storedBox.saveToDesc(boxDesc);
				actorDesc.AddShapeDesc(boxDesc);
			}	
			break;
			case MNxShapeType.NX_SHAPE_SPHERE:
			{
				MNxSphereShapeDesc sphereDesc = new MNxSphereShapeDesc();
				MNxSphereShape storedSphere = new MNxSphereShape((MNxShape)shapeList[0]);
				storedSphere.saveToDesc(sphereDesc);
				actorDesc.AddShapeDesc(sphereDesc);
			}	
			break;
			case MNxShapeType.NX_SHAPE_CAPSULE:
			{
				MNxCapsuleShapeDesc capDesc = new MNxCapsuleShapeDesc();
				MNxCapsuleShape storedCap = new MNxCapsuleShape((MNxShape)shapeList[0]);
				storedCap.saveToDesc(capDesc);
				actorDesc.AddShapeDesc(capDesc);
			}	
			break;
			case MNxShapeType.NX_SHAPE_CONVEX:
			{
				MNxConvexMeshShapeDesc convexDesc = new MNxConvexMeshShapeDesc();
				MNxConvexShape storedConvex = new MNxConvexShape((MNxShape)shapeList[0]);
				storedConvex.saveToDesc(convexDesc);
				actorDesc.AddShapeDesc(convexDesc);
			}	
			break;
			
			}
			
			// For players, the copied description is replaced by a fresh body of mass 1 at the
			// actor's position, carrying the first shape read as a box.
			if(isKinematic)
			{
				actorDesc 			= new MNxActorDesc();
				actorDesc.GlobalPose.m3 	= new MVector(nxActor.Position);
				
				bodyDesc 		= new MNxBodyDesc();
				bodyDesc.Mass 	= 1.0f;
				actorDesc.Body 	= bodyDesc;
				
				
				MNxBoxShapeDesc boxDesc = new MNxBoxShapeDesc();
					MNxBoxShape storedBox = new MNxBoxShape((MNxShape)shapeList[0]);
					storedBox.saveToDesc(boxDesc);
				actorDesc.AddShapeDesc(boxDesc);
				
			}
			
			// An invalid description creates nothing, and the actor is tried again on later
			// passes.
			if(!actorDesc.Valid)
				continue;

			synch.nxClothActor = MNxPhysics.GetFxScene().CreateActor(actorDesc);
			// Marked found at creation so the sweep below does not release it right away.
			synch.foundThisPass = true;
			
				// Created kinematic, so the copy is moved by setting its pose rather than by
				// simulation.
				synch.nxClothActor.RaiseBodyFlag(MNxBodyFlag.NX_BF_KINEMATIC);	//Until Potential explosure...
			
			// For known actors, the branch below only re-marks the entry and copies the actor's
			// Location and Rotation onto its copy.
			this.SynchedShapes.Add(actor.s_actorKey, synch);
		}
		else
		{
			((Cloth.SynchShapes)this.SynchedShapes[actor.s_actorKey]).foundThisPass = true;
			((Cloth.SynchShapes)this.SynchedShapes[actor.s_actorKey]).nxClothActor.Position = new MVector(actor.Location);
			((Cloth.SynchShapes)this.SynchedShapes[actor.s_actorKey]).nxClothActor.Orientation = new MMatrix(actor.Rotation);
		}
		
	}	
	
	// Removing from a Hashtable while enumerating it throws, so each pass removes one stale entry
	// and then restarts the enumeration until a full pass removes nothing.
	bool removed = true;
	while(removed)
	{
		removed = false;
		coll = this.SynchedShapes.Values;
		foreach (object obj in coll)
		{
			Cloth.SynchShapes synch = (Cloth.SynchShapes)obj;
			if(synch.foundThisPass)
				continue;
				
			MNxPhysics.GetFxScene().ReleaseActor(synch.nxClothActor);
				
			this.SynchedShapes.Remove(synch.Key);
			removed = true;
			break;
		}
	}
}



/// <summary>
/// Replaces the model directly; it decides between the model and the generic sheet only if set
/// before the cloth is built.
/// </summary>
public void SetModel(MModel modelIn)
{
	this.MyModel = modelIn;
}

public MMaterial matOverride;

/// <summary>
/// Read only when a generic sheet's mesh is generated, so it must be set before the cloth is built.
/// </summary>
public void SetMaterial(MMaterial matIn)
{
	this.matOverride = matIn;
}

/// <summary>
/// Used at creation and on the first frame after it; setting it later has no effect on a cloth that
/// has already attached.
/// </summary>
public void AttatchToShape(MNxShape shapeIn)
{
	attatchedTo = shapeIn;
}

public MVector accelerationConstant = new MVector(0,0,0);
public bool IsAccelerationWind = false;
/// <summary>
/// Copies the vector and turns wind mode off, so Tick applies it unrotated every tick.
/// </summary>
public void AddAccelerlationConstant(MVector accelIn)
{
	IsAccelerationWind = false;
	this.accelerationConstant = new MVector(accelIn);
}

/// <summary>
/// Like AddAccelerlationConstant, but Tick rotates the vector randomly about Y before applying it.
/// </summary>
public void AddWindAccelerlationConstant(MVector accelIn)
{
	IsAccelerationWind = true;
	this.accelerationConstant = new MVector(accelIn);
}


/// <summary>
/// Seconds accumulated since the last normal, tangent and binormal refresh; reset to 0 when one
/// happens.
/// </summary>
float DeltaTimeCount;

/// <summary>
/// Broadcasts a shot to every live cloth; each one does its own ray test.
/// </summary>
public static void StaticShoot(MVector shootPosition, MVector shootDirection)
{
	for(int i = 0; i < ClothList.Count ; i++)
	{
		ClothList[i].ShootMe(shootPosition, shootDirection);
	}
}

/// <summary>
/// Broadcasts an explosion; each cloth outside the radius ignores it.
/// </summary>
public static void StaticExplode(MVector explodePosition, float exlodeRadius)
{
	for(int i = 0; i < ClothList.Count ; i++)
	{
		ClothList[i].ExplodeMe(explodePosition, exlodeRadius);
	}
}


public void ShootMe(MVector shootPosition, MVector shootDirection)
{
	if(cloth!=null)
	{
		MVector nothing = new MVector();
		// RayCast returns the hit vertex index, or -1 when the ray misses; the third argument is
		// passed but not read back.
		int value=cloth.RayCast(shootPosition,shootDirection,nothing);
		if(value!=-1)
		{
			// The force scales with shootDirection's length as well as the multiplier.
			cloth.AddWorldForceToVertex((shootDirection*this.ClothForceMultiplier),(uint)value);
		}
	}
}

public void ExplodeMe(MVector explodePosition, float explodeRadius)
{
	if(cloth!=null)
	{
		// Points from the blast to the cloth's actor Location, not to any vertex; a cloth exactly
		// at the radius returns early only if farther, so it receives a zero push.
		MVector local =  this.Location-explodePosition;
		float lenght = (this.Location-explodePosition).Length();
		if(lenght>explodeRadius)
			return;
		
		JustExploded = true;
		// The push fades with distance from the blast: a cloth at the centre gets the full
		// multiplier along the unit direction away from the blast, and one at the edge of the
		// radius gets none. With a radius of 10, distance 5 and multiplier 10, the push is 0.5·10 = 5.
		if(lenght>0)
			local = local.Normalized();
		cloth.AddAccelerationToCloth(local*(1f-lenght/explodeRadius)*this.m_ClothForceExplodeMultiplier);
	}
}

/// <summary>
/// Rendering defers fully to the base class; the cloth mesh is refreshed in Tick, not here.
/// </summary>
public override void OnRender(MCamera camera)
{
    base.OnRender(camera);
}

public override void PostRender(MCamera camera)
{
    base.PostRender(camera);
}
protected override void DisposeResources()
{

    // The cloth is released between two update cycles of both physics scenes, and the field is
    // cleared so no later call reaches it.
    if (cloth != null)
    {
        MNxPhysics.BeginNxUpdate();
        MNxPhysics.BeginFxUpdate();
        MNxPhysics.EndNxUpdate();
        MNxPhysics.EndFxUpdate();
		cloth.CleanUp();
		cloth=null;
        MNxPhysics.BeginNxUpdate();
        MNxPhysics.BeginFxUpdate();
        MNxPhysics.EndNxUpdate();
        MNxPhysics.EndFxUpdate();
    }
	
	ClothList.Remove(this);
	
	// The shared ClothPitPlane actor is released only when the last cloth is disposed, and the
	// created flag is cleared.
	if(ClothList.Count==0 && ClothPitPlaneCreated)
	{
		if(ClothPitPlane!=null)
			MNxPhysics.GetFxScene().ReleaseActor(ClothPitPlane);
		ClothPitPlaneCreated = false;
	}
		
		
    base.DisposeResources();
}

}	//Class
