/*
 * Welds mesh vertices together and rebuilds the edges and faces that touch them. WeldGroups moves
 * listed vertex clusters in several clays to one shared point. GroupCoincidentVertices finds
 * vertices that lie within a threshold of each other and moves each group to its centroid. It also
 * fills a map from each vertex to the first index of its group. BuildEdgeIndex and
 * RemapFaceTopology read a cluster array of that same shape to re-point edges and faces, and
 * CollectDegenerateFaces then gathers the faces that collapse.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ClayKernel.Geometry;
using Rhino.Geometry;

namespace ClayMeshing
{
    internal static partial class ClayCutter
    {
        /// <summary>
        /// Works on copies, so the input clays are not changed; vertexClusters needs one list per
        /// clay, matched by index.
        /// </summary>
        internal static ClayResult WeldGroups(Clay[] inClays, List<List<int>> vertexClusters)
        {
            var weldedClays = new Clay[inClays.Length];
            Point3d meanPt = new Point3d();

            for (int i = 0; i < inClays.Length; i++)
            {
                weldedClays[i] = new Clay(inClays[i]);
                // Each clay gives one centroid of its own cluster, so a clay with many listed
                // vertices weighs no more than a clay with one.
                meanPt += (Point3d)ComputeGroupCentroid(inClays[i], vertexClusters[i]);
            }

            // Example: clay centroids (0,0,0) and (2,0,0) give (1,0,0), and every listed vertex in
            // both copies moves there.
            meanPt /= inClays.Length;

            var outVertex = PointExtensions.ToPoint3f(meanPt);

            // Конечный результат

            for (int i = 0; i < weldedClays.Length; i++)       // cikl po indecam korov
            {
                foreach (var j in vertexClusters[i])       // cikl po indecam vershin claya
                {
                    weldedClays[i].Vertices[j].Location = outVertex;
                }
            }

            return new ClayResult
            {
                Clays = weldedClays
            };
        }

        /// <summary>
        /// Faces are looped by the count in srcClay but read and rewritten in resClay, so both must
        /// hold the same number of faces. The ids collected are the faces that RemapFaceTopology
        /// reports as collapsed (result 2), joined with the duplicates that FindDuplicateFaces
        /// finds.
        /// </summary>
        static bool CollectDegenerateFaces(Clay srcClay, Clay resClay, int[] cluster, BitArray outVertices, int[] clusterVerticesRemap, out List<int> validFacesIds)
        {
            validFacesIds = new List<int>();

            for (int i = 0; i < srcClay.Faces.Length; i++)
            {
                Face face = resClay.Faces[i];
                // Скипнуть грани с ребрами в кластере
                if (RemapFaceTopology(resClay, cluster, outVertices, face, clusterVerticesRemap, i) == 2) { validFacesIds.Add(i); };
            }

            var updateTop = BitArrayHelpers.FindDuplicateFaces(resClay, Enumerable.ToList(cluster));

            // A failed duplicate search makes the whole step report false, and validFacesIds then
            // holds only the collapsed faces.
            if (updateTop.HasError) { return false; }

            // Обход уникальных граней
            validFacesIds = Enumerable.ToList(validFacesIds.Union(updateTop.Indices));
            return true;
        }

        /// <summary>
        /// Returns 0 when no vertex of the face moves, 2 when the face falls below three distinct
        /// vertices or three edges, and 1 when the face is rewritten in place.
        /// </summary>
        static int RemapFaceTopology(Clay clay, int[] cluster, BitArray outVertices, Face face, int[] clusterEdgesRemap, int faceId)
        {
            var isValid = new BitArray(clay.Vertices.Length);
            // The deduplicated vertices keep their first-seen order, so the winding of the face is
            // kept.
            var resVertices = new List<int>();

            bool needToChange = false;

            foreach (var i in face.Vertices)
            {
                int oneVertexCluster = cluster[i];
                // Example: face [4,5,6,7] with cluster[5]=4 gives [4,6,7], three vertices, so the
                // face survives with a changed vertex list.
                if (oneVertexCluster != i) { needToChange = true; }
                if (!isValid[oneVertexCluster])
                {
                    isValid[oneVertexCluster] = true;
                    resVertices.Add(oneVertexCluster);
                }
            }
            if (!needToChange) { return 0; }      // Skip this face
            if (resVertices.Count < 3) { return 2; }          // Remove this face

            var isValidEdge = new BitArray(clay.Edges.Length);
            var resEdges = new List<int>();

            foreach (var j in face.Edges)
            {
                int edgeCluster = clusterEdgesRemap[j];
                if (!isValidEdge[edgeCluster])
                {
                    isValidEdge[edgeCluster] = true;
                    // An edge that was redirected to another index takes this face as a new
                    // neighbour. An unchanged edge that is flagged in outVertices is dropped from
                    // the face.
                    if (edgeCluster != j) { clay.Edges[edgeCluster].AddFace(faceId); }
                    else
                    {
                        if (outVertices[edgeCluster]) continue;
                    }
                    resEdges.Add(edgeCluster);
                }
            }

            // Проверка вырожденных граней
            if (resEdges.Count < 3) { return 2; }          // Скипаем вырожденную грань

            // The face is changed only after both checks pass, so a face that returns 2 keeps its
            // old arrays.
            face.Vertices = Enumerable.ToArray(resVertices);

            face.CurrentEdges = resEdges.Count;
            face.Edges = resEdges.ToArray();

            return 1;
        }

        /// <summary>
        /// Vertices within threshold of one another are grouped and all moved to their group's
        /// centroid. When vertexMask is given, only flagged vertices take part, and the rest
        /// map to themselves.
        /// </summary>
        static bool GroupCoincidentVertices(ref Clay mainClay, float threshold, BitArray vertexMask, out int[] oldToNewVertices, out List<int> outVertices)
        {
            outVertices = new List<int>();

            var clay = mainClay;
            // Each entry holds the first vertex of its group, and unmasked vertices hold their own
            // index, so every slot is written.
            oldToNewVertices = new int[clay.Vertices.Length];
            var vecDictionary = new Dictionary<Point3f, List<int>>();

            if (vertexMask == null)
            {
                for (int i = 0; i < clay.Vertices.Length; i++)
                {
                    var location = clay.Vertices[i].Location;
                    AddVertexToGroup(i, location, threshold, ref vecDictionary, ref oldToNewVertices, ref outVertices);
                }
            }
            else
            {
                for (int i = 0; i < clay.Vertices.Length; i++)
                {
                    var location = clay.Vertices[i].Location;
                    if (vertexMask[i])
                    {
                        AddVertexToGroup(i, location, threshold, ref vecDictionary, ref oldToNewVertices, ref outVertices);
                        continue;
                    }

                    oldToNewVertices[i] = i;
                }
            }

            // Locations move only after all grouping is done, so the search keys stay the unmoved
            // first positions. A group of one moves to its own place.
            foreach (var kv in vecDictionary)
            {
                var newMeanVertex = ComputeGroupCentroid(mainClay, kv.Value);
                foreach (var i in kv.Value)
                {
                    mainClay.Vertices[i].Location = newMeanVertex;
                }
            }

            return true;
        }

        /// <summary>
        /// The key of a group is the location of its first vertex, and each new point is compared
        /// with that key per coordinate and not with the centroid. With threshold 1, points at 0
        /// and 0.9 join, but a point at 1.8 starts a new group. The key list is scanned linearly
        /// for each vertex.
        /// </summary>
        static void AddVertexToGroup(int indexClay, Point3f location, float threshold,
            ref Dictionary<Point3f, List<int>> vecDictionary, ref int[] oldToNewVertices, ref List<int> outVertex)
        {
            var keys = vecDictionary.Keys.ToList();
            int existingIndex = keys.FindIndex(c => location.EpsilonEquals(c, threshold));
            var existingKey = existingIndex >= 0 ? keys[existingIndex] : location;
            if (existingIndex >= 0 || vecDictionary.ContainsKey(location))   // если точка уже была
            {
                vecDictionary[existingKey].Add(indexClay);
                oldToNewVertices[indexClay] = vecDictionary[existingKey][0];
                // Only the non-first members are listed, as the vertices that the weld removes.
                outVertex.Add(indexClay);
            }
            else
            {
                vecDictionary.Add(location, new List<int> { indexClay });
                oldToNewVertices[indexClay] = indexClay;
            }
        }

        /// <summary>
        /// Maps each source edge to a new index and appends the edges created when an endpoint
        /// moves to its cluster representative. validFacesIds here collects edge indices.
        /// </summary>
        static bool BuildEdgeIndex(Clay srcClay, Clay resClay, int[] cluster, out List<int> validFacesIds, out BitArray outEdges, out int[] oldToNewEdges)
        {
            validFacesIds = new List<int>();
            outEdges = new BitArray(resClay.Edges.Length);
            var edgeDir = new EdgeDirectory(srcClay);

            oldToNewEdges = new int[srcClay.Edges.Length];

            int currVertexCount = srcClay.Edges.Length;

            for (int j = 0; j < srcClay.Edges.Length; j++)
            {
                var srcEdge = srcClay.Edges[j];
                var i = srcEdge.I;
                var ii = srcEdge.J;
                int sclusterI = cluster[i];
                int sclusterII = cluster[ii];

                // Both endpoints share a representative, so the edge collapses to a point; it is
                // flagged and keeps its own index.
                if (sclusterI == sclusterII)
                {
                    validFacesIds.Add(j);
                    outEdges[j] = true;
                    oldToNewEdges[j] = j;
                    continue;
                }

                if (i != sclusterI || ii != sclusterII)
                {
                    validFacesIds.Add(j);
                    outEdges[j] = true;

                    int indexI, indexII;
                    // The pair is put in ascending order, so edges (2,5) and (5,2) share one key
                    // and one new index.
                    if (sclusterI < sclusterII) { indexI = sclusterI; indexII = sclusterII; }
                    else { indexII = sclusterI; indexI = sclusterII; }
                    var keyEdgeDir = new EdgeDirectory.EdgeKey(indexI, indexII);

                    if (!edgeDir.Directory.ContainsKey(keyEdgeDir))
                    {
                        // Example: with 10 source edges, a first unseen key (2,5) gets index 10
                        // and the counter moves to 11.
                        edgeDir.Directory.Add(keyEdgeDir, currVertexCount);
                        oldToNewEdges[j] = currVertexCount;

                        currVertexCount++;
                    }
                    else
                    {
                        oldToNewEdges[j] = edgeDir.Directory[keyEdgeDir];
                    }
                }
                else
                {
                    oldToNewEdges[j] = j;
                }
            }

            int lastVertices = srcClay.Edges.Length;
            int newVertices = currVertexCount - lastVertices;

            // Grows the edge array by the number of keys added, so the new edges follow the source
            // ones.
            resClay.GrowEdges(newVertices);

            var dirArray = new EdgeDirectory.EdgeKey[edgeDir.Directory.Count];
            edgeDir.Directory.Keys.CopyTo(dirArray, 0);

            for (int j = lastVertices; j < resClay.Edges.Length; j++)
            {
                // New slots are filled by position: the directory's key array must list, at
                // position j, the key whose index was j.
                var dirKey = dirArray[j];
                int newI = dirKey.GetFirst();
                int newII = dirKey.GetSecond();

                var resEdge = new Edge(newI, newII);
                resClay.Vertices[newI].AddCommonEdge(j);
                resClay.Vertices[newII].AddCommonEdge(j);
                resClay.Edges[j] = resEdge;
            }

            return true;
        }

        static Point3f ComputeGroupCentroid(Clay clay, List<int> vertexCluster)
        {
            Point3d resVertex = new Point3d();

            foreach (var i in vertexCluster)
            {
                // Sums in double and converts back to float only at the end, which keeps float
                // rounding from building up over large groups.
                resVertex += (Point3d)clay.Vertices[i].Location;
            }

            resVertex /= vertexCluster.Count;
            return PointExtensions.ToPoint3f(resVertex);
        }
    }
}
