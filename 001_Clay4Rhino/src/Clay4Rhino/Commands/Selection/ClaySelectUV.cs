/*
 * Implements a Rhino command that passes each selected clay object's face selection through
 * BitArrayHelpers.SelectRingFaces, with a direction chosen by a u, v or Select option. It also
 * registers U and V hotkeys that run the command with that option already typed. RunCommand checks
 * the selection state, reads the option, then applies the new indices to each object. Two
 * dictionaries keyed by object id carry state between runs: the selection before the first run,
 * and the selection the command last produced. If the command runs again right after a successful
 * run on an unchanged selection, it starts again from the saved original and steps _direction to a
 * new state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using ClayKernel;
using Clay4Rhino.App;
using Clay4Rhino.DocObjects;
using Gumballs;
using HotKeysDefinition;
using LocalizationGlobal;
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Clay4Rhino.Commands.Selection
{
    /// <summary>
    /// Each attribute ties a GUID to a static method of this class by name and to the title and
    /// icon lookups. These GUID strings must match the case labels in HotkeyTitle and HotkeyIcon.
    /// </summary>
    [HotKeysDefinition.HotKeysDefinition(
        "82CDFB13-8FCA-4BEF-9DFB-B820D5E91342",
        DefaultModes.BrowsingCommands,
        UiCategory.RhinoclayooViewsCommands,
        11,
        typeof(ClaySelectUV),
        "HotkeySelectV",
        "HotkeyIcon",
        "HotkeyTitle",
        System.Windows.Forms.Keys.V,
        System.Windows.Forms.Keys.None)]
    [HotKeysDefinition.HotKeysDefinition(
        "E069D09C-5766-4D5A-AC23-D2B59D618CA6",
        DefaultModes.BrowsingCommands,
        UiCategory.RhinoclayooViewsCommands,
        10,
        typeof(ClaySelectUV),
        "HotkeySelectU",
        "HotkeyIcon",
        "HotkeyTitle",
        System.Windows.Forms.Keys.U,
        System.Windows.Forms.Keys.None)]
    [Guid("33c655d3-e171-40e6-8d9e-a3cd8b2f4411")]
    public sealed class ClaySelectUV : ClayBaseCommand<ClayBaseViewModel>
    {
        #region GeneralProperties

        /// <summary>
        /// Instance points at the most recently constructed command. _direction starts at FromU2,
        /// and no selections are saved yet.
        /// </summary>
        public ClaySelectUV()
        {
            Instance = this;
            _direction = RingDirection.FromU2;
            _selectionStartValues = null;
            _selectionCurrentValues = null;
        }

        public static ClaySelectUV Instance { get; private set; }

        public override string EnglishName
        {
            get { return Localization.Common._ClaySelectUV; }
        }

        public override string LocalName
        {
            get
            {
                return Localization.Localize._ClaySelectUV;
            }
        }

        public override bool MandatoryEdit
        {
            get { return true; }
        }

        #endregion

        #region hotKeys

        /// <summary>
        /// The leading dash runs the command-line form of the command, and the trailing letter
        /// answers its option prompt. Pressing V is therefore the same as choosing option v.
        /// </summary>
        public static void HotkeySelectV()
        {
            RunScriptHelper.Run("-" + Localization.Common._ClaySelectUV + " v", true,
                "-" + Localization.Common._ClaySelectUV + " v");
        }

        public static void HotkeySelectU()
        {
            RunScriptHelper.Run("-" + Localization.Common._ClaySelectUV + " u", true,
                "-" + Localization.Common._ClaySelectUV + " u");
        }

        #endregion

        #region HotKeysInfos

        /// <summary>
        /// Guid.ToString produces lower-case hex, so the text is upper-cased to match the case
        /// labels. Any other GUID throws ArgumentException.
        /// </summary>
        public static string HotkeyTitle(Guid guid)
        {
            switch (guid.ToString().ToUpper())
            {
                case"82CDFB13-8FCA-4BEF-9DFB-B820D5E91342":
                    return Localization.Localize.cSelectV;
                case "E069D09C-5766-4D5A-AC23-D2B59D618CA6":
                    return Localization.Localize.cSelectU;
                default:
                    throw new ArgumentException("Guid not define" + guid);
            }
        }

        public static Bitmap HotkeyIcon(Guid guid)
        {
            switch (guid.ToString().ToUpper())
            {
                case "82CDFB13-8FCA-4BEF-9DFB-B820D5E91342":
                    return ImageResources.ICO_CLAYOO_SELECTION_SELECT_V;
                case "E069D09C-5766-4D5A-AC23-D2B59D618CA6":
                    return ImageResources.ICO_CLAYOO_SELECTION_SELECT_U;
                default:
                    throw new ArgumentException("Guid not define" + guid);
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// The checks run in order: base result, active selection, face mode, at least one selected
        /// object. Each exit after the base check calls Dispose, and messages print only in
        /// interactive mode.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (base.RunCommand(doc, mode) != Result.Success) return Result.Failure;
            if (!SelectionCallback.Instance.IsSelectionActive)
            {
                Dispose();
                return Result.Failure;
            }
            var clayObjectBases = DocumentTools.GetSelectedObjects<ClayObjectBase>();
            if (SelectionCallback.Instance.SelectionMode != SelectionMode.Face)
            {
                if (mode == RunMode.Interactive)
                {
                    RhinoApp.WriteLine(Localization.Localize.sThis_command_works_with_Face_selection_mode);
                }
                Dispose();
                return Result.Nothing;
            }
            if (clayObjectBases.Count == 0)
            {
                if (mode == RunMode.Interactive)
                {
                    RhinoApp.WriteLine(Localization.Localize.sSelect_at_least_one_face);
                }
                Dispose();
                return Result.Nothing;
            }

            // Rhino numbers options from 1 in the order they are added: v is 1, u is 2 and the
            // localized Select entry is 3. The switch below tests these numbers.
            _commandLine = new GetOption();
            _commandLine.SetCommandPrompt(Localization.Localize.sSelect);
            var ringSelectVIndex = _commandLine.AddOption("v");
            var ringSelectUIndex = _commandLine.AddOption("u");
            _commandLine.AddOption(Localization.Localize.sSelect);
            var getResult = _commandLine.Get();
            // command stays None unless an option was chosen. Any other Get result still reaches
            // the ring pass below, which then runs with None.
            var command = RingDirection.None;

            // A run counts as a repeat only if three things hold: the previous command was this
            // one, it succeeded, and CompareCurrentValues finds every object's selection
            // unchanged. Selecting other faces in between breaks the chain.
            var recompute = LastCommandId == Id && LastCommandResult == Result.Success;
            if (recompute)
            {
                recompute &= CompareCurrentValues(clayObjectBases);
            }

            if (getResult == GetResult.Option)
            {
                // On a repeat, v moves None to FromU2 and passes FromV, and moves FromV to
                // Bidirectional. Otherwise v sets None and passes None. On a repeat, u moves FromV
                // to FromU2 and passes None, and moves None to Bidirectional. Otherwise u sets
                // FromV and passes FromV. Example: a first u passes FromV; a repeated v then sees
                // FromV and passes Bidirectional.
                switch (_commandLine.OptionIndex())
                {
                    case 1:
                        if (recompute && _direction == RingDirection.None)
                        {
                            _direction = RingDirection.FromU2;
                            command = RingDirection.FromV;
                        }
                        else if (recompute && _direction == RingDirection.FromV)
                        {
                            _direction = RingDirection.Bidirectional;
                            command = RingDirection.Bidirectional;
                        }
                        else
                        {
                            _direction = RingDirection.None;
                        }
                        break;
                    case 2:
                        if (recompute && _direction == RingDirection.FromV)
                        {
                            _direction = RingDirection.FromU2;
                            command = RingDirection.None;
                        }
                        else if (recompute && _direction == RingDirection.None)
                        {
                            _direction = RingDirection.Bidirectional;
                            command = RingDirection.Bidirectional;
                        }
                        else
                        {
                            _direction = RingDirection.FromV;
                            command = RingDirection.FromV;
                        }
                        break;
                    case 3:
                        _direction = RingDirection.Bidirectional;
                        command = RingDirection.Bidirectional;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("Wrong option");
                }
            }

            // Start values are replaced only when the chain is broken. During a repeat, each
            // object keeps the selection it had before the first run.
            if (!recompute)
            {
                _selectionStartValues = new Dictionary<Guid, Tuple<List<int>, BitArray>>(clayObjectBases.Count);
            }
            // Rebuilt on every run, so it always describes what this run leaves on the objects.
            _selectionCurrentValues = new Dictionary<Guid, Tuple<List<int>, BitArray>>(clayObjectBases.Count);
            foreach (var clay in clayObjectBases)
            {
                // On a repeat the ring is built from the saved original selection, not the already
                // expanded one. Changing the option therefore replaces the result instead of
                // growing it.
                var first = recompute && _selectionStartValues.ContainsKey(clay.Id);
                var startSelection = first
                    ? _selectionStartValues[clay.Id]
                    : clay.GetSelectionData();

                var shapeSelect = ClayMeshing.BitArrayHelpers.SelectRingFaces(clay.PrimitiveClay, startSelection,
                    SelectionCallback.Instance.SelectionMode, command);

                clay.SetSelectedIndices(shapeSelect.Indices, true);
                if (!first)
                    _selectionStartValues.Add(clay.Id, startSelection);
                _selectionCurrentValues.Add(clay.Id,
                    new Tuple<List<int>, BitArray>(shapeSelect.Indices, shapeSelect.Bits));
            }
            Dispose();
            return Result.Success;
        }

        /// <summary>
        /// Compares only the BitArray part of each entry. It returns false if the object count
        /// differs, an id is missing, the stored bits are null, the lengths differ or any bit
        /// differs. Example: two stored entries and three selected objects return false at once.
        /// </summary>
        private bool CompareCurrentValues(List<ClayObjectBase> listObj)
        {
            if (listObj.Count != _selectionCurrentValues.Count) return false;
            foreach (var clayObjectBase in listObj)
            {
                if (!_selectionCurrentValues.ContainsKey(clayObjectBase.Id))
                    return false;
                var currentValue = _selectionCurrentValues[clayObjectBase.Id].Item2;
                var newValue = clayObjectBase.GetSelectionData().Item2;
                if (currentValue == null || currentValue.Count != newValue.Count)
                    return false;
                for (var i = 0; i < newValue.Count; i++)
                {
                    if (currentValue[i] != newValue[i])
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Cycle state read by the option switch; it persists between runs on the same instance.
        /// </summary>
        private RingDirection _direction;
        /// <summary>
        /// Per object id, the indices and bits selected before the first run of a repeat chain.
        /// </summary>
        private Dictionary<Guid ,Tuple<List<int>,BitArray>> _selectionStartValues;
        /// <summary>
        /// Per object id, the indices and bits this command last set, which CompareCurrentValues
        /// checks against the live selection.
        /// </summary>
        private Dictionary<Guid, Tuple<List<int>, BitArray>> _selectionCurrentValues;
        #endregion
    }
}
