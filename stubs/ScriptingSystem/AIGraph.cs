// Stand-in for the game engine's scripting API (not the engine): AI spatial graphs, path finding and constraints.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace ScriptingSystem
{
    public class MKynapseSpatialGraph
    {
        private readonly List<MKynapseVertex> m_Vertices = new List<MKynapseVertex>();

        internal MKynapseSpatialGraph(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public MKynapseVertex AddVertex(MVector position)
        {
            MKynapseVertex vertex = new MKynapseVertex(this, (uint)m_Vertices.Count, position);
            m_Vertices.Add(vertex);
            return vertex;
        }

        public MKynapseEdge AddEdge(MKynapseVertex start, MKynapseVertex end)
        {
            if (start == null || end == null)
            {
                return null;
            }
            MKynapseEdge edge = new MKynapseEdge(start, end);
            start.m_OutEdges.Add(edge);
            return edge;
        }

        public MKynapseVertex GetVertex(uint id)
        {
            if (id >= (uint)m_Vertices.Count)
            {
                return null;
            }
            return m_Vertices[(int)id];
        }

        public uint GetVertexCount()
        {
            return (uint)m_Vertices.Count;
        }

        // Writes one "vertex ID X Y Z" line per vertex, then one "edge START END" line per edge.
        public bool SaveV1(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            StringBuilder text = new StringBuilder();
            foreach (MKynapseVertex vertex in m_Vertices)
            {
                MVector p = vertex.GetPosition();
                text.AppendLine(string.Format(CultureInfo.InvariantCulture, "vertex {0} {1} {2} {3}", vertex.GetId(), p.x, p.y, p.z));
            }
            foreach (MKynapseVertex vertex in m_Vertices)
            {
                foreach (MKynapseEdge edge in vertex.m_OutEdges)
                {
                    text.AppendLine(string.Format(CultureInfo.InvariantCulture, "edge {0} {1}", edge.GetStart().GetId(), edge.GetEnd().GetId()));
                }
            }

            try
            {
                File.WriteAllText(fileName.Replace('\\', '/'), text.ToString());
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        internal MKynapseVertex FindNearest(MVector position)
        {
            MKynapseVertex best = null;
            float bestDistance = float.MaxValue;
            foreach (MKynapseVertex vertex in m_Vertices)
            {
                MVector p = vertex.m_Position;
                float dx = p.x - position.x;
                float dy = p.y - position.y;
                float dz = p.z - position.z;
                float distance = dx * dx + dy * dy + dz * dz;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = vertex;
                }
            }
            return best;
        }
    }

    public class MKynapseVertex
    {
        internal readonly List<MKynapseEdge> m_OutEdges = new List<MKynapseEdge>();
        internal readonly MVector m_Position;
        private readonly uint m_Id;

        internal MKynapseVertex(MKynapseSpatialGraph graph, uint id, MVector position)
        {
            Graph = graph;
            m_Id = id;
            m_Position = position == null ? new MVector() : new MVector(position.x, position.y, position.z);
        }

        public MKynapseSpatialGraph Graph { get; private set; }

        public uint GetId()
        {
            return m_Id;
        }

        public MVector GetPosition()
        {
            return new MVector(m_Position.x, m_Position.y, m_Position.z);
        }

        public void SetPosition(MVector position)
        {
            if (position != null)
            {
                m_Position.x = position.x;
                m_Position.y = position.y;
                m_Position.z = position.z;
            }
        }

        public uint GetOutEdgeCount()
        {
            return (uint)m_OutEdges.Count;
        }

        public MKynapseEdge GetNthOutEdge(uint index)
        {
            if (index >= (uint)m_OutEdges.Count)
            {
                return null;
            }
            return m_OutEdges[(int)index];
        }
    }

    public class MKynapseEdge
    {
        private readonly MKynapseVertex m_Start;
        private readonly MKynapseVertex m_End;

        internal MKynapseEdge(MKynapseVertex start, MKynapseVertex end)
        {
            m_Start = start;
            m_End = end;
        }

        public MKynapseVertex GetStart()
        {
            return m_Start;
        }

        public MKynapseVertex GetEnd()
        {
            return m_End;
        }

        // The path object that LinkEdge tied to this edge, if any.
        public MKynapsePathObject PathObject { get; internal set; }
    }

    public class MKynapseConstraint
    {
    }

    public class MKynapseConstraintPointToFleePath : MKynapseConstraint
    {
        private readonly List<MKynapseEntity> m_Entities = new List<MKynapseEntity>();

        public MKynapseSpatialGraph Graph { get; private set; }

        public void SetGraph(MKynapseSpatialGraph graph)
        {
            Graph = graph;
        }

        public void AddEntity(MKynapseEntity entity)
        {
            if (entity != null && !m_Entities.Contains(entity))
            {
                m_Entities.Add(entity);
            }
        }

        public IList<MKynapseEntity> Entities
        {
            get { return m_Entities.AsReadOnly(); }
        }
    }

    // Answers plainly: the graph is the world's move graph and a path is the straight line to the goal.
    public class MKynapsePathFinder
    {
        private readonly MKynapseConstraint m_DefaultConstraint = new MKynapseConstraint();
        private MKynapseConstraint m_Constraint;

        internal MKynapsePathFinder()
        {
            m_Constraint = m_DefaultConstraint;
        }

        public MKynapseSpatialGraph GetGraph()
        {
            return MKynapseAI.GraphManager.GetGraph("MoveGraph");
        }

        public void SetConstraint(MKynapseConstraint constraint)
        {
            m_Constraint = constraint ?? m_DefaultConstraint;
        }

        public MKynapseConstraint GetConstraint()
        {
            return m_Constraint;
        }

        public MKynapseConstraint GetDefaultConstraint()
        {
            return m_DefaultConstraint;
        }
    }
}
