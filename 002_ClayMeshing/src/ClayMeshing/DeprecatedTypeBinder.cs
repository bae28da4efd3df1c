/*
 * Redirects type names read from a binary serialization stream to the types this build loads, and
 * rejects any others. BindToType maps the kernel's V1_1 names, and generic collections built on
 * them, to the matching V11 types. Any name it does not map goes to SurfaceType, which resolves
 * the name and returns the type only if IsSurfaceType accepts it, recursing through arrays and
 * generic arguments. A name it does not accept makes the read fail with a SerializationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Rhino.Geometry;

namespace ClayMeshing
{
  /// <summary>
  /// The formatter calls BindToType for each type named in the stream, passing the assembly and
  /// type names as they were written.
  /// </summary>
  internal class DeprecatedTypeBinder : System.Runtime.Serialization.SerializationBinder
  {
    #region Methods

		/// <summary>
		/// Called to find a specific type in the new assembly.
		/// </summary>
		/// <param name="assemblyName"></param>
		/// <param name="typeName"></param>
		/// <returns>The type of new version of the input type.</returns>
		public override Type BindToType(string assemblyName, string typeName)
    {
      // Names from the kernel assembly must match exactly; one that matches none of these does not
      // return null but falls through to the check at the end.
      if (assemblyName.Contains("ClayKernel"))
      {
        if (typeName == "ClayKernel.Geometry.Deprecated.V1_1.ClayooSurface")
          return typeof(ClayKernel.Geometry.Deprecated.V11.ClayooSurface);
        else if (typeName == "ClayKernel.Geometry.Deprecated.V1_1.Faces")
          return typeof(ClayKernel.Geometry.Deprecated.V11.Faces);
        else if (typeName == "ClayKernel.Geometry.Deprecated.V1_1.Face")
          return typeof(ClayKernel.Geometry.Deprecated.V11.Face);
        else if (typeName == "ClayKernel.Geometry.Deprecated.V1_1.Edges")
          return typeof(ClayKernel.Geometry.Deprecated.V11.Edges);
        else if (typeName == "ClayKernel.Geometry.Deprecated.V1_1.Edge")
          return typeof(ClayKernel.Geometry.Deprecated.V11.Edge);
        else if (typeName == "ClayKernel.Geometry.Deprecated.V1_1.EdgeKey")
          return typeof(ClayKernel.Geometry.Deprecated.V11.EdgeKey);
        else if (typeName == "ClayKernel.Geometry.Deprecated.V1_1.Vertexs")
          return typeof(ClayKernel.Geometry.Deprecated.V11.Vertexs);
        else if (typeName == "ClayKernel.Geometry.Deprecated.V1_1.Vertex")
          return typeof(ClayKernel.Geometry.Deprecated.V11.Vertex);
        else if (typeName == "ClayKernel.Geometry.Deprecated.V1_1.EdgeKey/EqualityComparer")
          return typeof(ClayKernel.Geometry.Deprecated.V11.EdgeKey.EqualityComparer);
      }

      else if (typeName.Contains("System.Collections.Generic.List[[ClayKernel.Geometry.Deprecated.V1_1.Edge]]"))
        return typeof(List<ClayKernel.Geometry.Deprecated.V11.Edge>);
      else if (typeName.Contains("System.Collections.Generic.Dictionary[[ClayKernel.Geometry.Deprecated.V1_1.EdgeKey,") && typeName.Contains("System.Int32]]"))
        return typeof(Dictionary<ClayKernel.Geometry.Deprecated.V11.EdgeKey, int>);
      else if (typeName.Contains("System.Collections.Generic.List[[ClayKernel.Geometry.Deprecated.V1_1.Face]]"))
        return typeof(List<ClayKernel.Geometry.Deprecated.V11.Face>);
      else if (typeName.Contains("System.Collections.Generic.List[[ClayKernel.Geometry.Deprecated.V1_1.Vertex]]"))
        return typeof(List<ClayKernel.Geometry.Deprecated.V11.Vertex>);
      else if (typeName.Contains("System.Collections.Generic.KeyValuePair[[ClayKernel.Geometry.Deprecated.V1_1.EdgeKey,") && typeName.Contains("System.Int32]]"))
      {
        // The collection names are tested with Contains because their generic arguments carry
        // extra assembly text; these tests run only when the assembly name lacks "ClayKernel".
        return typeof(KeyValuePair<ClayKernel.Geometry.Deprecated.V11.EdgeKey, int>);
      }

      // Every name not returned above ends here, including kernel names that matched nothing.
      return SurfaceType(Type.GetType(typeName), typeName);
    }

		/// <summary>
		/// Gives the type only when a stored surface holds it: the kernel's deprecated surface
		/// types, lists and dictionaries of them, and Rhino's points and vectors and colours. Any
		/// other type that the stream names stops the read.
		/// </summary>
		internal static Type SurfaceType(Type type, string typeName)
    {
      // Type.GetType with a name that has no assembly part searches only the calling assembly and
      // mscorlib, so Rhino's Point3d and Vector3d can come back null and are then found by full
      // name instead.
      type = type ?? Array.Find(StoredValueTypes, stored => stored.FullName == typeName);
      if (type == null || !IsSurfaceType(type))
        throw new SerializationException(typeName);
      return type;
    }

    private static readonly Type[] StoredValueTypes = { typeof(Point3d), typeof(Vector3d), typeof(System.Drawing.Color) };

    /// <summary>
    /// These generic definitions are the only ones whose constructed forms may pass; the last is
    /// the definition of the default int comparer's runtime type, so a dictionary's comparer can be
    /// bound.
    /// </summary>
    private static readonly Type[] SurfaceCollections = { typeof(List<>), typeof(Dictionary<,>), typeof(KeyValuePair<,>), EqualityComparer<int>.Default.GetType().GetGenericTypeDefinition() };

    private static bool IsSurfaceType(Type type)
    {
      if (type.IsArray)
        return IsSurfaceType(type.GetElementType());
      // Example: Dictionary<EdgeKey, int> passes because Dictionary<,> is listed, EdgeKey's
      // namespace has the deprecated prefix and int is primitive; List<string> fails because
      // string is not primitive, not stored and not in that namespace.
      if (type.IsGenericType)
        return SurfaceCollections.Contains(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsSurfaceType);
      // A type with no namespace is compared as an empty string, and the ordinal comparison keeps
      // the prefix test independent of culture.
      return type.IsPrimitive || StoredValueTypes.Contains(type) || (type.Namespace ?? "").StartsWith("ClayKernel.Geometry.Deprecated", StringComparison.Ordinal);
    }
    #endregion
  }
}
