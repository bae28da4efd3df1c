namespace Clay4Rhino.UI.CustomUserControls
{
    /// <summary>
    /// The guide-curve buttons shared by the panels that follow a curve: pick the curve and flip its
    /// direction, bound to the SelCurve and FlipCurve commands of the panel's view model.
    /// </summary>
    public partial class ByCurveView
    {
        public ByCurveView()
        {
            InitializeComponent();
            ResourcesLoader.AddResources(this);
        }
    }
}
