/*
 * View model for building pipes along several curves at once. PipeCurveSet wraps the input curves,
 * and Compute builds it and passes the result to the display. The *Global properties average a
 * value across all curves on read and write one value to every curve. The unsuffixed properties
 * act only on the curve at SelectedIndex. Radius setters clamp non-positive input to 0.01, and
 * angles are shown in degrees but stored in radians.
 */
using System.Collections.Generic;
using System.Windows.Input;
using ClayKernel.Ctor.MultiplePipe;
using Gumballs;
using RhinoWindows.Input;
using Rhino.Geometry;

namespace Clay4Rhino.Commands.Creation.MultiplePipe
{
  public sealed class MultiplepipeViewModel : ClayBaseViewModel
  {
    /// <summary>
    /// Index into PipeCurves used by the per-curve properties and the align commands; it starts at
    /// 0 and must stay within the list for them to work.
    /// </summary>
    internal int SelectedIndex;
    private PipeCurveSet _curves;

    #region Constructors
    public MultiplepipeViewModel(List<Curve> curves)
    {
      _curves = new PipeCurveSet(curves);
      SelectedIndex = 0;
      // Compute runs before PropertyChangedBase is hooked and before display is enabled, so the
      // first build raises no change notification through that handler.
      Compute();
      PropertyChanged += PropertyChangedBase;
      EnableDisplay(true);
    }
    #endregion
    #region Public Properties

    public int DivisionsGlobal
    {
      get
      {
        var value = 0;
        for (var i = 0; i < _curves.PipeCurves.Count; i++)
          value += _curves.PipeCurves[i].Divisions;
        // Integer mean, so it truncates: curves with 3 and 4 divisions give 7 / 2 = 3. With no
        // curves the division by zero throws.
        return value / _curves.PipeCurves.Count;
      }

      set
      {
        for (var i = 0; i < _curves.PipeCurves.Count; i++)
          _curves.PipeCurves[i].Divisions = value;
        RaisePropertyChangedEvent("DivisionsGlobal");
      }
    }

    public double RadiusStartGlobal
    {
      get
      {
        var value = 0.0;
        for (var i = 0; i < _curves.PipeCurves.Count; i++)
          value += _curves.PipeCurves[i].RadiusStart;
        return value / _curves.PipeCurves.Count;
      }
      set
      {
        // Non-positive radii are replaced by 0.01, e.g. -2 becomes 0.01 before it is applied to
        // every curve.
        if (value <= 0)
          value = 0.01;
        for (var i = 0; i < _curves.PipeCurves.Count; i++)
          _curves.PipeCurves[i].RadiusStart = value;
        RaisePropertyChangedEvent("RadiusStartGlobal");
      }
    }

    public double AngleStart
    {
      get
      {
        // Stored as radians on the selected curve, so a stored value of π/2 reads back as 90.
        return Rhino.RhinoMath.ToDegrees(_curves.PipeCurves[SelectedIndex].RotationStart);
      }
      set
      {
        _curves.PipeCurves[SelectedIndex].RotationStart = Rhino.RhinoMath.ToRadians(value);
        RaisePropertyChangedEvent("AngleStart");
      }
    }

    public double AngleEnd
    {
      get
      {
        return Rhino.RhinoMath.ToDegrees(_curves.PipeCurves[SelectedIndex].RotationEnd);
      }
      set
      {
        _curves.PipeCurves[SelectedIndex].RotationEnd = Rhino.RhinoMath.ToRadians(value); 
        RaisePropertyChangedEvent("AngleEnd");
      }
    }

    public double RadiusEndGlobal
    {
      get
      {
        var value = 0.0;
        for (var i = 0; i < _curves.PipeCurves.Count; i++)
          value += _curves.PipeCurves[i].RadiusEnd;
        return value/_curves.PipeCurves.Count;
      }
      set
      {
        if (value <= 0)
          value = 0.01;
        for (var i = 0; i < _curves.PipeCurves.Count; i++)
          _curves.PipeCurves[i].RadiusEnd = value;
        RaisePropertyChangedEvent("RadiusEndGlobal");
      }
    }

    public double RadiusGlobal
    {
      get
      {
        var value = 0.0;
        for (var i = 0; i < _curves.PipeCurves.Count; i++)
        {
          value += _curves.PipeCurves[i].RadiusEnd;
          value += _curves.PipeCurves[i].RadiusStart;
        }     
        // Averages starts and ends together: two curves with starts 1 and 3 and ends 2 and 2 give
        // 8 / (2*2) = 2.
        return value / (_curves.PipeCurves.Count *2);
      }
      set
      {
        if (value <= 0)
          value = 0.01;
        for (var i = 0; i < _curves.PipeCurves.Count; i++)
        {
          _curves.PipeCurves[i].RadiusEnd = value;
          _curves.PipeCurves[i].RadiusStart = value;
        }
        RaisePropertyChangedEvent("RadiusGlobal");
      }
    }

    public double DistanceGlobal
    {
      get
      {
        var value = 0.0;
        for (var i = 0; i < _curves.PipeCurves.Count; i++)
        {
          value += _curves.PipeCurves[i].DistEnd;
          value += _curves.PipeCurves[i].DistStart;
        }
        return value / (_curves.PipeCurves.Count * 2);
      }
      // Unlike the radius setters, distances are not clamped, so zero or negative values go
      // straight onto every curve's start and end.
      set
      {
        for (var i = 0; i < _curves.PipeCurves.Count; i++)
        {
          _curves.PipeCurves[i].DistEnd = value;
          _curves.PipeCurves[i].DistStart = value;
        }
        RaisePropertyChangedEvent("DistanceGlobal");
      }
    }

    public int Divisions
    {
      get
      {
        return _curves.PipeCurves[SelectedIndex].Divisions;
      }
      set
      {
        _curves.PipeCurves[SelectedIndex].Divisions = value;
        RaisePropertyChangedEvent("Divisions");
      } 
    }

    public double RadiusStart
    {
      get
      {
        return _curves.PipeCurves[SelectedIndex].RadiusStart;
      }
      set
      {
        if (value <= 0)
          value = 0.01;
        _curves.PipeCurves[SelectedIndex].RadiusStart = value;
        RaisePropertyChangedEvent("RadiusStart");
      }
    }

    public double RadiusEnd
    {
      get
      {
        return _curves.PipeCurves[SelectedIndex].RadiusEnd;
      }
      set
      {
        if (value <= 0)
          value = 0.01;
        _curves.PipeCurves[SelectedIndex].RadiusEnd = value;
        RaisePropertyChangedEvent("RadiusEnd");
      }
    }

    public double DistanceEnd
    {
      get
      {
        return _curves.PipeCurves[SelectedIndex].DistEnd;
      }
      set
      {
        _curves.PipeCurves[SelectedIndex].DistEnd = value;
        RaisePropertyChangedEvent("DistanceEnd");
      }
    }

    public double DistanceStart
    {
      get
      {
        return _curves.PipeCurves[SelectedIndex].DistStart;
      }
      set
      {
        _curves.PipeCurves[SelectedIndex].DistStart = value;
        RaisePropertyChangedEvent("DistanceStart");
      }
    }

    /// <summary>
    /// Each read creates a new DelegateCommand wrapping RotateStartVertices; ALIGNEND does the same
    /// for the end guide.
    /// </summary>
    public ICommand ALIGNSTART { get { return new DelegateCommand(RotateStartVertices); } }

    public ICommand ALIGNEND { get { return new DelegateCommand(RotateEndVertices); } }


    internal List<MultiplePipeCurves> InputCurves
    {
      get { return _curves.PipeCurves; }
    }
    #endregion
    #region Private Methods
    /// <summary>
    /// Rotates the selected curve's start guide one place, so [a, b, c, d] becomes [d, a, b, c].
    /// The guide needs at least four entries. The notification is raised under the command's name,
    /// "ALIGNSTART".
    /// </summary>
    internal void RotateStartVertices()
    {
      var vertices = _curves.PipeCurves[SelectedIndex].StartVerticesGuide;
      _curves.PipeCurves[SelectedIndex].StartVerticesGuide = new[] { vertices[3], vertices[0], vertices[1], vertices[2] };
      RaisePropertyChangedEvent("ALIGNSTART");
    }

    internal void RotateEndVertices()
    {
      var vertices = _curves.PipeCurves[SelectedIndex].EndVerticesGuide;
      _curves.PipeCurves[SelectedIndex].EndVerticesGuide = new[] { vertices[3], vertices[0], vertices[1], vertices[2] };
      RaisePropertyChangedEvent("ALIGNEND");
    }
    #endregion
    #region Implemented Methods
    /// <summary>
    /// Rebuilds every pipe from the current curve settings and hands the result to SetGeometry,
    /// with null as the second argument.
    /// </summary>
    protected override void Compute()
    {
        _curves.Build();
        SetGeometry(_curves.Result, null);
    }
    #endregion
  }
}
