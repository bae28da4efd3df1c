using System;
using System.Collections.Generic;
using SculptKernel.Geometry;

namespace SculptKernel.editor
{
    /// <summary>
    /// Rebuilds sculpt meshes as one evenly spaced quad mesh: their volume is sampled on a voxel
    /// grid whose longest side has the given resolution, and a quad surface is taken from the grid
    /// where inside meets outside (surface nets). Meshes should be closed: inside is where a ray
    /// along X has crossed the surface an odd number of times.
    /// </summary>
    internal class Remesh
    {
        private readonly int _resolution;

        internal Remesh(int resolution)
        {
            _resolution = resolution;
        }

        /// <summary>
        /// The quad mesh of the union of the meshes, built and initialized on the flags of mesh. When
        /// the meshes enclose nothing it is left empty, without a valid bounding box.
        /// </summary>
        internal MeshSculpt RemeshBaseMesh(MeshSculpt mesh, List<MeshSculpt> meshes)
        {
            var result = new MeshSculpt(mesh._utils);
            result.SetQuadsType();

            var tris = new List<double[]>();
            double[] min = { double.MaxValue, double.MaxValue, double.MaxValue };
            double[] max = { double.MinValue, double.MinValue, double.MinValue };
            foreach (MeshSculpt m in meshes)
            {
                float[] v = m.MeshData.VertexData.VerticesXYZ;
                int[] mFaces = m.MeshData.IndexData.GetFaces();
                for (int f = 0; f < mFaces.Length / 4; f++)
                {
                    int corners = mFaces[f * 4 + 3] >= 0 ? 4 : 3;
                    for (int k = 1; k < corners - 1; k++)
                    {
                        var t = new double[9];
                        int[] ids = { mFaces[f * 4], mFaces[f * 4 + k], mFaces[f * 4 + k + 1] };
                        for (int p = 0; p < 3; p++)
                            for (int c = 0; c < 3; c++)
                            {
                                t[p * 3 + c] = v[ids[p] * 3 + c];
                                min[c] = Math.Min(min[c], t[p * 3 + c]);
                                max[c] = Math.Max(max[c], t[p * 3 + c]);
                            }
                        tris.Add(t);
                    }
                }
            }
            double size = Math.Max(max[0] - min[0], Math.Max(max[1] - min[1], max[2] - min[2]));
            if (tris.Count == 0 || _resolution < 1 || !(size > 0.0))
                return result;

            // Two empty voxels pad every side, so the surface never touches the grid's border.
            double step = size / _resolution;
            var origin = new double[3];
            var dim = new int[3];
            for (int c = 0; c < 3; c++)
            {
                origin[c] = min[c] - 2.0 * step;
                dim[c] = (int)Math.Ceiling((max[c] - min[c]) / step) + 5;
            }
            int nx = dim[0], ny = dim[1], nz = dim[2];
            Func<int, int, int, int> at = (i, j, k) => (k * ny + j) * nx + i;

            // Distance to the surface near it, the band of two voxels; farther points keep the band.
            double band = 2.0 * step;
            var dist = new double[nx * ny * nz];
            for (int i = 0; i < dist.Length; i++) dist[i] = band;
            var q = new double[3];
            foreach (double[] t in tris)
            {
                var lo = new int[3];
                var hi = new int[3];
                for (int c = 0; c < 3; c++)
                {
                    double tmin = Math.Min(t[c], Math.Min(t[3 + c], t[6 + c]));
                    double tmax = Math.Max(t[c], Math.Max(t[3 + c], t[6 + c]));
                    lo[c] = Math.Max(0, (int)Math.Floor((tmin - band - origin[c]) / step));
                    hi[c] = Math.Min(dim[c] - 1, (int)Math.Ceiling((tmax + band - origin[c]) / step));
                }
                for (int k = lo[2]; k <= hi[2]; k++)
                    for (int j = lo[1]; j <= hi[1]; j++)
                        for (int i = lo[0]; i <= hi[0]; i++)
                        {
                            q[0] = origin[0] + i * step;
                            q[1] = origin[1] + j * step;
                            q[2] = origin[2] + k * step;
                            int n = at(i, j, k);
                            dist[n] = Math.Min(dist[n], DistanceToTriangle(q, t));
                        }
            }

            // Inside points, by the crossings of each grid row along X. The rows are shifted off the
            // grid a little so that they do not run exactly through vertices or edges.
            double shift = step * 1e-4 * Math.PI;
            var crossings = new List<double>[ny * nz];
            foreach (double[] t in tris)
            {
                double y0 = t[1], z0 = t[2], y1 = t[4], z1 = t[5], y2 = t[7], z2 = t[8];
                double area = (y1 - y0) * (z2 - z0) - (y2 - y0) * (z1 - z0);
                if (Math.Abs(area) < 1e-30) continue;
                int jlo = Math.Max(0, (int)Math.Floor((Math.Min(y0, Math.Min(y1, y2)) - origin[1] - shift) / step));
                int jhi = Math.Min(ny - 1, (int)Math.Ceiling((Math.Max(y0, Math.Max(y1, y2)) - origin[1] - shift) / step));
                int klo = Math.Max(0, (int)Math.Floor((Math.Min(z0, Math.Min(z1, z2)) - origin[2] - shift) / step));
                int khi = Math.Min(nz - 1, (int)Math.Ceiling((Math.Max(z0, Math.Max(z1, z2)) - origin[2] - shift) / step));
                for (int k = klo; k <= khi; k++)
                    for (int j = jlo; j <= jhi; j++)
                    {
                        double y = origin[1] + j * step + shift, z = origin[2] + k * step + shift;
                        double b1 = ((y - y0) * (z2 - z0) - (y2 - y0) * (z - z0)) / area;
                        double b2 = ((y1 - y0) * (z - z0) - (y - y0) * (z1 - z0)) / area;
                        if (b1 < 0.0 || b2 < 0.0 || b1 + b2 > 1.0) continue;
                        int row = k * ny + j;
                        (crossings[row] ?? (crossings[row] = new List<double>())).Add(t[0] + b1 * (t[3] - t[0]) + b2 * (t[6] - t[0]));
                    }
            }
            for (int row = 0; row < crossings.Length; row++)
            {
                List<double> xs = crossings[row];
                if (xs == null) continue;
                xs.Sort();
                int j = row % ny, k = row / ny;
                for (int p = 0; p + 1 < xs.Count; p += 2)
                    for (int i = 0; i < nx; i++)
                    {
                        double x = origin[0] + i * step;
                        if (x > xs[p] && x < xs[p + 1]) dist[at(i, j, k)] = -dist[at(i, j, k)];
                    }
            }

            // One vertex per voxel that the surface passes through, at the mean of the crossings on
            // its edges.
            var cellVertex = new int[nx * ny * nz];
            var xyz = new List<float>();
            int[,] cellEdges = { { 0, 1 }, { 2, 3 }, { 4, 5 }, { 6, 7 }, { 0, 2 }, { 1, 3 }, { 4, 6 }, { 5, 7 }, { 0, 4 }, { 1, 5 }, { 2, 6 }, { 3, 7 } };
            var corner = new double[8];
            for (int k = 0; k < nz - 1; k++)
                for (int j = 0; j < ny - 1; j++)
                    for (int i = 0; i < nx - 1; i++)
                    {
                        int inside = 0;
                        for (int c = 0; c < 8; c++)
                        {
                            corner[c] = dist[at(i + (c & 1), j + ((c >> 1) & 1), k + ((c >> 2) & 1))];
                            if (corner[c] < 0.0) inside++;
                        }
                        cellVertex[at(i, j, k)] = -1;
                        if (inside == 0 || inside == 8) continue;
                        double sx = 0.0, sy = 0.0, sz = 0.0;
                        int count = 0;
                        for (int e = 0; e < 12; e++)
                        {
                            int a = cellEdges[e, 0], b = cellEdges[e, 1];
                            if (corner[a] < 0.0 == corner[b] < 0.0) continue;
                            double s = corner[a] / (corner[a] - corner[b]);
                            sx += (a & 1) + s * ((b & 1) - (a & 1));
                            sy += ((a >> 1) & 1) + s * (((b >> 1) & 1) - ((a >> 1) & 1));
                            sz += ((a >> 2) & 1) + s * (((b >> 2) & 1) - ((a >> 2) & 1));
                            count++;
                        }
                        cellVertex[at(i, j, k)] = xyz.Count / 3;
                        xyz.Add((float)(origin[0] + (i + sx / count) * step));
                        xyz.Add((float)(origin[1] + (j + sy / count) * step));
                        xyz.Add((float)(origin[2] + (k + sz / count) * step));
                    }

            // One quad per grid edge that leaves the inside, joining the four voxels around it and
            // facing the outside.
            var faces = new List<int>();
            for (int k = 1; k < nz - 1; k++)
                for (int j = 1; j < ny - 1; j++)
                    for (int i = 1; i < nx - 1; i++)
                    {
                        bool here = dist[at(i, j, k)] < 0.0;
                        AddQuad(faces, here, dist[at(i + 1, j, k)] < 0.0, cellVertex[at(i, j - 1, k - 1)], cellVertex[at(i, j, k - 1)], cellVertex[at(i, j, k)], cellVertex[at(i, j - 1, k)]);
                        AddQuad(faces, here, dist[at(i, j + 1, k)] < 0.0, cellVertex[at(i - 1, j, k - 1)], cellVertex[at(i - 1, j, k)], cellVertex[at(i, j, k)], cellVertex[at(i, j, k - 1)]);
                        AddQuad(faces, here, dist[at(i, j, k + 1)] < 0.0, cellVertex[at(i - 1, j - 1, k)], cellVertex[at(i, j - 1, k)], cellVertex[at(i, j, k)], cellVertex[at(i - 1, j, k)]);
                    }

            result.MeshData.VertexData.VerticesXYZ = xyz.ToArray();
            result.MeshData.IndexData.SetFaces(faces.ToArray());
            if (faces.Count > 0)
                result.Init();
            return result;
        }

        /// <summary>
        /// The four voxels are given counterclockwise seen from the far end of the grid edge, so the
        /// quad faces along the edge; it is turned when the far end is the inside one.
        /// </summary>
        private static void AddQuad(List<int> faces, bool nearInside, bool farInside, int a, int b, int c, int d)
        {
            if (nearInside == farInside) return;
            if (nearInside)
                faces.AddRange(new[] { a, b, c, d });
            else
                faces.AddRange(new[] { a, d, c, b });
        }

        /// <summary>Distance from p to the triangle t (three points, x y z each).</summary>
        private static double DistanceToTriangle(double[] p, double[] t)
        {
            var ab = new double[3];
            var ac = new double[3];
            var ap = new double[3];
            for (int c = 0; c < 3; c++)
            {
                ab[c] = t[3 + c] - t[c];
                ac[c] = t[6 + c] - t[c];
                ap[c] = p[c] - t[c];
            }
            double d1 = Dot(ab, ap), d2 = Dot(ac, ap);
            double s, u;
            // The closest point as a + s ab + u ac, taken from the region of the triangle p faces.
            if (d1 <= 0.0 && d2 <= 0.0) { s = 0.0; u = 0.0; }
            else
            {
                double d3 = d1 - Dot(ab, ab), d4 = d2 - Dot(ac, ab);
                double d5 = d1 - Dot(ab, ac), d6 = d2 - Dot(ac, ac);
                double vc = d1 * d4 - d3 * d2, vb = d5 * d2 - d1 * d6, va = d3 * d6 - d5 * d4;
                if (d3 >= 0.0 && d4 <= d3) { s = 1.0; u = 0.0; }
                else if (d6 >= 0.0 && d5 <= d6) { s = 0.0; u = 1.0; }
                else if (vc <= 0.0 && d1 >= 0.0 && d3 <= 0.0) { s = d1 / (d1 - d3); u = 0.0; }
                else if (vb <= 0.0 && d2 >= 0.0 && d6 <= 0.0) { s = 0.0; u = d2 / (d2 - d6); }
                else if (va <= 0.0 && d4 - d3 >= 0.0 && d5 - d6 >= 0.0)
                {
                    u = (d4 - d3) / ((d4 - d3) + (d5 - d6));
                    s = 1.0 - u;
                }
                else
                {
                    double den = 1.0 / (va + vb + vc);
                    s = vb * den;
                    u = vc * den;
                }
            }
            double sum = 0.0;
            for (int c = 0; c < 3; c++)
            {
                double e = ap[c] - s * ab[c] - u * ac[c];
                sum += e * e;
            }
            return Math.Sqrt(sum);
        }

        private static double Dot(double[] a, double[] b)
        {
            return a[0] * b[0] + a[1] * b[1] + a[2] * b[2];
        }
    }
}
