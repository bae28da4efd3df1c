/*
 * Manages gumball widgets for two selection modes: a single-pick GumballSession and a multi-object
 * GumballSynchronizer. Both live in static fields, are created together on first use and are
 * returned through GetCurrent as GumballController. The base class holds the shared logic:
 * enabling and disabling, subscribing to gumball move events, drawing previews and extending
 * viewport bounds through DisplayPipeline events, and disposing gumballs. Derived controllers
 * override the virtual hooks to react to drags. IsMultipleGumball chooses which instance
 * GetCurrent and AnyGumballMoving use.
 */
namespace Gumballs
{
    #region using

    using System;
    using System.Text;

    using Clay4Rhino.Gumballs;
    using Rhino;
    using Rhino.Commands;
    using Rhino.DocObjects;
    using Rhino.Display;
    using Rhino.Geometry;
    using Rhino.Input;
    using Rhino.Input.Custom;

    using real_t = System.Double;
    #endregion

    #region Gumball
    internal class GumballController
    {
        #region Protected fields
        protected bool isReady;

        protected bool isDirty;
        #endregion

        #region Private fields

        /// <summary>
        /// Acts only as a marker for lazy setup: while it is null, GetCurrent and AnyGumballMoving
        /// call Initialize before touching the two mode instances.
        /// </summary>
        private static GumballController _currentGumball;
        private static GumballSession _singlePickGumball;
        private static GumballSynchronizer _multipleChoiceGumball;
        private bool _originalGridSnap;

        private static bool _multipleGumball;
        private static OptionKind _mode;

        private bool _enabled;

        private bool _isLock;
        private bool _isApplyingChanges;

        protected bool isMoving;
        #endregion

        /// <summary>
        /// This is the only constructor, so derived controllers chain to it. Each construction
        /// writes the shared static Mode, so Initialize leaves Mode at OptionC.
        /// </summary>
        protected GumballController()
        {
            Enabled = true;
            IsLock = false;
            Mode = OptionKind.OptionC;
        }



        public static bool IsMultipleGumball
        {
            get { return _multipleGumball; }
            private set { _multipleGumball = value; }
        }
        public static OptionKind Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }
        public bool Enabled
        {
            get { return _enabled; }
            protected set { _enabled = value; }
        }

        public bool IsLock
        {
            get { return _isLock; }
            set { _isLock = value; }
        }
        public virtual bool CanToggle()
        {
            return false;
        }
        public bool IsApplyingChanges
        {
            get { return _isApplyingChanges; }
            protected set { _isApplyingChanges = value; }
        }

        /// <summary>
        /// Disposes the gumballs of the mode being left, so widgets from the other mode do not stay
        /// drawn. For example, passing true clears the single-pick session's gumballs.
        /// </summary>
        public static void SwitchGumballMode(bool value)
        {
            IsMultipleGumball = value;
            if (value)
            {
                _singlePickGumball.DisposeGumballs();
            }
            else
            {
                _multipleChoiceGumball.DisposeGumballs();
            }
        }
        #region Public static methds
        public static GumballController GetCurrent()
        {
            if (_currentGumball == null)
                Initialize();

            // The ternary is typed as GumballController, so both mode instances are handed out
            // through the base type.
            return (IsMultipleGumball) ? (GumballController)_multipleChoiceGumball : _singlePickGumball;
        }
        public static bool AnyGumballMoving()
        {
            if (_currentGumball == null)
                Initialize();

            // Reads the isMoving flag that OnGumballBeginMove and OnGumballEndMove keep on the
            // active mode's instance.
            return (IsMultipleGumball) ? _multipleChoiceGumball.isMoving : _singlePickGumball.isMoving;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Does nothing when the state is unchanged, so repeated calls never activate twice or
        /// release twice. Enabling passes the plane to Activate, and disabling releases the
        /// gumballs.
        /// </summary>
        internal void SetEnabled(bool value, Rhino.Geometry.Plane plane = default)
        {
            if (Enabled == value)
                return;

            Enabled = value;
            if (value)
            {
                Activate(false, plane);
            }
            else
            {
                ReleaseGumballs();
            }
        }

        internal virtual void ApplyMode(OptionKind mode, bool applyMode = true)
        {
            return;
        }
        internal virtual void Activate(bool draging = false, Rhino.Geometry.Plane plane = default)
        {
            return;
        }
        internal virtual Rhino.Geometry.Plane GetWorkPlane()
        {
            return Rhino.Geometry.Plane.Unset;
        }

        #endregion

        #region Protected methods
        /// <summary>
        /// Before restoring, it registers a new custom undo event that holds the current selection
        /// and uses this same handler. Undoing this step can therefore be reversed again, with the
        /// states swapping on each call.
        /// </summary>
        protected void OnCustomUndo(object sender, Rhino.Commands.CustomUndoEventArgs e)
        {

            SelectionState workInfo = SelectionState.FromDocument(Rhino.RhinoDoc.ActiveDoc);
            var re = e.Document.AddCustomUndoEvent(StringTable.GetString(18031), OnCustomUndo, workInfo);
            // Tags that are not a SelectionState are ignored after the new event is registered.
            if (!(e.Tag is SelectionState info))
                return;

            SelectionState.Apply(info, e.Document);
        }

        /// <summary>
        /// Unhooking has to come first: UnhookGumballEvents walks the same lists that
        /// DisposeGumballs clears. In the other order, no handlers would be detached.
        /// </summary>
        protected void ReleaseGumballs()
        {
            UnhookGumballEvents();
            DisposeGumballs();
        }
        /// <summary>
        /// Each single-pick entry pairs a gumball (Item1) with its preview objects (Item2). Each
        /// multi-choice group pairs a drawable (Item1) with its gumballs (Item2). Gumballs are
        /// disabled before they are disposed, and then both lists are emptied.
        /// </summary>
        protected void DisposeGumballs()
        {
            foreach (var item in _singlePickGumball.Gumballs)
            {
                item.Item1.Enabled = false;
                item.Item1.Dispose();
            }
            _singlePickGumball.Gumballs.Clear();

            if (_multipleChoiceGumball != null)
            {
                foreach (var item in _multipleChoiceGumball.GumballGroups)
                {
                    foreach (var gumball in item.Item2)
                    {
                        gumball.Enabled = false;
                        gumball.Dispose();
                    }
                }
                _multipleChoiceGumball.GumballGroups.Clear();
            }
        }
        #endregion

        #region Private Static methods
        /// <summary>
        /// Creates all three instances together. The single-pick and multi-choice instances are
        /// what GetCurrent returns, and the plain controller only marks that setup has run.
        /// </summary>
        private static void Initialize()
        {
            _multipleChoiceGumball = new GumballSynchronizer();
            _singlePickGumball = new GumballSession();
            _currentGumball = new GumballController();
        }
        #endregion

        #region Protected methods

        /// <summary>
        /// Adding handlers with += does not check for duplicates, so each true call needs a
        /// matching false call. Otherwise previews would be drawn and measured more than once. The
        /// bounding-box handler is attached to both the regular and the zoom-extents calculations,
        /// so Zoom Extents also frames the previews.
        /// </summary>
        protected void SetDisplayHooks(bool value)
        {
            if (value)
            {
                Rhino.Display.DisplayPipeline.PostDrawObjects += RhinoDisplayConduitPostDrawObjects;
                Rhino.Display.DisplayPipeline.CalculateBoundingBox += RhinoDisplayConduitCalculateBoundingBox;
                Rhino.Display.DisplayPipeline.CalculateBoundingBoxZoomExtents += RhinoDisplayConduitCalculateBoundingBox;
            }
            else
            {
                Rhino.Display.DisplayPipeline.PostDrawObjects -= RhinoDisplayConduitPostDrawObjects;
                Rhino.Display.DisplayPipeline.CalculateBoundingBox -= RhinoDisplayConduitCalculateBoundingBox;
                Rhino.Display.DisplayPipeline.CalculateBoundingBoxZoomExtents -= RhinoDisplayConduitCalculateBoundingBox;
            }
        }


        /// <summary>
        /// Draws the preview objects of every single-pick entry and the group drawable of every
        /// multi-choice group after the document objects.
        /// </summary>
        private void RhinoDisplayConduitPostDrawObjects(object sender, Rhino.Display.DrawEventArgs e)
        {
            foreach (var item in _singlePickGumball.Gumballs)
            {
                foreach (var previewObject in item.Item2)
                {
                    previewObject.Draw(e);
                }
            }

            if (_multipleChoiceGumball != null)
            {
                foreach (var items in _multipleChoiceGumball.GumballGroups)
                {
                    items.Item1.Draw(e);
                }
            }
        }



        /// <summary>
        /// Adds preview bounds so that near and far clipping and zooming take the gumball previews
        /// into account. Any exception is written to the command line, so a failed measurement does
        /// not propagate out of the display pipeline.
        /// </summary>
        private void RhinoDisplayConduitCalculateBoundingBox(object sender, Rhino.Display.CalculateBoundingBoxEventArgs e)
        {
            try
            {
                foreach (var item in _singlePickGumball.Gumballs)
                {
                    foreach (var tupleGumball in item.Item2)
                    {
                        e.IncludeBoundingBox(tupleGumball.GetBoundingBox2(false));
                    }
                }
                if (_multipleChoiceGumball != null)
                {
                    foreach (var itemSingle in _multipleChoiceGumball.GumballGroups)
                    {
                        e.IncludeBoundingBox(itemSingle.Item1.GetBoundingBox2(false));
                    }
                }
            }
            catch (Exception actionEx)
            {
                Rhino.RhinoApp.WriteLine(actionEx.Message);
            }

        }
        /// <summary>
        /// Attaches the four handlers that UnhookGumballEvents later removes. An override that
        /// subscribes more handlers has to detach them itself.
        /// </summary>
        protected virtual void HookGumballEvents(Clay4Rhino.Gumballs.Gumball3D gumball)
        {
            gumball.OnBeginMove += OnGumballBeginMove;
            gumball.OnChange += OnGumballChange;
            gumball.OnEndMove += OnGumballEndMove;
            gumball.OnChangeExtrude += OnGumballChangeExtrude;
        }

        protected void UnhookGumballEvents()
        {
            foreach (var item in _singlePickGumball.Gumballs)
            {
                var gum = item.Item1;
                gum.OnBeginMove -= OnGumballBeginMove;
                gum.OnChange -= OnGumballChange;
                gum.OnEndMove -= OnGumballEndMove;
                gum.OnChangeExtrude -= OnGumballChangeExtrude;
            }
            if (_multipleChoiceGumball != null)
            {
                foreach (var item in _multipleChoiceGumball.GumballGroups)
                {
                    foreach (var gumball in item.Item2)
                    {
                        gumball.OnBeginMove -= OnGumballBeginMove;
                        gumball.OnChange -= OnGumballChange;
                        gumball.OnEndMove -= OnGumballEndMove;
                        gumball.OnChangeExtrude -= OnGumballChangeExtrude;
                    }
                }
            }
        }
        /// <summary>
        /// When hotkey hooking is active, capture is switched to the default mode and
        /// _originalGridSnap records this. OnGumballEndMove only touches the hotkeys when that flag
        /// is set.
        /// </summary>
        protected virtual void OnGumballBeginMove(object sender, EventArgs e)
        {
            isMoving = true;
            if (SelectionCallback.Instance.Hotkeys != null)
            {
                if (SelectionCallback.Instance.Hotkeys.IsHooking)
                {
                    SelectionCallback.Instance.Hotkeys.EnableCapture(HotKeysDefinition.DefaultModes.Default);
                    _originalGridSnap = true;
                }
            }
        }
        protected virtual void OnGumballChange(object sender, EventArgs e)
        {
            return;
        }
        protected virtual void OnGumballChangeExtrude(object sender, EventArgs e)
        {
            return;
        }
        /// <summary>
        /// Clears isMoving for AnyGumballMoving. It calls EnableCapture again and resets the flag
        /// only when a hooked drag started. Moves that began without hooking never touch Hotkeys
        /// here.
        /// </summary>
        protected virtual void OnGumballEndMove(object sender, EventArgs e)
        {
            isMoving = false;

            if (_originalGridSnap)
            {
                SelectionCallback.Instance.Hotkeys.EnableCapture(HotKeysDefinition.DefaultModes.Default);
                _originalGridSnap = false;
            }
        }
        #endregion
    }
    #endregion
}
