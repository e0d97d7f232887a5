/*
 * Provides an editor-only actor that drives the map builder service through its generation phases
 * and shows their progress on screen. The Start button turns on exploration. Each Tick then
 * forwards the display flags to the builder and, as the builder reports each phase done, switches
 * on the next one: exploration, then analysis, then graph generation, then complete. PostRender
 * draws a status line for whichever phase flags are set. Finish, a missing builder or running
 * inside the game app re-enables editor selection and ends the actor.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using ScriptingSystem;
using System.ComponentModel;
using System.Drawing.Design;
using AI;

[Browsable(true)]
public class KynapsePathDataGenerator : MActor
{
	///////////////////////////////////////////////////////////////////////////
	// CLASSDATA are static members, please use, but
	// don't change -->
	///////////////////////////////////////////////////////////////////////////

	public static string ClassName = "KynapsePathDataGenerator";
	private static bool HasCached = false;
	private static MModel StaticModel = MPrecacher.PrecacheModel(ClassName, @"Arrow.reb");

	// <--

	// Editor toolbar
	public System.Windows.Forms.ToolStrip m_ToolBar;

	///////////////////////////////////////////////////////////////////////////
	// Called at game start only when editing/playing game and before any actors
	// are constructed using this new operator.
	///////////////////////////////////////////////////////////////////////////
	public static new void Precache()
	{
		HasCached = MPrecacher.Precache(ClassName, HasCached);
	}


	///////////////////////////////////////////////////////////////////////////
	// Builds the editor toolbar
	///////////////////////////////////////////////////////////////////////////
	public void BuildGui()
	{
		// The toolbar is made at most once, only outside the game app and only when the container
		// exists; otherwise m_ToolBar stays null.
		if (!MHelpers.IsGameApp() && m_ToolBar == null && MEditor.ToolBarsContainer != null)
		{
			m_ToolBar = new System.Windows.Forms.ToolStrip();
			m_ToolBar.Dock = DockStyle.None;
			m_ToolBar.Location = new Point(363, 22);
			m_ToolBar.TabIndex = 9;

			ToolStripSeparator separator = new ToolStripSeparator();
			m_ToolBar.Items.Add(separator);

			ToolStripButton start = new ToolStripButton("Start");
			start.DisplayStyle = ToolStripItemDisplayStyle.Text;
			start.Click += new EventHandler(start_Click);
			m_ToolBar.Items.Add(start);

			// Add separator
			separator = new ToolStripSeparator();
			m_ToolBar.Items.Add(separator);

			ToolStripButton finish = new ToolStripButton("Finish");
			finish.DisplayStyle = ToolStripItemDisplayStyle.Text;
			finish.Click += new EventHandler(finish_Click);
			m_ToolBar.Items.Add(finish);

			MEditor.ToolBarsContainer.ContentPanel.Controls.Add(m_ToolBar);


			m_ToolBar.Visible = true;
		}
	}


	#region Properties

	/// <summary>
	/// These flags are read on every Update and passed to the builder's render settings. By
	/// default, exploration points and the graph are shown and the obstacle mesh is hidden.
	/// </summary>
	[Browsable(true)]
	private bool ShowExploration
	{
		set
		{
			show_exploration = value;
		}
		get
		{
			return show_exploration;
		}
	}
	[Browsable(true)]
	private bool ShowGraph
	{
		set
		{
			show_graph = value;
		}
		get
		{
			return show_graph;
		}
	}
	[Browsable(true)]
	private bool ShowAIMesh
	{
		set
		{
			show_aimesh = value;
		}
		get
		{
			return show_aimesh;
		}
	}
	#endregion


	#region Ctor_Dtor

	///////////////////////////////////////////////////////////////////////////
	// Ctor
	///////////////////////////////////////////////////////////////////////////
	public KynapsePathDataGenerator(MWorld world)
		: base(world)
	{
		Precache();
		BuildGui();

		// Don't allow select/move in 
		MEditor.SelectionEnabled = false;

		// mode
		exploring = false;
		// All phase flags start off, so nothing is generated until Start is clicked.
		analysing = false;
		graphgen = false;

		// render modes
		show_exploration = true;
		show_graph = true;
		show_aimesh = false;

		// completed
		complete = false;


		// In the game app the actor ends itself at once. In the editor it gets a non-colliding
		// marker model instead.
		if (MHelpers.IsGameApp())
		{
			finish_Click(null, null); //destroy in game app
		}
		else
		{
			// instanciate my model
			MyModel = new MModel();
			StaticModel.CreateNewInstance(MyModel);
			PhysicsFlags = (PHYSICS_FLAGS)(PHYSICS_FLAGS.PHYSICS_WITHOUT_COLLISION);
		}
	}
	#endregion

	// Map Builder
	private MKynapseMapBuilder m_mapBuilder;

	#region Exploration
	/// <summary>
	/// Phase flags set by StartExploring and Update and read by DisplayProgress to choose the
	/// status text.
	/// </summary>
	private bool exploring;
	private bool analysing;
	private bool graphgen;
	#endregion

	private bool show_exploration;
	private bool show_graph;
	private bool show_aimesh;

	private bool complete;

	#region Callbacks
	///////////////////////////////////////////////////////////////////////////

	///////////////////////////////////////////////////////////////////////////
	void StartExploring()
	{
		// Requires m_mapBuilder, which Tick sets on its first call. From here Update takes over,
		// moving through the later phases.
		m_mapBuilder.SetDoExploration(true);
		exploring = true;
	}

	// Returns progress from 0 to 100
	float GetAnalysisProgress()
	{
		// Scales the builder's painting progress to a percentage; for example, 0.25 becomes 25.
		return 100.0f * m_mapBuilder.GetPaintingProgress();
	}

	///////////////////////////////////////////////////////////////////////////
	///////////////////////////////////////////////////////////////////////////
	void DisplayProgress()
	{
		// Each set flag draws its own message, and all messages share the screen position 10,10.
		if (exploring)
		{
			string message = "PathData Generator is Exploring";
			MCanvas.Textf(0, MHelpers.FullBrightColor, 10, 10, message);
		}

		if (analysing)
		{
			string message = "PathData Generator is analysing: ";
			message += GetAnalysisProgress().ToString();
			message += "%% complete";
			MCanvas.Textf(0, MHelpers.FullBrightColor, 10, 10, message);
		}

		if (graphgen)
		{
			string message = "PathData Generator is generating/Optimizing graph";
			MCanvas.Textf(0, MHelpers.FullBrightColor, 10, 10, message);
		}

		if (complete)
		{
			string message = "PathData Generator is done";
			MCanvas.Textf(0, MHelpers.FullBrightColor, 10, 10, message);
		}
	}

	///////////////////////////////////////////////////////////////////////////

	///////////////////////////////////////////////////////////////////////////
	///////////////////////////////////////////////////////////////////////////
	void Update()
	{

		if (show_exploration)
		{
			// Render settings are sent again on every tick, so a changed flag takes effect on the
			// next Tick.
			m_mapBuilder.SetDoRenderPointsMode((sbyte)EXPLORATION_RENDERING_MODE.RENDER_POINTS);
		}
		else
		{
			m_mapBuilder.SetDoRenderPointsMode((sbyte)EXPLORATION_RENDERING_MODE.DONT_RENDER);
		}

		m_mapBuilder.SetDoRenderGraph(show_graph);
		m_mapBuilder.SetDoRenderObstacles(show_aimesh);

		//
		// check stuff
		//

		if (m_mapBuilder.IsExplorationCompleted())
		{
			// These completion checks run on every tick in this order. Within one pass, a later
			// finished phase clears the flag an earlier check just set: once obstacles are done,
			// analysing is set true here and back to false below, leaving only the latest phase
			// flagged.
			exploring = false;
			analysing = true;
			m_mapBuilder.SetDoAnalysis(true);
		}

		if (m_mapBuilder.IsObstaclesCompleted())
		{
			analysing = false;
			graphgen = true;
			m_mapBuilder.SetDoGraphGen(true);
		}

		// Final phase: from here on, complete stays true and the done message is drawn.
		if (m_mapBuilder.IsGraphGenCompleted())
		{
			graphgen = false;
			complete = true;
		}
	}

	///////////////////////////////////////////////////////////////////////////
	///////////////////////////////////////////////////////////////////////////
	public override void Tick()
	{
		// The builder service is fetched on the first Tick, and Update runs only on later ticks
		// once it exists.
		if (m_mapBuilder == null)
		{
			m_mapBuilder = (MKynapseMapBuilder)MKynapseAI.GetService(WorldServices.MAP_BUILDER);

			// Without the service the generator closes itself.
			if (m_mapBuilder == null)
				finish_Click(null, null);
		}
		else
		{
			Update();
		}
		base.Tick(); // let base do its thing at the end
	}

	public override void PostRender(MCamera camera)
	{
		// Status text is drawn before the base post-render runs.
		DisplayProgress();
		base.PostRender(camera);
	}

	// user iterface calbacks
	///////////////////////////////////////////////////////////////////////////
	///////////////////////////////////////////////////////////////////////////
	private void start_Click(object obj, System.EventArgs e)
	{
		StartExploring();
	}

	///////////////////////////////////////////////////////////////////////////
	///////////////////////////////////////////////////////////////////////////
	private void finish_Click(object obj, System.EventArgs e)
	{
		// The toolbar is only hidden here; DisposeResources removes and disposes it.
		if (m_ToolBar != null)
		{
			m_ToolBar.Visible = false;
		}

		MEditor.UnSelectAll();
		MEditor.SelectionEnabled = true;
		LifeTime = 0; //destroy it in editor allso
	}

	///////////////////////////////////////////////////////////////////////////
	///////////////////////////////////////////////////////////////////////////
	protected override void DisposeResources() // do any unmanaged resource cleanups
	{
        // The toolbar is removed from the container before it is disposed. The field is then
        // nulled, so a repeated call skips this block.
        if (m_ToolBar != null)
        {
            MEditor.ToolBarsContainer.ContentPanel.Controls.Remove(m_ToolBar);
            m_ToolBar.Dispose();
            m_ToolBar = null;
        }
		base.DisposeResources(); // always call BASE last
	}
	#endregion


}
