/*
 * Implements a Rhino command that turns selected Clay objects into NURBS breps. After the base
 * command succeeds, the user picks Clay objects. Whether to delete the originals is asked in a
 * message box in interactive mode, or through a command-line toggle otherwise. Each object's Clay
 * primitive is collected and its faces are counted to size a progress meter. Every Clay is then
 * converted by a BezierBrepJoiner whose builder's Progress event advances the meter. Last, the
 * originals are optionally deleted, the breps are added to the document, the meter is hidden and
 * the command disposes itself.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Clay4Rhino.App;
using Clay4Rhino.DocObjects;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using ClayKernel.Geometry;
using Gumballs;
using StatusBar = Rhino.UI.StatusBar;
using Settings = Clay4Rhino.App.Settings;

namespace Clay4Rhino.Commands.Creation
{
	/// <summary>
	/// From CLAY to NURBS
	/// </summary>
	[System.Runtime.InteropServices.Guid("3BB2A2B7-E034-4539-AF61-2767137DC539")]
    [HotKeysDefinition.HotKeysDefinition("C007A4D7-F64F-4490-8D33-B85270E9E5D1", HotKeysDefinition.DefaultModes.None,
        HotKeysDefinition.UiCategory.Clay, 16, typeof(ClayToNurbsCmd), "Hotkey", "HotkeyIcon", "HotkeyTitle",
        Keys.None, Keys.None)]
	public sealed class ClayToNurbsCmd : ClayBaseCommand<ClayBaseViewModel>
	{
		/// <summary>
		/// Set by the constructor, so Instance returns the most recently constructed command.
		/// </summary>
		private static ClayToNurbsCmd _instance;

		public ClayToNurbsCmd()
		{
			_instance = this;
		}

		/// <summary>The only instance of this command.</summary>
		public static ClayToNurbsCmd Instance => _instance;

		///<returns>The command name as it appears on the Rhino command line.</returns>
		public override string EnglishName => LocalizationGlobal.Localization.Common._ClayToNurbs;

	    public override string LocalName => LocalizationGlobal.Localization.Localize._ClayToNurbs;

	    public override bool MandatoryEdit => true;

	    private readonly bool _keepOriginal = true;

		// ReSharper disable once UnusedMember.Local
		public static void Hotkey()
		{
			// Runs the command through the script helper, prefixing its English name with a string
			// from the string table.
			RunScriptHelper.Run(StringTable.GetString(9510) + LocalizationGlobal.Localization.Common._ClayToNurbs, true, "");
		}

		/// <remarks>Do not remove parameter. HotKeys seeks method with guid as parameter</remarks>
        // ReSharper disable once UnusedParameter.Local
		public static Bitmap HotkeyIcon(Guid guid)
		{
			return ImageResources.ICO_CLAYOO_CREATE_TO_NURBS;
		}

		/// <remarks>Do not remove parameter. HotKeys seeks method with guid as parameter</remarks>
        // ReSharper disable once UnusedParameter.Local
		public static string HotkeyTitle(Guid guid)
		{
			return LocalizationGlobal.Localization.Localize.cToNurbs;
		}

		/// <summary>
		/// RunCommand converts the selected Clay objects and adds the resulting Nurbs breps.
		/// </summary>
		/// <returns>Result can be Cancel, Failure, Nothing, Success</returns>
		protected override Result RunCommand(RhinoDoc doc, RunMode mode)
		{
			bool deleteOriginal;

			// Any non-Success result from the base command is reported as Failure, before the user
			// is asked to select anything.
			if (base.RunCommand(doc, mode) != Result.Success) return Result.Failure;

			// The filter admits only objects that DocumentTools.IsClayObject accepts, and an empty
			// selection is not accepted.
			var res = RhinoGet.GetMultipleObjects(
			    LocalizationGlobal.Localization.Localize.sSelect_the_Clayoo_surfaces_to_convert_to_Nurbs, false,
			    new GetObjectGeometryFilter(DocumentTools.IsClayObject), out var objrefs);

			if (res != Result.Success)
			{
				// On cancel or any other non-Success result, the command disposes itself and
				// passes that result back unchanged.
				Dispose();
				return res;
			}

			if (mode == RunMode.Interactive)
			{
				// Answering Yes means the originals will be deleted.
				deleteOriginal = Dialogs.ShowMessageBox(LocalizationGlobal.Localization.Localize.sDo_you_want_to_DELETE_original_,
				                                 LocalizationGlobal.Localization.Localize.sClayoo, MessageBoxButtons.YesNo, MessageBoxIcon.Question) ==
				                 DialogResult.Yes;
			}
			else
			{
				using (_commandLine = new GetOption())
				{
					_commandLine.SetCommandPrompt(LocalName);
					OptionToggle keep =
							new OptionToggle(_keepOriginal,
							                 new LocalizeStringPair(LocalizationGlobal.Localization.Localize.sFalse, LocalizationGlobal.Localization.Localize.sFalse),
							                 new LocalizeStringPair(LocalizationGlobal.Localization.Localize.sOn, LocalizationGlobal.Localization.Localize.sOn));

					_commandLine.AddOptionToggle(new LocalizeStringPair(ToCommandLineName(LocalizationGlobal.Localization.Common.sKeep_Original),
					                                                    ToCommandLineName(LocalizationGlobal.Localization.Localize.sKeep_Original)), ref keep);

					_commandLine.Get();

					// The toggle holds "keep", so delete is its negation. With the default from
					// _keepOriginal, the originals stay unless the user flips the toggle.
					deleteOriginal = !keep.CurrentValue;
				}
			}

			//проверенный набор обхектов из Clay, с которого считаем поверхности
			var count = objrefs.Length;
			// clays runs in parallel with objrefs. An entry is null when the reference is null or
			// its object is not a ClayObjectBase. totCount sums the face counts, e.g. 6 and 10
			// faces give 16.
			var clays = new Clay[count];
			var totCount = 0;
			for (var i = 0; i < count; i++)
			{
				var objr = objrefs[i];

				clays[i] = (objr?.Object() as ClayObjectBase)?.PrimitiveClay;
				if (clays[i] != null) totCount += clays[i].Faces.Length;
			}

			// The meter runs from 0 to totCount. Each Progress event adds one step, because the
			// update is relative rather than absolute.
			var meterApperance = StatusBar.ShowProgressMeter(0, totCount, LocalName, true, true);

			var cancellationSource = new CancellationTokenSource();

			EventHandler h = (s, e) => { StatusBar.UpdateProgressMeter(1, false); };

            BezierBrepConversion.BezierBrepBuilder.Progress += h;

			// breps[i] receives the conversion of clays[i], keeping all three arrays
			// index-aligned.
			var breps = new Brep[count];

            var task = new Task(()=> 
            {
				for (var i = 0; i < count; i++)
                {
					var cl = clays[i];
					var converter = new BezierBrepConversion.BezierBrepJoiner(cl, Settings.ClaySettings.MaxSmoothLevel, cancellationSource,
						                        SelectionCallback.Instance.DominantVisualization);

					breps[i] = converter.JoinedBrep;
                }
            });

            // RunSynchronously executes the task on the current thread, so breps is fully filled
            // when this call returns.
            task.RunSynchronously();

            if (breps.Length > 0)
            {
                for (var i = 0; i < count; i++)
				{
					if (clays[i] != null) //если NURBSы вообще были!
					{
						// An original is deleted only when its conversion produced a brep, so an
						// object whose conversion failed stays in the document.
						if (deleteOriginal && breps[i] != null)
						{
							var obr = objrefs[i];
							var ok = doc.Objects.Delete(obr, true);
						}

						if (breps[i] != null)
						{
							var gg = doc.Objects.AddBrep(breps[i]);
						}
					}
				}
            }

            StatusBar.HideProgressMeter();

            Dispose();

			// Success is returned no matter how many individual conversions produced a brep.
			return Result.Success;
		}
	}
}
