using Clay4Rhino.Commands;

namespace Clayoo.UI.Sculpt
{
    /// <summary>
    /// The sculpt panel's values, kept by the plug-in's sculpt scene: the brush radius in pixels and
    /// the intensity on a 0-100 scale.
    /// </summary>
    public class SculptViewModel : ClayBaseViewModel
    {
        public int Radius
        {
            get { return ClayooPlugIn.ThePlugIn.SculptScene.GetRadius(); }
            set
            {
                ClayooPlugIn.ThePlugIn.SculptScene.SetRadius(value);
                RaisePropertyChangedEvent(nameof(Radius));
            }
        }

        public int Intensity
        {
            get { return (int)ClayooPlugIn.ThePlugIn.SculptScene.GetIntensity(); }
            set
            {
                ClayooPlugIn.ThePlugIn.SculptScene.SetIntensity(value);
                RaisePropertyChangedEvent(nameof(Intensity));
            }
        }
    }
}
