/*
 * Matches one or two clay objects with Weld and Average toggles and an Align action. Toggle
 * changes go straight to the CurveTrimOptionsViewModel. Align opens an EdgeDirectionPicker when a
 * second object exists, and its events reverse the matches or set the first match. With only one
 * object, Align reverses the matches directly.
 */
using System;
using System.Collections.Generic;
using Clay4Rhino.DocObjects;
using LocalizationGlobal.Localization;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Math = System.Math;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Gumballs {
	internal sealed class WeldMatchCommand : MatchCommand<CurveTrimOptionsViewModel> {
		private OptionToggle _optWeld,_optAverage;
		private int _optionAlign;

		public WeldMatchCommand(SymmetrySelection selection) : base(new List<ClayObjectBase> { selection.SourceObject, selection.OtherObject }) {
			InitCommandLine(Localize.cMatch);
			
			CreateOptions(selection.IsClosed);

			_viewModel = new CurveTrimOptionsViewModel(selection, _optWeld.CurrentValue, _optAverage.CurrentValue, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
			PopulateCommandLine();
		}

		protected override void OnOptionSelected(int changed) {
			// Align is a plain option, recognized by the index stored in PopulateCommandLine.
			if (changed == _optionAlign) {
				if (_viewModel.MatchSelection.OtherObject != null) {
					EdgeDirectionPicker picker = new EdgeDirectionPicker(_viewModel.MatchSelection.SourceObject.PrimitiveClay, _viewModel.MatchSelection.OtherObject.PrimitiveClay, _viewModel.MatchSelection.PrimaryIndices, _viewModel.MatchSelection.SecondaryIndices, _viewModel.MatchSelection.IsFlipped);
					picker.Reversed += OnPickerReversed;
					picker.StartPointChanged += OnWindowChosenHandlerPoint;
					// Picker events are wired only around Activate and detached once it returns.
					picker.Activate();
					picker.Reversed -= OnPickerReversed;
					picker.StartPointChanged -= OnWindowChosenHandlerPoint;
				}
				else _viewModel.ReverseMatches();
			}
			else { //Weld or Average
				_viewModel.Weld = _optWeld.CurrentValue;
				_viewModel.FalseEvent = false;
				_viewModel.Average = _optAverage.CurrentValue;
			}
		}

		protected override void PopulateCommandLine() {
			_commandLine.ClearCommandOptions();

			_commandLine.AddOptionToggle(Localize.sWeld, ref _optWeld);
			int optDomain = _commandLine.AddOptionToggle(Localize.sAverage, ref _optAverage);

			_optionAlign = _commandLine.AddOption(Localize.sAlign);
		}

		private void OnWindowChosenHandlerPoint(object sender, int e) {
			// The index chosen in the picker becomes the first match.
			_viewModel.SetFirstMatch(e);
		}

		private void OnPickerReversed(object sender, EventArgs e) {
			_viewModel.ReverseMatches();
		}

		private void CreateOptions(bool isClosed) {
			_optWeld = new OptionToggle(true, Localize.sNo, Localize.sYes);
			// Weld starts on. Average starts on only for a closed selection.
			_optAverage = new OptionToggle(isClosed, Localize.sNo, Localize.sYes);
		}
	}
}
