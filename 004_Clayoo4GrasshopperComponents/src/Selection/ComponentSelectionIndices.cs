/*
 * Outputs the indices of the vertices, edges or faces selected on an input clay object, captured
 * only on demand. The Get Selection menu item sets m_NeedCheck and expires the solution. The next
 * ComputeInstance then requires the selection callback to be active and not in object mode, reads
 * the selected indices, and records the current selection mode together with the element count for
 * that mode. Later solves keep the stored indices but fail with a warning whenever the mode or the
 * element count no longer matches the recorded snapshot.
 */
using System;
using System.Collections.Generic;

using Clay4Rhino.DocObjects;
using ClayKernel;

using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using LocalizationGlobal.Localization;
using static Clay4Rhino.App.Settings;
using SelectionCallback = Gumballs.SelectionCallback;

namespace Clayoo4Grasshopper.Components.Selection
{
    public class ComponentSelectionIndices : ComponentBase
    {
        #region Input

        int m_in_inClayObject;
        ClayObject m_in_clayObject = null;

        #endregion

        #region Output

        int m_out_outIndices;
        List<int> m_out_indices = null;

        #endregion

        /// <summary>
        /// Snapshot taken when the selection was captured; the staleness check in ComputeInstance
        /// compares against it.
        /// </summary>
        SelectionMode m_LastSelectionMode;
        int m_LastSelectionValue;
        /// <summary>
        /// Handler wired in the constructor and passed to the context menu item added in
        /// AppendAdditionalMenuItems.
        /// </summary>
        EventHandler Menu_GetSelectionClicked;
        /// <summary>
        /// Set by the menu handler and cleared only after a successful capture, so a capture that
        /// fails is retried on the next solve.
        /// </summary>
        bool m_NeedCheck = false;

        #region Constructor

        public ComponentSelectionIndices()
            : base(Localize.sClay_Selection_Indices, Localize._ClaySelectionIndices, Localize.sDescription_Component_Selection_Indices, Localize.sSelection)
        {
            //Add get selection menu
            Menu_GetSelectionClicked += ComponentSelectionIndices_Menu_GetSelectionClicked;
        }

        #endregion

        #region GH_Component Methods

        public override Guid ComponentGuid
        {
            get { return new Guid("a2d123c8-4c7a-47cb-a853-34cc7b6cf334"); }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Clayoo4Grasshopper.Properties.Resources.CLAYOO_GH_Clay_Selection;
            }
        }

        public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            GH_DocumentObject.Menu_AppendItem(menu, Localize.sGet_Selection, Menu_GetSelectionClicked, true);
        }

        #endregion

        #region ComponentBase Methods

        protected override bool CheckInputParameters()
        {
            if (m_in_clayObject == null)
            {
                AddParameterError(Localize.sClay_Object);
                return false;
            }

            return true;
        }

        protected override bool ComputeInstance()
        {
            // The capture runs only after a menu click, not on every solve, so ordinary recomputes
            // keep the previously captured indices.
            if (m_NeedCheck)
            {
                if (!SelectionCallback.Instance.IsActive)
                {
                    AddParameterError(Localize.sClayoo_must_be_turned_on);
                    return false;
                }

                if (SelectionCallback.Instance.SelectionMode == SelectionMode.Object)
                {
                    AddParameterError(Localize.sUse_Vertices__Edges_or_Faces_selection_mode);
                    return false;
                }

                // Item1 of the returned selection data holds the index list sent to the output.
                m_out_indices = m_in_clayObject.GetSelectionData().Item1;
                m_LastSelectionMode = SelectionCallback.Instance.SelectionMode;
                m_LastSelectionValue = GetItemCounts();
                m_NeedCheck = false;
            }

            // For example, if 8 vertices were captured in vertex mode and the input clay now has
            // 26 vertices, the counts differ and this warning is raised.
            if (m_LastSelectionMode != SelectionCallback.Instance.SelectionMode || 
                GetItemCounts() != m_LastSelectionValue)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, Localize.sInput_value_has_changed_use_GetSelection_again);
                return false;
            }

            return true;
        }

        protected override bool GetInputParameters(IGH_DataAccess DA)
        {
            if (!DA.GetData(m_in_inClayObject, ref m_in_clayObject)) return false;

            return true;
        }

        protected override void InitializeInputParameters()
        {
            m_in_clayObject = null;
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            m_in_inClayObject = pManager.AddParameter(new Parameters.ParameterClayObject());
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            m_out_outIndices = pManager.AddIntegerParameter(Localize.sIndices, Localize.nIndices, Localize.sDescription_Parameter_Indices, GH_ParamAccess.list);
        }

        protected override void SetOutputParameters(IGH_DataAccess DA)
        {
            DA.SetDataList(m_out_outIndices, m_out_indices);
        }

        #endregion

        #region Event handlers

        void ComponentSelectionIndices_Menu_GetSelectionClicked(object sender, EventArgs e)
        {
            m_NeedCheck = true;
            // Passing true asks Grasshopper to recompute after expiring, so ComputeInstance runs
            // with m_NeedCheck set.
            ExpireSolution(true);
        }

        /// <summary>
        /// Counts the elements that match the current selection mode. It returns 0 without a clay
        /// object and -1 for any mode other than vertex, edge or face.
        /// </summary>
        int GetItemCounts()
        {
            if (m_in_clayObject == null)
            {
                return 0;
            }

            switch (SelectionCallback.Instance.SelectionMode)
            {
                case SelectionMode.Vertex:
                    return m_in_clayObject.GetClay().Vertices.Length;

                case SelectionMode.Edge:
                    return m_in_clayObject.GetClay().Edges.Length;

                case SelectionMode.Face:
                    return m_in_clayObject.GetClay().Faces.Length;
            }

            return -1;
        }

        #endregion
    }
}
