using System.Linq;
using System.Runtime.Serialization;
using ClayMeshing;
using Rhino.Geometry;

namespace ClayKernel.Geometry
{
    /// <summary>
    /// A clay face: its vertices in winding order and its edges, edge k joining vertex k and
    /// vertex k+1. Faces are equal when they have the same vertices.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/ClayKernel")]
    public class Face
    {
        [DataMember] internal int[] Vertices;

        // Edges of this face; setting CurrentEdges resizes them.
        [DataMember] internal int[] Edges;

        // Face of the first subdivision level this face comes from, -1 for none.
        [DataMember] internal int Parent;

        // Stamp of the last pass that visited this face; Center and Normal are cached for it.
        internal uint Op;

        // Label an operation gives the faces it works on.
        internal uint Id;

        internal Point3f Center = Point3f.Unset;

        internal Vector3f Normal = Vector3f.Unset;

        internal Face()
        {
            Vertices = new int[0];
            Edges = new int[0];
            Parent = -1;
        }

        internal Face(MeshFace face) : this()
        {
            Vertices = face.IsQuad ? new[] { face.A, face.B, face.C, face.D } : new[] { face.A, face.B, face.C };
        }

        internal Face(int[] vertices, int[] edges, int parent)
        {
            Vertices = vertices;
            Edges = edges;
            Parent = parent;
        }

        internal Face(Face toCopy) : this((int[]) toCopy.Vertices.Clone(), (int[]) toCopy.Edges.Clone(), toCopy.Parent)
        {
            Id = toCopy.Id;
        }

        internal int CurrentEdges
        {
            get { return Edges.Length; }
            set { System.Array.Resize(ref Edges, value); }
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

        internal uint Label
        {
            get { return Id; }
            set { Id = value; }
        }

        /// <summary>
        /// Quads and larger faces reach the maximum corner count of the mesh; triangles the
        /// minimum.
        /// </summary>
        internal Anchor CornerAnchor
        {
            get { return Vertices.Length > 3 ? Anchor.Maximum : Anchor.Minimum; }
        }

        internal void AddEdge(int edgeIndex)
        {
            Edges = Utils.ArrayTools.AddItemArray(ref Edges, new[] { edgeIndex });
        }

        /// <summary>
        /// After a vertex was inserted into the split edge oldEdge, puts newEdge beside it: after
        /// it when the face walks the edge from I to J (reverse), before it otherwise.
        /// </summary>
        internal void ReplaceEdgeIndex(int newEdge, int oldEdge, bool reverse)
        {
            var edges = Edges.ToList();
            int at = edges.IndexOf(oldEdge);
            edges.Insert(reverse ? at + 1 : at, newEdge);
            Edges = edges.ToArray();
        }

        public override bool Equals(object obj)
        {
            var other = obj as Face;
            return other != null && other.Vertices.OrderBy(v => v).SequenceEqual(Vertices.OrderBy(v => v));
        }

        public override int GetHashCode()
        {
            int hash = Vertices.Length;
            foreach (int v in Vertices)
            {
                hash += v * 397;
            }
            return hash;
        }
    }
}
