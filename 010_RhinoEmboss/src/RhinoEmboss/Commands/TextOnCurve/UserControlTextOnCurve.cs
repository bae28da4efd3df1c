using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;
using LocalizationGlobal.Localization;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using RhinoEmboss.UI.Controls;

namespace RhinoEmboss.Commands.TextOnCurve
{
  /// <summary>
  /// Writes a text along a curve: the outlines of its letters, in the chosen font and height, are
  /// bent along the curve from its start, standing on it, and added to the document as closed
  /// curves that the emboss operations can raise.
  /// </summary>
  public class UserControlTextOnCurve : RhinoEmbossUserControl
  {
    private TextBox textBoxText;
    private ComboBox comboBoxFont;
    private NumericUpDown numericHeight;
    private DevComponents.DotNetBar.ButtonX buttonCurve;
    private DevComponents.DotNetBar.ButtonX buttonCreate;
    private DevComponents.DotNetBar.ButtonX buttonClose;
    private Guid curveId;

    public UserControlTextOnCurve()
    {
      InitializeComponent();
      SetTopic(Localize.sText_On_Curve);
    }

    /// <summary>
    /// The letters' outlines laid along the curve: x in the text runs along the curve's length, y
    /// stands off it to the left, on the XY plane. Letters past the curve's end are left out.
    /// </summary>
    internal static List<Curve> CreateTextOnCurve(string text, string fontName, double height, Curve curve)
    {
      List<Curve> result = new List<Curve>();
      // Empty text, no curve or a height of zero or less all give an empty list.
      if (string.IsNullOrEmpty(text) || curve == null || height <= 0)
        return result;
      double length = curve.GetLength();
      using (FontFamily family = FindFamily(fontName))
      using (GraphicsPath path = new GraphicsPath())
      {
        // Outlines at 100 units per em, scaled to the height of a capital afterwards.
        const float em = 100f;
        // The generic typographic format adds no side padding, so the first letter starts at x =
        // 0, which is the curve's start.
        path.AddString(text, family, (int)FontStyle.Regular, em, PointF.Empty, StringFormat.GenericTypographic);
        // Turns the glyphs' Béziers into straight segments. The tolerance is 0.2 units at 100
        // units per em.
        path.Flatten(new System.Drawing.Drawing2D.Matrix(), 0.2f);
        if (path.PointCount == 0)
          return result;
        // Maps the font's cell ascent to the requested height. For example, an ascent of 1854 on
        // an em of 2048 is 90.5 units at em 100, so a height of 5 gives a scale of about 0.055.
        double scale = height / (em * family.GetCellAscent(FontStyle.Regular) / family.GetEmHeight(FontStyle.Regular));
        // GDI's y grows downward, and the baseline sits one ascent below the top. Points above it
        // end up with a positive offset.
        double baseline = em * family.GetCellAscent(FontStyle.Regular) / family.GetEmHeight(FontStyle.Regular);
        PointF[] points = path.PathPoints;
        byte[] types = path.PathTypes;
        List<PointF> figure = new List<PointF>();
        for (int i = 0; i < points.Length; i++)
        {
          // A new start point ends the open figure before it. The count check keeps a figure that
          // was just closed from being added twice.
          if ((types[i] & (byte)PathPointType.PathTypeMask) == (byte)PathPointType.Start && figure.Count > 0)
          {
            AddFigure(result, figure, curve, length, scale, baseline);
            figure.Clear();
          }
          figure.Add(points[i]);
          // A closed subpath is flushed at once, so its points never mix with the next letter's.
          if ((types[i] & (byte)PathPointType.CloseSubpath) != 0)
          {
            AddFigure(result, figure, curve, length, scale, baseline);
            figure.Clear();
          }
        }
        // Flushes a last figure that was never closed. When the figure is empty, AddFigure skips
        // it.
        AddFigure(result, figure, curve, length, scale, baseline);
      }
      return result;
    }

    private static FontFamily FindFamily(string fontName)
    {
      using (InstalledFontCollection fonts = new InstalledFontCollection())
      {
        FontFamily family = fonts.Families.FirstOrDefault(f => string.Equals(f.Name, fontName, StringComparison.OrdinalIgnoreCase));
        // A name that is not installed falls back to the generic sans serif. A new family is built
        // because the collection it came from is disposed here.
        return family != null ? new FontFamily(family.Name) : new FontFamily(GenericFontFamilies.SansSerif);
      }
    }

    /// <summary>Bends one outline onto the curve and adds it as a closed polyline.</summary>
    private static void AddFigure(List<Curve> result, List<PointF> figure, Curve curve, double length, double scale, double baseline)
    {
      // Fewer than three points cannot enclose an area.
      if (figure.Count < 3)
        return;
      Polyline polyline = new Polyline();
      foreach (PointF p in figure)
      {
        double along = p.X * scale;
        double off = (baseline - p.Y) * scale;
        // A letter with any point past the curve's end is dropped whole, so no cut letters are
        // added.
        if (along > length || !curve.LengthParameter(along, out double t))
          return;
        Vector3d tangent = curve.TangentAt(t);
        // The tangent turned a quarter turn counter-clockwise in XY. The offset therefore lies in
        // the XY plane and ignores the tangent's z.
        Vector3d side = new Vector3d(-tangent.Y, tangent.X, 0.0);
        side.Unitize();
        polyline.Add(curve.PointAt(t) + side * off);
      }
      // Repeats the first point, so the polyline is closed.
      polyline.Add(polyline[0]);
      result.Add(new PolylineCurve(polyline));
    }

    #region Handlers

    private void ButtonCurveClick(object sender, EventArgs e)
    {
      if (RhinoGet.GetOneObject(Localize.sSelect_a_Curve, false, ObjectType.Curve, out ObjRef objRef) == Result.Success && objRef != null)
        curveId = objRef.ObjectId;
    }

    /// <summary>Adds the text's outlines to the document; their ids, or none without a curve.</summary>
    internal List<Guid> Create()
    {
      List<Guid> ids = new List<Guid>();
      RhinoDoc doc = RhinoDoc.ActiveDoc;
      // The curve is looked up on every create. If it has been deleted since it was picked,
      // nothing is added.
      Curve curve = doc?.Objects.Find(curveId)?.Geometry as Curve;
      if (curve == null)
        return ids;
      // All letters go into one undo step.
      uint undo = doc.BeginUndoRecord(Localize.sText_On_Curve);
      foreach (Curve outline in CreateTextOnCurve(textBoxText.Text, comboBoxFont.Text, (double)numericHeight.Value, curve))
        ids.Add(doc.Objects.AddCurve(outline));
      doc.EndUndoRecord(undo);
      doc.Views.Redraw();
      return ids;
    }

    /// <summary>The curve the text is written on.</summary>
    internal Guid CurveId
    {
      get { return curveId; }
      set { curveId = value; }
    }

    private void ButtonCreateClick(object sender, EventArgs e)
    {
      if (Create().Count == 0)
        MessageBox.Show(Localize.sThere_Is_a_Problem_Creating_The_Geometry, Localize.sText_On_Curve);
    }

    private void ButtonCloseClick(object sender, EventArgs e)
    {
      KillControl(false);
    }

    #endregion

    private void InitializeComponent()
    {
      textBoxText = new TextBox { Location = new System.Drawing.Point(5, 5), Width = 200, Text = Localize.sText };
      comboBoxFont = new ComboBox { Location = new System.Drawing.Point(5, 32), Width = 200, DropDownStyle = ComboBoxStyle.DropDownList };
      using (InstalledFontCollection fonts = new InstalledFontCollection())
        comboBoxFont.Items.AddRange(fonts.Families.Select(f => (object)f.Name).ToArray());
      if (comboBoxFont.Items.Count > 0)
        comboBoxFont.SelectedIndex = 0;
      numericHeight = new NumericUpDown { Location = new System.Drawing.Point(5, 59), Width = 80, DecimalPlaces = 2, Minimum = 0.01m, Maximum = 10000m, Value = 5m };
      buttonCurve = new DevComponents.DotNetBar.ButtonX { Location = new System.Drawing.Point(5, 86), Size = new Size(95, 24), Text = Localize.sCurve };
      buttonCreate = new DevComponents.DotNetBar.ButtonX { Location = new System.Drawing.Point(110, 86), Size = new Size(95, 24), Text = Localize.sApply };
      buttonClose = new DevComponents.DotNetBar.ButtonX { Location = new System.Drawing.Point(5, 116), Size = new Size(95, 24), Text = Localize.sCancel };
      buttonCurve.Click += ButtonCurveClick;
      buttonCreate.Click += ButtonCreateClick;
      buttonClose.Click += ButtonCloseClick;
      panelItems.Controls.AddRange(new Control[] { textBoxText, comboBoxFont, numericHeight, buttonCurve, buttonCreate, buttonClose });
      Name = "UserControlTextOnCurve";
    }
  }
}
