/*
 * Shows a borderless progress dialog with a message, a bar and a Cancel button, which worker
 * threads can drive. Each public setter called off the UI thread sets _progressCloseLock and
 * re-runs itself on the UI thread through Invoke. The UI-thread branch clears the lock through
 * UnlockClosing, which also performs any close that CloseRequest had to defer. CloseRequest
 * therefore closes at once only when no marshalled update is pending; otherwise it leaves
 * _needToProgressClose set for the next update to act on. Cancel raises OnCancel, and the form's
 * Shown event raises OnLoaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RhinoEmboss.UI.Dialogs
{
  public class ProgressDlg : Form
  {
    #region members

    /// <summary>
    /// True while a call is being marshalled to the UI thread; while it is set, CloseRequest defers
    /// closing.
    /// </summary>
    private bool _progressCloseLock;
    /// <summary>
    /// Set by CloseRequest and never cleared; once set, increments are skipped and the next
    /// UI-thread update closes the form.
    /// </summary>
    private bool _needToProgressClose;
    private EventHandler _onCancelHandler;
    private EventHandler _OnLoadedHandler;

    #endregion members

    #region components
    private System.ComponentModel.IContainer components = null;
    private DevComponents.DotNetBar.ButtonX Cancel_button;
    private ProgressBar ProgressBar;
    private Label text;
    #endregion components

    #region Constructor n Destructor
    public ProgressDlg( string textInfo )
    {
      InitializeComponents();
      text.Text = textInfo;
    }
    #endregion Constructor n Destructor

    #region methods

    public event EventHandler OnCancel
    {
      add
      {
        // Retries the swap whenever another thread replaced the delegate between the read and
        // CompareExchange, so concurrent subscriptions are not lost.
        EventHandler current = _onCancelHandler;
        EventHandler expected;
        do
        {
          expected = current;
          EventHandler updated = (EventHandler)Delegate.Combine( expected, value );
          current = System.Threading.Interlocked.CompareExchange<EventHandler>( ref _onCancelHandler, updated, expected );
        }
        while ( ( object )current != ( object )expected );
      }
      remove
      {
        EventHandler current = _onCancelHandler;
        EventHandler expected;
        do
        {
          expected = current;
          EventHandler updated = ( EventHandler )Delegate.Remove( expected, value );
          current = System.Threading.Interlocked.CompareExchange<EventHandler>( ref _onCancelHandler, updated, expected );
        }
        while ( ( object )current != ( object )expected );
      }
    }

    public event EventHandler OnLoaded
    {
      add
      {
        // Uses the same compare-and-swap retry as OnCancel.
        EventHandler current = _OnLoadedHandler;
        EventHandler expected;
        do
        {
          expected = current;
          EventHandler updated = ( EventHandler )Delegate.Combine( expected, value );
          current = System.Threading.Interlocked.CompareExchange<EventHandler>( ref _OnLoadedHandler, updated, expected );
        }
        while ( ( object )current != ( object )expected );
      }
      remove
      {
        EventHandler current = _OnLoadedHandler;
        EventHandler expected;
        do
        {
          expected = current;
          EventHandler updated = ( EventHandler )Delegate.Remove( expected, value );
          current = System.Threading.Interlocked.CompareExchange<EventHandler>( ref _OnLoadedHandler, updated, expected );
        }
        while ( ( object )current != ( object )expected );
      }
    }

    /// <summary>
    /// Check if progress dialog is requested to close
    /// </summary>
    /// <returns></returns>
    public bool IsClosing()
    {
      return _needToProgressClose;
    }

    /// <summary>
    /// Request progress dialog to close (when it possibly)
    /// </summary>
    public void CloseRequest()
    {
      _needToProgressClose = true;
      // If an update is being marshalled, closing is left to UnlockClosing when that update
      // finishes on the UI thread.
      if ( !_progressCloseLock )
      {
        //close progress
        ProgressSetClose();
      }
    }

    /// <summary>
    /// Set Progress maximum value
    /// </summary>
    /// <param name="val"></param>
    public void SetProgresMaxValue( int val )
    {
      if ( InvokeRequired ) //need from different thread
      {
        // The lock is set before Invoke, which blocks until the UI thread has run the call.
        _progressCloseLock = true;
        ProgressIntDelegate handler = SetProgresMaxValue;
        Invoke( handler, new object[] { val } );
      }
      else //same thread
      {
        UnlockClosing( false );
        ProgressBar.Maximum = val;
      }
    }
    /// <summary>
    /// Sets progress bar current value
    /// </summary>
    /// <param name="val"></param>
    public void SetProgresValue( int val )
    {
      if ( InvokeRequired ) //need from different thread
      {
        _progressCloseLock = true;
        ProgressIntDelegate handler = SetProgresValue;
        Invoke( handler, new object[] { val } );
      }
      else //same thread
      {
        UnlockClosing( false );
        // Values equal to or above Maximum are ignored, e.g. with Maximum 10 a value of 10 leaves
        // the bar where it was; values below Minimum reach ProgressBar, which throws.
        if ( ProgressBar.Maximum > val )
        {
          ProgressBar.Value = val;
        }
      }
    }

    /// <summary>
    /// Set progress bar current value incremented
    /// </summary>
    public void SetProgresIncrement()
    {
      // After a close request, increments return without touching the form.
      if ( _needToProgressClose ) //prevent unnecesary calls
      {
        return;
      }

      if ( InvokeRequired ) //need from different thread
      {
        _progressCloseLock = true;
        ProgressVoidDelegate handler = SetProgresIncrement;
        Invoke( handler );
      }
      else //same thread
      {
        // Stops at Maximum, so extra increments do nothing; here the lock is released after the
        // increment, unlike in the two setters above.
        if ( ProgressBar.Value < ProgressBar.Maximum )
        {
          ProgressBar.Value++;
        }
        UnlockClosing( false );
      }
    }

    /// <summary>
    /// Close progress bar dialog
    /// </summary>
    public void ProgressSetClose()
    {
      if ( InvokeRequired ) //need from different thread
      {
        _progressCloseLock = true;
        // The cast turns the method group into a delegate, since Invoke takes a Delegate.
        Invoke( (ProgressVoidDelegate)ProgressSetClose );
      }
      else //same thread
      {
        // Clears the lock so later calls are not held back, then closes the form.
        _progressCloseLock = false;
        Close();
      }
    }

    #endregion methods

    private delegate void ProgressIntDelegate( int value );
    private delegate void ProgressVoidDelegate();

    #region EventFuncs

    /// <summary>
    /// Called with false from each UI-thread branch; clearing the lock here runs any close that
    /// CloseRequest postponed.
    /// </summary>
    private void UnlockClosing( bool mustUnlock )
    {
      _progressCloseLock = mustUnlock;

      if ( !_progressCloseLock )
      {
        if ( _needToProgressClose ) //delayed closing
        {
          ProgressSetClose();
        }
      }
    }

    private void Cancel_button_Click( object sender, EventArgs e )
    {
      if ( _onCancelHandler == null )
        return;
      // Handlers receive this dialog as sender and null event args.
      _onCancelHandler( this, null );
    }

    private void On_Shown_Set_Localization( object sender, EventArgs e )
    {
      // Raised from Shown, so subscribers run after the form is first displayed.
      if ( _OnLoadedHandler != null )
        _OnLoadedHandler( this, null );
    }

    #endregion EventFuncs

    #region Dispose

    protected override void Dispose( bool disposing )
    {
      // Releases the designer container's components before the base form disposes its controls.
      if ( disposing && ( components != null ) )
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }
    #endregion

    #region Component Designer generated code


    // Init
    void InitializeComponents()
    {
      this.ProgressBar = new System.Windows.Forms.ProgressBar();
      this.text = new System.Windows.Forms.Label();
      this.Cancel_button = new DevComponents.DotNetBar.ButtonX();
      this.SuspendLayout();
      // 
      // ProgressBar
      // 
      this.ProgressBar.Location = new System.Drawing.Point( 6, 31 );
      this.ProgressBar.Name = "ProgressBar";
      this.ProgressBar.Size = new System.Drawing.Size( 199, 24 );
      this.ProgressBar.TabIndex = 0;
      // 
      // text
      // 
      this.text.AutoSize = true;
      this.text.Location = new System.Drawing.Point( 8, 9 );
      this.text.Name = "text";
      this.text.Size = new System.Drawing.Size( 35, 13 );
      this.text.TabIndex = 1;
      this.text.Text = "label1";
      // 
      // Cancel_button
      // 
      this.Cancel_button.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
      this.Cancel_button.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
      this.Cancel_button.Location = new System.Drawing.Point( 213, 32 );
      this.Cancel_button.Name = "Cancel_button";
      this.Cancel_button.Size = new System.Drawing.Size( 75, 23 );
      this.Cancel_button.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
      this.Cancel_button.TabIndex = 2;
      this.Cancel_button.Text = "Cancel";
      this.Cancel_button.Click += new System.EventHandler( this.Cancel_button_Click );

      // 
      // ProgressCancelDlg
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF( 96F, 96F );
      this.AutoScaleMode = AutoScaleMode.Dpi;
      this.ClientSize = new System.Drawing.Size( 297, 60 );
      this.Controls.Add( this.Cancel_button );
      this.Controls.Add( this.text );
      this.Controls.Add( this.ProgressBar );
      // No border or title bar is drawn, so Text is never shown.
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.Name = "ProgressCancelDlg";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "ProgressCancelDlg";
      this.Shown += new System.EventHandler( this.On_Shown_Set_Localization );
      this.ResumeLayout( false );
      this.PerformLayout();
    }
    #endregion Component Designer generated code
  }
}
