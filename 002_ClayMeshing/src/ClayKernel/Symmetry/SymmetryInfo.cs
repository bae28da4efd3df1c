/*
 * Stores a mesh's mirror symmetry as one frame plane plus axis flags, and is serialized by data
 * contract. Each flag stands for a mirror plane through the frame origin whose normal is that
 * frame axis. Planes from edge selections or legacy data go through DetectAxisFromPlane, which
 * adds a flag and may move the frame origin, before that axis's entries are written into the two
 * per-axis maps. The cached mirror transforms, the corner index lists and AxisFromCode share one
 * numbering: 0 identity, 1–3 single axes, 4–6 pairs, 7 all three. The older SymmetryInfo class is
 * only read and converted into SymmetryInfoV2.
 */
namespace ClayKernel.Symmetry
{
	using ClayMeshing;
	using ClayKernel;
    using ClayKernel.Geometry;
	using Rhino.Geometry;
	using Rhino.Geometry.Intersect;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;

	[DataContract(Namespace="")]
	internal class SymmetryInfoV2 : IExtensibleDataObject
	{
		/// <summary>
		/// Bit flags, so several axes can be set at once; X|Y|Z means no further plane can be
		/// added.
		/// </summary>
		[DataMember(IsRequired=true)]
		internal SymmetryAxis Axis;

		[DataMember]
		internal List<int> EdgeSymmetryBounds;

		[DataMember(IsRequired=true)]
		internal SymmetryMode Mode;

		/// <summary>
		/// Keyed by a single axis. Holds Pairs.Item1 of a mirror result or the selected edge
		/// indices, and is null until first needed.
		/// </summary>
		[DataMember(IsRequired=true)]
		internal ClayMeshing.AxisEdgeMap SymmetryEdgeEdges;

		/// <summary>
		/// Same keys as SymmetryEdgeEdges; holds Pairs.Item2 or the resolved selection indices.
		/// </summary>
		[DataMember(IsRequired=true)]
		internal ClayMeshing.AxisEdgeMap SymmetryEdgeVertices;

		/// <summary>
		/// Frame that every axis plane derives from; Plane.Unset means no frame has been set yet.
		/// </summary>
		[DataMember(IsRequired=true)]
		internal Plane SymmetryPlane;

		/// <summary>
		/// Distance tolerance for plane fitting and mirror matching; Empty sets it to 0.1, separate
		/// from the 0.001 tolerance used for parallel tests.
		/// </summary>
		[DataMember(IsRequired=true)]
		internal double Threshold;

		[DataMember]
		internal List<int> VertexSymmetryBoundary;

		private const double DefaultTolerance = 0.001;

		/// <summary>
		/// Filled by GetMirrorTransforms and not a data member.
		/// </summary>
		private Transform[] _mirrorTransforms;

		private ExtensionDataObject _extensionData;

		/// <summary>
		/// Builds new maps and lists from other's instead of sharing references; null members stay
		/// null, and the transform cache is rebuilt on first use.
		/// </summary>
		public SymmetryInfoV2(SymmetryInfoV2 other)
		{
			Axis = other.Axis;
			Mode = other.Mode;
			SymmetryPlane = other.SymmetryPlane;
			Threshold = other.Threshold;
			if (other.SymmetryEdgeEdges != null)
            {
				SymmetryEdgeEdges = new ClayMeshing.AxisEdgeMap(other.SymmetryEdgeEdges);
			}
			if (other.SymmetryEdgeVertices != null)
            {
				SymmetryEdgeVertices = new ClayMeshing.AxisEdgeMap(other.SymmetryEdgeVertices);
			}
			if (other.VertexSymmetryBoundary != null)
            {
				VertexSymmetryBoundary = new List<int>(other.VertexSymmetryBoundary);
			}
			if (other.EdgeSymmetryBounds != null)
            {
				EdgeSymmetryBounds = new List<int>(other.EdgeSymmetryBounds);
			}
		}

		/// <summary>
		/// Reached through Empty's initializer; other callers start from Empty or the copy
		/// constructor.
		/// </summary>
		private SymmetryInfoV2()
		{
		}

		/// <summary>
		/// Returns the one axis newly added for candidatePlane, or none when all three are set or
		/// its normal matches no unset frame axis within tolerance.
		/// </summary>
		internal SymmetryAxis DetectAxisFromPlane(Plane candidatePlane, double tolerance = DefaultTolerance)
		{
			SymmetryAxis axis = SymmetryAxis.none;
			if (Axis == (SymmetryAxis.X | SymmetryAxis.Y | SymmetryAxis.Z))
			{
				return axis;
			}
			// The first plane becomes the frame itself; its normal is the frame Z axis, so it
			// registers as Z, and the Z test below is skipped because the flag is now set.
			if (SymmetryPlane == Plane.Unset)
            {
				SymmetryPlane = candidatePlane;
				Axis = SymmetryAxis.Z;
				axis = SymmetryAxis.Z;
			}
			// IsParallelTo is nonzero for both parallel and antiparallel vectors, so a flipped
			// normal still matches.
			if (!Axis.HasFlag(SymmetryAxis.X) && candidatePlane.Normal.IsParallelTo(SymmetryPlane.XAxis,tolerance) != 0)
			{
				Axis = Axis | SymmetryAxis.X;
				axis = SymmetryAxis.X;
			}
			if (!Axis.HasFlag(SymmetryAxis.Y) && candidatePlane.Normal.IsParallelTo(SymmetryPlane.YAxis,tolerance) != 0)
			{
				Axis = Axis | SymmetryAxis.Y;
				axis = SymmetryAxis.Y;
			}
			if (!Axis.HasFlag(SymmetryAxis.Z) && candidatePlane.Normal.IsParallelTo(SymmetryPlane.ZAxis,tolerance) != 0)
			{
				Axis = Axis | SymmetryAxis.Z;
				axis = SymmetryAxis.Z;
			}
			// Moves the frame origin onto the candidate plane so that all mirror planes pass
			// through one point.
			if (axis != SymmetryAxis.none)
			{
				Point3d newOrigin = Point3d.Unset;
				// With all three set, the origin becomes the point where the two other axis planes
				// meet the candidate; e.g. a frame at the origin with Y and Z set plus an X
				// candidate at x=2 gives (2,0,0).
				if (Axis == (SymmetryAxis.X | SymmetryAxis.Y | SymmetryAxis.Z))
				{
					List<Plane> planes = new List<Plane>();
					if (axis != SymmetryAxis.X)
                    {
						planes.Add(new Plane(SymmetryPlane.Origin, SymmetryPlane.XAxis));
					}
					if (axis != SymmetryAxis.Y)
                    {
						planes.Add(new Plane(SymmetryPlane.Origin, SymmetryPlane.YAxis));
					}
					if (axis != SymmetryAxis.Z)
                    {
						planes.Add(new Plane(SymmetryPlane.Origin, SymmetryPlane.ZAxis));
					}
					Intersection.PlanePlanePlane(planes[0], planes[1], candidatePlane, out newOrigin);
				}
				else if (Intersection.PlanePlane(candidatePlane, SymmetryPlane, out Line line))
				{
					// Otherwise the origin moves to the point nearest the candidate's origin on
					// the line where the candidate meets the frame plane; parallel planes give no
					// line and leave the origin as is.
					newOrigin = line.ClosestPoint(candidatePlane.Origin, true);
				}
				// Unset here means no intersection was found; comparing against double.Epsilon is
				// an exact-match test.
				if (!newOrigin.EpsilonEquals(Point3d.Unset, double.Epsilon))
				{
					// Only the origin changes; the frame axes are kept.
					Plane plane = new Plane(SymmetryPlane);
					plane.Origin = newOrigin;
					SymmetryPlane = plane;
				}
			}
			return axis;
		}

		/// <summary>
		/// Each false return happens before any field changes; on success the edges and resolved
		/// selection indices are stored under the detected axis.
		/// </summary>
		internal bool TryAddEdgeSymmetry(ClayKernel.Geometry.Clay clay, List<int> edges, double tolerance)
		{
			ClayMeshing.SelectionState selection = BitArrayHelpers.ResolveSelection(clay, SelectionMode.Edge, edges);
			if (selection.HasError)
			{
				return false;
			}
			foreach (List<int> faceGroup in RegionTopology.FindConnectedFaceGroups(clay, edges))
			{
				// Any face group rejects the whole selection; ClassifyFaceLoop gets each group in
				// turn.
				if (RegionTopology.ClassifyFaceLoop(clay, faceGroup, false) == 0)
				{
					return false;
				}
			}
			Plane plane;
			// Threshold doubles as the plane-fit tolerance.
			if (!ClayMeshing.PlaneFitting.TryFitPlane(clay, edges, SelectionMode.Edge, Threshold, out plane))
			{
				return false;
			}
			Point3d center_point = ClayMeshing.PointExtensions.GetSelectionCentroid(clay, edges, SelectionMode.Edge);
			// When the fitted origin is off the centroid and the fitted normal matches the first
			// edge's normal, the plane is rebuilt at the centroid.
			if (plane.Origin != center_point)
			{
				List<int> firstEdge = new List<int>(new int[]
				{
					edges[0]
				});
				if (plane.ZAxis.IsParallelTo(ClayMeshing.PointExtensions.GetSelectionNormal(clay, firstEdge, SelectionMode.Edge)) != 0)
				{
					Vector3d xAxis = new Vector3d(clay.Vertices[clay.Edges[edges[0]].I].Location.X - clay.Vertices[clay.Edges[edges[0]].J].Location.X, clay.Vertices[clay.Edges[edges[0]].I].Location.Y - clay.Vertices[clay.Edges[edges[0]].J].Location.Y, (double)(clay.Vertices[clay.Edges[edges[0]].I].Location.Z - clay.Vertices[clay.Edges[edges[0]].J].Location.Z));
					// This constructor takes X and Y directions: the old normal becomes the new X
					// axis and the edge direction sets Y. The result is a plane through the
					// centroid that contains both.
					plane = new Plane(center_point, plane.ZAxis, xAxis);
				}
			}
			SymmetryAxis symmetryAxis = DetectAxisFromPlane(plane, tolerance);
			if (symmetryAxis == SymmetryAxis.none)
			{
				return false;
			}
			// Created lazily because Empty leaves both maps null.
			if (SymmetryEdgeEdges == null)
            {
				SymmetryEdgeEdges = new ClayMeshing.AxisEdgeMap();
			}
			if (SymmetryEdgeVertices == null)
            {
				SymmetryEdgeVertices = new ClayMeshing.AxisEdgeMap();
			}
			SymmetryEdgeEdges.Add(symmetryAxis, edges);
			SymmetryEdgeVertices.Add(symmetryAxis, selection.Indices);
			return true;
		}

		/// <summary>
		/// Returns false only when the selection reports an error. An empty selection returns true
		/// and leaves every map and list untouched.
		/// </summary>
		internal bool TryComputeSymmetry(ClayKernel.Geometry.Clay clay)
		{
			ClayMeshing.SelectionState selection = BitArrayHelpers.SelectWhere(clay, new Func<ClayKernel.Geometry.Clay, int, bool>(BitArrayHelpers.IsBoundaryEdge));
			if (selection.HasError)
			{
				return false;
			}
			List<int> boundaryVertices = selection.Indices;
			if (boundaryVertices.Count == 0)
            {
				return true;
			}
			// Replaces rather than merges, so entries added by TryAddEdgeSymmetry are dropped; the
			// two bound lists are reset to empty and not refilled here.
			SymmetryEdgeEdges = new ClayMeshing.AxisEdgeMap();
			SymmetryEdgeVertices = new ClayMeshing.AxisEdgeMap();
			EdgeSymmetryBounds = new List<int>();
			VertexSymmetryBoundary = new List<int>();
			if (Axis.HasFlag(SymmetryAxis.X))
			{
				AddAxisSymmetry(SymmetryAxis.X, clay, boundaryVertices, SymmetryEdgeEdges, SymmetryEdgeVertices);
			}
			if (Axis.HasFlag(SymmetryAxis.Y))
			{
				AddAxisSymmetry(SymmetryAxis.Y, clay, boundaryVertices, SymmetryEdgeEdges, SymmetryEdgeVertices);
			}
			if (Axis.HasFlag(SymmetryAxis.Z))
			{
				AddAxisSymmetry(SymmetryAxis.Z, clay, boundaryVertices, SymmetryEdgeEdges, SymmetryEdgeVertices);
			}
			return true;
		}

		/// <summary>
		/// axis must be a single flag because GetAxisPlane throws for combinations.
		/// </summary>
		private void AddAxisSymmetry(SymmetryAxis axis, ClayKernel.Geometry.Clay clay, List<int> vertices, ClayMeshing.AxisEdgeMap edgeMap, ClayMeshing.AxisEdgeMap vertexMap)
		{
			ClayMeshing.PairResult pairResult = SymmetryMirror.MirrorVertices(clay, GetAxisPlane(axis), Threshold, vertices);
			edgeMap.Add(axis, pairResult.Pairs.Item1);
			vertexMap.Add(axis, pairResult.Pairs.Item2);
		}

		/// <summary>
		/// With no axes and an unset plane, the first DetectAxisFromPlane call adopts its candidate
		/// as the frame; Mode keeps its default value.
		/// </summary>
		public static SymmetryInfoV2 Empty
		{
			get
			{
				return new SymmetryInfoV2
				{
					Axis = SymmetryAxis.none,
					SymmetryPlane = Plane.Unset,
					Threshold = .1,
					SymmetryEdgeEdges = null,
					SymmetryEdgeVertices = null
				};
			}
		}

		public ExtensionDataObject ExtensionData
		{
			get { return _extensionData; }
			set { _extensionData = value; }
		}

		public bool HasSymmetry
		{
			get
			{
				// Both are required: Mode must be Symmetry and at least one axis flag must be set.
				return (Mode == SymmetryMode.Symmetry && (int)Axis > 0);
			}
		}

		/// <summary>
		/// Codes 1–3 give single axes, 4–6 pairs and 7 all three, the same numbering as the mirror
		/// transforms; any other code, including 0, gives none. Example: 5 gives X|Z.
		/// </summary>
		internal static SymmetryAxis AxisFromCode(int code)
		{
			SymmetryAxis result = SymmetryAxis.none;
			switch (code)
			{
			case 1:
				result = SymmetryAxis.X;
				break;
			case 2:
				result = SymmetryAxis.Y;
				break;
			case 3:
				result = SymmetryAxis.Z;
				break;
			case 4:
				result = SymmetryAxis.X | SymmetryAxis.Y;
				break;
			case 5:
				result = SymmetryAxis.X | SymmetryAxis.Z;
				break;
			case 6:
				result = SymmetryAxis.Y | SymmetryAxis.Z;
				break;
			case 7:
				result = (SymmetryAxis.X | SymmetryAxis.Y | SymmetryAxis.Z);
				break;
			}
			return result;
		}

		/// <summary>
		/// Indices into GetMirrorTransforms for every copy an axis set produces, identity 0
		/// included. Example: Y|Z gives 0, 2, 3, 6, meaning identity, mirror Y, mirror Z and Y with
		/// Z. Values not listed, such as none, give an empty list.
		/// </summary>
		internal static List<int> GetCornerIndices(SymmetryAxis axis)
		{
			List<int> indices = new List<int>();
			switch (axis)
			{
			case SymmetryAxis.X | SymmetryAxis.Y | SymmetryAxis.Z:
				indices = Enumerable.Range(0, 8).ToList<int>();
				break;
			case SymmetryAxis.Y | SymmetryAxis.Z:
				indices = new List<int>
				{
					0,
					2,
					3,
					6
				};
				break;
			case SymmetryAxis.X | SymmetryAxis.Z:
				indices = new List<int>
				{
					0,
					1,
					3,
					5
				};
				break;
			case SymmetryAxis.X | SymmetryAxis.Y:
				indices = new List<int>
				{
					0,
					1,
					2,
					4
				};
				break;
			case SymmetryAxis.X:
				indices = new List<int>
				{
					0,
					1
				};
				break;
			case SymmetryAxis.Y:
				indices = new List<int>
				{
					0,
					2
				};
				break;
			case SymmetryAxis.Z:
				indices = new List<int>
				{
					0,
					3
				};
				break;
			}
			return indices;
		}

		/// <summary>
		/// Same as GetCornerIndices without identity 0, so only the mirrored copies.
		/// </summary>
		internal static List<int> GetOtherCornerIndices(SymmetryAxis axis)
		{
			List<int> indices = new List<int>();
			switch (axis)
			{
			case SymmetryAxis.X | SymmetryAxis.Y | SymmetryAxis.Z:
				indices = Enumerable.Range(1, 7).ToList<int>();
				break;
			case SymmetryAxis.Y | SymmetryAxis.Z:
				indices = new List<int>
				{
					2,
					3,
					6
				};
				break;
			case SymmetryAxis.X | SymmetryAxis.Z:
				indices = new List<int>
				{
					1,
					3,
					5
				};
				break;
			case SymmetryAxis.X | SymmetryAxis.Y:
				indices = new List<int>
				{
					1,
					2,
					4
				};
				break;
			case SymmetryAxis.X:
				indices = new List<int>
				{
					1
				};
				break;
			case SymmetryAxis.Y:
				indices = new List<int>
				{
					2
				};
				break;
			case SymmetryAxis.Z:
				indices = new List<int>
				{
					3
				};
				break;
			}
			return indices;
		}

		/// <summary>
		/// Returned in X, Y, Z order for the set flags only; empty when Axis is none.
		/// </summary>
		internal List<Plane> GetAxisPlanes()
		{
			List<Plane> planes = new List<Plane>();
			if (Axis.HasFlag(SymmetryAxis.X))
			{
				planes.Add(GetAxisPlane(SymmetryAxis.X));
			}
			if (Axis.HasFlag(SymmetryAxis.Y))
			{
				planes.Add(GetAxisPlane(SymmetryAxis.Y));
			}
			if (Axis.HasFlag(SymmetryAxis.Z))
			{
				planes.Add(GetAxisPlane(SymmetryAxis.Z));
			}
			return planes;
		}

		/// <summary>
		/// Built from SymmetryPlane as it is at build time; pass rebuild to recompute the
		/// transforms after the plane has moved.
		/// </summary>
		internal Transform[] GetMirrorTransforms(bool rebuild = false)
		{
			if (_mirrorTransforms == null || rebuild)
			{
				_mirrorTransforms = new Transform[8];
				_mirrorTransforms[0] = Transform.Identity;
				_mirrorTransforms[1] = Transform.Mirror(SymmetryPlane.Origin, SymmetryPlane.XAxis);
				_mirrorTransforms[2] = Transform.Mirror(SymmetryPlane.Origin, SymmetryPlane.YAxis);
				_mirrorTransforms[3] = Transform.Mirror(SymmetryPlane.Origin, SymmetryPlane.ZAxis);
				// The three mirror planes are mutually perpendicular through one origin, so their
				// products commute. 4 = X·Y, 5 = X·Z and 6 = Y·Z, while 7 reflects through all
				// three, which is a point reflection through the origin.
				_mirrorTransforms[4] = _mirrorTransforms[1] * _mirrorTransforms[2];
				_mirrorTransforms[5] = _mirrorTransforms[1] * _mirrorTransforms[3];
				_mirrorTransforms[6] = _mirrorTransforms[2] * _mirrorTransforms[3];
				_mirrorTransforms[7] = _mirrorTransforms[3] * _mirrorTransforms[4];
			}
			return _mirrorTransforms;
		}

		/// <summary>
		/// Throws ArgumentException, with a message from the string table, for none or combined
		/// flags.
		/// </summary>
		internal Plane GetAxisPlane(SymmetryAxis axis)
		{
			Vector3d normal = Vector3d.Unset;
			switch (axis)
			{
			case SymmetryAxis.X:
				normal = SymmetryPlane.XAxis;
				break;
			case SymmetryAxis.Y:
				normal = SymmetryPlane.YAxis;
				break;
			case SymmetryAxis.Z:
				normal = SymmetryPlane.ZAxis;
				break;
			default:
				throw new ArgumentException(string.Format(StringTable.GetString(5234), axis));
			}
			return new Plane(SymmetryPlane.Origin, normal);
		}
	}
	/// <summary>
	/// Older serialized form, read only to be converted into SymmetryInfoV2.
	/// </summary>
	[DataContract]
	internal class SymmetryInfo
	{
        [DataMember]
		internal SymmetryAxis Axis;

		[DataMember]
		internal bool Clamp;

		[DataMember]
		internal SymmetryMap Map;

		[DataMember]
		internal bool Merge;

		[DataMember]
		internal Plane SymmetryPlane;

		[DataMember]
		internal double Threshold;

		[DataMember]
		internal bool Visible;

		[DataMember]
		private Transform[] _transforms;


        /// <summary>
        /// Obsolete as an error, so code cannot call this constructor.
        /// </summary>
        [Obsolete("Old class only used for deserialization", true)]
		public SymmetryInfo()
        {
		}

		/// <summary>
		/// Starts from Empty, so a null deserialization result returns an instance with no axes.
		/// Only Threshold and the axis flags carry over.
		/// </summary>
		internal static SymmetryInfoV2 DeserializeLegacy(ClayKernel.Geometry.Clay clay, byte[] data)
		{
			SymmetryInfoV2 converted = SymmetryInfoV2.Empty;
			SymmetryInfo symmetryInfo = SerializedObjectReader.Deserialize<SymmetryInfo>(data);
			if (symmetryInfo != null)
			{
				converted.Threshold = symmetryInfo.Threshold;
				converted.SymmetryEdgeEdges = new ClayMeshing.AxisEdgeMap();
				converted.SymmetryEdgeVertices = new ClayMeshing.AxisEdgeMap();
				Plane[] legacyPlanes = symmetryInfo.GetLegacyPlanes();
				// Each legacy plane is passed to DetectAxisFromPlane, so the first becomes the new
				// frame's Z. Example: legacy X|Y yields WorldYZ then WorldZX; WorldYZ is adopted
				// as Z, and WorldZX's normal, world Y, matches the frame X axis.
				for (int i = 0; i < legacyPlanes.Length; i++)
				{
					SymmetryAxis symmetryAxis = converted.DetectAxisFromPlane(legacyPlanes[i], 0.001);
					// Pairs for each axis are computed against that axis plane using the legacy
					// threshold.
					ClayMeshing.PairResult pairResult = SymmetryMirror.MirrorVertices(clay, converted.GetAxisPlane(symmetryAxis), symmetryInfo.Threshold, null);
					converted.SymmetryEdgeEdges.Add(symmetryAxis, pairResult.Pairs.Item1);
					converted.SymmetryEdgeVertices.Add(symmetryAxis, pairResult.Pairs.Item2);
				}
			}
			return converted;
		}

		/// <summary>
		/// Legacy axes were fixed world planes: X is WorldYZ, Y is WorldZX and Z is WorldXY, added
		/// in that order.
		/// </summary>
		private Plane[] GetLegacyPlanes()
		{
			List<Plane> planes = new List<Plane>(3);
			if (Axis.HasFlag(SymmetryAxis.X))
			{
				planes.Add(Plane.WorldYZ);
			}
			if (Axis.HasFlag(SymmetryAxis.Y))
			{
				planes.Add(Plane.WorldZX);
			}
			if (Axis.HasFlag(SymmetryAxis.Z))
			{
				planes.Add(Plane.WorldXY);
			}
			return planes.ToArray();
		}
	}
}
