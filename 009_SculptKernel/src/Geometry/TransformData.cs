using Rhino.Geometry;

namespace SculptKernel.Geometry
{
    /// <summary>
    /// Placement data of a sculpt mesh: its center, the middle of the octree's bound.
    /// </summary>
    internal class TransformData
    {
        private readonly MeshSculpt _mesh;

        internal TransformData(MeshSculpt mesh)
        {
            _mesh = mesh;
        }

        internal Point3d Center { get; private set; }

        internal void computeCenter()
        {
            double[] bound = _mesh.GetOctree().GetBound();
            Center = new Point3d((bound[0] + bound[3]) * 0.5, (bound[1] + bound[4]) * 0.5, (bound[2] + bound[5]) * 0.5);
        }
    }
}
