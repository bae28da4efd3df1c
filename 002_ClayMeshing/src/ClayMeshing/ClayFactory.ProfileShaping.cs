/*
 * Shapes a clay mesh into a panel profile by moving named vertex groups by amounts taken from a
 * ClayProfile, then snapping some lower vertices onto positions derived from their neighbours.
 * BuildPanelGeometry drives the sequence: seal or moved-corner offsets, a fixed chain of top,
 * shoulder, middle and bottom offsets, and finally SmoothBottomEdges, which reads the coordinates
 * those offsets produced. Groups are vertex index lists looked up by string-table keys, and
 * CreateAxisDirections has an entry for every first key handed to ApplyOffset. All edits write
 * into the Clay passed by ref; ScaleToReference separately rescales X and Z to a target length.
 */
using ClayKernel.Geometry;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClayMeshing
{
    internal static partial class ClayFactory
    {
        /// <summary>
        /// The two out values are only measured on the seal path; on the moved-corner path both
        /// come back as 0. Every group key used here must exist in groupDict, or the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        private static Clay BuildPanelGeometry(ClayProfile brickPreferences, Clay clay, Dictionary<string, List<int>> groupDict, Dictionary<string,Vector3d> directionDict, out float extrudeAmount, out float scaleAmount )
        {
            if (!brickPreferences.MoveCorner)
            {
                ApplyOffset(ref clay, groupDict, directionDict, StringTable.GetString(1563), StringTable.GetString(1582), true, brickPreferences.SealWidth);
                ApplyOffset(ref clay, groupDict, directionDict, StringTable.GetString(1615), StringTable.GetString(1634), true, brickPreferences.SealDepth);
                // Measurement runs after the two seal offsets but before the top, shoulder, middle
                // and bottom offsets below, so the extents reflect the mesh at this point in the
                // sequence.
                MeasureExtents(ref clay, groupDict[StringTable.GetString(1667)], groupDict[StringTable.GetString(1690)], groupDict[StringTable.GetString(1727)], groupDict[StringTable.GetString(1750)], out extrudeAmount, out scaleAmount);
            }
            else
            {
                scaleAmount = 0;
                extrudeAmount = 0;
                // These four offsets use +X, +Y, -X and -Y in the direction table, so width and
                // depth are each applied once in each sign.
                ApplyOffset(ref clay, groupDict, directionDict, StringTable.GetString(1667), StringTable.GetString(1690), true, brickPreferences.MoveCornerWidth);
                ApplyOffset(ref clay, groupDict, directionDict, StringTable.GetString(1727), StringTable.GetString(1750), true, brickPreferences.MoveCornerDepth);
                ApplyOffset(ref clay, groupDict, directionDict, StringTable.GetString(1787), StringTable.GetString(1820), true, brickPreferences.MoveCornerWidth);
                ApplyOffset(ref clay, groupDict, directionDict, StringTable.GetString(1867), StringTable.GetString(1900), true, brickPreferences.MoveCornerDepth);
            }

            ApplyOffset(ref clay, groupDict, directionDict, StringTable.GetString(1947), StringTable.GetString(1964), true, brickPreferences.TopWidth);

            // This is the only offset here called with the flag set to false, and its group's
            // direction is +Z.
            ApplyOffset(ref clay, groupDict, directionDict, StringTable.GetString(1538), StringTable.GetString(1995), false, brickPreferences.TopThickness);
            ApplyOffset(ref clay, groupDict, directionDict, StringTable.GetString(2034), StringTable.GetString(2061), true, brickPreferences.ShoulderWidth);
            // Shoulder thickness is applied twice, along the mirrored diagonals (1,0,1) and
            // (-1,0,1).
            ApplyOffset(ref clay, groupDict, directionDict, StringTable.GetString(2102), StringTable.GetString(2137), true, brickPreferences.ShoulderThickness);
            ApplyOffset(ref clay, groupDict, directionDict, StringTable.GetString(2186), StringTable.GetString(2231), true, brickPreferences.ShoulderThickness);
            ApplyOffset(ref clay, groupDict, directionDict, StringTable.GetString(2290), StringTable.GetString(2313), true, brickPreferences.MiddleWidth);
            // Middle thickness is likewise applied twice, once along +X and once along -X.
            ApplyOffset(ref clay, groupDict, directionDict, StringTable.GetString(2350), StringTable.GetString(2381), true, brickPreferences.MiddleThickness);
            ApplyOffset(ref clay, groupDict, directionDict, StringTable.GetString(2426), StringTable.GetString(2463), true, brickPreferences.MiddleThickness);
            ApplyOffset(ref clay, groupDict, directionDict, StringTable.GetString(2514), StringTable.GetString(2537), true, brickPreferences.BottomWidth);
            ApplyOffset(ref clay, groupDict, directionDict, StringTable.GetString(2574), StringTable.GetString(2605), true, brickPreferences.BottomThickness);

            // Smoothing must come last because it places vertices from the already offset
            // positions of their neighbours.
            SmoothBottomEdges(
                ref clay,
                groupDict[StringTable.GetString(2290)],
                groupDict[StringTable.GetString(2350)],
                groupDict[StringTable.GetString(2426)],
                groupDict[StringTable.GetString(2514)],
                groupDict[StringTable.GetString(2574)]);
            
            return clay;
        }

        /// <summary>
        /// The first band gets a Y average; the two middle-thickness bands are then placed radially
        /// against the same bottom-thickness group. The -X band is passed reverse = true so its X
        /// comes out negative.
        /// </summary>
        private static void SmoothBottomEdges(ref Clay clay, List<int> mlayer1list, List<int> mlayer2list, List<int> mlayer3list, List<int> mlayer1Inverse, List<int> mlayer2Inverse)
        {
            AdjustTopBandY(ref clay, mlayer1list, mlayer1Inverse);
            RepositionLowerVertices(ref clay, mlayer2list, mlayer2Inverse, false);
            RepositionLowerVertices(ref clay, mlayer3list, mlayer2Inverse, true);
        }

        /// <summary>
        /// For every incident edge of each listed vertex, the endpoint lying lower in Z is moved
        /// and the other endpoint acts as source. Later edges see the coordinates earlier moves
        /// already wrote.
        /// </summary>
        private static void RepositionLowerVertices(ref Clay clay, List<int> listc3, List<int> correspondingLayer2Inverse, bool reverse = false)
        {
            foreach (var vertex in listc3)
            {
                var edges = clay.Vertices[vertex].Edges;
                var vertexLocation = clay.Vertices[vertex].Location;
                foreach (var edge in edges)
                {

                    // J is tested before I, so when both endpoints are lower only J is moved.
                    if (clay.Vertices[clay.Edges[edge].J].Location.Z < vertexLocation.Z)
                    {
                        RepositionNeighbors(ref clay, correspondingLayer2Inverse, clay.Edges[edge].I, clay.Edges[edge].J, reverse);
                    }
                    else if (clay.Vertices[clay.Edges[edge].I].Location.Z < vertexLocation.Z)
                    {
                        RepositionNeighbors(ref clay, correspondingLayer2Inverse, clay.Edges[edge].J, clay.Edges[edge].I, reverse);
                    }  
                }
            }
        }

        private static void AdjustTopBandY(ref Clay clay, List<int> c5list, List<int> c4list)
        {
            foreach (var vertex in c5list)
            {
                var edges = clay.Vertices[vertex].Edges;
                var vertexLocation = clay.Vertices[vertex].Location;
                foreach (var edge in edges)
                {

                    if (clay.Vertices[clay.Edges[edge].I].Location.Z < vertexLocation.Z)
                    {
                        AverageYAlongEdges(ref clay, c4list, clay.Edges[edge].J, clay.Edges[edge].I);
                    }
                    else if (clay.Vertices[clay.Edges[edge].J].Location.Z < vertexLocation.Z)
                    {
                        AverageYAlongEdges(ref clay, c4list, clay.Edges[edge].I, clay.Edges[edge].J);
                    }
                    
                }
            }
        }

        /// <summary>
        /// The source location is read once, before any writes. Each target edge touching the moved
        /// vertex calls SetRadialPosition again, so with several matches the last one processed
        /// sets the final position.
        /// </summary>
        private static void RepositionNeighbors(ref Clay clay, List<int> targetList, int sourceIndex, int vertexIndex, bool reverse)
        {
            var sourceLocation = clay.Vertices[sourceIndex].Location;
            foreach (var target in targetList)
            {
                foreach (var edge in clay.Vertices[target].Edges)
                {
                    if (clay.Edges[edge].J != vertexIndex && clay.Edges[edge].I != vertexIndex)
                    {
                        continue;
                    }

                    // Picks the endpoint other than the moved vertex, which is the target itself
                    // for an edge incident to it.
                    int neighborIndex = clay.Edges[edge].J != vertexIndex ? clay.Edges[edge].J : clay.Edges[edge].I;
                    SetRadialPosition(ref clay, reverse, neighborIndex, sourceLocation, vertexIndex);
                }
            }
        }

        /// <summary>
        /// Only X and Z change; Y is kept. Example: neighbour X,Z = (3,-1) and source (1,-3) give
        /// midpoint (2,-2) and radius √8 ≈ 2.83, so the vertex lands at X = 2.83 (or -2.83 when
        /// reverse) and Z = -2.83.
        /// </summary>
        private static void SetRadialPosition(ref Clay clay, bool reverse, int neighborIndex, Point3f sourceLocation, int vertexIndex)
        {
            var neighborLocation = clay.Vertices[neighborIndex].Location;
            double midX = (neighborLocation.X + sourceLocation.X) * 0.5;
            double midZ = (neighborLocation.Z + sourceLocation.Z) * 0.5;
            double radius = Math.Sqrt(midX * midX + midZ * midZ);
            clay.Vertices[vertexIndex].Location.X = (float)(reverse ? -radius : radius);
            // Radius is never negative, so Z always ends up at or below 0.
            clay.Vertices[vertexIndex].Location.Z = (float)(-radius);
        }

        /// <summary>
        /// As in RepositionNeighbors, every matching edge overwrites Y, so the last target edge
        /// found wins.
        /// </summary>
        private static void AverageYAlongEdges(ref Clay clay, List<int> targetList, int sourceIndex, int vertexIndex)
        {
            var sourceLocation = clay.Vertices[sourceIndex].Location;
            foreach (var target in targetList)
            {
                foreach (var edge in clay.Vertices[target].Edges)
                {
                    if (clay.Edges[edge].J != vertexIndex && clay.Edges[edge].I != vertexIndex)
                    {
                        continue;
                    }

                    int neighborIndex = clay.Edges[edge].J == vertexIndex ? clay.Edges[edge].I : clay.Edges[edge].J;
                    var neighborLocation = clay.Vertices[neighborIndex].Location;
                    // Example: source Y 4 and neighbour Y 2 set the vertex Y to 3.
                    clay.Vertices[vertexIndex].Location.Y = (neighborLocation.Y + sourceLocation.Y) * 0.5f;
                }
            }
        }

        /// <summary>
        /// Returns the largest |X| distance from the first c5 vertex to any c7 vertex and the
        /// largest |Y| distance from the first c9 vertex to any c11 vertex. An empty c7 or c11
        /// leaves the matching result at 0, and the first list is indexed only inside its loop.
        /// Example: c5[0].X = 1 and c7 X values {3, -2} give diffs 2 and 3, so extrudeAmount = 3.
        /// </summary>
        private static void MeasureExtents(ref Clay clay, List<int> c5list, List<int> c7list, List<int> c9list,
            List<int> c11list, out float extrudeAmount, out float scaleAmount)
        {
            extrudeAmount = 0;
            scaleAmount = 0;
            for (int i = 0; i < c7list.Count; i++)
            {
                float diffX = Math.Abs(clay.Vertices[c5list[0]].Location.X - clay.Vertices[c7list[i]].Location.X);
                if (diffX > extrudeAmount)
                {
                    extrudeAmount = diffX;
                }
            }
            
            for (int i = 0; i < c11list.Count; i++)
            {
                float diffY = Math.Abs(clay.Vertices[c9list[0]].Location.Y - clay.Vertices[c11list[i]].Location.Y);
                if (diffY > scaleAmount)
                {
                    scaleAmount = diffY;
                }
            }
        }

        private static Clay ScaleToReference(Clay clay, Dictionary<string, List<int>> groupDict, double topSideLength)
        {
            Clay tempClay = clay;
            // Takes the smallest X over the group's vertices; an empty group leaves the seed
            // double.MaxValue.
            var currentTopLength = groupDict[StringTable.GetString(2605)].Aggregate(double.MaxValue,
                (agg, x) => Math.Min(tempClay.Vertices[x].Location.X, agg));
            // Example: smallest X of 2 and topSideLength 5 give scaleFactor 2.5.
            double scaleFactor = topSideLength / currentTopLength;
            // Scales about the WorldXY origin in X and Z only; Y is given factor 1 and keeps its
            // size.
            tempClay.TransformVertices(Transform.Scale(Rhino.Geometry.Plane.WorldXY, scaleFactor, 1, scaleFactor));
            return tempClay;
        }

        /// <summary>
        /// The collection initializer calls Add, so a duplicate key would throw ArgumentException.
        /// The two diagonal vectors have length √2 while the axis vectors have length 1.
        /// </summary>
        private static Dictionary<string,Vector3d> CreateAxisDirections()
        {
            return new Dictionary<string, Vector3d>
            {
                {StringTable.GetString(1563), Vector3d.XAxis},
                {StringTable.GetString(1615), Vector3d.YAxis},
                {StringTable.GetString(1667), Vector3d.XAxis},
                {StringTable.GetString(1727), Vector3d.YAxis},
                {StringTable.GetString(1787), -Vector3d.XAxis},
                {StringTable.GetString(1867), -Vector3d.YAxis},
                {StringTable.GetString(1947), Vector3d.YAxis},
                {StringTable.GetString(1538), Vector3d.ZAxis},
                {StringTable.GetString(2034), Vector3d.YAxis},
                {StringTable.GetString(2102), new Vector3d(1, 0, 1)},
                {StringTable.GetString(2186), new Vector3d(-1, 0, 1)},
                {StringTable.GetString(2290), Vector3d.YAxis},
                {StringTable.GetString(2350), Vector3d.XAxis},
                {StringTable.GetString(2426), -Vector3d.XAxis},
                {StringTable.GetString(2574), -Vector3d.ZAxis},
                {StringTable.GetString(2514), Vector3d.YAxis},
            };
        }
    }
}
