/*
 * Lets the user switch Clay hotkeys off for a while with a single key. The attribute maps the pipe
 * key, with no modifier, to Hotkey, which scripts this command. RunCommand then stops key capture
 * on the hotkey hook held by SelectionCallback and sets its TemporarilyDisableHotkeys flag. The
 * icon and the title do not depend on the GUID passed in.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Clay4Rhino.App;
using Gumballs;
using HotKeysDefinition;
using LocalizationGlobal;
using Rhino;
using Rhino.Commands;

namespace Clay4Rhino.Commands
{
	[Guid("cb5a9972-e62d-2295-1ad3-e6ef16a4b432")]
	[
		HotKeysDefinition.HotKeysDefinition(
			guid: "6E4A3D8A-4FB3-4288-A252-9554DA6DB0B6", mode: DefaultModes.ClayCatchSelectHide,
			category: UiCategory.ClayNewEditSubd, position: 11,
			commandType: typeof(ClayTemporarilyDisableHotkeys), hotkeyMethod: "Hotkey",
			iconMethod: "HotkeyIcon", titleMethod: "HotkeyTitle", key: Keys.OemPipe,
			specialKey: Keys.None)
	]
	public sealed class ClayTemporarilyDisableHotkeys : ClayBaseCommand<ClayBaseViewModel>
	{
		private static ClayTemporarilyDisableHotkeys _instance;

		public ClayTemporarilyDisableHotkeys()
		{
			_instance = this;
		}

		public static ClayTemporarilyDisableHotkeys Instance
		{
			get { return _instance; }
		}

		public override string EnglishName => LocalizationGlobal.Localization.Common._ClayTemporarilyDisableHotkeys;

		public override string LocalName => LocalizationGlobal.Localization.Localize._ClayTemporarilyDisableHotkeys;

		public static void Hotkey()
		{
			// Runs the command-line form of the command with no options.
			RunScriptHelper.Run("-" + LocalizationGlobal.Localization.Common._ClayTemporarilyDisableHotkeys, false, "");
		}

		public static string HotkeyTitle(System.Guid guid)
		{
			return LocalizationGlobal.Localization.Localize.cTemporarilyDisableHotkeys;
		}

		public static Bitmap HotkeyIcon(System.Guid guid)
		{
			return ImageResources.ICO_CLAYOO_VIEWPORT_HOTKEYS_TEMPORARILY_DISABLE;
		}

		protected override Result RunCommand(RhinoDoc doc, RunMode mode)
		{
			// ************************************************************New
			if (base.RunCommand(doc, mode) != Result.Success)
			{
				return Result.Failure;
			}

			// ************************************************************New
			if (!SelectionCallback.Instance.Hotkeys.IsHooking)
			{
				// Fails without changing anything when the hotkey hook is not currently active,
				// since there is then no capture to turn off.
				return Result.Failure;
			}

			SelectionCallback.Instance.Hotkeys.DisableCapture();

			SelectionCallback.Instance.Hotkeys.TemporarilyDisableHotkeys = true;
			return Result.Success;
		}
	}
}
