// Stand-in for the Grasshopper SDK (not served): the goo of numbers, integers, booleans, planes,
// boxes, curves and meshes.
using System.Globalization;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
  public class GH_Number : GH_Goo<double>
  {
    public GH_Number() { }
    public GH_Number(double number) : base(number) { }
    public override bool IsValid => !double.IsNaN(Value) && !double.IsInfinity(Value);
    public override string TypeName => "Number";
    public override string TypeDescription => "A double precision floating point number";
    public override IGH_Goo Duplicate() => new GH_Number(Value);
    public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
    public override bool CastFrom(object source) { bool ok = GH_Convert.ToDouble(source, out double v); if (ok) Value = v; return ok; }
  }

  public class GH_Integer : GH_Goo<int>
  {
    public GH_Integer() { }
    public GH_Integer(int number) : base(number) { }
    public override bool IsValid => true;
    public override string TypeName => "Integer";
    public override string TypeDescription => "A 32-bit signed integer";
    public override IGH_Goo Duplicate() => new GH_Integer(Value);
    public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
    public override bool CastFrom(object source) { bool ok = GH_Convert.ToInt32(source, out int v); if (ok) Value = v; return ok; }
  }

  public class GH_Boolean : GH_Goo<bool>
  {
    public GH_Boolean() { }
    public GH_Boolean(bool value) : base(value) { }
    public override bool IsValid => true;
    public override string TypeName => "Boolean";
    public override string TypeDescription => "A boolean value: True or False";
    public override IGH_Goo Duplicate() => new GH_Boolean(Value);
    public override string ToString() => Value ? "True" : "False";
    public override bool CastFrom(object source) { bool ok = GH_Convert.ToBoolean(source, out bool v); if (ok) Value = v; return ok; }
  }

  public class GH_Plane : GH_Goo<Plane>
  {
    public GH_Plane() { m_value = Plane.WorldXY; }
    public GH_Plane(Plane plane) : base(plane) { }
    public override bool IsValid => Value.IsValid;
    public override string TypeName => "Plane";
    public override string TypeDescription => "A 3D plane: origin and axes";
    public override IGH_Goo Duplicate() => new GH_Plane(Value);
    public override string ToString() => Value.ToString();
  }

  public class GH_Box : GH_Goo<Box>
  {
    public GH_Box() { m_value = Box.Unset; }
    public GH_Box(Box box) : base(box) { }
    public override bool IsValid => Value.IsValid;
    public override string TypeName => "Box";
    public override string TypeDescription => "A box oriented by a plane";
    public override IGH_Goo Duplicate() => new GH_Box(Value);
    public override string ToString() => Value.ToString();
  }

  public class GH_Curve : GH_GeometricGoo<Curve>
  {
    public GH_Curve() { }
    public GH_Curve(Curve curve) : base(curve) { }
    public override bool IsValid => Value != null && Value.IsValid;
    public override string TypeName => "Curve";
    public override string TypeDescription => "A curve";
    public override string ToString() => Value == null ? "Null Curve" : Value.GetType().Name;
    public override BoundingBox Boundingbox => Value?.GetBoundingBox(true) ?? BoundingBox.Empty;
    public override BoundingBox GetBoundingBox(Transform xform) => Value?.GetBoundingBox(xform) ?? BoundingBox.Empty;
    public override IGH_GeometricGoo DuplicateGeometry() => new GH_Curve(Value?.DuplicateCurve());
    public override IGH_GeometricGoo Transform(Transform xform)
    {
      var curve = Value?.DuplicateCurve();
      return curve != null && curve.Transform(xform) ? new GH_Curve(curve) : null;
    }
  }

  public class GH_Mesh : GH_GeometricGoo<Mesh>
  {
    public GH_Mesh() { }
    public GH_Mesh(Mesh mesh) : base(mesh) { }
    public override bool IsValid => Value != null && Value.IsValid;
    public override string TypeName => "Mesh";
    public override string TypeDescription => "A polygon mesh";
    public override string ToString() => Value == null ? "Null Mesh" : $"Mesh (V:{Value.Vertices.Count} F:{Value.Faces.Count})";
    public override BoundingBox Boundingbox => Value?.GetBoundingBox(true) ?? BoundingBox.Empty;
    public override BoundingBox GetBoundingBox(Transform xform) => Value?.GetBoundingBox(xform) ?? BoundingBox.Empty;
    public override IGH_GeometricGoo DuplicateGeometry() => new GH_Mesh(Value?.DuplicateMesh());
    public override IGH_GeometricGoo Transform(Transform xform)
    {
      var mesh = Value?.DuplicateMesh();
      return mesh != null && mesh.Transform(xform) ? new GH_Mesh(mesh) : null;
    }
  }
}
