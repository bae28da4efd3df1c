/*
 * Builds an array of Breps from a clay mesh, and the constructor picks the route: Basic mode makes
 * one Brep per original face through CalculatePatches, while every other mode uses
 * CalculateMergedFaces. In Basic mode on an NGons clay, faces with more than four vertices are
 * first split into strips of quads plus at most one triangle. The clay is rebuilt with those
 * pieces at the end of its face list, and the pieces of each split face are later unioned back
 * into a single Brep. Faces with three or four vertices become edge surfaces with straight sides,
 * and any larger face left is triangulated and its triangle surfaces merged. The static Progress
 * event reports progress for each face, and the cancellation token can stop either route.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClayKernel;
using ClayKernel.Geometry;
using ClayToNurbs.Bezier;
using ClayToNurbs.BezierSurfaces;
using Rhino.Geometry;
using Utils;
using VisualizationMode = ClayKernel.VisualizationMode;

namespace BezierBrepConversion
{
    /// <summary>
    /// A class that convert a Clay object to a NURBS-compatible object.
    /// </summary>
    internal partial class BezierBrepBuilder
    {
        #region Fields

        /// <summary>
        /// Patch data for the progressive route, created in CalculateMergedFaces and read by
        /// ComputeControlPoints; the Basic route never touches it.
        /// </summary>
        private Patches patches;

        #endregion

        #region Properties

        /// <summary>
        /// Null after a cancelled Basic build; a single slot can also be null when its surface
        /// could not be built.
        /// </summary>
        internal Brep[] BezierBreps { get; private set; }

        #endregion

        #region Events

        /// <summary>
        /// Static, so every builder instance raises it to the same subscribers; it is always raised
        /// with a null sender.
        /// </summary>
        public static event EventHandler Progress;

        #endregion

        #region Generation

        internal BezierBrepBuilder(Clay clay, int numOfProgressiveMergeRecursions, int degree,
            VisualizationMode visualizationMode, System.Threading.CancellationTokenSource token)
        {
            // Only Basic builds one patch per face; every other mode goes through
            // progressive Bezier merging.
            switch (visualizationMode)
            {
                case VisualizationMode.Basic:
                    // A false result means cancellation, and the whole array is dropped rather
                    // than left partly filled.
                    if (!CalculatePatches(clay, token))
                        BezierBreps = null;
                    break;
                default:
                    CalculateMergedFaces(clay, numOfProgressiveMergeRecursions, degree, token);
                    break;
            }
        }

        /// <summary>
        /// this one creates patches for A Clay object.
        /// </summary>
        /// <param name="clay"></param>
        /// <param name="token"></param>
        private bool CalculatePatches(Clay clay, System.Threading.CancellationTokenSource token)
        {
            // Sized by the original face count, because the unsplit faces plus one slot per split
            // face add back up to it; e.g. 10 faces with one hexagon split into 2 quads give 11
            // clay faces, 9 direct slots and 1 group slot.
            BezierBreps = new Brep[clay.Faces.Length];

            List<List<int>> leftOverFacesGroup;
            var clayClone = ExtractOriginalUnSubDedClay(clay, out leftOverFacesGroup);
            // numOfFacesToMerge counts the split pieces, which are taken to sit at the end of
            // clayClone's face list, so the first loop covers only faces that were not split.
            int numOfFacesToMerge = leftOverFacesGroup.Sum(c => c.Count);

            int numOfFullFaces = clayClone.Faces.Length;

            for (int i = 0; i < numOfFullFaces - numOfFacesToMerge; i++)
            {
                if (Progress != null)
                    Progress(null, new ToNurbProgressEventArgsClay(i, numOfFullFaces));
                if (token.IsCancellationRequested)
                    return false;

                var brep = UnionAndSubractBreps(clayClone, i);
                BezierBreps[i] = brep;
            }

            // Group slots continue straight after the direct ones, and the groups arrive in the
            // reversed order built by ExtractOriginalUnSubDedClay.
            int j = numOfFullFaces - numOfFacesToMerge;
            foreach (var faceToMerge in leftOverFacesGroup)
            {
                if (Progress != null)
                    Progress(null, new ToNurbProgressEventArgsClay(j, numOfFullFaces));
                if (token.IsCancellationRequested)
                    return false;

                var breps = new List<Brep>();
                foreach (var leftOverFaceIndex in faceToMerge)
                {
                    var brep = UnionAndSubractBreps(clayClone, leftOverFaceIndex);
                    breps.Add(brep);
                }

                // The pieces of one split face are unioned with a tolerance of 1e-12; when the
                // union returns null or more than one Brep, MergeBreps combines them into the slot
                // instead.
                var result = Brep.CreateBooleanUnion(breps, 0.000000000001);
                if (result == null || result.Length != 1)
                    BezierBreps[j++] = Brep.MergeBreps(breps, 0.000000000001);
                else
                    BezierBreps[j++] = result[0];
            }

            return true;
        }

        /// <summary>
        /// this function identifies the Null faces and create a surface for them
        /// </summary>
        /// <param name="clay">the Clay object</param>
        /// <param name="faceIndex">the index of the null face</param>
        /// <returns>the bezier surface</returns>
        private static Brep UnionAndSubractBreps(Clay clay, int faceIndex)
        {
            // Faces with fewer than five vertices take the straight-sided edge surface, because
            // CreateEdgeSurface accepts at most four boundary curves; larger faces go through
            // triangulation.
            var face = clay.Faces[faceIndex];
            if (face.Vertices.Length < 5)
                return CreatePointBrep(clay, face);

            return CreateNURBSBrep(clay, face, faceIndex);
        }

        /// <summary>
        /// this function does the patch closing for 3 to 4 valence regions
        /// </summary>
        /// <param name="clay"></param>
        /// <param name="face"></param>
        /// <returns></returns>
        private static Brep CreatePointBrep(Clay clay, Face face)
        {
            // Builds one line per side, running from vertex i+1 back to vertex i, with the modulo
            // wrapping the last side; e.g. a quad (a,b,c,d) gives sides b-a, c-b, d-c and a-d.
            int numOfVertices = face.Vertices.Length;
            Curve[] sideCrvs = new Curve[numOfVertices];
            for (int i = 0; i < numOfVertices; i++)
            {
                var pt1 = clay.Vertices[face.Vertices[(i + 1) % numOfVertices]].Location;
                var pt2 = clay.Vertices[face.Vertices[i]].Location;
                var line = new Line(pt1, pt2);
                sideCrvs[i] = line.ToNurbsCurve();
            }
            return Brep.CreateEdgeSurface(sideCrvs);
        }

        /// <summary>
        /// this function does the Nurbs for N-Valence regions
        /// </summary>
        /// <param name="clay"></param>
        /// <param name="face"></param>
        /// <param name="faceIndex"></param>
        /// <returns></returns>
        private static Brep CreateNURBSBrep(Clay clay, Face face, int faceIndex)
        {
            // GetMeshFaceGroups returns an empty list for faces of four or fewer vertices, and
            // that gives a null Brep here.
            var faceGroups = GetMeshFaceGroups(clay, face, faceIndex);
            if (faceGroups == null || faceGroups.Count == 0)
                return null;
            var surfaces = new List<Brep>(faceGroups.Count);

            foreach (var faceGroup in faceGroups)
            {
                int numOfVertices = faceGroup.Count;
                Curve[] sideCrvs = new Curve[numOfVertices];

                // Each triangle becomes a three-sided edge surface, with its sides in the same
                // reversed order as in CreatePointBrep.
                for (int j = 0; j < numOfVertices; j++)
                {
                    var pt1 = faceGroup[(j + 1) % numOfVertices];
                    var pt2 = faceGroup[j];
                    var line = new Line(pt1, pt2);
                    sideCrvs[j] = line.ToNurbsCurve();
                }
                var surface=Brep.CreateEdgeSurface(sideCrvs);
                surfaces.Add(surface);
            }


            if (surfaces.Count == 0)
                return null;

            // Triangle surfaces are merged first; if that yields null, JoinBreps is tried and only
            // a single joined Brep is accepted, otherwise the face gives null.
            var resultSrf = Brep.MergeBreps(surfaces, 0.000000000001);
            if (resultSrf == null)
            {
                var joinedBreps = Brep.JoinBreps(surfaces, 0.000000000001);
               return joinedBreps != null && joinedBreps.Length == 1 ? joinedBreps[0] : null;
            }

            return resultSrf;
        }

        /// <summary>
        /// this function triangluates a given face
        /// </summary>
        /// <param name="clay">the clay mesh</param>
        /// <param name="face">the null face</param>
        /// <returns>a list of point lists</returns>
        private static List<List<Point3f>> GetMeshFaceGroups(Clay clay, Face face, int faceIndex)
        {
            var visitStamp = clay.NextVisitStamp();

            var trianglePoints = new List<List<Point3f>>();
            if (face.Vertices.Length > 4)
            {
                var centerPt = clay.GetFaceCenter(faceIndex, visitStamp);
                var normalVec = clay.GetFaceNormal(faceIndex, visitStamp, true);
                var pointsList = new Point3f[face.Vertices.Length];
                // The polygon is triangulated against a plane through the face center, oriented by
                // the face normal.
                Plane basePlane = new Plane(centerPt, normalVec);

                // Vertex locations are copied in face order, so the indices returned by the
                // triangulation point straight into pointsList.
                for (int j = 0; j < face.Vertices.Length; j++)
                    pointsList[j] = new Point3f(clay.Vertices[face.Vertices[j]].Location.X,
                        clay.Vertices[face.Vertices[j]].Location.Y, clay.Vertices[face.Vertices[j]].Location.Z);

                var triangles = new PolygonTriangulation(pointsList, basePlane).Triangulate();

                foreach (var triangle in triangles)
                {
                    var groupPoints = new List<Point3f>();
                    foreach (var i in triangle)
                        groupPoints.Add(pointsList[i]);

                    trianglePoints.Add(groupPoints);
                }
            }

            return trianglePoints;
        }

        /// <summary>
        /// this function accounts for the null faces, by creating valence 3 to 4 faces
        /// </summary>
        /// <param name="clay">the a sub-ded Clay</param>
        /// <returns>a modified clay object</returns>
        private static Clay ExtractOriginalUnSubDedClay(Clay clay, out List<List<int>> leftFaceIndices)
        {
            // Only NGons clays are split; any other type comes back unchanged with no groups, so
            // CalculatePatches treats every face as unsplit.
            leftFaceIndices = new List<List<int>>();
            if (clay.ClayType != ClayMeshType.NGons)
                return clay;

            var listsOfFacesToMerge = new List<List<List<int>>>();
            var splitFaceIndices = new List<int>();

            for (int i = 0; i < clay.Faces.Length; i++)
            {
                var face = clay.Faces[i];
                int numOfVertices = face.Vertices.Length;
                if (numOfVertices > 4)
                {
                    var facesInThisSub = new List<List<int>>();

                    // Pairs vertices from both ends inward into quads; e.g. a hexagon v0..v5 gives
                    // [v0,v1,v4,v5] and [v1,v2,v3,v4], which is n/2-1 quads.
                    for (var j = 0; j < numOfVertices / 2 - 1; j++)
                    {
                        var faceIndList = new List<int>
                        {
                            face.Vertices[j],
                            face.Vertices[j + 1],
                            face.Vertices[numOfVertices - 2 - j],
                            face.Vertices[numOfVertices - 1 - j]
                        };
                        facesInThisSub.Add(faceIndList);
                    }

                    // An odd count leaves a middle triangle; e.g. a pentagon v0..v4 gives quad
                    // [v0,v1,v3,v4] and triangle [v1,v2,v3], so an odd face yields n/2 pieces by
                    // integer division.
                    if (numOfVertices % 2 != 0)
                    {
                        List<int> faceIndList = new List<int>
                        {
                            face.Vertices[numOfVertices / 2 - 1],
                            face.Vertices[numOfVertices / 2],
                            face.Vertices[numOfVertices / 2 + 1]
                        };
                        facesInThisSub.Add(faceIndList);
                    }

                    listsOfFacesToMerge.Add(facesInThisSub);
                    splitFaceIndices.Add(i);
                }
            }

            uint visitStamp = clay.NextVisitStamp();
            foreach (var splitFaceIndex in splitFaceIndices)
            {
                // Marks split faces with a fresh visit stamp before merging and subdividing.
                clay.Faces[splitFaceIndex].Id = visitStamp;
            }

            // When BuildFromLoops reports an error, the unsplit clay is kept for the removal step.
            var mergeResult = ClayMeshing.ClayCutter.BuildFromLoops(clay, listsOfFacesToMerge, uint.MaxValue);
            if (!mergeResult.HasError)
                clay = mergeResult.Clays[0];

            // The split faces are removed by their indices from before the rebuild, with the bit
            // array sized to the current clay.
            var facesToSubdivide = new List<int>(splitFaceIndices);
            if (facesToSubdivide.Count > 0)
                clay = ClayMeshing.ClayCutter.RemoveFaces(clay,
                    ClayMeshing.BitArrayHelpers.ToBitArray(facesToSubdivide, clay.Faces.Length)).Clays[0];

            // Indices are handed out from the last face downward, treating the final faces of the
            // clay as the split pieces.
            int clayFacesCount = clay.Faces.Length - 1;

            // Groups are visited last to first, so the last split face gets the highest indices;
            // e.g. with 12 faces and two split faces of 2 pieces each, the second gets [11,10] and
            // the first [9,8], and leftFaceIndices lists the second one first.
            for (int i = listsOfFacesToMerge.Count - 1; i > -1; i--)
            {
                var listToAdd = new List<int>();
                for (int j = 0; j < listsOfFacesToMerge[i].Count; j++)
                    listToAdd.Add(clayFacesCount--);

                leftFaceIndices.Add(listToAdd);
            }

            return clay;
        }

        #endregion
    }
}
