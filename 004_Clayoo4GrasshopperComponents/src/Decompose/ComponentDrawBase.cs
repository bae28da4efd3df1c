/*
 * Base for the draw components, which label mesh elements with their indices in the Rhino
 * viewport. The component takes one clay object as input and registers no outputs. Subclasses fill
 * _positions and _normals with one entry per element. DrawViewportWires then writes a label made
 * of the element type name and its index at each position whose normal faces the camera.
 */
using System.Collections.Generic;
using LocalizationGlobal.Localization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Clayoo4Grasshopper.Parameters;
using Clay4Rhino.DocObjects;
using Clay4Rhino;

namespace Clayoo4Grasshopper.Components.Decompose
{
	public class ComponentDrawBase : ComponentBase
	{
		#region Private Members
		/// <summary>
		/// Input slot position returned by AddParameter, read by GetInputParameters.
		/// </summary>
		protected int _inClayObject;
		protected ClayObjectBase _inputClayObject;

		/// <summary>
		/// Parallel lists: entry i of each belongs to element i. The draw loop indexes _normals by
		/// the count of _positions, so _normals must be at least as long.
		/// </summary>
		protected List<Vector3d> _normals;
		protected List<Point3d> _positions;
		/// <summary>
		/// Text height passed to Draw2dText for each label.
		/// </summary>
		private const int _size = 18;

		private string _drawType;
		/// <summary>
		/// 0.4π radians, which is 72 degrees. A label is drawn only when its normal lies within
		/// this angle of the direction back toward the camera.
		/// </summary>
		private const double _maxViewAngle = 1.2566370614359172;

		#endregion
		#region Constructors
		public ComponentDrawBase(string name, string nickName, string description, string drawType) 
			: base(name,nickName, description, Localize.sDraw)
		{
			_drawType = drawType;
			_positions = new List<Point3d>();
			_normals = new List<Vector3d>();
		}

		public override void DrawViewportWires(IGH_PreviewArgs args)
		{
	
			for (int i = 0; i<_positions.Count ; i++)
			{
				// Negating CameraDirection gives the direction from the scene toward the viewer. A
				// normal pointing straight at the camera gives an angle of 0 and is labelled,
				// while one at right angles gives about 1.571 and is hidden.
				if (Vector3d.VectorAngle(_normals[i], -args.Viewport.CameraDirection) < _maxViewAngle)
				{
					// Labels read like "<type> 5". The true argument centres the text on the
					// point.
					args.Display.Draw2dText(string.Format("{0} {1}", _drawType, i), System.Drawing.Color.Black, _positions[i], true, _size);
				}
			}
			base.DrawViewportWires(args);
		}
		#endregion

		#region Overridden ComponentBase Methods

		protected override bool CheckInputParameters()
		{
			if (_inputClayObject == null)
			{
				AddParameterError(Localize.sClay_Object);
				return false;
			}

			return true;
		}

		protected override bool GetInputParameters(IGH_DataAccess DA)
		{
			if (!DA.GetData(_inClayObject, ref _inputClayObject))
				return false;

			return true;
		}

		protected override void InitializeInputParameters()
		{
			// Cleared before input is read, so a clay object from an earlier solve is not reused
			// when no new one arrives.
			_inputClayObject = null;
		}

		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			_inClayObject = pManager.AddParameter(new ParameterClayObject());
		}

		/// <summary>
		/// Left empty because these components only draw in the viewport.
		/// </summary>
		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
		}

		protected override void SetOutputParameters(IGH_DataAccess DA)
		{

		}
		#endregion
	}
}
