/*
 * Hidden, transparent Rhino command that batch-converts .3dm files in a chosen folder. It opens
 * each file in turn with scripted commands, runs a macro that joins the surfaces and converts them
 * to a mesh and then to clay, and saves the result under the same file name in a "Clay" subfolder.
 * The constructor stores the instance for the static Instance accessor.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Clay4Rhino.App;
using LocalizationGlobal.Localization;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input.Custom;

namespace Clay4Rhino.Commands.Creation.TSplineTools
{
    [CommandStyle(Style.Hidden | Style.Transparent)]
    [System.Runtime.InteropServices.Guid("fae79969-e959-4e91-b182-f2599c56246b")]
    public sealed class ClayBatchConvertFromTsplines : Command
    {
        static ClayBatchConvertFromTsplines _instance;

        public ClayBatchConvertFromTsplines()
        {
            _instance = this;
        }

        public static ClayBatchConvertFromTsplines Instance => _instance;

        public override string EnglishName => "ClayBatchConvertFromTsplines";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            string path;
            // Scripted runs get an empty path, which Directory.Exists rejects, so in scripted mode
            // no files are processed.
            if (mode == RunMode.Scripted) path = "";
            else
            {
                var folderDialog = new FolderBrowserDialog();
                if (folderDialog.ShowDialog() != DialogResult.OK) return Result.Failure;
                path = folderDialog.SelectedPath;
            }

            if (Directory.Exists(path))
            {
                // The extension check is an exact, case-sensitive match, so a file ending in
                // ".3DM" is skipped.
                var filePaths = Directory.GetFiles(path).ToList().Where(f => Path.GetExtension(f) == ".3dm");

                if (filePaths.Count() > 0)
                {
                    var newDir = Path.Combine(path, "Clay");
                    // CreateDirectory does nothing if the folder already exists, so files from an
                    // earlier run can be overwritten.
                    Directory.CreateDirectory(newDir);
                    foreach (var file in filePaths)
                    {
                        RunScriptHelper.Run("-_Open \"" + file + "\" _Enter", true);
                        RunScriptHelper.Run("-_Nurbssurface _EnterJoinedSrfs _Current _Enter _EnterConvertToTsplineMesh _Enter _Delete _Enter" + Common._ClayConvertTSpline,
                            false);
                        doc.Modified = false;
                        RunScriptHelper.Run("-_Save \"" + Path.Combine(newDir, Path.GetFileName(file)) + "\" _Enter", false);
                    }
                }
            }

            // The command returns Failure on every path, including after files have been
            // converted.
            return Result.Failure;
        }
    }
}
