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
            int numOfNullFaceSubDivisionCycles, System.Threading.CancellationTokenSource token)
        {
            int numOfSubdivisions = numOfProgressiveMergeRecursions;
            var claySource = ExtractOriginalUnSubDedClay(clay);
            // A non-quad mesh gets one refinement step so every face becomes a quad, and that step
            // counts as one of the requested subdivisions.
            if (claySource.ClayType != ClayMeshType.AllQuads)
            {
                foreach (var crex in claySource.Edges)
                {
                    // Crease levels are doubled before refining so creases keep their sharpness
                    // through the added level.
                    if (crex.CreaseLevel > 0.0)
                        crex.CreaseLevel = crex.CreaseLevel * 2;
                }

                claySource = new Clay(ClayMeshing.Subdivider.SubdivideLevels(claySource, null, 0, 1));
                numOfSubdivisions--;
            }

            patches = new Patches(claySource.Faces.Length, claySource.Edges.Length,
                numOfNullFaceSubDivisionCycles);

            FillGeneration(claySource, numOfProgressiveMergeRecursions, numOfSubdivisions, token);
            ComputeControlPoints();
        }


        /// <summary>
        /// this function accounts for the null faces, by creating valence 3 to 4 faces
        /// </summary>
        /// <param name="c0"></param>
        /// <returns></returns>
        private static Clay ExtractOriginalUnSubDedClay(Clay c0)
        {
            // Pairs neighbouring triangles into quads; a quad mesh has nothing to pair.
            if (c0.ClayType == ClayMeshType.AllQuads)
                return c0;
            var listsOfFacesToMerge = new List<List<List<int>>>();
            var vertexIndices = new List<int>();
            var posses = new HashSet<int>();
            var crexes = new HashSet<int>();

            for (var iFace0 = 0; iFace0 < c0.Faces.Length; iFace0++)
            {
                // Each triangle is paired at most once; posses records the triangles already used.
                if (posses.Contains(iFace0) != false || c0.Faces[iFace0].Vertices.Length != 3)
                    continue;
                var lV2Valence3Faces = GetFace0sValence3Neighbors(c0, iFace0);
                foreach (var iFace1 in lV2Valence3Faces)
                {
                    if (posses.Contains(iFace1) != false)
                        continue;
                    var l =
                        GetL(c0, iFace0, iFace1);
                    if (l == null || l.Count != 4)
                        continue;

                    listsOfFacesToMerge.Add(new List<List<int>> { l });
                    vertexIndices.Add(iFace0);
                    vertexIndices.Add(iFace1);
                    posses.Add(iFace1);
                    var face1 = c0.Faces[iFace1];
                    for (int i = 0; i < face1.CurrentEdges; i++)
                        if (!crexes.Contains(face1.Edges[i])) crexes.Add(face1.Edges[i]);
                    // Stops after the first valid partner, so each triangle joins at most one
                    // quad.
                    break;
                }

                posses.Add(iFace0);
                var face0 = c0.Faces[iFace0];
                for (int i = 0; i < face0.CurrentEdges; i++)
                    if (!crexes.Contains(face0.Edges[i])) crexes.Add(face0.Edges[i]);
            }

            // Edges of the paired triangles are copied before merging because merging builds a new
            // mesh; their crease data is put back by vertex pair afterwards.
            var listOfCrexTopodified = new List<Edge>();
            foreach (int iCrex in crexes) 
                listOfCrexTopodified.Add(c0.Edges[iCrex]);
            uint nextReticulationLevel = c0.NextVisitStamp();
            foreach (var iPos in vertexIndices) 
                c0.Faces[iPos].Id
                    = nextReticulationLevel;
            var result = ClayMeshing.ClayCutter.BuildFromLoops(c0, listsOfFacesToMerge, uint.MaxValue);
            if (!result.HasError) c0 = result.Clays3[0];

            
            if (vertexIndices.Count > 0)
            {
                c0 = ClayMeshing.ClayCutter.RemoveFaces(c0,
                    ClayMeshing.BitArrayHelpers.ToBitArray(vertexIndices, c0.Faces.Length)).Clays3[0];
            }
            SetEdgeToModify(listOfCrexTopodified, ref c0);

            return c0;
        }
        private static void SetEdgeToModify(List<Edge> listOfCrexTopodified, ref Clay clay)
        {
            foreach (var crex in listOfCrexTopodified)
            {
                var vert = clay.Vertices[crex.I];
                for (int i = 0; i < vert.CurrentEdges; i++)
                {
                    var e = clay.Edges[vert.Edges[i]];

                    if (e.J == crex.J)
                    {
                        e.CreaseLevel = crex.CreaseLevel;
                        e.Valance = crex.Valance;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the quad I, apex of face0, J, apex of face1 around the shared edge. Returns null
        /// when there is no shared edge, or the edge is a crease or has positive valance, so
        /// creases are never merged away.
        /// </summary>
        private static List<int> GetL(Clay c0, int iFace0, int iFace1)
        {
            var face0 = c0.Faces[iFace0];
            var face1 = c0.Faces[iFace1];
            Edge crx = null;
            for (var i = 0; i < face0.CurrentEdges; i++)
            {
                var crexI = c0.Edges[face0.Edges[i]];
                // Boundary edges have one adjacent face and so cannot be shared with iFace1.
                if (crexI.FacesAdj == 1)
                    continue;
                if (crexI.Faces[0] != iFace1 && crexI.Faces[1] != iFace1) continue;
                crx = crexI;
                break;
            }

            if (crx == null || crx.IsFeatureEdge || crx.Valance>0) return null;
            var result = new List<int>();
            result.Add(crx.I);
            for (int i = 0; i < 3; i++)
                if (face0.Vertices[i] != crx.I && face0.Vertices[i] != crx.J)
                {
                    result.Add(face0.Vertices[i]);
                    break;
                }
            result.Add(crx.J);
            for (int i = 0; i < 3; i++)
                if (face1.Vertices[i] != crx.I && face1.Vertices[i] != crx.J)
                {
                    result.Add(face1.Vertices[i]);
                    break;
                }

            return result;
        }

        private static List<int> GetFace0sValence3Neighbors(Clay c0, int iFace0)
        {
            var result = new List<int>();
            var face0 = c0.Faces[iFace0];
            for (var k = 0; k < face0.CurrentEdges; k++)
            {
                var crexK = c0.Edges[face0.Edges[k]];
                if (crexK.FacesAdj == 1)
                    continue;
                // Picks the face on the other side of the edge from iFace0.
                var iRF = crexK.Faces[0] != iFace0 ? crexK.Faces[0] : crexK.Faces[1];
                if (c0.Faces[iRF].Vertices.Length == 3) result.Add(iRF);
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
            // The difference between total retries and subdivisions already used sets how many
            // extra levels are refined. When it is zero or less, no source clay is passed to the
            // refiner.
            int refinementLevels = nrOfReties - numOfSubdivisions;
            var refinedClay = ClayMeshing.Subdivider.SubdivideLevels(claySource, refinementLevels <= 0 ? null : claySource,
                refinementLevels, nrOfReties);
            int noOfBeziersBfrTopoSubd = 0;


            for (int i = claySource.Faces.Length, j = 0; j < i; j++)
            {
                if (Progress != null)
                    Progress(null, new ToNurbProgressEventArgsClay(i, j + 1));
                if (token.IsCancellationRequested)
                    return;
                patches.BuildPatch(claySource, refinedClay, noOfBeziersBfrTopoSubd, numOfSubdivisions,
                    j, true);
                // Each face yields corners × 4^(subdivisions−1) Beziers; a quad at 2 subdivisions
                // gives 4·4 = 16. The running sum gives the start offset of the next face.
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
            BezierBreps = new Brep[patches.ControlPoints.Length];
            // The point counts per direction are the degree plus one; for example degree 3 gives a
            // 4×4 control grid.
            int countDegree = patches.Degree + 1;
            int maxDegree = patches.Degree;
            for (int i = 0; i < patches.ControlPoints.Length; i++)
            {
                var controlPoints = patches.ControlPoints[i];
                // Patches without control points keep a null slot.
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
