using System;
using System.Windows.Forms;

using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.UI;

namespace Clay4Rhino.Gumballs
{
    /// <summary>
    /// An object axis to change a specified value in one dimension by hand.
    /// </summary>
    public abstract class Gumball1DAxis : GumballAxis
    {
        #region Private Fields

        /// <summary>
        /// In Gumball1D this is the start of the vector. In Gumball1D2way it is the moving handle.
        /// </summary>
        protected Point3d _originPoint;
        protected DisplayBitmap _tooltipBackground;

        private double _distance;
        /// <summary>
        /// Backing fields for the public events. Gumball1D2way hides OnDragging with its own.
        /// </summary>
        private event EventHandler _onChange;
        private event EventHandler _ongoingDragging;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Gumball1DAxis"/> class.
        /// </summary>
        public Gumball1DAxis()
        {
        }

        #endregion Constructor

        #region Public Events

        /// <summary>
        /// Event on which user changes de gumball.
        /// </summary>
        public event EventHandler OnChange
        {
            add { _onChange += value; }
            remove { _onChange -= value; }
        }

        /// <summary>
        /// Event on which user is draggin the gumball across the window.
        /// </summary>
        public event EventHandler OnDragging
        {
            add { _ongoingDragging += value; }
            remove { _ongoingDragging -= value; }
        }

        #endregion Public Events

        #region Public Properties

        /// <summary>
        /// Gets or sets the distance of the gumball.
        /// </summary>
        public virtual double Distance
        {
            get { return _distance; }
            set { _distance = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Sets the origin of the gumball.
        /// </summary>
        /// <param name="origin">The origin <see cref="Point3d"/> of the dragger.</param>
        public void SetOrigin(Point3d origin)
        {
            // An unset origin is ignored, but Compute still runs.
            if (origin != Point3d.Unset) _plane.Origin = origin;
            Compute();
        }

        #endregion

        #region Private/Protected Methods

        /// <summary>
        /// Callback event on mouse double click
        /// </summary>
        internal override void OnMouseDoubleClick(object sender, MouseCallbackEventArgs e)
        {
            if (_gumballDlg != null)
            {
                if (_gumballDlg.Visible)
                {
                    _gumballDlg.Close();
                }
            }
            
            // A new dialog is created on every double-click, even when it is not shown.
            CreateDialog();

            if (_isOn)
                ShowDlg(e);
        }

        /// <summary>
        /// Callback event on gumball dialog closed
        /// </summary>
        protected override void GumballDlg_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Only an OK result applies the typed value.
            if (_gumballDlg.DialogResult != DialogResult.OK)
                return;

            // Values within model tolerance of zero are never applied. Negative values pass
            // because the check uses the absolute value.
            if (Math.Abs(_gumballDlg.Num) > RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
            {
                Distance = _gumballDlg.Num;
                RaiseOnChangeEvent(this, null);
            }
        }

        /// <summary>
        /// Creates the <see cref="Gumball"/> dialog <see cref="TypeNumberDlg"/>.
        /// </summary>
        protected abstract void CreateDialog();

        /// <summary>
        /// Triggers the Onchange event.
        /// </summary>
        protected void RaiseOnChangeEvent(object sender, EventArgs e)
        {
            // Copied to a local so a handler removed between the null check and the call cannot
            // cause a null call.
            var h = _onChange;
            if (null != h) h(sender, e);
        }

        /// <summary>
        /// Triggers the Ondragging event.
        /// </summary>
        protected void RaiseOnDraggingEvent(object sender, EventArgs e)
        {
            var h = _ongoingDragging;
            if (null != h) h(sender, e);
        }

        #endregion
    }
}
