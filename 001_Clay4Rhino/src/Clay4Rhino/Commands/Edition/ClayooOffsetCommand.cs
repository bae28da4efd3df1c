/*
 * Offsets the selected faces of clay objects. After the base checkup, it switches the shared
 * selection mode to faces and remembers the previous mode. It then uses the current selection, or,
 * if nothing is selected, asks the user to pick at least one face. An OffsetCommand builds new
 * objects from the per-object selection states, and each one is added to the document with its
 * matching attributes. Finally the selection is cleared and the earlier mode restored.
 */
using Gumballs;
using Clay4Rhino.App;
using Clay4Rhino.DocObjects;
using ClayKernel;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.DocObjects.Custom;
using System;
using System.Collections.Generic;
using System.Drawing;


namespace Clay4Rhino.Commands.Edition
{
	/// <summary>
	/// Clay4Rhino command definition.
	/// Offsets a set of selected faces.
	/// </summary>
	[System.Runtime.InteropServices.Guid("76455699-7702-4e5b-9da2-0ba0b5cf7128")]
	[HotKeysDefinition.HotKeysDefinition("714DFF95-C3E7-4C22-B007-E283316CE664", HotKeysDefinition.DefaultModes.EditionMode, HotKeysDefinition.UiCategory.Edition, 4,
	                                     typeof(ClayooOffsetCommand), "Hotkey", "HotkeyIcon", "HotkeyTitle",
	                                     System.Windows.Forms.Keys.None, System.Windows.Forms.Keys.None)]
	public sealed class ClayooOffsetCommand : ClayBaseCommand<ClayBaseViewModel>
	{
		#region Properties

		public static ClayooOffsetCommand Instance { get; private set; }

		public override string EnglishName
		{
			get { return LocalizationGlobal.Localization.Common._ClayOffset; }
		}

		public override string LocalName
		{
			get { return LocalizationGlobal.Localization.Localize._ClayOffset; }
		}

		public override bool MandatoryEdit
		{
			get { return true; }
		}

		#endregion

		#region Constructors

		public ClayooOffsetCommand()
		{
			Instance = this;
		}

		#endregion

		#region Methods

		public static void Hotkey()
		{
			RunScriptHelper.Run(StringTable.GetString(9510) + LocalizationGlobal.Localization.Common._ClayOffset, true, "");
		}

		public static string HotkeyTitle(Guid guid)
		{
			return LocalizationGlobal.Localization.Localize.cOffset;
		}

		public static Bitmap HotkeyIcon(Guid guid)
		{
			return ImageResources.ICO_CLAYOO_EDITION_OFFSET;
		}

		protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, RunMode mode)
		{
			// Do the base commands checkup
			if (base.RunCommand(doc, mode) != Rhino.Commands.Result.Success)
				return Rhino.Commands.Result.Failure;

			// Save the operation settinhs
			SelectionMode selMode = SelectionCallback.Instance.SelectionMode;

			// Set the environment for the mesh point selector
			if (SelectionCallback.Instance.SelectionMode != SelectionMode.Face)
			{
				// Unselecting before the switch keeps an earlier edge or vertex selection from
				// being read as faces.
				doc.Objects.UnselectAll();
				SelectionCallback.Instance.SelectionMode = SelectionMode.Face;
			}

			// Get the selected ClayObjects
			var inputGraph = ObjectSelectionState.CreateSelectionStates(DocumentTools.GetSelectedObjects<ClayObjectBase>());

			// Input by hand
			if (inputGraph.Count == 0)
			{
				// Reached only when nothing was preselected. A failed pick disposes the command
				// and ends it with Cancel rather than Failure.
				if (!DocumentTools.PickObjects(LocalizationGlobal.Localization.Localize.sSelect_at_least_one_face, SelectionMode.Face, out inputGraph, 1, 0))
				{
					Dispose();
					return Rhino.Commands.Result.Cancel;
				}
			}

			// Offset selected faces
			var offsetCommand = new OffsetCommand(inputGraph, mode);
			// TryGetOffset fills these as parallel lists, where attribs[i] belongs to objs[i].
			List<ClayObjectBase> objs;
			List<ObjectAttributes> attribs;
			if (offsetCommand.TryGetOffset(out objs, out attribs))
			{
				// Indexing attribs with the same i depends on both lists having the same length.
				for (int i = 0; i < objs.Count; i++)
				{
					// The object is added first so it has a document Id that ModifyAttributes can
					// target.
					doc.Objects.AddRhinoObject(objs[i]);
					doc.Objects.ModifyAttributes(objs[i].Id, attribs[i], true);
				}
			}

			// End the operation
			doc.Objects.UnselectAll();
			// Puts back the mode that was active on entry, undoing the switch to faces.
			SelectionCallback.Instance.SelectionMode = selMode;

			Dispose();

			// Success is returned even when TryGetOffset fails and nothing is added.
			return Rhino.Commands.Result.Success;
		}
		#endregion
	}
}
