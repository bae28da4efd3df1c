using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino.Display;
using Rhino.UI;

namespace Toolbar
{
    /// <summary>
    /// A strip of buttons drawn over the top-left corner of every viewport while enabled. Its mouse
    /// callback runs the button under a left click and keeps <see cref="IsOverToolbar"/> up to date, so
    /// the selection callback can leave clicks on the strip alone.
    /// </summary>
    internal abstract class ViewportToolbar : MouseCallback
    {
        /// <summary>Distance of the strip from the viewport's top-left corner, in pixels.</summary>
        private static readonly Point Origin = new Point(10, 10);

        protected ViewportToolbar(Size size)
        {
            Size = size;
            Items = new List<ToolbarItem>();
            DisplayPipeline.DrawForeground += OnDrawForeground;
        }

        internal Size Size { get; }

        internal List<ToolbarItem> Items { get; }

        /// <summary>True while the pointer last seen by the callback is on the strip.</summary>
        internal bool IsOverToolbar { get; private set; }

        private Rectangle Bounds => new Rectangle(Origin, Size);

        private ToolbarItem ItemAt(Point viewportPoint)
        {
            var local = new Point(viewportPoint.X - Origin.X, viewportPoint.Y - Origin.Y);
            return Items.Find(item => item.Bounds.Contains(local));
        }

        protected override void OnMouseMove(MouseCallbackEventArgs e)
        {
            IsOverToolbar = Bounds.Contains(e.ViewportPoint);
        }

        protected override void OnMouseDown(MouseCallbackEventArgs e)
        {
            IsOverToolbar = Bounds.Contains(e.ViewportPoint);
            if (!IsOverToolbar || e.Button != System.Windows.Forms.MouseButtons.Left)
                return;

            var item = ItemAt(e.ViewportPoint);
            // The click belongs to the strip even between buttons: Rhino does not see it.
            e.Cancel = true;
            item?.Execute(e);
            e.View?.Redraw();
        }

        private void OnDrawForeground(object sender, DrawEventArgs e)
        {
            if (!Enabled)
                return;

            e.Display.Draw2dRectangle(Bounds, Color.Gray, 1, Color.FromArgb(120, Color.Black));
            foreach (var item in Items)
                item.Draw(e.Display, Origin);
        }
    }
}
