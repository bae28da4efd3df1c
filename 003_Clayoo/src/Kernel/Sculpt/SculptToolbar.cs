using System.Drawing;
using Clayoo.Commandos.Options;
using Rhino.Display;
using Toolbar;

namespace Clayoo.Kernel.Sculpt
{
    /// <summary>
    /// The viewport strip of the sculpt scene: the eight tools, then symmetry, the negative stroke
    /// and the remesh. Each highlight reads the plug-in's current scene.
    /// </summary>
    internal class SculptToolbar : ViewportToolbar
    {
        private static readonly OperationTypes[] Tools =
        {
            OperationTypes.Brush, OperationTypes.Crease, OperationTypes.Flatten, OperationTypes.Inflate,
            OperationTypes.Pinch, OperationTypes.Smooth, OperationTypes.Twist, OperationTypes.Drag
        };

        /// <summary>
        /// The tools sit on a 35 pitch from 0 to 245; the other group starts 40 after the last tool,
        /// and the last item starts 30 short of the width.
        /// </summary>
        public SculptToolbar() : base(new Size(385, 40))
        {
            for (int i = 0; i < Tools.Length; i++)
            {
                var tool = Tools[i];
                // The tool icons are the images named after the tools, as the panel's converter reads them.
                var icon = (Bitmap)ImageResources.ResourceManager.GetObject(tool.ToString(), ImageResources.Culture);
                Items.Add(new ToolbarActiveItem(new DisplayBitmap(icon), default(Rectangle),
                    new ToolbarItem.ExecuteDelegate(e => Scene.SetOperation(tool)), i * 35,
                    new ToolbarActiveItem.IsActive(() => Scene.CurrentOperation == tool)));
            }
            Items.Add(new ToolbarActiveItem(new DisplayBitmap(ImageResources.sculpting_icon_symmetry), default(Rectangle),
                new ToolbarItem.ExecuteDelegate(e => Scene.SetSymmetry(!Scene.GetSymmetry())), 285,
                new ToolbarActiveItem.IsActive(() => Scene.GetSymmetry())));
            Items.Add(new ToolbarActiveItem(new DisplayBitmap(ImageResources.sculpting_icon_negative_positive), default(Rectangle),
                new ToolbarItem.ExecuteDelegate(e => Scene.SetNegative(!Scene.GetNegative())), 320,
                new ToolbarActiveItem.IsActive(() => Scene.GetNegative())));
            Items.Add(new ToolbarActiveItem(new DisplayBitmap(ImageResources.sculpting_icon_remesh), default(Rectangle),
                new ToolbarItem.ExecuteDelegate(e => Scene.Remesh()), 355,
                new ToolbarActiveItem.IsActive(() => false)));
        }

        private static Scene Scene => ClayooPlugIn.ThePlugIn.SculptScene;
    }
}
