using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;

namespace ClayMeshing
{
	/// <summary>
	/// Result holding one sampled point list per input curve, plus the inherited error state.
	/// </summary>
	internal class SampledCurves : ResultBase
	{
		internal System.Collections.Generic.List<System.Collections.Generic.List<Rhino.Geometry.Point3d>> Curves;

		internal SampledCurves()
		{
			// Created empty so callers can add to it without a null check.
			this.Curves = new System.Collections.Generic.List<System.Collections.Generic.List<Rhino.Geometry.Point3d>>();
		}

	}

}
