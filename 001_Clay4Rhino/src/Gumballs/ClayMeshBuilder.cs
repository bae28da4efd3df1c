/*
 * Converts stored and legacy clay data into document clay objects and builds their Rhino display
 * meshes. ReadClayObject reads marker strings on a stored mesh and picks a reader. That reader
 * either deserializes a Clay or, for legacy data, rebuilds one from a surface through
 * ConvertToClay and BuildTopology. Every path ends in CreateClayObject. CreateClayObject sends
 * symmetric input to CreateSymmetricClayObject; otherwise it builds the display mesh and mappings
 * with BuildMesh for the chosen visualization mode. DuplicateClayObject copies an existing object
 * and links the copy back to its source through SmoothId.
 */
using Clay4Rhino.App;
using static Clay4Rhino.App.Settings;
using Clay4Rhino.DocObjects;
using ClayKernel;
using ClayKernel.Geometry;
using ClayKernel.Symmetry;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Runtime;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using ClayooSurface = ClayKernel.Geometry.Deprecated.V11.ClayooSurface;

namespace Gumballs
{
    /// <summary>
    /// Utility class for mapping different representations of ClayXX surfaces.
    /// </summary>
    internal static class ClayMeshBuilder
    {
        #region Converting
        /// <summary>
        /// Fills clay from a point list and face vertex lists, so clay's vertex, face and edge
        /// arrays must already have room for them. Vertex j takes point j. Edges are numbered in
        /// the order they are first met, and an edge shared by faces gets one index. For faces
        /// [0,1,2] and [2,1,3], the first face creates edges 0:(0,1), 1:(1,2) and 2:(0,2). The
        /// second face finds (1,2) already at index 1, then adds 3:(1,3) and 4:(2,3).
        /// </summary>
        internal static void BuildTopology(ref Clay clay,List<Point3f> points, List<List<int>> faces)
        {
            bool hasNgons = false;
            bool hasTris = false;
            // Maps a sorted vertex pair to its edge index and lives only for this call.
            EdgeDirectory edgeDirectory = new EdgeDirectory();
            int edgeIndex = 0;
            for (int j = 0; j < points.Count; j++)
            {
                clay.Vertices[j] = new Vertex(points[j]);
            }
            for (int k = 0; k < faces.Count; k++)
            {
                clay.Faces[k] = new Face();
                List<int> faceVertices = faces[k];
                if (faceVertices.Count == 3)
                {
                    hasTris = true;
                }
                if (faceVertices.Count > 4)
                {
                    hasNgons = true;
                }
                for (int i = 0; i < faceVertices.Count; i++)
                {
                    int start = faceVertices[i];
                    // The modulo joins the last vertex back to the first, closing the face loop.
                    int end = faceVertices[(i + 1) % faceVertices.Count];
                    // Adjacent faces run along a shared edge in opposite directions, so sorting
                    // the pair makes (2,1) and (1,2) give the same key.
                    if (start > end)
                    {
                        int swap = start;
                        start = end;
                        end = swap;
                    }
                    if (!edgeDirectory.Directory.ContainsKey(new EdgeDirectory.EdgeKey(start, end)))
                    {
                        Edge edge = new Edge(start, end);
                        edge.AddFace(k);
                        clay.Faces[k].AddEdge(edgeIndex);
                        clay.Vertices[start].AddEdge(edgeIndex);
                        clay.Vertices[end].AddEdge(edgeIndex);
                        edgeDirectory.Directory.Add(new EdgeDirectory.EdgeKey(start, end), edgeIndex);
                        clay.Edges[edgeIndex] = edge;

                        edgeIndex++;
                    }
                    else
                    {
                        // The existing edge gains this face, and this face lists that edge, so
                        // each edge ends up knowing every face that uses it.
                        EdgeDirectory.EdgeKey ekey = new EdgeDirectory.EdgeKey(start, end);
                        clay.Faces[k].AddEdge(edgeDirectory.Directory[ekey]);
                        clay.Edges[edgeDirectory.Directory[ekey]].AddFace(k);

                    }
                }
                // The face keeps its vertex order as given, and its edge list follows that same
                // loop order.
                clay.Faces[k].Vertices = faces[k].ToArray();
            }
            // Ngons (more than 4 vertices) take precedence over triangles. A face with fewer than
            // 3 vertices sets neither flag, so such a mesh is still typed as quads only.
            if (hasNgons)
            {
                clay.ClayType = ClayMeshType.HasNonPlanarNgons;
            }
            else
            {
                if (hasTris)
                {
                    clay.ClayType = ClayMeshType.HasTris;
                }
                else
                {
                    clay.ClayType = ClayMeshType.HasOnlyQuads;
                }
            }
        }

        /// <summary>
        /// Clay is sized from the legacy surface's face, vertex and edge counts, and its topology
        /// is rebuilt from the surface's points and face vertex lists.
        /// </summary>
        internal static Clay ConvertToClay(ClayooSurface surface, int smoothLevel)
        {
            Clay clay = new Clay(surface.Faces.Count, surface.Vertices.Count, surface.Edges.Count);
            List<Point3f> points = new List<Point3f>();

            for (int i = 0; i < surface.Vertices.Count; i++)
            {
                ClayKernel.Geometry.Deprecated.V11.Vertex vertex = surface.Vertices[i];
                points.Add(ClayMeshing.PointExtensions.ToPoint3f(vertex.MPoint));
            }
            List<List<int>> faces = new List<List<int>>();
            for (int j = 0; j < surface.Faces.Count; j++)
            {
                ClayKernel.Geometry.Deprecated.V11.Face face = surface.Faces[j];
                faces.Add(face.Vertices);
            }

            BuildTopology(ref clay, points, faces);
            

            // Crease edges listed by the legacy surface become locked edges, looked up by the same
            // index in clay.Edges.
            foreach (int edgeIndex in surface.Edges.CreaseEdges)
            {
                clay.Edges[edgeIndex].Lock();
            }

            return clay;
        }

        /// <summary>
        /// Converts input provided in the native kernel representation Clay 
        /// to a ClayObject being a runtime representation 
        /// that you can work with on other levels, e.g. add to the document.
        /// </summary>
        internal static ClayObjectBase CreateClayObject(Clay c, VisualizationMode mode, int smoothLevel, SymmetryInfoV2 symInfo = null)
        {

            // Symmetry applies only when symInfo is non-null and reports HasSymmetry. Otherwise a
            // plain ClayObject is built.
            if (symInfo != null)
            {
                if (symInfo.HasSymmetry)
                {
                    // Symmetry is computed on a new SymmetryInfoV2 built from symInfo rather than
                    // on the caller's instance.
                    var sym = new SymmetryInfoV2(symInfo);

                    var pred = sym.TryComputeSymmetry(c);


                    return CreateSymmetricClayObject(c, mode, smoothLevel, sym);
                }
            }
            Clay clay;
            ClayObjectMappings mapping;
            ClayObjectMappings otherMesh;
            var mesh = BuildMesh(c, smoothLevel, mode, out mapping, out otherMesh, out clay);
            return new ClayObject(c, mesh, mapping, otherMesh, smoothLevel, clay, mode);
        }
        internal static ClayObjectBase DuplicateClayObject(ClayObjectBase source, bool fastPreview = true)
        {
            ClayObjectBase co;

            // A SymmetricClayObject is tested for first. Any other source goes through the
            // ClayObject copy constructor.
            if (source is SymmetricClayObject)
            {
                //Making a copy
                co = new SymmetricClayObject(source as SymmetricClayObject);
            }
            else
            {
                co = new ClayObject(source as ClayObject);
            }

            co.FastPreview = fastPreview;

            co.Attributes = source.Attributes.Duplicate();
            
            // A source not yet in the document has an empty Id, so the copy inherits the source's
            // SmoothId. A chain of copies therefore points back to the first object that had an
            // Id.
            co.SmoothId =  source.Id == Guid.Empty ? source.SmoothId : source.Id;
            return co;
        }

        /// <summary>
        /// The returned mesh is always the one displayed. In Basic mode it is the control mesh,
        /// with mapping filled while otherMapping and primSecondary stay null. In Smooth mode it is
        /// the subdivided mesh, with only otherMapping and primSecondary set. Any other mode sets
        /// all three outputs.
        /// </summary>
        internal static Mesh BuildMesh(Clay clay, int smoothLevel, VisualizationMode mode,out ClayObjectMappings mapping,out ClayObjectMappings otherMapping, out Clay primSecondary)
        {
            Mesh m = null;
            // Out parameters must be assigned on every path, and null marks the parts a mode does
            // not produce.
            mapping = otherMapping = null;
            primSecondary = null;


            if (mode == VisualizationMode.Basic)
            {
                mapping = new ClayObjectMappings();
                m = clay.ToRhinoMesh(out mapping.SourceIndices, out mapping.EdgeFaceLinks);

                //Generating the mapping directly into the mesh - 
                mapping.BuildMappings(m, clay);
            }
            else if (mode == VisualizationMode.Smooth)
            {
                //The primSecondary mesh is always smooth
                primSecondary = ClayMeshing.Subdivider.SubdivideLevels(clay, null, 0, smoothLevel);
                // The smooth mesh's mapping is partial and is given the control vertex count of
                // the unsubdivided clay.
                otherMapping = new ClayObjectMappings();

                //Only gets the Mesh and mapping for the display mesh
                m = primSecondary.ToRhinoMesh(out otherMapping.SourceIndices, out otherMapping.EdgeFaceLinks);
                //Generating the mapping directly into the mesh - 
                otherMapping.BuildPartialMappings(m, primSecondary, clay.Vertices.Length);

            }
            else
            {
                // Here the control mesh m1 is built only for its mapping. The subdivided mesh
                // below is the one returned.
                mapping = new ClayObjectMappings();
                Mesh m1 = clay.ToRhinoMesh(out mapping.SourceIndices, out mapping.EdgeFaceLinks);
                mapping.BuildMappings(m1, clay);

                primSecondary = ClayMeshing.Subdivider.SubdivideLevels(clay, null, 0, smoothLevel);
                otherMapping = new ClayObjectMappings();

                //Only gets the Mesh and mapping for the display mesh
                m = primSecondary.ToRhinoMesh(out otherMapping.SourceIndices, out otherMapping.EdgeFaceLinks);
                //Generating the mapping directly into the mesh - 
                otherMapping.BuildPartialMappings(m, primSecondary, clay.Vertices.Length);
            }

            return m;
        }

        /// <summary>
        /// The display mesh comes from the mirrored clay, while the unmirrored clay is stored
        /// beside it. symInfo is passed by ref to MakeSymmetric, and whatever instance it holds
        /// afterwards is stored in the object.
        /// </summary>
        private static ClayObjectBase CreateSymmetricClayObject(Clay clay, VisualizationMode mode, int smoothLevel, SymmetryInfoV2 symInfo = null)
        {
            Clay symmetricClay = ClayMeshing.SymmetryMirror.MakeSymmetric(clay, ref symInfo);
            Clay secondaryClay;
            ClayObjectMappings mapping;
            ClayObjectMappings otherMapping;
            Mesh mesh = BuildMesh(symmetricClay, smoothLevel, mode, out mapping, out otherMapping, out secondaryClay);
            return new SymmetricClayObject(clay, symmetricClay, mesh, mapping, otherMapping, smoothLevel, secondaryClay, symInfo, mode);
        }

        #endregion

        #region Deserialization

        /// <summary>
        /// Handles three older layouts, chosen by a marker string and by which dictionary key is
        /// present. Two layouts deserialize a surface from bytes through a type binder, and one
        /// builds the surface from the mesh itself. No matching key returns null. The result uses
        /// the dominant visualization and no symmetry.
        /// </summary>
        internal static ClayObjectBase LoadLegacyClayObject(Mesh mesh, int smoothLevel)
        {
            ClayooSurface surface;

            if (mesh.GetUserString(StringTable.GetString(9204)) == StringTable.GetString(8889))
            {
                if (mesh.UserDictionary.ContainsKey(StringTable.GetString(9217)))
                {
                    //V1.0 - Old style
                    byte[] serializedClayooSurface =
                        (byte[])mesh.UserDictionary[StringTable.GetString(9217)];
                    BinaryFormatter binFormatter1 = new BinaryFormatter();
                    binFormatter1.Binder = new LegacyV1SurfaceBinder();
                    using (MemoryStream memStream = new MemoryStream(serializedClayooSurface))
                    {
                        // Old version 1.0 data deserializes as the V1 surface type and is then
                        // converted to the current legacy surface.
                        surface =
                            ClayKernel.Geometry.Deprecated.V1.ClayooSurface.ToNewClayooSurface(
                            binFormatter1.Deserialize(memStream) as ClayKernel.Geometry.Deprecated.V1.ClayooSurface);
                    }
                }
                else if (mesh.UserDictionary.ContainsKey(StringTable.GetString(9244)))
                {
                    //V1.1a - Legacy style 1-1
                    surface = new ClayooSurface(mesh);

                }
                else
                    return null;


            }
            else
            {
                if (mesh.UserDictionary.ContainsKey(StringTable.GetString(9217)))
                {
                    //V1.1 Proper style
                    byte[] serializedClayooSurface =
                       (byte[])mesh.UserDictionary[StringTable.GetString(9217)];

                    BinaryFormatter binFormatter = new BinaryFormatter();
                    binFormatter.Binder = new ClayMeshing.DeprecatedTypeBinder();
                    using (MemoryStream memStream = new MemoryStream(serializedClayooSurface))
                    {
                        surface =
                            binFormatter.Deserialize(memStream) as ClayooSurface;
                    }
                }
                else
                {
                    return null;
                }
            }

            return CreateClayObject(ConvertToClay(surface, smoothLevel), SelectionCallback.Instance.DominantVisualization, smoothLevel);
        }

        /// <summary>
        /// An invalid mesh, or one whose type marker and legacy marker match none of the known
        /// values, returns null. smoothLevel reaches only the symmetric and legacy readers;
        /// ReadClayMeshObject reads its own.
        /// </summary>
        internal static ClayObjectBase ReadClayObject(Mesh mesh, int smoothLevel = 2)
        {
            ClayObjectBase result = null;
            if (mesh.IsValid)
            {
                string text = mesh.GetUserString(StringTable.GetString(8772));
                if (text == StringTable.GetString(8787))
                {
                    result = ReadClayMeshObject(mesh);
                }
                else if (text == StringTable.GetString(9283))
                {
                    result = ReadSymmetricClayObject(mesh, smoothLevel);
                }
                else
                {
                    string text2 = mesh.GetUserString(StringTable.GetString(9204));
                    // The legacy loader accepts two distinct marker values.
                    if (text2 == StringTable.GetString(8889) || text2 == StringTable.GetString(9290))
                    {
                        result = LoadLegacyClayObject(mesh, smoothLevel);
                    }
                }
            }
            return result;
        }
        private static ClayObjectBase ReadSymmetricClayObject(Mesh mesh, int smoothLevel)
        {
            byte[] input;
            // A failed lookup leaves input null, and a null clay from the reader makes this method
            // return null.
            mesh.UserDictionary.TryGetBytes(StringTable.GetString(8737), out input);
            Clay clay = ClayMeshing.SerializedObjectReader.Deserialize<Clay>(input);
            if (clay == null)
            {
                return null;
            }
            SymmetryInfoV2 symInfo = null;
            if (mesh.GetUserString(StringTable.GetString(9297)) == StringTable.GetString(9297))
            {
                if (mesh.UserDictionary.TryGetBytes(StringTable.GetString(9297), out input))
                {
                    symInfo = SymmetryInfo.DeserializeLegacy(clay, input);
                }
            }
            // The stored visualization mode is not read here, so the object always uses the
            // dominant one. With no symmetry bytes, SymmetryInfoV2.Empty is passed instead of
            // null.
            return CreateClayObject(clay, SelectionCallback.Instance.DominantVisualization, smoothLevel, symInfo ?? SymmetryInfoV2.Empty);
        }
        private static ClayObjectBase ReadClayMeshObject(Mesh mesh)
        {
            byte[] input;
            bool hasData = mesh.UserDictionary.TryGetBytes(StringTable.GetString(8737), out input);
            Clay clay = ClayMeshing.SerializedObjectReader.Deserialize<Clay>(input);
            if (clay == null)
            {
                return null;
            }
            int val;
            // With no stored mode integer, the dominant visualization is used.
            VisualizationMode mode = (mesh.UserDictionary.TryGetInteger(StringTable.GetString(8823), out val) ? ((VisualizationMode)val) : SelectionCallback.Instance.DominantVisualization);
            // With no stored level, the smooth level falls back to ClaySettings.SmoothLevel.
            int smoothLevel = mesh.UserDictionary.GetInteger(StringTable.GetString(8794), ClaySettings.SmoothLevel);

            // Symmetry is restored only when both the symmetry info bytes and the symmetric clay
            // bytes are present. In that case the object is built from the stored symmetric clay,
            // not the base clay read above.
            if (mesh.UserDictionary.TryGetBytes(StringTable.GetString(9297), out input))
            {
                byte[] symInput;
                if(mesh.UserDictionary.TryGetBytes(StringTable.GetString(9322), out symInput))
                {
                    var symInfo = ClayMeshing.SerializedObjectReader.Deserialize<SymmetryInfoV2>(input);
                    var sym = ClayMeshing.SerializedObjectReader.Deserialize<Clay>(symInput);
                    // If either symmetry part fails to deserialize, nothing is returned, even
                    // though the base clay loaded.
                    if (symInfo == null || sym == null)
                        return null;
                    return CreateClayObject(sym, mode, smoothLevel, symInfo);
                }
            }
            


            // Without both symmetry entries the base clay becomes a plain, non-symmetric object.
            return CreateClayObject(clay, mode, smoothLevel, null);
        }



        #endregion
    }
}
