/*
 * Result object wrapping a table from an integer key to a list of integers.
 */
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;

namespace ClayMeshing
{
	internal class ParameterLookup : ResultBase
	{
		internal System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> LookupTable;
	}
}
