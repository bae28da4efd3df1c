/*
 * Creates a blueprint mesh object from up to four reference images, for the top, front, side and
 * back views. Interactive runs show a panel and four command-line toggles over a
 * ClayBluePrintViewModel. Picking a toggle lets the view model browse for that view's image, and
 * view-model changes rebuild the toggles and post a custom message to the waiting Get. Scripted
 * runs ask for the four paths as strings and load each existing .jpg or .png file into a bitmap.
 * Both paths end in AddBluePrint, which adds the object with a shaded display override.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using Clay4Rhino.Commands.Creation.BluePrint;
using Clay4Rhino.DocObjects;
using Clay4Rhino.UI;
using ClayToNurbs;
using Gumballs;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using Clay4Rhino.UI.RhinoPanels;
using HotKeysDefinition;
using Common = LocalizationGlobal.Localization.Common;
using Localize = LocalizationGlobal.Localization.Localize;

using CommandsDefaultMode = HotKeysDefinition.DefaultModes;
using CommandsUiCategory = HotKeysDefinition.UiCategory;
namespace Clay4Rhino.Commands.Creation
{
    /// <summary>
    /// Instance returns the most recently constructed command. The four toggle fields are rebuilt
    /// by UpdateOptions and re-registered by PopulateCommandLine.
    /// </summary>
    [System.Runtime.InteropServices.Guid("F66E157C-A510-4E33-8AD3-1399EA65FD46")]

    [HotKeysDefinition.HotKeysDefinition("B3865D52-23DC-4ED2-9265-196207772440",
        HotKeysDefinition.DefaultModes.NoDefaultMode,
        HotKeysDefinition.UiCategory.ClayToNurbs,
        12, typeof(ClayBluePrint), "Hotkey", "HotkeyIcon", "HotkeyTitle",
        System.Windows.Forms.Keys.None, System.Windows.Forms.Keys.None)]

    public sealed class ClayBluePrint : ClayBaseCommand<ClayBluePrintViewModel>
    {
        public ClayBluePrint()
        {
            _instance = this;
        }

        private static ClayBluePrint _instance;
        public static ClayBluePrint Instance => _instance;

        ///<summary>The command name as it appears on the Rhino command line</summary>
        public override string EnglishName => Common._ClayBlueprint;

        public override string LocalName => Localize._ClayBlueprint;

        public override bool ShowPanel => true;

        /// <summary>
        /// Each interactive run gets fresh parameters here, and the view model is built on them.
        /// </summary>
        private BluePrintParameters parameters;
        private OptionToggle backOption;
        private OptionToggle sideOption;
        private OptionToggle topOption;
        private OptionToggle frontOption;
        public static void Hotkey()
        {
            // The leading ! cancels any running command before this one starts.
            App.RunScriptHelper.Run("!" + Common._ClayBlueprint, true, "");
        }

        public static Bitmap HotkeyIcon(Guid guid)
        {
            return ImageResources.ICO_CLAYOO_CREATE_BLUE_PRINT;
        }

        public static string HotkeyTitle(Guid guid)
        {
            return Localize.cBlueprint;
        }

        /// <summary>
        /// The toggle order Top, Front, Side, Back fixes the indices that RunInteractive passes to
        /// BrowseAndSetPath. Base options are added after these four.
        /// </summary>
        protected override void PopulateCommandLine()
        {
            _commandLine.ClearCommandOptions();
            
            int topOptionIndex = _commandLine.AddOptionToggle(Localize.sTop,  ref topOption);
            int frontOptionIndex = _commandLine.AddOptionToggle(Localize.sFront, ref frontOption);
             _commandLine.AddOptionToggle(Localize.sSide, ref sideOption);
            int rearOption = _commandLine.AddOptionToggle(Localize.sBack, ref backOption);
            base.PopulateCommandLine();
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // A failing base check passes its own result through.
            Result result = base.RunCommand(doc, mode);
            if (result != Result.Success)
            {
                return result;
            }

            // Scripts and macros get string prompts instead of the panel.
            if (mode != RunMode.Interactive)
            {
                return RunScripted(doc);
            }
            return RunInteractive(doc);
        }

        private void OnViewModelPropertyChanged(
             object sender, PropertyChangedEventArgs e)
        {
            // Ignored when no view model exists, or while FalseEvent is set.
            if (_viewModel == null || _viewModel.FalseEvent)
            {
                return;
            }

            // The toggles are rebuilt so their labels show the new file names before the message
            // wakes Get.
            UpdateOptions();
            GetBaseClass.PostCustomMessage(e.PropertyName);
        }

        /// <summary>
        /// Null parameters add nothing.
        /// </summary>
        private void AddBluePrint(RhinoDoc doc, BluePrintParameters bluePrintParameters)
        {
            if (bluePrintParameters != null)
            {
                
                var meshObject = new BluePrintMeshObject()
                {
                    Parameters = bluePrintParameters
                };

                // Attributes start from the document defaults, then force the Shaded display mode
                // and a wire density of 0.
                var attributes = doc.CreateDefaultAttributes();


                attributes.SetDisplayModeOverride(Rhino.Display.DisplayModeDescription.FindByName("Shaded"));
                attributes.WireDensity = 0;

                // The object is added first so it has an Id. The attributes built above are
                // applied afterwards through that Id.
                RhinoDoc.ActiveDoc.Objects.AddRhinoObject(meshObject, meshObject.GetMesh());

                // Modify the attributes on geometry that already exists in the document.
                var rc = RhinoDoc.ActiveDoc.Objects.ModifyAttributes(meshObject.Id,
                    attributes, true);

                RhinoDoc.ActiveDoc.Views.Redraw();
            }
        }

        /// <summary>
        /// Compares the extension exactly, dot included. top.jpg and top.png pass, while top.JPG,
        /// top.jpeg or a name with no extension return false.
        /// </summary>
        private bool IsSupportedImage(string path)
        {
            var extension = Path.GetExtension(path);
            
            return extension == ".jpg" || extension == ".png";
        }


        /// <summary>
        /// Replaces all four toggles. Each is on when its view has a path, with sNo as the off
        /// label. The on label is the file name with every .jpg removed, or sYes when no path is
        /// set: front.jpg reads front, front.png stays front.png. New objects replace the old ones,
        /// so PopulateCommandLine must run again for the command line to use them.
        /// </summary>
        private void UpdateOptions()
        {
            bool topPathIsEmpty = !string.IsNullOrEmpty(_viewModel.TopPath);
            bool backPathIsEmpty = !string.IsNullOrEmpty(_viewModel.BackPath);
            bool frontPathIsEmpty = !string.IsNullOrEmpty(_viewModel.FrontPath);
            bool sidePathIsEmpty = !string.IsNullOrEmpty(_viewModel.SidePath);

            topOption = new OptionToggle(topPathIsEmpty, Localize.sNo, topPathIsEmpty ? Path.GetFileName(_viewModel.TopPath).Replace(".jpg", "") : Localize.sYes);
            backOption = new OptionToggle(backPathIsEmpty, Localize.sNo, backPathIsEmpty ? Path.GetFileName(_viewModel.BackPath).Replace(".jpg", "") : Localize.sYes);


            frontOption = new OptionToggle(frontPathIsEmpty, Localize.sNo, frontPathIsEmpty ? Path.GetFileName(_viewModel.FrontPath).Replace(".jpg", "") : Localize.sYes);
            sideOption = new OptionToggle(sidePathIsEmpty, Localize.sNo, sidePathIsEmpty ? Path.GetFileName(_viewModel.SidePath).Replace(".jpg", "") : Localize.sYes);
        }

        
        /// <summary>
        /// Builds the view model and wires its events. The toggles are created before
        /// PopulateCommandLine because it passes them by reference.
        /// </summary>
        private Rhino.Commands.Result RunInteractive(RhinoDoc doc)
        {
            parameters = new BluePrintParameters();
            _viewModel = new ClayBluePrintViewModel(parameters);
            
            _viewModel.PropertyChanged += OnViewModelPropertyChanged;
            _viewModel.FalseEvent = false;
            InitCommandLine(HotkeyTitle(Guid.Empty));
            UpdateOptions();
            PopulateCommandLine();
            UI.RhinoPanels.ClayControlWpf.ShowHmi(new ClayBluePrintView(_viewModel), HotkeyTitle(Guid.Empty), HotkeyIcon(Guid.Empty));


            GetResult result = GetResult.NoResult;
            while (result != GetResult.Cancel
                  && result != GetResult.Nothing)
            {
                result = _commandLine.Get();
                if (result == GetResult.Option)
                {
                    // Option indices start at 1, so Top maps to 0, Front to 1, Side to 2 and Back
                    // to 3, in the order PopulateCommandLine added them.
                    int optionIndex = _commandLine.OptionIndex() - 1;
                    bool browsed = _viewModel.BrowseAndSetPath(optionIndex);
                    // Toggles are rebuilt and re-registered after browsing so the labels show the
                    // chosen file.
                    UpdateOptions();
                    PopulateCommandLine();
                }
                else if (result == GetResult.CustomMessage)
                {
                    // Custom messages come from OnViewModelPropertyChanged, and the returned value
                    // can end the loop.
                    result = ProcessCustomMessage();
                }
            }

            // Only Enter adds the blueprint, and Cancel leaves the document unchanged.
            if (result == GetResult.Nothing)
            {
                if (_viewModel.ViewModelParameters != null)
                {
                    AddBluePrint(doc, _viewModel.ViewModelParameters);
                }
            }

            Dispose();

            return GetCommandResult(result);
        }


        /// <summary>
        /// Asks for the Back, Side, Top and Front paths in that order. Any prompt that doesn't
        /// succeed ends with Failure and nothing is added. Each answer is written straight into the
        /// matching path field.
        /// </summary>
        private Result RunScripted(RhinoDoc doc)
        {
            BluePrintParameters scriptedParameters = new BluePrintParameters();
            
            if (RhinoGet.GetString("Backview", false, ref scriptedParameters.BackPath) != Result.Success)
            {
                return Result.Failure;
            }

            if (RhinoGet.GetString("Sideview", false, ref scriptedParameters.SidePath) != Result.Success)
            {
                return Result.Failure;
            }

            if (RhinoGet.GetString("Topview", false, ref scriptedParameters.TopPath) != Result.Success)
            {
                return Result.Failure;
            }
            
            if (RhinoGet.GetString("Frontview", false, ref scriptedParameters.FrontPath) != Result.Success)
            {
                return Result.Failure;
            }

            // A bitmap loads only when the file exists and has a supported extension. Otherwise
            // the path is kept but its image stays unset.
            if(File.Exists(scriptedParameters.BackPath) && IsSupportedImage(scriptedParameters.BackPath))
            { 
                scriptedParameters.BackImage = new Bitmap(scriptedParameters.BackPath);
            }
            

            if (File.Exists(scriptedParameters.SidePath))
            {
                if (IsSupportedImage(scriptedParameters.SidePath))
                {
                    scriptedParameters.SideImage = new Bitmap(scriptedParameters.SidePath);
                }
            }
           
            if (File.Exists(scriptedParameters.TopPath))
            {
                if (IsSupportedImage(scriptedParameters.TopPath))
                {
                    scriptedParameters.TopImage = new Bitmap(scriptedParameters.TopPath);
                }
            }
            
            if (File.Exists(scriptedParameters.FrontPath) && IsSupportedImage(scriptedParameters.FrontPath))
            {
                scriptedParameters.FrontImage = new Bitmap(scriptedParameters.FrontPath);
            }
            
            // The object is added even when none of the four images loaded.
            AddBluePrint(doc, scriptedParameters);
            
            Dispose();
            return Result.Success;
        }
    }
}
