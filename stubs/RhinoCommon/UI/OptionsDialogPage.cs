// Stand-in for RhinoCommon (Rhino's SDK, not served): pages that a plug-in adds to the host's Options
// dialog. The host shows no dialog here; it calls these when a user would.
using System;
using System.Collections.Generic;

namespace Rhino.UI
{
  public abstract class OptionsDialogPage
  {
    protected OptionsDialogPage(string englishPageTitle) { EnglishPageTitle = englishPageTitle; }
    public string EnglishPageTitle { get; }
    /// <summary>The pages shown under this one.</summary>
    public List<OptionsDialogPage> Children { get; } = new List<OptionsDialogPage>();
    public virtual object PageControl => null;
    public virtual bool ShowDefaultsButton => false;
    public virtual bool OnActivate(bool active) => true;
    public virtual bool OnApply() => true;
    public virtual void OnCancel() { }
    public virtual void OnDefaults() { }
    public virtual void OnHelp() { }
    public virtual void OnCreateParent(IntPtr hwndParent) { }
    public virtual void OnSizeParent(int width, int height) { }
  }
}
