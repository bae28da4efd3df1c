/*
 * Fills the user folder from the original folder, rebuilds the user folder's directory tree
 * (folders only, no files) inside the custom folder, and then stores the version under the
 * UserFolderVersion key through Register.SaveOnCu. IsUpdateNeeded reads the same key back. It
 * reports no update only when the user folder exists and the stored version is at least the
 * current one. Copy errors are caught and dropped inside the recursive helpers, so CopyUserFolder
 * still reaches the version save after a partial copy.
 */
using System;
using System.IO;
using Clayoo;
using Clayoo.Commandos.UserFolder;
using IXVANOR;

namespace Clayoo.Commandos.Options
{
    internal class
        UserFolderCopier
    {
        /// <summary>
        /// The same key is written by CopyUserFolder and read by IsUpdateNeeded, so both must keep
        /// using this constant.
        /// </summary>
        private const string
            UserFolderVersionKey =@"UserFolderVersion";      //we use this key we register user folder ver

        internal static void CopyUserFolder
            (string originalFolder, string userFolder,
            string customFolder, bool keepCustomFolder,
            string version) {
            //User folder
            if (!Directory.Exists(userFolder))
                Directory.CreateDirectory(userFolder);

            var originalDir = new DirectoryInfo(originalFolder);
            var userDir = new DirectoryInfo(userFolder);

            // FileInfo.CopyTo is called without overwrite, so a file that already exists in the
            // user folder makes that call throw. The catch then drops the rest of that directory
            // level.
            CopyDirectory(originalDir, userDir);

            //Custom folder
            var customDir = new DirectoryInfo(customFolder);
            SyncCustomFolder(userDir, customDir, keepCustomFolder);

            // The version is saved only after both copy steps return, so an exception thrown
            // before this point leaves the old stored value and IsUpdateNeeded keeps returning
            // true.
            IXVANOR.Register.SaveOnCu(ClayooPlugIn.RegFolder, UserFolderVersionKey, version);
        }

        internal static bool IsUpdateNeeded (Version currentVersion) {
            //If userfolder doesnt exist then we need to create the userfolder
            if (!Directory.Exists(ClayooPlugIn.ThePlugIn.UserFolder))
                return true;

            var storedVersion = IXVANOR.Register.LoadOnCu(ClayooPlugIn.RegFolder, UserFolderVersionKey);       //ask if UserFolderVersion key was defined

            // A missing or empty stored value counts as never copied.
            if (string.IsNullOrEmpty(storedVersion))
                return true;

            // The stored string must parse as a Version, or this constructor throws. Example:
            // stored "1.2.0" against current 1.3.0 gives true, while equal versions give false.
            var storedUserFolderVersion = new Version(storedVersion);
            return currentVersion > storedUserFolderVersion;
        }

        private static void SyncCustomFolder
            (DirectoryInfo userFolder, DirectoryInfo customFolder, bool keepCustomFolder) {
            // When keepCustomFolder is false, the custom folder is deleted with everything in it
            // before it is rebuilt.
            if (!keepCustomFolder)
                if (customFolder.Exists)
                    customFolder.Delete(true);

            if (!customFolder.Exists) customFolder.Create();

            CopyDirectoryStructure(userFolder, customFolder);
        }

        private static void CopyDirectoryStructure
            (DirectoryInfo source, DirectoryInfo target) {
            try {
                foreach (var directoryInfo in source.GetDirectories())
                {
                    var subDir = Path.Combine(target.FullName,
                        directoryInfo.Name);

                    // An existing subfolder is reused rather than recreated, so files already in
                    // the custom tree survive. Only directories are added.
                    var targetSubDir = !Directory.Exists(subDir) ?
                        target.CreateSubdirectory(directoryInfo.Name) :
                        new DirectoryInfo(subDir);

                    CopyDirectoryStructure(directoryInfo, targetSubDir);
                }
            } catch (Exception e) {
            }
        }

        private static void CopyDirectory
            (DirectoryInfo source, DirectoryInfo target) {
            try {
                foreach (var directoryInfo in source.GetDirectories())
                    CopyDirectory(directoryInfo, target.CreateSubdirectory(directoryInfo.Name));

                foreach (var fileInfo in source.GetFiles())
                    fileInfo.CopyTo(Path.Combine(target.FullName, fileInfo.Name));
            } catch (Exception e) {
            }
        }
    }
}
