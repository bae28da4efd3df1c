/*
 * Helpers for cutting a clay mesh along loops and rebuilding it. Boundary loops are gathered per
 * group and oriented to match the group's first face. Loops can be cut at marked vertices, and
 * face regions removed together with the edges and vertices only they use. Face groups are counted
 * and then copied into a sized clay, and each group's index maps are appended to the ring buffers
 * in the same group order. Counting and copying both rely on per-element visit stamps on the
 * source, so each group starts a fresh stamp.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ClayKernel;
using ClayKernel.Geometry;

namespace ClayMeshing
{
	internal static partial class ClayCutter
	{
		/// <summary>
		/// Turns an ordered edge list (must be non-empty) into a vertex chain by attaching each
		/// edge's free end to the chain's tail. If neither end matches the tail, the chain is
		/// reversed so its head becomes the tail, and the edge is tried once more; an edge that
		/// matches neither end is skipped. Example: edges (1,2),(1,5) give [1,2], then reversal to
		/// [2,1], then [2,1,5].
		/// </summary>
		private static List<int> CopyNestedIndices(Clay clay, List<int> edgeIndices)
		{
			var chain = new List<int>();
			var firstEdge = clay.Edges[edgeIndices[0]];
			chain.Add(firstEdge.I);
			chain.Add(firstEdge.J);
			for (var i = 1; i < edgeIndices.Count; i++)
			{
				var edge = clay.Edges[edgeIndices[i]];
				if (edge.I == chain.Last())
				{
					chain.Add(edge.J);
				}
				else if (edge.J == chain.Last())
				{
					chain.Add(edge.I);
				}
				else
				{
					chain.Reverse();
					if (edge.I == chain.Last())
					{
						chain.Add(edge.J);
					}
					else if (edge.J == chain.Last())
					{
						chain.Add(edge.I);
					}
				}
			}
			return chain;
		}

		/// <summary>
		/// Drops every marked vertex from each loop and, when any was dropped, rotates the loop to
		/// start where the first marked vertex stood. The returned bits flag the groups that had at
		/// least one loop cut. Loops with no marks are left as they are.
		/// </summary>
		private static BitArray CutLoopsAtMarks(BitArray marks, ref List<List<List<int>>> loops)
		{
			var cutGroups = new BitArray(loops.Count);
			for (var i = 0; i < loops.Count; i++)
			{
				for (var j = 0; j < loops[i].Count; j++)
				{
					var firstMarked = -1;
					// The flags are indexed by position in the loop, while marks is indexed by
					// vertex number.
					var flags = MarkFlaggedIndices(marks, loops[i][j], out firstMarked);
					var kept = new List<int>();
					for (var k = 0; k < loops[i][j].Count; k++)
					{
						if (!flags[k])
						{
							kept.Add(loops[i][j][k]);
						}
					}
					if (firstMarked >= 0)
					{
						// Because every entry before the first marked position is kept, that
						// position in the shortened list holds the vertex that followed it.
						// Example: [10,11,12,13] with 12 marked keeps [10,11,13], which is rotated
						// from 2 to [13,10,11].
						loops[i][j] = RotateListFromIndex(kept, firstMarked);
						cutGroups[i] = true;
					}
				}
			}
			return cutGroups;
		}

		/// <summary>
		/// Returns the list cyclically rotated so that values[startIndex] comes first. Example:
		/// [a,b,c,d,e] from 2 collects b,a then e,d,c, and the final reverse gives [c,d,e,a,b]. A
		/// start of 0 or of Count returns the original order.
		/// </summary>
		private static List<int> RotateListFromIndex(List<int> values, int startIndex)
		{
			var rotated = new List<int>(values.Count);
			var taken = 0;
			for (var i = startIndex - 1; i >= 0; i--)
			{
				rotated.Add(values[i]);
				taken++;
			}
			for (var i = values.Count - 1; i >= taken; i--)
			{
				rotated.Add(values[i]);
			}
			// Both passes add items in descending order, so one reverse restores the forward
			// order.
			rotated.Reverse();
			return rotated;
		}

		/// <summary>
		/// Sets a flag at each list position whose value is marked and reports the first such
		/// position, or -1 if none is marked.
		/// </summary>
		private static BitArray MarkFlaggedIndices(BitArray marks, List<int> indices, out int firstIndex)
		{
			firstIndex = -1;
			var flags = new BitArray(marks.Count);
			var position = 0;
			foreach (var index in indices)
			{
				if (marks[index])
				{
					flags[position] = true;
					if (firstIndex == -1)
					{
						firstIndex = position;
					}
				}
				position++;
			}
			return flags;
		}

		/// <summary>
		/// Replaces each list with its remapped copy; the outer list object itself is kept and
		/// updated in place.
		/// </summary>
		private static void RemapIndices(List<int> map, ref List<List<int>> lists)
		{
			for (int i = 0; i < lists.Count; i++)
			{
				lists[i] = IndexRemapper.RemapIndices(map, lists[i], false);
			}
		}

		/// <summary>
		/// Applies the list overload to each nested group and stores the result back.
		/// </summary>
		private static void RemapIndices(List<int> map, ref List<List<List<int>>> lists)
		{
			int i = 0;
			while (i < lists.Count)
			{
				var inner = lists[i];
				RemapIndices(map, ref inner);
				lists[i] = inner;
				i++;
			}
		}

		private static void RemapIndices(List<int> map, ref List<Dictionary<int, int>> maps)
		{
			for (var i = 0; i < maps.Count; i++)
			{
				maps[i] = IndexRemapper.RemapIndices(map, maps[i], true);
			}
		}

		/// <summary>
		/// Gathers, per face group, the group's faces and the edges and vertices that
		/// ComputeSplitSets marks for removal. It then removes them all in one call and replaces
		/// the caller's clay with the first resulting clay. The removed vertex, edge and face index
		/// lists are returned in that order. faceGroups and boundaryEdgeGroups are paired by index.
		/// </summary>
		private static TripleResult BuildSplitMesh(ref Clay clay, List<List<int>> faceGroups, List<List<int>> boundaryEdgeGroups, List<int> cutEdges)
		{
			var removedFaces = new List<int>();
			var removedEdges = new List<int>();
			var removedVertices = new List<int>();
			for (var i = 0; i < faceGroups.Count; i++)
			{
				removedFaces.AddRange(faceGroups[i]);
				List<int> edgesToRemove;
				List<int> verticesToRemove;
				ComputeSplitSets(clay, faceGroups[i], boundaryEdgeGroups[i], cutEdges, out edgesToRemove, out verticesToRemove);
				removedEdges.AddRange(edgesToRemove);
				removedVertices.AddRange(verticesToRemove);
			}
			// Indices are collected against the unmodified clay, so the removal must happen once,
			// after the loop.
			clay = RemoveElements(clay, removedVertices, removedEdges, removedFaces).Clays[0];
			return new TripleResult
			{
				Triples = new Tuple<List<int>, List<int>, List<int>>(removedVertices, removedEdges, removedFaces)
			};
		}

		/// <summary>
		/// Chooses which edges of a face region to delete. Kept edges are the region's edges that
		/// lie on the boundary list and are not cut; every other region edge is removed. Example:
		/// region {1,2,3,4}, cut {2}, boundary {2,3}: shared {2}, open {1,3,4}, kept {3}, removed
		/// {1,2,4}.
		/// </summary>
		private static void ComputeSplitSets(Clay clay, List<int> faces, List<int> boundaryEdges, List<int> cutEdges, out List<int> edgesToRemove, out List<int> verticesToRemove)
		{
			var faceEdges = BitArrayHelpers.ConvertSelection(clay, SelectionMode.Face, SelectionMode.Edge, faces, false).Indices;
			var cutMask = BitArrayHelpers.ToBitArray(cutEdges, clay.Edges.Length);
			var faceEdgeMask = BitArrayHelpers.ToBitArray(faceEdges, clay.Edges.Length);
			var openMask = faceEdgeMask.Clone() as BitArray;
			var sharedMask = cutMask.Clone() as BitArray;
			sharedMask.And(faceEdgeMask);
			// Clearing the shared bits from the region mask leaves the region edges that are not
			// cut.
			openMask.Xor(sharedMask);
			var boundaryMask = BitArrayHelpers.ToBitArray(boundaryEdges, clay.Edges.Length);
			var keptMask = openMask.Clone() as BitArray;
			keptMask.And(boundaryMask);
			var removedMask = faceEdgeMask.Clone() as BitArray;
			removedMask.Xor(keptMask);
			edgesToRemove = BitArrayHelpers.ToIndexList(removedMask);
			// A vertex of a removed edge survives if any kept edge still touches it.
			var candidateVertices = BitArrayHelpers.ConvertSelection(clay, SelectionMode.Edge, SelectionMode.Vertex, edgesToRemove, false).Indices;
			var keptVertices = BitArrayHelpers.ConvertSelection(clay, SelectionMode.Edge, SelectionMode.Vertex, BitArrayHelpers.ToIndexList(keptMask), false).Bits;
			verticesToRemove = new List<int>(candidateVertices.Count);
			foreach (var vertex in candidateVertices)
			{
				if (!keptVertices[vertex])
				{
					verticesToRemove.Add(vertex);
				}
			}
		}

		private static Clay RebuildMeshFromLoops(Clay source, ParameterGroupSet groups, RingBuildBuffers buffers)
		{
			var result = CreateSizedClay(source, groups);
			// New elements are written from indices equal to the source's vertex, edge and face
			// counts.
			BuildMeshGeometry(ref result, source, source.Vertices.Length, source.Edges.Length, source.Faces.Length, groups.PrimaryGroups, buffers);
			return result;
		}

		/// <summary>
		/// For each secondary group, drops the excluded indices, computes the boundary loops of
		/// what remains and orients each loop against the first face of the primary group at the
		/// same index. That primary group must be non-empty. The returned bits flag the groups that
		/// lost at least one index to exclusion.
		/// </summary>
		private static BitArray CollectLoopRegions(Clay clay, ParameterGroupSet groups, List<int> excluded, out List<List<List<int>>> vertexLoops, out List<List<List<int>>> edgeLoops)
		{
			vertexLoops = new List<List<List<int>>>();
			edgeLoops = new List<List<List<int>>>();
			var touched = new BitArray(groups.SecondaryGroups.Count);
			for (var i = 0; i < groups.SecondaryGroups.Count; i++)
			{
				vertexLoops.Add(new List<List<int>>());
				edgeLoops.Add(new List<List<int>>());
				var remaining = new List<int>();
				foreach (var index in groups.SecondaryGroups[i])
				{
					if (excluded != null && excluded.Contains(index))
					{
						touched[i] = true;
					}
					else
					{
						remaining.Add(index);
					}
				}
				var region = RegionTopology.ComputeBoundaryLoops(clay, remaining);
				for (var j = 0; j < region.OuterIndices.Count; j++)
				{
					var vertexLoop = region.OuterIndices[j];
					var edgeLoop = region.InnerIndices[j];
					// Vertex and edge loops are reversed together so that their positions stay
					// aligned.
					if (IsFaceLoopReversed(clay, groups.PrimaryGroups[i][0], vertexLoop))
					{
						vertexLoop.Reverse();
						edgeLoop.Reverse();
					}
					vertexLoops[i].Add(vertexLoop);
					edgeLoops[i].Add(edgeLoop);
				}
			}
			return touched;
		}

		/// <summary>
		/// Finds the first directed face side that the loop also contains. If the loop runs it the
		/// opposite way, the loop is reversed; if it runs it the same way, it is not. Example: face
		/// [0,1,2] and loop [1,0,5] share 0→1 as 1→0, giving true. With no shared side the result
		/// is false.
		/// </summary>
		private static bool IsFaceLoopReversed(Clay clay, int faceIndex, List<int> loop)
		{
			var face = clay.Faces[faceIndex];
			for (var i = 0; i < face.Vertices.Length; i++)
			{
				var current = face.Vertices[i];
				var next = (i == face.Vertices.Length - 1) ? face.Vertices[0] : face.Vertices[i + 1];
				for (var j = 0; j < loop.Count; j++)
				{
					var loopCurrent = loop[j];
					var loopNext = (j == loop.Count - 1) ? loop[0] : loop[j + 1];
					if (loopCurrent == next && current == loopNext)
					{
						return true;
					}
					if (loopNext == next && loopCurrent == current)
					{
						return false;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Sizes a clay from the element counts of the primary groups, either based on the source
		/// or as a bare clay.
		/// </summary>
		private static Clay CreateSizedClay(Clay source, ParameterGroupSet groups, bool emptyClay = false)
		{
			int vertexCount;
			int edgeCount;
			int faceCount;
			CountTopologyElements(source, groups.PrimaryGroups, out faceCount, out edgeCount, out vertexCount);
			if (!emptyClay)
			{
				return new Clay(source, faceCount, edgeCount, vertexCount);
			}
			return new Clay(faceCount, vertexCount, edgeCount);
		}

		/// <summary>
		/// Counts faces and the distinct vertices and edges per group and sums them. A fresh stamp
		/// per group means an element shared by two groups is counted once in each. Example: two
		/// triangles sharing an edge in one group give 2 faces, 4 vertices and 5 edges. This
		/// overwrites the visit stamps of the elements it touches.
		/// </summary>
		private static void CountTopologyElements(Clay clay, List<List<int>> faceGroups, out int faceCount, out int edgeCount, out int vertexCount)
		{
			vertexCount = 0;
			edgeCount = 0;
			faceCount = 0;
			foreach (var group in faceGroups)
			{
				var stamp = clay.NextVisitStamp();
				faceCount += group.Count;
				foreach (var faceIndex in group)
				{
					var face = clay.Faces[faceIndex];
					foreach (var vertexIndex in face.Vertices)
					{
						var vertex = clay.Vertices[vertexIndex];
						if (vertex.VisitStamp < stamp)
						{
							vertexCount++;
							vertex.VisitStamp = stamp;
						}
					}
					// Only the first CurrentEdges entries of the face's edge array are counted.
					for (int i = 0; i < face.CurrentEdges; i++)
					{
						var edge = clay.Edges[face.Edges[i]];
						if (edge.VisitStamp < stamp)
						{
							edgeCount++;
							edge.VisitStamp = stamp;
						}
					}
				}
			}
		}

		/// <summary>
		/// Copies each face group into target, giving each group its own vertices and edges, so a
		/// source element shared by two groups is duplicated. Allocation follows the same
		/// per-group, first-seen order that CountTopologyElements counts, so the sized arrays are
		/// filled exactly.
		/// </summary>
		private static void BuildMeshGeometry(ref Clay target, Clay source, int vertexStart, int edgeStart, int faceStart, List<List<int>> faceGroups, RingBuildBuffers buffers)
		{
			var nextVertex = vertexStart;
			var nextEdge = edgeStart;
			var nextFace = faceStart;
			var maxEdgeCount = 0;
			var hasTriangles = false;
			for (var i = 0; i < faceGroups.Count; i++)
			{
				var group = faceGroups[i];
				var vertexMap = new Dictionary<int, int>();
				var edgeMap = new Dictionary<int, int>();
				var stamp = source.NextVisitStamp();
				buffers.VertexIndexLists.Add(new List<int>());
				buffers.SideIndexLists.Add(new List<int>());
				var newVertices = new HashSet<int>();
				var oldVertices = new HashSet<int>();
				foreach (var faceIndex in group)
				{
					var faceVertices = source.Faces[faceIndex].Vertices;
					var mappedVertices = new List<int>(faceVertices.Length);
					foreach (var vertexIndex in faceVertices)
					{
						var vertex = source.Vertices[vertexIndex];
						// Only the location is copied; edges are attached below as they are
						// created.
						if (vertex.VisitStamp < stamp)
						{
							vertexMap.Add(vertexIndex, nextVertex);
							var copy = new Vertex(vertex.Location);
							target.Vertices[nextVertex] = copy;
							nextVertex++;
							vertex.VisitStamp = stamp;
						}
						var mapped = vertexMap[vertexIndex];
						oldVertices.Add(vertexIndex);
						newVertices.Add(mapped);
						mappedVertices.Add(mapped);
					}
					var faceEdges = source.Faces[faceIndex].Edges;
					var mappedEdges = new List<int>(faceEdges.Length);
					foreach (var edgeIndex in faceEdges)
					{
						var edge = source.Edges[edgeIndex];
						if (edge.VisitStamp < stamp)
						{
							// Face vertices are mapped before the face's edges, so both endpoints
							// are already in the map here.
							int start = vertexMap[edge.I];
							int end = vertexMap[edge.J];
							var edgeKey = new EdgeDirectory.EdgeKey(start, end);
							// The new face index is registered on the edge before the face itself
							// is stored.
							edgeMap.Add(edgeIndex, nextEdge);
							var newEdge = new Edge(edgeKey.Key.Item1, edgeKey.Key.Item2);
							newEdge.AddFace(nextFace);
							target.Edges[nextEdge] = newEdge;
							target.Vertices[start].AddEdge(nextEdge);
							target.Vertices[end].AddEdge(nextEdge);
							nextEdge++;
							edge.VisitStamp = stamp;
						}
						else
						{
							// An edge already copied for this group is shared with the current
							// face.
							target.Edges[edgeMap[edgeIndex]].AddFace(nextFace);
						}
						mappedEdges.Add(edgeMap[edgeIndex]);
					}
					if (faceEdges.Length > maxEdgeCount)
					{
						maxEdgeCount = faceEdges.Length;
					}
					if (faceEdges.Length == 3)
					{
						hasTriangles = true;
					}
					target.Faces[nextFace] = new Face(mappedVertices.ToArray(), mappedEdges.ToArray(), -1);
					buffers.VertexIndexLists.Last().Add(nextFace);
					// Each new face is paired by position with its source face index.
					buffers.SideIndexLists.Last().Add(faceIndex);
					nextFace++;
				}
				// These lists follow HashSet enumeration, not face order.
				buffers.TopIndexLists.Add(newVertices.ToList());
				buffers.BottomIndexLists.Add(oldVertices.ToList());
				buffers.VertexMaps.Add(vertexMap);
				// ReverseVertexMaps receives the source-to-target edge map.
				buffers.ReverseVertexMaps.Add(edgeMap);
			}
			// Any face with more than four sides marks the mesh as NGons and wins over triangles;
			// otherwise, any triangle marks it RhinoMesh. If neither holds, the type stays as it
			// was.
			if (maxEdgeCount > 4)
			{
				target.ClayType = ClayMeshType.NGons;
				return;
			}
			if (hasTriangles)
			{
				target.ClayType = ClayMeshType.RhinoMesh;
			}
		}

		/// <summary>
		/// Builds new loops through the map without changing the input; an index missing from the
		/// map makes the Dictionary indexer throw KeyNotFoundException.
		/// </summary>
		private static List<List<int>> RemapLoops(List<List<int>> loops, Dictionary<int, int> map)
		{
			var remapped = new List<List<int>>(loops.Count);
			foreach (var loop in loops)
			{
				var mappedLoop = new List<int>();
				foreach (var index in loop)
				{
					mappedLoop.Add(map[index]);
				}
				remapped.Add(mappedLoop);
			}
			return remapped;
		}
	}
}
