/*
 * Changes the subdivision (smooth) level of clay objects by one step up or down. Two hotkey
 * definitions bind Ctrl+Minus and Ctrl+Plus to HotkeyDecrease and HotkeyIncrease, and each of
 * these scripts this command with the matching option. HotkeyIcon and HotkeyTitle choose the icon
 * and the label from the hotkey GUID. RunCommand reads the chosen option and applies the step to
 * the selected clay objects, or to objects fetched from the document when none are selected. Each
 * object is replaced with a rebuilt copy, and its level stays within the configured range.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Clay4Rhino.App;
using static Clay4Rhino.App.Settings;
using Clay4Rhino.DocObjects;
using ClayKernel;
using Gumballs;
using HotKeysDefinition;
using LocalizationGlobal;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;

namespace Clay4Rhino.Commands
{
	[Guid("2b524251-f62c-4392-7bc6-e45dfb5bc532")]
	[
		HotKeysDefinition.HotKeysDefinition(
			guid: "ED764B00-BCD2-4046-8682-B270BB3CCD3D", mode: DefaultModes.ClayNoObjSel, category: UiCategory.ClayNewEditSubd,
			position: 14, commandType: typeof(ClaySmoothLevel), hotkeyMethod: "HotkeyDecrease",
			iconMethod: "HotkeyIcon", titleMethod: "HotkeyTitle", key: Keys.OemMinus,
			specialKey: Keys.Control),

		HotKeysDefinition.HotKeysDefinition(
			guid: "119DEB12-91F4-41D3-9228-2D1CF6BE7FDF", mode: DefaultModes.ClayNoObjSel, category: UiCategory.ClayNewEditSubd,
			position: 13, commandType: typeof(ClaySmoothLevel), hotkeyMethod: "HotkeyIncrease",
			iconMethod: "HotkeyIcon", titleMethod: "HotkeyTitle", key: Keys.Oemplus,
			specialKey: Keys.Control)
	]
	public sealed class ClaySmoothLevel : ClayBaseCommand<ClayBaseViewModel>
	{
		/// <summary>
		/// Must equal the GUID of the increase attribute written in upper case, because HotkeyIcon
		/// and HotkeyTitle compare it with guid.ToString().ToUpper().
		/// </summary>
		private const string HotKey1Guid = "119DEB12-91F4-41D3-9228-2D1CF6BE7FDF";

		private const string HotKey2Guid = "ED764B00-BCD2-4046-8682-B270BB3CCD3D";

		private static ClaySmoothLevel _instance;

		private int _indexDecrease;

		private int _indexIncrease;

		public ClaySmoothLevel()
		{
			_instance = this;
		}

		public static ClaySmoothLevel Instance
		{
			get { return _instance; }
		}

		public override string EnglishName => LocalizationGlobal.Localization.Common._ClaySubdivisionLevel;

		public override string LocalName => LocalizationGlobal.Localization.Localize._ClaySubdivisionLevel;


		// ********************
		public static void HotkeyDecrease()
		{
			// The leading dash runs the command-line form of the command, and the underscore makes
			// Rhino read the option by its English name, so the script works under any interface
			// language.
			RunScriptHelper.Run("-" + LocalizationGlobal.Localization.Common._ClaySubdivisionLevel + " _" + LocalizationGlobal.Localization.Common.sDecrease, true, "-" + LocalizationGlobal.Localization.Common._ClaySubdivisionLevel + " _" + LocalizationGlobal.Localization.Common.sDecrease);
		}

		public static Bitmap HotkeyIcon(Guid guid)
		{
			// Guid.ToString() yields lower-case hex, so upper-casing it is what lets the constants
			// match; any other GUID gets the generic subdivision icon.
			switch (guid.ToString().ToUpper())
			{
				case HotKey1Guid: return ImageResources.ICO_CLAYOO_EDITION_SUBDIVISION_LEVEL_INCREASE;
				case HotKey2Guid: return ImageResources.ICO_CLAYOO_EDITION_SUBDIVISION_LEVEL_DECREASE;
				default: return ImageResources.ICO_CLAYOO_EDITION_SUBDIVISION_LEVEL;
			}
		}

		public static void HotkeyIncrease()
		{
			RunScriptHelper.Run("-" + LocalizationGlobal.Localization.Common._ClaySubdivisionLevel + " _" + LocalizationGlobal.Localization.Common.sIncrease, true, "-" + LocalizationGlobal.Localization.Common._ClaySubdivisionLevel + " _" + LocalizationGlobal.Localization.Common.sIncrease);
		}

		public static string HotkeyTitle(Guid guid)
		{
			var title = LocalizationGlobal.Localization.Localize.cSubdivisionLevel;
			switch (guid.ToString().ToUpper())
			{
				case HotKey1Guid: return title + "-" + LocalizationGlobal.Localization.Localize.sIncrease;
				case HotKey2Guid: return title + "-" + LocalizationGlobal.Localization.Localize.sDecrease;
				default: return title;
			}
		}

		// ********************

		protected override void PopulateCommandLine()
		{
			// Command line options must be added in order they will appear
			_indexIncrease = _commandLine.AddOption(new LocalizeStringPair(LocalizationGlobal.Localization.Common.sIncrease, ToCommandLineName(LocalizationGlobal.Localization.Localize.sIncrease)));
			// The stored indices are compared with OptionIndex() in RunCommand to tell which
			// option the user picked.
			_indexDecrease = _commandLine.AddOption(new LocalizeStringPair(LocalizationGlobal.Localization.Common.sDecrease, ToCommandLineName(LocalizationGlobal.Localization.Localize.sDecrease)));
		}

		protected override Result RunCommand(RhinoDoc doc, RunMode mode)
		{
			// ******************************
			if (base.RunCommand(doc, mode) != Result.Success)
			{
				return Result.Failure;
			}

			// ******************************

			InitCommandLine(LocalizationGlobal.Localization.Localize.cSubdivisionLevel);

			PopulateCommandLine();

			// **********************
			var gsResult = _commandLine.Get();

			if (gsResult == GetResult.Cancel)
			{
				return Result.Cancel;
			}

			// **********************
			var level = 1;
			// level starts at +1, so a Get that ends without either option being chosen still
			// raises the level by one step.
			var currentIndex = _commandLine.OptionIndex();

			if (currentIndex == _indexIncrease)
			{
				level = 1;
			}
			else if (currentIndex == _indexDecrease)
			{
				level = -1;
			}
			// **********************

			var objs = DocumentTools.GetSelectedObjects<ClayObjectBase>();
			// With nothing selected, the step is applied to the objects that
			// DocumentTools.GetObjects returns instead.
			if (objs.Count == 0)
			{
				objs = DocumentTools.GetObjects<ClayObjectBase>(true, true);
			}

			foreach (var clayObject in objs)
			{
				var newLevel = clayObject.SmoothLevel + level;
				// Objects whose new level would leave the configured range are skipped and left
				// untouched; for example, an object already at MaxSmoothLevel gives MaxSmoothLevel
				// + 1 on increase and is skipped.
				if (newLevel < ClaySettings.MinSmoothLevel || newLevel > ClaySettings.MaxSmoothLevel)
				{
					continue;
				}

				// ********************
				var resClayObject = ClayMeshBuilder.DuplicateClayObject(clayObject, true);
				resClayObject.SetSmoothLevel(newLevel);

				resClayObject.RebuildMeshes(true);

				doc.Objects.Replace(new ObjRef(clayObject.Id), resClayObject);
				RhinoApp.WriteLine(string.Format(LocalizationGlobal.Localization.Localize.sThe_current_Subdivision_Level_of___is___, clayObject.Id.ToString(), resClayObject.SmoothLevel));
				// ********************
			}

			return Result.Success;
		}
	}
}
