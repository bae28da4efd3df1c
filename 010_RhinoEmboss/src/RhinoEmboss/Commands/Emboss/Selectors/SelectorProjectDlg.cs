/*
 * Shows a Windows Forms dialog that lists a new-project entry and one thumbnail item for each
 * supplied object whose geometry user dictionary holds the assembly GUID key. The list is filled
 * in the Load handler. A double-click on an item records the choice and closes the form. Callers
 * read ExecuteRhinoEmboss and SelectedRhinohObject afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Rhino.DocObjects;

namespace RhinoEmboss.Commands.Emboss.Selectors
{
	public class SelectorProjectDlg : Form
	{
		public RhinoObject SelectedRhinohObject;
		public bool ExecuteRhinoEmboss;
		readonly List<RhinoObject> _meshes;

		IContainer components;
		public ImageList imageListPreview;
		DevComponents.DotNetBar.PanelEx panelEx;
		public ListView listViewProjects;

		public SelectorProjectDlg(List<RhinoObject> meshes)
		{
			InitializeComponent();
			_meshes = meshes;
		}

		void DialogLoad(object sender, EventArgs e)
		{
			Text = LocalizationGlobal.Localization.Localize.sProjects;
			imageListPreview.Images.Add(LocalizationGlobal.Localization.Localize.sNew_Project, (Image)EmbossOptions.IconResources.Relief_NewProjectIco);
			ListViewItem item = listViewProjects.Items.Add(string.Empty, LocalizationGlobal.Localization.Localize.sNew_Project, LocalizationGlobal.Localization.Localize.sNew_Project);
			for (int i = 0; i < _meshes.Count; i++)
			{
				RhinoObject rhObject = _meshes[i];
				if (rhObject.Geometry != null)
				{
					if (rhObject.Geometry.UserDictionary.ContainsKey(RhinoEmboss.Kernel.Tools.Graphical.AssemblyGuid))
					{
						Bitmap preview;
						// Numbering follows the index in the supplied list, so skipped objects
						// leave gaps: if index 1 lacks the key, the names run 1, 3.
						string name = string.Format(@"{0} {1}", LocalizationGlobal.Localization.Localize.sProject, i + 1);
						RhinoEmboss.Kernel.Tools.Graphical.GetPreviewImage(rhObject.Id, 80, 60, out preview);
						imageListPreview.Images.Add(name, preview);
						// The image key equals the name, which ties the item to the thumbnail
						// added just above. Tag carries the object back to the double-click
						// handler.
						ListViewItem lvItem = new ListViewItem(name, name) { Tag = rhObject };
						item = listViewProjects.Items.Add(lvItem);
					}
				}
			}
		}

		void ListViewProjectsDoubleClick(object sender, EventArgs e)
		{
			if (listViewProjects.SelectedItems.Count > 0)
			{
				ExecuteRhinoEmboss = true;
				// The new-project entry is recognised by its localized text. For that entry,
				// SelectedRhinohObject is left as it was.
				if (listViewProjects.SelectedItems[0].Text == LocalizationGlobal.Localization.Localize.sNew_Project)
					Close();
				else
				{
					object rhObject = listViewProjects.SelectedItems[0].Tag;
					SelectedRhinohObject = rhObject as RhinoObject;
				}
			}
			Close();
		}

		void DialogFormClosed(object sender, FormClosedEventArgs e)
		{
			Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		void InitializeComponent()
		{
			components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(SelectorProjectDlg));
			imageListPreview = new ImageList(components);
			panelEx = new DevComponents.DotNetBar.PanelEx();
			listViewProjects = new ListView();
			panelEx.SuspendLayout();
			SuspendLayout();
			// imageListPreview
			imageListPreview.ColorDepth = ColorDepth.Depth8Bit;
			imageListPreview.ImageSize = new Size(80, 60);
			imageListPreview.TransparentColor = Color.Transparent;
			// panelEx
			panelEx.CanvasColor = SystemColors.Control;
			panelEx.ColorSchemeStyle = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
			panelEx.Controls.Add(listViewProjects);
			panelEx.DisabledBackColor = Color.Empty;
			panelEx.Dock = DockStyle.Fill;
			panelEx.Location = new Point(0, 0);
			panelEx.Margin = new Padding(3, 2, 3, 2);
			panelEx.Name = "panelEx";
			panelEx.Size = new Size(549, 102);
			panelEx.Style.Alignment = StringAlignment.Center;
			panelEx.Style.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground;
			panelEx.Style.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground2;
			panelEx.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
			panelEx.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
			panelEx.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
			panelEx.Style.GradientAngle = 90;
			panelEx.TabIndex = 1;
			panelEx.Text = "panelEx";
			// listViewProjects
			listViewProjects.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			listViewProjects.LargeImageList = imageListPreview;
			listViewProjects.Location = new Point(10, 7);
			listViewProjects.Margin = new Padding(3, 2, 3, 2);
			listViewProjects.Name = "listViewProjects";
			listViewProjects.Size = new Size(527, 88);
			listViewProjects.TabIndex = 1;
			listViewProjects.UseCompatibleStateImageBehavior = false;
			listViewProjects.DoubleClick += ListViewProjectsDoubleClick;
			// SelectorProjectDlg
			AutoScaleDimensions = new SizeF(96f, 96f);
			AutoScaleMode = AutoScaleMode.Dpi;
			ClientSize = new Size(549, 102);
			Controls.Add(panelEx);
			Icon = (Icon)resources.GetObject("$this.Icon");
			Margin = new Padding(3, 2, 3, 2);
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "SelectorProjectDlg";
			StartPosition = FormStartPosition.CenterScreen;
			Text = "SelectorProjectDlg";
			FormClosed += DialogFormClosed;
			Load += DialogLoad;
			panelEx.ResumeLayout(false);
			ResumeLayout(false);
		}
	}
}
