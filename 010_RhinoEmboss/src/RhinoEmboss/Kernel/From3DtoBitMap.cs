namespace RhinoEmboss.Kernel
{
    using Rhino.Geometry;
    using Rhino.Geometry.Intersect;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;

    /// <summary>
    /// Samples a mesh over a grid of vertical lines and writes the hit heights as a grayscale
    /// bitmap.
    /// </summary>
    public static class From3DtoBitmap
    {

        /// <summary>
        /// Create Bitmap from Mesh
        /// We want to get the image from left to right and up to down. Pixel (0, 0) in left top corner.
        /// Rendering of image is from left to right and down to up. Pixel (0, 0) in left down corner.
        /// Therefore we parse bitmap in reverse order.
        /// </summary>
        /// <param name="fileName">Name of bitmap</param>
        /// <param name="size">Size of bitmap</param>
        /// <param name="mesh">mesh</param>
        /// <param name="box">Reference box</param>
        /// <param name="upside">Decides whether highest point or lowest is taken</param>
        /// <param name="bw">Reports progress and allows cancelling</param>
        /// <returns>True if the bitmap was created, false if an error occurs or it was cancelled</returns>
        public static bool CreateBitmap(
            string fileName,
            Size size,
            Mesh mesh,
            BoundingBox box,
            bool upside,
            BackgroundWorker bw = null
            )
        {

            if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(fileName))
                return false;
            if (mesh == null)
                return false;
            // Images smaller than 10 pixels on either side are rejected.
            if (size.Width < 10 || size.Height < 10)
                return false;

            // Indexed as [x, y], with x the column and y the row.
            float[,] coord = new float[size.Width, size.Height];

            // The sample line reaches 1 unit beyond the box in Z so hits on its top and bottom
            // faces are still found.
            double ZMn = box.Min.Z - 1.0;
            double ZMx = box.Max.Z + 1.0;

            // Cell size per pixel, for example a box 200 wide at 100 pixels gives dx = 2.
            double dx = (box.Max.X - box.Min.X) / size.Width;
            double dy = (box.Max.Y - box.Min.Y) / size.Height;

            double minX = box.Min.X;
            double maxY = box.Max.Y;
            Point3d punt1;
            Point3d punt2;
            // Rows start at box.Max.Y and step down by dy, so row 0 is the top of the image.
            for (int y = 0; y < size.Height; y++)
            {
                if (bw != null)
                {
                    // This sampling pass reports 0 to 50 percent; bitmap generation reports 50 to
                    // 100.
                    int procent = Convert.ToInt32((Convert.ToDouble(y) / Convert.ToDouble(size.Height)) * 50);
                    bw.ReportProgress(procent);
                    if (bw.CancellationPending)
                        return false;
                }
                for (int x = 0; x < size.Width; x++)
                {
                    punt1 = new Point3d(minX, maxY, ZMx);
                    punt2 = new Point3d(minX, maxY, ZMn);
                    var lijn = new Line(punt1, punt2);
                    int[] faceIndices;
                    // Several hits are possible where the line crosses more than one face.
                    var points = Intersection.MeshLine(mesh, lijn, out faceIndices);
                    // Pixels with no hit stay NaN.
                    if (points == null || !points.Any())
                        coord[x, y] = float.NaN;
                    else if (upside)
                    {
                        // With upside, the highest hit is kept, otherwise the lowest.
                        double highest = double.MinValue;
                        foreach (var p in points)
                        {
                            if (p.Z > highest)
                                highest = p.Z;
                        }
                        coord[x, y] = (float)highest;
                    }
                    else
                    {
                        double minZ = double.MaxValue;
                        foreach (var p in points)
                        {
                            if (p.Z < minZ)
                                minZ = p.Z;
                        }
                        coord[x, y] = (float)minZ;
                    }
                    // The sample runs from the cell's min-X/max-Y corner, not its centre.
                    minX += dx;
                }
                minX = box.Min.X;
                maxY -= dy;
            }
            return RhinoEmboss.Kernel.Tools.Graphical.GenerateBitmapGrayScale(fileName, coord, bw, 50, 100);
        }
    }
}
