/*
 * Holds the sphere's parameters for the panel and command line and recomputes its clay geometry
 * through ReplayStateFactory.Compute. Parameters is the caller's own object, so every setter
 * changes it in place. Two static parameter sets, shared by all instances, remember segment counts
 * separately for quad and polygonal mode. Plane and radius are written to all three sets, so they
 * stay common to both modes. Setting Mode swaps in the remembered counts for the new mode and
 * raises change events for the properties that depend on it.
 */
namespace Clay4Rhino.Commands.Primitives
{
    #region

    using Clay4Rhino.Gumballs;
    using global::Gumballs;
    using App;
    using Rhino;
    using Rhino.Geometry;

    #endregion

    public sealed class SphereViewModel : ClayBaseViewModel
    {
        internal SphereParameters Parameters;
        /// <summary>
        /// Created together on the first construction only and reused by every later instance.
        /// </summary>
        private static SphereParameters _quadSetings;
        private static SphereParameters _polygonSetings;

        #region ACTIVES_METHODS

        protected override void Compute()
        {
            var result = ReplayStateFactory.Compute(Parameters);
            SetGeometry(result, null);
        }
        #endregion

        #region CONSTRUCTORS

        internal SphereViewModel(ref SphereParameters ex)
        {
            Parameters = ex;
            if (_quadSetings == null && _polygonSetings == null) 
            {
                _quadSetings = SphereParameters.DefaultQuad();
                _polygonSetings = SphereParameters.DefaultPolygonal();
            }

            EnableDisplay(true);
            PropertyChanged += PropertyChangedBase;
            // Runs once at construction so geometry exists before any property is changed.
            Compute();

        }
       
        #endregion

        #region DISPLAY_PROPERTIES

        public Plane Plane
        {
            get { return Parameters.Plane; }
            set
            {
                // One chained assignment keeps the plane the same in the current set and both
                // remembered sets.
                Parameters.Plane = _quadSetings.Plane = _polygonSetings.Plane = value;
                RaisePropertyChangedEvent(nameof(Plane));
            }
        }

        public int DivY
        {
            get { return Parameters.DivY; }
            set
            {
                Parameters.DivY = value;
                // The count is remembered only under the active mode, so each mode keeps its own
                // DivY.
                if (!Parameters.IsQuad)
                    _polygonSetings.DivY = value;
                else
                    _quadSetings.DivY = value;
                RaisePropertyChangedEvent(nameof(DivY));
            }
        }

        public int DivX
        {
            get { return Parameters.DivX; }
            set
            {
                Parameters.DivX = value;
                // Same rule as DivY: only the active mode's remembered set gets the new count.
                if (!Parameters.IsQuad)
                    _polygonSetings.DivX = value;
                else
                    _quadSetings.DivX = value;
                RaisePropertyChangedEvent(nameof(DivX));


            }
        }

        /// <summary>
        /// Lowest allowed X segment count: 3 in polygonal mode, 1 in quad mode.
        /// </summary>
        public int MinimumDivX
        {
            get
            {
                if(!Parameters.IsQuad)
                return 3;
                return 1;
            }
        }

        public double Radius
        {
            get { return Parameters.Radius; }
            set
            {
                Parameters.Radius = _quadSetings.Radius = _polygonSetings.Radius = value;
                RaisePropertyChangedEvent(nameof(Radius));
            }
        }
        public bool EnableSegmentsZ
        {
            // The Z segment count is editable only in polygonal mode.
            get { return !Parameters.IsQuad; }
        }
        public bool IsQuad
        {
            get { return Parameters.IsQuad; }
        }
        public FacesMode4Primitves Mode
        {
            get {
                if (Parameters.IsQuad)
                    return FacesMode4Primitves.Quad;
                return FacesMode4Primitves.Polygonal;
            }
            set
            {
                // Counts come from the new mode's remembered set; the DivX and DivY setters saved
                // the outgoing counts there beforehand.
                var isQuad = value == FacesMode4Primitves.Quad;
                Parameters.IsQuad = isQuad;
                Parameters.DivX = isQuad ? _quadSetings.DivX : _polygonSetings.DivX;
                Parameters.DivY = isQuad ? _quadSetings.DivY : _polygonSetings.DivY;
                // Raises change events for the swapped counts and for each property computed from
                // IsQuad.
                RaisePropertyChangedEvent(nameof(DivX));
                RaisePropertyChangedEvent(nameof(DivY));
                RaisePropertyChangedEvent(nameof(MinimumDivX));
                RaisePropertyChangedEvent(nameof(EnableSegmentsZ));
                RaisePropertyChangedEvent(nameof(IsQuad));
            }
        }
        #endregion DISPLAY_PROPERTIES_END
        
    }
}
