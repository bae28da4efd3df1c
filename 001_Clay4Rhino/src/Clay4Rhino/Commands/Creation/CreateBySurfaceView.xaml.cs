using System.Windows.Controls;
using Clay4Rhino.UI;

namespace Clay4Rhino.Commands.Creation
{
    /// <summary>
    /// Interaction logic for CreateBySurfaceView.xaml
    /// </summary>
    public partial class CreateBySurfaceView : UserControl
    {
        /// <summary>
        /// Shared resources are added after InitializeComponent, and the view model passed in
        /// becomes the binding source.
        /// </summary>
        public CreateBySurfaceView(ClayBaseViewModel model)
        {
            InitializeComponent();
            ResourcesLoader.AddResources(this);
            DataContext = model;
        }
    }

    /// <summary>
    /// Previews the surfaces in Parameters.Breps as a single clay object, which is rebuilt on each
    /// Compute.
    /// </summary>
    public sealed class CreateBySurfaceViewModel : ClayBaseViewModel
    {
        internal ClayKernel.Parameters.CreateBySurfaceParameters Parameters;

        public CreateBySurfaceViewModel(ref ClayKernel.Parameters.CreateBySurfaceParameters parameters)
        {
            Parameters = parameters;
            EnableDisplay(true);
            PropertyChanged += PropertyChangedBase;
            // Builds the first preview straight away, before any setting has changed.
            Compute();
        }

        public int DivX
        {
            get => Parameters.DivisionsX;
            set
            {
                Parameters.DivisionsX = value;
                RaisePropertyChangedEvent("DivX");
            }
        }

        public int DivY
        {
            get => Parameters.DivisionsY;
            set
            {
                Parameters.DivisionsY = value;
                RaisePropertyChangedEvent("DivY");
            }
        }

        public bool DeleteInput
        {
            get => Parameters.DeleteInput;
            set
            {
                Parameters.DeleteInput = value;
                RaisePropertyChangedEvent("DeleteInput");
            }
        }

        protected override void Compute()
        {
            var meshes = new System.Collections.Generic.List<Rhino.Geometry.Mesh>();
            // A surface that fails to convert is skipped, and the rest are still combined.
            foreach (var surface in Parameters.Breps)
                if (global::Gumballs.PointConverter.ConvertSurfaceToMesh(surface, Parameters.DivisionsX, Parameters.DivisionsY, out var m)) meshes.Add(m);
            var bigM = new Rhino.Geometry.Mesh();
            foreach (var m in meshes)
            {
                    if (!m.IsValid) continue;
                    // A closed mesh with inward orientation (-1) is flipped, so every closed piece
                    // faces outward before the pieces are appended together.
                    if (m.IsClosed) if (m.SolidOrientation() == -1) m.Flip(true, true, true);
                    bigM.Append(m);
            }
            // When the combined mesh is invalid, the error is printed and the previous clay object
            // is kept.
            if (bigM.IsValid)
            {
                var clay = new ClayKernel.Geometry.Clay(bigM);
                // ClayObjects holds at most one entry: the first Compute adds it and later ones
                // replace slot 0.
                if (ClayObjects.Count == 0)
                    ClayObjects.Add(global::Gumballs.ClayMeshBuilder.CreateClayObject(clay, global::Gumballs.SelectionCallback.Instance.DominantVisualization, App.Settings.ClaySettings.SmoothLevel, null));
                else
                    ClayObjects[0] = global::Gumballs.ClayMeshBuilder.CreateClayObject(clay, global::Gumballs.SelectionCallback.Instance.DominantVisualization, App.Settings.ClaySettings.SmoothLevel, null);
            }
            else Rhino.RhinoApp.WriteLine(LocalizationGlobal.Localization.Localize._ClayConvertSurface + " -" +
                                LocalizationGlobal.Localization.Localize.sError_converting);
        }
    }
}
