/*
 * Runs the match edit on an edge selection. It first does the base command checkup, then forces
 * edge selection mode and builds a symmetry-aware selection from what is currently selected. That
 * selection goes to a curve-driven matcher when it contains a guide curve, or to a welding matcher
 * otherwise. Each sub-command is created, executed and disposed within one call, and the view is
 * redrawn afterwards.
 */
using Gumballs;
using Clay4Rhino.App;
using Clay4Rhino.DocObjects;
using ClayKernel;
using ClayKernel.Geometry;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.DocObjects.Custom;
using System;
using System.Drawing;


namespace Clay4Rhino.Commands.Edition
{
	/// <summary>
	/// Clay4Rhino command definition.
	/// Matches the selected edges, either along a guide curve or by welding them.
	/// </summary>
	[System.Runtime.InteropServices.Guid("221cbf47-7c0b-48ed-895a-cd2ae84ffeb3")]
	[HotKeysDefinition.HotKeysDefinition("F34FEB3F-07F0-4438-82F2-C60F639C1AD5", HotKeysDefinition.DefaultModes.EditionMode, HotKeysDefinition.UiCategory.Edition, 2,
		                                    typeof(ClayooMatchCommand), "Hotkey", "HotkeyIcon", "HotkeyTitle",
		                                    System.Windows.Forms.Keys.M, System.Windows.Forms.Keys.None)]
	public sealed class ClayooMatchCommand : ClayBaseCommand<MatchViewModel>
	{
		#region Properties

		/// <summary>
		/// Set by the constructor, so it refers to the most recently constructed command; it stays
		/// null until one has been built.
		/// </summary>
		public static ClayooMatchCommand Instance { get; private set; }

		public override string EnglishName
		{
			get { return LocalizationGlobal.Localization.Common._ClayMatch; }
		}

		public override string LocalName
		{
			get { return LocalizationGlobal.Localization.Localize._ClayMatch; }
		}

		public override bool MandatoryEdit
		{
			get { return true; }
		}

		#endregion

		#region Constructors

		public ClayooMatchCommand()
		{
			Instance = this;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Builds a command-line script from string-table entry 9510 followed by the English
		/// command name and runs it, so the hotkey goes through the same RunCommand path as typing
		/// the command.
		/// </summary>
		public static void Hotkey()
		{
			RunScriptHelper.Run(StringTable.GetString(9510) + LocalizationGlobal.Localization.Common._ClayMatch, true, "");
		}

		public static string HotkeyTitle(Guid guid)
		{
			return LocalizationGlobal.Localization.Localize.cMatch;
		}

		public static Bitmap HotkeyIcon(Guid guid)
		{
			return ImageResources.ICO_CLAYOO_EDITION_MATCH;
		}

		/// <summary>
		/// A failed base checkup becomes Failure with no further work. After that, Failure comes
		/// only from an invalid selection, and Success is returned otherwise, whatever the chosen
		/// sub-command reports.
		/// </summary>
		protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, RunMode mode)
		{
			// Do the base commands checkup
			if (base.RunCommand(doc, mode) != Rhino.Commands.Result.Success)
				return Rhino.Commands.Result.Failure;

			// Set mode para la funcion de match
			if (SelectionCallback.Instance.SelectionMode != SelectionMode.Edge)
			{
				// Clearing first keeps a vertex or face selection from being carried into edge
				// mode.
				doc.Objects.UnselectAll();
				SelectionCallback.Instance.SelectionMode = SelectionMode.Edge;
			}

			// Pick objects
			SymmetrySelection clayGraphSelection = SymmetrySelection.FromSelection();
			// A null selection is reported, resources are released and the command stops before
			// any matching runs.
			if (clayGraphSelection == null)
			{
				RhinoApp.WriteLine(LocalizationGlobal.Localization.Localize.sThe_selection_is_invalid);
				Dispose();
				return Rhino.Commands.Result.Failure;
			}

			// A guide curve in the selection decides the strategy: match along the curve if there
			// is one, otherwise weld the selected edges.
			if (clayGraphSelection.HasGuideCurve())
				SelfCommand(clayGraphSelection, doc, mode);
			else
				IntroCommand(clayGraphSelection, doc, mode);

			// Re-draw

			RhinoDoc.ActiveDoc.Views.Redraw();

			Dispose();

			return Rhino.Commands.Result.Success;
		}

		/// <summary>
		/// Wraps the selection in a CurveMatchCommand, runs it synchronously with the same document
		/// and mode, then disposes it.
		/// </summary>
		private void SelfCommand(SymmetrySelection clayGraphSelection, RhinoDoc doc, RunMode mode)
		{
			var onFaceCmd = new CurveMatchCommand(clayGraphSelection);
			onFaceCmd.ExecuteCommand(doc, mode);

			// Clean up
			onFaceCmd.Dispose();
		}

		private void IntroCommand(SymmetrySelection clayGraphSelection, RhinoDoc doc, RunMode mode)
		{
			// Follows the same create, execute and dispose sequence as SelfCommand, but with a
			// WeldMatchCommand.
			var buildBridgeCmd = new WeldMatchCommand(clayGraphSelection);
			Result r = buildBridgeCmd.ExecuteCommand(doc, mode);

			// Clean up
			buildBridgeCmd.Dispose();
		}

		#endregion
	}
}
