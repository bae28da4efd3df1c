using System.Collections.Generic;
using Rhino.Geometry;
using SculptKernel.Geometry;

namespace SculptKernel.Graphics
{
    /// <summary>
    /// A cell of the face octree. The split box decides which cell owns a face (by its center); the
    /// loose box wraps the whole faces of the cell and its children, and is what queries test.
    /// Boxes are [minX, minY, minZ, maxX, maxY, maxZ].
    /// </summary>
    internal class OctreeCell
    {
        private const int MAX_DEPTH = 8;

        private const int MAX_FACES = 100;

        private readonly OctreeCell _parent;

        private readonly int _depth;

        /// <summary>
        /// Null for a leaf, else the eight children.
        /// </summary>
        private OctreeCell[] _children;

        private readonly double[] _aabbLoose = { double.MaxValue, double.MaxValue, double.MaxValue, double.MinValue, double.MinValue, double.MinValue };

        private readonly double[] _aabbSplit = new double[6];

        private List<uint> _iFaces = new List<uint>();

        internal OctreeCell() : this(null)
        {
        }

        private OctreeCell(OctreeCell parent)
        {
            _parent = parent;
            _depth = parent == null ? 0 : parent._depth + 1;
        }

        internal bool IsLeaf => _children == null;

        internal OctreeCell[] getChildren()
        {
            return _children;
        }

        internal List<uint> getIFaces()
        {
            return _iFaces;
        }

        internal double[] getAabbSplit()
        {
            return _aabbSplit;
        }

        internal double[] getAabbLoose()
        {
            return _aabbLoose;
        }

        internal void setAabbSplit(double minX, double minY, double minZ, double maxX, double maxY, double maxZ)
        {
            _aabbSplit[0] = minX;
            _aabbSplit[1] = minY;
            _aabbSplit[2] = minZ;
            _aabbSplit[3] = maxX;
            _aabbSplit[4] = maxY;
            _aabbSplit[5] = maxZ;
        }

        /// <summary>
        /// Widens the loose box to hold the given box, and each parent in turn while it widens.
        /// </summary>
        internal void expandsAabbLoose(double minX, double minY, double minZ, double maxX, double maxY, double maxZ)
        {
            OctreeCell cell = this;
            while (cell != null)
            {
                double[] loose = cell._aabbLoose;
                bool widened = false;
                if (minX < loose[0]) { loose[0] = minX; widened = true; }
                if (minY < loose[1]) { loose[1] = minY; widened = true; }
                if (minZ < loose[2]) { loose[2] = minZ; widened = true; }
                if (maxX > loose[3]) { loose[3] = maxX; widened = true; }
                if (maxY > loose[4]) { loose[4] = maxY; widened = true; }
                if (maxZ > loose[5]) { loose[5] = maxZ; widened = true; }
                cell = widened ? cell._parent : null;
            }
        }

        /// <summary>
        /// Splits the cell until each leaf holds at most MAX_FACES faces or lies MAX_DEPTH deep, then
        /// records every face's leaf and slot in the mesh's octree.
        /// </summary>
        internal void build(MeshSculpt mesh, List<uint> iFaces)
        {
            _iFaces = iFaces;
            var leaves = new List<OctreeCell>();
            var stack = new Stack<OctreeCell>();
            stack.Push(this);
            while (stack.Count > 0)
            {
                OctreeCell cell = stack.Pop();
                if (cell._iFaces.Count > MAX_FACES && cell._depth < MAX_DEPTH)
                {
                    cell.constructChildren(mesh.MeshData.IndexData.GetFaceCenters());
                    foreach (var child in cell._children)
                    {
                        stack.Push(child);
                    }
                }
                else if (cell._iFaces.Count > 0)
                {
                    leaves.Add(cell);
                }
            }

            float[] faceBoxes = mesh.MeshData.IndexData.GetFaceBoxes();
            uint[] facePosInLeaf = mesh.GetOctree().GetFacePosInLeaf();
            List<OctreeCell> faceLeaf = mesh.GetOctree().GetFaceLeaf();
            foreach (var leaf in leaves)
            {
                var faces = leaf._iFaces;
                for (int i = 0; i < faces.Count; i++)
                {
                    int iFace = (int)faces[i];
                    faceLeaf[iFace] = leaf;
                    facePosInLeaf[iFace] = (uint)i;
                    int n6 = iFace * 6;
                    leaf.expandsAabbLoose(faceBoxes[n6], faceBoxes[n6 + 1], faceBoxes[n6 + 2], faceBoxes[n6 + 3], faceBoxes[n6 + 4], faceBoxes[n6 + 5]);
                }
            }
        }

        /// <summary>
        /// Gives the faces to eight children halving the split box, by which side of its middle each
        /// face center lies (a center on the middle goes to the lower child).
        /// </summary>
        private void constructChildren(float[] faceCenters)
        {
            double[] split = _aabbSplit;
            double midX = (split[0] + split[3]) * 0.5;
            double midY = (split[1] + split[4]) * 0.5;
            double midZ = (split[2] + split[5]) * 0.5;
            _children = new OctreeCell[8];
            for (int ch = 0; ch < 8; ch++)
            {
                var child = new OctreeCell(this);
                bool upperX = (ch & 1) != 0, upperY = (ch & 2) != 0, upperZ = (ch & 4) != 0;
                child.setAabbSplit(upperX ? midX : split[0], upperY ? midY : split[1], upperZ ? midZ : split[2],
                    upperX ? split[3] : midX, upperY ? split[4] : midY, upperZ ? split[5] : midZ);
                _children[ch] = child;
            }
            foreach (uint iFace in _iFaces)
            {
                int n3 = (int)iFace * 3;
                int ch = (faceCenters[n3] > midX ? 1 : 0) | (faceCenters[n3 + 1] > midY ? 2 : 0) | (faceCenters[n3 + 2] > midZ ? 4 : 0);
                _children[ch]._iFaces.Add(iFace);
            }
            _iFaces = new List<uint>();
        }

        /// <summary>
        /// Faces of every leaf whose loose box comes within the sphere; the leaves are added to
        /// leavesHit.
        /// </summary>
        internal List<uint> collectIntersectSphere(Point3d vert, float radiusSquared, List<OctreeCell> leavesHit)
        {
            var iFaces = new List<uint>();
            var stack = new Stack<OctreeCell>();
            stack.Push(this);
            while (stack.Count > 0)
            {
                OctreeCell cell = stack.Pop();
                double[] loose = cell._aabbLoose;
                double dx = vert.X < loose[0] ? loose[0] - vert.X : vert.X > loose[3] ? vert.X - loose[3] : 0.0;
                double dy = vert.Y < loose[1] ? loose[1] - vert.Y : vert.Y > loose[4] ? vert.Y - loose[4] : 0.0;
                double dz = vert.Z < loose[2] ? loose[2] - vert.Z : vert.Z > loose[5] ? vert.Z - loose[5] : 0.0;
                if (dx * dx + dy * dy + dz * dz > radiusSquared)
                {
                    continue;
                }
                if (cell.IsLeaf)
                {
                    leavesHit.Add(cell);
                    iFaces.AddRange(cell._iFaces);
                }
                else
                {
                    foreach (var child in cell._children)
                    {
                        stack.Push(child);
                    }
                }
            }
            return iFaces;
        }

        /// <summary>
        /// Appends the face to the leaf whose split box holds its center and widens that leaf's loose
        /// box (and its parents'). Null when the center lies outside this cell's split box.
        /// </summary>
        internal OctreeCell addFace(int iFace, List<double> box, Point3f center)
        {
            OctreeCell cell = this;
            while (cell != null)
            {
                double[] split = cell._aabbSplit;
                if (center.X <= split[0] || center.Y <= split[1] || center.Z <= split[2] || center.X > split[3] || center.Y > split[4] || center.Z > split[5])
                {
                    return null;
                }
                if (cell.IsLeaf)
                {
                    cell.expandsAabbLoose(box[0], box[1], box[2], box[3], box[4], box[5]);
                    cell._iFaces.Add((uint)iFace);
                    return cell;
                }
                double midX = (split[0] + split[3]) * 0.5;
                double midY = (split[1] + split[4]) * 0.5;
                double midZ = (split[2] + split[5]) * 0.5;
                cell = cell._children[(center.X > midX ? 1 : 0) | (center.Y > midY ? 2 : 0) | (center.Z > midZ ? 4 : 0)];
            }
            return null;
        }
    }
}
