/*
 * Puts interactive gumballs on every input curve of a multiple-pipe view model and writes each
 * drag back into that model. Each curve gets six handles: two rotation gumballs and two radius
 * gumballs at its second and second-to-last planes, and two on-curve handles that mark its start
 * and end distances. Each handle kind has a pair of dictionaries. One maps a handle to its curve
 * index, so a handler can find the pipe that was touched. The other maps an index to its start/end
 * pair, so the handler can tell which end moved. Only the selected pipe's rotation and radius
 * handles are enabled, and the constructor's init order matters because ChangeActivePipe reads the
 * on-curve pairs and their saved color.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using ClayKernel;
using ClayKernel.Ctor;
using ClayToNurbs;

using Rhino;

using Rhino.Geometry;
using Rhino.Display;

using Clay4Rhino.Gumballs;
using Clay4Rhino.Commands.Creation.MultiplePipe;

using Plane = Rhino.Geometry.Plane;
using Rhino.UI;
using System.Windows.Forms;

namespace Gumballs
{
	internal class MultiplePipeEditor : IDisposable
	{
		#region Private variables

		MultiplepipeViewModel _vm;
		int _selectedPipeIndex;

		/// <summary>
		/// Maps each rotation gumball to its curve index; _dictGumballCurves holds the same
		/// gumballs as start/end pairs keyed by that index.
		/// </summary>
		Dictionary<RotationGumball2, int> _gumballCurvesDict;
		Dictionary<int, Tuple<RotationGumball2, RotationGumball2>> _dictGumballCurves;

		Dictionary<GumballOnCurve, int> _gumballCurvesDistanceDict;
		Dictionary<int, Tuple<GumballOnCurve, GumballOnCurve>> _dictGumballCurvesDistance;

		Dictionary<Gumball1D, int> _gumballAplitudeDict;
		Dictionary<int, Tuple<Gumball1D, Gumball1D>> _dictGumballAmplitude;

		/// <summary>
		/// Color the on-curve handles show when their pipe is not selected, read from the first
		/// start handle when the handles are created.
		/// </summary>
		Color _originalColor;

		#endregion

		#region Constructor 

		/// <summary>
		/// Init calls must precede ChangeActivePipe(0, true), because that call indexes every pair
		/// dictionary at 0. With no input curves, InputCurvesGumball1DInit throws
		/// KeyNotFoundException when it reads entry 0.
		/// </summary>
		internal MultiplePipeEditor(ref MultiplepipeViewModel multiPipeVM)
		{
			_vm = multiPipeVM;

			/// Dictionaries				
			_gumballCurvesDict = new Dictionary<RotationGumball2, int>();
			_gumballCurvesDistanceDict = new Dictionary<GumballOnCurve, int>();
			_gumballAplitudeDict = new Dictionary<Gumball1D, int>();

			_dictGumballCurves = new Dictionary<int, Tuple<RotationGumball2, RotationGumball2>>();
			_dictGumballCurvesDistance = new Dictionary<int, Tuple<GumballOnCurve, GumballOnCurve>>();
			_dictGumballAmplitude = new Dictionary<int, Tuple<Gumball1D, Gumball1D>>();

			Gumballs(true);
			AplitudeGumballInit();
			CurveGeometryGumballInit();
			InputCurvesGumball1DInit();

			// _selectedPipeIndex is still 0 here, so only the forced flag runs the
			// highlight-and-enable branch and repositions pipe 0's handles.
			ChangeActivePipe(0, true);
			_vm.SelectedIndex = _selectedPipeIndex;
		}

		#endregion

		#region Public methods

		public void Dispose()
		{
			// Detaching the overlay handler first stops the curves from being drawn while the
			// gumballs are being released.
			Gumballs(false);				
			InputCurvesGumball1DDispose();
			AplitudeGumballDispose();
			CurveGeometryGumballDispose();
		}

		/// <summary>
		/// Refreshes all handles for each curve, so it expects a dictionary entry for every index
		/// up to the current InputCurves count.
		/// </summary>
		internal void UpdateCurves()
		{
			for (int i = 0; i < _vm.InputCurves.Count; i++)
			{
				InputCurvesGumball1DUpdate(i);
				CurveGeometryGumballUpdate(i);
				AxisGumballUpdate(i);
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// The order is fixed: UpdateGumballAxisState acts on _selectedPipeIndex, so the old pipe
		/// is restored and disabled before the index changes, and the new pipe is highlighted and
		/// enabled after. With idx equal to the current index and no force flag, only the redraw
		/// runs.
		/// </summary>
		private void ChangeActivePipe(int idx, bool updateGumball = false)
		{
			if (idx != _selectedPipeIndex || updateGumball)
			{
				_dictGumballCurvesDistance[_selectedPipeIndex].Item1.Color = _originalColor;
				_dictGumballCurvesDistance[_selectedPipeIndex].Item2.Color = _originalColor;

				UpdateGumballAxisState(false);

				_selectedPipeIndex = idx;
				_vm.SelectedIndex = _selectedPipeIndex;

				_dictGumballCurvesDistance[_selectedPipeIndex].Item1.Color = Rhino.ApplicationSettings.AppearanceSettings.SelectedObjectColor;
				_dictGumballCurvesDistance[_selectedPipeIndex].Item2.Color = Rhino.ApplicationSettings.AppearanceSettings.SelectedObjectColor;

				UpdateGumballAxisState(true);
			}

			if (updateGumball)
			{
				InputCurvesGumball1DUpdate(idx);
				AxisGumballUpdate(idx);
				CurveGeometryGumballUpdate(idx);
			}

			RhinoDoc.ActiveDoc.Views.ActiveView.Redraw();
		}

		/// <summary>
		/// Toggles the rotation and radius gumballs of whichever pipe is selected at call time. The
		/// on-curve handles stay enabled for all pipes.
		/// </summary>
		private void UpdateGumballAxisState(bool state)
		{
			_dictGumballCurves[_selectedPipeIndex].Item1.Enabled = state;
			_dictGumballCurves[_selectedPipeIndex].Item2.Enabled = state;

			_dictGumballAmplitude[_selectedPipeIndex].Item1.Enabled = state;
			_dictGumballAmplitude[_selectedPipeIndex].Item2.Enabled = state;
		}
	
		/// <summary>
		/// Adds or removes the handler on Rhino's static DrawOverlay event. Without the removal,
		/// the editor would keep drawing after disposal.
		/// </summary>
		private void Gumballs(bool on)
		{
			if (on) Rhino.Display.DisplayPipeline.DrawOverlay += DisplayPipeline_DrawOverlay;
			else Rhino.Display.DisplayPipeline.DrawOverlay -= DisplayPipeline_DrawOverlay;
			RhinoDoc.ActiveDoc.Views.Redraw();
		}

		private void DisplayPipeline_DrawOverlay(object sender, DrawEventArgs e)
		{
			// The selected curve is drawn 3 pixels wide in Rhino's selection color, and every
			// other curve 2 pixels wide in crimson.
			for (int i = 0; i < _vm.InputCurves.Count; i++)
			{
				if (_selectedPipeIndex == i)
				{
					e.Display.DrawCurve(_vm.InputCurves[i].InCurve, Rhino.ApplicationSettings.AppearanceSettings.SelectedObjectColor, 3);

				}
				else
				{
					e.Display.DrawCurve(_vm.InputCurves[i].InCurve, Color.Crimson, 2);
				}
			}
		}
		
		private void CurveGeometryGumballInit()
		{
			int cont = 0;
			foreach (ClayKernel.Ctor.MultiplePipe.MultiplePipeCurves crvData in _vm.InputCurves)
			{
				// Planes[1] and Planes[Count - 2] are the second and second-to-last planes, so
				// each curve needs at least two planes. Each ring's radius starts at that end's
				// pipe radius.
				RotationGumball2 gumCrv0 = new RotationGumball2(crvData.Planes[1], crvData.RadiusStart);
				gumCrv0.OnChange += GumCurvesChange;
				gumCrv0.SetOverlayMode(true);
				gumCrv0.Enabled = cont == _selectedPipeIndex;

				RotationGumball2 gumCrv1 = new RotationGumball2(crvData.Planes[crvData.Planes.Count - 2], crvData.RadiusEnd);
				gumCrv1.OnChange += GumCurvesChange;
				gumCrv1.SetOverlayMode(true);
				gumCrv1.Enabled = cont == _selectedPipeIndex;

				_gumballCurvesDict.Add(gumCrv0, cont);
				_gumballCurvesDict.Add(gumCrv1, cont);
				_dictGumballCurves.Add(cont, new Tuple<RotationGumball2, RotationGumball2>(gumCrv0, gumCrv1));					

				cont++;
			}
		}

		private void CurveGeometryGumballDispose()
		{
			foreach (KeyValuePair<int, Tuple<RotationGumball2, RotationGumball2>> kvp in _dictGumballCurves)
			{
				kvp.Value.Item1.OnChange -= GumCurvesChange;
				kvp.Value.Item1.Dispose();
				kvp.Value.Item2.OnChange -= GumCurvesChange;
				kvp.Value.Item2.Dispose();
			}

			_gumballCurvesDict.Clear();
			_dictGumballCurves.Clear();
		}

		/// <summary>
		/// A rotation drag selects its pipe, then stores the normalized angle as that curve's start
		/// or end rotation, depending on which member of the pair raised the event.
		/// </summary>
		private void GumCurvesChange(object sender, EventArgs e)
		{
			RotationGumball2 gumBall = sender as RotationGumball2;
			if (gumBall == null)
			{
				return;
			}

			int idx = _gumballCurvesDict[gumBall];

			ChangeActivePipe(idx);

			// Axis
			if (_dictGumballCurves[idx].Item1 == gumBall)
			{
				_vm.InputCurves[idx].RotationStart = gumBall.GetNormalizedAngle();
			}
			else if (_dictGumballCurves[idx].Item2 == gumBall)
			{
				_vm.InputCurves[idx].RotationEnd = gumBall.GetNormalizedAngle();
			}

			//Amplitude update
			_vm.RadiusEnd = _vm.RadiusEnd;
		}

		/// <summary>
		/// Moves both rotation gumballs back onto the curve's current end planes and radii, for use
		/// after the view model has changed the geometry.
		/// </summary>
		private void AxisGumballUpdate(int idx)
		{
			ClayKernel.Ctor.MultiplePipe.MultiplePipeCurves crvData = _vm.InputCurves[idx];

			_dictGumballCurves[idx].Item1.SetPlane(crvData.Planes[1]);
			_dictGumballCurves[idx].Item2.SetPlane(crvData.Planes[crvData.Planes.Count - 2]);
			_dictGumballCurves[idx].Item1.Radius = crvData.RadiusStart;
			_dictGumballCurves[idx].Item2.Radius = crvData.RadiusEnd;
		}

		private void AplitudeGumballInit()
		{
			int cont = 0;
			foreach (ClayKernel.Ctor.MultiplePipe.MultiplePipeCurves crvData in _vm.InputCurves)
			{					
				// At a tangent start (TangentPoint or TangentTangent) the radius handle points
				// along the plane's X axis. Otherwise it points from the plane origin toward the
				// curve's first start vertex on ClayObjects[0]'s primitive. The end uses the same
				// rule with PointTangent or TangentTangent.
				Vector3d xAxis;
				if (crvData.CurveType == ClayKernel.Ctor.MultiplePipe.MultiplePipeCurves.Type.TangentPoint ||
				   crvData.CurveType == ClayKernel.Ctor.MultiplePipe.MultiplePipeCurves.Type.TangentTangent)
				{
					xAxis = crvData.Planes[1].XAxis;
				}
				else
				{
					xAxis = (Point3d)_vm.ClayObjects[0].PrimitiveClay.Vertices[crvData.StartVertices[0]].Location - crvData.Planes[1].Origin;
				}
				Gumball1D gb0 = new Gumball1D(new Plane(crvData.Planes[1].Origin, xAxis), Gumball1D.Gumball1DMode.Radius)
				{
					Distance = crvData.RadiusStart
				};
				GumAmplitude(gb0, cont);

				if (crvData.CurveType == ClayKernel.Ctor.MultiplePipe.MultiplePipeCurves.Type.PointTangent ||
				   crvData.CurveType == ClayKernel.Ctor.MultiplePipe.MultiplePipeCurves.Type.TangentTangent)
				{
					xAxis = crvData.Planes[crvData.Planes.Count - 2].XAxis;
				}
				else
				{
					xAxis = (Point3d)_vm.ClayObjects[0].PrimitiveClay.Vertices[crvData.EndVertices[0]].Location - crvData.Planes[crvData.Planes.Count - 2].Origin;
				}
				Gumball1D gb1 = new Gumball1D(new Plane(crvData.Planes[crvData.Planes.Count - 2].Origin, xAxis), Gumball1D.Gumball1DMode.Radius)
				{
					Distance = crvData.RadiusEnd
				};
				GumAmplitude(gb1, cont);

				_dictGumballAmplitude.Add(cont, new Tuple<Gumball1D, Gumball1D>(gb0, gb1));

				cont++;
			}
		}

		/// <summary>
		/// Wires one radius handle: it reports drags, is enabled only for the selected pipe, and is
		/// registered under its curve index for the reverse lookup.
		/// </summary>
		private void GumAmplitude(Gumball1D ball, int index)
		{
			ball.OnChange += AmplitudeChange;
			ball.SwitchDisplayHandler(true);
			ball.Enabled = index == _selectedPipeIndex;
			_gumballAplitudeDict.Add(ball, index);
		}

		private void AplitudeGumballDispose()
		{
			foreach (KeyValuePair<int, Tuple<Gumball1D, Gumball1D>> kvp in _dictGumballAmplitude)
			{
				kvp.Value.Item1.OnChange -= AmplitudeChange;
				kvp.Value.Item1.Dispose();
				kvp.Value.Item2.OnChange -= AmplitudeChange;
				kvp.Value.Item2.Dispose();
			}

			_gumballAplitudeDict.Clear();
			_dictGumballAmplitude.Clear();
		}

		/// <summary>
		/// A radius drag sets the view model's start or end radius and keeps that end's rotation
		/// ring the same size.
		/// </summary>
		private void AmplitudeChange(object sender, EventArgs e)
		{
			Gumball1D gDist = sender as Gumball1D;
			if (gDist == null)
			{
				return;
			}

			int idx = _gumballAplitudeDict[gDist];
			ChangeActivePipe(idx);

			if (_dictGumballAmplitude[idx].Item1 == gDist)
			{
				_vm.RadiusStart = gDist.Distance;

				_dictGumballCurves[idx].Item1.Radius = gDist.Distance;
			}
			if (_dictGumballAmplitude[idx].Item2 == gDist)
			{
				_vm.RadiusEnd = gDist.Distance;

				_dictGumballCurves[idx].Item2.Radius = gDist.Distance;
			}

			// Both
			if (Control.ModifierKeys != Keys.Shift)
			{
				return;
			}

			_vm.RadiusStart = gDist.Distance;
			_dictGumballCurves[idx].Item1.Radius = gDist.Distance;
			_dictGumballAmplitude[idx].Item1.Distance = gDist.Distance;

			_vm.RadiusEnd = gDist.Distance;
			_dictGumballCurves[idx].Item2.Radius = gDist.Distance;
			_dictGumballAmplitude[idx].Item2.Distance = gDist.Distance;
		}

		private void InputCurvesGumball1DInit()
		{
			int cont = 0;
			foreach (ClayKernel.Ctor.MultiplePipe.MultiplePipeCurves crvData in _vm.InputCurves)
			{
				// Gumball Start - End points
				GumballOnCurve gbDist0 = new GumballOnCurve(crvData.InCurve)
				{
					Enabled = true
				};
				double paramStart;
				// LengthParameter turns an arc length into a curve parameter: the start handle
				// sits DistStart along from the start. For the end handle, a curve of length 10
				// with DistEnd 3 is placed at length 7.
				crvData.InCurve.LengthParameter(crvData.DistStart, out paramStart);
				gbDist0.CurveParameter = paramStart;
				gbDist0.OnClick += GumDistanceClick;
				gbDist0.OnChange += GumDistanceDistanceChange;
				gbDist0.MouseCallback += GumDistancePicked;
				gbDist0.ColorPointOver = Clay4Rhino.App.Settings.ClaySettings.ColorOver;
				_gumballCurvesDistanceDict.Add(gbDist0, cont);

				GumballOnCurve gbDist1 = new GumballOnCurve(crvData.InCurve)
				{
					Enabled = true
				};
				double lengthEnd = crvData.InCurve.GetLength() - crvData.DistEnd;
				double paramEnd;
				crvData.InCurve.LengthParameter(lengthEnd, out paramEnd);
				gbDist1.CurveParameter = paramEnd;
				gbDist1.OnClick += GumDistanceClick;
				gbDist1.OnChange += GumDistanceDistanceChange;
				gbDist1.MouseCallback += GumDistancePicked;
				gbDist1.ColorPointOver = Clay4Rhino.App.Settings.ClaySettings.ColorOver;
				_gumballCurvesDistanceDict.Add(gbDist1, cont);

				_dictGumballCurvesDistance.Add(cont, new Tuple<GumballOnCurve, GumballOnCurve>(gbDist0, gbDist1));
				cont++;
			}
			_originalColor = _dictGumballCurvesDistance[0].Item1.Color;
		}	
	
		private void InputCurvesGumball1DDispose()
		{
			foreach (KeyValuePair<int, Tuple<GumballOnCurve, GumballOnCurve>> kvp in _dictGumballCurvesDistance)
			{
				kvp.Value.Item1.OnChange -= GumDistanceDistanceChange;
				kvp.Value.Item1.MouseCallback -= GumDistancePicked;
				kvp.Value.Item1.Dispose();

				kvp.Value.Item2.OnChange -= GumDistanceDistanceChange;
				kvp.Value.Item2.MouseCallback -= GumDistancePicked;
				kvp.Value.Item2.Dispose();
			}
			_gumballCurvesDistanceDict.Clear();
			_dictGumballCurvesDistance.Clear();
		}

		/// <summary>
		/// Re-places the on-curve handles from the stored distances. Any parameter below the domain
		/// minimum is clamped to it for the start handle, and any above the maximum for the end
		/// handle.
		/// </summary>
		private void InputCurvesGumball1DUpdate(int idx)
		{
			ClayKernel.Ctor.MultiplePipe.MultiplePipeCurves c = _vm.InputCurves[idx];
			Tuple<GumballOnCurve, GumballOnCurve> g = _dictGumballCurvesDistance[idx];

			double distToCurveStart; 
			bool b = c.InCurve.LengthParameter(c.DistStart, out distToCurveStart);

			double distEnd;
			bool be = c.InCurve.LengthParameter(c.InCurve.GetLength() - c.DistEnd, out distEnd);

			g.Item1.CurveParameter = distToCurveStart < c.InCurve.Domain.Min ? c.InCurve.Domain.Min : distToCurveStart;
			g.Item2.CurveParameter = distEnd > c.InCurve.Domain.Max ? c.InCurve.Domain.Max : distEnd;
		}

		/// <summary>
		/// Re-aims both radius handles with the same axis rule used at creation, then restores
		/// their distances from the curve's start and end radii.
		/// </summary>
		private void CurveGeometryGumballUpdate(int idx)
		{
			double amplitude = _vm.InputCurves[idx].RadiusStart;

			Vector3d xAxis;
			if (_vm.InputCurves[idx].CurveType == ClayKernel.Ctor.MultiplePipe.MultiplePipeCurves.Type.TangentPoint ||
				_vm.InputCurves[idx].CurveType == ClayKernel.Ctor.MultiplePipe.MultiplePipeCurves.Type.TangentTangent)
			{
				xAxis = _vm.InputCurves[idx].Planes[1].XAxis;
			}
			else
			{
				xAxis = (Point3d)_vm.ClayObjects[0].PrimitiveClay.Vertices[_vm.InputCurves[idx].StartVertices[0]].Location - _vm.InputCurves[idx].Planes[1].Origin;
			}
			bool b = _dictGumballAmplitude[idx].Item1.SetPlane(new Plane(_vm.InputCurves[idx].Planes[1].Origin, xAxis), true);
			_dictGumballAmplitude[idx].Item1.Distance = amplitude;

			amplitude = _vm.InputCurves[idx].RadiusEnd;

			if (_vm.InputCurves[idx].CurveType == ClayKernel.Ctor.MultiplePipe.MultiplePipeCurves.Type.PointTangent ||
				_vm.InputCurves[idx].CurveType == ClayKernel.Ctor.MultiplePipe.MultiplePipeCurves.Type.TangentTangent)
			{
				xAxis = _vm.InputCurves[idx].Planes[_vm.InputCurves[idx].Planes.Count - 2].XAxis;
			}
			else
			{
				xAxis = (Point3d)_vm.ClayObjects[0].PrimitiveClay.Vertices[_vm.InputCurves[idx].EndVertices[0]].Location - _vm.InputCurves[idx].Planes[_vm.InputCurves[idx].Planes.Count - 2].Origin;
			}
			bool be = _dictGumballAmplitude[idx].Item2.SetPlane(new Plane(_vm.InputCurves[idx].Planes[_vm.InputCurves[idx].Planes.Count - 2].Origin, xAxis), true);
			_dictGumballAmplitude[idx].Item2.Distance = amplitude;
		}
		
		/// <summary>
		/// Picking a start handle makes the view model rotate the start vertices, and picking an
		/// end handle rotates the end vertices, after the pipe has been selected.
		/// </summary>
		private void GumDistancePicked(object sender, Rhino.UI.MouseCallbackEventArgs e)
		{
			GumballOnCurve gw = sender as GumballOnCurve;
			if (gw == null)
			{
				return;
			}

			int idx = _gumballCurvesDistanceDict[gw];
			ChangeActivePipe(idx);

			if (_dictGumballCurvesDistance[idx].Item1 == gw)
			{
				_vm.RotateStartVertices();
			}
			if (_dictGumballCurvesDistance[idx].Item2 == gw)
			{
				_vm.RotateEndVertices();
			}
		}

		/// <summary>
		/// The start distance is the arc length from the domain minimum to the handle, and the end
		/// distance is measured from the handle to the domain maximum.
		/// </summary>
		private void GumDistanceDistanceChange(object sender, EventArgs e)
		{
			GumballOnCurve gw = sender as GumballOnCurve;
			if (gw == null)
			{
				return;
			}

			int idx = _gumballCurvesDistanceDict[gw];
			ChangeActivePipe(idx);

			if (_dictGumballCurvesDistance[idx].Item1 == gw)
			{
				double distance = _vm.InputCurves[idx].InCurve.GetLength(new Interval(_vm.InputCurves[idx].InCurve.Domain.Min, gw.CurveParameter));
				// Lengths below the model's absolute tolerance are ignored. For example, with
				// tolerance 0.001 a start handle dragged onto the curve start gives length 0, and
				// DistanceStart keeps its previous value.
				if (distance < RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
				{
					return;
				}
				_vm.DistanceStart = distance;
			}
			if (_dictGumballCurvesDistance[idx].Item2 == gw)
			{
				double distance = _vm.InputCurves[idx].InCurve.GetLength(new Interval(gw.CurveParameter, _vm.InputCurves[idx].InCurve.Domain.Max));
				if (distance < RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
				{
					return;
				}
				_vm.DistanceEnd = distance;
			}				
		}

		/// <summary>
		/// A click on an on-curve handle only selects its pipe; the view model is not changed.
		/// </summary>
		private void GumDistanceClick(object sender, EventArgs e)
		{
			GumballOnCurve gw = sender as GumballOnCurve;
			if (gw == null)
			{
				return;
			}

			int idx = _gumballCurvesDistanceDict[gw];
			ChangeActivePipe(idx);
		}

		#endregion
	}
}
