/*
 * Builds Clay meshes for a framed pipe profile, a subdivided box and a flat grid, and computes the
 * reference planes for the pipe profile. For the pipe, BuildPanels picks a start frame and derives
 * seven section planes from it. It lays out a row-major grid of nine section points per frame and
 * meshes that grid. It then locks the edges along selected point rows. Kink frames are widened by
 * a miter factor from GetAngleScale, and the start frame index is cached in builder.SegmentCount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClayKernel;
using ClayKernel.Geometry;
using Rhino;
using Rhino.Geometry;
namespace ClayMeshing {
	internal static partial class ClayFactory {
		const int SectionCount = 9;
		const double Tolerance = 0.001;
		const int DefaultResolution = 100;
		const double HalfScale = 0.5;
		const double HalfPi = Math.PI / 2;

		/// <summary>
		/// There is one more column than frames because the last column repeats the first section
		/// to close the loop. The mesh grid is columnCount by SectionCount, matching the row *
		/// columnCount + column layout of the points.
		/// </summary>
		internal static PlaneCollection BuildPanels(PipeFrameBuilder builder) {
			int columnCount = builder.Frames.Length + 1;
			List<Plane> planes = GetFramePlanes(builder, columnCount);
			List<List<int>> indexLists;
			int indexOffset;
			var points = BuildSectionPoints(builder, columnCount, SectionCount, out indexLists, out indexOffset);
			ClayMeshBuilder meshBuilder = new ClayMeshBuilder(points, columnCount, SectionCount, ClayMeshBuilder.WrapMode.None, -1, -1);
			Clay clay = SmoothEdgeVertices(points, indexLists, indexOffset, meshBuilder, builder);
			if (clay == null) {
				return new PlaneCollection {
					ErrorMessage = StringTable.GetString(194),
					Planes = planes
				};
			} else {
				return new PlaneCollection {
					Clays = new Clay[] { clay },
					Planes = planes
				};
			}
		}

		/// <summary>
		/// Before any edge is locked, each point-index list is translated into mesh vertex indices.
		/// Lists 0 and 1 are always processed, and each kink index is handed to
		/// context.AddOffsetIndex, which holds IndexOffset. For each chosen list, only edges whose
		/// vertices all lie in that list are selected (includePartial false) and locked; a
		/// selection with an error is skipped.
		/// </summary>
		static Clay SmoothEdgeVertices(Point3f[] points, List<List<int>> indexLists, int indexOffset, ClayMeshBuilder meshBuilder, PipeFrameBuilder builder) {
			BuildContext context = new BuildContext {
				IndexOffset = indexOffset
			};

			for(var i = 0; i < indexLists.Count; i++) {
				indexLists[i] = MapToUniqueVertices(points, indexLists[i], meshBuilder);
			}
			context.Indices = new List<int> { 0, 1 }; //der überlapp zwischen LH und LE sollen nicht weider versäubert werden (Sicherheit dass der Cutter gut rauskommt)
			builder.KinkIndices.ForEach(context.AddOffsetIndex);
			var clay = meshBuilder.Clay;
			foreach(var listIndex in context.Indices) {
				var selection =
					BitArrayHelpers.ExpandToMode(clay,
						SelectionMode.Edge,
						indexLists[listIndex],
						includePartial: false);
				if(!selection.HasError) {
					foreach(var edgeIndex in selection.Indices)
						clay.Edges[edgeIndex].Lock();
				}
			}
			return clay;
		}

		/// <summary>
		/// The vertex map is keyed by position, so repeated points, such as the closing copies,
		/// collapse to one index, and the first-seen order is kept.
		/// </summary>
		static List<int> MapToUniqueVertices(Point3f[] points, List<int> indices, ClayMeshBuilder meshBuilder) {
			List<int> result = new List<int>();
			foreach(var index in indices) {
				var vertexIndex =
					meshBuilder.VertexIndexMap[new Vertex(points[index])];
				if(!result.Contains(vertexIndex)) {
					result.Add(vertexIndex);
				}
			}
			return result;
		}

		/// <summary>
		/// The result is stored in builder.SegmentCount, and 0 is treated as not yet chosen, so a
		/// result of 0 is searched again on each call. GetAngleScale is at least 1, so the scan
		/// keeps the smallest miter found. It stops at the first frame whose miter is within model
		/// tolerance of 1; any non-kink frame returns exactly 1.
		/// </summary>
		static int FindStartIndex(PipeFrameBuilder builder) {
			if(builder.SegmentCount == 0) {
				double miter = double.MaxValue;
				for(var iteration = 0; iteration < builder.Frames.Length; iteration++) {
					float scale = GetAngleScale(builder, iteration);
					if(scale < miter) {
						builder.SegmentCount = iteration;
						miter = scale;
						if(Math.Abs(miter - 1) < RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
							break;
					}
				}
			}
			return builder.SegmentCount;
		}
		
		static List<Plane> GetFramePlanes(PipeFrameBuilder builder, int columnCount) {
			int startIndex = FindStartIndex(builder);
			return CreateSectionPlanes(builder, startIndex);
		}
		/// <summary>
		/// The planes follow the section points of the start frame: the edge, the offset line, the
		/// two upper faces and the far corner. The corner uses the same x and y as the far row in
		/// BuildSectionPoints.
		/// </summary>
		static List<Plane> CreateSectionPlanes(PipeFrameBuilder builder, int startIndex) {
			List<Plane> planes = new List<Plane>();
			var frame = builder.Frames[startIndex];
			var miter = GetAngleScale(builder, startIndex); //miter value
			var xAxis = miter * new Vector3d(frame.XAxis.X, frame.XAxis.Y, frame.XAxis.Z);
			//base: Mitter plane (nicht gedreht, oder gedreht)
			planes.Add(new Plane(frame.PointAt(builder.HalfRatio / 2, builder.OffsetRatio), builder.ReferencePlane.Normal));
			//base: gerade plane um (OffsetRatio) translatiert
			planes.Add(new Plane(frame.PointAt(0, builder.OffsetRatio), xAxis));
			//base: plane direkt an der kante
			planes.Add(new Plane(frame.PointAt(0, 0), builder.ReferencePlane.Normal));
			//Erste Oberseite: in der ersten Richtung orentiert
			Vector3f normal = RotateVector(builder.QuarterTurnAngle, -xAxis, -builder.ReferencePlane.Normal);
			planes.Add(new Plane(
							       frame.PointAt(builder.ShrinkRatio * -Math.Cos(builder.QuarterTurnAngle),
												 -Math.Sin(builder.QuarterTurnAngle) * builder.ShrinkRatio),
							       normal));
			//zweite Oberseite: in der zweiten Richtung Orientiert
			Plane offsetPlane = new Plane(frame) {
				Origin = frame.PointAt(miter * builder.HalfRatio, builder.OffsetRatio)
			};
			// x equals miter * (ScaleFactor + OffsetRatio) * tan(SpacingLength). For example, with
			// a sum of 2, SpacingLength = π/4 and miter 1, x = 2 and y = -2.
			double x = miter * ((builder.ScaleFactor + builder.OffsetRatio) / Math.Cos(builder.SpacingLength))
							   * Math.Sin(builder.SpacingLength > Math.PI ? builder.SpacingLength - 2 * Math.PI : builder.SpacingLength);
			double y = -(builder.ScaleFactor + builder.OffsetRatio);
			normal =
				RotateVector(builder.SpacingLength, -builder.ReferencePlane.Normal,
								  -xAxis);
			Point3d corner = offsetPlane.PointAt(x, y);
			planes.Add(new Plane(corner, normal));
			//dritte Oberseite: orientiert schräg (vertikal)
			planes.Add(new Plane(corner, -xAxis));
			//Vierte Oberseite: in der anderen Richtung orientiert, außenraum
			planes.Add(new Plane(offsetPlane.Origin, -normal));

			return planes;
		}
		
		/// <summary>
		/// The points are stored row-major, so row r of column c is at r * columnCount + c.
		/// indexLists[0] collects the origin of every frame, indexLists[1] collects every shrink
		/// point, and from index 2 (indexOffset) on there is one list of eight rows per frame.
		/// </summary>
		static Point3f[] BuildSectionPoints(PipeFrameBuilder builder, int columnCount, int rowCount, out List<List<int>> indexLists, out int indexOffset) {
			Point3f[] points =
				new Point3f[columnCount * rowCount];
			indexOffset = 2;
			indexLists = new List<List<int>>();
			for(int i = 0; i < indexOffset; i++) //Pfützen an Innen- und Außenkante
				indexLists.Add(new List<int>());
			int lastColumn = columnCount - 1;
			// Only the real frames are filled here. The last column is copied from the first
			// section after the loop.
			for(int column = 0;
			    column < columnCount - 1;
			    column++) {
				int row = 0; //Zeile 0
				Plane frame = builder.Frames[column];
				// Stretching x offsets by the miter factor keeps the section width constant across
				// kinks.
				float miter = GetAngleScale(builder, column);
				Point3f origin = frame.Origin.ToPoint3f();
				indexLists.Add(new List<int>()); //neue Zeile in den screetPassageIndecies

				int originIndex = row * columnCount + column;
				points[originIndex] = origin;
				indexLists[0].Add(originIndex);

				indexLists.Last().Add(originIndex);


				row++;
				int offsetIndex = row * columnCount + column;
				points[offsetIndex] =
					frame.PointAt(0, builder.OffsetRatio).ToPoint3f();
				indexLists.Last().Add(offsetIndex);

				row++;
				int radiusIndex = row * columnCount + column;
				points[radiusIndex] =
					frame.PointAt(miter * (builder.HalfRatio / 2),
										  builder.OffsetRatio + builder.RadiusRatio).ToPoint3f();
				indexLists.Last().Add(radiusIndex);

				row++;
				int topIndex = row * columnCount + column;
				Point3d top = frame.PointAt(miter * builder.HalfRatio, builder.OffsetRatio);
				points[topIndex] = top.ToPoint3f();
				indexLists.Last().Add(topIndex);

				row++;
				Plane topPlane = new Plane(frame) { Origin = top };
				double spanX =
					miter *
					((builder.ScaleFactor + builder.OffsetRatio) / Math.Cos(builder.SpacingLength))
					* Math.Sin(builder.SpacingLength > Math.PI ? builder.SpacingLength - 2 * Math.PI : builder.SpacingLength);
				double spanY = -(builder.ScaleFactor + builder.OffsetRatio);
				int midIndex = row * columnCount + column;
				points[midIndex] =
					topPlane.PointAt(spanX / 2, spanY / 2).ToPoint3f();
				// The index is recomputed here instead of using midIndex, but it gives the same
				// value.
				indexLists.Last().Add(row * columnCount + column);

				row++;
				int farIndex = row * columnCount + column;
				points[farIndex] =
					topPlane.PointAt(spanX, spanY).ToPoint3f();
				indexLists.Last().Add(row * columnCount + column);

				row++;
				int taperIndex = row * columnCount + column;
				points[taperIndex] =
					frame.PointAt(miter * (builder.HalfRatio + spanX / miter - builder.TaperRatio), builder.OffsetRatio + spanY).ToPoint3f();
				indexLists.Last().Add(row * columnCount + column);

				row++;
				int shrinkIndex = row * columnCount + column;
				points[shrinkIndex] =
					frame.PointAt(
										  miter * builder.ShrinkRatio * -Math.Cos(builder.QuarterTurnAngle),
										  -Math.Sin(builder.QuarterTurnAngle) * builder.ShrinkRatio).ToPoint3f();
				indexLists[1].Add(shrinkIndex);
				indexLists.Last().Add(shrinkIndex);

				// Row 8 repeats row 0 of the same column, so each section outline ends where it
				// starts.
				row++;
				//close contour for easier planarity check
				points[row * columnCount + column] =
					points[column];
			}
			// The per-frame list of frame 0 has eight entries, so rows 0 to 7 of the last column
			// repeat the first section. closingRow then ends at 8 for the closing point.
			int closingRow = 0;
			foreach(int sourceIndex in indexLists[2]) {
				int targetIndex = closingRow * columnCount + lastColumn;
				points[targetIndex] = points[sourceIndex];
				closingRow++;
			}
			int closeIndex = closingRow * columnCount + lastColumn;
			points[closeIndex] = points[indexLists[2][0]]; //close contour for easier planarity check
			return points;
		}
		
		/// <summary>
		/// Non-kink frames scale by 1. For a kink, the angle between the neighbouring frame origins
		/// is measured in the reference plane, with the neighbours wrapping around the frame array.
		/// The last frame uses the origin of frame 0 as its corner.
		/// </summary>
		static float GetAngleScale(PipeFrameBuilder builder, int index) {
			if(builder.KinkIndices == null || !builder.KinkIndices.Contains(index))
				return 1;
			var corner =
				index == builder.Frames.Length - 1
					? builder.Frames[0].Origin
					: builder.Frames[index].Origin;
			var toPrevious =
				builder.Frames[index - 1 < 0 ? builder.Frames.Length - 1 : index - 1].Origin - corner;
			var toNext =
				builder.Frames[(index + 1) % builder.Frames.Length].Origin - corner;

			double angle = Vector3d.VectorAngle(toPrevious, toNext, builder.ReferencePlane);
			// Both branches reduce to 1 / |sin(angle / 2)|. A straight run (angle π) gives 1, and
			// a right-angle corner (π/2) gives about 1.414. Angles near 0 or 2π make the factor
			// very large.
			return 
				angle > HalfPi*2
					? (float)Math.Abs(1 / Math.Cos(angle / 2 - HalfPi))
					: (float)Math.Abs(1 / Math.Sin(angle / 2 - HalfPi*2));
		}
		/// <summary>
		/// The rotation axis is perpendicular to both vectors, so the vector turns inside the plane
		/// they span. Positive angles turn it toward reference. Vector3d is a struct, so the
		/// caller's vector is left unchanged.
		/// </summary>
		static Vector3f RotateVector(double angle, Vector3d vector, Vector3d reference) {
			reference = Vector3d.CrossProduct(vector, reference);
			vector.Rotate(angle, reference);
			return vector.ToVector3f();
		}
		internal static ClayResult CreateBoxGeometry(FrameSettings settings) {
			// Any non-positive size or segment count stops here with an error result before a mesh
			// is built.
			if(settings == null || settings.SegmentCountU < 1 || settings.SegmentCountV < 1 || settings.SegmentCountW < 1 || settings.X <= 0 || settings.Y <= 0 || settings.Thickness <= 0)
				return new ClayResult { ErrorMessage = StringTable.GetString(223) };
			// The corners are given reversed, and MakeValid reorders them into a proper minimum
			// and maximum.
			Point3d min =
				new Point3d(settings.X / 2, settings.Y / 2, settings.Thickness / 2);
			Point3d max = new Point3d(-settings.X / 2, -settings.Y / 2,
						  -settings.Thickness / 2);
			BoundingBox box = new BoundingBox(min, max);
			box.MakeValid();
			Clay clay = CreateBoxClay(box, settings);
			// The box is centred on the world origin and the finished mesh is moved onto the construction plane.
			clay.TransformVertices(Transform.PlaneToPlane(Plane.WorldXY, settings.ConstructionPlane));

			return new ClayResult() {
				Clays = new[] { clay }
			};
		}
		static Clay CreateBoxClay(BoundingBox box, FrameSettings settings) {
			return new Clay(Mesh.CreateFromBox(box, settings.SegmentCountU, settings.SegmentCountV, settings.SegmentCountW));
		}
		/// <summary>
		/// A grid of U by V cells needs (U + 1) by (V + 1) points, which is why each count is
		/// raised by one.
		/// </summary>
		internal static ClayResult CreateGridGeometry(WorldPlaneSettings settings) {
			if(settings.GridCountU < 1 || settings.GridCountV < 1)
				return new ClayResult { ErrorMessage = StringTable.GetString(280) };
			ClayMeshBuilder meshBuilder = new ClayMeshBuilder(CreateGridPoints(settings),
				settings.GridCountU + 1, settings.GridCountV + 1,
				ClayMeshBuilder.WrapMode.None, -1, -1);
			Clay clay = meshBuilder.Clay;
			clay.TransformVertices(Transform.PlaneToPlane(Plane.WorldXY, settings.ConstructionPlane));
			return new ClayResult {
				Clays = new[] { clay }
			};
		}
	}
}
