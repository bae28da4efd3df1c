/*
 * Abstract base for axis gumballs that keeps the hover state in _isOn and exposes it read-only
 * through IsOn; derived classes write the field directly, and its bounding-box handler adds
 * nothing to the view's bounds.
 */
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.Display;
using Rhino.Input;

namespace Clay4Rhino.Gumballs
{
    /// <summary>
    /// Axis gumball implements a simple axis gumball.
    /// </summary>
    public abstract class GumballAxis : GumballAxisODrag
    {
        protected bool _isOn;

        #region IGumball Members

        public override bool IsOn
        {
            get { return this._isOn;  }
            protected set
            {
            }
        }

        #endregion IGumable Members

        protected override void DisplayPipeline_CalculateBoundingBox(object sender, Rhino.Display.CalculateBoundingBoxEventArgs e)
        {
        }
    }
}
