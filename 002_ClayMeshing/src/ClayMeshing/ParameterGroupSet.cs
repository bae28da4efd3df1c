/*
 * Result object holding primary and secondary groups, each a list of integer lists, plus
 * ResultBase's error state.
 */
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;

namespace ClayMeshing
{
	internal class ParameterGroupSet : ResultBase
	{
		internal System.Collections.Generic.List<System.Collections.Generic.List<int>> PrimaryGroups;

		internal System.Collections.Generic.List<System.Collections.Generic.List<int>> SecondaryGroups;
	}
}
