/*
 * Copies files from a legacy folder under the roaming application-data directory into the
 * plug-in's custom user folder, handling three named subfolders in turn. MigrateLegacyFiles works
 * out the legacy, original and custom folder paths and calls CopyMissingFiles once per subfolder.
 * A legacy file is copied only when no file of the same name is in the matching subfolder of the
 * original user folder and none is already in the custom folder, so existing files are never
 * overwritten.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Clayoo;
using IXVANOR;

namespace Clayoo.Commandos.Options
{
    internal class
        LegacyFileMigrator
    { //We copy available files in clay user folder to clayoo user folder
        internal static void MigrateLegacyFiles () {
            var legacyFolder = Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
                StringLookup.GetString(17780));

            // With no legacy folder there is nothing to migrate, so none of the three subfolders
            // is visited.
            if (!Directory.Exists(legacyFolder))
                return;

            // Both targets use the same looked-up child folder, so the original and custom trees
            // are compared at the same relative place.
            var clOriginalFolder = Path.Combine(Clayoo.ClayooPlugIn.ThePlugIn.UserFolder, StringLookup.GetString(1891));
            var clCustomFolder = Path.Combine(Clayoo.ClayooPlugIn.ThePlugIn.CustomUserFolder, StringLookup.GetString(1891));

            CopyMissingFiles(legacyFolder, clOriginalFolder, clCustomFolder,
                StringLookup.GetString(17841));
            CopyMissingFiles(legacyFolder, clOriginalFolder, clCustomFolder, StringLookup.GetString(17854));
            CopyMissingFiles(legacyFolder, clOriginalFolder, clCustomFolder,
                StringLookup.GetString(17871));
        }

        private static void CopyMissingFiles (string sourceFolder, string originalFolder, string customFolder,
            string subFolder)
        {
            var legacySubfolder = Path.Combine(sourceFolder, subFolder);
            var originalSubfolder = Path.Combine(originalFolder, subFolder);

            // Both the original and the legacy subfolder must exist; if either is missing, that
            // subfolder is skipped.
            if (!Directory.Exists(originalSubfolder) || !Directory.Exists(legacySubfolder))
                return;

            var originalFiles = System.Linq.Enumerable.ToList<string>(Directory.GetFiles(originalSubfolder));
            var legacyFiles = System.Linq.Enumerable.ToList<string>(Directory.GetFiles(legacySubfolder));

            // Both lists are built in the order of their source arrays.
            var originalNames = new List<string>(originalFiles.Count);
            foreach (var originalFile in originalFiles) originalNames.Add(Path.GetFileName(originalFile));
            var legacyNames = new List<string>(legacyFiles.Count);
            foreach (var legacyFile in legacyFiles) legacyNames.Add(Path.GetFileName(legacyFile));

            // Index i is valid for legacyFiles because legacyNames was built from legacyFiles in the
            // same order.
            for (var i = 0; i < legacyNames.Count; i++) {
                var name = legacyNames[i];
                // List.Contains on strings compares ordinally and case-sensitively. Example:
                // legacy holds a.txt and b.txt and the original holds a.txt, so only b.txt is a
                // candidate for copying.
                if (!originalNames.Contains(name)) {
                    var target = Path.Combine(customFolder, subFolder, name);
                    // File.Copy is called without overwrite, and this check keeps any file already
                    // in the custom folder as it is.
                    if (!File.Exists(target))
                        File.Copy(legacyFiles[i], target);
                }
            }
        }
    }
}
