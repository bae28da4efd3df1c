/*
 * Exception type that only passes its message to Exception.
 */
using System;

namespace ClayMeshing
{
	internal class SurfaceLoadException : Exception
	{
		public SurfaceLoadException(String message)
			: base(message)
		{
		}
	}
}
