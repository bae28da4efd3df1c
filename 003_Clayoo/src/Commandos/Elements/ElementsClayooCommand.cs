/*
 * Hidden Rhino command that does nothing when licensing is processed in the background or the
 * subdivision check reports preview. Otherwise it picks one of three actions. If the app is not
 * installed, it downloads and runs an installer while a progress dialog is shown. If the app is
 * installed but the network client is not connected, it launches the app. If the client is
 * connected, it asks it to open the project. The command always returns success.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Clayoo.Commandos.Options;
using Clayoo.Properties;
using Rhino;
using Rhino.Commands;
using IXVANOR.GemvisionApp;
using IXVANOR.NetUtils;
using IXVANOR.UI;
using HttpRequest = IXVANOR.NetUtils.HttpRequest;
using MessageBox = System.Windows.Forms.MessageBox;

namespace Clayoo.Commandos.Elements
{
	[System.Runtime.InteropServices.Guid("1712a4a5-80b8-4c5e-979a-de2910c95de2")]
	[CommandStyle(Rhino.Commands.Style.Hidden)]
	public sealed class ElementsClayooCommand : Command
	{
		private static ElementsClayooCommand s_instance;

		public ElementsClayooCommand()
		{
			// Each construction overwrites the static field, so Instance returns the most recently
			// created command.
			s_instance = this;
		}

		public static ElementsClayooCommand Instance => s_instance;

		public override string EnglishName => "ElementsClayoo";
		public override string LocalName => EnglishName;

		protected override Result RunCommand(RhinoDoc doc, RunMode mode)
		{
			if (!ClayooPlugIn.ThePlugIn.Licensing.ProcessedInBack)
			{
				if (!LicenseChecks.SubdivisionChecks.IsPreview())
				{
					string elementsPath;
					if (!GemvisionAppUtils.IsInstalled(out elementsPath))
					{
						Progress<long> progress = new Progress<long>();
						// The download reports through this progress object, and the same object
						// is passed to the Downloading dialog so the dialog can follow it.
						Task task = HttpRequest.DownloadAndExecute(StringLookup.GetString(19126), progress);

						DialogResult result = DialogHelper.ShowDialog(new Downloading(progress));
					}
					else if (!ClayooPlugIn.ThePlugIn.NetworkClient.IsConnected())
					{
						// Launching the app here covers the installed-but-disconnected case; a
						// connected client is reused instead.
						GemvisionAppUtils.LaunchApp(@"local");
					}
					else
					{
						ClayooPlugIn.ThePlugIn.NetworkClient.OpenClayooProject();
					}
				}
			}

			return Result.Success;
		}
	}
}
