using System;
using System.Linq;
using System.Collections.Generic;

using Clay = ClayKernel.Geometry.Clay;
using Face = ClayKernel.Geometry.Face;

using Point3d = Rhino.Geometry.Point3d;
using Rhino.Geometry;
using ClayKernel;
using ClayKernel.Operations;

namespace ClayMeshing
{
    class OpInset : ClayOperation
    {
        /// <summary>
        /// Selected indices of all groups.
        /// </summary>
        internal List<int> VertexIndices;
        /// <summary>
        /// Selected indices, one list per group.
        /// </summary>
        internal List<List<int>> GroupVertexIndices;
        /// <summary>
        /// A list of lists of faces.
        /// Each internal list is a list of side faces of one group.
        /// </summary>
        internal List<List<int>> GroupSideIndices;

        /// <summary>
        /// Smallest change of the drift parameter that counts as a change.
        /// </summary>
        const double DriftTolerance = 0.001;

        readonly List<int> selection;
        readonly OffsetSettings settings;
        readonly Clay sourceClay;
        readonly List<int> borderIndices;

        /// <summary>
        /// Whether to move the vertices along smoothed face normals instead
        /// of a single direction or a path.
        /// </summary>
        bool useSmoothedOffsets;
        /// <summary>
        /// Gets whether to put constraints at the boundary when performing the operation.
        /// </summary>
        bool keepBoundary;
        Curve path;
        Vector3d direction;

        List<Vector3d> groupNormals;
        Dictionary<int, Vector3d> vertexOffsets;

        bool divisionsChanged;
        bool groupingChanged;
        Dictionary<int, Vector3d> driftDirections;

        /// <summary>
        /// Ring data of each connected group of selected faces.
        /// </summary>
        List<CurveRingData> groups;

        /// <summary>
        /// Whether a parameter changed that requires the displacement to be redone.
        /// </summary>
        bool parametersChanged;

        /// <summary>
        /// The clay with its rings built, before any displacement.
        /// </summary>
        Clay baseClay;
        /// <summary>
        /// The displaced result clay.
        /// </summary>
        Clay resultClay;

        /// <summary>
        /// Amount by which the ring levels drift against their offsets.
        /// </summary>
        double drift;

        /// <summary>
        /// This dictionary is keyed off of ring vertex indexes. The Vector3d
        /// is the offset taken over from the matching vertex of the last level.
        /// </summary>
        Dictionary<int, Vector3d> ringOffsets;

        /// <summary>
        /// Ring vertices, listed by group and then by level.
        /// </summary>
        List<List<List<int>>> ringVertices;

        /// <summary>
        /// Constructor.
        /// </summary>
        internal OpInset(Clay clay, List<int> selectedFaces, bool keepBoundaryFaces, bool smoothedOffsets, List<int> border = null)
            : base(clay, selectedFaces)
        {
            this.borderIndices = border;
            sourceClay = clay;
            selection = selectedFaces;
            keepBoundary = keepBoundaryFaces;
            ringOffsets = new Dictionary<int, Vector3d>();
            settings = new OffsetSettings();
            useSmoothedOffsets = smoothedOffsets;
            Result = BuildGroups();
        }
        /// <summary>
        /// Recomputes whatever the last parameter change invalidated.
        /// </summary>
        /// <returns>true if no error occurred.</returns>
        internal override bool Execute()
        {
            // If an error occurred, leave.
            if (Result.HasError)
                return false;

            // The checks run from the widest change to the narrowest. BuildGroups ends by calling
            // BuildRings, and BuildRings ends by calling ApplyParameters, so one branch redoes
            // every later step. Putting a narrower check first would leave stale groups or rings.
            if (groupingChanged)
                Result = BuildGroups();
            else if (divisionsChanged)
                Result = BuildRings();
            else if (parametersChanged)
                Result = ApplyParameters();

            return !Result.HasError;

        } //end method


        /// <summary>
        /// Returns the smallest edge length.
        /// </summary>
        /// <returns>Smallest edge length.</returns>
        internal double GetShortestEdgeLength()
        {
            // Assume no edge is smaller than this
            double dist = double.MaxValue;

            // A fresh stamp marks the faces and edges already visited, so a face or edge shared
            // between groups is measured only once.
            var searchId = sourceClay.NextVisitStamp();
            // Look through each group of selected, but continguous, faces
            foreach (var group in GroupSideIndices)
            {
                // Look through contiguous faces
                foreach (var faceId in group)
                {
                    var face = sourceClay.Faces[faceId];
                    // Ignore duplicates
                    if (face.VisitStamp == searchId) { continue; }
                    face.VisitStamp = searchId;

                    foreach (var edgeId in face.Edges)
                    {
                        var edge = sourceClay.Edges[edgeId];
                        // Skip edges previously considered
                        if (edge.VisitStamp == searchId) { continue; }
                        edge.VisitStamp = searchId;

                        var d = (sourceClay.Vertices[edge.I].Location - sourceClay.Vertices[edge.J].Location).Length;

                        if (d < dist)
                            dist = d;
                    } //end foreach edgeIndex
                }
            } // end foreach group

            // This returns double.MaxValue when the groups have no side faces.
            return dist;
        }
        /// <summary>
        /// Takes over the parameters and marks what has to be recomputed.
        /// Expected: keep boundary, divisions, distance, path curve, drift,
        /// smoothed offsets and direction.
        /// </summary>
        /// <param name="parameters">An array of parameters returned from the user-interface system.</param>
        /// <returns>true if the parameters are good. false if they are not.</returns>
        internal override bool ExecuteWith(params object[] parameters)
        {
            // All three flags are cleared before validation. A rejected call therefore leaves
            // nothing marked for recomputation, although settings taken over before the rejected
            // parameter keep their new values.
            groupingChanged = false;
            divisionsChanged = false;
            parametersChanged = false;
            if (parameters.Length != 7)
            {
                Result = new ClayResult
                {
                    ErrorMessage = StringTable.GetString(11743)
                };
                return false;
            }


            var newKeepBoundary = (bool)parameters[0];
            if (keepBoundary != newKeepBoundary)
            {
                keepBoundary = newKeepBoundary;
                groupingChanged = true;
            }


            var divisions = (int)parameters[1];
            if (divisions < 1)
            {
                Result = new ClayResult
                {
                    ErrorMessage = StringTable.GetString(11743)
                };
                return false;
            }
            if (settings.Divisions != divisions)
            {
                settings.Divisions = divisions;
                divisionsChanged = true;
            }



            var distance = (double)parameters[2];
            if (double.IsInfinity(distance) || double.IsNaN(distance))
            {
                Result = new ClayResult
                {
                    ErrorMessage = StringTable.GetString(11743)
                };
                return false;
            }


            if (distance != settings.Distance)
            {
                settings.Distance = distance;
                parametersChanged = true;
            }



            // Path parameter
            var newPath = (Curve)parameters[3];
            if (path != newPath)
            {
                if (newPath != null)
                {
                    // The seam of a closed path is moved to the point nearest the first selected
                    // face's centre, so the sweep starts there. This reads selection[0], so it
                    // needs a non-empty selection. It changes the curve object that was passed in.
                    if (newPath.IsClosed)
                    {
                        double t;
                        newPath.ClosestPoint(sourceClay.ComputeFaceCenter(selection[0]), out t);
                        newPath.ChangeClosedCurveSeam(t);
                    }
                }
                path = newPath;
                parametersChanged = true;
            }


            if (!(parameters[4] is double))
            {
                Result = new ClayResult
                {
                    ErrorMessage = StringTable.GetString(11743)
                };
                return false;
            }

            double driftParameter = (double)parameters[4];
            if (double.IsInfinity(driftParameter) || double.IsNaN(driftParameter))
            {
                Result = new ClayResult
                {
                    ErrorMessage = StringTable.GetString(11743)
                };
                return false;
            }


            // Changes of 0.001 or less are ignored. For example, going from 0.5 to 0.5008 keeps
            // the old drift and triggers no recompute.
            if (Math.Abs(driftParameter - drift) > DriftTolerance)
            {
                drift = driftParameter;
                parametersChanged = true;
            }


            var newUseSmoothedOffsets = (bool)parameters[5];
            if (useSmoothedOffsets != newUseSmoothedOffsets)
            {
                useSmoothedOffsets = newUseSmoothedOffsets;
                parametersChanged = true;
            }


            // The offset direction
            var newDirection = (Vector3d)parameters[6];
            if (direction != newDirection)
            {
                direction = newDirection;
                parametersChanged = true;
            }



            // This reports the clay from the last Execute, not a fresh one. The new parameters
            // only take effect when Execute runs.
            Result = new ClayResult
            {
                Clays = new[] { resultClay },
            };

            // Successfully processed.
            return true;

        } //end method

        /// <summary>
        /// Returns the inset offsets of all groups, keyed by vertex index.
        /// </summary>
        /// <param name="clay">The clay to inset.</param>
        /// <param name="ringGroups">The ring data of the groups.</param>
        Dictionary<int, Vector3d> ComputeInsetOffsets( Clay clay, List<CurveRingData> ringGroups)
        {
            var offsets = new Dictionary<int, Vector3d>();

            foreach(var group in ringGroups)
            {
                var layout = new CurveRingLayout(clay, group);

                Dictionary<int, Vector3d> groupOffsets;
                ClayCutter.InsetRegion(
                            clay, 
                            group.VertexIndices, 
                            layout.OutlineIndices, 
                            layout.SegmentIndices,
                            InsetMode.ByEdge,
                            layout.BorderIndices,
                            group.IsClosed,
                            layout.BoundaryFlags,
                out groupOffsets);

                // Add throws if two groups return an offset for the same vertex.
                foreach (var keyValPair in groupOffsets)
                    offsets.Add(keyValPair.Key, keyValPair.Value);
            }

            return offsets;
        }

        /// <summary>
        /// Groups the selection and computes the motion of each group.
        /// </summary>
        /// <returns>The result of the grouping or of the following steps.</returns>
        ClayResult BuildGroups()
        {
            var clay = sourceClay;
            var selectedFaces = selection;
            var keep = keepBoundary;
            var side = 1;
            // The border is passed only when the boundary is not kept.
            var border = keep ? null : borderIndices;
            var groupResult = ClayCutter.ComputeSelectionOffset(
                clay,
                selectedFaces,
                keep,
                (Side)side,
                border);
            if (groupResult.HasError) return groupResult;
            // The grouped clay replaces Clays[0]. All later steps build on it rather than on
            // sourceClay.
            Clays[0] = groupResult.Clays[0];
            groups = groupResult.Groups;

            VertexIndices = new List<int>();
            GroupVertexIndices = new List<List<int>>();
            GroupSideIndices = new List<List<int>>();

            foreach (var groupData in groups)
            {
                VertexIndices.AddRange(groupData.VertexIndices);
                GroupVertexIndices.Add(groupData.VertexIndices);
                GroupSideIndices.Add(groupData.SideIndices);
            }



            // The motion is computed once per grouping and reused for every later change in
            // divisions or parameters.
            ComputeGroupMotion(Clays[0], groups);

            groupingChanged = false;

            return BuildRings();
        }

        /// <summary>
        /// Displaces a copy of the base clay according to the current parameters.
        /// </summary>
        /// <returns>The displaced clay.</returns>
        ClayResult ApplyParameters()
        {
            // Every displacement starts from a fresh copy of the undisplaced base clay. Without
            // the copy, repeated parameter changes would add up their moves.
            resultClay = new Clay(baseClay);

            if (path == null)
            {
                if (useSmoothedOffsets)
                    OffsetRings(resultClay);
                else
                    TranslateRings(resultClay);

                SetDriftDirections(null);
            }
            else if (path != null)
            {
                if (useSmoothedOffsets)
                {
                    OffsetRings(resultClay);
                    SetDriftDirections(null);
                }
                else
                {
                    var transforms = SweepAlongPath(resultClay);
                    SetDriftDirections(transforms);
                }
            }

            // Drift runs after the main displacement and is added on top of it.
            if (Math.Abs(drift) > 0.0)
                ApplyDrift(resultClay);

            parametersChanged = false;

            return new ClayResult
            {
                Clays = new[] { resultClay },
            };
        }

        /// <summary>
        /// Builds the ring levels of the groups and then displaces them.
        /// </summary>
        /// <returns></returns>
        ClayResult BuildRings()
        {
            // With no groups, the previous resultClay becomes the new base unchanged.
            if (groups.Count > 0)
            {
                var insetOffsets = ComputeInsetOffsets(
                    Clays[0], groups);

                // Build the ring levels of each group
                var ringResult = CreateRings(
                    groups, out ringVertices);
                if (ringResult.HasError) return ringResult;
                resultClay = ringResult.Clays[0];

                // Add the newly created vertex indices to the dictionary
                ringOffsets = PropagateOffsets(
                    insetOffsets, ringVertices);
            }

            // Now we can refresh the data
            baseClay = new Clay(resultClay);
            divisionsChanged = false;
            return ApplyParameters();
        }

        void ComputeGroupMotion(Clay clay, List<CurveRingData> ringGroups)
        {
            // Retrieve the normal of each group
            ComputeGroupNormals(clay, ringGroups);

            // Do vertex averaging to determine movement for the inset
            ComputeVertexOffsets(clay, ringGroups);
        }

        /// <summary>
        /// Computes the normal of every selected face of the groups, once per face.
        /// </summary>
        /// <param name="clay"></param>
        /// <param name="ringGroups"></param>
        /// <returns></returns>
        Dictionary<int, Vector3d> ComputeFaceNormals(Clay clay, List<CurveRingData> ringGroups)
        {
            // The computed normals will be stored here
            var faceNormals = new Dictionary<int, Vector3d>();

            foreach (var group in ringGroups)
            {
                foreach (var vertId in group.VertexIndices)
                {
                    // Indices shared by several groups are computed only once.
                    if (!faceNormals.ContainsKey(vertId))
                    {
                        faceNormals.Add(vertId, clay.ComputeFaceNormal(vertId));
                    }
                } //end foreach vertexIndex
            } // end foreach group

            return faceNormals;
        }



        /// <summary>
        /// Computes the normal of each group's selection.
        /// </summary>
        /// <param name="clay">The containing clay.</param>
        /// <param name="ringGroups">The groups.</param>
        void ComputeGroupNormals(Clay clay, List<CurveRingData> ringGroups)
        {
            // Must decide how to expand or contract each point in the selection
            groupNormals = new List<Vector3d>();
            foreach (var group in ringGroups)
            {
                var normal = PointExtensions.GetSelectionNormal(clay, group.VertexIndices, SelectionMode.Face);
                groupNormals.Add(normal);
            } // end foreach group
        }


        /// <summary>
        /// Gives every vertex of the inner levels the offset of the vertex
        /// at the same position in the last level.
        /// </summary>
        /// <param name="insetOffsets"></param>
        /// <param name="rings"></param>
        Dictionary<int, Vector3d> PropagateOffsets(Dictionary<int, Vector3d> insetOffsets, List<List<List<int>>> rings)
        {
            var propagated = new Dictionary<int, Vector3d>();
            foreach (var ring in rings)
            {
                // For levels besides the first level, propagate the offsets
                for (int divisionIndex = 1; divisionIndex < ring.Count; divisionIndex++)
                {
                    for (int vertIndex = 0; vertIndex < ring[divisionIndex].Count; vertIndex++)
                    {
                        // Can just use the one from the last level
                        propagated.Add(
                            ring[divisionIndex][vertIndex], insetOffsets[ring.Last()[vertIndex]]);
                    }
                } // end for divisions
            }

            return propagated;
        }

        /// <summary>
        /// Returns the normals of those given faces that hold the vertex.
        /// </summary>
        Dictionary<int, Vector3d> GetFaceOffsetsAtVertex(Clay clay, int vertexIndex, List<int> faceIndices, Dictionary<int, Vector3d> faceNormals)
        {
            var faceOffsets = new Dictionary<int, Vector3d>();
            foreach (var faceId in faceIndices)
            {
                // Only the given faces that contain the vertex contribute their normals.
                if (clay.Faces[faceId].Vertices.Contains(vertexIndex))
                    faceOffsets.Add(faceId, faceNormals[faceId]);
            }
            return faceOffsets;
        }

        void ComputeVertexOffsets(Clay clay, List<CurveRingData> ringGroups)
        {
            vertexOffsets = new Dictionary<int, Vector3d>();
            var faceNormals = ComputeFaceNormals(clay, ringGroups);
            ComputeVertexOffsets(clay, faceNormals, ringGroups);
        }

        void ComputeVertexOffsets(Clay clay, Dictionary<int, Vector3d> faceNormals, List<CurveRingData> ringGroups)
        {
            var faceOffsets = CollectFaceOffsets(clay, faceNormals, ringGroups);
            // This is a scale of 1.0, so the offsets are directions that callers multiply by the
            // distance.
            vertexOffsets = ClayCutter.ComputeSmoothedOffsets(clay, faceOffsets, 1.0);
        }

        /// <summary>
        /// Collects, for every segment and top vertex, the normals of the adjacent selected faces.
        /// </summary>
        Dictionary<int, Dictionary<int, Vector3d>> CollectFaceOffsets(Clay clay, Dictionary<int, Vector3d> faceNormals, List<CurveRingData> ringGroups)
        {
            var faceOffsets = new Dictionary<int, Dictionary<int, Vector3d>>();
            foreach (var group in ringGroups)
            {
                foreach (var segment in group.Segments)
                {
                    foreach (var vertId in segment)
                    {
                        // A vertex shared by groups keeps the face normals of the first group that
                        // lists it.
                        if (!faceOffsets.ContainsKey(vertId))
                            faceOffsets.Add(vertId, GetFaceOffsetsAtVertex(clay, vertId, group.VertexIndices, faceNormals));
                    }
                }

                foreach (var vertId in group.TopIndices)
                {
                    if (!faceOffsets.ContainsKey(vertId))
                        faceOffsets.Add(vertId, GetFaceOffsetsAtVertex(clay, vertId, group.VertexIndices, faceNormals));
                }
            }
            return faceOffsets;
        }

        /// <summary>
        /// Creates the ring levels of every group and lists their vertices by level.
        /// </summary>
        ClayResult CreateRings(List<CurveRingData> ringGroups, out List<List<List<int>>> rings)
        {
            rings = new List<List<List<int>>>();
            var clay = Clays[0];
            for (int groupIndex = 0; groupIndex < ringGroups.Count; groupIndex++)
            {
                if (rings.Count == groupIndex)
                    rings.Add(new List<List<int>>());

                var group = ringGroups[groupIndex];
                // Divisions minus one is passed here. The vertices are then collected by level,
                // and level 0 is never moved by the displacement methods.
                var solid = ClayCutter.CreateRingSolid(clay, group.Outlines, group.Segments, settings.Divisions - 1, group.IsClosed);
                if (solid.HasError) return solid;

                var levels = new List<List<int>>();
                foreach (var layer in solid.Layers)
                {
                    int level = 0;
                    foreach (var ring in layer)
                    {
                        if (levels.Count == level)
                            levels.Add(new List<int>());
                        // For open groups, each ring's last vertex is left out of the level lists.
                        levels[level].AddRange(group.IsClosed ? ring : ring.GetRange(0, ring.Count - 1));
                        level++;
                    }
                }

                rings[groupIndex].AddRange(levels);
                // The next group's solid is built on the clay returned for this group, so every
                // group ends up in one clay.
                clay = solid.Clays[0];
            }

            return new ClayResult
            {
                Clays = new[] { clay },
            };
        }

        /// <summary>
        /// Moves the ring levels along the path and returns the transform of each moved vertex.
        /// </summary>
        Dictionary<int, Transform> SweepAlongPath(Clay clay)
        {
            var transforms = new Dictionary<int, Transform>();
            for (int groupIndex = 0; groupIndex < ringVertices.Count; groupIndex++)
            {
                // The frames are moved so that the path's start lies at the group's centroid. The
                // path's shape is kept, and only its position is taken over.
                var toGroup = Transform.Translation(PointExtensions.GetSelectionCentroid(clay, groups[groupIndex].VertexIndices, SelectionMode.Face) - path.PointAtStart);

                double[] parameters;
                // DivideByCount with ends included gives Divisions+1 parameters, one frame per
                // level boundary. One division falls back to the two domain ends.
                if (settings.Divisions != 1)
                    parameters = path.DivideByCount(settings.Divisions, true);
                else
                    parameters = new[] { path.Domain.T0, path.Domain.T1 };

                var frames = path.GetPerpendicularFrames(parameters);
                for (int frameIndex = 0; frameIndex < frames.Length; frameIndex++)
                    frames[frameIndex].Transform(toGroup);

                // The first and last levels are skipped here. The top vertices below take the full
                // transform to the last frame.
                for (int level = 1; level < ringVertices[groupIndex].Count - 1; level++)
                {
                    var levelTransform = Transform.PlaneToPlane(frames[0], frames[level]);
                    foreach (var vertId in ringVertices[groupIndex][level])
                    {
                        clay.Vertices[vertId].Location.Transform(levelTransform);
                        // Add throws if a vertex is moved twice, either by two levels or by a
                        // level and the top.
                        transforms.Add(vertId, levelTransform);
                    }
                }

                foreach (var vertId in groups[groupIndex].TopIndices)
                {
                    var topTransform = Transform.PlaneToPlane(frames[0], frames.Last());
                    clay.Vertices[vertId].Location.Transform(topTransform);
                    transforms.Add(vertId, topTransform);
                }
            }
            return transforms;
        }

        /// <summary>
        /// Moves the ring levels along the given direction, or along the group normal
        /// when no valid direction is given.
        /// </summary>
        void TranslateRings(Clay clay)
        {
            // A given direction is used only if it is valid and of unit length, and it is scaled
            // by the distance.
            var offset = direction.IsValid && direction.IsUnitVector ? direction * settings.Distance : Vector3d.Unset;

            for (int groupIndex = 0; groupIndex < ringVertices.Count; groupIndex++)
            {
                var groupOffset = offset.Length > 0.0 ? offset : groupNormals[groupIndex] * settings.Distance;
                for (int level = 1; level < ringVertices[groupIndex].Count - 1; level++)
                {
                    // The level moves in proportion to its position. With 4 levels, levels 1 and 2
                    // move 1/3 and 2/3 of the offset, and the top moves the whole offset.
                    var levelTransform = Transform.Translation((double)level / (double)(ringVertices[groupIndex].Count - 1) * groupOffset);
                    foreach (var vertId in ringVertices[groupIndex][level])
                        clay.Vertices[vertId].Location.Transform(levelTransform);
                }
            }

            for (int groupIndex = 0; groupIndex < groups.Count; groupIndex++)
            {
                var topTransform = Transform.Translation(offset.Length > 0.0 ? offset : groupNormals[groupIndex] * settings.Distance);
                foreach (var vertId in groups[groupIndex].TopIndices)
                    clay.Vertices[vertId].Location.Transform(topTransform);
            }
        }

        /// <summary>
        /// Moves the ring levels along the smoothed vertex offsets.
        /// </summary>
        void OffsetRings(Clay clay)
        {
            for (int groupIndex = 0; groupIndex < ringVertices.Count; groupIndex++)
            {
                for (int level = 1; level < ringVertices[groupIndex].Count - 1; level++)
                {
                    // This uses the same proportional scaling as TranslateRings. The direction
                    // comes from the smoothed offset of the matching vertex in the last level.
                    double amount = settings.Distance * level / (ringVertices[groupIndex].Count - 1);
                    for (int vertIndex = 0; vertIndex < ringVertices[groupIndex][level].Count; vertIndex++)
                    {
                        MoveVertex(clay, ringVertices[groupIndex][level][vertIndex], vertexOffsets[ringVertices[groupIndex].Last()[vertIndex]], amount);
                    }
                }
            }

            foreach (var group in groups)
            {
                foreach (var vertId in group.TopIndices)
                    MoveVertex(clay, vertId, vertexOffsets[vertId], settings.Distance);
            }
        }

        /// <summary>
        /// Moves the ring levels against their drift directions, more so for outer levels.
        /// </summary>
        void ApplyDrift(Clay clay)
        {
            for (int groupIndex = 0; groupIndex < ringVertices.Count; groupIndex++)
            {
                // Unlike the displacement steps, this loop includes the last level, so that level
                // drifts by the full drift amount.
                for (int level = 1; level < ringVertices[groupIndex].Count; level++)
                {
                    double amount = drift * level / (ringVertices[groupIndex].Count - 1);
                    for (int vertIndex = 0; vertIndex < ringVertices[groupIndex][level].Count; vertIndex++)
                    {
                        // Every vertex moved here needs an entry in driftDirections, or the lookup
                        // throws.
                        MoveVertex(clay, ringVertices[groupIndex][level][vertIndex], -driftDirections[ringVertices[groupIndex][level][vertIndex]], amount);
                    }
                }
            }
        }

        /// <summary>
        /// Moves a vertex by a scaled motion vector.
        /// </summary>
        /// <param name="clay"></param>
        /// <param name="vertexIndex"></param>
        /// <param name="motion"></param>
        /// <param name="scale"></param>
        void MoveVertex(Clay clay, int vertexIndex, Vector3d motion, double scale)
        {
            Transform tf = Transform.Translation(motion * scale);
            clay.Vertices[vertexIndex].Location.Transform(tf);
        }

        /// <summary>
        /// Stores the drift directions, transformed per vertex when transforms are given.
        /// </summary>
        void SetDriftDirections(Dictionary<int, Transform> transforms)
        {
            if (transforms != null)
            {
                Dictionary<int, Vector3d> transformedDict = new Dictionary<int, Vector3d>(ringOffsets.Count);
                foreach (var item in ringOffsets)
                {
                    var v = new Vector3d(item.Value);
                    // Every ring-offset vertex must have a transform from the sweep, or the lookup
                    // throws.
                    v.Transform(transforms[item.Key]);
                    transformedDict.Add(item.Key, v);
                }
                driftDirections = transformedDict;
            }
            else
                driftDirections = new Dictionary<int, Vector3d>(ringOffsets); // make a copy
        }


    }
}
