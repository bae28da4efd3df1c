/*
 * Builds a WinForms user control with a DotNetBar ribbon panel holding two bars: one with eight
 * sculpt tool buttons and one with a single button. The constructor first creates the controls and
 * loads their images from the class resources. It then replaces each sculpt button's bracketed
 * placeholder text and tooltip with strings from the global localization table. Each button
 * carries a string Tag, and no click handlers are attached in this class.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevComponents.DotNetBar;

namespace Clayoo.UI.RhinoGoldPanels
{
	public class PanelSculpt : UserControl
	{
	    private IContainer components = null;
	    private RibbonPanel ribbonPanel2;
        private RibbonBar ribbonBarBrushes;
        private ButtonItem ButtonBrush;
        private ButtonItem ButtonCrease;
        private ButtonItem ButtonFlatten;
        private ButtonItem ButtonInflate;
        private ButtonItem ButtonPinch;
        private ButtonItem ButtonSmooth;
        private ButtonItem ButtonTwist;
        private ButtonItem ButtonDrag;
        private RibbonBar ribbonBarNothing;
        private ButtonItem ButtonShowpanelsketch;

        public PanelSculpt()
        {
            InitializeComponent();
            // This must run after InitializeComponent, because the button fields stay null until
            // that method creates them.
            PostLocalize();
        }

        void PostLocalize()
        {
            ButtonBrush.Text      = LocalizationGlobal.Localization.Localize.cSculptBrush;
            ButtonCrease.Text     = LocalizationGlobal.Localization.Localize.cSculptCrease;
            ButtonFlatten.Text    = LocalizationGlobal.Localization.Localize.cSculptFlatten;
            ButtonInflate.Text    = LocalizationGlobal.Localization.Localize.cSculptInflate;
            ButtonPinch.Text      = LocalizationGlobal.Localization.Localize.cSculptPinch;
            ButtonSmooth.Text     = LocalizationGlobal.Localization.Localize.cSculptSmooth;
            ButtonTwist.Text      = LocalizationGlobal.Localization.Localize.cSculptTwist;
            ButtonDrag.Text       = LocalizationGlobal.Localization.Localize.cSculptDrag;

            // Each tooltip repeats the button's label.
            ButtonBrush.Tooltip   = LocalizationGlobal.Localization.Localize.cSculptBrush;
            ButtonCrease.Tooltip  = LocalizationGlobal.Localization.Localize.cSculptCrease;
            ButtonFlatten.Tooltip = LocalizationGlobal.Localization.Localize.cSculptFlatten;
            ButtonInflate.Tooltip = LocalizationGlobal.Localization.Localize.cSculptInflate;
            ButtonPinch.Tooltip   = LocalizationGlobal.Localization.Localize.cSculptPinch;
            ButtonSmooth.Tooltip  = LocalizationGlobal.Localization.Localize.cSculptSmooth;
            ButtonTwist.Tooltip   = LocalizationGlobal.Localization.Localize.cSculptTwist;
            ButtonDrag.Tooltip    = LocalizationGlobal.Localization.Localize.cSculptDrag;
        }

        protected override void Dispose(bool disposing)
        {
            // Nothing in this class assigns components, so it stays null and this branch is
            // skipped; base.Dispose still handles the child controls.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout is suspended while items are configured and resumed at the end. The two
        /// left-docked bars sit side by side: the 81-pixel single-button bar at x 0, and the
        /// 464-pixel brush bar starting at x 81.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PanelSculpt));
            this.ribbonPanel2 = new DevComponents.DotNetBar.RibbonPanel();
            this.ribbonBarBrushes = new DevComponents.DotNetBar.RibbonBar();
            this.ButtonBrush = new DevComponents.DotNetBar.ButtonItem();
            this.ButtonCrease = new DevComponents.DotNetBar.ButtonItem();
            this.ButtonFlatten = new DevComponents.DotNetBar.ButtonItem();
            this.ButtonInflate = new DevComponents.DotNetBar.ButtonItem();
            this.ButtonPinch = new DevComponents.DotNetBar.ButtonItem();
            this.ButtonSmooth = new DevComponents.DotNetBar.ButtonItem();
            this.ButtonTwist = new DevComponents.DotNetBar.ButtonItem();
            this.ButtonDrag = new DevComponents.DotNetBar.ButtonItem();
            this.ribbonBarNothing = new DevComponents.DotNetBar.RibbonBar();
            this.ButtonShowpanelsketch = new DevComponents.DotNetBar.ButtonItem();
            this.ribbonPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // ribbonPanel2
            // 
            this.ribbonPanel2.AutoSize = true;
            this.ribbonPanel2.ColorSchemeStyle = DevComponents.DotNetBar.eDotNetBarStyle.Office2010;
            this.ribbonPanel2.Controls.Add(this.ribbonBarBrushes);
            this.ribbonPanel2.Controls.Add(this.ribbonBarNothing);
            this.ribbonPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ribbonPanel2.Location = new System.Drawing.Point(0, 0);
            this.ribbonPanel2.Name = "ribbonPanel2";
            this.ribbonPanel2.Padding = new System.Windows.Forms.Padding(0, 0, 0, 3);
            this.ribbonPanel2.Size = new System.Drawing.Size(548, 101);
            this.ribbonPanel2.Style.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanel2.StyleMouseDown.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanel2.StyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonPanel2.TabIndex = 19;
            // 
            // ribbonBarBrushes
            // 
            this.ribbonBarBrushes.AutoOverflowEnabled = true;
            this.ribbonBarBrushes.BackgroundMouseOverStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBarBrushes.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBarBrushes.ContainerControlProcessDialogKey = true;
            this.ribbonBarBrushes.Dock = System.Windows.Forms.DockStyle.Left;
            this.ribbonBarBrushes.DragDropSupport = true;
            this.ribbonBarBrushes.Items.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.ButtonBrush,
            this.ButtonCrease,
            this.ButtonFlatten,
            this.ButtonInflate,
            this.ButtonPinch,
            this.ButtonSmooth,
            this.ButtonTwist,
            this.ButtonDrag});
            this.ribbonBarBrushes.LicenseKey = "F962CEC7-CD8F-4911-A9E9-CAB39962FC1F";
            this.ribbonBarBrushes.Location = new System.Drawing.Point(81, 0);
            this.ribbonBarBrushes.Name = "ribbonBarBrushes";
            this.ribbonBarBrushes.Size = new System.Drawing.Size(464, 98);
            this.ribbonBarBrushes.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2010;
            this.ribbonBarBrushes.TabIndex = 2;
            this.ribbonBarBrushes.Text = "[cSculptBrushTools]";
            this.ribbonBarBrushes.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBarBrushes.TitleStyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // ButtonBrush
            // 
            this.ButtonBrush.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
            this.ButtonBrush.Image = ((System.Drawing.Image)(resources.GetObject("ButtonBrush.Image")));
            this.ButtonBrush.ImagePosition = DevComponents.DotNetBar.eImagePosition.Top;
            this.ButtonBrush.Name = "ButtonBrush";
            this.ButtonBrush.SubItemsExpandWidth = 14;
            this.ButtonBrush.Tag = "@SculptBrushProfile";
            this.ButtonBrush.Text = "[cSculptBrush]";
            // 
            // ButtonCrease
            // 
            this.ButtonCrease.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
            this.ButtonCrease.Image = ((System.Drawing.Image)(resources.GetObject("ButtonCrease.Image")));
            this.ButtonCrease.ImagePosition = DevComponents.DotNetBar.eImagePosition.Top;
            this.ButtonCrease.Name = "ButtonCrease";
            this.ButtonCrease.SubItemsExpandWidth = 14;
            this.ButtonCrease.Tag = "@SculptCreaseProfile";
            this.ButtonCrease.Text = "[cSculptCrease]";
            // 
            // ButtonFlatten
            // 
            this.ButtonFlatten.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
            this.ButtonFlatten.Image = ((System.Drawing.Image)(resources.GetObject("ButtonFlatten.Image")));
            this.ButtonFlatten.ImagePosition = DevComponents.DotNetBar.eImagePosition.Top;
            this.ButtonFlatten.Name = "ButtonFlatten";
            this.ButtonFlatten.SubItemsExpandWidth = 14;
            this.ButtonFlatten.Tag = "@SculptFlattenProfile";
            this.ButtonFlatten.Text = "[cSculptFlatten]";
            // 
            // ButtonInflate
            // 
            this.ButtonInflate.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
            this.ButtonInflate.Image = ((System.Drawing.Image)(resources.GetObject("ButtonInflate.Image")));
            this.ButtonInflate.ImagePosition = DevComponents.DotNetBar.eImagePosition.Top;
            this.ButtonInflate.Name = "ButtonInflate";
            this.ButtonInflate.SubItemsExpandWidth = 14;
            this.ButtonInflate.Tag = "@SculptInflateProfile";
            this.ButtonInflate.Text = "[cSculptInflate]";
            // 
            // ButtonPinch
            // 
            this.ButtonPinch.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
            this.ButtonPinch.Image = ((System.Drawing.Image)(resources.GetObject("ButtonPinch.Image")));
            this.ButtonPinch.ImagePosition = DevComponents.DotNetBar.eImagePosition.Top;
            this.ButtonPinch.Name = "ButtonPinch";
            this.ButtonPinch.SubItemsExpandWidth = 14;
            this.ButtonPinch.Tag = "@SculptPinchProfile";
            this.ButtonPinch.Text = "[cSculptPinch]";
            // 
            // ButtonSmooth
            // 
            this.ButtonSmooth.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
            this.ButtonSmooth.Image = ((System.Drawing.Image)(resources.GetObject("ButtonSmooth.Image")));
            this.ButtonSmooth.ImagePosition = DevComponents.DotNetBar.eImagePosition.Top;
            this.ButtonSmooth.Name = "ButtonSmooth";
            this.ButtonSmooth.SubItemsExpandWidth = 14;
            this.ButtonSmooth.Tag = "@SculptSmoothProfile";
            this.ButtonSmooth.Text = "[cSculptSmooth]";
            // 
            // ButtonTwist
            // 
            this.ButtonTwist.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
            this.ButtonTwist.Image = ((System.Drawing.Image)(resources.GetObject("ButtonTwist.Image")));
            this.ButtonTwist.ImagePosition = DevComponents.DotNetBar.eImagePosition.Top;
            this.ButtonTwist.Name = "ButtonTwist";
            this.ButtonTwist.SubItemsExpandWidth = 14;
            this.ButtonTwist.Tag = "@SculptTwistProfile";
            this.ButtonTwist.Text = "[cSculptTwist]";
            // 
            // ButtonDrag
            // 
            this.ButtonDrag.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
            this.ButtonDrag.Image = ((System.Drawing.Image)(resources.GetObject("ButtonDrag.Image")));
            this.ButtonDrag.ImagePosition = DevComponents.DotNetBar.eImagePosition.Top;
            this.ButtonDrag.Name = "ButtonDrag";
            this.ButtonDrag.SubItemsExpandWidth = 14;
            this.ButtonDrag.Tag = "@SculptDragProfile";
            this.ButtonDrag.Text = "[cSculptDrag]";
            // 
            // ribbonBarNothing
            // 
            this.ribbonBarNothing.AutoOverflowEnabled = true;
            this.ribbonBarNothing.BackgroundMouseOverStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBarNothing.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBarNothing.ContainerControlProcessDialogKey = true;
            this.ribbonBarNothing.Dock = System.Windows.Forms.DockStyle.Left;
            this.ribbonBarNothing.DragDropSupport = true;
            this.ribbonBarNothing.Items.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.ButtonShowpanelsketch});
            this.ribbonBarNothing.LicenseKey = "F962CEC7-CD8F-4911-A9E9-CAB39962FC1F";
            this.ribbonBarNothing.Location = new System.Drawing.Point(0, 0);
            this.ribbonBarNothing.Name = "ribbonBarNothing";
            this.ribbonBarNothing.Size = new System.Drawing.Size(81, 98);
            this.ribbonBarNothing.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2010;
            this.ribbonBarNothing.TabIndex = 1;
            this.ribbonBarNothing.TitleStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.ribbonBarNothing.TitleStyleMouseOver.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // ButtonShowpanelsketch
            // 
            this.ButtonShowpanelsketch.Image = ((System.Drawing.Image)(resources.GetObject("ButtonShowpanelsketch.Image")));
            this.ButtonShowpanelsketch.Name = "ButtonShowpanelsketch";
            this.ButtonShowpanelsketch.SubItemsExpandWidth = 14;
            this.ButtonShowpanelsketch.Tag = "@ShowPanelSketch";
            this.ButtonShowpanelsketch.Tooltip = "[cShowPanelSketch]";
            // 
            // PanelSculpt
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.ribbonPanel2);
            this.Name = "PanelSculpt";
            this.Size = new System.Drawing.Size(548, 101);
            this.ribbonPanel2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

	}
}
