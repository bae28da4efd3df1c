namespace Clay4Rhino.DocObjects.Custom
{
    /// <summary>The plug-in's fixed command-line texts, the same in every language.</summary>
    internal static class Common
    {
        /// <summary>Put before a command's English name, it runs the command scripted.</summary>
        internal const string CLAYOO_IN_RHINO = "_-";

        internal const string SMOOTH = "Smooth";

        internal const string AUTO_ADJUST = "AutoAdjust";
    }
}
