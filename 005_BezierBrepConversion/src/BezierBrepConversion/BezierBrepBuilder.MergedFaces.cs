/*
 * Converts a clay mesh into one Brep per Bezier patch through progressive merging.
 * CalculateMergedFaces first pairs adjacent triangles into quads with ExtractOriginalUnSubDedClay,
 * whose helpers find neighbouring triangles, build each four-vertex loop and copy crease data back
 * onto the rebuilt edges. If the clay is still not all quads, it gets one extra subdivision level.
 * FillGeneration then has the shared patches object build a patch for each face of that clay, and
 * ComputeControlPoints turns each patch's control points into a NURBS Brep in BezierBreps. The
 * patches field must be created before FillGeneration runs and filled before ComputeControlPoints
 * reads it.
 */
using System;
using System.Collections.Generic;
using ClayKernel;
using ClayKernel.Geometry;
using ClayToNurbs.Bezier;
using ClayToNurbs.BezierSurfaces;
using Rhino.Geometry;

namespace BezierBrepConversion
{
    internal partial class BezierBrepBuilder
    {
        #region Generations

        /// <summary>
        /// this function calculates merged faces which are faces which has 
        /// yet to be closed by a single surface.
        /// </summary>
        /// <param name="clay"></param>
        /// <param name="numOfProgressiveMergeRecursions"></param>
        private void CalculateMergedFaces(Clay clay, int numOfProgressiveMergeRecursions,
            int degree, System.Threading.CancellationTokenSource token)
        {
            // numOfSubdivisions starts at the requested recursion count and drops by one when the
            // extra subdivision below is used, so FillGeneration's refinementLevels comes out as 1
            // in that case and 0 otherwise.
            int numOfSubdivisions = numOfProgressiveMergeRecursions;
            var claySource = ExtractOriginalUnSubDedClay(clay);
            if (claySource.ClayType != ClayMeshType.AllQuads)
            {
                foreach (var crex in claySource.Edges)
                {
                    // Only positive crease levels are doubled before the single extra subdivision,
                    // e.g. 1.5 becomes 3.0; a zero crease stays zero.
                    if (crex.CreaseLevel > 0.0)
                        crex.CreaseLevel = crex.CreaseLevel * 2;
                }

                claySource = new Clay(ClayMeshing.Subdivider.SubdivideLevels(claySource, null, 0, 1));
                numOfSubdivisions--;
            }

            // Patches is sized from the clay that FillGeneration will walk, so its face and edge
            // counts come from claySource after any extra subdivision.
            patches = new Patches(claySource.Faces.Length, claySource.Edges.Length,
                degree);

            FillGeneration(claySource, numOfProgressiveMergeRecursions, numOfSubdivisions, token);
            // ComputeControlPoints runs even when FillGeneration returned early on cancellation.
            ComputeControlPoints();
        }


        /// <summary>
        /// this function accounts for the null faces, by creating valence 3 to 4 faces
        /// </summary>
        /// <param name="clay"></param>
        /// <returns></returns>
        private static Clay ExtractOriginalUnSubDedClay(Clay clay)
        {
            // An all-quad clay is returned as is; otherwise each triangle is paired with at most
            // one adjacent triangle, and each pair is rebuilt as a single quad.
            if (clay.ClayType == ClayMeshType.AllQuads)
                return clay;
            var listsOfFacesToMerge = new List<List<List<int>>>();
            var pairedFaceIndices = new List<int>();
            var visitedTriangles = new HashSet<int>();
            // triangleEdges collects the edges of every triangle visited, paired or not, so their
            // crease data can be written back after the rebuild.
            var triangleEdges = new HashSet<int>();

            for (var iFace0 = 0; iFace0 < clay.Faces.Length; iFace0++)
            {
                // Each triangle is paired at most once; visitedTriangles records the triangles already used.
                if (visitedTriangles.Contains(iFace0) != false || clay.Faces[iFace0].Vertices.Length != 3)
                    continue;
                var triangleNeighbors = GetTriangleNeighbors(clay, iFace0);
                // The first neighbour that is unvisited and yields a four-vertex loop wins; the
                // break stops any further pairing for iFace0.
                foreach (var iFace1 in triangleNeighbors)
                {
                    if (visitedTriangles.Contains(iFace1) != false)
                        continue;
                    var quad =
                        GetMergedQuad(clay, iFace0, iFace1);
                    // A shared edge that is missing, is a feature edge or has positive valance
                    // gives null, and a loop with fewer than four vertices is rejected too; either
                    // way iFace0 stays unpaired here.
                    if (quad == null || quad.Count != 4)
                        continue;

                    // Each pair becomes its own loop group holding one quad loop for
                    // BuildFromLoops.
                    listsOfFacesToMerge.Add(new List<List<int>> { quad });
                    pairedFaceIndices.Add(iFace0);
                    pairedFaceIndices.Add(iFace1);
                    visitedTriangles.Add(iFace1);
                    var face1 = clay.Faces[iFace1];
                    for (int i = 0; i < face1.CurrentEdges; i++)
                        if (!triangleEdges.Contains(face1.Edges[i])) triangleEdges.Add(face1.Edges[i]);
                    break;
                }

                // iFace0 is marked visited whether or not it found a partner, so no later triangle
                // can pair with it.
                visitedTriangles.Add(iFace0);
                var face0 = clay.Faces[iFace0];
                for (int i = 0; i < face0.CurrentEdges; i++)
                    if (!triangleEdges.Contains(face0.Edges[i])) triangleEdges.Add(face0.Edges[i]);
            }

            // Edge entries are taken from the clay before it is rebuilt, keeping the crease level
            // and valance that will be written back.
            var edgesToRestore = new List<Edge>();
            foreach (int iEdge in triangleEdges) 
                edgesToRestore.Add(clay.Edges[iEdge]);
            uint visitStamp = clay.NextVisitStamp();
            foreach (var iFace in pairedFaceIndices) 
                clay.Faces[iFace].Id
                    = visitStamp;
            // When BuildFromLoops reports an error, the original clay is kept and the following
            // steps work on it.
            var result = ClayMeshing.ClayCutter.BuildFromLoops(clay, listsOfFacesToMerge, uint.MaxValue);
            if (!result.HasError) clay = result.Clays[0];

            
            if (pairedFaceIndices.Count > 0)
            {
                // The paired triangles are removed by their indices from before the rebuild, with
                // the bit array sized to the current clay's face count.
                clay = ClayMeshing.ClayCutter.RemoveFaces(clay,
                    ClayMeshing.BitArrayHelpers.ToBitArray(pairedFaceIndices, clay.Faces.Length)).Clays[0];
            }
            SetEdgeToModify(edgesToRestore, ref clay);

            return clay;
        }
        private static void SetEdgeToModify(List<Edge> edgesToRestore, ref Clay clay)
        {
            foreach (var crex in edgesToRestore)
            {
                var vert = clay.Vertices[crex.I];
                for (int i = 0; i < vert.CurrentEdges; i++)
                {
                    var edge = clay.Edges[vert.Edges[i]];

                    if (edge.J == crex.J)
                    {
                        edge.CreaseLevel = crex.CreaseLevel;
                        edge.Valance = crex.Valance;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the loop I, apex of iFace0, J, apex of iFace1 around the shared edge; e.g.
        /// triangles (0,1,2) and (1,3,2) sharing edge I=1, J=2 give [1,0,2,3].
        /// </summary>
        private static List<int> GetMergedQuad(Clay clay, int iFace0, int iFace1)
        {
            var face0 = clay.Faces[iFace0];
            var face1 = clay.Faces[iFace1];
            Edge sharedEdge = null;
            for (var i = 0; i < face0.CurrentEdges; i++)
            {
                var edge = clay.Edges[face0.Edges[i]];
                // Boundary edges have only one adjacent face, so they cannot be shared with
                // iFace1.
                if (edge.FacesAdj == 1)
                    continue;
                if (edge.Faces[0] != iFace1 && edge.Faces[1] != iFace1) continue;
                sharedEdge = edge;
                break;
            }

            if (sharedEdge == null || sharedEdge.IsFeatureEdge || sharedEdge.Valance>0) return null;
            var result = new List<int>();
            result.Add(sharedEdge.I);
            for (int i = 0; i < 3; i++)
                if (face0.Vertices[i] != sharedEdge.I && face0.Vertices[i] != sharedEdge.J)
                {
                    result.Add(face0.Vertices[i]);
                    break;
                }
            result.Add(sharedEdge.J);
            for (int i = 0; i < 3; i++)
                if (face1.Vertices[i] != sharedEdge.I && face1.Vertices[i] != sharedEdge.J)
                {
                    result.Add(face1.Vertices[i]);
                    break;
                }

            return result;
        }

        /// <summary>
        /// Collects the triangles across each interior edge of iFace0; faces with more vertices
        /// across an edge are left out.
        /// </summary>
        private static List<int> GetTriangleNeighbors(Clay clay, int iFace0)
        {
            var result = new List<int>();
            var face0 = clay.Faces[iFace0];
            for (var k = 0; k < face0.CurrentEdges; k++)
            {
                var edge = clay.Edges[face0.Edges[k]];
                if (edge.FacesAdj == 1)
                    continue;
                // The neighbour is whichever of the edge's two faces is not iFace0.
                var iNeighbor = edge.Faces[0] != iFace0 ? edge.Faces[0] : edge.Faces[1];
                if (clay.Faces[iNeighbor].Vertices.Length == 3) result.Add(iNeighbor);
            }

            return result;
        }

        #region PROGRESIVE

        /// <summary>
        /// this function identifies the Null faces and create a surface for them
        /// </summary>
        /// <param name="claySource"></param>
        /// <param name="nrOfReties">number of subd iterations if surface are still left open</param>
        /// <param name="numOfSubdivisions"></param>
        /// <param name="token"></param> 
        private void FillGeneration(Clay claySource, int nrOfReties, int numOfSubdivisions,
            System.Threading.CancellationTokenSource token)
        {
            // refinementLevels is 1 when CalculateMergedFaces used up one subdivision and 0
            // otherwise; claySource is passed as the second argument only when the value is
            // positive.
            int refinementLevels = nrOfReties - numOfSubdivisions;
            var refinedClay = ClayMeshing.Subdivider.SubdivideLevels(claySource, refinementLevels <= 0 ? null : claySource,
                refinementLevels, nrOfReties);
            // A running total of the Beziers produced by earlier faces, passed to BuildPatch for
            // each face.
            int noOfBeziersBfrTopoSubd = 0;


            for (int i = claySource.Faces.Length, j = 0; j < i; j++)
            {
                if (Progress != null)
                    Progress(null, new ToNurbProgressEventArgsClay(i, j + 1));
                // On cancellation the method returns before ProcessMesh, so patches is only partly
                // built.
                if (token.IsCancellationRequested)
                    return;
                patches.BuildPatch(claySource, refinedClay, noOfBeziersBfrTopoSubd, numOfSubdivisions,
                    j, true);
                // Each face contributes its vertex count times 4^(numOfSubdivisions-1) Beziers;
                // e.g. a quad with numOfSubdivisions 2 adds 4*4 = 16. With numOfSubdivisions 0 the
                // power 0.25 truncates to 0, so the face adds nothing.
                int noOfBeziers = claySource.Faces[j].Vertices.Length *
                    (int)Math.Pow(4, numOfSubdivisions - 1);
                noOfBeziersBfrTopoSubd += noOfBeziers;
            }

            patches.ProcessMesh(claySource);
        }

        #endregion

        /// <summary>
        /// this function calculates the final control points of all the bezier
        /// </summary>
        private void ComputeControlPoints()
        {
            // There is one Brep slot per control-point entry, and entries that are null or empty
            // leave their slot null.
            BezierBreps = new Brep[patches.ControlPoints.Length];
            // Each patch is read as a (degree+1) by (degree+1) grid fitted with the given degree
            // in both directions, e.g. 16 points in a 4 by 4 grid for degree 3.
            int countDegree = patches.Degree + 1;
            int maxDegree = patches.Degree;
            for (int i = 0; i < patches.ControlPoints.Length; i++)
            {
                var controlPoints = patches.ControlPoints[i];
                if (controlPoints == null) continue;
                if (controlPoints.Count == 0) continue;

                var nurbsSrf = NurbsSurface.CreateFromPoints(controlPoints, countDegree,
                    countDegree, maxDegree, maxDegree).ToNurbsSurface();

                if (nurbsSrf != null)
                    BezierBreps[i] = nurbsSrf.ToBrep();
            }

        }
        #endregion
    }
}
