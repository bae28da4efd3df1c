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
        /// <summary>
        /// Copies files from an older product's folder under ApplicationData into the custom user
        /// folder. Nothing happens when that folder is absent.
        /// </summary>
        internal static void MigrateLegacyFiles () {
            var sc = Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
                StringLookup.GetString(17780));

            if (!Directory.Exists(sc))
                return;

            var clOriginalFolder = Path.Combine(Clayoo.ClayooPlugIn.ThePlugIn.UserFolder, StringLookup.GetString(1891));
            var clCustomFolder = Path.Combine(Clayoo.ClayooPlugIn.ThePlugIn.CustomUserFolder, StringLookup.GetString(1891));

            CopyMissingFiles(sc, clOriginalFolder, clCustomFolder,
                StringLookup.GetString(17841));
            CopyMissingFiles(sc, clOriginalFolder, clCustomFolder, StringLookup.GetString(17854));
            CopyMissingFiles(sc, clOriginalFolder, clCustomFolder,
                StringLookup.GetString(17871));
        }

        /// <summary>
        /// A source file is copied only when its name is missing from the original user subfolder
        /// and also missing from the custom subfolder. Existing files are never overwritten.
        /// </summary>
        private static void CopyMissingFiles (string sourceFolder, string originalFolder, string customFolder,
            string subFolder)
        {
            var scFolderTyped = Path.Combine(sourceFolder, subFolder);
            var destFodlderTyped = Path.Combine(originalFolder, subFolder);

            // If either the source subfolder or the matching original subfolder is missing, the
            // subfolder is skipped.
            if (!Directory.Exists(destFodlderTyped) || !Directory.Exists(scFolderTyped))
                return;

            var orFiles = System.Linq.Enumerable.ToList<string>(Directory.GetFiles(destFodlderTyped));
            var clFiles = System.Linq.Enumerable.ToList<string>(Directory.GetFiles(scFolderTyped));

            // Despite the names, clFileNames holds destination names and orFileNames holds source
            // names. Both lists are built in the order of their source arrays.
            var clFileNames = new List<string>(orFiles.Count);
            foreach (var orFile in orFiles) clFileNames.Add(Path.GetFileName(orFile));
            var orFileNames = new List<string>(clFiles.Count);
            foreach (var clFile in clFiles) orFileNames.Add(Path.GetFileName(clFile));

            // Index i is valid for clFiles because orFileNames was built from clFiles in the same
            // order.
            for (var i = 0; i < orFileNames.Count; i++) {
                var name = orFileNames[i];
                if (!clFileNames.Contains(name)) {
                    // File.Copy does not create directories, so this custom subfolder must already
                    // exist.
                    var newFi = Path.Combine(customFolder, subFolder, name);
                    if (!File.Exists(newFi))
                        File.Copy(clFiles[i], newFi);
                }
            }
        }
    }
}
