/*
 * Splits a Clay mesh along cut segments by first putting new vertices on edges, then replacing
 * each crossed face with two loops. BuildFaceFromEdges adds one new vertex per listed edge and
 * halves that edge. It then rewires the adjacent faces and vertices, producing polygon faces.
 * SplitClayByCuts runs this step through ExtractCutSubmesh at each cut's edge crossings, then
 * sorts each cut by whether its ends lie on vertices or on edges. The matching Split method finds
 * the face the cut crosses, divides its vertex ring into two loops that share the cut's end
 * vertices, and records that face for removal. splitVertices maps each edge index to its new
 * vertex index (-1 if unsplit) and is shared by these stages; BuildFromLoops then rebuilds from
 * the loops before the crossed faces are removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClayKernel;
using ClayKernel.Geometry;
using Rhino.Geometry;

namespace ClayMeshing
{
    internal static partial class ClayCutter
    {
        /// <summary>
        /// 在给定的边上插入新顶点，输出带有多边形面的新网格
        /// </summary>
        /// <param name="inputMesh">Clay类型对象</param>
        /// <param name="inputDelta">需要切分的边的索引集合</param>
        /// <param name="splitVertices">每条边对应的新顶点索引，未切分的边为-1</param>
        /// <param name="pointDict">新顶点的坐标，键为边索引；为空时取边的中点</param>
        /// <returns>ClayResult对象</returns>
        internal static ClayResult BuildFaceFromEdges(Clay inputMesh, List<int> inputDelta, out int[] splitVertices, Dictionary<int, Point3f> pointDict = null)
        {
            // 准备输出mesh
            var ptsParametric = new List<Point3f>();
            // Indexed by input edge; new vertices are numbered after all old ones in inputDelta
            // order, so with 10 old vertices and inputDelta [4, 7], edge 4 gets vertex 10 and edge
            // 7 gets vertex 11.
            splitVertices = Enumerable.Repeat(-1, inputMesh.Edges.Length).ToArray(); //用于存储被切分的边对应的新顶点索引
            var vDict = new Dictionary<int, int>(); // 用于存储被切分的边对应的新边索引
            for (int i = 0; i < inputDelta.Count; i++)
            {
                splitVertices[inputDelta[i]] = (inputMesh.Vertices.Length + ptsParametric.Count);
                // The -1 is a placeholder that DuplicateEdges replaces with the index of the
                // edge's second half; Dictionary.Add throws if inputDelta lists the same edge
                // twice, so the indices must be distinct.
                vDict.Add(inputDelta[i], -1);
                // Without pointDict each new vertex sits at its edge midpoint; with it, every edge
                // in inputDelta must be a key or the lookup throws.
                if (pointDict == null)
                {
                    var parametric = inputMesh.GetEdgeMidpoint(inputDelta[i]);
                    ptsParametric.Add(PointExtensions.ToPoint3f(parametric));
                }
                else ptsParametric.Add(pointDict[inputDelta[i]]);
            }
            // The writes below, at indices past the old vertex and edge counts, rely on this mesh
            // having room for the extra vertices and for one extra edge per split edge.
            Clay outputMesh = new Clay(inputMesh, 0, inputDelta.Count, ptsParametric.Count);
            int newVertexIndex = inputMesh.Vertices.Length;
            // This loop starts at the old vertex count so each new vertex lands at the index
            // already recorded in splitVertices.
            for (int i = 0; i < ptsParametric.Count; i++)
            {
                outputMesh.Vertices[newVertexIndex] = new Vertex(ptsParametric[i]);
                newVertexIndex++;
            }
            // Must run before RelinkFaces, which reads the second-half edge indices this call
            // stores in vDict; new edges start at the old edge count.
            DuplicateEdges(ref outputMesh, inputMesh.Edges.Length, inputDelta, splitVertices, ref vDict);
            RelinkFaces(inputMesh, ref outputMesh, inputDelta, vDict, splitVertices);
            // Faces gain vertices, e.g. a triangle with one split edge becomes a four-vertex face,
            // hence the NGons type.
            outputMesh.ClayType = ClayMeshType.NGons;
            return new ClayResult()
            {
                Clays = new Clay[] { outputMesh }
            };
        }

        // 将每条被切分的边一分为二，后半段作为新边追加
        private static void DuplicateEdges(ref Clay outputMesh, int edgeIndex, List<int> inputDelta, int[] splitVertices, ref Dictionary<int, int> vDict)
        {
            // Each original edge I–J is shortened to I–new, and a new edge new–J is written at
            // edgeIndex, which grows by one per split edge.
            foreach (var item in inputDelta)
            {
                // Both endpoints are read before the edge record is overwritten below.
                int VIndexE0 = outputMesh.Edges[item].I;
                int VIndexE1 = splitVertices[item];
                int VIndexE2 = outputMesh.Edges[item].J;
                var edgeItems = Edge.SortIndices(VIndexE0, VIndexE1);
                outputMesh.Edges[item].I = edgeItems.Item1;
                outputMesh.Edges[item].J = edgeItems.Item2;
                Edge PREdge = new Edge(Edge.SortIndices(VIndexE1, VIndexE2));
                // The second half copies the original edge's face list, since every face that held
                // the whole edge now holds both halves.
                for (int i = 0; i < outputMesh.Edges[item].FacesAdj; i++)
                {
                    PREdge.AddFace(outputMesh.Edges[item].Faces[i]);
                }
                outputMesh.Edges[edgeIndex] = PREdge;
                // vDict now maps the original edge to its second half, e.g. with 20 old edges and
                // inputDelta [4, 7], edge 4 maps to 20 and edge 7 to 21.
                vDict[item] = edgeIndex;
                edgeIndex++;
            }
        }

        /// <summary>
        /// Inserts the new vertex into each face touching a split edge and registers the
        /// second-half edge there. Then it moves the far endpoint's edge reference and connects
        /// each new vertex to both halves.
        /// </summary>
        private static void RelinkFaces(Clay inputMesh, ref Clay newMesh, List<int> inputDelta, Dictionary<int, int> VsDict, int[] splitVertices)
        {
            //更新与被切分的边相邻的面
            foreach (var item in VsDict)
            {
                // The shortened edge kept the original face list, so these are the faces that held
                // the whole edge.
                var count = newMesh.Edges[item.Key].FacesAdj;
                for (int j = 0; j < count; j++)
                {
                    var adjFace = newMesh.Edges[item.Key].Faces[j];
                    bool reverse;
                    // Endpoints come from inputMesh, while the ring is taken from newMesh so
                    // vertices already inserted for other split edges of the same face are kept.
                    var vertsIndexs = InsertSplitVertex(inputMesh, newMesh.Faces[adjFace].Vertices.ToList(), item.Key, splitVertices, out reverse); //修改面的顶点个数和顶点顺序
                    newMesh.Faces[adjFace].Vertices = vertsIndexs.ToArray();
                    newMesh.Faces[adjFace].ReplaceEdgeIndex(item.Value, item.Key, reverse);
                }
            }
            //原边的终点改为连接新边
            foreach (var item in inputDelta)
            {
                // Vertex J no longer touches the original edge, which now ends at the new vertex,
                // so its edge list swaps in the second half's index.
                int endVertex = inputMesh.Edges[item].J;
                newMesh.Vertices[endVertex].RemoveEdge(item);
                newMesh.Vertices[endVertex].AddEdge(VsDict[item]);
            }
            //新顶点连接切分后的两条边
            foreach (var item in inputDelta)
            {
                // The new vertex is linked to both halves: the shortened original edge and the
                // appended one.
                int newVertex = splitVertices[item];
                newMesh.Vertices[newVertex].AddEdge(item);
                newMesh.Vertices[newVertex].AddEdge(VsDict[item]);
            }
        }

        private static List<int> InsertSplitVertex(Clay cMesh, List<int> inputBounderys, int index, int[] splitVertices, out bool reverse)
        {
            reverse = false;
            int VIndex0 = cMesh.Edges[index].I;
            int VIndex1 = cMesh.Edges[index].J;
            int VIndexResult = splitVertices[index];

            for (int i = 0; i < inputBounderys.Count; i++)
            {
                if (inputBounderys[i] == VIndex0 || inputBounderys[i] == VIndex1)
                {
                    // At position 0 the last entry must also be checked, because the edge may wrap
                    // from the ring's end to its start.
                    if (i == 0)
                    {//考虑特殊情况，idx0位于尾部
                        if (inputBounderys[i] == VIndex0 &&
                            inputBounderys[inputBounderys.Count - 1] != VIndex1)
                        {
                            reverse = true;
                        }
                        if (inputBounderys[i] == VIndex1 &&
                            inputBounderys[inputBounderys.Count - 1] == VIndex0)
                        {
                            reverse = true;//顺序反了
                        }
                    }
                    else
                    {
                        if (inputBounderys[i] == VIndex0) reverse = true;
                    }

                    // 处理头尾相连
                    if (i == 0)
                    {
                        // Both first and last entries being endpoints marks the wrap-around edge,
                        // so the new vertex is appended: ring [7,3,4,2] with edge 2–7 and new
                        // vertex 12 becomes [7,3,4,2,12], with reverse true.
                        if (inputBounderys[inputBounderys.Count - 1] == VIndex0 || inputBounderys[inputBounderys.Count - 1] == VIndex1)
                        {
                            inputBounderys.Add(VIndexResult);
                            return inputBounderys;
                        }
                    }
                    // 常规情况
                    inputBounderys.Insert(i + 1, VIndexResult);
                    // Regular case: ring [5,2,7,9] with I=2, J=7 and new vertex 12 has become
                    // [5,2,12,7,9], with reverse true.
                    return inputBounderys;
                }
            }
            // A face holding neither endpoint is returned unchanged with reverse false.
            return inputBounderys;
        }

        /// <summary>
        /// 沿切割点切开网格
        /// </summary>
        /// <param name="inputMesh">Clay类型对象</param>
        /// <param name="inputDelta">切割点的集合</param>
        /// <returns>ClayResult对象</returns>
        internal static ClayResult SplitClayByCuts(Clay inputMesh, List<BreakPoint> inputDelta)
        {
            // A null or empty cut list gives an error result before the mesh is touched.
            if (inputDelta == null || inputDelta.Count == 0) return new ClayResult() { ErrorMessage = StringTable.GetString(10250) };
            int[] splitVertices;
            // Cut ends on edges get their new vertices first, so the face rings read below already
            // contain them.
            var processedMesh = ExtractCutSubmesh(inputMesh, inputDelta, out splitVertices);

            List<List<int>> appendNewBoundary = new List<List<int>>(); //存储切开后的新边界
            List<int> removeFacesIndex = new List<int>();

            foreach (var item in inputDelta)
            {
                if (item.IsVertex1)
                {
                    if (item.IsVertex2)
                    {
                        // Both ends on vertices: no new vertex is needed and the face is cut
                        // directly between the two.
                        var result = SplitBetweenVertices(inputMesh, processedMesh, item,
                               ref appendNewBoundary, ref removeFacesIndex);
                        if (!result.HasError)
                        {
                            continue;
                        }
                        // Any failure is returned at once, dropping the loops gathered so far.
                        return result;
                    }
                }
                // 如果为顶点碰撞
                if (item.IsVertex1 || item.IsVertex2)
                {
                    // Exactly one end on a vertex: the other end's new vertex is looked up through
                    // splitVertices.
                    var result = SplitFromVertex(inputMesh, processedMesh, item, splitVertices,
                        ref appendNewBoundary, ref removeFacesIndex);
                    if (!result.HasError)
                    {
                        continue;
                    }
                    return result;
                }
                // Neither end on a vertex: the cut joins the new vertices of two edges sharing a
                // face.
                var edgeResult = SplitAcrossEdges(inputMesh, item, processedMesh, splitVertices,
                    ref appendNewBoundary, ref removeFacesIndex);
                if (edgeResult.HasError)
                {
                    return edgeResult;
                }
            }
            //对需要删除的面进行标记
            var fNone = processedMesh.NextVisitStamp();
            foreach (var item in removeFacesIndex)
            {
                processedMesh.Faces[item].Label = fNone;
            }
            // All loops from every cut are passed in as one group.
            IndexGroups output = BuildFromLoops(processedMesh, new List<List<List<int>>>() { appendNewBoundary }, fNone);
            if (output.HasError)
            {
                return output;
            }

            processedMesh = output.Clays[0];

            // The crossed faces are removed through a bit mask sized to the rebuilt mesh's face
            // count, one bit per recorded index.
            return RemoveFaces(processedMesh, BitArrayHelpers.ToBitArray(removeFacesIndex, processedMesh.Faces.Length));
        }

        /// <summary>
        /// 处理一个端点为顶点的切割。
        /// </summary>
        private static ClayResult SplitFromVertex(Clay inputMesh,
            Clay processedMesh, BreakPoint att, int[] splitVertices,
            ref List<List<int>> appendNewBoundary, ref List<int> removeFacesIndex)
        {
            int outV;
            int affectedEIndex;
            // Whichever end is a vertex becomes outV; the other end's edge is the one that was
            // split.
            if (att.IsVertex1)
            {
                outV = att.VertexIndex1;
                affectedEIndex = att.EdgeIndex2;
            }
            else
            {
                outV = att.VertexIndex2;
                affectedEIndex = att.EdgeIndex1;
            }
            List<int> VEFL = new List<int>();//存储被切分边的邻接面
            // Only faces next to the split edge can contain the cut.
            for (int i = 0; i < inputMesh.Edges[affectedEIndex].FacesAdj; i++)
            {
                VEFL.Add(inputMesh.Edges[affectedEIndex].Faces[i]);
            }

            int collideFace = -1;
            // 找到包含碰撞顶点的面
            foreach (var item in VEFL)
            {
                // The first such face that also holds the vertex end is taken as the crossed face.
                if (inputMesh.Faces[item].Vertices.ToList().Contains(outV))
                {
                    collideFace = item;
                    break;
                }
            }
            if (collideFace == -1)
            {
                return new ClayResult()
                {
                    ErrorMessage = StringTable.GetString(10299)
                };
            }

            var firstCut = -1;
            var secondCut = -1;
            // The ring is read from processedMesh, where it already contains the edge's new vertex
            // splitV.
            var FV2 = processedMesh.Faces[collideFace].Vertices;//碰撞面中的点
            var splitV = splitVertices[affectedEIndex];
            //在碰撞面中找到两个切点，得到两个数组
            for (var i = 0; i < FV2.Length; i++)
            {
                // firstCut and secondCut are the first two positions holding either cut vertex in
                // ring order, so firstCut comes before secondCut.
                if (FV2[i] == splitV || FV2[i] == outV)
                {
                    if (firstCut == -1)
                    {
                        firstCut = i;
                    }
                    else
                    {
                        secondCut = i;
                        break;
                    }
                }
            }
            // The loop is cut at positions firstCut and secondCut into two loops that both keep the two cut
            // vertices. For example, [a,b,c,d,e] with firstCut=1 and secondCut=3 gives [b,c,d] and [d,e,a,b].
            var firstLoop = new int[secondCut - firstCut + 1];
            var len2 = FV2.Length - secondCut;
            var secondLoop = new int[len2 + firstCut + 1];
            Array.ConstrainedCopy(FV2, firstCut, firstLoop, 0, secondCut - firstCut + 1);
            Array.ConstrainedCopy(FV2, secondCut, secondLoop, 0, len2);
            Array.ConstrainedCopy(FV2, 0, secondLoop, len2, firstCut + 1);
            // The loops and the crossed face index go back through the shared lists for
            // SplitClayByCuts to rebuild.
            appendNewBoundary.Add(firstLoop.ToList());
            appendNewBoundary.Add(secondLoop.ToList());
            // 记录碰撞面索引
            removeFacesIndex.Add(collideFace);
            return new ClayResult();
        }

        /// <summary>
        /// 处理两个端点都在边上的切割。
        /// </summary>
        private static ClayResult SplitAcrossEdges(Clay inputMesh,
            BreakPoint att, Clay processedMesh, int[] splitVertices, ref List<List<int>> appendNewBoundary, ref List<int> removeFacesIndex)
        {
            // 获取边1的邻接面
            List<int> VEFL1 = new List<int>();
            // Gathers edge 1's faces, then keeps the faces edge 2 shares with them; the cut must
            // lie in that common face.
            for (int i = 0; i < inputMesh.Edges[att.EdgeIndex1].FacesAdj; i++)
            {
                VEFL1.Add(inputMesh.Edges[att.EdgeIndex1].Faces[i]);
            }

            // 获取边2的面并识别公共面
            List<int> collienarFaces = new List<int>();
            for (int i = 0; i < inputMesh.Edges[att.EdgeIndex2].FacesAdj; i++)
            {
                var item = inputMesh.Edges[att.EdgeIndex2].Faces[i];
                if (VEFL1.Contains(item))
                {
                    collienarFaces.Add(item);
                }
                else
                {
                    VEFL1.Add(item);
                }
            }
            // Two common faces would leave the crossed face ambiguous, so this returns an error.
            if (collienarFaces.Count > 1)
            {
                return new ClayResult()
                {
                    ErrorMessage = StringTable.GetString(10348)
                };
            }

            // The single common face's ring in processedMesh already holds both new vertices.
            var FV = processedMesh.Faces[collienarFaces[0]].Vertices;
            var splitV1 = splitVertices[att.EdgeIndex1];
            var splitV2 = splitVertices[att.EdgeIndex2];

            // 在FV数组中找到两个新顶点的位置
            var VEIIndexOnFV0 = -1;
            var VEIIndexOnFV1 = -1;

            // Same two-position search as the vertex cases, looking for splitV1 and splitV2.
            for (int i = 0; i < FV.Length; i++)
            {
                if (FV[i] == splitV1 || FV[i] == splitV2)
                {
                    if (VEIIndexOnFV0 == -1)
                    {
                        VEIIndexOnFV0 = i;
                    }
                    else
                    {
                        VEIIndexOnFV1 = i;
                        break;
                    }
                }
            }

            // 将数组基于这些位置分割成两个子数组
            var firstLoop = new int[VEIIndexOnFV1 - VEIIndexOnFV0 + 1];
            // E.g. ring [a,s1,b,c,s2,d] with positions 1 and 4: len2 is 2, giving loops
            // [s1,b,c,s2] and [s2,d,a,s1].
            var len2 = FV.Length - VEIIndexOnFV1;
            var secondLoop = new int[len2 + VEIIndexOnFV0 + 1];
            Array.ConstrainedCopy(FV, VEIIndexOnFV0, firstLoop, 0, VEIIndexOnFV1 - VEIIndexOnFV0 + 1);
            Array.ConstrainedCopy(FV, VEIIndexOnFV1, secondLoop, 0, len2);
            Array.ConstrainedCopy(FV, 0, secondLoop, len2, VEIIndexOnFV0 + 1);

            appendNewBoundary.Add(firstLoop.ToList());
            appendNewBoundary.Add(secondLoop.ToList());
            removeFacesIndex.Add(collienarFaces[0]);
            return new ClayResult();
        }

        /// <summary>
        /// 处理两个端点都为顶点的切割。
        /// </summary>
        private static ClayResult SplitBetweenVertices(Clay inputMesh,
            Clay processedMesh, BreakPoint att, ref List<List<int>> appendNewBoundary, ref List<int> removeFacesIndex)
        {
            int collisionFaceIndex = -1;
            // Walks vertex 1's edges and their faces until one also holds vertex 2; the loop
            // condition ends the outer scan once the inner break sets the index.
            for (var i = 0; i < inputMesh.Vertices[att.VertexIndex1].CurrentEdges && collisionFaceIndex == -1; i++)
            {
                var edgeIndex = inputMesh.Vertices[att.VertexIndex1].Edges[i];
                for (int j = 0; j < inputMesh.Edges[edgeIndex].FacesAdj; j++)
                {
                    var faceIndex = inputMesh.Edges[edgeIndex].Faces[j];
                    if (inputMesh.Faces[faceIndex].Vertices.ToList().Contains(att.VertexIndex2))
                    {
                        collisionFaceIndex = faceIndex;
                        break;
                    }
                }
            }
            if (collisionFaceIndex == -1)
            {
                return new ClayResult()
                {
                    ErrorMessage = StringTable.GetString(10299)
                };
            }

            int firstCut = -1;
            int secondCut = -1;
            // Positions are searched in processedMesh, where the face may already contain vertices
            // inserted on its edges.
            var collisionFaceBondayIndex = processedMesh.Faces[collisionFaceIndex].Vertices;
            for (int i = 0; i < collisionFaceBondayIndex.Length; i++)
            {
                if (collisionFaceBondayIndex[i] == att.VertexIndex1 ||
                    collisionFaceBondayIndex[i] == att.VertexIndex2)
                {
                    if (firstCut == -1)
                    {
                        firstCut = i;
                    }
                    else
                    {
                        secondCut = i;
                        break;
                    }
                }
            }
            // Both vertices must appear in the ring, otherwise an error result is returned.
            if (secondCut < 0 || firstCut < 0)
            {
                return new ClayResult()
                {
                    ErrorMessage = StringTable.GetString(10421)
                };
            }
            // Neighbouring vertices still give two loops, e.g. ring [a,b,c] cut at a–b gives [a,b]
            // and [b,c,a].
            var firstLoop = new int[secondCut - firstCut + 1];
            var len2 = collisionFaceBondayIndex.Length - secondCut;
            var secondLoop = new int[len2 + firstCut + 1];
            Array.ConstrainedCopy(collisionFaceBondayIndex, firstCut, firstLoop, 0, secondCut - firstCut + 1);
            Array.ConstrainedCopy(collisionFaceBondayIndex, secondCut, secondLoop, 0, len2);
            Array.ConstrainedCopy(collisionFaceBondayIndex, 0, secondLoop, len2, firstCut + 1);
            appendNewBoundary.Add(firstLoop.ToList());
            appendNewBoundary.Add(secondLoop.ToList());
            removeFacesIndex.Add(collisionFaceIndex);
            return new ClayResult();
        }

        //在切割点所在的边上插入新顶点，生成切分后的网格
        private static Clay ExtractCutSubmesh(Clay inputMesh, List<BreakPoint> inputDelta, out int[] splitVertices)
        {
            var pointDict = new Dictionary<int, Point3f>();
            var cutEdges = new List<int>();
            foreach (var item in inputDelta)
            {
                // Only ends lying on edges need new vertices; each edge is recorded once, so a
                // later cut crossing the same edge reuses the first cut's point and new vertex.
                if (!item.IsVertex1)
                {
                    if (!cutEdges.Contains(item.EdgeIndex1))
                    {
                        pointDict.Add(item.EdgeIndex1, PointExtensions.ToPoint3f(item.PBreak1));
                        cutEdges.Add(item.EdgeIndex1);
                    }
                }
                if (!item.IsVertex2)
                {
                    if (!cutEdges.Contains(item.EdgeIndex2))
                    {
                        pointDict.Add(item.EdgeIndex2, PointExtensions.ToPoint3f(item.PBreak2));
                        cutEdges.Add(item.EdgeIndex2);
                    }
                }
            }

            // The order of cutEdges decides the new vertex numbering inside BuildFaceFromEdges.
            var result = BuildFaceFromEdges(inputMesh, cutEdges, out splitVertices, pointDict);
            if (result.HasError)
            {
                // On failure null is returned instead of an error result.
                return null;
            }
            return result.Clays[0];
        }
    }
}
