/*
 * Lets the user pick a point on a clay mesh's edge or vertex and records it as one end of an edge
 * division in EdgeDivisionParameters. Construction builds Rhino meshes, edge curves and vertex
 * point clouds for the clays. When the parameters already hold a first pick, only the edges of the
 * faces around that pick are offered, with a map back to the clay's edge indices. While GetPoint
 * runs, each mouse move finds the nearest edge under the cursor and may snap to a vertex or
 * midpoint. Dynamic draw refreshes the pixel-based snap tolerance and draws the candidate, and
 * TryPick writes the result into the first free slot.
 */
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using System.Collections.Generic;
using System.Drawing;
using ClayKernel.Geometry;
using Gumballs;
using Rhino.ApplicationSettings;
using Rhino.Collections;
using Rhino.Geometry.Intersect;
using Point = System.Drawing.Point;

namespace Clay4Rhino.Input
{
	/// <summary>
	/// Class for obtaining a 3D point from edge or vertex, as an edge division
	/// </summary>
	public class GetPointOnEdgesToDivide
	{
		#region Fields

		/// <summary>
		/// Division parameters that pick candidates depend on; when its Clay is set, Init restricts
		/// the offered edges to those around its first vertex or edge.
		/// </summary>
		internal EdgeDivisionParameters PickState;

		/// <summary>
		/// Get internal vertex index.
		/// </summary>
		public int InternalVertexIndex;

		/// <summary>
		/// Sensibility method of detection in pixels
		/// </summary>
		protected const int SENSIBILITY_DISTANCE_PIXELS = 15;

		/// <summary>
		/// Clays that can be picked from; the index stored in _surfaceIndex refers to this list.
		/// </summary>
		private readonly List<Clay> ListClay;

		/// <summary>
		/// Interactive point getter built in Init, whose mouse-move and draw events drive the
		/// picking state below.
		/// </summary>
		private GetPoint GetPoint1;

		/// <summary>
		/// Set by UpdateIndex when the candidate was snapped to a vertex, which makes TryPick fill
		/// a vertex slot instead of an edge slot.
		/// </summary>
		private bool _isVertex;

		/// <summary>
		/// Index of the hovered clay, reset to -1 on every mouse move; TryPick returns false while
		/// it stays -1.
		/// </summary>
		private int _surfaceIndex;

		/// <summary>
		/// Edge index in the clay's own numbering, already translated through _edgesNurbsCurves
		/// when that map exists.
		/// </summary>
		private int _edgeIndex;

		/// <summary>
		/// Current candidate point, which keeps its last value when a mouse move finds nothing.
		/// </summary>
		private Point3d _vertexPoint3D;

		/// <summary>
		/// One point cloud of vertex locations per clay, used for nearest-vertex snapping.
		/// </summary>
		private List<PointCloud> _vertexAux;

		/// <summary>
		/// Snap distance in world units, recomputed in each dynamic draw from 15 pixels. It starts
		/// at 0, so no vertex or midpoint snap can succeed before the first draw.
		/// </summary>
		private double _tol;

		/// <summary>
		/// Edge curves per clay, or a single restricted list when a first pick exists.
		/// </summary>
		private List<List<Curve>> _curves;

		/// <summary>
		/// The delimiter position.
		/// </summary>
		private Point3d _delimiterPos;

		/// <summary>
		/// Tolerance for comparing points with Point3d.Unset.
		/// </summary>
		private const double epsilon = 0.001;

		/// <summary>
		/// Location of mesh triangles
		/// </summary>
		private List<Mesh> _meshes;

		/// <summary>
		/// Maps a curve's position in the restricted list to its clay edge index; it is null when
		/// every edge of every clay is offered.
		/// </summary>
		private Dictionary<int, int> _edgesNurbsCurves;
		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets a value indicating whether this instance is vertex.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is vertex; otherwise, <c>false</c>.
		/// </value>
		public bool IsVertex
		{
			get { return _isVertex; }
            set { _isVertex = value; }
		}

		/// <summary>
		/// Gets or sets the index of the edge.
		/// </summary>
		/// <value>
		/// The index of the edge.
		/// </value>
		public int EdgeIndex
		{
			get { return this._edgeIndex; }
            set { this._edgeIndex = value; }
		}

		/// <summary>
		/// Gets or sets the index of the surface.
		/// </summary>
		/// <value>
		/// The index of the surface.
		/// </value>
		public int SurfaceIndex
		{
			get { return _surfaceIndex; }
            set { _surfaceIndex = value; }
		}

		/// <summary>
		/// Gets or sets the vertex point3d.
		/// </summary>
		/// <value>
		/// The vertex point3d.
		/// </value>
		public Point3d VertexPoint3D
		{
			get { return this._vertexPoint3D; }
            set { this._vertexPoint3D = value; }
		}

		/// <summary>
		/// Gets or sets the curves.
		/// </summary>
		/// <value>
		/// The curves.
		/// </value>
		public List<List<Curve>> Curves
		{
			get { return this._curves; }
            set { this._curves = value; }
		}

		/// <summary>
		/// Sets the delimiter position.
		/// </summary>
		/// <value>
		/// The delimiter position.
		/// </value>
		internal Point3d DragAnchor
		{
            // Write-only; gives the start of the yellow guide line drawn from the first pick to
            // the cursor.
            set { this._delimiterPos = value; }
		}
		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="GetPointOnEdgesToDivide" /> class.
		/// </summary>
		/// <param name="clays">The clays.</param>
		internal GetPointOnEdgesToDivide(List<Clay> clays)
		{
			this.ListClay = clays;
			// The default parameters are used through their Copy.
			PickState = new EdgeDivisionParameters().Copy;
			Init();
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="GetPointOnEdgesToDivide"/> class.
		/// </summary>
		/// <param name="clayMesh">The clay mesh.</param>
		/// <param name="sp">The sp.</param>
		internal GetPointOnEdgesToDivide(Clay clayMesh, EdgeDivisionParameters sp)
		{
			// Only a single clay is offered here, matching the single curve list that Init builds
			// when sp already holds a first pick.
			this.ListClay = new List<Clay>(){clayMesh};
			PickState = sp;
			Init();
		}

		#region Methods

		/// <summary>
		/// Initializes and displays the 3D point, using a mouse click to indicate its location.
		/// </summary>
		internal bool TryPick(ref EdgeDivisionParameters sp)
		{
			// Selection handling is switched off while Get runs and switched back on afterwards,
			// whatever the result.
			SelectionCallback.Instance.IsSelectionActive = false;
			var preGetPoint = this.GetPoint1.Get();
            SelectionCallback.Instance.IsSelectionActive = true;
			// Any other result, such as a cancel or an empty Enter (AcceptNothing is on), returns
			// false and leaves sp unchanged.
			if (preGetPoint == GetResult.Point)
			{
				if (_surfaceIndex == -1)
                    return false;
				if (sp.Clay == null)
                    sp.Clay = ListClay[_surfaceIndex];
				// The first slot is free only while it holds neither a vertex nor an edge;
				// otherwise the second slot is filled. For example, with EdgeIndex1 = -1 and
				// IsVertex1 false, an edge pick sets PBreak1 and EdgeIndex1.
				if (this.IsVertex)
                    if (!sp.IsVertex1 && sp.EdgeIndex1 == -1)
					{
                        sp.IsVertex1 = true;
                        sp.VertexIndex1 = InternalVertexIndex;
					}
                    else
					{
                        sp.IsVertex2 = true;
                        sp.VertexIndex2 = InternalVertexIndex;
					}
				else
                    if (sp.EdgeIndex1 < 0 && !sp.IsVertex1)
					{
                        sp.PBreak1 = VertexPoint3D;
                        sp.EdgeIndex1 = EdgeIndex;
					}
					else
					{
                        sp.PBreak2 = VertexPoint3D;
                        sp.EdgeIndex2 = EdgeIndex;
					}
				// The accepted point becomes the anchor of the guide line for the next pick.
				if (!this.VertexPoint3D.EpsilonEquals(Point3d.Unset, epsilon))
                    _delimiterPos = VertexPoint3D;
				return true;
            }
			return false;
        }

		/// <summary>
		/// Turns viewport display attributes into a picking mode. Two named modes are matched
		/// first, then shaded modes (with or without X-ray), then unshaded modes by whether curves
		/// are shown.
		/// </summary>
		private static GetPointOnEdgesToDivide.SurfaceDisplayMode GetDisplayMode(DisplayPipelineAttributes vpDisplayAttributesMode)
		{
                // The English name is compared with localized strings taken from the string table.
                if (vpDisplayAttributesMode.EnglishName == StringTable.GetString(8553))
				{
                    return GetPointOnEdgesToDivide.SurfaceDisplayMode.ByNameA;
				}
                if (vpDisplayAttributesMode.EnglishName == StringTable.GetString(8570))
				{
                    return GetPointOnEdgesToDivide.SurfaceDisplayMode.ByNameB;
				}
                if (vpDisplayAttributesMode.ShadingEnabled)
			{
                    if (!vpDisplayAttributesMode.XrayAllObjects)
				{
                    return GetPointOnEdgesToDivide.SurfaceDisplayMode.ShadedNoXray;
				}
				return GetPointOnEdgesToDivide.SurfaceDisplayMode.ShadedXray;
            }
			if (!vpDisplayAttributesMode.ShowCurves)
            {
                return GetPointOnEdgesToDivide.SurfaceDisplayMode.CurvesHidden;
			}
			return GetPointOnEdgesToDivide.SurfaceDisplayMode.CurvesShown;
        }

		private static GetPointOnEdgesToDivide.SurfaceDisplayMode GetCurrentView()
		{
			return GetDisplayMode(RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.DisplayMode.DisplayAttributes);
        }

		/// <summary>
		/// Initializes this instance.
		/// </summary>
		private void Init()
		{
			this._meshes = new List<Mesh>();
			for (int index = 0; index < ListClay.Count; index++)
			{
				int[] factorQuad;
				Dictionary<int, List<int>> edgesType;
				// Clays whose conversion returns null add no mesh.
				var result = ListClay[index].ToRhinoMesh(out factorQuad, out edgesType);
                    if (result != null)
					_meshes.Add(result);
            }

                // Without a first pick, every edge of every clay becomes a two-point curve, in the
                // clay's edge order, so a curve's index equals its edge index.
                if (PickState.Clay == null)
			{
                Curves = new List<List<Curve>>();
				for (int index = 0; index < ListClay.Count; index++)
				{
					var auxEdges = new List<Curve>();
					foreach (var polyCurve in convertEdges2Curves(ListClay[index]))
						auxEdges.Add(polyCurve.ToNurbsCurve());
					Curves.Add(auxEdges);
				}
			}
			else
            {
                Curves = new List<List<Curve>>();
				var auxEdges = new List<Curve>();
                _edgesNurbsCurves = new Dictionary<int, int>();
				List<PolylineCurve> pcs;
                var auxIndexEdges = new HashSet<int>();
                    // Around a first vertex, the offered edges are those of every face touching an
                    // edge at that vertex, minus the vertex's own edges. Those edges are excluded
                    // because they end at the first point.
                    if (PickState.IsVertex1)
				{
                    var facesCorner = new List<int>();
                        for (int i = 0; i < PickState.Clay.Vertices[PickState.VertexIndex1].CurrentEdges; i++)
                        facesCorner.Add(PickState.Clay.Vertices[PickState.VertexIndex1].Edges[i]);
                    var edgesAdj = new List<int>();
					foreach (var corner in facesCorner)
					{
						for (int i = 0; i < PickState.Clay.Edges[corner].FacesAdj; i++)
							edgesAdj.Add(PickState.Clay.Edges[corner].Faces[i]);
					}
					foreach (var face in edgesAdj)
					{
						for (int i = 0; i < PickState.Clay.Faces[face].CurrentEdges; i++)
							auxIndexEdges.Add(PickState.Clay.Faces[face].Edges[i]);
					}
					for (var index = 0; index < facesCorner.Count; index++)
						auxIndexEdges.Remove(facesCorner[index]);

					pcs = getPolyLines(PickState.Clay, auxIndexEdges);
				}
				else
				{
                    var edgesAdj = new List<int>();
                        for (int i = 0; i < PickState.Clay.Edges[PickState.EdgeIndex1].FacesAdj; i++)
                        edgesAdj.Add(PickState.Clay.Edges[PickState.EdgeIndex1].Faces[i]);
                    foreach (var face in edgesAdj)
					{
						for (int i = 0; i < PickState.Clay.Faces[face].CurrentEdges; i++)
							auxIndexEdges.Add(PickState.Clay.Faces[face].Edges[i]);
					}
					// Around a first edge, the offered edges are those of its adjacent faces,
					// minus the edge itself.
					auxIndexEdges.Remove(PickState.EdgeIndex1);
					pcs = getPolyLines(PickState.Clay, auxIndexEdges);
				}

				// The loop walks the same HashSet as getPolyLines did without modifying it, so
				// position cont in pcs and the key cont in the map both refer to the same edge
				// index.
				int cont = 0;
				foreach (var index in auxIndexEdges)
				{
					_edgesNurbsCurves.Add(cont, index);
					auxEdges.Add(pcs[cont].ToNurbsCurve());
					cont++;
				}

				Curves.Add(auxEdges);
			}
            GetPoint1 = new GetPoint();
            GetPoint1.SetCommandPrompt(LocalizationGlobal.Localization.Localize.sPick_a_point_to_divide);
            GetPoint1.AcceptNothing(true);
            GetPoint1.PermitOrthoSnap(false);
            GetPoint1.PermitObjectSnap(false);
            // Together with the disabled ortho and object snaps, points follow the cursor's own
            // position; vertex and midpoint snapping are handled in UpdateIndex instead.
            GetPoint1.ConstrainToTargetPlane();
            _vertexAux = new List<PointCloud>();
			for (int index = 0; index < ListClay.Count; index++)
			{
				Point3d[] vertices;
				vertices = new Point3d[ListClay[index].Vertices.Length];
                for (int i = 0; i < ListClay[index].Vertices.Length; i++)
                    vertices[i] = new Point3d(ListClay[index].Vertices[i].Location);
                var pointCloud = new PointCloud(vertices);
				_vertexAux.Add(pointCloud);
			}
			{
				GetPoint1.MouseMove += new EventHandler<GetPointMouseEventArgs>(Example_MouseMove);
				GetPoint1.DynamicDraw += new EventHandler<GetPointDrawEventArgs>(Example_DynamicDraw);
			}
        }

        private List<PolylineCurve> convertEdges2Curves(Clay clay) {
			var curves = new List<PolylineCurve>();
			foreach (var edge in clay.Edges) {
				var polyline = new Polyline();
				polyline.Add(clay.Vertices[edge.I].Location);
				polyline.Add(clay.Vertices[edge.J].Location);
				curves.Add(new PolylineCurve(polyline));
			}
			return curves;
		}

		/// <summary>
		/// Same as convertEdges2Curves, but only for the given edge indices, in the set's
		/// enumeration order.
		/// </summary>
		private List<PolylineCurve> getPolyLines(Clay clay, HashSet<int> indexEdges)
		{
			var curves = new List<PolylineCurve>();
			foreach (var index in indexEdges)
			{
				var polyline = new Polyline();
				polyline.Add(clay.Vertices[clay.Edges[index].I].Location);
				polyline.Add(clay.Vertices[clay.Edges[index].J].Location);
				curves.Add(new PolylineCurve(polyline));
			}
			return curves;
		}

		/// <summary>
		/// Clears the hit before each search, so a move that finds no edge leaves TryPick returning
		/// false.
		/// </summary>
		private void Example_MouseMove(object sender, GetPointMouseEventArgs e)
		{
			_surfaceIndex = -1;
			_edgeIndex = -1;
			Point window_point = e.WindowPoint;
			Line frust_line;
			// The frustum line runs through the cursor pixel from the near to the far clipping
			// plane.
			e.Viewport.GetFrustumLine(window_point.X, window_point.Y, out frust_line);
			UpdateIndex(frust_line);
		}

		/// <summary>
		/// Chooses the hovered edge and candidate point for the cursor's frustum line, then applies
		/// vertex and midpoint snapping.
		/// </summary>
		private void UpdateIndex(Line meshLine)
		{
            Point3d cameraLocation = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.CameraLocation;
			var dist = Double.MaxValue;
			_isVertex = false;
			// When the view shows curves, the edge with the smallest gap to the line is chosen
			// directly across all clays.
			if (GetCurrentView() == GetPointOnEdgesToDivide.SurfaceDisplayMode.CurvesShown)
			{
				for (int index = 0; index < _meshes.Count; index++)
				{
					Point3d closestPoint, pointCurve;
					int curveIndex;
					if (meshLine.ToNurbsCurve().ClosestPoints(Curves[index], out closestPoint, out pointCurve, out curveIndex))
					{
						var cDist = closestPoint.DistanceTo(pointCurve);
						if (cDist < dist)
						{
							dist = cDist;
							_surfaceIndex = index;
							_edgeIndex = _edgesNurbsCurves == null ? curveIndex : _edgesNurbsCurves[curveIndex];
							_vertexPoint3D = pointCurve;
						}
					}
				}
			}
			else
			{
				// In the other modes, the line is intersected with each mesh and the hit nearest
				// the camera wins. The closest edge on that hit's clay is then used, so edges
				// hidden behind faces are not chosen.
				Point3d closestPoint = Point3d.Unset;
				var minDist = Double.MaxValue;
				var nCurve = -1;
				for (var index = 0; index < _meshes.Count; index++)
				{
					int[] aux;
					foreach (var point in Intersection.MeshLine(_meshes[index], meshLine, out aux))
					{
						var cDist = point.DistanceTo(cameraLocation);
						if (cDist < minDist)
						{
							minDist = cDist;
							closestPoint = point;
							nCurve = index;
						}
					}
				}
				if (closestPoint != Point3d.Unset)
				{
					minDist = Double.MaxValue;
					var curves = Curves[nCurve];
					for (var index = 0; index < curves.Count; index++)
					{
						var curve = curves[index];
						double paramAux;
						if (curve.ClosestPoint(closestPoint, out paramAux))
						{
							var pAux = curve.PointAt(paramAux);
							var cDist = pAux.DistanceTo(closestPoint);
							if (cDist < minDist)
							{
								minDist = cDist;
								_surfaceIndex = nCurve;
								_edgeIndex = _edgesNurbsCurves == null ? index : _edgesNurbsCurves[index];
								_vertexPoint3D = pAux;
							}
						}
					}
				}
			}
			// If nothing was found, for example when the line misses every mesh, the method falls
			// back to the nearest edge to the line.
			if (_edgeIndex < 0)
			{
				double minDist = Double.MaxValue;
				int index = 0;
				while (index < _meshes.Count)
				{
					Point3d closestPoint, pointCurve;
					int curveIndex;
					if (meshLine.ToNurbsCurve().ClosestPoints(Curves[index], out closestPoint, out pointCurve, out curveIndex))
					{
						var cDist = pointCurve.DistanceTo(closestPoint);
						if (cDist < minDist)
						{
							minDist = cDist;
							_surfaceIndex = index;
							_edgeIndex = _edgesNurbsCurves == null ? curveIndex : _edgesNurbsCurves[curveIndex];
							_vertexPoint3D = pointCurve;
						}
					}
					index++;
				}
			}
			// Vertex snapping runs only when the Point or Vertex object snap mode is on. It moves
			// the candidate onto the nearest vertex of the same clay if that vertex lies within
			// _tol.
			if ((_surfaceIndex > -1 && (ModelAidSettings.OsnapModes.HasFlag(OsnapModes.Point) || ModelAidSettings.OsnapModes.HasFlag(OsnapModes.Vertex))))
			{
				var indexV = _vertexAux[_surfaceIndex].ClosestPoint(_vertexPoint3D);
				Point3d pointVertex = _vertexAux[_surfaceIndex][indexV].Location;
				if (pointVertex.DistanceTo(VertexPoint3D) < _tol)
				{
					_isVertex = true;
					InternalVertexIndex = indexV;
					_vertexPoint3D = _vertexAux[_surfaceIndex][indexV].Location;
				}
			}
			// Midpoint snapping runs after vertex snapping and can override it, clearing
			// _isVertex. With the edge map present, the midpoint nearest to the candidate among
			// all offered curves is used instead of the hovered edge's own midpoint.
			if (_surfaceIndex > -1 && _edgeIndex > -1 && ModelAidSettings.OsnapModes.HasFlag(OsnapModes.Midpoint))
			{
				Point3d mid = new Point3d(Point3d.Unset);
				if (_edgesNurbsCurves == null)
				{
					var curve = Curves[_surfaceIndex][_edgeIndex];
					mid = (curve.PointAtEnd + curve.PointAtStart) / 2;
				}
				else
				{
					var minM = double.MaxValue;
					foreach (var curve in Curves[0])
					{
						var pMid = (curve.PointAtStart + curve.PointAtEnd) / 2;
						var dM = pMid.DistanceTo(_vertexPoint3D);
						if (dM < minM)
						{
							minM = dM;
							mid = pMid;
						}
					}
				}
				if (mid != Point3d.Unset)
				{
					Point3d pointVertex = _vertexPoint3D;
					if (pointVertex.DistanceTo(mid) < _tol)
					{
						_isVertex = false;
						_vertexPoint3D = mid;
					}
				}
			}
		}

		/// <summary>
		/// Draws the candidate and refreshes _tol from the current zoom.
		/// </summary>
		private void Example_DynamicDraw(object sender, GetPointDrawEventArgs e)
		{
			double vpScale;
			// The scale is in pixels per world unit at the candidate. For example, at 30 pixels
			// per unit the tolerance becomes 15 / 30 = 0.5 units; near-zero scales are skipped so
			// the division cannot blow up.
			if (e.Viewport.GetWorldToScreenScale(_vertexPoint3D, out vpScale))
			{
                    if (vpScale > RhinoMath.SqrtEpsilon)
				{
                    _tol = SENSIBILITY_DISTANCE_PIXELS / vpScale;
				}
			}
			// Vertex snaps are drawn with a larger marker (8) than edge points (5).
			e.Display.DrawPoint(_vertexPoint3D, PointStyle.RoundControlPoint, _isVertex ? 8 : 5, Color.Red);
			// The guide line appears only during a second pick, once an anchor other than
			// Point3d.Unset has been set.
			if (PickState.Clay != null)
                    if (!_delimiterPos.EpsilonEquals(Point3d.Unset, epsilon))
				{
                    e.Display.DrawLine(new Line(_delimiterPos, _vertexPoint3D), Color.Yellow);
				}
        }
		#endregion

		#region Nested Types

		/// <summary>
		/// Only CurvesShown chooses picking by distance to curves; every other value uses the mesh
		/// intersection path.
		/// </summary>
		enum SurfaceDisplayMode
		{
			CurvesHidden,
			ByNameA,
			ShadedNoXray,
			ByNameB,
			ShadedXray,
			CurvesShown
		}

		#endregion
	}
}
