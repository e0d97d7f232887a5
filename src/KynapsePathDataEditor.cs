/*
 * Provides an editor-only actor for hand-editing a named AI path graph. A toolbar adds vertices
 * and edges, selects the vertex nearest the camera and saves the graph to GraphPath. The graph
 * manager service is fetched on the first Tick, and each later tick copies the actor's location
 * onto the current vertex, so dragging the actor moves that vertex. Choosing a vertex through
 * CurrentVertexID moves the actor onto it and shifts the last two chosen vertices into
 * StartVertexID and EndVertexID, which the edge buttons then connect. Finish, or running inside
 * the game app, re-enables editor selection and ends the actor.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using ScriptingSystem;
using System.ComponentModel;
using System.Drawing.Design;
using AI;

[Browsable(true)]
public class KynapsePathDataEditor : MActor
{
	///////////////////////////////////////////////////////////////////////////
	// CLASSDATA are static members, please use, but
	// don't change -->
	///////////////////////////////////////////////////////////////////////////

	public static string ClassName = "KynapsePathDataEditor";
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
		// The toolbar is built at most once, only outside the game app and only when the toolbar
		// container exists. Otherwise m_ToolBar stays null, which is why finish_Click and
		// DisposeResources check it before use.
		if (!MHelpers.IsGameApp() && m_ToolBar == null && MEditor.ToolBarsContainer != null)
		{
			m_ToolBar = new System.Windows.Forms.ToolStrip();
			m_ToolBar.Dock = DockStyle.None;
			m_ToolBar.Location = new Point(363, 22);
			m_ToolBar.TabIndex = 9;

			ToolStripSeparator separator = new ToolStripSeparator();
			m_ToolBar.Items.Add(separator);

			ToolStripButton finish = new ToolStripButton("Finish");
			finish.DisplayStyle = ToolStripItemDisplayStyle.Text;
			finish.Click += new EventHandler(finish_Click);
			m_ToolBar.Items.Add(finish);

			// Add separator
			separator = new ToolStripSeparator();
			m_ToolBar.Items.Add(separator);

			ToolStripButton addvertex = new ToolStripButton("Add Vertex");
			addvertex.DisplayStyle = ToolStripItemDisplayStyle.Text;
			addvertex.Click += new EventHandler(AddVertex_Click);
			m_ToolBar.Items.Add(addvertex);

			ToolStripButton addedge = new ToolStripButton("Add Edge");
			addedge.DisplayStyle = ToolStripItemDisplayStyle.Text;
			addedge.Click += new EventHandler(AddEdge_Click);
			m_ToolBar.Items.Add(addedge);

			ToolStripButton addbiedge = new ToolStripButton("Add Bidirectional Edge");
			addbiedge.DisplayStyle = ToolStripItemDisplayStyle.Text;
			addbiedge.Click += new EventHandler(AddBiEdge_Click);
			m_ToolBar.Items.Add(addbiedge);

			ToolStripButton selectvertex = new ToolStripButton("Select Vertex");
			selectvertex.DisplayStyle = ToolStripItemDisplayStyle.Text;
			selectvertex.Click += new EventHandler(SelectVertex_Click);
			m_ToolBar.Items.Add(selectvertex);

			// Add separator
			separator = new ToolStripSeparator();
			m_ToolBar.Items.Add(separator);

			ToolStripButton savebutton = new ToolStripButton("Save");
			savebutton.DisplayStyle = ToolStripItemDisplayStyle.Text;
			savebutton.Click += new EventHandler(Save_Click);
			m_ToolBar.Items.Add(savebutton);

			// The toolbar lives in the editor's container panel, so DisposeResources has to remove
			// it from that same panel before disposing it.
			MEditor.ToolBarsContainer.ContentPanel.Controls.Add(m_ToolBar);

			m_ToolBar.Visible = true;
		}
	}


	#region Properties

	// Current vertexid
	private uint m_CurrentVertexID;

	[Browsable(true)]
	public uint CurrentVertexID
	{
		set
		{
			// The ID is accepted only if the vertex exists in the current graph, and in that case
			// AdjustActorLocation has already moved the actor onto it. On failure neither the
			// current ID nor the start/end pair changes.
			if (AdjustActorLocation(value))
			{
				m_CurrentVertexID = value;
				// Shifts the selection pair: the previous end becomes the start and the new ID
				// becomes the end. For example, choosing vertex 3 and then vertex 7 leaves Start 3
				// and End 7, so Add Edge links 3 to 7. Choosing the same vertex twice makes Start
				// and End equal.
				StartVertexID = EndVertexID;
				EndVertexID = m_CurrentVertexID;
			}
		}
		get
		{
			return m_CurrentVertexID;
		}
	}

	// Start vertex id
	private uint m_StartVertexID;

	[Browsable(true)]
	public uint StartVertexID
	{
		set
		{
			m_StartVertexID = value;
		}
		get
		{
			return m_StartVertexID;
		}
	}

	// End vertex id
	private uint m_EndVertexID;

	[Browsable(true)]
	public uint EndVertexID
	{
		set
		{
			m_EndVertexID = value;
		}
		get
		{
			return m_EndVertexID;
		}
	}


	// Graph name
	private string m_GraphName = "MoveGraph";
	[Browsable(true)]
	public string GraphName
	{
		set
		{
			m_GraphName = value;
		}
		get
		{
			return m_GraphName;
		}
	}

	// Graph path
	private string m_GraphPath = "C:\\RealitySVN\\Bin\\CellFactor\\Maps\\limbo_fuelingstation\\AI\\pathdata.pdl";
	[Browsable(true)]
	public string GraphPath
	{
		set
		{
			m_GraphPath = value;
		}
		get
		{
			return m_GraphPath;
		}
	}
	#endregion


	#region Ctor_Dtor

	///////////////////////////////////////////////////////////////////////////
	// Ctor
	///////////////////////////////////////////////////////////////////////////
	public KynapsePathDataEditor(MWorld world)
		: base(world)
	{
		Precache();
		// BuildGui runs before the game-app check below, but its own guard makes it do nothing
		// inside the game app.
		BuildGui();

		// Don't allow select/move in 
		MEditor.SelectionEnabled = false;

		// In the game app the actor ends itself at once through finish_Click. In the editor it
		// gets a see-through, non-colliding marker model instead.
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
			Opacity = 0.3f;
		}
	}
	#endregion

	// Graph manager
	private MKynapseGraphManager m_graphManager;

	#region Callbacks
	///////////////////////////////////////////////////////////////////////////
	///////////////////////////////////////////////////////////////////////////
	public override void Tick()
	{
		// The graph manager is looked up lazily on the first Tick. Until it is found, the else
		// branch that syncs vertex positions is never reached.
		if (m_graphManager == null)
		{
			// Once the manager is found, CurrentVertexID is set to 0. This selects vertex 0 and
			// moves the actor onto it, but only if that vertex exists.
			m_graphManager = (MKynapseGraphManager)MKynapseAI.GetService(WorldServices.GRAPH_MANAGER);

			// Simply reset vertex id
			CurrentVertexID = 0;
			
			// Without the graph service the editor cannot work, so it closes itself.
			if (m_graphManager == null)
				finish_Click(null, null);
		}
		else
		{
			// Runs on every tick after setup and pushes the actor's current location into the
			// selected vertex.
			AdjustVertexLocation();
		}
		base.Tick(); // let base do its thing at the end
	}

	/// <summary>
	/// Returns false without moving the actor when the manager, the graph named by GraphName or the
	/// vertex is missing. The CurrentVertexID setter uses this result to decide whether to accept
	/// the ID.
	/// </summary>
	private bool AdjustActorLocation(uint vertexID)
	{
		if (m_graphManager == null)
			return false;

		MKynapseSpatialGraph graph = m_graphManager.GetGraph(this.GraphName);

		if (graph == null)
			return false;

		MKynapseVertex vertex = graph.GetVertex(vertexID);

		if (vertex == null)
			return false;

		Location = vertex.GetPosition();
		return true;
	}

	private void AdjustVertexLocation()
	{
		MKynapseSpatialGraph graph = m_graphManager.GetGraph(this.GraphName);

		if (graph == null)
			return;

		MKynapseVertex startVertex = graph.GetVertex(CurrentVertexID);

		if (startVertex == null)
			return;

		// Writes the position only when it differs, so a vertex whose actor has not moved is left
		// untouched each tick.
		if (!Location.Cmp(startVertex.GetPosition()))
			startVertex.SetPosition(Location);
	}

	///////////////////////////////////////////////////////////////////////////
	///////////////////////////////////////////////////////////////////////////
	private void finish_Click(object obj, System.EventArgs e)
	{
		// The toolbar is only hidden here; it is removed and disposed in DisposeResources.
		if (m_ToolBar != null)
		{
			m_ToolBar.Visible = false;
		}

		MEditor.UnSelectAll();
		MEditor.SelectionEnabled = true;
		// The constructor turned selection off, and this restores it before the zero lifetime ends
		// the actor.
		LifeTime = 0; //destroy it in editor allso
	}

	///////////////////////////////////////////////////////////////////////////
	///////////////////////////////////////////////////////////////////////////
	private void AddVertex_Click(object obj, System.EventArgs e)
	{
		MKynapseSpatialGraph graph = m_graphManager.GetGraph(this.GraphName);

		if (graph == null)
			return;

		// Add the new vertex 4 meters in front of us
		MKynapseVertex vertex = graph.AddVertex(MCameraHandler.GetCameraLocation() +
			MCameraHandler.GetCameraDirection() * 4);

		// Selecting the new vertex moves the actor onto it and makes it the end of the edge pair,
		// with the previously selected vertex as the start.
		CurrentVertexID = vertex.GetId();
	}

	///////////////////////////////////////////////////////////////////////////
	///////////////////////////////////////////////////////////////////////////
	private void AddEdge_Click(object obj, System.EventArgs e)
	{
		MKynapseSpatialGraph graph = m_graphManager.GetGraph(this.GraphName);

		if (graph == null)
			return;

		// Links StartVertexID to EndVertexID in that one direction only. Nothing is added when
		// either vertex is missing.
		MKynapseVertex startVertex = graph.GetVertex(StartVertexID);

		if (startVertex == null)
			return;

		MKynapseVertex endVertex = graph.GetVertex(EndVertexID);

		if (endVertex == null)
			return;

		graph.AddEdge(startVertex, endVertex);
	}

	///////////////////////////////////////////////////////////////////////////
	///////////////////////////////////////////////////////////////////////////
	private void AddBiEdge_Click(object obj, System.EventArgs e)
	{
		MKynapseSpatialGraph graph = m_graphManager.GetGraph(this.GraphName);

		if (graph == null)
			return;

		MKynapseVertex startVertex = graph.GetVertex(StartVertexID);

		if (startVertex == null)
			return;

		MKynapseVertex endVertex = graph.GetVertex(EndVertexID);

		if (endVertex == null)
			return;

		// Adds the edge in both directions, so paths can cross it either way.
		graph.AddEdge(startVertex, endVertex);
		graph.AddEdge(endVertex, startVertex);
	}

	///////////////////////////////////////////////////////////////////////////
	///////////////////////////////////////////////////////////////////////////
	private void SelectVertex_Click(object obj, System.EventArgs e)
	{
		MKynapseSpatialGraph graph = m_graphManager.GetGraph(this.GraphName);

		if (graph == null)
			return;

		// The probe point sits 2 units ahead of the camera, and the vertex nearest to it is
		// selected.
		MVector cameraPosition = MCameraHandler.GetCameraLocation() +
			MCameraHandler.GetCameraDirection() * 2;

		// Starts at Int32.MaxValue so that any measured vertex replaces it. The strict less-than
		// below keeps the lower ID when two vertices tie.
		float distanceSquared = Int32.MaxValue;

		MKynapseVertex closestVertex = null;

		// Scans IDs 0 up to GetVertexCount()-1; an ID that yields no vertex is skipped.
		for (uint i = 0; i < graph.GetVertexCount(); i++)
		{
			MKynapseVertex checkVertex = graph.GetVertex(i);

			if (checkVertex != null)
			{
				float checkDistanceSquared = AIHelpers.GetDistance3D(checkVertex.GetPosition(), cameraPosition);

				if (checkDistanceSquared < distanceSquared)
				{
					distanceSquared = checkDistanceSquared;
					closestVertex = checkVertex;
				}
			}
		}

		// With no vertex found, the current selection is left as it was.
		if (closestVertex != null)
			CurrentVertexID = closestVertex.GetId();
	}

	///////////////////////////////////////////////////////////////////////////
	///////////////////////////////////////////////////////////////////////////
	private void Save_Click(object obj, System.EventArgs e)
	{
		MKynapseSpatialGraph graph = m_graphManager.GetGraph(this.GraphName);

		if (graph == null)
			return;

		// SaveV1 signals failure by returning false, and that is reported to the user in a message
		// box.
		if (!graph.SaveV1(this.GraphPath))
		{
			MessageBox.Show("Error saving graph");
		}
	}

	///////////////////////////////////////////////////////////////////////////
	///////////////////////////////////////////////////////////////////////////
	protected override void DisposeResources() // do any unmanaged resource cleanups
	{
        // The toolbar is removed from the editor container before it is disposed. The field is
        // then cleared, so a repeated call skips this block.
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
