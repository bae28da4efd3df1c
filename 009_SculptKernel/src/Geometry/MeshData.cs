namespace SculptKernel.Geometry
{
    /// <summary>
    /// The arrays of a sculpt mesh, grouped by what they index.
    /// </summary>
    internal class MeshData
    {
        internal MeshData(MeshSculpt mesh)
        {
            VertexData = new VertexData(mesh);
            IndexData = new IndexData(mesh);
            TransformData = new TransformData(mesh);
            EdgeData = new EdgeData(mesh);
        }

        internal VertexData VertexData { get; }

        internal IndexData IndexData { get; }

        internal TransformData TransformData { get; }

        internal EdgeData EdgeData { get; }
    }
}
