namespace Clayoo.Commandos.Options
{
    /// <summary>
    /// What the sculpt renderer takes from the viewport for a draw. The scene writes the display mode
    /// flags, camera and matrix each frame; the renderer reads them under its own names.
    /// </summary>
    internal class RenderParameters
    {
        /// <summary>Blend of the brush overlay, raised while the radius and intensity are dragged.</summary>
        internal float IntensityBlend = 0.1f;

        internal bool dspShowMeshWires;

        /// <summary>The display mode shades surfaces.</summary>
        internal bool dspMaterial;

        /// <summary>The display mode is Ghosted, which shows surfaces see-through.</summary>
        internal bool dspFlat;

        internal float[] camLocation = new float[3];

        /// <summary>World to clip coordinates, column by column as OpenGL reads a matrix.</summary>
        internal float[] modelViewMatrix = new float[16];

        internal bool ShowWireframe => dspShowMeshWires;

        /// <summary>The shaded pass draws the mesh with the brush over it, so only shading modes get it.</summary>
        internal bool ShowBrushOverlay => dspMaterial;

        /// <summary>See-through surfaces need blending, with back faces culled.</summary>
        internal bool EnableBlending => dspFlat;

        internal float BrushIntensity => IntensityBlend;

        internal float[] MvpMatrix => modelViewMatrix;

        internal float[] CameraPosition => camLocation;
    }
}
