using System;
using System.Runtime.Serialization;

namespace ClayKernel.Geometry
{
    /// <summary>
    /// A clay edge between vertices I and J (I the smaller), with the faces on its sides, its
    /// crease and the parent edge it was split from. Edges are equal when they join the same
    /// vertices.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/ClayKernel")]
    public class Edge
    {
        [DataMember] internal int I;

        [DataMember] internal int J;

        // Faces on the sides of this edge, exactly as many as FacesAdj.
        [DataMember] internal int[] Faces;

        [DataMember] internal int Valance;

        [DataMember] internal double CreaseLevel;

        // Edge of the first subdivision level this edge comes from, -1 for none.
        [DataMember] internal int Parent;

        // Marked edges are feature edges: boundaries and locked contours that smoothing keeps.
        [DataMember] internal bool Marked;

        // Stamp of the last pass that visited this edge.
        internal uint Op;

        internal Edge(int i, int j)
        {
            I = i;
            J = j;
            Faces = new int[0];
            Parent = -1;
        }

        internal Edge(Tuple<int, int> vertices) : this(vertices.Item1, vertices.Item2)
        {
        }

        internal Edge(EdgeDirectory.EdgeKey key) : this(key.GetFirst(), key.GetSecond())
        {
        }

        internal Edge(ref Edge toCopy) : this(toCopy.I, toCopy.J)
        {
            Faces = (int[]) toCopy.Faces.Clone();
            Valance = toCopy.Valance;
            CreaseLevel = toCopy.CreaseLevel;
            Parent = toCopy.Parent;
            Marked = toCopy.Marked;
        }

        internal uint FacesAdj
        {
            get { return (uint) Faces.Length; }
        }

        internal bool IsFeatureEdge
        {
            get { return Marked; }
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

        /// <summary>
        /// The two vertex indices, smaller first.
        /// </summary>
        internal static Tuple<int, int> SortIndices(int i, int j)
        {
            return i <= j ? Tuple.Create(i, j) : Tuple.Create(j, i);
        }

        internal static Tuple<int, int> OrderedPair(int i, int j)
        {
            return SortIndices(i, j);
        }

        internal void AddFace(int faceIndex)
        {
            Faces = Utils.ArrayTools.AddItemArray(ref Faces, new[] { faceIndex });
        }

        internal void MarkBoundary()
        {
            Marked = true;
        }

        internal void Lock()
        {
            Marked = true;
        }

        internal void SetValanceAndCrease(int valance, double creaseLevel)
        {
            Valance = valance;
            CreaseLevel = creaseLevel;
        }

        internal void RefreshVertexEdge(double creaseLevel, int valance)
        {
            SetValanceAndCrease(valance, creaseLevel);
        }

        public override bool Equals(object obj)
        {
            var other = obj as Edge;
            return other != null && Math.Min(other.I, other.J) == Math.Min(I, J) && Math.Max(other.I, other.J) == Math.Max(I, J);
        }

        public override int GetHashCode()
        {
            return Math.Min(I, J) * 397 ^ Math.Max(I, J);
        }
    }
}
