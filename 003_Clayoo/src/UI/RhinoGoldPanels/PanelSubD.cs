/*
 * Builds a ribbon-style toolbar as a WinForms user control: one RibbonPanel filling the control
 * holds six RibbonBar groups, and each group holds vertical ItemContainer columns of ButtonItem
 * buttons. InitializeComponent creates every item, nests them, and gives each button an image from
 * the class's resource manager plus a Name, Tag and sometimes Text drawn from StringLookup. The
 * constructor must call it first, then replaces the group titles and sets every tooltip from the
 * localization tables. No click handlers are attached in this class; disposal goes through the
 * standard WinForms Dispose chain.
 */
using System.ComponentModel;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using Clayoo.Commandos.Options;

namespace Clayoo.UI.RhinoGoldPanels
{
    /// <summary>
    /// The button fields are private and only read inside this class, so its only behaviour is
    /// building the layout and localizing it.
    /// </summary>
    public class PanelSubD : UserControl
    {
        /// <summary>
        /// Stays null unless something assigns it; Dispose checks for that before disposing it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// The rightmost group and the only bar with AutoOverflowEnabled set to true; the other
        /// bars disable overflow, and all of them except ribbonPanel42 scroll instead.
        /// </summary>
        private RibbonBar ribbonPanel5;
        private ItemContainer itemContainer1;
        private ButtonItem cSettings;
        private ButtonItem cHelp;
        private ItemContainer itemContainer2;
        private ButtonItem cHotkeySettings;
        private RibbonBar ribbonPanel4;
        private ItemContainer itemContainer3;
        private ButtonItem cSelectAll;
        private ButtonItem cSelectionGrow;
        private ItemContainer itemContainer4;
        private ButtonItem cSelectNone;
        private ButtonItem cSelectionShrink;
        private ItemContainer itemContainer5;
        private ButtonItem cSelectInvert;
        private ButtonItem cSelectU;
        private ItemContainer itemContainer6;
        private ButtonItem cSelectV;
        private ItemContainer itemContainer7;
        private ButtonItem cSelectCreases;
        private ButtonItem cSelectRingEdges;
        private ItemContainer itemContainer8;
        private ButtonItem cSelectUncrease;
        private ButtonItem cSelectEdgeLoop;
        private ItemContainer itemContainer9;
        private ButtonItem cSelectNaked;
        private ButtonItem cSetPlane;
        private ItemContainer itemContainer10;
        private ButtonItem cSelectCoplanar;
        private ButtonItem cResetPlane;
        private ItemContainer itemContainer11;
        private ButtonItem cPaintSelection;
        private ButtonItem cCreateSet;
        private RibbonBar ribbonPanel3;
        private ItemContainer itemContainer12;
        private ButtonItem cFill;
        private ItemContainer itemContainer13;
        private ButtonItem cSubD;
        private ButtonItem cShell;
        private ItemContainer itemContainer14;
        private ButtonItem cSplitSides;
        private ButtonItem cKnife;
        private ItemContainer itemContainer15;
        private ButtonItem cMatch;
        private ButtonItem cWrap;
        private ItemContainer itemContainer16;
        private ButtonItem cSymmetry;
        private ItemContainer itemContainer17;
        private ButtonItem cWeld;
        private ButtonItem cFlipNormals;
        private ItemContainer itemContainer18;
        private ButtonItem cExtract;
        private ButtonItem cUnify;
        private ItemContainer itemContainer19;
        private ButtonItem cOffset;
        private ButtonItem cCrease;
        private ItemContainer itemContainer20;
        private ButtonItem cInset;
        private ButtonItem cUncrease;
        private ItemContainer itemContainer21;
        private ButtonItem cExtrude;
        private ButtonItem cProjectToPlane;
        private ItemContainer itemContainer23;
        private ButtonItem cCollapse;
        private ButtonItem cSubdivisionLevel;
        /// <summary>
        /// Not added to a bar directly: it sits inside itemContainer21 above cSubdivisionLevel, so
        /// cBridge is laid out as part of that column.
        /// </summary>
        private ItemContainer itemContainer22;
        private ButtonItem cBridge;
        private RibbonBar ribbonPanel2;
        private ItemContainer itemContainer24;
        private ButtonItem cAppendFace;
        private ButtonItem cSweep2;
        private ItemContainer itemContainer25;
        private ButtonItem cPipe;
        private ItemContainer itemContainer26;
        private ButtonItem cFromCurve;
        private ButtonItem cRevolve;
        private ItemContainer itemContainer27;
        private ButtonItem cFrom2Curves;
        private ButtonItem cRing;
        private ItemContainer itemContainer28;
        private ButtonItem cToSurface;
        private ButtonItem cSignetRing;
        private ItemContainer itemContainer29;
        private ButtonItem cToMesh;
        private ButtonItem cBlueprint;
        private ItemContainer itemContainer30;
        private ButtonItem cTSpline;
        private ItemContainer itemContainer31;
        private ButtonItem cLoft;
        private ButtonItem cToNurbs;
        private ButtonItem cSweep1;
        private RibbonBar ribbonPanel1;
        private ItemContainer itemContainer33;
        private ButtonItem cDrawPlane;
        private ButtonItem cDrawCylinder;
        private ItemContainer itemContainer34;
        private ButtonItem cDrawBox;
        /// <summary>
        /// Nested inside itemContainer34 under cDrawBox rather than added to ribbonPanel1, so
        /// cDrawEllipsoid shares the box's column.
        /// </summary>
        private ItemContainer itemContainer35;
        private ButtonItem cDrawEllipsoid;
        private ItemContainer itemContainer36;
        private ButtonItem cDrawTorus;
        private ButtonItem cDrawCone;
        private ItemContainer itemContainer37;
        private ButtonItem cDrawSphere;
        private ButtonItem cDrawTruncatedCone;
        /// <summary>
        /// The leftmost group, holding only cEditMode with its image placed below;
        /// InitializeComponent sets no title for it, so the constructor supplies the only one.
        /// </summary>
        private RibbonBar ribbonPanel42;
        private ButtonItem cEditMode;
        private ButtonItem cFeedbackReport;
        private ButtonItem cDrawBezel;
        /// <summary>
        /// The root container that fills the user control; all six bars are its child controls, so
        /// they are disposed through the control tree, not through components.
        /// </summary>
        private RibbonPanel ribbonPanel;
        /// <summary>
        /// Added last to ribbonPanel2 and holds only cIsocurve, the one button whose image comes
        /// from ImageResources instead of the resource manager.
        /// </summary>
        private ItemContainer itemContainer32;
        private ButtonItem cIsocurve;

		public PanelSubD()
		{
			// Must stay first: every field is null until InitializeComponent creates it, so any
			// assignment below would throw a NullReferenceException if moved above this call.
			InitializeComponent();
			#region Localization
			// ribbonPanel42 gets its title only here, from StringLookup rather than the
			// localization table used for the other bars.
			ribbonPanel42.Text = StringLookup.GetString(4187);
			// The titles InitializeComponent gave these bars are overwritten here, so changing
			// them in InitializeComponent has no visible effect; edit the localization entries
			// instead.
			this.ribbonPanel1.Text = LocalizationGlobal.Localization.Localize.sPrimitives;
			this.ribbonPanel2.Text = LocalizationGlobal.Localization.Localize.sCreation;
			this.ribbonPanel3.Text = LocalizationGlobal.Localization.Localize.sEdition;
			this.ribbonPanel4.Text = LocalizationGlobal.Localization.Localize.sSelection;
			this.ribbonPanel5.Text = LocalizationGlobal.Localization.Localize.sMore;
			// Tooltips are set only in this constructor; InitializeComponent gives the buttons
			// images, names and tags but no tooltip, so a newly added button needs its own line
			// here.
			this.cEditMode.Tooltip = LocalizationGlobal.Localization.Localize.cEditMode;
			this.cHotkeySettings.Tooltip = LocalizationGlobal.Localization.Localize.cHotkeysSettings;

			this.cSettings.Tooltip = LocalizationGlobal.Localization.Localize.sSettings;
			this.cHelp.Tooltip = LocalizationGlobal.Localization.Localize.sHelp;
			this.cFeedbackReport.Tooltip = LocalizationGlobal.Localization.Localize.cReportFeedback;
			this.cDrawPlane.Tooltip = LocalizationGlobal.Localization.Localize.cPlane;
			this.cDrawBox.Tooltip = LocalizationGlobal.Localization.Localize.cBox;
			this.cDrawTorus.Tooltip = LocalizationGlobal.Localization.Localize.cTorus;
			this.cDrawSphere.Tooltip = LocalizationGlobal.Localization.Localize.cSphere;
			this.cDrawCylinder.Tooltip = LocalizationGlobal.Localization.Localize.cCylinder;
			this.cDrawEllipsoid.Tooltip = LocalizationGlobal.Localization.Localize.cEllipsoid;
			this.cDrawCone.Tooltip = LocalizationGlobal.Localization.Localize.cCone;
			this.cDrawTruncatedCone.Tooltip = LocalizationGlobal.Localization.Localize.cTruncatedCone;
			this.cAppendFace.Tooltip = LocalizationGlobal.Localization.Localize.cAppendFace;
			this.cFromCurve.Tooltip = LocalizationGlobal.Localization.Localize.cFromCurve;
			this.cFrom2Curves.Tooltip = LocalizationGlobal.Localization.Localize.cFrom2Curves;
			this.cLoft.Tooltip = LocalizationGlobal.Localization.Localize.cLoft;
			this.cSweep1.Tooltip = LocalizationGlobal.Localization.Localize.cSweep1;
			this.cSweep2.Tooltip = LocalizationGlobal.Localization.Localize.cSweep2;
			this.cPipe.Tooltip = LocalizationGlobal.Localization.Localize.cPipe;
			this.cRevolve.Tooltip = LocalizationGlobal.Localization.Localize.cRevolve;
			this.cRing.Tooltip = LocalizationGlobal.Localization.Localize.cRing;
			this.cSignetRing.Tooltip = LocalizationGlobal.Localization.Localize.cSignetRing;
			this.cBlueprint.Tooltip = LocalizationGlobal.Localization.Localize.cBlueprint;
			// Localization keys do not always match field names (cToSurface reads cConvertSurface,
			// cSubD reads cDivide), so find a button's text by the field on the left, not by the
			// key.
			this.cToSurface.Tooltip = LocalizationGlobal.Localization.Localize.cConvertSurface;
			this.cToMesh.Tooltip = LocalizationGlobal.Localization.Localize.cConvertMesh;
			this.cTSpline.Tooltip = LocalizationGlobal.Localization.Localize.cConvertTSpline;
			this.cToNurbs.Tooltip = LocalizationGlobal.Localization.Localize.cToNurbs;
			this.cDrawBezel.Tooltip = LocalizationGlobal.Localization.Localize.cBezel;
			this.cIsocurve.Tooltip = LocalizationGlobal.Localization.Localize.cExtractIsocurve;
			this.cSubD.Tooltip = LocalizationGlobal.Localization.Localize.cDivide;
			this.cSplitSides.Tooltip = LocalizationGlobal.Localization.Localize.cSplitSides;
			this.cMatch.Tooltip = LocalizationGlobal.Localization.Localize.cMatch;
			this.cExtract.Tooltip = LocalizationGlobal.Localization.Localize.cExtract;
			this.cOffset.Tooltip = LocalizationGlobal.Localization.Localize.cOffset;
			this.cInset.Tooltip = LocalizationGlobal.Localization.Localize.cInset;
			this.cExtrude.Tooltip = LocalizationGlobal.Localization.Localize.cExtrude;
			this.cWeld.Tooltip = LocalizationGlobal.Localization.Localize.cWeld;
			this.cCollapse.Tooltip = LocalizationGlobal.Localization.Localize.cCollapse;
			this.cBridge.Tooltip = LocalizationGlobal.Localization.Localize.cBridge;
			this.cFill.Tooltip = LocalizationGlobal.Localization.Localize.cFill;
			this.cShell.Tooltip = LocalizationGlobal.Localization.Localize.cShell;
			this.cKnife.Tooltip = LocalizationGlobal.Localization.Localize.cKnife;
			this.cWrap.Tooltip = LocalizationGlobal.Localization.Localize.cWrap;
			this.cSymmetry.Tooltip = LocalizationGlobal.Localization.Localize.cSymmetry;
			this.cFlipNormals.Tooltip = LocalizationGlobal.Localization.Localize.cFlipNormals;
			this.cUnify.Tooltip = LocalizationGlobal.Localization.Localize.cUnifyNormals;
			this.cCrease.Tooltip = LocalizationGlobal.Localization.Localize.cCrease;
			this.cUncrease.Tooltip = LocalizationGlobal.Localization.Localize.cUncrease;
			this.cProjectToPlane.Tooltip = LocalizationGlobal.Localization.Localize.cProjectToPlane;
			this.cSubdivisionLevel.Tooltip = LocalizationGlobal.Localization.Localize.cSubdivisionLevel;
			this.cSelectAll.Tooltip = LocalizationGlobal.Localization.Localize.cSelectAll;
			this.cSelectNone.Tooltip = LocalizationGlobal.Localization.Localize.cSelectNone;
			this.cSelectInvert.Tooltip = LocalizationGlobal.Localization.Localize.cSelectInvert;
			this.cSelectCreases.Tooltip = LocalizationGlobal.Localization.Localize.cSelectCrease;
			this.cSelectUncrease.Tooltip = LocalizationGlobal.Localization.Localize.cSelectUncrease;
			this.cSelectNaked.Tooltip = LocalizationGlobal.Localization.Localize.cSelectNakedEdges;
			this.cSelectCoplanar.Tooltip = LocalizationGlobal.Localization.Localize.cSelectCoplanar;
			this.cPaintSelection.Tooltip = LocalizationGlobal.Localization.Localize.cPaintSelection;
			this.cSelectionGrow.Tooltip = LocalizationGlobal.Localization.Localize.cSelectionGrow;
			this.cSelectionShrink.Tooltip = LocalizationGlobal.Localization.Localize.cSelectionShrink;
			this.cSelectU.Tooltip = LocalizationGlobal.Localization.Localize.cSelectU;
			this.cSelectV.Tooltip = LocalizationGlobal.Localization.Localize.cSelectV;
			this.cSelectRingEdges.Tooltip = LocalizationGlobal.Localization.Localize.cSelectRingEdges;
			this.cSelectEdgeLoop.Tooltip = LocalizationGlobal.Localization.Localize.cSelectEdgeLoop;
			this.cSetPlane.Tooltip = LocalizationGlobal.Localization.Localize.cSetPlane;
			this.cResetPlane.Tooltip = LocalizationGlobal.Localization.Localize.cResetPlane;
			// cCreateSet uses the key cSets, another case where the key and the field name differ.
			this.cCreateSet.Tooltip = LocalizationGlobal.Localization.Localize.cSets;
			
			#endregion
		}


        /// <summary>
        /// Used to dispose managed and unmanaged resources associated with this panel
        /// </summary>
        /// <param name="disposing">true if this method is being called due to a call to Dispose(),
        /// false if being called by the finalizer</param>
        protected override void Dispose(bool disposing)
        {
            // When called from the finalizer, other managed objects may already be finalized, so
            // only the base call runs on that path.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            // Runs on both paths; the base class disposes the child controls, which covers
            // ribbonPanel, its bars and their items.
            base.Dispose(disposing);
        }

        /// <summary>
        /// All six bars dock Left, and WinForms docks the last control in the collection first, so
        /// ribbonPanel42, added last, takes the left edge, and the bars then run 42, 1, 2, 3, 4, 5
        /// from left to right. The designer locations show the chain of widths: 0+76=76,
        /// 76+166=242, 242+374=616, 616+459=1075, 1075+372=1447, so ribbonPanel5 ends at 1582, past
        /// the 1550-pixel control width. Images are read by resource key through the
        /// ComponentResourceManager of PanelSubD, so those keys must exist in its resources.
        /// SuspendLayout and ResumeLayout(false) followed by PerformLayout apply the whole layout
        /// in one pass.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PanelSubD));
            this.ribbonPanel = new DevComponents.DotNetBar.RibbonPanel();
            this.ribbonPanel5 = new DevComponents.DotNetBar.RibbonBar();
            this.itemContainer1 = new DevComponents.DotNetBar.ItemContainer();
            this.itemContainer2 = new DevComponents.DotNetBar.ItemContainer();
            this.ribbonPanel4 = new DevComponents.DotNetBar.RibbonBar();
            this.itemContainer3 = new DevComponents.DotNetBar.ItemContainer();
            this.itemContainer4 = new DevComponents.DotNetBar.ItemContainer();
            this.itemContainer5 = new DevComponents.DotNetBar.ItemContainer();
            this.itemContainer6 = new DevComponents.DotNetBar.ItemContainer();
            this.itemContainer7 = new DevComponents.DotNetBar.ItemContainer();
            this.itemContainer8 = new DevComponents.DotNetBar.ItemContainer();
            this.itemContainer9 = new DevComponents.DotNetBar.ItemContainer();
            this.itemContainer10 = new DevComponents.DotNetBar.ItemContainer();
            this.itemContainer11 = new DevComponents.DotNetBar.ItemContainer();
            this.ribbonPanel3 = new DevComponents.DotNetBar.RibbonBar();
            this.itemContainer12 = new DevComponents.DotNetBar.ItemContainer();
            this.itemContainer13 = new DevComponents.DotNetBar.ItemContainer();
            this.itemContainer14 = new DevComponents.DotNetBar.ItemContainer();
            this.itemContainer15 = new DevComponents.DotNetBar.ItemContainer();
            this.itemContainer16 = new DevComponents.DotNetBar.ItemContainer();
            this.itemContainer17 = new DevComponents.DotNetBar.ItemContainer();
            this.itemContainer18 = new DevComponents.DotNetBar.ItemContainer();
            this.itemContainer19 = new DevComponents.DotNetBar.ItemContainer();
            this.itemContainer20 = new DevComponents.DotNetBar.ItemContainer();
            this.itemContainer21 = new DevComponents.DotNetBar.ItemContainer();
            this.itemContainer22 = new DevComponents.DotNetBar.ItemContainer();
            this.itemContainer23 = new DevComponents.DotNetBar.ItemContainer();
            this.ribbonPanel2 = new DevComponents.DotNetBar.RibbonBar();
            this.itemContainer24 = new DevComponents.DotNetBar.ItemContainer();
            this.itemContainer25 = new DevComponents.DotNetBar.ItemContainer();
            this.itemContainer26 = new DevComponents.DotNetBar.ItemContainer();
            this.itemContainer27 = new DevComponents.DotNetBar.ItemContainer();
            this.itemContainer28 = new DevComponents.DotNetBar.ItemContainer();
            this.itemContainer29 = new DevComponents.DotNetBar.ItemContainer();
            this.itemContainer30 = new DevComponents.DotNetBar.ItemContainer();
            this.itemContainer31 = new DevComponents.DotNetBar.ItemContainer();
            this.ribbonPanel1 = new DevComponents.DotNetBar.RibbonBar();
            this.itemContainer33 = new DevComponents.DotNetBar.ItemContainer();
            this.itemContainer34 = new DevComponents.DotNetBar.ItemContainer();
            this.itemContainer35 = new DevComponents.DotNetBar.ItemContainer();
            this.itemContainer36 = new DevComponents.DotNetBar.ItemContainer();
            this.itemContainer37 = new DevComponents.DotNetBar.ItemContainer();
            this.ribbonPanel42 = new DevComponents.DotNetBar.RibbonBar();
            this.itemContainer32 = new DevComponents.DotNetBar.ItemContainer();
            this.cHotkeySettings = new DevComponents.DotNetBar.ButtonItem();
            this.cHelp = new DevComponents.DotNetBar.ButtonItem();
            this.cSettings = new DevComponents.DotNetBar.ButtonItem();
            this.cFeedbackReport = new DevComponents.DotNetBar.ButtonItem();
            this.cSelectAll = new DevComponents.DotNetBar.ButtonItem();
            this.cSelectionShrink = new DevComponents.DotNetBar.ButtonItem();
            this.cSelectNone = new DevComponents.DotNetBar.ButtonItem();
            this.cSelectU = new DevComponents.DotNetBar.ButtonItem();
            this.cSelectInvert = new DevComponents.DotNetBar.ButtonItem();
            this.cSelectV = new DevComponents.DotNetBar.ButtonItem();
            this.cSelectCreases = new DevComponents.DotNetBar.ButtonItem();
            this.cSelectRingEdges = new DevComponents.DotNetBar.ButtonItem();
            this.cSelectUncrease = new DevComponents.DotNetBar.ButtonItem();
            this.cSelectEdgeLoop = new DevComponents.DotNetBar.ButtonItem();
            this.cSelectNaked = new DevComponents.DotNetBar.ButtonItem();
            this.cSetPlane = new DevComponents.DotNetBar.ButtonItem();
            this.cSelectCoplanar = new DevComponents.DotNetBar.ButtonItem();
            this.cResetPlane = new DevComponents.DotNetBar.ButtonItem();
            this.cPaintSelection = new DevComponents.DotNetBar.ButtonItem();
            this.cCreateSet = new DevComponents.DotNetBar.ButtonItem();
            this.cSelectionGrow = new DevComponents.DotNetBar.ButtonItem();
            this.cSubD = new DevComponents.DotNetBar.ButtonItem();
            this.cShell = new DevComponents.DotNetBar.ButtonItem();
            this.cSplitSides = new DevComponents.DotNetBar.ButtonItem();
            this.cKnife = new DevComponents.DotNetBar.ButtonItem();
            this.cMatch = new DevComponents.DotNetBar.ButtonItem();
            this.cWrap = new DevComponents.DotNetBar.ButtonItem();
            this.cExtract = new DevComponents.DotNetBar.ButtonItem();
            this.cSymmetry = new DevComponents.DotNetBar.ButtonItem();
            this.cOffset = new DevComponents.DotNetBar.ButtonItem();
            this.cFlipNormals = new DevComponents.DotNetBar.ButtonItem();
            this.cInset = new DevComponents.DotNetBar.ButtonItem();
            this.cUnify = new DevComponents.DotNetBar.ButtonItem();
            this.cExtrude = new DevComponents.DotNetBar.ButtonItem();
            this.cCrease = new DevComponents.DotNetBar.ButtonItem();
            this.cWeld = new DevComponents.DotNetBar.ButtonItem();
            this.cUncrease = new DevComponents.DotNetBar.ButtonItem();
            this.cCollapse = new DevComponents.DotNetBar.ButtonItem();
            this.cProjectToPlane = new DevComponents.DotNetBar.ButtonItem();
            this.cBridge = new DevComponents.DotNetBar.ButtonItem();
            this.cSubdivisionLevel = new DevComponents.DotNetBar.ButtonItem();
            this.cFill = new DevComponents.DotNetBar.ButtonItem();
            this.cAppendFace = new DevComponents.DotNetBar.ButtonItem();
            this.cRing = new DevComponents.DotNetBar.ButtonItem();
            this.cFromCurve = new DevComponents.DotNetBar.ButtonItem();
            this.cSignetRing = new DevComponents.DotNetBar.ButtonItem();
            this.cFrom2Curves = new DevComponents.DotNetBar.ButtonItem();
            this.cDrawBezel = new DevComponents.DotNetBar.ButtonItem();
            this.cLoft = new DevComponents.DotNetBar.ButtonItem();
            this.cBlueprint = new DevComponents.DotNetBar.ButtonItem();
            this.cSweep1 = new DevComponents.DotNetBar.ButtonItem();
            this.cToSurface = new DevComponents.DotNetBar.ButtonItem();
            this.cSweep2 = new DevComponents.DotNetBar.ButtonItem();
            this.cToMesh = new DevComponents.DotNetBar.ButtonItem();
            this.cPipe = new DevComponents.DotNetBar.ButtonItem();
            this.cTSpline = new DevComponents.DotNetBar.ButtonItem();
            this.cRevolve = new DevComponents.DotNetBar.ButtonItem();
            this.cToNurbs = new DevComponents.DotNetBar.ButtonItem();
            this.cIsocurve = new DevComponents.DotNetBar.ButtonItem();
            this.cDrawPlane = new DevComponents.DotNetBar.ButtonItem();
            this.cDrawCylinder = new DevComponents.DotNetBar.ButtonItem();
            this.cDrawBox = new DevComponents.DotNetBar.ButtonItem();
            this.cDrawEllipsoid = new DevComponents.DotNetBar.ButtonItem();
            this.cDrawTorus = new DevComponents.DotNetBar.ButtonItem();
            this.cDrawCone = new DevComponents.DotNetBar.ButtonItem();
            this.cDrawSphere = new DevComponents.DotNetBar.ButtonItem();
            this.cDrawTruncatedCone = new DevComponents.DotNetBar.ButtonItem();
            this.cEditMode = new DevComponents.DotNetBar.ButtonItem();
            this.ribbonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // ribbonPanel
            // 
            this.ribbonPanel.AutoSize = true;
            this.ribbonPanel.ColorSchemeStyle = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.ribbonPanel.Controls.Add(this.ribbonPanel5);
            this.ribbonPanel.Controls.Add(this.ribbonPanel4);
            this.ribbonPanel.Controls.Add(this.ribbonPanel3);
            this.ribbonPanel.Controls.Add(this.ribbonPanel2);
            this.ribbonPanel.Controls.Add(this.ribbonPanel1);
            this.ribbonPanel.Controls.Add(this.ribbonPanel42);
            this.ribbonPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ribbonPanel.Location = new System.Drawing.Point(0, 0);
            this.ribbonPanel.Name = StringLookup.GetString(4196);
            this.ribbonPanel.Padding = new System.Windows.Forms.Padding(0, 0, 0, 3);
            this.ribbonPanel.Size = new System.Drawing.Size(1550, 104);
            this.ribbonPanel.Style.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanel.StyleMouseDown.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanel.StyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanel.TabIndex = 15;
            // 
            // ribbonPanel5
            // 
            this.ribbonPanel5.AutoOverflowEnabled = true;
            this.ribbonPanel5.BackgroundMouseOverStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanel5.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanel5.ContainerControlProcessDialogKey = true;
            this.ribbonPanel5.Dock = System.Windows.Forms.DockStyle.Left;
            this.ribbonPanel5.DragDropSupport = true;
            this.ribbonPanel5.Items.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.itemContainer1,
            this.itemContainer2});
            this.ribbonPanel5.LicenseKey = StringLookup.GetString(1781);
            this.ribbonPanel5.Location = new System.Drawing.Point(1447, 0);
            this.ribbonPanel5.Name = StringLookup.GetString(4219);
            this.ribbonPanel5.Size = new System.Drawing.Size(135, 101);
            this.ribbonPanel5.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.ribbonPanel5.TabIndex = 12;
            this.ribbonPanel5.Text = StringLookup.GetString(4242);
            this.ribbonPanel5.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanel5.TitleStyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer1
            // 
            this.itemContainer1.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer1.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer1.Name = StringLookup.GetString(4251);
            this.itemContainer1.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cHotkeySettings,
            this.cHelp});
            this.itemContainer1.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer2
            // 
            this.itemContainer2.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer2.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer2.Name = StringLookup.GetString(4282);
            this.itemContainer2.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cSettings,
            this.cFeedbackReport});
            this.itemContainer2.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // ribbonPanel4
            // 
            this.ribbonPanel4.AutoOverflowEnabled = false;
            this.ribbonPanel4.AutoScroll = true;
            this.ribbonPanel4.AutoSizeItems = false;
            this.ribbonPanel4.BackgroundMouseOverStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanel4.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanel4.ContainerControlProcessDialogKey = true;
            this.ribbonPanel4.Dock = System.Windows.Forms.DockStyle.Left;
            this.ribbonPanel4.DragDropSupport = true;
            this.ribbonPanel4.Items.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.itemContainer3,
            this.itemContainer4,
            this.itemContainer5,
            this.itemContainer6,
            this.itemContainer7,
            this.itemContainer8,
            this.itemContainer9,
            this.itemContainer10,
            this.itemContainer11});
            this.ribbonPanel4.LicenseKey = StringLookup.GetString(1781);
            this.ribbonPanel4.Location = new System.Drawing.Point(1075, 0);
            this.ribbonPanel4.Name = StringLookup.GetString(4313);
            this.ribbonPanel4.Size = new System.Drawing.Size(372, 101);
            this.ribbonPanel4.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.ribbonPanel4.TabIndex = 11;
            this.ribbonPanel4.Text = StringLookup.GetString(4346);
            this.ribbonPanel4.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanel4.TitleStyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer3
            // 
            this.itemContainer3.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer3.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer3.Name = StringLookup.GetString(4365);
            this.itemContainer3.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cSelectAll,
            this.cSelectionShrink});
            this.itemContainer3.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer4
            // 
            this.itemContainer4.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer4.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer4.Name = StringLookup.GetString(4396);
            this.itemContainer4.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cSelectNone,
            this.cSelectU});
            this.itemContainer4.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer5
            // 
            this.itemContainer5.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer5.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer5.Name = StringLookup.GetString(4427);
            this.itemContainer5.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cSelectInvert,
            this.cSelectV});
            this.itemContainer5.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer6
            // 
            this.itemContainer6.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer6.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer6.Name = StringLookup.GetString(4458);
            this.itemContainer6.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cSelectCreases,
            this.cSelectRingEdges});
            this.itemContainer6.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer7
            // 
            this.itemContainer7.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer7.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer7.Name = StringLookup.GetString(4489);
            this.itemContainer7.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cSelectUncrease,
            this.cSelectEdgeLoop});
            this.itemContainer7.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer8
            // 
            this.itemContainer8.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer8.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer8.Name = StringLookup.GetString(4520);
            this.itemContainer8.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cSelectNaked,
            this.cSetPlane});
            this.itemContainer8.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer9
            // 
            this.itemContainer9.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer9.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer9.Name = StringLookup.GetString(4551);
            this.itemContainer9.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cSelectCoplanar,
            this.cResetPlane});
            this.itemContainer9.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer10
            // 
            this.itemContainer10.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer10.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer10.Name = StringLookup.GetString(4582);
            this.itemContainer10.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cPaintSelection,
            this.cCreateSet});
            this.itemContainer10.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer11
            // 
            this.itemContainer11.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer11.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer11.Name = StringLookup.GetString(4613);
            this.itemContainer11.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cSelectionGrow});
            this.itemContainer11.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // ribbonPanel3
            // 
            this.ribbonPanel3.AutoOverflowEnabled = false;
            this.ribbonPanel3.AutoScroll = true;
            this.ribbonPanel3.AutoSizeItems = false;
            this.ribbonPanel3.BackgroundMouseOverStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanel3.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanel3.ContainerControlProcessDialogKey = true;
            this.ribbonPanel3.Dock = System.Windows.Forms.DockStyle.Left;
            this.ribbonPanel3.DragDropSupport = true;
            this.ribbonPanel3.Items.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.itemContainer12,
            this.itemContainer13,
            this.itemContainer14,
            this.itemContainer15,
            this.itemContainer16,
            this.itemContainer17,
            this.itemContainer18,
            this.itemContainer19,
            this.itemContainer20,
            this.itemContainer21,
            this.itemContainer23});
            this.ribbonPanel3.LicenseKey = StringLookup.GetString(1781);
            this.ribbonPanel3.Location = new System.Drawing.Point(616, 0);
            this.ribbonPanel3.Name = StringLookup.GetString(4644);
            this.ribbonPanel3.Size = new System.Drawing.Size(459, 101);
            this.ribbonPanel3.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.ribbonPanel3.TabIndex = 9;
            this.ribbonPanel3.Text = StringLookup.GetString(4673);
            this.ribbonPanel3.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanel3.TitleStyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer12
            // 
            this.itemContainer12.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer12.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer12.Name = StringLookup.GetString(4688);
            this.itemContainer12.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cSubD,
            this.cShell});
            this.itemContainer12.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer13
            // 
            this.itemContainer13.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer13.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer13.Name = StringLookup.GetString(4719);
            this.itemContainer13.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cSplitSides,
            this.cKnife});
            this.itemContainer13.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer14
            // 
            this.itemContainer14.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer14.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer14.Name = StringLookup.GetString(4750);
            this.itemContainer14.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cMatch,
            this.cWrap});
            this.itemContainer14.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer15
            // 
            this.itemContainer15.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer15.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer15.Name = StringLookup.GetString(4781);
            this.itemContainer15.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cExtract,
            this.cSymmetry});
            this.itemContainer15.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer16
            // 
            this.itemContainer16.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer16.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer16.Name = StringLookup.GetString(4812);
            this.itemContainer16.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cOffset,
            this.cFlipNormals});
            this.itemContainer16.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer17
            // 
            this.itemContainer17.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer17.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer17.Name = StringLookup.GetString(4843);
            this.itemContainer17.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cInset,
            this.cUnify});
            this.itemContainer17.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer18
            // 
            this.itemContainer18.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer18.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer18.Name = StringLookup.GetString(4874);
            this.itemContainer18.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cExtrude,
            this.cCrease});
            this.itemContainer18.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer19
            // 
            this.itemContainer19.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer19.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer19.Name = StringLookup.GetString(4905);
            this.itemContainer19.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cWeld,
            this.cUncrease});
            this.itemContainer19.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer20
            // 
            this.itemContainer20.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer20.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer20.Name = StringLookup.GetString(4954);
            this.itemContainer20.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cCollapse,
            this.cProjectToPlane});
            this.itemContainer20.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer21
            // 
            this.itemContainer21.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer21.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer21.Name = StringLookup.GetString(4985);
            this.itemContainer21.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.itemContainer22,
            this.cSubdivisionLevel});
            this.itemContainer21.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer22
            // 
            this.itemContainer22.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer22.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer22.Name = StringLookup.GetString(5016);
            this.itemContainer22.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cBridge});
            this.itemContainer22.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer23
            // 
            this.itemContainer23.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer23.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer23.Name = StringLookup.GetString(5047);
            this.itemContainer23.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cFill});
            this.itemContainer23.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // ribbonPanel2
            // 
            this.ribbonPanel2.AutoOverflowEnabled = false;
            this.ribbonPanel2.AutoScroll = true;
            this.ribbonPanel2.AutoSizeItems = false;
            this.ribbonPanel2.BackgroundMouseOverStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanel2.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanel2.ContainerControlProcessDialogKey = true;
            this.ribbonPanel2.Dock = System.Windows.Forms.DockStyle.Left;
            this.ribbonPanel2.DragDropSupport = true;
            this.ribbonPanel2.Items.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.itemContainer24,
            this.itemContainer25,
            this.itemContainer26,
            this.itemContainer27,
            this.itemContainer28,
            this.itemContainer29,
            this.itemContainer30,
            this.itemContainer31,
            this.itemContainer32});
            this.ribbonPanel2.LicenseKey = StringLookup.GetString(1781);
            this.ribbonPanel2.Location = new System.Drawing.Point(242, 0);
            this.ribbonPanel2.Name = StringLookup.GetString(5078);
            this.ribbonPanel2.Size = new System.Drawing.Size(374, 101);
            this.ribbonPanel2.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.ribbonPanel2.TabIndex = 5;
            this.ribbonPanel2.Text = StringLookup.GetString(5105);
            this.ribbonPanel2.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanel2.TitleStyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer24
            // 
            this.itemContainer24.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer24.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer24.Name = StringLookup.GetString(5118);
            this.itemContainer24.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cAppendFace,
            this.cRing});
            this.itemContainer24.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer25
            // 
            this.itemContainer25.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer25.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer25.Name = StringLookup.GetString(5149);
            this.itemContainer25.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cFromCurve,
            this.cSignetRing});
            this.itemContainer25.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer26
            // 
            this.itemContainer26.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer26.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer26.Name = StringLookup.GetString(5180);
            this.itemContainer26.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cFrom2Curves,
            this.cDrawBezel});
            this.itemContainer26.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer27
            // 
            this.itemContainer27.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer27.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer27.Name = StringLookup.GetString(5211);
            this.itemContainer27.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cLoft,
            this.cBlueprint});
            this.itemContainer27.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer28
            // 
            this.itemContainer28.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer28.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer28.Name = StringLookup.GetString(5242);
            this.itemContainer28.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cSweep1,
            this.cToSurface});
            this.itemContainer28.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer29
            // 
            this.itemContainer29.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer29.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer29.Name = StringLookup.GetString(5273);
            this.itemContainer29.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cSweep2,
            this.cToMesh});
            this.itemContainer29.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer30
            // 
            this.itemContainer30.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer30.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer30.Name = StringLookup.GetString(5304);
            this.itemContainer30.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cPipe,
            this.cTSpline});
            this.itemContainer30.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer31
            // 
            this.itemContainer31.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer31.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer31.Name = StringLookup.GetString(5333);
            this.itemContainer31.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cRevolve,
            this.cToNurbs});
            this.itemContainer31.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // ribbonPanel1
            // 
            this.ribbonPanel1.AutoOverflowEnabled = false;
            this.ribbonPanel1.AutoScroll = true;
            this.ribbonPanel1.AutoSizeItems = false;
            this.ribbonPanel1.BackgroundMouseOverStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanel1.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanel1.ContainerControlProcessDialogKey = true;
            this.ribbonPanel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.ribbonPanel1.DragDropSupport = true;
            this.ribbonPanel1.Items.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.itemContainer33,
            this.itemContainer34,
            this.itemContainer36,
            this.itemContainer37});
            this.ribbonPanel1.LicenseKey = StringLookup.GetString(1781);
            this.ribbonPanel1.Location = new System.Drawing.Point(76, 0);
            this.ribbonPanel1.Name = StringLookup.GetString(5364);
            this.ribbonPanel1.Size = new System.Drawing.Size(166, 101);
            this.ribbonPanel1.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.ribbonPanel1.TabIndex = 4;
            this.ribbonPanel1.Text = StringLookup.GetString(5399);
            this.ribbonPanel1.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanel1.TitleStyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer33
            // 
            this.itemContainer33.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer33.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer33.Name = StringLookup.GetString(5420);
            this.itemContainer33.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cDrawPlane,
            this.cDrawCylinder});
            this.itemContainer33.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer34
            // 
            this.itemContainer34.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer34.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer34.Name = StringLookup.GetString(5449);
            this.itemContainer34.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cDrawBox,
            this.itemContainer35});
            this.itemContainer34.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer35
            // 
            this.itemContainer35.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer35.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer35.Name = StringLookup.GetString(5478);
            this.itemContainer35.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cDrawEllipsoid});
            this.itemContainer35.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer36
            // 
            this.itemContainer36.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer36.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer36.Name = StringLookup.GetString(5509);
            this.itemContainer36.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cDrawTorus,
            this.cDrawCone});
            this.itemContainer36.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer37
            // 
            this.itemContainer37.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer37.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer37.Name = StringLookup.GetString(5540);
            this.itemContainer37.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cDrawSphere,
            this.cDrawTruncatedCone});
            this.itemContainer37.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // ribbonPanel42
            // 
            this.ribbonPanel42.AutoOverflowEnabled = false;
            this.ribbonPanel42.BackgroundMouseOverStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanel42.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanel42.ContainerControlProcessDialogKey = true;
            this.ribbonPanel42.Dock = System.Windows.Forms.DockStyle.Left;
            this.ribbonPanel42.DragDropSupport = true;
            this.ribbonPanel42.Items.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cEditMode});
            this.ribbonPanel42.LicenseKey = StringLookup.GetString(1781);
            this.ribbonPanel42.Location = new System.Drawing.Point(0, 0);
            this.ribbonPanel42.Name = StringLookup.GetString(5571);
            this.ribbonPanel42.Size = new System.Drawing.Size(76, 101);
            this.ribbonPanel42.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.ribbonPanel42.TabIndex = 3;
            this.ribbonPanel42.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanel42.TitleStyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // itemContainer32
            // 
            this.itemContainer32.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.itemContainer32.LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical;
            this.itemContainer32.Name = StringLookup.GetString(5586);
            this.itemContainer32.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cIsocurve});
            this.itemContainer32.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // cHotkeySettings
            // 
            this.cHotkeySettings.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(5615))));
            this.cHotkeySettings.Name = StringLookup.GetString(5670);
            this.cHotkeySettings.Tag = StringLookup.GetString(5713);
            this.cHotkeySettings.Text = StringLookup.GetString(5758);
            // 
            // cHelp
            // 
            this.cHelp.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(5783))));
            this.cHelp.Name = StringLookup.GetString(5836);
            this.cHelp.Tag = StringLookup.GetString(2815);
            this.cHelp.Text = StringLookup.GetString(5877);
            // 
            // cSettings
            // 
            this.cSettings.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(5902))));
            this.cSettings.Name = StringLookup.GetString(5957);
            this.cSettings.Tag = StringLookup.GetString(6000);
            this.cSettings.Text = StringLookup.GetString(5877);
            // 
            // cFeedbackReport
            // 
            this.cFeedbackReport.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(6043))));
            this.cFeedbackReport.Name = StringLookup.GetString(6116);
            this.cFeedbackReport.Tag = StringLookup.GetString(6177);
            this.cFeedbackReport.Text = StringLookup.GetString(6220);
            // 
            // cSelectAll
            // 
            this.cSelectAll.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(6243))));
            this.cSelectAll.Name = StringLookup.GetString(6300);
            this.cSelectAll.Tag = StringLookup.GetString(6345);
            // 
            // cSelectionShrink
            // 
            this.cSelectionShrink.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(6378))));
            this.cSelectionShrink.Name = StringLookup.GetString(6441);
            this.cSelectionShrink.Tag = StringLookup.GetString(6492);
            // 
            // cSelectNone
            // 
            this.cSelectNone.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(6537))));
            this.cSelectNone.Name = StringLookup.GetString(6596);
            this.cSelectNone.Tag = StringLookup.GetString(6643);
            // 
            // cSelectU
            // 
            this.cSelectU.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(6678))));
            this.cSelectU.Name = StringLookup.GetString(6731);
            this.cSelectU.Tag = StringLookup.GetString(6772);
            // 
            // cSelectInvert
            // 
            this.cSelectInvert.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(6809))));
            this.cSelectInvert.Name = StringLookup.GetString(6872);
            this.cSelectInvert.Tag = StringLookup.GetString(6923);
            // 
            // cSelectV
            // 
            this.cSelectV.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(6962))));
            this.cSelectV.Name = StringLookup.GetString(7015);
            this.cSelectV.Tag = StringLookup.GetString(7056);
            // 
            // cSelectCreases
            // 
            this.cSelectCreases.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(7093))));
            this.cSelectCreases.Name = StringLookup.GetString(7156);
            this.cSelectCreases.Tag = StringLookup.GetString(7207);
            // 
            // cSelectRingEdges
            // 
            this.cSelectRingEdges.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(7246))));
            this.cSelectRingEdges.Name = StringLookup.GetString(7315);
            this.cSelectRingEdges.Tag = StringLookup.GetString(7372);
            // 
            // cSelectUncrease
            // 
            this.cSelectUncrease.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(7417))));
            this.cSelectUncrease.Name = StringLookup.GetString(7484);
            this.cSelectUncrease.Tag = StringLookup.GetString(7539);
            // 
            // cSelectEdgeLoop
            // 
            this.cSelectEdgeLoop.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(7582))));
            this.cSelectEdgeLoop.Name = StringLookup.GetString(7643);
            this.cSelectEdgeLoop.Tag = StringLookup.GetString(7692);
            // 
            // cSelectNaked
            // 
            this.cSelectNaked.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(7735))));
            this.cSelectNaked.Name = StringLookup.GetString(7806);
            this.cSelectNaked.Tag = StringLookup.GetString(7865);
            this.cSelectNaked.Text = StringLookup.GetString(6220);
            // 
            // cSetPlane
            // 
            this.cSetPlane.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(7912))));
            this.cSetPlane.Name = StringLookup.GetString(7953);
            this.cSetPlane.Tag = StringLookup.GetString(7982);
            this.cSetPlane.Text = StringLookup.GetString(6220);
            // 
            // cSelectCoplanar
            // 
            this.cSelectCoplanar.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(8013))));
            this.cSelectCoplanar.Name = StringLookup.GetString(8092);
            this.cSelectCoplanar.Tag = StringLookup.GetString(8159);
            this.cSelectCoplanar.Text = StringLookup.GetString(6220);
            // 
            // cResetPlane
            // 
            this.cResetPlane.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(8202))));
            this.cResetPlane.Name = StringLookup.GetString(8247);
            this.cResetPlane.Tag = StringLookup.GetString(8280);
            this.cResetPlane.Text = StringLookup.GetString(6220);
            // 
            // cPaintSelection
            // 
            this.cPaintSelection.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(8315))));
            this.cPaintSelection.Name = StringLookup.GetString(8394);
            this.cPaintSelection.Tag = StringLookup.GetString(8461);
            this.cPaintSelection.Text = StringLookup.GetString(6220);
            // 
            // cCreateSet
            // 
            this.cCreateSet.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(8504))));
            this.cCreateSet.Name = StringLookup.GetString(8545);
            this.cCreateSet.Tag = StringLookup.GetString(8574);
            this.cCreateSet.Text = StringLookup.GetString(6220);
            // 
            // cSelectionGrow
            // 
            this.cSelectionGrow.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(8597))));
            this.cSelectionGrow.Name = StringLookup.GetString(8656);
            this.cSelectionGrow.Tag = StringLookup.GetString(8703);
            // 
            // cSubD
            // 
            this.cSubD.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(8744))));
            this.cSubD.Name = StringLookup.GetString(8803);
            this.cSubD.Tag = StringLookup.GetString(8850);
            // 
            // cShell
            // 
            this.cShell.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(8877))));
            this.cShell.Name = StringLookup.GetString(8934);
            this.cShell.Tag = StringLookup.GetString(8979);
            // 
            // cSplitSides
            // 
            this.cSplitSides.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(9004))));
            this.cSplitSides.Name = StringLookup.GetString(9071);
            this.cSplitSides.Tag = StringLookup.GetString(9126);
            // 
            // cKnife
            // 
            this.cKnife.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(9161))));
            this.cKnife.Name = StringLookup.GetString(9204);
            this.cKnife.Tag = StringLookup.GetString(9235);
            this.cKnife.Text = StringLookup.GetString(9260);
            // 
            // cMatch
            // 
            this.cMatch.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(9283))));
            this.cMatch.Name = StringLookup.GetString(9340);
            this.cMatch.Tag = StringLookup.GetString(9385);
            // 
            // cWrap
            // 
            this.cWrap.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(9410))));
            this.cWrap.Name = StringLookup.GetString(9451);
            this.cWrap.Tag = StringLookup.GetString(9480);
            this.cWrap.Text = StringLookup.GetString(6220);
            // 
            // cExtract
            // 
            this.cExtract.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(9503))));
            this.cExtract.Name = StringLookup.GetString(9564);
            this.cExtract.Tag = StringLookup.GetString(9613);
            // 
            // cSymmetry
            // 
            this.cSymmetry.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(9642))));
            this.cSymmetry.Name = StringLookup.GetString(9683);
            this.cSymmetry.Tag = StringLookup.GetString(9712);
            this.cSymmetry.Text = StringLookup.GetString(6220);
            // 
            // cOffset
            // 
            this.cOffset.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(9743))));
            this.cOffset.Name = StringLookup.GetString(9802);
            this.cOffset.Tag = StringLookup.GetString(9849);
            // 
            // cFlipNormals
            // 
            this.cFlipNormals.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(9876))));
            this.cFlipNormals.Name = StringLookup.GetString(9931);
            this.cFlipNormals.Tag = StringLookup.GetString(9974);
            // 
            // cInset
            // 
            this.cInset.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(9997))));
            this.cInset.Name = StringLookup.GetString(10054);
            this.cInset.Tag = StringLookup.GetString(10099);
            // 
            // cUnify
            // 
            this.cUnify.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(10124))));
            this.cUnify.Name = StringLookup.GetString(10195);
            this.cUnify.Tag = StringLookup.GetString(10254);
            // 
            // cExtrude
            // 
            this.cExtrude.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(10293))));
            this.cExtrude.Name = StringLookup.GetString(10340);
            this.cExtrude.Tag = StringLookup.GetString(10375);
            this.cExtrude.Text = StringLookup.GetString(6220);
            // 
            // cCrease
            // 
            this.cCrease.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(10404))));
            this.cCrease.Name = StringLookup.GetString(10463);
            this.cCrease.Tag = StringLookup.GetString(10510);
            // 
            // cWeld
            // 
            this.cWeld.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(10537))));
            this.cWeld.Name = StringLookup.GetString(10592);
            this.cWeld.Tag = StringLookup.GetString(10635);
            // 
            // cUncrease
            // 
            this.cUncrease.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(10658))));
            this.cUncrease.Name = StringLookup.GetString(10721);
            this.cUncrease.Tag = StringLookup.GetString(10772);
            // 
            // cCollapse
            // 
            this.cCollapse.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(10803))));
            this.cCollapse.Name = StringLookup.GetString(10866);
            this.cCollapse.Tag = StringLookup.GetString(10917);
            // 
            // cProjectToPlane
            // 
            this.cProjectToPlane.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(10948))));
            this.cProjectToPlane.Name = StringLookup.GetString(11023);
            this.cProjectToPlane.Tag = StringLookup.GetString(11086);
            // 
            // cBridge
            // 
            this.cBridge.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(11129))));
            this.cBridge.Name = StringLookup.GetString(11188);
            this.cBridge.Tag = StringLookup.GetString(11235);
            // 
            // cSubdivisionLevel
            // 
            this.cSubdivisionLevel.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(11262))));
            this.cSubdivisionLevel.Name = StringLookup.GetString(11341);
            this.cSubdivisionLevel.Tag = StringLookup.GetString(11408);
            // 
            // cFill
            // 
            this.cFill.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(11455))));
            this.cFill.Name = StringLookup.GetString(11510);
            this.cFill.Tag = StringLookup.GetString(11553);
            // 
            // cAppendFace
            // 
            this.cAppendFace.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(11576))));
            this.cAppendFace.Name = StringLookup.GetString(11633);
            this.cAppendFace.Tag = StringLookup.GetString(11678);
            // 
            // cRing
            // 
            this.cRing.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(11713))));
            this.cRing.Name = StringLookup.GetString(11766);
            this.cRing.Tag = StringLookup.GetString(11807);
            // 
            // cFromCurve
            // 
            this.cFromCurve.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(11830))));
            this.cFromCurve.Name = StringLookup.GetString(11889);
            this.cFromCurve.Tag = StringLookup.GetString(11936);
            // 
            // cSignetRing
            // 
            this.cSignetRing.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(11969))));
            this.cSignetRing.Name = StringLookup.GetString(12034);
            this.cSignetRing.Tag = StringLookup.GetString(12087);
            this.cSignetRing.Text = StringLookup.GetString(12122);
            // 
            // cFrom2Curves
            // 
            this.cFrom2Curves.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(12147))));
            this.cFrom2Curves.Name = StringLookup.GetString(12210);
            this.cFrom2Curves.Tag = StringLookup.GetString(12261);
            // 
            // cDrawBezel
            // 
            this.cDrawBezel.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(12298))));
            this.cDrawBezel.Name = StringLookup.GetString(12341);
            this.cDrawBezel.Tag = StringLookup.GetString(12372);
            // 
            // cLoft
            // 
            this.cLoft.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(12397))));
            this.cLoft.Name = StringLookup.GetString(12450);
            this.cLoft.Tag = StringLookup.GetString(12491);
            this.cLoft.Text = StringLookup.GetString(6220);
            // 
            // cBlueprint
            // 
            this.cBlueprint.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(12514))));
            this.cBlueprint.Name = StringLookup.GetString(12577);
            this.cBlueprint.Tag = StringLookup.GetString(12628);
            // 
            // cSweep1
            // 
            this.cSweep1.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(12661))));
            this.cSweep1.Name = StringLookup.GetString(12724);
            this.cSweep1.Tag = StringLookup.GetString(12775);
            this.cSweep1.Text = StringLookup.GetString(6220);
            // 
            // cToSurface
            // 
            this.cToSurface.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(12802))));
            this.cToSurface.Name = StringLookup.GetString(12865);
            this.cToSurface.Tag = StringLookup.GetString(12916);
            // 
            // cSweep2
            // 
            this.cSweep2.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(12959))));
            this.cSweep2.Name = StringLookup.GetString(13020);
            this.cSweep2.Tag = StringLookup.GetString(13069);
            this.cSweep2.Text = StringLookup.GetString(13096);
            // 
            // cToMesh
            // 
            this.cToMesh.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(13119))));
            this.cToMesh.Name = StringLookup.GetString(13176);
            this.cToMesh.Tag = StringLookup.GetString(13221);
            // 
            // cPipe
            // 
            this.cPipe.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(13258))));
            this.cPipe.Name = StringLookup.GetString(13317);
            this.cPipe.Tag = StringLookup.GetString(13364);
            this.cPipe.Text = StringLookup.GetString(6220);
            // 
            // cTSpline
            // 
            this.cTSpline.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(13387))));
            this.cTSpline.Name = StringLookup.GetString(13444);
            this.cTSpline.Tag = StringLookup.GetString(13489);
            // 
            // cRevolve
            // 
            this.cRevolve.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(13532))));
            this.cRevolve.Name = StringLookup.GetString(13591);
            this.cRevolve.Tag = StringLookup.GetString(13638);
            // 
            // cToNurbs
            // 
            this.cToNurbs.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(13667))));
            this.cToNurbs.Name = StringLookup.GetString(13726);
            this.cToNurbs.Tag = StringLookup.GetString(13773);
            // 
            // cIsocurve
            // 
            this.cIsocurve.Image = ((System.Drawing.Image)(ImageResources.ICO_CLAYOO_CREATE_ISOCURVES));
            this.cIsocurve.Name = StringLookup.GetString(13802);
            this.cIsocurve.Tag = StringLookup.GetString(13853);
            // 
            // cDrawPlane
            // 
            this.cDrawPlane.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(13898))));
            this.cDrawPlane.Name = StringLookup.GetString(13959);
            this.cDrawPlane.Tag = StringLookup.GetString(14008);
            // 
            // cDrawCylinder
            // 
            this.cDrawCylinder.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(14033))));
            this.cDrawCylinder.Name = StringLookup.GetString(14100);
            this.cDrawCylinder.Tag = StringLookup.GetString(14155);
            // 
            // cDrawBox
            // 
            this.cDrawBox.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(14186))));
            this.cDrawBox.Name = StringLookup.GetString(14243);
            this.cDrawBox.Tag = StringLookup.GetString(14288);
            // 
            // cDrawEllipsoid
            // 
            this.cDrawEllipsoid.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(14309))));
            this.cDrawEllipsoid.Name = StringLookup.GetString(14378);
            this.cDrawEllipsoid.Tag = StringLookup.GetString(14435);
            this.cDrawEllipsoid.Text = StringLookup.GetString(14468);
            // 
            // cDrawTorus
            // 
            this.cDrawTorus.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(14491))));
            this.cDrawTorus.Name = StringLookup.GetString(14552);
            this.cDrawTorus.Tag = StringLookup.GetString(14601);
            // 
            // cDrawCone
            // 
            this.cDrawCone.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(14626))));
            this.cDrawCone.Name = StringLookup.GetString(14685);
            this.cDrawCone.Tag = StringLookup.GetString(14732);
            this.cDrawCone.Text = StringLookup.GetString(14468);
            // 
            // cDrawSphere
            // 
            this.cDrawSphere.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(14755))));
            this.cDrawSphere.Name = StringLookup.GetString(14818);
            this.cDrawSphere.Tag = StringLookup.GetString(14869);
            this.cDrawSphere.Text = StringLookup.GetString(6220);
            // 
            // cDrawTruncatedCone
            // 
            this.cDrawTruncatedCone.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(14896))));
            this.cDrawTruncatedCone.Name = StringLookup.GetString(14973);
            this.cDrawTruncatedCone.Tag = StringLookup.GetString(15038);
            this.cDrawTruncatedCone.Text = StringLookup.GetString(6220);
            // 
            // cEditMode
            // 
            this.cEditMode.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.GetString(15079))));
            this.cEditMode.ImagePosition = DevComponents.DotNetBar.eImagePosition.Bottom;
            this.cEditMode.Name = StringLookup.GetString(15120);
            this.cEditMode.SubItemsExpandWidth = 14;
            this.cEditMode.Tag = StringLookup.GetString(15149);
            // 
            // PanelSubD
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ribbonPanel);
            this.Name = StringLookup.GetString(15172);
            this.Size = new System.Drawing.Size(1550, 104);
            this.ribbonPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
