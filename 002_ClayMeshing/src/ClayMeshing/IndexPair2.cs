/*
 * Result object pairing a list of start indices with a list of end indices.
 */
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;

namespace ClayMeshing
{
	internal class IndexPair2 : ResultBase
	{
		internal System.Collections.Generic.List<int> StartIndices;

		internal System.Collections.Generic.List<int> EndIndices;
	}
}
