/*
 * Holds a mesh as three containers (vertices, edges and faces), with the edge and face containers
 * handed the same vertex container when they are built. The Mesh constructor first cleans up the
 * input mesh, then copies its points in order and adds each mesh face as a list of three or four
 * vertex indices. Copies are deep copies made by a binary serialization round trip. Validity only
 * checks that no face lists the same vertex index twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace ClayKernel.Geometry.Deprecated.V11 
{
  [Serializable]
  [Obsolete("This class is from the old Clayoo 1.1")]
  public class ClayooSurface: IDisposable
  {
    /// <summary>
    /// Stores the edges of this mesh.
    /// </summary>
    public Edges _mEdges;

    /// <summary>
    /// Stores the faces of this mesh.
    /// </summary>
    public Faces _mFaces;

    /// <summary>
    /// Stores the vertices of this mesh
    /// </summary>
    public Vertexs _mVertexs;

    public ClayooSurface()
    {
      // The vertex container has to exist first, because Edges and Faces are both given it, and
      // Faces is also given the edges.
      _mVertexs = new Vertexs();
      _mEdges = new Edges(ref _mVertexs);
      _mFaces = new Faces(ref _mVertexs, ref _mEdges);
      _mEdges.CreaseEdges = new List<int>();
    }

    public ClayooSurface(Mesh inputMesh)
    {
      // Both calls change the caller's mesh in place before its points are read, so the face
      // indices below refer to the merged vertex list.
      inputMesh.Vertices.CombineIdentical(true, true);
      inputMesh.Faces.ConvertTrianglesToQuads(Rhino.RhinoMath.ToRadians(15), 1);
      _mVertexs = new Vertexs();
      _mEdges = new Edges(ref _mVertexs);
      _mFaces = new Faces(ref _mVertexs, ref _mEdges);
      _mEdges.CreaseEdges = new List<int>();
      // The container starts empty, so mesh vertex index i becomes container index i and mFI.A to
      // mFI.D can be used unchanged.
      _mVertexs.AddRange(inputMesh.Vertices.ToPoint3dArray().ToList<Point3d>());
      foreach (MeshFace mFI in inputMesh.Faces)
      {

        if (mFI.IsQuad)
        {
          List<int> faceVert = new List<int>() { mFI.A, mFI.B, mFI.C, mFI.D };
          this._mFaces.AddFace(faceVert);
        }

        else
        {
          List<int> faceVert = new List<int>() { mFI.A, mFI.B, mFI.C };
          this._mFaces.AddFace(faceVert);
        }
      }
    }

    public ClayooSurface(ClayooSurface other)
    {
      // The fields come from a serialized copy, so this instance shares no containers with other.
      ClayooSurface copy = other.Duplicate();
      _mVertexs = copy._mVertexs;
      _mEdges = copy._mEdges;
      _mFaces = copy._mFaces;
    }

    public Edges Edges
    {
      get { return _mEdges; }
    }

    public Vertexs Vertices
    {
      get { return _mVertexs; }
    }

    public Faces Faces
    {
      get { return _mFaces; }
    }
		public bool IsValid
		{
			get { return IsValidTopology();}
		}

    private bool IsValidTopology()
    {
      // For example, a face {0,1,1,2} gives false. With no faces, the result is true.
      for (int f = 0; f < Faces.Count; f++)
      {
        List<int> faceVertexs = Faces[f].Vertices;
        List<int> refCheck = new List<int>();
        foreach (int vI in faceVertexs)
        {
          if (!refCheck.Contains(vI))
          {
            refCheck.Add(vI);
					}
					else
						return false;
				}
      }
      return true;
    }

    #region IDisposable Members
    public void Dispose()
    {
      // Only the references are dropped. Afterwards the properties return null, and GetBoundingBox
      // returns an empty box.
      _mVertexs = null;
      _mFaces = null;
      _mEdges = null;
    }

    #endregion

		/// <summary>
		/// Gets the bounding box of the mesh.
		/// </summary>
		public BoundingBox GetBoundingBox()
    {
      if (_mVertexs == null)
        return new BoundingBox();

      return new BoundingBox(_mVertexs.GetAllVertexs());
    }

		/// <summary>
		/// Duplicates the mesh.
		/// </summary>
    public ClayooSurface Duplicate()
    {
      try
      {
        // serializes the mesh for a copy
        System.Runtime.Serialization.IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
        Stream m = new MemoryStream();
        using (m)
        {
          // Every object reachable from this instance must be serializable, or the wrapped
          // exception is thrown.
          formatter.Serialize(m, this);
          m.Seek(0, SeekOrigin.Begin);
          return (ClayooSurface)(formatter.Deserialize(m));
        }
      }
      catch (Exception e)
      {
        throw new Exception("Clayoo couldn't make a complete copy of itself. Error: " + e.Message.ToString(System.Globalization.CultureInfo.InvariantCulture));
      }
    }

		internal List<Point3d> GetVertexPoints()
		{
			return _mVertexs.GetAllVertexs();
		}
	}
}
