/*
 * Defines a Rhino command that opens the selection sets panel: it looks up the
 * SelectionSetsControlWpf panel for the document, gives it a new SelectionSetSingleView as content
 * and shows it. The PanelId and ShowPanel overrides report that same panel id and true to the base
 * command. Unlike the other selection commands, it does not require an active selection session,
 * and it fails only when the panel cannot be found.
 */
using System;
using Clay4Rhino.App;
using Clay4Rhino.DocObjects;
using Clay4Rhino.SelectionSets;
using Clay4Rhino.UI.RhinoPanels;
using Gumballs;
using HotKeysDefinition;
using LocalizationGlobal;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.UI;

namespace Clay4Rhino.Commands.Selection
{
    [System.Runtime.InteropServices.Guid("60DBE02D-538F-405C-99B1-3405CED54CC5")]
    [HotKeysDefinition.HotKeysDefinition("26E39150-83B0-4E91-929E-9929443C6631", DefaultModes.Default, UiCategory.Selection, 16, typeof(ClaySelectionSets), "Hotkey", "HotkeyIcon", "HotkeyTitle")]
    public sealed class ClaySelectionSets : ClayBaseCommand<ClayBaseViewModel>
    {
        // class members
        static ClaySelectionSets _instance;
        // constructor
        public ClaySelectionSets()
        {
            _instance = this;
        }
        public static ClaySelectionSets Instance
        {
            get { return _instance; }
        }    
        //read only    
        public override string EnglishName
        {
            get { return Localization.Common._ClaySets; }
        }
        public override string LocalName
        {
            get { return Localization.Localize._ClaySets; }
        }
        public override bool MandatoryEdit
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Returns the same id that RunCommand uses in its lookup, so the base class and this
        /// command refer to one panel.
        /// </summary>
        public override Guid PanelId
        {
            get
            {
                return SelectionSetsControlWpf.Id;
            }
        }

        
        public override bool ShowPanel
        {
            get
            {
                return true;
            }
        }

        public static void Hotkey()
        {
            RunScriptHelper.Run("_-ClayCommand " + Localization.Common._ClaySets, true);
        }     


        public static System.Drawing.Bitmap HotkeyIcon(Guid guid)
        {
            return ImageResources.ICO_CLAYOO_SELECTION_SETS;
        }

        public static string HotkeyTitle(Guid guid)
        {
            return Localization.Localize.cSets;
        }        


        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (base.RunCommand(doc, mode) != Result.Success)
            {
                return Result.Failure;
            }

            // The lookup may return null; in that case the command disposes itself and reports
            // Failure without showing anything.
            var panel = PanelLocator.GetPanelFromId<SelectionSetsControlWpf>(doc, SelectionSetsControlWpf.Id);
            if (panel != null)
            {
                // A fresh SelectionSetSingleView is set on each run, so the panel's content is
                // replaced every time the command is invoked.
                panel.SetContent(new SelectionSetSingleView());
                panel.Show();

                Dispose();
                return Result.Success;
            }
            else
            {
                Dispose();
                return Result.Failure;
            }            
        }      
    }
}
