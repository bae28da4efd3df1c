/*
 * Lets the user edit and name a brush template and stores it in the shared brush library. A brush
 * passed to the constructor goes to the embedded profile control, which does the editing and
 * handles undo, and its name fills the text box on load. On OK, the control's current brush takes
 * the typed name and is saved or replaced in the library before the dialog closes with an OK
 * result. Resizing keeps the window's width-to-height ratio as measured at load.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using EmbossOptions;
using LocalizationGlobal.Localization;
using RhinoEmboss.Kernel;
using RhinoEmboss.UI.Controls;

namespace RhinoEmboss.UI.Dialogs
{
    public class BrushEditorDlg : Form
    {
        #region Class members

        private IContainer components = null;
        public TextBox textBoxName;
        private DevComponents.DotNetBar.ButtonX button_Help;
        private DevComponents.DotNetBar.ButtonX button_Cancel;
        private DevComponents.DotNetBar.ButtonX button_OK;
        private DevComponents.DotNetBar.PanelEx panelExControl;
        private DevComponents.DotNetBar.ButtonX button_OK_library;
        private DevComponents.DotNetBar.ButtonX button_Cancel_library;
        private DevComponents.DotNetBar.ButtonX button_Undo;
        private ProfileControl rubbingControl;

        /// <summary>
        /// Stays false until Load has measured the ratio, so Resize events raised during
        /// construction and layout leave the height alone.
        /// </summary>
        private bool initialized;
        /// <summary>
        /// Width divided by Height, taken once on load.
        /// </summary>
        private double aspectRatio = 1.0;
        /// <summary>
        /// Name shown in the text box on load; empty when no brush was given.
        /// </summary>
        private readonly string name;

        #endregion

        #region Constructors

        public BrushEditorDlg()
        {
            InitializeComponent();
        }

        public BrushEditorDlg(BrushTemplate brush)
            : this()
        {
            // With a null brush, Brush stays null and the control keeps the null brush set during
            // InitializeComponent.
            if (brush != null)
            {
                Brush = brush;
                name = brush.Name;
                rubbingControl.Brush = Brush;
            }
            else
                name = string.Empty;

            Text = Localize.sBrush_Editor;
        }

        #endregion

        #region Events and handlers

        private void BrushEditorDlg_Load(object sender, EventArgs e)
        {
            // Labels
            Text = Localize.sBrush_Editor;

            if (!string.IsNullOrEmpty(name))
                textBoxName.Text = name;

            aspectRatio = (double)Width / (double)Height;
            initialized = true;
        }

        private void RubbingDlg_Resize(object sender, EventArgs e)
        {
            if (initialized)
            {
                // For example, a ratio measured at Width 300 and Height 360 is 0.8333, so dragging
                // to Width 400 sets Height to 480.
                Height = (int)(Width / aspectRatio);
                Refresh();
            }
        }

        private void RubbingDlg_ResizeEnd(object sender, EventArgs e)
        {
            Refresh();
        }

        private void button_Undo_Click(object sender, EventArgs e)
        {
            rubbingControl.MakeUndo();
        }

        private void button_Help_Click(object sender, EventArgs e)
        {
            HelpLauncher.OpenHelp(StringTable.GetString(592));
        }

        private void Button_OK_Click(object sender, EventArgs e)
        {
            // This local shadows the field, so the field keeps the name the dialog opened with.
            string name = textBoxName.Text;
            // An empty name shows a message and returns without setting DialogResult, so the
            // dialog stays open.
            if (string.IsNullOrEmpty(name))
            {
                MessageBox.Show(Localize.sPlease_type_a_name, Localize.sRhinoEmboss);
                return;
            }

            // Saves the control's current brush, not the Brush property, after giving it the typed
            // name.
            BrushTemplate template = rubbingControl.Brush;
            template.Name = name;
            EmbossContext.Instance.BrushLibrary.SaveOrReplace(template);

            DialogResult = DialogResult.OK;
            Close();
        }

        private void button_Cancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Set only by the constructor; OK does not update it.
        /// </summary>
        public BrushTemplate Brush { get; private set; }

        #endregion

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(BrushEditorDlg));
            textBoxName = new TextBox();
            button_Help = new DevComponents.DotNetBar.ButtonX();
            button_Cancel = new DevComponents.DotNetBar.ButtonX();
            button_OK = new DevComponents.DotNetBar.ButtonX();
            panelExControl = new DevComponents.DotNetBar.PanelEx();
            rubbingControl = new ProfileControl();
            button_Undo = new DevComponents.DotNetBar.ButtonX();
            button_OK_library = new DevComponents.DotNetBar.ButtonX();
            button_Cancel_library = new DevComponents.DotNetBar.ButtonX();
            panelExControl.SuspendLayout();
            SuspendLayout();
            // 
            // textBoxName
            // 
            textBoxName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            textBoxName.Font = new Font(StringTable.GetString(621), 8.25f);
            textBoxName.ForeColor = Color.FromArgb(37, 66, 100);
            textBoxName.Location = new Point(10, 10);
            textBoxName.Margin = new Padding(3, 2, 3, 2);
            textBoxName.Name = StringTable.GetString(650);
            textBoxName.Size = new Size(240, 21);
            textBoxName.TabIndex = 42;
            // 
            // button_Help
            // 
            button_Help.AccessibleRole = AccessibleRole.PushButton;
            button_Help.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            button_Help.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
            button_Help.Image = IconResources.ICO_BUTTON_HELP;
            button_Help.Location = new Point(65, 280);
            button_Help.Margin = new Padding(3, 2, 3, 2);
            button_Help.Name = StringTable.GetString(673);
            button_Help.Size = new Size(27, 26);
            button_Help.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            button_Help.TabIndex = 51;
            button_Help.Click += new EventHandler(button_Help_Click);
            // 
            // button_Cancel
            // 
            button_Cancel.AccessibleRole = AccessibleRole.PushButton;
            button_Cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            button_Cancel.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
            button_Cancel.Image = IconResources.ICO_BUTTON_CANCEL;
            button_Cancel.Location = new Point(38, 280);
            button_Cancel.Margin = new Padding(3, 2, 3, 2);
            button_Cancel.Name = StringTable.GetString(365);
            button_Cancel.Size = new Size(22, 26);
            button_Cancel.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            button_Cancel.TabIndex = 50;
            button_Cancel.Click += new EventHandler(button_Cancel_Click);
            // 
            // button_OK
            // 
            button_OK.AccessibleRole = AccessibleRole.PushButton;
            button_OK.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            button_OK.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
            button_OK.Image = IconResources.ICO_BUTTON_OK;
            button_OK.Location = new Point(10, 280);
            button_OK.Margin = new Padding(3, 2, 3, 2);
            button_OK.Name = StringTable.GetString(694);
            button_OK.Size = new Size(22, 26);
            button_OK.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            button_OK.TabIndex = 49;
            button_OK.Click += new EventHandler(Button_OK_Click);
            // 
            // panelExControl
            // 
            panelExControl.CanvasColor = SystemColors.Control;
            panelExControl.ColorSchemeStyle = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            panelExControl.Controls.Add(rubbingControl);
            panelExControl.Controls.Add(button_Undo);
            panelExControl.Controls.Add(button_OK);
            panelExControl.Controls.Add(textBoxName);
            panelExControl.Controls.Add(button_Help);
            panelExControl.Controls.Add(button_Cancel);
            panelExControl.Dock = DockStyle.Fill;
            panelExControl.Location = new Point(0, 0);
            panelExControl.Margin = new Padding(3, 2, 3, 2);
            panelExControl.Name = StringTable.GetString(428);
            panelExControl.Size = new Size(262, 314);
            panelExControl.Style.Alignment = StringAlignment.Center;
            panelExControl.Style.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground;
            panelExControl.Style.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground2;
            panelExControl.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            panelExControl.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            panelExControl.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            panelExControl.Style.GradientAngle = 90;
            panelExControl.TabIndex = 52;
            // 
            // rubbingControl
            // 
            rubbingControl.Brush = null;
            rubbingControl.Location = new Point(10, 35);
            rubbingControl.Name = StringTable.GetString(713);
            rubbingControl.Size = new Size(240, 240);
            rubbingControl.TabIndex = 53;
            // 
            // button_Undo
            // 
            button_Undo.AccessibleRole = AccessibleRole.PushButton;
            button_Undo.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            button_Undo.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
            button_Undo.Image = (Image)resources.GetObject(StringTable.GetString(744));
            button_Undo.Location = new Point(223, 280);
            button_Undo.Margin = new Padding(3, 2, 3, 2);
            button_Undo.Name = StringTable.GetString(779);
            button_Undo.Size = new Size(27, 26);
            button_Undo.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            button_Undo.TabIndex = 52;
            button_Undo.Click += new EventHandler(button_Undo_Click);
            // 
            // button_OK_library
            // 
            button_OK_library.AccessibleRole = AccessibleRole.PushButton;
            button_OK_library.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
            button_OK_library.Image = IconResources.ICO_BUTTON_OK;
            button_OK_library.Location = new Point(10, 221);
            button_OK_library.Margin = new Padding(3, 2, 3, 2);
            button_OK_library.Name = StringTable.GetString(802);
            button_OK_library.Size = new Size(22, 26);
            button_OK_library.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            button_OK_library.TabIndex = 49;
            button_OK_library.Click += new EventHandler(Button_OK_Click);
            // 
            // button_Cancel_library
            // 
            button_Cancel_library.AccessibleRole = AccessibleRole.PushButton;
            button_Cancel_library.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            button_Cancel_library.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
            button_Cancel_library.Image = IconResources.ICO_BUTTON_CANCEL;
            button_Cancel_library.Location = new Point(38, 280);
            button_Cancel_library.Margin = new Padding(3, 2, 3, 2);
            button_Cancel_library.Name = StringTable.GetString(823);
            button_Cancel_library.Size = new Size(22, 26);
            button_Cancel_library.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            button_Cancel_library.TabIndex = 50;
            // 
            // BrushEditorDlg
            // 
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(262, 314);
            Controls.Add(panelExControl);
            Icon = IconResources.RhinoEmboss;
            Margin = new Padding(3, 2, 3, 2);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = StringTable.GetString(840);
            Text = StringTable.GetString(869);
            Load += new EventHandler(BrushEditorDlg_Load);
            ResizeEnd += new EventHandler(RubbingDlg_ResizeEnd);
            Resize += new EventHandler(RubbingDlg_Resize);
            panelExControl.ResumeLayout(false);
            panelExControl.PerformLayout();
            ResumeLayout(false);
        }

        #endregion
    }
}
