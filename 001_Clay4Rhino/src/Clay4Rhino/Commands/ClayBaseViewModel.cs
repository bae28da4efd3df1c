/*
 * Holds the clay preview objects a command edits and draws them through Rhino display-pipeline
 * events. SetGeometry replaces the list from a kernel compute result and carries each object's
 * smooth level over by index. RestoreAttributes rebuilds the objects with the current
 * visualization. Property changes reach Compute unless FalseEvent suppresses them. The OK, CANCEL
 * and HELP commands post custom messages that the command's ProcessCustomMessage reads, and
 * Dispose detaches the display hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using ClayKernel.Geometry;
using Clay4Rhino.DocObjects;
using Gumballs;
using LocalizationGlobal;
using Rhino.DocObjects;
using Rhino.Input.Custom;
using RhinoWindows.Input;
using DelegateCommand = RhinoWindows.Input.DelegateCommand;
using Rhino;
using ClayKernel.Symmetry;
using Rhino.Display;
using Rhino.Geometry;

namespace Clay4Rhino.Commands
{
    public class ClayBaseViewModel : NotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Created non-null in the constructor; the command checks it for null to tell accept from
        /// failure.
        /// </summary>
        internal List<ClayObjectBase> ClayObjects;
        private Visibility _controlsVisibility = Visibility.Hidden;

        public ClayBaseViewModel()
        {
            ClayObjects = new List<ClayObjectBase>();
            // Starts true, so PropertyChangedBase ignores changes until FalseEvent is cleared.
            FalseEvent = true;
        }

        /// <summary>
        /// Each get creates a new DelegateCommand; the three commands differ only in the string
        /// they post.
        /// </summary>
        public System.Windows.Input.ICommand CANCEL => new RhinoWindows.Input.DelegateCommand(OnCANCEL);

        public Visibility ControlsVisibility
        {
            get { return _controlsVisibility; }
            set
            {
                _controlsVisibility = value;
                RaisePropertyChangedEvent("ControlsVisibility");
            }
        }

        public System.Windows.Input.ICommand HELP => new RhinoWindows.Input.DelegateCommand(OnHELP);

        public System.Windows.Input.ICommand OK => new RhinoWindows.Input.DelegateCommand(OnOK);

        #region IDisposable Members

        /// <summary>
        /// Only detaches the display handlers and redraws; the object list is left in place.
        /// </summary>
        public virtual void Dispose()
        {
            EnableDisplay(false);
        }

        #endregion

        internal void SetGeometry(ComputeResult meshingResult, SymmetryInfoV2[] symmetryInfoArray = null)
        {
            if (meshingResult == null) { return; }
            // On a kernel error a warning is shown and the previous objects stay, because the list
            // is cleared only after this check.
            if (meshingResult.HasError)
            {
                MessageBoxResult result = MessageBox.Show(Localization.Localize.sError_Generating_Geometry_Change_Input_Parameters,  Localization.Localize.sClayoo,  MessageBoxButton.OK, MessageBoxImage.Warning );
                return;
            }


            // Levels are saved by position before clearing. With old levels [2,3] and three new
            // clays, clays 0 and 1 get 2 and 3, and clay 2 gets the default setting. A non-null
            // symmetryInfoArray must be at least as long as Clays, since it is indexed by the same
            // i.
            List<int> SmoothLevelList = new List<int>(ClayObjects.Count);
            foreach (ClayObjectBase c in ClayObjects){ SmoothLevelList.Add(c.SmoothLevel);}
            ClayObjects.Clear();
            for (var i = 0; i < meshingResult.Clays.Length; i++)
            {
                var clayKernelMesh = meshingResult.Clays[i] as Clay; 
                if(clayKernelMesh == null){ continue; }

                ClayObjects.Add(ClayMeshBuilder.CreateClayObject(clayKernelMesh, SelectionCallback.Instance.DominantVisualization
                    , SmoothLevelList.Count > i ? SmoothLevelList[i] : Clay4Rhino.App.Settings.ClaySettings.SmoothLevel,
                    symmetryInfoArray !=null? symmetryInfoArray[i] : null));
            }

            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        internal void RestoreAttributes()
        {
            for (var i = 0; i < ClayObjects.Count; i++)
            {
                // CreateClayObject returns a fresh object, so the attributes are saved and
                // reassigned; the clay, smooth level and symmetry come from the old object.
                var at = ClayObjects[i].Attributes;
                ClayObjects[i] =
                    ClayMeshBuilder.CreateClayObject(ClayObjects[i].GetClay(), SelectionCallback.Instance.DominantVisualization,
                        ClayObjects[i].SmoothLevel, ClayObjects[i].GetSymmetryInfo());
                ClayObjects[i].Attributes = at;
            }
        }

        protected virtual void Compute()
        {
        }

        /// <summary>
        /// Property-change handler: ignored while FalseEvent is true; otherwise the subclass's
        /// Compute runs.
        /// </summary>
        protected void PropertyChangedBase(object sender, PropertyChangedEventArgs e)
        {
            if (FalseEvent)
            {
                return;
            }

            Compute();
        }

        #region callbacks

        private void OnOK()
        {
            // The closed type ClayBaseCommand<ClayBaseViewModel> is used only to reach the
            // constants, which have the same value for every T.
            GetBaseClass.PostCustomMessage(ClayBaseCommand<ClayBaseViewModel>.OK);
        }

        private void OnCANCEL()
        {
            GetBaseClass.PostCustomMessage(ClayBaseCommand<ClayBaseViewModel>.CANCEL);
        }

        private void OnHELP()
        {
            GetBaseClass.PostCustomMessage(ClayBaseCommand<ClayBaseViewModel>.HELP);
        }

        #endregion
        #region display conduit
        /// <summary>
        ///     Display conduit methods
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void DisplayPipelineCalculateBoundingBox(object sender, CalculateBoundingBoxEventArgs e)
        {
            // Adding each mesh's box keeps Rhino's view clipping from cutting off the preview.
            if (ClayObjects != null)
            {
                foreach (ClayObjectBase b in ClayObjects)
                {
                    e.IncludeBoundingBox(b.MeshGeometry.GetBoundingBox(true));
                }
            }
        }

        /// <summary>
        /// Same boxes for zoom extents, so zooming frames the preview objects.
        /// </summary>
        protected virtual void DisplayPipelineCalculateBoundingBoxZoomExtents(object sender, CalculateBoundingBoxEventArgs e)
        {
            if (ClayObjects != null)
            {
                foreach (ClayObjectBase b in ClayObjects)
                    e.IncludeBoundingBox(b.MeshGeometry.GetBoundingBox(true));
            }
        }

        protected virtual void DisplayPipelinePostDrawObjects(object sender, DrawEventArgs e)
        {
            if (ClayObjects != null)
            {
                foreach (ClayObjectBase b in ClayObjects)
                    b.DrawPreview(e);
            }
        }

        /// <summary>
        /// Calls must pair: each true call adds another copy of the three handlers, and each false
        /// call removes one. The redraw is skipped when no document is active.
        /// </summary>
        protected virtual void EnableDisplay(bool enable)
        {
            if (enable)
            {
                DisplayPipeline.CalculateBoundingBox += DisplayPipelineCalculateBoundingBox;
                DisplayPipeline.PostDrawObjects += DisplayPipelinePostDrawObjects;
                DisplayPipeline.CalculateBoundingBoxZoomExtents += DisplayPipelineCalculateBoundingBoxZoomExtents;
            }
            else
            {
                DisplayPipeline.CalculateBoundingBox -= DisplayPipelineCalculateBoundingBox;
                DisplayPipeline.PostDrawObjects -= DisplayPipelinePostDrawObjects;
                DisplayPipeline.CalculateBoundingBoxZoomExtents -= DisplayPipelineCalculateBoundingBoxZoomExtents;
            }

            RhinoDoc.ActiveDoc?.Views.Redraw();
        }
        #endregion
    }
}
