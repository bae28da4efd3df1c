/*
 * Shows a borderless about window and provides the Rhino command that opens it. The command keeps
 * one dialog instance between runs and builds a new one only after the old one has been disposed.
 * It shows the dialog modeless, owned by the Rhino main window. The dialog fills the version label
 * when it loads, closes when its surface is clicked, and opens the update-notes page when the
 * second label is clicked.
 */
using System;
using Rhino;
using Rhino.Commands;
using LocalizationGlobal;
using System.Diagnostics;
using Clayoo.Commandos.Options;

namespace Clayoo.Commandos.About
{
  #region AboutDlg

  public class AboutDlg : System.Windows.Forms.Form
  {
    #region private variables

    private const string m_siteUpdateNotes = "https://updates.example/clayoo-update-notes/";

    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Label m_labelVersion;
    private System.Windows.Forms.Label m_buildLabel;
    
    #endregion

    #region C.tor
    
    public AboutDlg()
    {
      InitializeComponent();

      // SetValues must run after InitializeComponent, because it replaces the text that the
      // designer code assigned to m_buildLabel, and that label only exists once
      // InitializeComponent has created it.
      SetValues();
    }

    private void SetValues()
    {
      m_buildLabel.Text = LocalizationGlobal.Localization.Localize.sCheckUpdateNotes;
    }
    #endregion

    #region event handlers

    private void AboutDlg_Load(object sender, EventArgs e)
    {
      // The invariant culture keeps the version text in the same format whatever the user's locale
      // is.
      m_labelVersion.Text = ClayooPlugIn.ThePlugIn.Version.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    private void AboutDlg_Click(object sender, EventArgs e)
    {
      Close();
    }

    /// <summary>
    /// The hand cursor shows that the label is clickable, and MouseLeave puts the default cursor
    /// back.
    /// </summary>
    private void m_buildLabel_MouseEnter(object sender, EventArgs e)
    {
      ((System.Windows.Forms.Label)sender).Cursor = System.Windows.Forms.Cursors.Hand;

    }

    private void m_buildLabel_MouseLeave(object sender, EventArgs e)
    {
      ((System.Windows.Forms.Label)sender).Cursor = System.Windows.Forms.Cursors.Default;

    }

    private void m_buildLabel_Click(object sender, EventArgs e)
    {
      Process.Start(m_siteUpdateNotes);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    #endregion

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutDlg));
      this.m_labelVersion = new System.Windows.Forms.Label();
      this.m_buildLabel = new System.Windows.Forms.Label();
      this.SuspendLayout();

      this.m_labelVersion.BackColor = System.Drawing.Color.Transparent;
      this.m_labelVersion.Font = new System.Drawing.Font(StringLookup.GetString(17528), 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.m_labelVersion.ForeColor = System.Drawing.Color.FromArgb(60, 0, 0);
      this.m_labelVersion.Location = new System.Drawing.Point(382, 226);
      this.m_labelVersion.Name = StringLookup.GetString(17543);
      this.m_labelVersion.Size = new System.Drawing.Size(257, 21);
      this.m_labelVersion.TabIndex = 0;
      this.m_labelVersion.Text = StringLookup.GetString(17568);
      this.m_labelVersion.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

      this.m_buildLabel.BackColor = System.Drawing.Color.Transparent;
      this.m_buildLabel.Font = new System.Drawing.Font(StringLookup.GetString(17528), 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.m_buildLabel.ForeColor = System.Drawing.Color.FromArgb(60, 0, 0);
      this.m_buildLabel.Location = new System.Drawing.Point(382, 247);
      this.m_buildLabel.Name = StringLookup.GetString(17595);
      this.m_buildLabel.Size = new System.Drawing.Size(257, 21);
      this.m_buildLabel.TabIndex = 1;
      this.m_buildLabel.Text = StringLookup.GetString(17638);
      this.m_buildLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.m_buildLabel.Click += new System.EventHandler(this.m_buildLabel_Click);
      this.m_buildLabel.MouseEnter += new System.EventHandler(this.m_buildLabel_MouseEnter);
      this.m_buildLabel.MouseLeave += new System.EventHandler(this.m_buildLabel_MouseLeave);

      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
      this.BackgroundImage = ImageResources.about_screen;
      this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
      this.ClientSize = new System.Drawing.Size(641, 358);
      this.Controls.Add(this.m_buildLabel);
      this.Controls.Add(this.m_labelVersion);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject(StringLookup.GetString(17675))));
      this.Name = StringLookup.GetString(17696);
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = StringLookup.GetString(17696);
      this.Load += new System.EventHandler(this.AboutDlg_Load);
      this.Click += new System.EventHandler(this.AboutDlg_Click);
      this.ResumeLayout(false);
    }

    #endregion
  }

  #endregion

  #region class ClayooAbout

  [System.Runtime.InteropServices.GuidAttribute("f4524b34-3e95-45a7-93f2-81afc06d76dc")] 
  public class ClayooAbout : Command
  {
#pragma warning disable 1591
    static ClayooAbout s_command;
#pragma warning restore 1591

    /// <summary>
    /// The dialog is kept across runs of the command, so running it again reuses the open window
    /// instead of stacking duplicates.
    /// </summary>
    private AboutDlg m_Dlg = null;

    public ClayooAbout()
    {
      s_command = this;
    }

    ///<summary>Gets the only instance of toolbar command object.</summary>
    public static ClayooAbout TheCommand { get { return s_command; } }

    public override string EnglishName
    {
      get { return LocalizationGlobal.Localization.Common._ClayAbout; }
    }

    public override string LocalName
    {
      get { return LocalizationGlobal.Localization.Localize._ClayAbout; }
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // A modeless form that the user has closed is disposed, and showing it again would throw, so
      // that instance is dropped and rebuilt below.
      if (null != m_Dlg)
      {
        if (m_Dlg.IsDisposed)
          m_Dlg = null;
      }
      if (null == m_Dlg)
      {
        m_Dlg = new AboutDlg();
      }
      // Show is skipped when the dialog is already visible. Passing the main window as owner keeps
      // the dialog above Rhino.
      if (!m_Dlg.Visible)
      {
        m_Dlg.Show(Rhino.RhinoApp.MainWindow());
      }

      return Result.Success;
    }

  }

  #endregion
}
