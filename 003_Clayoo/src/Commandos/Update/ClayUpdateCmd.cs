/*
 * Rhino command that checks for plug-in updates on a BackgroundWorker, so the command returns
 * Success at once. The DoWork handler builds a request from the product info, a channel chosen by
 * the ReleaseCandidate setting and Rhino's major version, then blocks on the updater call. The
 * completion handler shows an alert with the product and URL when a newer version is reported. In
 * every other case, errors included, it prints the no-updates line.
 */
using System.ComponentModel;
using Clay4Rhino.App;
using static Clay4Rhino.App.Settings;
using Clayoo.Commandos.Options;
using LocalizationGlobal;
using Rhino;
using Rhino.Commands;
using IXVANOR.NetUtils.Api;
using IXVANOR.UI;
using IXVANOR.Updater;

namespace Clayoo.Commandos.Update
{
    public class ClayUpdateCmd : Command
    {
        /// <summary>
        /// Passed to IxvanorUpdater.CheckUpdates with every request.
        /// </summary>
        public const int UPDATE_VERSION = 4;
        private static ClayUpdateCmd _instance;
        private bool _initBackground;

        /// <summary>
        /// This initial worker is replaced in RunCommand before it is ever started.
        /// </summary>
        private BackgroundWorker _worker = new BackgroundWorker();

        public ClayUpdateCmd()
        {
            _instance = this;
        }

        public static ClayUpdateCmd Instance
        {
            get { return _instance; }
        }

        public override string EnglishName
        {
            get { return Localization.Common._ClayUpdate; }
        }

        public override string LocalName
        {
            get { return Localization.Localize._ClayUpdate; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Nothing in this class sets _initBackground, so each run builds a new worker with
            // both handlers. This also avoids RunWorkerAsync throwing while an earlier worker is
            // still busy.
            if (!_initBackground)
            {
                _worker = new BackgroundWorker();
                _worker.DoWork += worker_DoWork;
                _worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            }
            _worker.RunWorkerAsync();
            return Result.Success;
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            var product = ClayooPlugIn.ThePlugIn.ProductInfo;
            string channel;
            if (!ClaySettings.ReleaseCandidate)
            {
                channel = "clayoo-rhino5-production";
            }
            else
            {
                channel = "clayoo-rhino5-pre-production";
            }

            var request = new DataUpdaterRequest(product, channel, RhinoApp.Version.Major);
            // Result blocks the worker thread until the check completes. An exception here reaches
            // the completion handler as e.Error.
            e.Result = IxvanorUpdater.CheckUpdates(UPDATE_VERSION, request).Result;
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A failed check is reported with the same message as having no updates.
            if (e.Error != null)
            {
                RhinoApp.WriteLine(Localization.Localize.sThere_are_no_updates_available);
                return;
            }
            var result = (ResponseParser<DataUpdaterResponse>) e.Result;
            // The alert appears only when the response's Result equals the looked-up text and the
            // data flags a new version.
            if (result.Result == StringLookup.GetString(473))
            {
                if (result.Data.NewVersionAvailable)
                {
                    var alert = new AlertCustom(result.Data.Product, ImageResources.Clayoo_Logo, result.Data.Url);
                    alert.Show(RhinoApp.MainApplicationWindow);
                    return;
                }
            }
            RhinoApp.WriteLine(Localization.Localize.sThere_are_no_updates_available);
        }
    }
}
