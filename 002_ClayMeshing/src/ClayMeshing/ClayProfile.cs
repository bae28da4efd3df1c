/*
 * Holds the dimensions of a profile with defaults, together with the Clay object it measures and a
 * string-keyed map of index lists. Each property is a plain get/set over its backing field with no
 * validation. UpdateSealThickness is the only method that derives a value. It replaces
 * SealThickness with the distance between two Clay vertices at fixed indices, so it must run after
 * Clay has been assigned and its vertices placed.
 */
namespace ClayMeshing
{
    using System.Collections.Generic;




    using ClayKernel.Geometry;

    

    using Rhino;

    using Rhino.Geometry;

    

    internal class ClayProfile

    {
        /// <summary>
        /// Used only as a vertex index into Clay.Vertices in UpdateSealThickness, not as a loop
        /// count.
        /// </summary>
        private const int PointsPerSlice = 40;

        /// <summary>
        /// The second fixed vertex index. Together with PointsPerSlice, it means Clay must hold at
        /// least 49 vertices before UpdateSealThickness runs.
        /// </summary>
        private const int TopChokeDepth = 48;

        private double _diameter;

        private double _sealWidth;

        private double _sealDepth;

        private double _sealThickness;

        private double _moveCornerWidth;

        private double _moveCornerDepth;

        private double _topWidth;

        private double _topThickness;

        private double _shoulderWidth;

        private double _shoulderThickness;

        private double _middleWidth;

        private double _middleThickness;

        private double _bottomWidth;

        private double _bottomThickness;

        private bool _moveCorner;

        private Clay _clay;

        /// <summary>
        /// Stored through IndexVertices. Nothing in this class reads it.
        /// </summary>
        private Dictionary<string, List<int>> _indexVertices;

        

        internal ClayProfile(Clay clay, Dictionary<string, List<int>> indexVertices)

        {

            // Radius reads and writes the _diameter field, so the 8.675 stored here is what Radius
            // returns.
            this.Radius = 8.675;

            this.SealWidth = 15;

            this.SealDepth = 15;

            // This is only a starting value. UpdateSealThickness overwrites it with a measured
            // distance.
            this.SealThickness = 1.2;

            this.MoveCornerWidth = 2;

            this.MoveCornerDepth = 2;

            this.TopWidth = 15;

            this.TopThickness = 1;

            this.ShoulderWidth = 8;

            this.ShoulderThickness = 3;

            this.MiddleWidth = 4;

            this.MiddleThickness = 2;

            this.BottomWidth = 4;

            this.BottomThickness = 2;

            this.MoveCorner = false;



            // Stored by reference and not checked for null. A null Clay only fails later, inside
            // UpdateSealThickness.
            this.Clay = clay;



            this.IndexVertices = indexVertices;

        }



        internal double Radius { get => _diameter; set => _diameter = value; }

        internal double SealWidth { get => _sealWidth; set => _sealWidth = value; }

        internal double SealDepth { get => _sealDepth; set => _sealDepth = value; }

        internal double SealThickness { get => _sealThickness; set => _sealThickness = value; }

        internal double MoveCornerWidth { get => _moveCornerWidth; set => _moveCornerWidth = value; }

        internal double MoveCornerDepth { get => _moveCornerDepth; set => _moveCornerDepth = value; }

        internal double TopWidth { get => _topWidth; set => _topWidth = value; }

        internal double TopThickness { get => _topThickness; set => _topThickness = value; }

        internal double ShoulderWidth { get => _shoulderWidth; set => _shoulderWidth = value; }

        internal double ShoulderThickness { get => _shoulderThickness; set => _shoulderThickness = value; }

        internal double MiddleWidth { get => _middleWidth; set => _middleWidth = value; }

        internal double MiddleThickness { get => _middleThickness; set => _middleThickness = value; }

        internal double BottomWidth { get => _bottomWidth; set => _bottomWidth = value; }

        internal double BottomThickness { get => _bottomThickness; set => _bottomThickness = value; }

        internal bool MoveCorner { get => _moveCorner; set => _moveCorner = value; }

        internal Clay Clay { get => _clay; set => _clay = value; }

        internal Dictionary<string, List<int>> IndexVertices { get => _indexVertices; set => _indexVertices = value; }



        internal void UpdateSealThickness()

        {

            // The result is the straight-line distance between vertex 40 and vertex 48. If Clay's
            // vertices move afterwards, SealThickness stays stale until this is called again.
            this.SealThickness = this.Clay.Vertices[PointsPerSlice].Location.DistanceTo(this.Clay.Vertices[TopChokeDepth].Location);

        }

    }

}
