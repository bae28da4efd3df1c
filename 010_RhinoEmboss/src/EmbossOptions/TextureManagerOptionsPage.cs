/*
 * Shows the shared texture library inside a Rhino options dialog page titled "Texture Library".
 * The list is reloaded from the library each time the page's activation changes. When the parent
 * is resized, the control is sized to fill it.
 */
using System;
using Rhino.UI;

namespace EmbossOptions
{
  class TextureManagerOptionsPage : OptionsDialogPage
  {
    private readonly RhinoEmboss.Commands.Emboss.Selectors.TextureManagerControl textureManagerControl = new RhinoEmboss.Commands.Emboss.Selectors.TextureManagerControl();

    public TextureManagerOptionsPage() : base("Texture Library") { }

    public override object PageControl
    {
      get { return textureManagerControl; }
    }

    public override bool ShowDefaultsButton
    {
      get { return true; }
    }

    public override bool OnActivate(bool active)
    {
      // This runs whether the page is being activated or deactivated, so library changes made
      // elsewhere show up the next time the page opens.
      textureManagerControl.RefreshTextures();
      return base.OnActivate(active);
    }

    public override void OnCreateParent(IntPtr hwndParent) { }

    public override void OnSizeParent(int cx, int cy)
    {
      textureManagerControl.Height = cy;
      textureManagerControl.Width = cx;
    }
  }
}
