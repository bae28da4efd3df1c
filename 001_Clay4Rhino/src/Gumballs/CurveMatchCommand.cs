/*
 * Lets the user choose the part of a guide curve used for a match. Command-line options and
 * draggable on-curve gumballs are kept in step with each other and with a CurveTrimViewModel. A
 * closed curve gets one gumball, and its position becomes the curve's seam. An open curve gets a
 * start gumball and an end gumball, each on its own duplicate of the curve, and they set
 * normalized T0 and T1. A drag that rebuilds a handler's curve toggles Flip, and the handlers are
 * unsubscribed and disposed when picking completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Clay4Rhino.App.Settings;
using Clay4Rhino.DocObjects;
using LocalizationGlobal.Localization;
using Math = System.Math;
using Rhino;
using Rhino.Geometry;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Geometry.Collections;

namespace Gumballs {
	sealed class CurveMatchCommand : MatchCommand<CurveTrimViewModel> {
		private OptionDouble _optDomainClosed, _optT1Open;
		private OptionToggle _optFlip;
		private GumballOnCurve _handler1, _handler2, _handlerClosed;
		private readonly bool _isClosed;

		/// <summary>
		/// _isClosed is set first because every later step branches on it. CreateOptions must run
		/// before PopulateCommandLine, which registers the option objects by ref.
		/// </summary>
		public CurveMatchCommand(SymmetrySelection selection) : base(new List<ClayObjectBase> { selection.SourceObject }) {
			_isClosed = selection.GuideCurve.IsClosed;

			InitCommandLine(Localize.cMatch);
			
			CreateOptions();

			_viewModel = new CurveTrimViewModel(selection);

			PopulateCommandLine();
			CreateHandler(selection.GuideCurve);
		}

		protected override void OnOptionSelected(int changed) {
			if (_isClosed) {
				// The option holds a normalized 0..1 value that ParameterAt maps into the curve
				// domain, e.g. 0.25 on domain [0,8] gives t = 2, which becomes both the new seam
				// and the gumball position.
				double t = _viewModel.MatchSelection.GuideCurve.Domain.ParameterAt(_optDomainClosed.CurrentValue);
				bool changeSeam = _viewModel.MatchSelection.GuideCurve.ChangeClosedCurveSeam(t);
				_handlerClosed.CurveParameter = t;
			}
			else {
				// For open curves _optDomainClosed serves as the T0 option and _optT1Open as T1,
				// both normalized and mapped into each handler's own domain.
				_handler1.CurveParameter = _handler1.CurveDomain.ParameterAt(_optDomainClosed.CurrentValue);
				_handler2.CurveParameter = _handler2.CurveDomain.ParameterAt(_optT1Open.CurrentValue);
				_viewModel.CurveDomainT0 = _optDomainClosed.CurrentValue;
				_viewModel.CurveDomainT1 = _optT1Open.CurrentValue;
			}

			// A changed toggle runs the full flip. Otherwise Flip is rewritten with FalseEvent set
			// false around the assignment.
			if (_viewModel.Flip != _optFlip.CurrentValue) HandlePointFlipped();
			else {
				_viewModel.FalseEvent = false;
				_viewModel.Flip = _optFlip.CurrentValue;
				_viewModel.FalseEvent = true;
			}
		}

		protected override void OnPickCompleted() {
			DisposeHandlers();
		}

		protected override void PopulateCommandLine() {
			_commandLine.ClearCommandOptions();

			int indexFlip = _commandLine.AddOptionToggle(Localize.sFlip, ref _optFlip);

			// A closed curve gets a single domain option. An open curve gets T0 and T1, and T0
			// reuses the _optDomainClosed field.
			if (_isClosed) {
				_commandLine.AddOptionDouble(Localize.sDomain, ref _optDomainClosed);
				return;
			}
			
			_commandLine.AddOptionDouble(Localize.sDomain + "T0", ref _optDomainClosed);
			int indexT1 = _commandLine.AddOptionDouble(Localize.sDomain + "T1", ref _optT1Open);
		}

		private void CreateOptions() {
			_optFlip = new OptionToggle(false, Localize.sNo, Localize.sYes);

			// The defaults of 0 and 1, bounded to 0..1, select the whole curve at the start.
			_optDomainClosed = new OptionDouble(0.0, 0.0, 1.0);
			if (!_isClosed) {
				_optT1Open = new OptionDouble(1.0, 0.0, 1.0);
			}
		}

		/// <summary>
		/// Initialize the handlers on the curve: one for a closed curve, a start and an end handler for an open curve.
		/// </summary>
		private void CreateHandler(Curve curve) {
			if (_isClosed) {
				_handlerClosed = new GumballOnCurve(curve) {
					ShowDirection = true,
					ColorCurve = ClaySettings.ColorSelected,
					DrawCurve = true,
					Draggable = true,
					Enabled = true
				};
			}
			else {
				// The start handler sits at the domain minimum and the end handler at the maximum.
				// Only the start handler shows direction.
				Curve curveOne = curve.DuplicateCurve();
				_handler1 = new GumballOnCurve(curveOne, curveOne.Domain.Min) {
					ShowDirection = true,
					ColorCurve = ClaySettings.ColorSelected,
					DrawCurve = true,
					Draggable = true,
					Enabled = true
				};
				_handler2 = new GumballOnCurve(curve.DuplicateCurve(), curveOne.Domain.Max) {
					ColorCurve = ClaySettings.ColorSelected,
					Draggable = true,
					Enabled = true
				};
			}
			SubscribeHandlerEvent(true);
		}

		/// <summary>
		/// Subscribe or unsubscribe to anything to do with the handler points' events.
		/// </summary>
		/// <param name="subscribe">Flag to determine if method suscribes or un-suscribes to events.</param>
		private void SubscribeHandlerEvent(bool subscribe) {
			// On closed curves CurveRebuilt triggers a flip and OnChange syncs the slider. On open
			// curves only handler1 reports CurveRebuilt.
			if (subscribe) {
				if (_isClosed) {
					_handlerClosed.CurveRebuilt += OnHandlerDragged;
					_handlerClosed.OnChange += OnHandlerCreated;
					return;
				}

				_handler1.CurveRebuilt += OnHandlerDragged;
				_handler1.OnChange += OnHandler1Created;
				_handler2.OnChange += OnHandler2Created;
				return;
			}

			if (_isClosed) {
				_handlerClosed.CurveRebuilt -= OnHandlerDragged;
				_handlerClosed.OnChange -= OnHandlerCreated;
				return;
			}

			_handler1.CurveRebuilt -= OnHandlerDragged;
			_handler1.OnChange -= OnHandler1Created;
			_handler2.OnChange -= OnHandler2Created;
		}

		private void OnHandlerDragged(object sender, EventArgs e) {
			// A rebuild during dragging inverts the Flip toggle before the flip is applied, so the
			// option and the view model stay in agreement.
			_optFlip.CurrentValue = !_optFlip.CurrentValue;
			HandlePointFlipped();
			GetBaseClass.PostCustomMessage("Option Flip was changed when dragging handler");
		}

		private void HandlePointFlipped() {
			_viewModel.Flip = _optFlip.CurrentValue;
			
			// Events are detached while directions are reversed, so any CurveRebuilt or OnChange
			// raised by the reversal does not re-enter these handlers.
			SubscribeHandlerEvent(false);

			if (_isClosed) _handlerClosed.OnDirectionPressed();
			else {
				_handler2.OnDirectionPressed();
				// handler1 is reversed only when its domain differs from handler2's.
				if (_handler1.CurveDomain != _handler2.CurveDomain)
					_handler1.OnDirectionPressed();
			}

			SubscribeHandlerEvent(true);

			// Reversing direction mirrors the normalized range: T0 = 0.2 becomes 0.8, and T1 = 1.0
			// becomes 0.0.
			_viewModel.CurveDomainT0 = 1.0-_viewModel.CurveDomainT0;
			_viewModel.FalseEvent = false;
			_viewModel.CurveDomainT1 = 1.0-_viewModel.CurveDomainT1;
			_viewModel.FalseEvent = true;
		}

		////Update sliders value when we move the handler points, and the other way around.

		//Events from closed curve handler
		private void OnHandlerCreated(object sender, EventArgs e) {
			// The gumball's normalized parameter goes to the slider. The seam then moves to it, so
			// the view model range resets to the full 0..1.
			_optDomainClosed.CurrentValue = Math.Abs(_viewModel.MatchSelection.GuideCurve.Domain.NormalizedParameterAt(_handlerClosed.CurveParameter));
			_viewModel.MatchSelection.GuideCurve.ChangeClosedCurveSeam(_handlerClosed.CurveParameter);
			_viewModel.CurveDomainT1 = 1.0;
			_viewModel.FalseEvent = false;
			_viewModel.CurveDomainT0 = 0.0;
			_viewModel.FalseEvent = true;
			GetBaseClass.PostCustomMessage("Modified slider when creating handler");
		}

		//Events from open curve handlers
		private void OnHandler1Created(object sender, EventArgs e) {
			GumballOnCurve hp = (GumballOnCurve)sender;
			// The start handle's normalized position becomes both the T0 option and the view
			// model's T0.
			double t = Math.Abs(hp.CurveDomain.NormalizedParameterAt(hp.CurveParameter));
			_optDomainClosed.CurrentValue = t;
			_viewModel.FalseEvent = false;
			_viewModel.CurveDomainT0 = t;
			_viewModel.FalseEvent = true;
			GetBaseClass.PostCustomMessage("Modified slider when creating handler");
		}

		private void OnHandler2Created(object sender, EventArgs e) {
			GumballOnCurve hp = (GumballOnCurve)sender;
			Interval domain = hp.CurveDomain;
			// The end handle's normalized position becomes both the T1 option and the view model's
			// T1.
			double t = Math.Abs(domain.NormalizedParameterAt(hp.CurveParameter));
			_optT1Open.CurrentValue = t;
			_viewModel.FalseEvent = false;
			_viewModel.CurveDomainT1 = t;
			_viewModel.FalseEvent = true;
			GetBaseClass.PostCustomMessage("Modified slider when creating handler");
		}

		private void DisposeHandlers() {
			// Events are detached before disposal. The null-conditional calls cover whichever
			// handler set, closed or open, was not created.
			SubscribeHandlerEvent(false);
			_handlerClosed?.Dispose();
			_handlerClosed = null;
			_handler1?.Dispose();
			_handler1 = null;
			_handler2?.Dispose();
			_handler2 = null;
		}
	}
}
