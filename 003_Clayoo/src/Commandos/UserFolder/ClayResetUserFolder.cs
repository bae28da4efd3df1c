/*
 * Rhino command that deletes the plug-in's user folder and rebuilds it from the original folder
 * through UserFolderCopier, storing the plug-in's current version. It passes keepCustomFolder
 * true, so files in the custom folder stay and only missing directories are added there.
 */
using System.IO;
using System.Runtime.InteropServices;
using Clay4Rhino.App;
using Clay4Rhino.UI.RhinoPanels;
using Clayoo.Commandos.Options;
using LocalizationGlobal;
using Rhino;
using Rhino.Commands;

namespace Clayoo.Commandos.UserFolder
{
    [Guid("6c62196c-fa0c-43bb-8b04-6812b1f4d876")]
    public class ClayResetUserFolder : Command
    {
        private static ClayResetUserFolder _instance;

        public ClayResetUserFolder()
        {
            _instance = this;
        }

        public static ClayResetUserFolder Instance
        {
            get { return _instance; }
        }

        public override string EnglishName
        {
            get { return Localization.Common._ClayResetUserFolder; }
        }

        public override string LocalName
        {
            get { return Localization.Localize._ClayResetUserFolder; }
        }

        internal static void ResetUserFolder(string version)
        {
            // The folder is deleted first because CopyDirectory does not overwrite files, and
            // stale files would otherwise stop the copy.
            if (Directory.Exists(ClayooPlugIn.ThePlugIn.UserFolder))
                Directory.Delete(ClayooPlugIn.ThePlugIn.UserFolder, true);

            UserFolderCopier.CopyUserFolder(ClayooPlugIn.ThePlugIn.OriginalUserFolder, ClayooPlugIn.ThePlugIn.UserFolder, ClayooPlugIn.ThePlugIn.CustomUserFolder, true, version);
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            ResetUserFolder(ClayooPlugIn.ThePlugIn.Version);
            return Result.Success;
        }
    }
}
