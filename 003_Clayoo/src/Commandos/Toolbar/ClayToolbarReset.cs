/*
 * Rhino command that restores the plug-in's toolbar file from the copy shipped under
 * ApplicationPath. It acts only when EnvironmentChecks.DifferentToolbarIsSelected() returns false.
 * In that case it closes every open toolbar file whose name contains a looked-up text, then copies
 * the shipped file over the user's toolbar file and opens it. ResetToolbarFile can also be called
 * with rewrite false, which only opens the existing user file when there is one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Clayoo.Commandos.Options;
using LocalizationGlobal;
using Rhino;
using Rhino.Commands;
using ToolbarFile = Rhino.UI.ToolbarFile;


namespace Clayoo.Commandos.Toolbar
{
    [CommandStyle(Style.Transparent)]
    [Guid("2783a404-bb3d-4c2c-a77a-d0c98ad1b5b0")]
    public class ClayToolbarReset : Command
    {
        /// <summary>
        /// Public constructor
        /// </summary>
        public ClayToolbarReset()
        {
        }


        /// <summary>The command name as it appears on the Rhino command line.</summary>
        public override string EnglishName
        {
            get { return Localization.Common._ClayToolbarReset; }
        }

        public override string LocalName
        {
            get { return Localization.Localize._ClayResetToolbar; }
        }

        /// <summary>
        /// With rewrite false, an existing user toolbar file is opened as it is. Otherwise, or when
        /// that file is missing, the shipped file is copied over it and then opened.
        /// </summary>
        internal static void ResetToolbarFile(bool rewrite)
        {
            var origPath = Path.Combine(ClayooPlugIn.ThePlugIn.ApplicationPath, StringLookup.GetString(17923),
                StringLookup.GetString(667), StringLookup.GetString(682));

            // Without the shipped file nothing happens in either mode, not even opening an
            // existing user file.
            if (File.Exists(origPath))
            {
                if (!rewrite)
                {
                    if (File.Exists(ClayooPlugIn.ThePlugIn.ToolbarFile))
                    {
                        RhinoApp.ToolbarFiles.Open(ClayooPlugIn.ThePlugIn.ToolbarFile);
                        return;
                    }
                }
                // The true argument allows overwriting, so any user edits to the toolbar file are
                // replaced.
                File.Copy(origPath, ClayooPlugIn.ThePlugIn.ToolbarFile, true);
                RhinoApp.ToolbarFiles.Open(ClayooPlugIn.ThePlugIn.ToolbarFile);
            }
        }

        internal static void CloseClayToolbars()
        {
            // Matches are gathered first and closed afterwards, so RhinoApp.ToolbarFiles is not
            // changed while it is being enumerated.
            var toClose = new List<ToolbarFile>();
            foreach (var toolbarFile in RhinoApp.ToolbarFiles)
            {
                if (toolbarFile != null)
                    if (toolbarFile.Name.Contains(StringLookup.GetString(738)))
                        toClose.Add(toolbarFile);
            }
            foreach (var toolbarFile in toClose)
                toolbarFile.Close(false);
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (!EnvironmentChecks.DifferentToolbarIsSelected())
            {
                // The old toolbars are closed before the file under them is replaced and opened
                // again.
                CloseClayToolbars();
                ResetToolbarFile(true);
            }
            return Result.Success;
        }
    }
}
