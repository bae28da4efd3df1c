namespace RhinoEmboss.Kernel
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.Drawing.Drawing2D;
  using System.IO;
  using System.Linq;
  using System.Runtime.Serialization;
  using System.Runtime.Serialization.Formatters.Binary;
  using System.Windows.Forms;
  using EmbossOptions;
  using LocalizationGlobal.Localization;
  using Rhino.Geometry;
  using Rhino.Geometry.Intersect;

  /// <summary>Emboss brush template</summary>
  [Serializable]
  public class BrushTemplate
  {
    /// <summary>Path to store brush template</summary>
    public string FilePath;
    /// <summary>Brush outlines.</summary>
    private Curve _curve;
    /// <summary>Brush template name</summary>
    private string _name;

    /// <summary>Initializes a new instance of the BrushTemplate class</summary>
    /// <param name="curve">Borders of brush</param>
    public BrushTemplate(Curve curve) : this(curve, System.Definitions.BrushTemplateName)
    {
    }

    /// <summary>Initializes a new instance of the BrushTemplate class</summary>
    /// <param name="curve">Borders of brush</param>
    /// <param name="name">Brush name</param>
    public BrushTemplate(Curve curve, string name)
    {
      // Thrown as NullReferenceException, not ArgumentNullException, so callers catching by type
      // must expect this one.
      if (curve == null)
      {
        throw new NullReferenceException(System.Definitions.CurveNotNull);
      }

      // Copy brush outlines.
      this.Curve = curve.DuplicateCurve().ToNurbsCurve();

      // We need the outline to be projected to XY plane before transformation.
      if (!this.Curve.TryGetPlane(out Plane plane))
      {
        // A non-planar outline is flattened onto world XY.
        this.Curve.Transform(Transform.PlanarProjection(Plane.WorldXY));
      }

      // Get normal vector of plane.
      Vector3d normal = plane.Normal;
      normal.Unitize();

      // Transform brush outlines onto the XY plane.
      if (Math.Abs(normal.X) > double.Epsilon || Math.Abs(normal.Y) > double.Epsilon)
      {
        // Runs only for a tilted plane; an outline already parallel to XY is left where it is.
        Transform transform = Transform.PlaneToPlane(plane, Plane.WorldXY);
        this.Curve.Transform(transform);
        this.Curve.TryGetPlane(out plane);
      }

      // Reverse curve
      if (normal.Z > 0)
      {
        // Decided by the normal taken before the move to XY, so orientation follows the source
        // plane.
        this.Curve.Reverse();
      }

      // Move brush outlines to origin.
      BoundingBox bBox = this.Curve.GetBoundingBox(true);
      // Shifts the bounding box minimum to the origin in X and Y; Z is untouched here.
      this.Curve.Transform(Transform.Translation(new Vector3d(-bBox.Min.X, -bBox.Min.Y, 0.0)));
      bBox = this.Curve.GetBoundingBox(true);

      // Scale brush outlines to UV fit.
      double scaleX = Math.Abs(1.0 / (bBox.Max.X - bBox.Min.X));
      double scaleY = Math.Abs(1.0 / (bBox.Max.Y - bBox.Min.Y));
      // Fits the outline to the unit square and flattens Z. Example: a 20 by 5 box gives factors
      // 0.05 and 0.2. A zero width or height gives an infinite factor.
      this.Curve.Transform(Transform.Scale(Plane.WorldXY, scaleX, scaleY, 0.0));

      // Give brush a name.
      this.Name = string.IsNullOrEmpty(name) ? EmbossContext.Instance.BrushLibrary.GetNewBrushName() : name;
      // The file name is always the brush name plus the extension, inside the shared profiles
      // folder.
      string fileName = this.Name + System.Definitions.GH_Extension;
      string filepath = Path.Combine(EmbossContext.Instance.sharedProfilesFolder, fileName);
      this.FilePath = filepath;
    }

    /// <summary>Initializes a new instance of the BrushTemplate class from file.</summary>
    /// <param name="filepath">File path to load brush .gh file.</param>
    public BrushTemplate(string filepath)
    {
      // If loading fails or the file holds another type, the brush keeps an empty name and no
      // curve, and Save returns false for it.
      this.Name = string.Empty;
      try
      {
        // Deserialize emboss brush template file (.gh).
        BinaryFormatter bFormatter = new BinaryFormatter();
        // Restricts which types the file may create; see BrushTemplateBinder.
        bFormatter.Binder = new BrushTemplateBinder();
        FileStream fStream = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.Read);
        BrushTemplate brush = bFormatter.Deserialize(fStream) as BrushTemplate;
        fStream.Close();
        if (brush == null)
        {
          return;
        }

        // Set brush curve.
        this._curve = brush._curve;

        // Set brush name.
        this.Name = Path.GetFileNameWithoutExtension(filepath);

        // Set brush path.
        this.FilePath = filepath;
      }
      catch (Exception exception)
      {
        // Load errors are shown to the user and not rethrown.
        MessageBox.Show(string.Format(Localize.sThere_is_a_problem_in_RhinoEmboss_0, exception.ToString()));
      }
    }

    /// <summary>Gets or sets brush curve.</summary>
    public Curve Curve
    {
      get
      {
        return this._curve;
      }

      set
      {
        if (value == null)
        {
          throw new NullReferenceException(System.Definitions.CurveNotNull);
        }

        // A NURBS copy is stored, so later edits to the passed curve do not reach the brush.
        this._curve = value.DuplicateCurve().ToNurbsCurve();
      }
    }

    /// <summary>Gets or sets brush name. This is used to locate emboss brush files.</summary>
    public string Name
    {
      get
      {
        return this._name;
      }

      set
      {
        this._name = value;
      }
    }

    /// <summary>Uses to duplicate emboss brush template.</summary>
    public BrushTemplate Duplicate()
    {
      // The constructor normalizes the curve again and derives a path from the name; the original
      // FilePath is restored after it.
      return new BrushTemplate(this._curve, this.Name) { FilePath = this.FilePath };
    }

    /// <summary>Gets brush template bitmap.</summary>
    /// <param name="size">Bitmap size.</param>
    public Bitmap GetBitmap(Size size)
    {
      if (this.Curve == null)
      {
        // Null here, unlike a failed division below, which returns a blank bitmap.
        return null;
      }

      Bitmap bitmap = new Bitmap(size.Width, size.Height);
      Graphics graphics = Graphics.FromImage(bitmap);
      graphics.SmoothingMode = SmoothingMode.AntiAlias;
      PointF firstPoint = new PointF(0.0f, 0.0f);
      List<PointF> checkpoints = new List<PointF>();
      int basePoint = size.Height;
      GraphicsPath gPath = new GraphicsPath();
      // Scaling uses the height on both axes, so the unit square fills 90% of the height whatever
      // the width.
      graphics.ScaleTransform(0.9f * basePoint, 0.9f * basePoint);
      // Applied before the scale, so offsets are in unit-square terms: at height 100 they become
      // 2.25 and 6.75 pixels.
      graphics.TranslateTransform(0.025f, 0.075f);
      double[] divisions = this.Curve.DivideByCount(100, true);
      if (divisions == null)
      {
        graphics.Dispose();
        return bitmap;
      }

      for (int i = 0; i < divisions.Length; i++)
      {
        Point3d point = this.Curve.PointAt(divisions[i]);
        gPath.AddLine(new PointF((float)point.X, (float)point.Y), firstPoint);
        firstPoint = new PointF((float)point.X, (float)point.Y);
        checkpoints.Add(new PointF((float)point.X, (float)point.Y));
      }

      // Adds (1, 0) so the fill closes along the bottom edge; it is removed before the outline is
      // drawn.
      checkpoints.Add(new PointF(1, 0));
      graphics.FillClosedCurve(new SolidBrush(System.Drawing.Color.PeachPuff), checkpoints.ToArray(), FillMode.Winding, 0f);
      checkpoints.RemoveAt(checkpoints.Count - 1);
      graphics.DrawCurve(new Pen(System.Drawing.Color.Brown, 0), checkpoints.ToArray());

      // Flips vertically so Y grows upward as in model space.
      bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
      // Copied before the source bitmap is disposed.
      Bitmap back = new Bitmap(bitmap);
      graphics.Dispose();
      bitmap.Dispose();

      return back;
    }

    /// <summary>Gets an intersection between x-coordinate and emboss brush outlines.</summary>
    /// <param name="parameter">Parameter (in UV scale) to get intersactions.</param>
    public double GetHeigth(double parameter)
    {
      if (parameter >= 1)
      {
        // Values of 1 and above return 1 without intersecting.
        return 1; // this is to avoid max + 1 X value
      }

      // A vertical line from y = -1 to y = 2 crosses the whole unit square with margin.
      LineCurve line = new LineCurve(new Line(new Point3d(parameter, -1, 0), new Point3d(parameter, 2, 0)));
      CurveIntersections events = Intersection.CurveCurve(line, this.Curve, 0.001, 0.001);
      if (events == null || !events.Any())
      {
        if (parameter < 0.0)
        {
          throw new Exception(Localize.sBrush_Template_Parameters_must_be_greater_than_0);
        }

        throw new Exception(Localize.sNo_Intersection_with_Brush);
      }

      // Only the first intersection is used; with several crossings the intersection order decides
      // the height.
      return events[0].PointA.Y;
    }

    /// <summary>Used to serialize brush curve into .gh file.</summary>
    public bool Save()
    {
      try
      {
        // Check if file can be saved.
        if (this._curve == null)
        {
          return false;
        }

        if (string.IsNullOrEmpty(this.Name))
        {
          return false;
        }

        // File name.
        if (File.Exists(this.FilePath))
        {
          // The old file is removed first, so a renamed brush leaves no stale file; if
          // serialization then fails, the old file is already gone.
          File.Delete(this.FilePath);
        }

        // Keeps the directory of the current path and takes the file name from Name.
        this.FilePath = Path.Combine(Path.GetDirectoryName(this.FilePath), this.Name + System.Definitions.GH_Extension);

        // Serialize brush object.
        BinaryFormatter bFormatter = new BinaryFormatter();
        FileStream fStream = new FileStream(this.FilePath, FileMode.Create, FileAccess.Write, FileShare.None);
        bFormatter.Serialize(fStream, this);
        fStream.Close();

        return true;
      }
      catch
      {
        return false;
      }
    }

    /// <summary>Limits brush file deserialization to brush and geometry types.</summary>
    private sealed class BrushTemplateBinder : SerializationBinder
    {
      public override Type BindToType(string assemblyName, string typeName)
      {
        // Compares simple assembly names, so a version change does not block loading.
        string simpleName = new System.Reflection.AssemblyName(assemblyName).Name;
        bool isOwn = simpleName == typeof(BrushTemplate).Assembly.GetName().Name;
        bool isGeometry = simpleName == "RhinoCommon" && typeName.StartsWith("Rhino.Geometry.", StringComparison.Ordinal);
        if (!isOwn && !isGeometry)
        {
          throw new SerializationException("Type not allowed in brush file: " + typeName);
        }

        // Returning null lets the formatter resolve the allowed type in its default way.
        return null;
      }
    }
  }
}
