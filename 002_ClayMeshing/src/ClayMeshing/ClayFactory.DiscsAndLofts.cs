/*
 * Builds clay meshes from settings or curves: revolved discs, scaled transition discs, lofts
 * through a curve sequence, four-strip curve lofts and rounded-square sweeps. Most builders fill a
 * flat Point3f grid row by row, one ring or layer per row, and pass it to ClayMeshBuilder with
 * column and row counts that must match that layout. The lofted solid gets its grid by sampling
 * curves and interpolating linearly between neighbouring samples. Input checks return a ClayResult
 * whose ErrorMessage comes from StringTable instead of throwing.
 */
using ClayKernel;
using ClayKernel.Ctor;
using ClayKernel.Geometry;
using Rhino.Geometry;
using Rhino;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace ClayMeshing
{
	internal static partial class ClayFactory
	{
		/// <summary>
		/// Rejects step counts below 1 and non-positive sizes first, because both step counts are
		/// divisors in BuildDiscPoints.
		/// </summary>
		internal static ClayResult BuildDisc(ExtrusionSettings settings)
		{
			if (settings.ExtrusionStepsU < 1)
			{
				return new ClayResult{ ErrorMessage = StringTable.GetString(872) };
			}
			else if (settings.ExtrusionStepsV < 1)
			{
				return new ClayResult{ ErrorMessage = StringTable.GetString(949) };
			}
			else if (settings.ExtrusionWidth <= 0 || settings.ExtrusionHeight <= 0)
			{
				return new ClayResult{ ErrorMessage = StringTable.GetString(1026) };
			}
			Point3f[] points = BuildDiscPoints(settings);
			// Wrap mode follows closedness: both closed gives Both, only the section gives Start,
			// only the profile gives End, and neither gives None.
			ClayMeshBuilder.WrapMode wrapMode = ClayMeshBuilder.WrapMode.None;
			if (settings.IsProfileClosed && settings.IsSectionClosed)
			{
				wrapMode = ClayMeshBuilder.WrapMode.Both;
			}
			else if (settings.IsSectionClosed)
			{
				wrapMode = ClayMeshBuilder.WrapMode.Start;
			}
			else if (settings.IsProfileClosed)
			{
				wrapMode = ClayMeshBuilder.WrapMode.End;
			}
			// Columns and rows are StepsU+1 and StepsV+1, the same counts BuildDiscPoints uses to
			// lay out one layer per row.
			ClayMeshBuilder builder = new ClayMeshBuilder(points, settings.ExtrusionStepsU + 1, settings.ExtrusionStepsV + 1, wrapMode, settings.ExtrusionEndIndex, settings.ExtrusionStartIndex);
			return new ClayResult
			{	Clays = new[] { builder.Clay }
			};
		}

		/// <summary>
		/// Each layer is a ring of radius ExtrusionWidth around the plane normal through the plane
		/// origin, and layers are spaced evenly along the normal up to ExtrusionHeight.
		/// </summary>
		private static Point3f[] BuildDiscPoints(ExtrusionSettings settings)
		{

			int nSegmentsPerLayer = settings.ExtrusionStepsU + 1;
			int nLayers = settings.ExtrusionStepsV + 1;
			Point3f[] points = new Point3f[nSegmentsPerLayer * nLayers];
			// The last point of a ring, at dangle*StepsU = 2π, lands on its first point, so each
			// layer carries a seam duplicate; StepsU = 4 gives angles 0, 90, 180, 270 and 360
			// degrees.
			double dangle = 2 * Math.PI / settings.ExtrusionStepsU;
			Vector3d x = new Vector3d(settings.ConstructionPlane.XAxis);
			x.Unitize();
			Vector3d normal = new Vector3d(settings.ConstructionPlane.Normal);
			normal.Unitize();
			Point3f start_point = new Point3f(
				(float)settings.ConstructionPlane.Origin.X,
				(float)settings.ConstructionPlane.Origin.Y,
				(float)settings.ConstructionPlane.Origin.Z);
			// Offsetting the origin by the width along the plane X axis sets the ring radius.
			start_point.Transform(Transform.Translation(x * settings.ExtrusionWidth));
			// A height of 10 with StepsV = 2 gives layers at 0, 5 and 10.
			double dH_layers = settings.ExtrusionHeight / (settings.ExtrusionStepsV);
			for (int j = 0; j < nLayers; ++j)
			{
				Point3f layerStart = new Point3f(start_point.X, start_point.Y, start_point.Z);
				layerStart.Transform(Transform.Translation(normal * dH_layers * j));
				for (int i = 0; i < nSegmentsPerLayer; ++i)
				{
					Point3f point = new Point3f(layerStart.X, layerStart.Y, layerStart.Z);
					// The axis runs along the normal through the plane origin, so lifted layers
					// still circle the same line.
					Transform rotation = Transform.Rotation(dangle * i, normal, settings.ConstructionPlane.Origin);
					point.Transform(rotation);
					// Row-major: layer j fills slots j*nSegmentsPerLayer through
					// j*nSegmentsPerLayer+StepsU.
					int id = i + j * (nSegmentsPerLayer);
					points[id] =  point;
				}
			} 
			return points;
		}

		/// <summary>
		/// Builds a transition mesh of width 1, capped when IsSmooth is set, so the radii in
		/// BlendSettings take effect only through the scale in ScaleClay.
		/// </summary>
		internal static ClayResult BuildScaledDisc(BlendSettings settings)
		{
			ClayResult meshResult = CreateMesh(new TransitionSettings
			{	ConstructionPlane = settings.ConstructionPlane,
				IsCapped = settings.IsSmooth,
				TransitionSegmentsU = settings.BlendSegmentsU,
				TransitionSegmentsV = settings.BlendSegmentsV,
				TransitionWidth = 1
			});
			if (meshResult.HasError)
			{
				return meshResult;
			}
			return ScaleClay(meshResult.Clays[0], settings);
		}

		private static ClayResult ScaleClay(ClayKernel.Geometry.Clay clay, BlendSettings settings)
		{
			// Non-uniform scale about the construction plane: StartRadius along its X axis,
			// EndRadius along Y and Thickness along the normal; the same Clay instance is
			// returned.
			clay.TransformVertices(Transform.Scale(settings.ConstructionPlane, settings.StartRadius, settings.EndRadius, settings.Thickness));
			return new ClayResult
			{	Clays = new[] { clay }
			};
		}

		internal static ClayResult BuildLoftedSolid(CurveSequence sequence)
		{
			// Rejects a negative MaxPointCount, fewer than two curves, and any curve whose
			// closedness differs from the first curve's or whose length is under the document's
			// absolute tolerance.
			if (sequence.MaxPointCount < 0)
			{
				return new ClayResult{ ErrorMessage = StringTable.GetString(1099) };
			}
			else if (sequence.Curves.Count < 2)
			{
				return new ClayResult{ ErrorMessage = StringTable.GetString(1174) };
			}
			bool firstIsClosed = sequence.Curves[0].IsClosed;
			foreach (Curve crv in sequence.Curves)
			{
				if ((firstIsClosed && !crv.IsClosed) || (!firstIsClosed && crv.IsClosed) || crv.GetLength() < RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
				{
					return new ClayResult{ ErrorMessage = StringTable.GetString(1217) };
				}
			}
			CurveParameters centerParams = CurveDivider.BuildCurveParameters(sequence.Curves);
			if (centerParams.HasError)
			{
				return new ClayResult{ ErrorMessage = centerParams.ErrorMessage };
			}
			var crvs = new List<Curve>(sequence.Curves.Count + 1);
			crvs.AddRange(sequence.Curves);
			// For a closed sequence the first curve and its parameter are appended again so the
			// last span lofts back to the start, keeping both lists the same length.
			if (sequence.IsClosed)
			{
				crvs.Add(sequence.Curves[0]);
			}
			var parameters = new List<double>(sequence.Parameters.Count + 1);
			parameters.AddRange(sequence.Parameters);
			if (sequence.IsClosed)
			{
				parameters.Add(sequence.Parameters[0]);
			}
			Point3f[] points = BuildLoftPoints(centerParams, crvs, parameters, sequence);
			// Matches the rings BuildLoftPoints emits: each span gives DefaultSampleCount+1 rings
			// and shares its first with the previous span, so 3 curves with DefaultSampleCount 4
			// give 2*4+1 = 9 rows; with 2 curves both branches give the same value.
			int rowCount = crvs.Count > 2 ? (crvs.Count - 1) * sequence.DefaultSampleCount + 1 : sequence.DefaultSampleCount + 1;
			// Must equal ringSize in BuildLoftPoints, the point count of each sampled curve.
			int columnCount = centerParams.SegmentCount * sequence.MaxPointCount + 1;
			try
			{
				ClayMeshBuilder builder = new ClayMeshBuilder(points, columnCount, rowCount, ClayMeshBuilder.WrapMode.None, sequence.IsClosed ? -1 : sequence.LastIndex, sequence.IsClosed ? -1 : sequence.FirstIndex);

				if (builder.Clay == null)
				{
					return new ClayResult{ ErrorMessage = StringTable.GetString(1371) };
				}
				ClayKernel.Geometry.Clay outClay = builder.Clay;
				// A closed loft is replaced by the ClayCutter.OffsetClay result at the model
				// tolerance, and an offset failure gets its own message.
				if (sequence.IsClosed)
				{
					ClayResult offsetResult = ClayCutter.OffsetClay(outClay, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, (BitArray)null);
					if (offsetResult.HasError)
					{
						return new ClayResult{ ErrorMessage = StringTable.GetString(1428) };
					}
					outClay = offsetResult.Clays[0];
				}
				return new ClayResult
				{	Clays = new[] { outClay }
				};
			}
			catch (ClayCreatorException)
			{
				// A ClayCreatorException from the builder reports the same message as a null Clay.
				return new ClayResult{ ErrorMessage = StringTable.GetString(1371) };
			}
		}

		/// <summary>
		/// Moves each startRing point toward the endRing point with the same index in equal
		/// strides, giving steps+1 rings stored ring by ring; start (0,0,0), end (0,0,6) and steps
		/// 3 give z = 0, 2, 4 and 6. endRing must have at least as many points as startRing.
		/// </summary>
		private static List<Point3f> LerpRingPoints(List<Point3d> startRing, List<Point3d> endRing, int steps)
		{
			var points = new List<Point3f>();
			var normals = new List<Vector3d>(startRing.Count);
			var cdFac = new List<double>();
			for (int j = 0; j < startRing.Count; j++)
			{
				// Coincident points give a zero vector here, but their stride is then zero, so the
				// point stays where it started.
				Vector3d normal = endRing[j] - startRing[j];
				cdFac.Add(normal.Length/ steps);
				normal.Unitize();
				normals.Add(normal);
			}
			for (int i = 0; i < steps + 1; i++)
			{
				int j = 0;
				while (j < startRing.Count)
				{
					Point3f point = PointExtensions.ToPoint3f(startRing[j]);
					if (i > 0) point.Transform(Transform.Translation(normals[j] * cdFac[j] * i));
					points.Add(point);
					j++;
				}
			}
			return points;
		}

		private static Point3f[] BuildLoftPoints(CurveParameters curveParams, List<Curve> curves, List<double> parameters, CurveSequence sequence)
		{
			int ringSize = curveParams.SegmentCount * sequence.MaxPointCount + 1;
			// Returns null when sampling fails.
			SampledCurves sampled = CurveDivider.SampleCurves(curveParams, curves, sequence.MaxPointCount, parameters);
			if (sampled.HasError)
			{
				return null;
			}
			var allPoints = new List<Point3f>();
			int i = 0;
			while (i < sampled.Curves.Count - 1)
			{
				List<Point3f> points = LerpRingPoints(
					sampled.Curves[i], 
					sampled.Curves[i + 1], 
					sequence.DefaultSampleCount);
				// The first span keeps all its rings; later spans drop their first ringSize
				// points, which repeat the previous span's last ring, so the row count matches the
				// one BuildLoftedSolid computes.
				allPoints.AddRange(i == 0 ? points : points.GetRange(ringSize, points.Count - ringSize));
				i++;
			}
			return allPoints.ToArray();
		}

        internal static ClayResult BuildCurveLoftMesh(IEnumerable<Curve> curves, int divisionsV, int thirdDivisions, int secondDivisions, int firstDivisions, int fourthDivisions)
        {
			var crvs = new List<Curve>(curves);
			// Uses the first four curves: strips 0–1, 1–2, 2–3 and 0–3 close into a loop, and each
			// strip is meshed with its matching-named division count and the shared divisionsV.
			Brep[] firstLoft = Brep.CreateFromLoft(new List<Curve>() { crvs[0], crvs[1] }, Point3d.Unset, Point3d.Unset, LoftType.Normal, false);
			PointExtensions.ConvertSurfaceToMesh(firstLoft[0].Faces[0], firstDivisions, divisionsV, out Mesh firstMesh);
			Brep[] secondLoft = Brep.CreateFromLoft(new List<Curve>() { crvs[1], crvs[2] }, Point3d.Unset, Point3d.Unset, LoftType.Normal, false);
			PointExtensions.ConvertSurfaceToMesh(secondLoft[0].Faces[0], secondDivisions, divisionsV, out Mesh secondMesh);
			Brep[] thirdLoft = Brep.CreateFromLoft(new List<Curve>() { crvs[2], crvs[3] }, Point3d.Unset, Point3d.Unset, LoftType.Normal, false);
			PointExtensions.ConvertSurfaceToMesh(thirdLoft[0].Faces[0], thirdDivisions, divisionsV, out Mesh thirdMesh);
			// Reverse acts on the curve objects, and the list holds the caller's references, so
			// the caller's curves 0 and 3 end up reversed too.
			crvs[3].Reverse();
			crvs[0].Reverse();
			Brep[] fourthLoft = Brep.CreateFromLoft(new List<Curve>() { crvs[0], crvs[3] }, Point3d.Unset, Point3d.Unset, LoftType.Normal, false);
			PointExtensions.ConvertSurfaceToMesh(fourthLoft[0].Faces[0], fourthDivisions, divisionsV, out Mesh fourthMesh);
			firstMesh.Append(secondMesh);
			firstMesh.Append(thirdMesh);
			firstMesh.Append(fourthMesh);
			// Merges coincident vertices along shared strip edges; GetNakedEdges returns null when
			// the mesh has none, so MeshWelder runs only while open edges remain.
			firstMesh.Vertices.CombineIdentical(true, true);
			if(firstMesh.GetNakedEdges() != null)
			{
				firstMesh = MeshWelder.Weld(firstMesh);
			}
			return new ClayResult
			{	Clays = new[] { new Clay(firstMesh) }
			};
		}

		/// <summary>
		/// Sweeps a rectangular section around a circle of radius Diameter/2 in the XZ plane,
		/// rotating about the Y axis; there are DivAlong+1 rings, and the last one repeats the
		/// first at 2π.
		/// </summary>
		internal static ClayResult BuildRoundedSquareMesh(DivisionSettings settings)
		{
			// The per-ring count includes a closing duplicate: DivN = DivS = 2 and DivE = DivW = 3
			// give 11 points, 4 west, 2 north, 3 east and 2 south.
			int dN = settings.DivN + settings.DivE + settings.DivS + settings.DivW + 1;
			int ringCount = settings.DivAlong + 1;
			List<Point3d> profilePoints = new List<Point3d>(dN * ringCount);
			Point3d source = new Point3d(0, 0, settings.Diameter / 2);
			int j = 0;
			Point3f[] points;
			ClayKernel.Geometry.Clay clay;
			while (j < (settings.DivAlong + 1))
			{
				List<Point3d> ringPoints = new List<Point3d>();
				// turnFraction runs from 0 to 2 across the rings, so angle sweeps a full 0 to 2π turn about
				// the Y axis.
				double turnFraction = j / ((double)settings.DivAlong) * 2;
				double angle = Math.PI * turnFraction;
				Point3d circlePoint = new Point3d(source);
				circlePoint.Transform(Transform.Rotation(angle, Vector3d.YAxis, Point3d.Origin));
				double width;
				double height;
				// Width and height come from MapDirectionToProfile, and the returned vector is
				// scaled by height, so fractions 0 to 1 along it span the full section height.
				// circlePoint keeps Y = 0 because the rotation is about the Y axis.
				Vector3d unitTangent = MapDirectionToProfile(circlePoint, settings, out width, out height) * height;
				double sideY = width / 2;
				int i = 0;
				// West side: DivW+1 points from circlePoint to circlePoint+unitTangent at Y =
				// width/2. Each side count is a divisor, so each must be at least 1.
				while (i < (settings.DivW + 1))
				{
					Point3d westPoint = new Point3d(circlePoint);
					double fraction = i / ((double)settings.DivW);
					westPoint.Transform(Transform.Translation(unitTangent * fraction));
					westPoint.Y = sideY;
					ringPoints.Add(westPoint);
					i++;
				}
				Point3d northStart = new Point3d(ringPoints.Last<Point3d>());
				// North starts at i = 1 to skip the last west point and ends at Y = -width/2.
				for (i = 1; i < (settings.DivN + 1); i++)
				{
					Point3d northPoint = new Point3d(northStart);
					double fraction = i / ((double)settings.DivN);
					northPoint.Y -= width * fraction;
					ringPoints.Add(northPoint);
				}
				sideY = width * -0.5;
				// East runs from fraction (DivE-1)/DivE down to 0 and skips fraction 1, which
				// north has already placed.
				for (i = settings.DivE - 1; i >= 0; i--)
				{
					Point3d eastPoint = new Point3d(circlePoint);
					double fraction = i / ((double)settings.DivE);
					eastPoint.Transform(Transform.Translation(unitTangent * fraction));
					eastPoint.Y = sideY;
					ringPoints.Add(eastPoint);
				}
				Point3d southStart = new Point3d(ringPoints.Last<Point3d>());
				// South climbs back to Y = width/2, so its last point equals the ring's first
				// point.
				for (i = 1; i < (settings.DivS + 1); i++)
				{
					Point3d southPoint = new Point3d(southStart);
					double fraction = i / ((double)settings.DivS);
					southPoint.Y += width * fraction;
					ringPoints.Add(southPoint);
				}
				foreach (Point3d point in ringPoints)
				{
					profilePoints.Add(new Rhino.Geometry.Point3d(point));
				}
				j++;
			}
			Point3f[] convertedPoints;

			convertedPoints = new Point3f[profilePoints.Count];

			// Each point is written by its index, so the reverse order does not change the array.
			int k = profilePoints.Count - 1;
			while (k >= 0)
			{
				convertedPoints[k] = PointExtensions.ToPoint3f(profilePoints[k]);
				k--;
			}

			points = convertedPoints;

			// dN columns by ringCount rows with no wrapping, so the closing duplicates in each
			// ring and the repeated last ring remain separate grid points.
			clay = new ClayMeshBuilder(points, dN, ringCount, ClayMeshBuilder.WrapMode.None, -1, -1).Clay;

			return new ClayResult
			{ Clays = new[] { clay }
			};
		}
	}
}
