// Stand-in for the game engine's scripting API (not the engine): AI middleware world, services and the per-tick AI run.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ScriptingSystem
{
    public enum WorldServices
    {
        MAP_BUILDER = 0,
        GRAPH_MANAGER = 1
    }

    public enum EXPLORATION_RENDERING_MODE
    {
        DONT_RENDER = 0,
        RENDER_POINTS = 1
    }

    public class MKynapseEntityDefinition
    {
        internal MKynapseEntityDefinition(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public static class MKynapseAI
    {
        private static bool s_WorldLoaded;
        private static string s_WorldFile = "";
        private static string s_DrawnGraph = "";
        private static MWorld s_CollisionWorld;
        private static bool s_UpdatePending;
        private static float s_LastDeltaTime;
        private static readonly List<MKynapseEntity> s_Entities = new List<MKynapseEntity>();
        private static readonly List<MKynapsePathObject> s_PathObjects = new List<MKynapsePathObject>();
        private static readonly Dictionary<string, MKynapseEntityDefinition> s_Definitions = new Dictionary<string, MKynapseEntityDefinition>();
        private static MKynapseGraphManager s_GraphManager = new MKynapseGraphManager();
        private static MKynapseMapBuilder s_MapBuilder = new MKynapseMapBuilder();

        // The AI world is "loaded" from NewWorld until DestroyWorld; no data file is read.
        public static bool IsWorldLoaded()
        {
            return s_WorldLoaded;
        }

        public static void NewWorld(string fileName)
        {
            s_WorldFile = fileName == null ? "" : fileName.Replace('\\', '/');
            s_WorldLoaded = true;
            s_GraphManager = new MKynapseGraphManager();
            s_MapBuilder = new MKynapseMapBuilder();
        }

        public static void DestroyWorld()
        {
            s_WorldLoaded = false;
            s_UpdatePending = false;
            s_CollisionWorld = null;
            s_Entities.Clear();
            s_PathObjects.Clear();
        }

        public static void SetCollisionWorld(MWorld world)
        {
            s_CollisionWorld = world;
        }

        public static void DrawGraph(string graphName)
        {
            s_DrawnGraph = graphName ?? "";
        }

        // The game calls this when the AI should run this tick; the run itself happens at the end of the world tick.
        public static void Update(float deltaTime)
        {
            s_LastDeltaTime = deltaTime;
            s_UpdatePending = true;
        }

        // Definitions exist for any name while the AI world is loaded.
        public static MKynapseEntityDefinition GetEntityDefinition(string name)
        {
            if (!s_WorldLoaded || string.IsNullOrEmpty(name))
            {
                return null;
            }

            MKynapseEntityDefinition def;
            if (!s_Definitions.TryGetValue(name, out def))
            {
                def = new MKynapseEntityDefinition(name);
                s_Definitions[name] = def;
            }
            return def;
        }

        public static uint GetDefaultMask()
        {
            return 0xFFFFFFFF;
        }

        public static uint GetDefaultCharacterMask()
        {
            return 1;
        }

        public static void AddEntity(MKynapseEntity entity)
        {
            if (entity != null && !s_Entities.Contains(entity))
            {
                s_Entities.Add(entity);
            }
        }

        public static void RemoveEntity(MKynapseEntity entity, bool deleteEntity)
        {
            if (entity != null)
            {
                s_Entities.Remove(entity);
            }
        }

        public static void AddPathObject(MKynapsePathObject pathObject)
        {
            if (pathObject != null && !s_PathObjects.Contains(pathObject))
            {
                s_PathObjects.Add(pathObject);
            }
        }

        public static void RemovePathObject(MKynapsePathObject pathObject, bool deleteObject)
        {
            if (pathObject != null)
            {
                s_PathObjects.Remove(pathObject);
            }
        }

        public static object GetService(WorldServices service)
        {
            switch (service)
            {
                case WorldServices.MAP_BUILDER:
                    return s_MapBuilder;
                case WorldServices.GRAPH_MANAGER:
                    return s_GraphManager;
            }
            return null;
        }

        public static MKynapseVertex FindNearestVertex(MKynapseSpatialGraph graph, MVector position, bool checkReachable, bool checkVisible)
        {
            if (graph == null || position == null)
            {
                return null;
            }
            return graph.FindNearest(position);
        }

        // Test-facing: what the AI world holds.
        public static ReadOnlyCollection<MKynapseEntity> Entities
        {
            get { return s_Entities.AsReadOnly(); }
        }

        public static ReadOnlyCollection<MKynapsePathObject> PathObjects
        {
            get { return s_PathObjects.AsReadOnly(); }
        }

        public static string WorldFile
        {
            get { return s_WorldFile; }
        }

        public static string DrawnGraph
        {
            get { return s_DrawnGraph; }
        }

        public static MWorld CollisionWorld
        {
            get { return s_CollisionWorld; }
        }

        public static float LastDeltaTime
        {
            get { return s_LastDeltaTime; }
        }

        internal static MKynapseGraphManager GraphManager
        {
            get { return s_GraphManager; }
        }

        // One AI run: path objects read their input, then each entity's GetInput, its brain's Think and the action's ApplyEntityAction.
        internal static void Tick(MWorld world)
        {
            s_MapBuilder.Step();

            if (!s_WorldLoaded || !s_UpdatePending)
            {
                return;
            }
            s_UpdatePending = false;

            foreach (MKynapsePathObject pathObject in s_PathObjects.ToArray())
            {
                if (!s_PathObjects.Contains(pathObject) || !IsInWorld(pathObject, world))
                {
                    continue;
                }
                pathObject.GetInput();
            }

            foreach (MKynapseEntity entity in s_Entities.ToArray())
            {
                if (!s_Entities.Contains(entity) || !IsInWorld(entity, world))
                {
                    continue;
                }
                if (!entity.GetInput())
                {
                    continue;
                }

                MKynapseBrain brain = entity.m_Brain;
                if (brain == null || !s_Entities.Contains(entity))
                {
                    continue;
                }
                if (brain.Think() && brain.m_action != null && s_Entities.Contains(entity))
                {
                    brain.m_action.ApplyEntityAction(entity.m_host);
                }
            }
        }

        private static bool IsInWorld(MKynapseEntity entity, MWorld world)
        {
            return entity.m_host != null && (world == null || entity.m_host.MyWorld == world);
        }
    }

    public partial class MWorld
    {
        static partial void TickAI(MWorld world)
        {
            MKynapseAI.Tick(world);
        }
    }

    public class MKynapseGraphManager
    {
        private readonly Dictionary<string, MKynapseSpatialGraph> m_Graphs = new Dictionary<string, MKynapseSpatialGraph>();

        internal MKynapseGraphManager()
        {
        }

        // A graph that was never built is made empty on first request, so tools can build it.
        public MKynapseSpatialGraph GetGraph(string name)
        {
            if (name == null)
            {
                return null;
            }

            MKynapseSpatialGraph graph;
            if (!m_Graphs.TryGetValue(name, out graph))
            {
                graph = new MKynapseSpatialGraph(name);
                m_Graphs[name] = graph;
            }
            return graph;
        }
    }

    // Runs the path data stages one after another, a step per AI tick; it explores no level geometry.
    public class MKynapseMapBuilder
    {
        private bool m_DoExploration;
        private bool m_DoAnalysis;
        private bool m_DoGraphGen;
        private bool m_ExplorationCompleted;
        private bool m_ObstaclesCompleted;
        private bool m_GraphGenCompleted;
        private float m_PaintingProgress;
        private sbyte m_RenderPointsMode;
        private bool m_RenderGraph;
        private bool m_RenderObstacles;

        internal MKynapseMapBuilder()
        {
        }

        public void SetDoExploration(bool value)
        {
            m_DoExploration = value;
        }

        public void SetDoAnalysis(bool value)
        {
            m_DoAnalysis = value;
        }

        public void SetDoGraphGen(bool value)
        {
            m_DoGraphGen = value;
        }

        public void SetDoRenderPointsMode(sbyte mode)
        {
            m_RenderPointsMode = mode;
        }

        public void SetDoRenderGraph(bool value)
        {
            m_RenderGraph = value;
        }

        public void SetDoRenderObstacles(bool value)
        {
            m_RenderObstacles = value;
        }

        public bool IsExplorationCompleted()
        {
            return m_ExplorationCompleted;
        }

        public bool IsObstaclesCompleted()
        {
            return m_ObstaclesCompleted;
        }

        public bool IsGraphGenCompleted()
        {
            return m_GraphGenCompleted;
        }

        // Analysis progress from 0 to 1.
        public float GetPaintingProgress()
        {
            return m_PaintingProgress;
        }

        public sbyte RenderPointsMode
        {
            get { return m_RenderPointsMode; }
        }

        public bool RenderGraph
        {
            get { return m_RenderGraph; }
        }

        public bool RenderObstacles
        {
            get { return m_RenderObstacles; }
        }

        internal void Step()
        {
            if (m_DoExploration && !m_ExplorationCompleted)
            {
                m_ExplorationCompleted = true;
            }
            else if (m_DoAnalysis && !m_ObstaclesCompleted)
            {
                m_PaintingProgress = Math.Min(1.0f, m_PaintingProgress + 0.25f);
                if (m_PaintingProgress >= 1.0f)
                {
                    m_ObstaclesCompleted = true;
                }
            }
            else if (m_DoGraphGen && !m_GraphGenCompleted)
            {
                m_GraphGenCompleted = true;
            }
        }
    }
}
