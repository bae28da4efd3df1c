/*
 * Holds the four blueprint views (top, side, front, back) as bitmaps and file paths, and derives a
 * box that encloses them. ComputeBoundingBox must be called after the bitmaps are assigned,
 * because the box is built from the bitmaps' physical sizes and is anchored at the world origin.
 */
namespace Clay4Rhino.DocObjects
{
    using System.Drawing;
    using Rhino.Geometry;

    public class BluePrintParameters
    {
        #region Properties

        public Bitmap TopImage;
        public Bitmap SideImage;
        public Bitmap FrontImage;
        public Bitmap BackImage;

        public string TopPath;
        public string SidePath;
        public string FrontPath;
        public string BackPath;

        #endregion

        private Rhino.Geometry.BoundingBox boundingBox;

		public BluePrintParameters ()
		{
			
			// Empty paths mark a view as absent. The mesh object tests these paths, not the
			// bitmaps, when it picks which faces to texture.
			this.TopPath = this.SidePath = this.FrontPath = this.BackPath = string.Empty;
			this.TopImage = this.SideImage = this.FrontImage = this.BackImage = null;
			
			this.BoundingBox = BoundingBox.Empty;
		}

		public BoundingBox BoundingBox 
		{
			get { return boundingBox; }
			set {
				boundingBox = value;
			} 
		}

		/// <summary>
		/// Returns false and keeps the current box when no bitmap is set, so a box assigned
		/// beforehand survives.
		/// </summary>
		public bool ComputeBoundingBox()
		{
			if (this.BackImage == null && this.FrontImage == null && this.SideImage == null && this.TopImage == null)
			{
				return false;
			}

			this.BoundingBox = ComputeImageBounds();
			return BoundingBox.IsValid;
		}

		/// <summary>
		/// Each axis takes the largest size among the views that show it; a missing view counts as
		/// zero. For example, front 10x5, top 10x4 and side 4x6 give a box from the origin to (10,
		/// 4, 6).
		/// </summary>
		private BoundingBox ComputeImageBounds()
		{
			SizeF sideSize = this.SideImage != null ? RhinoEmboss.Kernel.Tools.Graphical.GetImagePhysicalSize(this.SideImage) : new SizeF(0f, 0f);
			SizeF frontSize = this.FrontImage != null ? RhinoEmboss.Kernel.Tools.Graphical.GetImagePhysicalSize(this.FrontImage) : new SizeF(0f, 0f);
			SizeF backSize = this.BackImage != null ? RhinoEmboss.Kernel.Tools.Graphical.GetImagePhysicalSize(this.BackImage) : new SizeF(0f, 0f);
			SizeF topSize = this.TopImage != null ? RhinoEmboss.Kernel.Tools.Graphical.GetImagePhysicalSize(this.TopImage) : new SizeF(0f, 0f);

			float width = frontSize.Width;
			if (topSize.Width > width)
				width = topSize.Width;
			if (backSize.Width > width)
				width = backSize.Width;

			float depth = topSize.Height;
			if (sideSize.Width > depth)
				depth = sideSize.Width;

			float height = frontSize.Height;
			if (backSize.Height > height)
				height = backSize.Height;
			if (sideSize.Height > height)
				height = sideSize.Height;

			return new BoundingBox(Point3d.Origin, new Point3d(width, depth, height));
		}
    }
}
