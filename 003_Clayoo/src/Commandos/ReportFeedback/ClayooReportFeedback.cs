/*
 * Defines the Rhino command that opens the feedback report dialog. Each run builds a new WPF
 * window that has the plug-in icon and holds a ReportWindow bound to a fresh ReportViewModel. The
 * window is stored in the internal static FeedbackWindow and shown modally.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Clayoo.Commandos.Options;
using LocalizationGlobal.Localization;
using Rhino;
using Rhino.Commands;

namespace Clayoo.Commandos.ReportFeedback
{
    [Guid("398B9CD9-A650-4449-A5AF-EED8182D5147")]
    public sealed class ClayooReportFeedback : Command
    {
        internal static Window FeedbackWindow;

        private const int NormalHeight = 396;
        private const int NormalWidth = 560;

        /// <summary>
        /// Set by the constructor to the latest instance, and null until Rhino constructs the
        /// command.
        /// </summary>
        static ClayooReportFeedback theCommand;

        public ClayooReportFeedback()
        {   
            theCommand = this;
        }
        public static ClayooReportFeedback TheCommand
        {
            get { return theCommand; }
        }

        /// <summary>
        /// The command name as it appears on the Rhino command line.
        /// </summary>
        public override string EnglishName
        {
            get { return Common._ClayReportFeedback; }
        }
        public override string LocalName
        {
            get { return Localize._ClayReportFeedback; }
        }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            FeedbackWindow = new Window();

            // Converts the icon handle into a WPF BitmapSource at its native size, because
            // Window.Icon takes an ImageSource.
            FeedbackWindow.Icon =
                Imaging.CreateBitmapSourceFromHIcon(
                    ImageResources.clayoo2_icon.Handle, Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());

            ReportViewModel reportViewModel = new ReportViewModel();
            FeedbackWindow.Content =new ReportWindow(reportViewModel);
            // Minimum and initial sizes are equal, so the window opens at 560 by 396 and can be
            // enlarged but not shrunk.
            FeedbackWindow.MinHeight = NormalHeight;
            FeedbackWindow.MinWidth = NormalWidth;
            FeedbackWindow.Height = NormalHeight;
            FeedbackWindow.Width = NormalWidth;
           
         
            FeedbackWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            FeedbackWindow.Activate();
            // ShowDialog blocks until the window closes, so Success is returned afterwards however
            // the window was closed.
            FeedbackWindow.ShowDialog();

            return Result.Success;
        }

    }
}
