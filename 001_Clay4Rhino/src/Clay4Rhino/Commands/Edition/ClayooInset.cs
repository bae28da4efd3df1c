/*
 * Runs an inset on selected faces of clay objects. It takes the current face selection, or prompts
 * for one, and works out the symmetry-mirrored face lists for each object. It then hands
 * everything to an InsetViewModel that is shown in a panel. The command line and the view model
 * stay in step both ways: option picks are pushed into the view model, and panel edits come back
 * through On_Change_ViewModel as posted custom messages that wake the get loop. The original
 * objects stay hidden while the loop runs, and on Enter they are replaced by the view model's
 * results.
 */
#region

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using ClayKernel;
using Clay4Rhino.App;
using Clay4Rhino.DocObjects;
using HotKeysDefinition;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;
using ClayKernel.Symmetry;
using ClayKernel.Symmetry.Selection;
using LocalizationGlobal;
using Clay4Rhino.UI.RhinoPanels;
using Gumballs;

#endregion

namespace Clay4Rhino.Commands.Edition
{
	[Guid("4d8ca085-2a26-409d-82cb-ddafbfd10ff4"), HotKeysDefinition.HotKeysDefinition(
		"D916D911-8338-4888-BB6A-24A5B1BDCECA",
		DefaultModes.ArtisanMode,
		UiCategory.EditObject,
		5,
		typeof(ClayooInset),
		"Hotkey",
		"HotkeyIcon",
		"HotkeyTitle",
		System.Windows.Forms.Keys.I,
		System.Windows.Forms.Keys.None)]
	public sealed class ClayooInset :
		ClayBaseCommand<InsetViewModel>
	{
		/// <summary>
		/// Each construction stores itself in s_instance, so Instance returns the most recently
		/// built command.
		/// </summary>
		public ClayooInset()
		{
			s_instance = this;
		}

		public static ClayooInset Instance
		{
			get { return s_instance; }
		}

		public override string EnglishName
		{
			get { return Localization.Common._ClayInset; }
		}

		public override string LocalName
		{
			get { return Localization.Localize._ClayInset; }
		}
		public override bool MandatoryEdit
		{
			get { return true; }
		}
		public override bool ShowPanel
		{
			get { return true; }
		}

		public static void Hotkey()
		{
			// The leading underscore makes Rhino resolve the English command name, so the hotkey
			// works under any interface language.
			RunScriptHelper.Run("_" + Localization.Common._ClayInset, true, "");
		}

		public static Bitmap HotkeyIcon(Guid guid)
		{
			return ImageResources.ICO_CLAYOO_EDITION_INSET;
		}

		public static string HotkeyTitle(Guid guid)
		{
			return Localization.Localize.cInset;
		}

		#region Private fields

		private static ClayooInset s_instance;

		private OptionDouble _optNumber;
		private bool _cageEnabled;
		int _modeIndex = 0;
		private int _modeOptionIndex;
		InsetMode _mode;
		private Rhino.UI.LocalizeStringPair _modeEnumList;

		#endregion
		/// <summary>
		/// _Init must have run first, because this reads _optNumber and _modeEnumList. Resetting
		/// _modeOptionIndex to -1 means that, in cage mode, no picked option can match the mode
		/// index in the get loop.
		/// </summary>
		protected override void PopulateCommandLine()
		{
			_commandLine.ClearCommandOptions();
			_modeOptionIndex = -1;
			if (!_cageEnabled)
			{
				_modeOptionIndex = _commandLine.AddOptionList(
					_modeEnumList,
					LocalizedEnumCache.GetLocalizedPairs(typeof(InsetMode)),
					_modeIndex);
			}
			int dOption = _commandLine.AddOptionDouble(Localization.Localize.sDistance,
				ref _optNumber);
		}

		protected override Result RunCommand(RhinoDoc doc, RunMode mode)
		{
			if (base.RunCommand(doc, mode) != Result.Success)
				return Result.Failure;

			// A selection made in another selection mode is cleared rather than read as faces.
			if (SelectionCallback.Instance.SelectionMode != SelectionMode.Face)
				Rhino.RhinoDoc.ActiveDoc.Objects.UnselectAll();
			SelectionCallback.Instance.SelectionMode = SelectionMode.Face;

			List<ClayObjectBase> objectsSelected = DocumentTools.GetSelectedObjects<ClayObjectBase>();
			Dictionary<Guid, ObjectSelectionState> guidToPicking;
			// With nothing preselected the user is prompted once. If the pick still yields no
			// objects, the command disposes itself and ends with Result.Nothing.
			if (objectsSelected.Count == 0)
			{
				string strSelect = string.Format(Localization.Localize.sSelect_a_face_or_a_group_of_faces, new object[0]);
				DocumentTools.PickObjects(strSelect,
					SelectionMode.Face, out guidToPicking, 0, 0);
				objectsSelected = DocumentTools.GetSelectedObjects<ClayObjectBase>();
				if (objectsSelected.Count == 0)
				{
					Dispose();
					return Result.Nothing;
				}
			}
			else
			{
				guidToPicking = ObjectSelectionState.CreateSelectionStates(objectsSelected);
			}
			_cageEnabled = false;
			List<List<int>> clopSelections = new List<List<int>>(objectsSelected.Count);
			List<List<int>> docSelections = new List<List<int>>(objectsSelected.Count);
			List<List<int>> mirroredFacesToSelect = new List<List<int>>(objectsSelected.Count);
			foreach (KeyValuePair<Guid, ObjectSelectionState> kvp in guidToPicking)
			{
				ClayObjectBase cob = kvp.Value.ClayObjectSelected;
				List<int> clopSelection = kvp.Value.OperationSelection;
				List<int> docSelection = kvp.Value.DocumentSelection;
				SymmetryInfoV2 symInfo = cob.GetSymmetryInfo();
				List<int> mirroredEgdes = new List<int>();
				List<int> oppositeFaceSelection = null;
				// Only single-set or multiple-set symmetric selections are accepted. Any other
				// symmetry selection type aborts the whole command with Failure, even if earlier
				// objects were valid.
				if (symInfo.HasSymmetry)
				{
					SymmetryGroupMap symRes =
						ClayMeshing.SymmetrySelector.BuildSymmetryMap(docSelection,
							SelectionMode.Face,
							symInfo,
							cob.GetClay());
					SymmetrySelectionType originalSide = symRes.GetSelectionType();
					if (originalSide == SymmetrySelectionType.SingleSet
						|| originalSide == SymmetrySelectionType.MultipleSetSymmetrycSelection)
					{
						mirroredEgdes = symRes.CollectUniqueIds();
						if (originalSide == SymmetrySelectionType.MultipleSetSymmetrycSelection)
						{
							oppositeFaceSelection =
								ClayMeshing.SymmetrySelector.GetEdgeSymmetricIndices(cob.GetClay(),
									cob.PrimitiveClay,
									docSelection,
									symInfo);
						}
					}
					else
					{
						Dispose();
						return Result.Failure;
					}
				}

				// Selecting every face of a closed mesh turns on cage mode. This forces Individual
				// mode and hides the mode option, and it stays on if any one object meets the
				// condition.
				if (docSelection.Count == cob.PrimitiveClay.Faces.Length)
				{
					if (((MeshObject)cob).MeshGeometry.IsClosed)
					{
						_cageEnabled = true;
					}
				}
				clopSelections.Add(clopSelection);
				// The document-selection list receives the mirrored ids, not docSelection. All
				// three lists are filled in guidToPicking's enumeration order.
				docSelections.Add(mirroredEgdes);
				mirroredFacesToSelect.Add(oppositeFaceSelection);
			}
			InitCommandLine(Localization.Localize.cInset);
			// Defaults are created only on the first run, so later runs keep the last distance and
			// mode.
			_Init();
			PopulateCommandLine();
			RhinoDoc.ActiveDoc.Objects.UnselectAll();
			_viewModel = new InsetViewModel(
				objectsSelected,
				clopSelections,
				docSelections,
				mirroredFacesToSelect,
				!_cageEnabled);
			if (mode == RunMode.Interactive)
				ClayControlWpf.ShowHmi(
					new InsetView(_viewModel),
					"" + Localization.Localize.cInset,
					ImageResources.ICO_CLAYOO_EDITION_INSET);
			// Cage mode overrides any stored mode after _Init has run.
			if (_cageEnabled)
			{
				_SynchronizeMode(InsetMode.Individual);
			}
			_viewModel.PropertyChanged += On_Change_ViewModel;
			// FalseEvent suppresses On_Change_ViewModel for the Distance write, so that value is
			// not echoed back. Mode is assigned with FalseEvent cleared, so that change is handled
			// and posts a message.
			_viewModel.FalseEvent = true;
			_viewModel.Distance = _optNumber.CurrentValue;
			_viewModel.FalseEvent = false;
			_viewModel.Mode = _mode;
			foreach (ClayObjectBase clop in objectsSelected)
			{
				bool result = doc.Objects.Hide(clop.Id, true);
			}
			GetResult get = GetResult.NoResult;
			// Cancel stops the loop, and so does Nothing (Enter). A custom message is converted by
			// ProcessCustomMessage into the result that decides whether the loop continues.
			while (get != GetResult.Cancel && get != GetResult.Nothing)
			{
				get = _commandLine.Get();
				if (get == GetResult.Option)
				{
					_viewModel.FalseEvent = true;
					_viewModel.Distance = _optNumber.CurrentValue;
					if (_commandLine.OptionIndex() == _modeOptionIndex)
					{
						// The list index is cast straight to InsetMode, so the list order must
						// match the enum's values.
						_modeIndex = _commandLine.Option().CurrentListOptionIndex;
						_mode = (InsetMode)_modeIndex;
					}
					_viewModel.FalseEvent = false;
					_viewModel.Mode = _mode;
				}
				else if (get == GetResult.CustomMessage)
				{
					get = ProcessCustomMessage();
				}
				RhinoDoc.ActiveDoc.Views.Redraw();
			}
			foreach (ClayObjectBase clop in objectsSelected)
			{
				bool result = doc.Objects.Show(clop.Id, true);
			}
			// Replacement happens only on Enter. Index i must address the same object in
			// objectsSelected, ClayObjects and FacesToSelect.
			if (get == GetResult.Nothing && _viewModel.ClayObjects != null)
			{
				for (int i = 0; i < objectsSelected.Count; i++)
				{
					bool resultReplace =
						Rhino.RhinoDoc.ActiveDoc.Objects.Replace(
							new ObjRef(objectsSelected[i].Id),
							_viewModel.ClayObjects[i]);
					_viewModel.ClayObjects[i].SetSelectedIndices(_viewModel.FacesToSelect[i], true);
				}
			}
			SelectionCallback.Instance.IsSelectionActive = true;
			Dispose();
			return GetCommandResult(get);
		}

		private void _Init()
		{
			if (_optNumber == null)
			{
				// The default distance is 0.1, and the lower limit of 0.001 keeps the command-line
				// value positive.
				_optNumber = new OptionDouble(0.1, true, 0.001);
				_modeEnumList =
					new Rhino.UI.LocalizeStringPair(Localization.Localize.sMode,
						ToCommandLineName(LocalizationGlobal.Localization.Localize.sInset_Mode));
				_SynchronizeMode(InsetMode.ByEdge);
			}
		}

		private void _SynchronizeMode(InsetMode mode)
		{
			_mode = mode;
			_modeIndex = (int)mode;
		}

		/// <summary>
		/// Synchronizes the command line options with the view model when one of its properties changes.
		/// </summary>
		private void On_Change_ViewModel(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Writes the command makes itself are skipped. User edits update the stored mode and
			// distance and post the property name, which makes _commandLine.Get return
			// CustomMessage.
			if (_viewModel.FalseEvent)
				return;
			_SynchronizeMode(_viewModel.Mode);
			_optNumber.CurrentValue = _viewModel.Distance;
			GetBaseClass.PostCustomMessage(e.PropertyName);
		}
	}
}
