using System.Runtime.Serialization;
using Rhino.Geometry;

namespace ClayKernel.Geometry
{
    /// <summary>
    /// A clay vertex: its location, the edges that meet at it and the crease it carries through
    /// subdivision. Vertices are equal when they stand at the same location.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/ClayKernel")]
    public class Vertex
    {
        [DataMember] internal Point3f Location;

        // Edges that end at this vertex, exactly as many as CurrentEdges.
        [DataMember] internal int[] Edges;

        [DataMember] internal int Valance;

        [DataMember] internal double CreaseLevel;

        [DataMember] internal ClayMeshVertexType TypeInPrimitive;

        internal Vector3f Normal = Vector3f.Unset;

        // Stamp of the last pass that visited this vertex.
        internal uint Op;

        // Running sums of the creases and valances of the creased edges, used while the vertex
        // crease is averaged.
        internal double TempValadence;
        internal int TempCreaseLevel;

        internal Vertex(Point3f location)
        {
            Location = location;
            Edges = new int[0];
            TypeInPrimitive = ClayMeshVertexType.SmoothVertex;
        }

        internal Vertex(Vertex toCopy) : this(toCopy.Location)
        {
            Edges = (int[]) toCopy.Edges.Clone();
            Valance = toCopy.Valance;
            CreaseLevel = toCopy.CreaseLevel;
            TypeInPrimitive = toCopy.TypeInPrimitive;
            Normal = toCopy.Normal;
        }

        internal uint CurrentEdges
        {
            get { return (uint) Edges.Length; }
        }

        internal uint VisitStamp
        {
            get { return Op; }
            set { Op = value; }
        }

        internal uint Stamp
        {
            get { return Op; }
            set { Op = value; }
        }

        internal void AddEdge(int edgeIndex)
        {
            Edges = Utils.ArrayTools.AddItemArray(ref Edges, new[] { edgeIndex });
        }

        internal void AddCommonEdge(int edgeIndex)
        {
            AddEdge(edgeIndex);
        }

        internal void RemoveEdge(int edgeIndex)
        {
            int at = System.Array.IndexOf(Edges, edgeIndex);
            if (at < 0)
            {
                return;
            }
            var edges = new int[Edges.Length - 1];
            System.Array.Copy(Edges, 0, edges, 0, at);
            System.Array.Copy(Edges, at + 1, edges, at, edges.Length - at);
            Edges = edges;
        }

        internal void SetValanceAndCrease(int valance, double creaseLevel)
        {
            Valance = valance;
            CreaseLevel = creaseLevel;
        }

        internal void RefreshVertexEdge(int valance, int creaseLevel)
        {
            SetValanceAndCrease(valance, creaseLevel);
        }

        public override bool Equals(object obj)
        {
            var other = obj as Vertex;
            return other != null && other.Location == Location;
        }

        public override int GetHashCode()
        {
            return Location.GetHashCode();
        }
    }
}
