/*
 * Sets crease level and valence on chosen edges of clay objects. The command switches selection to
 * edges and takes the selected clay objects, or asks the user to pick edges. It then collects a
 * list of edge indices for each object and the highest valence and crease level among them, and
 * uses these to seed two integer options. While a VerticesWeightsViewModel edits copies, the
 * originals stay hidden. Option changes made on the command line are pushed into the view model,
 * and panel edits come back through OnPropertyChanged as custom messages. Enter replaces the
 * originals with the copies, and Cancel leaves them unchanged.
 */
using System;
using System.Collections.Generic;
using static Clay4Rhino.App.Settings;
using Clay4Rhino.DocObjects;
using Clay4Rhino.UI.RhinoPanels;
using ClayKernel;
using Gumballs;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Clay4Rhino.Commands
{
	public sealed class ClayVerticesWeights : ClayBaseCommand<VerticesWeightsViewModel>
	{
		private static ClayVerticesWeights _instance;
		
		/// <summary>
		/// RunCommand creates these with their bounds and seed before calling PopulateCommandLine,
		/// which passes them by reference so the command line writes picked values into them.
		/// </summary>
		private OptionInteger _levelOptionInt;
		
		private OptionInteger _valanceOptionInt;
		
		public ClayVerticesWeights()
		{
			_instance = this;
		}
		
		public static ClayVerticesWeights Instance
		{
			get { return _instance; }
		}

		public override string EnglishName => LocalizationGlobal.Localization.Common._ClayVerticesWeights;

		public override string LocalName => LocalizationGlobal.Localization.Localize._ClayVerticesWeights;

		public override bool ShowPanel => true;

		// ************************************************************************
		protected override void PopulateCommandLine()
		{
			// Command line options must be added in order they will appear
			_commandLine.ClearCommandOptions();

			var valanceOption = _commandLine.AddOptionInteger(LocalizationGlobal.Localization.Localize.sValence, ref _valanceOptionInt);
			var levelOption = _commandLine.AddOptionInteger(LocalizationGlobal.Localization.Localize.sLevel, ref _levelOptionInt);
		}
		
		// ************************************************************************
		
		protected override Result RunCommand(RhinoDoc doc, RunMode mode)
		{
			if (base.RunCommand(doc, mode) != Result.Success)
			{
				return Result.Failure;
			}
			
			if (SelectionCallback.Instance.SelectionMode != SelectionMode.Edges)
			{
				SelectionCallback.Instance.SelectionMode = SelectionMode.Edges;
			}
			
			var clayObjects = DocumentTools.GetSelectedObjects<ClayObjectBase>();
			Dictionary<Guid, ObjectSelectionState> clayObjectMainSelectEdgesDictionary;
			// With no clay objects selected, the user picks edges, and the pick dictionary then
			// supplies both the objects and their edge indices.
			if (clayObjects.Count == 0)
			{
				//选择Mesh的边线
				if (!DocumentTools.PickObjects(LocalizationGlobal.Localization.Localize.sSelect_edges_and_press_Enter, SelectionMode.Edges, out clayObjectMainSelectEdgesDictionary, 0, 0))
				{
					return Result.Nothing;
				}

				if (clayObjectMainSelectEdgesDictionary.Count == 0)
				{
					return Result.Failure;
				}

				// Same enumeration order as the edge loop below, so clayObjects[i] pairs with edges[i].
				foreach (var state in clayObjectMainSelectEdgesDictionary.Values)
				{
					clayObjects.Add(state.ClayObjectSelected);
				}
			}
			else
			{
				clayObjectMainSelectEdgesDictionary = ObjectSelectionState.CreateSelectionStates(clayObjects);
			}
			
			var level = 0.0D;
			var valance = 0;

			// Every entry adds a list, even an empty one, so edges[i] stays aligned with
			// clayObjects[i] for the view model.
			var edges = new List<List<int>>(clayObjectMainSelectEdgesDictionary.Count);
			foreach (var items in clayObjectMainSelectEdgesDictionary)
			{
				var documentSelection = items.Value.DocumentSelection;
				
				edges.Add(documentSelection);
				
				if (documentSelection.Count != 0)
				{
					foreach (var index in documentSelection)
					{
						var edge = items.Value.ClayObjectSelected.PrimitiveClay.Edges[index];
						// The maximum over all objects becomes the option seed; for example, edges
						// with crease levels 1 and 2.5 give level 2.5, which Math.Round turns into
						// 2 (round half to even).
						if (edge.Valance > valance)
						{
							valance = edge.Valance;
						}

						if (edge.CreaseLevel > level)
						{
							level = edge.CreaseLevel;
						}
					}
				}
			}

			// ************************************************************************
			
			// ************************************************************************

			InitCommandLine(LocalizationGlobal.Localization.Localize.cVerticesWeights);

			// ************************************************************************

			// ************************************************************************
			_levelOptionInt = new OptionInteger((int) Math.Round(level), 0, ClaySettings.MaxSmoothLevel);
			// Level is bounded to 0..MaxSmoothLevel and valence to 0..100; both options must exist
			// before PopulateCommandLine adds them.
			_valanceOptionInt = new OptionInteger(valance, 0, 100);

			PopulateCommandLine();
			// ************************************************************************

			DocumentTools.ShowOrHideObjects(doc, clayObjects, false);

			// OnPropertyChanged is attached only after these initial assignments, so neither the
			// Level set here nor the Valance set below posts a custom message.
			_viewModel = new VerticesWeightsViewModel(clayObjects, edges)
			{
				FalseEvent = true,
				Level = _levelOptionInt.InitialValue
			};

			_viewModel.FalseEvent = false;
			_viewModel.Valance = _valanceOptionInt.InitialValue;

			//当数据发生变化后，触发函数改变
			_viewModel.PropertyChanged += OnPropertyChanged;

			if (mode == RunMode.Interactive)
			{
				ClayControlWpf.ShowHmi(new ValanceEdgeView(_viewModel), LocalizationGlobal.Localization.Localize.cVerticesWeights,
					ImageResources.ICO_CLAYOO_32);
			}

			doc.Objects.UnselectAll();

			// ************************************************************************
			var result = GetResult.NoResult;
			// ************************************************************************

			// ************************************************************************
			while (result != GetResult.Cancel && result != GetResult.Nothing)
			{
				// The loop ends on Enter (Nothing) or Cancel, including when ProcessCustomMessage
				// returns one of them.
				result = _commandLine.Get();

				if (result == GetResult.CustomMessage)
				{
					result = ProcessCustomMessage();
				}
				else if (result == GetResult.Option)
				{
					// Valance is set while FalseEvent is on, so OnPropertyChanged ignores that
					// change. The Level assignment that follows then makes a single handler call,
					// which copies both values back and posts one custom message.
					_viewModel.FalseEvent = true;
					_viewModel.Valance = _valanceOptionInt.CurrentValue;
					_viewModel.FalseEvent = false;
					_viewModel.Level = _levelOptionInt.CurrentValue;
				}

				doc.Views.Redraw();
			}
			// ************************************************************************

			// *****************************************************************
			DocumentTools.ShowOrHideObjects(doc, clayObjects, true);

			// *****************************************************************
			if (result == GetResult.Nothing && _viewModel.ClayObjects != null)
			{
				for (var i = 0; i < clayObjects.Count; i++)
				{
					// Originals are replaced only on Enter, each paired with the edited copy at
					// the same index; after Cancel the originals are simply shown again.
					doc.Objects.Replace(new ObjRef(clayObjects[i].Id), _viewModel.ClayObjects[i]);
				}
			}

			GumballController.GetCurrent().SetEnabled(true, default(Rhino.Geometry.Plane));
			// ************************************************************************
			
			SelectionCallback.Instance.IsSelectionActive = true;

			// *****************************************************************
			doc.Views.Redraw();
			Dispose();
			
			return GetCommandResult(result);
		}

		// ******************************************************************
		private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// FalseEvent lets RunCommand set view model values without starting this round trip.
			if (_viewModel.FalseEvent)
			{
				return;
			}

			// Panel edits are copied into the options so the command line shows them. The property
			// name is then posted as a custom message, which the Get loop in RunCommand hands to
			// ProcessCustomMessage.
			_valanceOptionInt.CurrentValue = _viewModel.Valance;
			_levelOptionInt.CurrentValue = _viewModel.Level;

			GetBaseClass.PostCustomMessage(e.PropertyName);
		}
	}
}
