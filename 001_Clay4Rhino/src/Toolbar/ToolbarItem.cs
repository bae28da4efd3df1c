using System.Drawing;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.UI;
using Point = System.Drawing.Point;

namespace Toolbar
{
    /// <summary>
    /// A button of a viewport toolbar: an icon drawn at a horizontal offset inside the strip, running
    /// its delegate when clicked.
    /// </summary>
    internal class ToolbarItem
    {
        internal delegate void ExecuteDelegate(MouseCallbackEventArgs e);

        /// <summary>Side of the square button, in pixels.</summary>
        internal const int ItemSize = 30;

        private readonly ExecuteDelegate _execute;

        /// <summary>
        /// An empty rectangle places the button at <paramref name="offset"/> from the left of the
        /// strip, centred in its height.
        /// </summary>
        internal ToolbarItem(DisplayBitmap icon, Rectangle bounds, ExecuteDelegate execute, int offset)
        {
            Icon = icon;
            Bounds = bounds.IsEmpty ? new Rectangle(offset, 5, ItemSize, ItemSize) : bounds;
            _execute = execute;
        }

        internal DisplayBitmap Icon { get; }

        /// <summary>The button in the toolbar's own pixels.</summary>
        internal Rectangle Bounds { get; }

        internal virtual DisplayBitmap CurrentIcon => Icon;

        internal virtual bool Highlighted => false;

        internal void Execute(MouseCallbackEventArgs e) => _execute?.Invoke(e);

        internal virtual void Draw(DisplayPipeline display, Point origin)
        {
            var rectangle = new Rectangle(origin.X + Bounds.X, origin.Y + Bounds.Y, Bounds.Width, Bounds.Height);
            if (Highlighted)
                display.Draw2dRectangle(rectangle, Color.White, 1, Color.FromArgb(90, Color.SteelBlue));
            if (CurrentIcon != null)
                display.DrawSprite(CurrentIcon, new Point2d(rectangle.X + rectangle.Width / 2.0, rectangle.Y + rectangle.Height / 2.0), ItemSize);
        }
    }

    /// <summary>A button highlighted while its predicate holds.</summary>
    internal class ToolbarActiveItem : ToolbarItem
    {
        internal delegate bool IsActive();

        private readonly IsActive _isActive;

        internal ToolbarActiveItem(DisplayBitmap icon, Rectangle bounds, ExecuteDelegate execute, int offset, IsActive isActive)
            : base(icon, bounds, execute, offset)
        {
            _isActive = isActive;
        }

        internal override bool Highlighted => _isActive != null && _isActive();
    }

    /// <summary>
    /// A button showing one of two icons: the first while the predicate holds, the second otherwise.
    /// </summary>
    internal class ToolbarStateItem : ToolbarItem
    {
        private readonly DisplayBitmap _iconTrue;
        private readonly DisplayBitmap _iconFalse;
        private readonly ToolbarActiveItem.IsActive _state;

        internal ToolbarStateItem(DisplayBitmap icon, Rectangle bounds, ExecuteDelegate execute, int offset,
            DisplayBitmap iconTrue, DisplayBitmap iconFalse, ToolbarActiveItem.IsActive state)
            : base(icon, bounds, execute, offset)
        {
            _iconTrue = iconTrue;
            _iconFalse = iconFalse;
            _state = state;
        }

        internal override DisplayBitmap CurrentIcon => _state != null && _state() ? _iconTrue : _iconFalse;
    }
}
