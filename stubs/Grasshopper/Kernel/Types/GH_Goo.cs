// Stand-in for the Grasshopper SDK (not served): goo, the wrappers in which data flows between
// parameters, with the casts Grasshopper makes between goo and plain values.
using System;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
  public interface IGH_Goo
  {
    bool IsValid { get; }
    string IsValidWhyNot { get; }
    string TypeName { get; }
    string TypeDescription { get; }
    IGH_Goo Duplicate();
    bool CastFrom(object source);
    bool CastTo<T>(out T target);
    object ScriptVariable();
    string ToString();
  }

  public abstract class GH_Goo<T> : IGH_Goo
  {
    protected T m_value;

    protected GH_Goo() { }
    protected GH_Goo(T internal_data) { m_value = internal_data; }

    public virtual T Value { get => m_value; set => m_value = value; }
    public abstract bool IsValid { get; }
    public virtual string IsValidWhyNot => IsValid ? string.Empty : TypeName + " is not valid";
    public abstract string TypeName { get; }
    public abstract string TypeDescription { get; }
    public abstract IGH_Goo Duplicate();
    public abstract override string ToString();
    /// <summary>Takes a value of the goo's type, bare or in other goo.</summary>
    public virtual bool CastFrom(object source)
    {
      if (source is IGH_Goo goo) source = goo.ScriptVariable();
      if (!(source is T value)) return false;
      Value = value;
      return true;
    }
    public virtual bool CastTo<Q>(out Q target) => GH_Convert.CastTo(Value, out target);
    public virtual object ScriptVariable() => Value;
  }

  public interface IGH_GeometricGoo : IGH_Goo
  {
    BoundingBox Boundingbox { get; }
    IGH_GeometricGoo DuplicateGeometry();
    BoundingBox GetBoundingBox(Transform xform);
    IGH_GeometricGoo Transform(Transform xform);
    IGH_GeometricGoo Morph(SpaceMorph xmorph);
  }

  public abstract class GH_GeometricGoo<T> : GH_Goo<T>, IGH_GeometricGoo
  {
    protected GH_GeometricGoo() { }
    protected GH_GeometricGoo(T internal_data) : base(internal_data) { }

    public abstract BoundingBox Boundingbox { get; }
    public abstract IGH_GeometricGoo DuplicateGeometry();
    public abstract BoundingBox GetBoundingBox(Transform xform);
    public abstract IGH_GeometricGoo Transform(Transform xform);
    /// <summary>Goo that cannot be morphed gives null.</summary>
    public virtual IGH_GeometricGoo Morph(SpaceMorph xmorph) => null;
    public override IGH_Goo Duplicate() => DuplicateGeometry();
  }
}
