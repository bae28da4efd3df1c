/*
 * Dialog that asks for one number. The constructor builds the controls, then sets a distance label
 * with 4 decimal places or a percentage label. Editing the spinner copies its value into Value,
 * and the setter pushes a value back into the spinner only when it lies strictly inside the
 * spinner's range. OK and Cancel set DialogResult and close the form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace RhinoEmboss.Commands.Decimator
{
  /// <summary>
  /// class that present a dialog for entering a value for decimator edit ppoix
  /// </summary>
  public class InputDlg : Form
  {
    #region Variables
    /// <summary>
    /// Holds the last value assigned, even one the spinner could not show.
    /// </summary>
    private double mValue;
    #endregion

    #region Components

    private NumericUpDown nmUD;

    private Label label;

    private Button buttonOK;

    private Button buttonCancel;

    private System.ComponentModel.IContainer components = null;
    #endregion

    #region Enum

    public enum Mode
    {
      ByDistance,
      ByPercentage
    }
    #endregion

    public sealed override string Text { get => base.Text; set => base.Text = value; }

    /// <summary>
    /// Gets or sets the Value.
    /// </summary>
    /// <value>The Valeue.</value>
    public Double Value
    {
      get { return mValue; }
      set
      {
        mValue = value;
       if (nmUD != null)
       {
          // Convert.ToDecimal throws for NaN, infinity or magnitudes beyond the decimal range.
          decimal val = Convert.ToDecimal(mValue);
          // Both bounds are strict, so with the default 0–100 range a value of 0 or 100 is stored
          // but not shown.
          if (val <nmUD.Maximum && val>nmUD.Minimum)
          {
            nmUD.Value = val;
          }
       }

      }
    }

    /// <summary>
    /// constructor initialize component
    /// </summary>
    public InputDlg(Mode mode)
    {
      // Controls must exist before the switch, because both setup methods write to label or nmUD.
      InitializeComponent();
      switch (mode)
      {
        case Mode.ByDistance:
        {
          Text = LocalizationGlobal.Localization.Localize.sBy_Distance;
          Init_By_Distance_Dlg();
        }
        break;
        // Any mode other than ByDistance gets the percentage setup.
        default:
        {
          Text = LocalizationGlobal.Localization.Localize.sBy_Percentage;
          Init_By_Percentage_Dlg();
        }
          break;
      }
    }

    /// <summary>
    /// initialize component as percentage percentage value
    /// </summary>
    private void Init_By_Percentage_Dlg()
    {
      label.Text = LocalizationGlobal.Localization.Localize.sPercentage;
    }

    /// <summary>
    ///  initialize component as distance value
    /// </summary>
    private void Init_By_Distance_Dlg()
    {
      // Only distance gets 4 decimal places; the percentage spinner keeps the default of 0 and so
      // accepts whole numbers.
      nmUD.DecimalPlaces = 4;
      label.Text = LocalizationGlobal.Localization.Localize.sDistance;
    }

    /// <summary>
    /// lick on ok button handler
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void buttonOK_Click(object sender, EventArgs e)
    {
      // Sets the value that ShowDialog returns to the caller.
      DialogResult = DialogResult.OK;
      Close();
    }

    /// <summary>
    /// lick on cancel button handler
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void buttonCancel_Click(object sender, EventArgs e)
    {
      DialogResult = DialogResult.Cancel;
      Close();
    }

    /// <summary>
    /// value changed handler
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void nmUD_ValueChanged(object sender, EventArgs e)
    {
      // The setter writes the same number back to nmUD, which does not raise ValueChanged again.
      Value = Convert.ToDouble(nmUD.Value);
    }

    /// <summary>
    /// laod handler
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void InputDlg_Load(object sender, EventArgs e)
    {

    }

    /// <summary>
    /// initialize components
    /// </summary>
    private void InitializeComponent()
    {
      this.nmUD = new System.Windows.Forms.NumericUpDown();
      this.label = new System.Windows.Forms.Label();
      this.buttonCancel = new System.Windows.Forms.Button();
      this.buttonOK = new System.Windows.Forms.Button();
      ((System.ComponentModel.ISupportInitialize)(this.nmUD)).BeginInit();
      this.SuspendLayout();

      this.nmUD.Location = new System.Drawing.Point(30, 34);
      this.nmUD.Name = "nmUD";
      this.nmUD.Size = new System.Drawing.Size(82, 20);
      this.nmUD.TabIndex = 0;
      this.nmUD.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
      this.nmUD.ValueChanged += new System.EventHandler(this.nmUD_ValueChanged);

      this.label.Location = new System.Drawing.Point(12, 9);
      this.label.Name = "label";
      this.label.Size = new System.Drawing.Size(115, 22);
      this.label.TabIndex = 1;
      this.label.Text = "label";
      this.label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

      this.buttonCancel.BackColor = System.Drawing.Color.Transparent;
      this.buttonCancel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
      this.buttonCancel.FlatAppearance.BorderSize = 0;
      this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.buttonCancel.Image = global::EmbossOptions.IconResources.ICO_BUTTON_CANCEL;
      this.buttonCancel.Location = new System.Drawing.Point(73, 69);
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Size = new System.Drawing.Size(25, 25);
      this.buttonCancel.TabIndex = 38;
      this.buttonCancel.UseVisualStyleBackColor = false;
      this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);

      this.buttonOK.BackColor = System.Drawing.Color.Transparent;
      this.buttonOK.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
      this.buttonOK.FlatAppearance.BorderSize = 0;
      this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.buttonOK.Image = global::EmbossOptions.IconResources.ICO_BUTTON_OK;
      this.buttonOK.Location = new System.Drawing.Point(42, 69);
      this.buttonOK.Name = "buttonOK";
      this.buttonOK.Size = new System.Drawing.Size(25, 25);
      this.buttonOK.TabIndex = 37;
      this.buttonOK.UseVisualStyleBackColor = false;
      this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);

      this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      this.ClientSize = new System.Drawing.Size(139, 106);
      this.Controls.Add(this.buttonCancel);
      this.Controls.Add(this.buttonOK);
      this.Controls.Add(this.label);
      this.Controls.Add(this.nmUD);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
      this.Name = "InputDlg";
      this.Text = "InputDlg";
      this.Load += new System.EventHandler(this.InputDlg_Load);
      ((System.ComponentModel.ISupportInitialize)(this.nmUD)).EndInit();
      this.ResumeLayout(false);
    }


    /// <summary>
    /// dispose all components
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
      // Owned components are released only on an explicit Dispose, not from the finalizer.
      if (disposing)
      {
        if (components != null)
          components.Dispose();
      }

      base.Dispose(disposing);
    }
  }
}
