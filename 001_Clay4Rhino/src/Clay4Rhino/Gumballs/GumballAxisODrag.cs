/*
 * Abstract gumball base that reports its dragging state from _isDraggingBool and supplies
 * TestIsOn, which derived classes call on each mouse move to update a hover flag and learn whether
 * the view must redraw.
 */
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;

namespace Clay4Rhino.Gumballs
{
    /// <summary>
    /// Única alineación de drag en el espacio mundo
    /// </summary>
    public abstract class GumballAxisODrag : Gumball
    {
        protected bool _isDraggingBool;
        #region IGumball Members

        public override bool IsDragging
        {
            get { return this._isDraggingBool; }
            protected set
            {
            }
        }

        #endregion IGumball Members

        /// <summary>
        /// Sets retest to match test and sets redraw only when the flag changes; it returns true
        /// only when the flag turns off, e.g. test false with retest true gives redraw true and a
        /// result of true.
        /// </summary>
        protected bool TestIsOn(bool test, out bool redraw, ref bool retest)
        {
            redraw = false;
            if (test)
            {
                if (!retest)
                {
                    retest = true;
                    redraw = true;
                    return false;
                }
            }
            else
            {
                if (retest)
                {
                    retest = false;
                    redraw = true;
                    return true;
                }
            }
            return false;
        }
    }
}
