#pragma warning disable

using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using ClayMetrics;
using Rhino.Display;

namespace Gumballs
{
  /// <summary>
  /// Drawing settings for one mesh object. Every member is a value type (Color, the PointStyle
  /// enum, int), so a copy never shares state with its source.
  /// </summary>
  class MeshDisplayStyle
  {
    Color colorDefault; 
    Color colorCrease;
    Color colorBoundary;
    Color colorSelected;
    Color colorOver;
    PointStyle vertexStyle;
    int vertexSize;
    int vertexSelectedSize;
    int vertexOverSize;
    int edgeSize;
    int edgeSelectedSize;
    int edgeOverSize;

    /// <summary>
    /// Copies every setting; source must not be null. Later edits to the copy leave source
    /// unchanged. A new field must be added here too, or copies will lack it.
    /// </summary>
    internal MeshDisplayStyle(MeshDisplayStyle source)
	  {
      ColorDefault = source.ColorDefault;
      ColorCrease = source.ColorCrease;
      ColorBoundary = source.ColorBoundary;
      ColorSelected = source.ColorSelected;
      ColorOver = source.ColorOver;
      VertexStyle = source.VertexStyle;
      VertexSize = source.VertexSize;
      VertexSelectedSize = source.VertexSelectedSize;
      VertexOverSize = source.VertexOverSize;
      EdgeSize = source.EdgeSize;
      EdgeSelectedSize = source.EdgeSelectedSize;
      EdgeOverSize = source.EdgeOverSize;
	  }

    /// <summary>
    /// Colour parameters run default, selected, crease, boundary, over, which is not the field
    /// order, so positional callers must follow this order. Sizes are stored unchecked; zero or
    /// negative values pass through.
    /// </summary>
    internal MeshDisplayStyle(Color defaultColor, Color selectedColor,
      Color creaseColor,Color boundaryColor, Color overColor,
      PointStyle pointStyle, int vertSize, int vertSelectedSize, int vertOverSize
      , int lineSize, int lineSelectedSize, int lineOverSize)
    {        
      ColorDefault = defaultColor;
      ColorCrease =  creaseColor;
      ColorBoundary = boundaryColor;
      ColorSelected = selectedColor;
      ColorOver = overColor;

      VertexStyle = pointStyle;
      VertexSize = vertSize;
      VertexSelectedSize = vertSelectedSize;
      VertexOverSize = vertOverSize;

      EdgeSize = lineSize;
      EdgeSelectedSize = lineSelectedSize;
      EdgeOverSize = lineOverSize;
    }

    internal Color ColorDefault
    {
      get { return colorDefault; }
      set { colorDefault = value; }
    }
    internal Color ColorCrease
    {
      get { return colorCrease; }
      set { colorCrease = value; }
    }
    internal Color ColorBoundary
    {
      get { return colorBoundary; }
      set { colorBoundary = value; }
    }
    internal Color ColorSelected
    {
      get { return colorSelected; }
      set { colorSelected = value; }
    }
    internal Color ColorOver
    {
      get { return colorOver; }
      set { colorOver = value; }
    }

    internal PointStyle VertexStyle
    {
      get { return vertexStyle; }
      set { vertexStyle = value; }
    }
    internal int VertexSize
    {
      get { return vertexSize; }
      set { vertexSize = value; }
    }
    internal int VertexSelectedSize
    {
      get { return vertexSelectedSize; }
      set { vertexSelectedSize = value; }
    }
    internal int VertexOverSize
    {
      get { return vertexOverSize; }
      set { vertexOverSize = value; }
    }

    internal int EdgeSize
    {
      get { return edgeSize; }
      set { edgeSize = value; }
    }
    internal int EdgeSelectedSize
    {
      get { return edgeSelectedSize; }
      set { edgeSelectedSize = value; }
    }
    internal int EdgeOverSize
    {
      get { return edgeOverSize; }
      set { edgeOverSize = value; }
    }
  }
}
