/*
 * Groups mesh division counts with a diameter and three X/Y size pairs, all with defaults. The
 * setters are plain and do no range checks, so zero or negative counts pass through unchanged.
 */
namespace ClayMeshing
{
    using Rhino.Geometry;

    

    internal class DivisionSettings

    {

        private int _divAlong;

        private int _divN;

        private int _divS;

        private int _divW;

        private int _divE;



        private double _diameter;

        private double _topX;

        private double _topY;

        private double _middleX;

        private double _middleY;

        private double _bottomX;

        private double _bottomY;



        internal DivisionSettings()

        {

            // This is twice the 8.675 that ClayProfile sets as its Radius default.
            this.Diameter = 17.35;

            this.DivAlong = 16;

            // The top, middle and bottom pairs all start at the same 4 by 1.7 values, so only
            // later assignments make them differ.
            this.TopX = 4;

            this.TopY = 1.7;

            this.MiddleX = 4;

            this.MiddleY = 1.7;

            this.BottomX = 4;

            this.BottomY = 1.7;

            // DivN and DivS start at 3, while DivW and DivE start at 2.
            this.DivN = 3;

            this.DivS = 3;

            this.DivW = 2;

            this.DivE = 2;

        }



        internal int DivAlong { get => _divAlong; set => _divAlong = value; }

        internal int DivN { get => _divN; set => _divN = value; }

        internal int DivS { get => _divS; set => _divS = value; }

        internal int DivW { get => _divW; set => _divW = value; }

        internal int DivE { get => _divE; set => _divE = value; }

        internal double Diameter { get => _diameter; set => _diameter = value; }

        internal double TopX { get => _topX; set => _topX = value; }

        internal double TopY { get => _topY; set => _topY = value; }

        internal double MiddleX { get => _middleX; set => _middleX = value; }

        internal double MiddleY { get => _middleY; set => _middleY = value; }

        internal double BottomX { get => _bottomX; set => _bottomX = value; }

        internal double BottomY { get => _bottomY; set => _bottomY = value; }

    }

}
