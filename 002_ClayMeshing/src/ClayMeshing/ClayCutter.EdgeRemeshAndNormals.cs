/*
 * Builds Clay meshes cut or remeshed along chosen edge lines, and gathers per-vertex normal data
 * to offset vertices. BuildBreakSegments turns region-topology edge pairs into BreakPoint cuts and
 * hands them to SplitClayByCuts. RemeshAlongEdges gives each edge end a new vertex and builds a
 * quad strip between each edge and its copy. The normal helpers key face or corner normals by
 * vertex, and ComputeAveragedNormals adds boundary-loop normals under key -1.
 * ComputeSmoothedOffsets turns such a map into one displacement per vertex. Several methods draw a
 * fresh visit stamp from the Clay, and AssignEdgeVertices writes vertex stamps with it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Triangulation;

using Rhino;
using Rhino.Geometry;
using ClayKernel.Geometry;
using Utils;

namespace ClayMeshing
{
  internal static partial class ClayCutter
  {
    #region Laplacian generators development

    /// <summary>
    /// Each LookupTable entry yields one BreakPoint joining its first two edge indexes. Both
    /// indexes must be keys of longLinesBreakPoints, or the dictionary lookup throws.
    /// </summary>
    internal static ClayResult BuildBreakSegments
      (Clay meshtoRemesh,
      Tuple<List<int>, BitArray> lineData,
      Dictionary<int, Point3d> longLinesBreakPoints)
    {

      #region Initialization

      // The topology is built from meshtoRemesh, but the cuts reference and split this new Clay,
      // so edge indexes must mean the same edges in both.
      Clay sourcePatchMesh = new Clay(meshtoRemesh);

      //List of results from this deformation operator
      List<BreakPoint> lapMaskResults = new List<BreakPoint>();

      //First determine edges in long lines
      ParameterLookup laplacianResult = RegionTopology.BuildRegionTopology(meshtoRemesh, lineData);
      // On a topology error only the message is returned, and no split is attempted.
      if (laplacianResult.HasError)
        return new ClayResult() { ErrorMessage = laplacianResult.ErrorMessage };

      #endregion Initialization

      Dictionary<int, List<int>> longLineGraph
        = laplacianResult.LookupTable;

      #region New Laplacian Masks Generation

      if (longLineGraph.Count > 0)
      {
        foreach (KeyValuePair<int, List<int>> kvp in longLineGraph)
        {
          // Entries whose value list holds fewer than two indexes would throw on the second
          // lookup.
          BreakPoint laplacianMask = new BreakPoint()
          {
            Clay = sourcePatchMesh,
            EdgeIndex1 = kvp.Value[0],
            PBreak1 = longLinesBreakPoints[kvp.Value[0]],
            EdgeIndex2 = kvp.Value[1],
            PBreak2 = longLinesBreakPoints[kvp.Value[1]],
          };
          lapMaskResults.Add(laplacianMask);
        }
      }

      #endregion New Laplacian Masks Generation

      return SplitClayByCuts(sourcePatchMesh, lapMaskResults);
    }

    /// <summary>
    /// Returns the built clays paired with the selection, or an error result paired with null when
    /// building or selecting fails.
    /// </summary>
    internal static TaggedResult RemeshAlongEdges
      (Clay sourceClay,
      List<int> line_1_TRI_EdgesIndexes)
    {
      //Create new clay for propagation edge
      int[] oldToNewEdgeAssoc;

      List<List<int>> faceAssoc;

      // The return value is the enlarged vertex count, so subtracting the old count below gives
      // the number of new vertices. Example: 100 vertices and 3 distinct edge ends gives 103, so 3
      // extra.
      int edgesDuplicated
        = AssignEdgeVertices(sourceClay, line_1_TRI_EdgesIndexes, out oldToNewEdgeAssoc, out faceAssoc);

      Clay dupledEdge
        = new Clay(sourceClay, 0, 0, edgesDuplicated - sourceClay.Vertices.Length);

      for (int i = 0; i < sourceClay.Vertices.Length; i++)
      {
        // Zero is free to mean no duplicate, because every new index is at least the original
        // vertex count.
        if (oldToNewEdgeAssoc[i] == 0) //Don't need to duplicate
          continue;

        // Each duplicate starts at the same location as the vertex it copies.
        dupledEdge.Vertices[oldToNewEdgeAssoc[i]] =
          new Vertex(sourceClay.Vertices[i].Location);
      }

      // All strip faces from AssignEdgeVertices go in as one group, and only Clays[0] is used
      // afterwards.
      IndexGroups builtClays
        = BuildFromLoops(dupledEdge, new List<List<List<int>>>() { faceAssoc }, uint.MaxValue);
      if (builtClays.HasError)
        return new TaggedResult(new ClayResult() { ErrorMessage = StringTable.GetString(10090) }, null);

      SelectionState findDupEdges
          = SelectEdgesByIndex(builtClays.Clays[0], oldToNewEdgeAssoc);
      if (findDupEdges.HasError)
        return new TaggedResult(new ClayResult() { ErrorMessage = StringTable.GetString(10155) }, null);

      return new TaggedResult(builtClays, findDupEdges);
    }

    /// <summary>
    /// Gives each distinct edge end one new index past the current vertex count, then adds a quad
    /// per edge joining the edge to its duplicate. Returns the final vertex count.
    /// </summary>
    private static int AssignEdgeVertices
      (Clay sourceClay, List<int> edgeIndexes, out int[] oldToNewVertAssoc, out List<List<int>> newFaces)
    {
      uint visitStamp = sourceClay.NextVisitStamp();
      int vertexCount = sourceClay.Vertices.Length;

      oldToNewVertAssoc = new int[vertexCount];
      newFaces = new List<List<int>>();

      foreach (int edgeIndex in edgeIndexes)
      {
        int vertI = sourceClay.Edges[edgeIndex].I;
        int vertJ = sourceClay.Edges[edgeIndex].J;

        //Give each edge end a new vertex index once
        if (sourceClay.Vertices[vertI].VisitStamp < visitStamp)
        {
          // The stamp check keeps a vertex shared by two edges from getting two duplicates.
          oldToNewVertAssoc[vertI] = vertexCount++;
          sourceClay.Vertices[vertI].VisitStamp = visitStamp;
        }

        if (sourceClay.Vertices[vertJ].VisitStamp < visitStamp)
        {
          oldToNewVertAssoc[vertJ] = vertexCount++;
          sourceClay.Vertices[vertJ].VisitStamp = visitStamp;
        }

        int face = sourceClay.Edges[edgeIndex].Faces[0];
        int posI = -1;
        int posJ = -1;
        int faceVertCount = sourceClay.Faces[face].Vertices.Length;

        for (int p = 0; p < faceVertCount; p++)
        {
          if (sourceClay.Faces[face].Vertices[p] == vertI)
            posI = p;
          else if (sourceClay.Faces[face].Vertices[p] == vertJ)
            posJ = p;
        }

        //Keep the new face winding opposite to the adjacent face
        bool iBeforeJ = (posI < posJ && (posI != 0 || posJ != faceVertCount - 1))
          || (posJ == 0 && posI == faceVertCount - 1);

        if (iBeforeJ)
          newFaces.Add(new List<int> { vertJ, vertI, oldToNewVertAssoc[vertI], oldToNewVertAssoc[vertJ] });
        else
          newFaces.Add(new List<int> { vertI, vertJ, oldToNewVertAssoc[vertJ], oldToNewVertAssoc[vertI] });
      }

      return vertexCount;
    }

    /// <summary>
    /// The collected values are duplicated vertex indexes, which are passed to ExpandToMode with
    /// edge mode.
    /// </summary>
    private static SelectionState SelectEdgesByIndex(Clay sourceClay, int[] oldToNewVertAssoc)
    {
      List<int> newIndexes = new List<int>();

      for (int i = 0; i < oldToNewVertAssoc.Length; i++)
      {
        if (oldToNewVertAssoc[i] != 0)
          newIndexes.Add(oldToNewVertAssoc[i]);
      }

      return BitArrayHelpers.ExpandToMode(sourceClay, ClayKernel.SelectionMode.Edge, newIndexes, false);
    }

    #endregion

    #region FaceEdges

    /// <summary>
    /// For each vertex of the given faces, counts how many of those faces share each face normal.
    /// The comparer groups directions within the document's angle tolerance.
    /// </summary>
    internal static Dictionary<int, Dictionary<Vector3d, int>> CountVertexNormals
      (Clay sourceClay, List<int> faceIndexes)
    {
      uint cycleGuid = sourceClay.NextVisitStamp();

      Dictionary<int, Dictionary<Vector3d, int>> adjEdgesDirs
        = new Dictionary<int, Dictionary<Vector3d, int>>();

      foreach (int fInd in faceIndexes)
      {
        // The Vector3f normal converts to Vector3d for use as the dictionary key.
        Vector3f gEdge = sourceClay.GetFaceNormal(fInd, cycleGuid, false);

        foreach (int v in sourceClay.Faces[fInd].Vertices)
        {
          if (adjEdgesDirs.ContainsKey(v))
          {
            if (adjEdgesDirs[v].ContainsKey(gEdge))
              adjEdgesDirs[v][gEdge] += 1;
            else
              adjEdgesDirs[v].Add(gEdge, 1);
          }
          else
          {
            // RhinoDoc.ActiveDoc must be non-null here. The comparer is attached only when a
            // vertex is first seen.
            adjEdgesDirs.Add(v, new Dictionary<Vector3d, int>(new ParallelVectorsComparer(RhinoDoc.ActiveDoc.ModelAngleToleranceRadians)));
            adjEdgesDirs[v].Add(gEdge, 1);
          }
        }
      }

      return adjEdgesDirs;
    }

    /// <summary>
    /// Maps each vertex to its corner normal in every given face, keyed by face index.
    /// Dictionary.Add throws if a face index repeats, or if a face lists the same vertex twice.
    /// </summary>
    internal static Dictionary<int, Dictionary<int, Vector3d>> GetVertexFaceNormals
      (Clay sourceClay, List<int> faceIndexes)
    {
      uint cycleGuid = sourceClay.NextVisitStamp();

      Dictionary<int, Dictionary<int, Vector3d>> adjEdgesDirs
        = new Dictionary<int, Dictionary<int, Vector3d>>();

      for (int fInd = 0; fInd < faceIndexes.Count; fInd++)
      {
        int face = faceIndexes[fInd];

        for (int i = 0; i < sourceClay.Faces[face].Vertices.Length; i++)
        {
          int v = sourceClay.Faces[face].Vertices[i];

          // i is the corner position inside the face, not the vertex index.
          Vector3f gEdge = sourceClay.ComputeCornerNormal(face, cycleGuid, i);

          if (adjEdgesDirs.ContainsKey(v))
          {
            adjEdgesDirs[v].Add(face, gEdge);
          }
          else
          {
            adjEdgesDirs.Add(v, new Dictionary<int, Vector3d>());
            adjEdgesDirs[v].Add(face, gEdge);
          }
        }
      }

      return adjEdgesDirs;
    }

    internal static Dictionary<int, Dictionary<int, Vector3d>> 
      GetVertexFaceNormals(Clay sourceClay)
    {
      List<int> faceIndexes = new List<int>(sourceClay.Faces.Length);

      for (int i = 0; i < sourceClay.Faces.Length; i++)
      {
        faceIndexes.Add(i);
      }

      return GetVertexFaceNormals(sourceClay, faceIndexes);
    }

    /// <summary>
    /// Corner normals for all faces plus, for each vertex on an open boundary loop, a loop normal
    /// under key -1. Face indexes are never negative, so that key cannot clash with one.
    /// </summary>
    internal static Dictionary<int, Dictionary<int, Vector3d>>
      ComputeAveragedNormals(Clay sourceClay)
    {
      List<int> faceIndexes = new List<int>(sourceClay.Faces.Length);

      for (int i = 0; i < sourceClay.Faces.Length; i++)
      {
        faceIndexes.Add(i);
      }

      Dictionary<int, Dictionary<int, Vector3d>> uniqueAdjEdges 
        = GetVertexFaceNormals(sourceClay, faceIndexes);

      // Only edges with a single adjacent face count, so closed meshes yield no loops and only
      // corner normals.
      Dictionary<int, List<int>> boundaryVertices 
        = BuildBoundaryAdjacency(sourceClay, faceIndexes);

      // Loops whose normals cannot be found, through a null or empty array, get no -1 entry.
      foreach (List<int> boundaryLoop in FindEdgeLoops(sourceClay, boundaryVertices))
      {
        var boundaryDirections = GetLoopNormals(sourceClay, boundaryLoop);

        if (boundaryDirections == null || boundaryDirections.Length == 0)
          continue;

        // A single direction means the loop was treated as planar, so every loop vertex shares it.
        // Otherwise directions are read by position in the loop.
        if (boundaryDirections.Length == 1)
        {
          Vector3d dir = boundaryDirections[0];
          foreach (int item in boundaryLoop)
          {
            uniqueAdjEdges[item].Add(-1, dir);
          }
          continue;
        }

        for (int i = 0; i < boundaryLoop.Count; i++)
        {
          uniqueAdjEdges[boundaryLoop[i]].Add(-1, boundaryDirections[i]);
        }
      }

      return uniqueAdjEdges;
    }

    /// <summary>
    /// Maps each vertex to its vertex normal. A repeated index keeps its first normal.
    /// </summary>
    internal static Dictionary<int, Vector3d> GetVertexNormals
      (Clay sourceClay, List<int> vertexIndexes)
    {
      uint cycleGuid = sourceClay.NextVisitStamp();

      Dictionary<int, Vector3d> adjEdgesDirs
        = new Dictionary<int, Vector3d>();

      for (int i = 0; i < vertexIndexes.Count; i++)
      {
        Vector3f gEdge = sourceClay.GetVertexNormal(vertexIndexes[i], cycleGuid);

        if (!adjEdgesDirs.ContainsKey(vertexIndexes[i]))
        {
          adjEdgesDirs.Add(vertexIndexes[i], gEdge);
        }
      }

      return adjEdgesDirs;
    }

    /// <summary>
    /// Resolves each Face object to its array position with Array.IndexOf, then counts through the
    /// index overload. Every face must be found in sourceClay.Faces.
    /// </summary>
    internal static Dictionary<int, Dictionary<Vector3d, int>> CountVertexNormals
      (Clay sourceClay, IEnumerable<Face> faces)
    {
      if (faces == null)
        return new Dictionary<int, Dictionary<Vector3d, int>>();

      List<Face> faceIndexes = faces.ToList();
      if (faceIndexes.Count == 0)
        return new Dictionary<int, Dictionary<Vector3d, int>>();

      List<int> connIndexes = new List<int>(faceIndexes.Count);
      for (int i = 0; i < faceIndexes.Count; i++)
      {
        // The keys passed on are the indices of the given Face objects within the mesh.
        connIndexes.Add(Array.IndexOf(sourceClay.Faces, faceIndexes[i]));
      }
      return CountVertexNormals(sourceClay, connIndexes);
    }

    /// <summary>
    /// For each vertex, turns its set of directions into a displacement from the vertex to the
    /// point SolveOffsetPoint returns.
    /// </summary>
    internal static Dictionary<int, Vector3d> ComputeSmoothedOffsets
      (Clay sourceClay, Dictionary<int, Dictionary<int, Vector3d>> AdjEdgesDirs, double modelTol)
    {
      Dictionary<int, Vector3d> reversedNormalizedEdgeDirs = new Dictionary<int, Vector3d>(AdjEdgesDirs.Count);

      foreach (KeyValuePair<int, Dictionary<int, Vector3d>> kvp in AdjEdgesDirs)
      {
        List<Vector3d> edges = kvp.Value.Values.ToList();

        // The average is summed before near-parallel directions are removed, so repeated
        // directions weigh more in it.
        Vector3d tempVect = new Vector3d();

        foreach (Vector3d vect in edges)
          tempVect += vect;

        tempVect.Unitize();

        // Only the reduced list feeds the solver, together with the average as a hint.
        edges = RemoveNearParallelDirections(edges);

        if (edges.Count > 0)
        {
          Point3d origin = new Point3d(sourceClay.Vertices[kvp.Key].Location);

          Point3d planeExtracted 
            = SolveOffsetPoint
              (edges, origin, modelTol, tempVect);

          // The stored value is a displacement, not a point.
          reversedNormalizedEdgeDirs.Add(kvp.Key, planeExtracted - (Point3d)sourceClay.Vertices[kvp.Key].Location);
        }
        else //Vertex with no adjacent lines in patch
          reversedNormalizedEdgeDirs.Add(kvp.Key, new Vector3d(Vector3d.Zero));
      }

      return reversedNormalizedEdgeDirs;
    }

    /// <summary>
    /// Splits the boundary adjacency into vertex loops. The walk assumes each boundary vertex has
    /// at least two neighbours.
    /// </summary>
    private static List<List<int>> FindEdgeLoops
      (Clay sourceClay, Dictionary<int, List<int>> boundaryVertices)
    {
      List<List<int>> boundaryList = new List<List<int>>();
      BitArray reached = new BitArray(sourceClay.Vertices.Length);
      int reachCount = 0;

      foreach (KeyValuePair<int, List<int>> kvp in boundaryVertices)
      {
        int vertKey = kvp.Key;
        if (reached[vertKey])
          continue;

        reached[vertKey] = true;

        // A loop starts from the first unreached vertex and its first neighbour. The third vertex
        // is the neighbour of vertNext that is not vertKey, which fixes the walking direction.
        int vertNext = boundaryVertices[vertKey][0];
        List<int> newLoop = new List<int> { vertKey, vertNext };

        List<int> nextLoops = boundaryVertices[vertNext];
        int vertAlmostFinal = (vertKey != nextLoops[0]) ? nextLoops[0] : nextLoops[1];

        // The code below treats newLoop as the finished loop for marking and counting.
        WalkVertexChain(boundaryVertices, vertAlmostFinal, vertNext, newLoop, vertKey, sourceClay);

        //Mark verts as reached
        foreach (int v in newLoop)
        {
          reached[v] = true;
        }

        boundaryList.Add(newLoop);
        reachCount += newLoop.Count;
        // Stops early once the loop lengths add up to the number of boundary vertices.
        if (reachCount == boundaryVertices.Count)
          break;
      }

      return boundaryList;
    }

    /// <summary>
    /// Maps each vertex on a one-face edge of the given faces to its neighbours along such edges.
    /// </summary>
    private static Dictionary<int, List<int>> BuildBoundaryAdjacency
      (Clay sourceClay, List<int> faceIndexes)
    {
      Dictionary<int, List<int>> boundaryVertices = new Dictionary<int, List<int>>();

      for (int index = 0; index < faceIndexes.Count; index++)
      {
        int f = faceIndexes[index];
        Face tempFace = sourceClay.Faces[f];
        
        for (int i = 0; i < tempFace.CurrentEdges; i++)
        {
          Edge tempEdge = sourceClay.Edges[tempFace.Edges[i]];
          // FacesAdj counts faces over the whole mesh, not just the given subset.
          if (tempEdge.FacesAdj == 1)
          {
            if (!boundaryVertices.ContainsKey(tempEdge.I))
            {
              boundaryVertices.Add(tempEdge.I, new List<int>(2) { tempEdge.J });
            }
            else
            {
              boundaryVertices[tempEdge.I].Add(tempEdge.J);
            }
            if (!boundaryVertices.ContainsKey(tempEdge.J))
            {
              boundaryVertices.Add(tempEdge.J, new List<int>(2) { tempEdge.I });
            }
            else
            {
              boundaryVertices[tempEdge.J].Add(tempEdge.I);
            }
          }
        }
      }

      return boundaryVertices;
    }

    /// <summary>
    /// Returns one direction for a planar loop, per-vertex directions otherwise, or null when no
    /// consistent direction is found.
    /// </summary>
    private static Vector3d[] GetLoopNormals
      (Clay sourceClay, List<int> boundaryLoop)
    {
      Vector3d globalDir;
      
      if (TryGetPlanarNormal(sourceClay, boundaryLoop, out globalDir))
      {
        // The planar normal may be adjusted through ref. A failed check drops the loop rather than
        // falling back to per-vertex normals.
        if (!IsDirectionConsistent(sourceClay, boundaryLoop, ref globalDir))
          return null;

        return new Vector3d[] { globalDir };
      }

      return ComputeLoopNormalsFromFaces(sourceClay, boundaryLoop);      
    }

    /// <summary>
    /// Triangulates the loop, takes one normal per loop vertex, then orients them all from a seed
    /// index that FindSeedIndex returns.
    /// </summary>
    private static Vector3d[] ComputeLoopNormalsFromFaces
      (Clay sourceClay, List<int> boundaryLoop)
    {
      MeshFace[] normals = TriangulatePolygon(sourceClay, boundaryLoop);

      if (normals == null || normals.Length == 0)
        return null;

      Vector3d[] directions
        = ComputeVertexNormals(sourceClay, normals, boundaryLoop);

      if (directions == null || directions.Length == 0)
        return null;

      // FindSeedIndex may also change directions. -1 means no seed, and the loop is dropped.
      int facingDirectionCheck = FindSeedIndex(sourceClay, boundaryLoop, ref directions);

      if (facingDirectionCheck == -1)
        return null;

      return OrientLoopNormals(boundaryLoop, ref directions, facingDirectionCheck);
    }

    /// <summary>
    /// Propagates the seed's orientation around the loop, flipping a direction that points against
    /// its predecessor. The array is changed in place and returned.
    /// </summary>
    private static Vector3d[] OrientLoopNormals
      (List<int> boundaryLoop, ref Vector3d[] directions, int facingDirectionCheck)
    {
      //Readjust direction
      Vector3d lastDir = new Vector3d(directions[facingDirectionCheck].X, directions[facingDirectionCheck].Y, directions[facingDirectionCheck].Z);

      // Visits the Count−1 other positions once, wrapping with modulo. Example: 4 vertices and
      // seed 2 visit 3, 0, 1.
      for (int loopInd = facingDirectionCheck + 1; loopInd < boundaryLoop.Count + facingDirectionCheck; ++loopInd)
      {
        int loopIndReal = loopInd % boundaryLoop.Count;

        // A zero dot product, for perpendicular directions, does not flip.
        if (directions[loopIndReal] * lastDir < 0)
          directions[loopIndReal].Reverse();

        lastDir = directions[loopIndReal];
      }

      return directions;
    }
    #endregion FaceEdges
  }

}
