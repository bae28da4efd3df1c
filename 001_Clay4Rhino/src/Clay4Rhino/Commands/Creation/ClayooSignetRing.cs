/*
 * Builds a signet ring from a template mesh stored in a .3dm file in the plugin folder, lets the
 * user adjust its dimensions, and adds the result to the document when the command ends with
 * Nothing. RunCommand reads the template's first object into a clay object, plus a parameter
 * dictionary from its user data, and builds the model, the view model and one command-line double
 * option per dimension. The dimensions can be edited in three places: the command line, the WPF
 * panel and on-screen gumballs, and the last two exist only in interactive mode. All three are
 * kept in step through the view model, whose FalseEvent flag, while true, makes OnPropertyChanged
 * return early so that batches of writes do not echo back. A view-model change posts a custom
 * message, and the Get loop then processes it and repositions the gumballs.
 */
using ClayKernel;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Clay4Rhino.App;
using static Clay4Rhino.App.Settings;
using Clay4Rhino.DocObjects;
using Rhino;
using Rhino.DocObjects.Custom;
using Clay4Rhino.Gumballs;
using Rhino.FileIO;
using Clay4Rhino.UI.RhinoPanels;
using System;

namespace Clay4Rhino.Commands.Creation
{
    [System.Runtime.InteropServices.Guid("e42c9c31-b6f6-4f64-b767-3d9f5225fc16")]    
    [HotKeysDefinition.HotKeysDefinition("BFF6CA1D-1F89-4DF9-B2C9-0DAC04F33476", HotKeysDefinition.DefaultModes.None, HotKeysDefinition.UiCategory.Creation, 10, typeof(ClayooSignetRing), "Hotkey", nameof(HotkeyIcon), nameof(HotkeyTitle), System.Windows.Forms.Keys.None, System.Windows.Forms.Keys.None)]
    public sealed class ClayooSignetRing : ClayBaseCommand<SignetRingViewModel>
    {
        #region Variables
        /// <summary>
        /// Each constructor call overwrites this, so Instance returns the most recently constructed
        /// command.
        /// </summary>
        static ClayooSignetRing _instance;

        /// <summary>
        /// These options are created by CreateOptions from the loaded model and are then registered
        /// by PopulateCommandLine, so they hold no value until RunCommand has read a template.
        /// </summary>
        OptionDouble _diameterOption;
        OptionDouble _sealWidthOption;
        OptionDouble _sealDepthOption;
        OptionDouble _moveCornerWidthOption;
        OptionDouble _moveCornerDepthOption;
        OptionDouble _topWidthOption;
        OptionDouble _topThicknessOption;
        OptionDouble _shoulderWidthOption;
        OptionDouble _shoulderThicknessOption;
        OptionDouble _middleWidthOption;
        OptionDouble _middleThicknessOption;
        OptionDouble _bottomWidthOption;
        OptionDouble _bottomThicknessOption;

        /// <summary>
        /// The gumballs exist only in interactive mode: AddGumballs creates them and
        /// DisposeGumballs nulls them.
        /// </summary>
        GumballProfile2D _sealProfile;
        /// <summary>
        /// The corner gumball is a plane gumball rather than a 2D profile, and OnMoveCornerChange
        /// turns its drags into corner width and depth changes.
        /// </summary>
        GumballOnPlane _moveCornerProfile;
        GumballProfile2D _topProfile;
        GumballProfile2D _shoulderProfile;
        GumballProfile2D _middleProfile;
        GumballProfile2D _bottomProfile;      

        SignetRingModel _signetRingModel;
        /// <summary>
        /// A corner drag sets this to true so that the next UpdateGumballs leaves the corner
        /// gumball where it was dropped, clearing the flag instead of repositioning it.
        /// </summary>
        bool _moveCorner = false;
        #endregion

        public ClayooSignetRing()
        {
            _instance = this;
        }
        public static ClayooSignetRing Instance => _instance;
        public override string EnglishName => LocalizationGlobal.Localization.Common._ClaySignetRing;
        public override string LocalName => LocalizationGlobal.Localization.Localize._ClaySignetRing;
        public override bool ShowPanel => true;

        /// <summary>
        /// Runs a script that loads the Clayoo tab and starts the create command under this
        /// command's common name.
        /// </summary>
        public static void Hotkey()
        {
            RunScriptHelper.Run("! _ClayooLoadTab Clayoo _Create " + LocalizationGlobal.Localization.Common._ClaySignetRing, true, "");
        }

        public static System.Drawing.Bitmap HotkeyIcon(Guid guid)
        {
           return global::Gumballs.ImageResources.ICO_CLAYOO_CREATE_SIGNET_RING;
        }

        public static string HotkeyTitle(Guid guid)
        {
            return LocalizationGlobal.Localization.Localize.cSignetRing;
        }

        /// <summary>
        /// Create all the command line options, and the value for each one
        /// </summary>
        protected override void PopulateCommandLine()
        {
            // Clearing first means that a repeated call rebuilds the option list instead of
            // appending to it.
            _commandLine.ClearCommandOptions();
            // This needs the options from CreateOptions, so RunCommand calls CreateOptions first.
            // The diameter keeps its raw localized name, while every other option passes through
            // ToCommandLineName.
            _commandLine.AddOptionDouble(LocalizationGlobal.Localization.Localize.sDiameter, ref _diameterOption);


            _commandLine.AddOptionDouble(ToCommandLineName(LocalizationGlobal.Localization.Localize.sSeal_Width), ref _sealWidthOption);            
            _commandLine.AddOptionDouble(ToCommandLineName(LocalizationGlobal.Localization.Localize.sSeal_Depth), ref _sealDepthOption);
            // The two corner options were created without a lower limit, so they accept negative
            // values, unlike the other options.
            _commandLine.AddOptionDouble(ToCommandLineName(LocalizationGlobal.Localization.Localize.sCorner_Width), ref _moveCornerWidthOption);
            _commandLine.AddOptionDouble(ToCommandLineName(LocalizationGlobal.Localization.Localize.sCorner_Depth), ref _moveCornerDepthOption);
            _commandLine.AddOptionDouble(ToCommandLineName(LocalizationGlobal.Localization.Localize.sTop_Width), ref _topWidthOption);
            _commandLine.AddOptionDouble(ToCommandLineName(LocalizationGlobal.Localization.Localize.sTop_Thickness), ref _topThicknessOption);

            _commandLine.AddOptionDouble(ToCommandLineName(LocalizationGlobal.Localization.Localize.sShoulder_Width), ref _shoulderWidthOption);
            _commandLine.AddOptionDouble(ToCommandLineName(LocalizationGlobal.Localization.Localize.sShoulder_Thickness), ref _shoulderThicknessOption);
            _commandLine.AddOptionDouble(ToCommandLineName(LocalizationGlobal.Localization.Localize.sMiddle_Width), ref _middleWidthOption);
            _commandLine.AddOptionDouble(ToCommandLineName(LocalizationGlobal.Localization.Localize.sMiddle_Thickness), ref _middleThicknessOption);
            _commandLine.AddOptionDouble(ToCommandLineName(LocalizationGlobal.Localization.Localize.sBottom_Width), ref _bottomWidthOption);
            _commandLine.AddOptionDouble(ToCommandLineName(LocalizationGlobal.Localization.Localize.sBottom_Thickness), ref _bottomThicknessOption);
            
        }

        /// <summary>
        /// Method to run the command
        /// </summary>
        /// <param name="doc">The document</param>
        /// <param name="mode">Wether in script or normal mode</param>
        /// <returns></returns>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {           
            // Any base result other than Success is reported as Failure.
            if (base.RunCommand(doc, mode) != Result.Success)
                return Result.Failure;

            // If the template file is missing, or it contains no objects, the loading error is
            // printed, the command is disposed and the command fails.
            string path = Path.Combine(ClaySettings.PluginFolder, ".data", "signetRingTemplate.3dm");
            if (!File.Exists(path))
            {
                RhinoApp.WriteLine(LocalizationGlobal.Localization.Localize.sError_Loading_Ring);
                Dispose();
                return Result.Failure;
            }

            var file = File3dm.Read(path);
            if(file.Objects.Count < 1)
            {
                RhinoApp.WriteLine(LocalizationGlobal.Localization.Localize.sError_Loading_Ring);
                Dispose();
                return Result.Failure;
            }
            
            // Only the first object of the template file is read.
            var objEnumartor = file.Objects.GetEnumerator();
            objEnumartor.MoveNext();
            var geo = objEnumartor.Current.Geometry;
            // Without the template key no model is built here, and if _signetRingModel is still
            // null the check below fails the command.
            if (geo.UserDictionary.ContainsKey(SignetRingTemplateSerializer.LookupText))
            {
                // The cast gives null for geometry that is not a mesh, and a null clay object
                // fails the command after the file is released.
                ClayObjectBase _model = global::Gumballs.ClayMeshBuilder.ReadClayObject(geo as Mesh, ClaySettings.SmoothLevel);
                if (_model == null)
                {
                    file.Dispose();
                    Dispose();
                    return Result.Failure;
                }
                // The key's value is cast to byte[] and decoded into named integer lists, which
                // together with the primitive clay parameterize the ring model.
                Dictionary<string, List<int>> parameters = GetValuesFromDic(geo.UserDictionary[SignetRingTemplateSerializer.LookupText] as byte[]);
                _signetRingModel = new SignetRingModel(_model.PrimitiveClay, parameters);
            }

            file.Dispose();

            if (_signetRingModel == null)
            {
                Dispose();
                return Result.Failure;
            }

            // The order matters: the view model wraps the model, CreateOptions reads the model's
            // values, and PopulateCommandLine registers the options that CreateOptions created.
            _viewModel = (new SignetRingViewModel(_signetRingModel));
           

            InitCommandLine(LocalizationGlobal.Localization.Localize.cSignetRing);
            CreateOptions(_signetRingModel);

            PopulateCommandLine();
            // add gumballs            
            if (mode == RunMode.Interactive)
            {
                // Scripted runs get neither the panel nor gumballs and are driven by the command
                // line alone.
                ClayControlWpf.ShowHmi(new SignetRingView(_viewModel), LocalizationGlobal.Localization.Localize.cSignetRing, global::Gumballs.ImageResources.ICO_CLAYOO_CREATE_SIGNET_RING);
                AddGumballs();                
            }

            // The handler is attached and FalseEvent is cleared before UpdateCommandLines, so the
            // Diameter assignment at its end can already reach OnPropertyChanged.
            _viewModel.PropertyChanged += OnPropertyChanged;
            _viewModel.FalseEvent = false;
            UpdateCommandLines();
            // The value starts at NoResult so that the loop body runs at least once.
            var res = GetResult.NoResult;

            // Main Event Loop
            while (res != GetResult.Cancel && res != GetResult.Nothing)
            {
                // The loop ends on Cancel or Nothing. When an option is picked, its value is
                // pushed into the view model. A custom message comes from PostCustomMessage in
                // OnPropertyChanged.
                res = _commandLine.Get();

                // Plan command has an option
                if (res == GetResult.Option)
                {
                    UpdateCommandLines();
                }
                else
                {
                    // Custom message recived
                    if (res == GetResult.CustomMessage)
                    {                        
                        // ProcessCustomMessage's result replaces res, so processing a message can
                        // itself end the loop.
                        res = ProcessCustomMessage();
                        if (mode == RunMode.Interactive)
                        {
                            UpdateGumballs();
                        }
                    }
                }
                RhinoDoc.ActiveDoc.Views.Redraw();               
            }
            // Only Nothing commits the result: the first clay object is cast and added to the
            // active document, while Cancel discards it.
            if (res == GetResult.Nothing)
            {
                if(_viewModel?.ClayObjects != null)
                {
                    RhinoDoc.ActiveDoc.Objects.AddRhinoObject((CustomMeshObject)_viewModel.ClayObjects[0]);
                }
            }
            // Gumballs were only created in interactive mode, so they are only disposed in that
            // mode.
            if(mode == RunMode.Interactive)
            {
                DisposeGumballs();
            }
            Dispose();
            _commandLine.Dispose();
            // The final GetResult is mapped to the command result.
            return GetCommandResult(res);
            
        }

        /// <summary>
        /// Update the values of each command option
        /// </summary>
        private void UpdateCommandLines()
        {
            // FalseEvent is saved and then raised, so OnPropertyChanged ignores the twelve
            // assignments below. It is restored before Diameter, so only that last write can run
            // the handler, which syncs every option and posts a single custom message.
            var falseEvent = _viewModel.FalseEvent;
            _viewModel.FalseEvent = true;
            _viewModel.SealWidth = _sealWidthOption.CurrentValue;
            _viewModel.SealDepth = _sealDepthOption.CurrentValue;
            _viewModel.CornerWidth = _moveCornerWidthOption.CurrentValue;
            _viewModel.CornerDepth = _moveCornerDepthOption.CurrentValue;
            _viewModel.TopWidth = _topWidthOption.CurrentValue;
            _viewModel.TopThickness = _topThicknessOption.CurrentValue;
            _viewModel.ShoulderWidth = _shoulderWidthOption.CurrentValue;
            _viewModel.ShoulderThickness = _shoulderThicknessOption.CurrentValue;
            _viewModel.MiddleWidth = _middleWidthOption.CurrentValue;
            _viewModel.MiddleThickness =_middleThicknessOption.CurrentValue;
            _viewModel.BottomWidth = _bottomWidthOption.CurrentValue;
            _viewModel.BottomThickness = _bottomThicknessOption.CurrentValue;
            _viewModel.FalseEvent = falseEvent;
            _viewModel.Diameter = _diameterOption.CurrentValue;
        }

        /// <summary>
        /// Create a OptionDouble for diferent values 
        /// </summary>
        /// <param name="signetRingModel"></param>
        private void CreateOptions(SignetRingModel signetRingModel)
        {
            // The diameter starts at twice the model radius, so radius 9 gives 18. The remaining
            // options, apart from the two corner options, get a lower limit of 0.
            _diameterOption = new OptionDouble(signetRingModel.Radius * 2, true, 0);
            _sealWidthOption = new OptionDouble(signetRingModel.SealWidth, true, 0);
            _sealDepthOption = new OptionDouble(signetRingModel.SealDepth, true, 0);
            _moveCornerWidthOption = new OptionDouble(signetRingModel.MoveCornerWidth);
            _moveCornerDepthOption = new OptionDouble(signetRingModel.MoveCornerDepth);
            _topWidthOption = new OptionDouble(signetRingModel.TopWidth, true, 0);
            _topThicknessOption = new OptionDouble(signetRingModel.TopThickness, true, 0);
            _shoulderWidthOption = new OptionDouble(signetRingModel.ShoulderWidth, true, 0);
            _shoulderThicknessOption = new OptionDouble(signetRingModel.ShoulderThickness, true, 0);
            _middleWidthOption = new OptionDouble(signetRingModel.MiddleWidth, true, 0);
            _middleThicknessOption = new OptionDouble(signetRingModel.MiddleThickness, true, 0);
            _bottomWidthOption = new OptionDouble(signetRingModel.BottomWidth, true, 0);
            _bottomThicknessOption = new OptionDouble(signetRingModel.BottomThickness, true, 0);
        }

        /// <summary>
        /// Null items are skipped. A name that appears twice makes Dictionary.Add throw an
        /// ArgumentException.
        /// </summary>
        private Dictionary<string, List<int>> GetValuesFromDic(byte []bytes)
        {
            Dictionary<string, List<int>> parameters = new Dictionary<string, List<int>>();
            var dictionary = SignetRingTemplateSerializer.DeserializeTemplate(bytes);

            foreach (var item in dictionary.Items)
            {
                if (item == null)
                    continue;
                parameters.Add(item.Name, item.Values.ToList());
            }
            return parameters;
        }

        /// <summary>
        /// This copies view-model values into the command-line options and then posts the changed
        /// property's name as a custom message, which the Get loop receives as CustomMessage.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_viewModel.FalseEvent)
                return;
            _sealWidthOption.CurrentValue = _viewModel.SealWidth;
            _sealDepthOption.CurrentValue = _viewModel.SealDepth;

            // Unless the change came from a corner move, corner width and depth are reset to their
            // saved values. FalseEvent is raised around these writes so they do not re-enter this
            // handler.
            if (!_viewModel.Parameters.MoveCorner)
            {
                _viewModel.FalseEvent = true;
                _viewModel.CornerWidth = _viewModel.SavedCornerWidth;
                _viewModel.CornerDepth = _viewModel.SavedCornerDepth;
                _viewModel.FalseEvent = false;
            }
            // The flag is cleared so that it covers only this one change.
            _viewModel.Parameters.MoveCorner = false;
            _moveCornerWidthOption.CurrentValue = _viewModel.CornerWidth;
            _moveCornerDepthOption.CurrentValue = _viewModel.CornerDepth;
            _topWidthOption.CurrentValue = _viewModel.TopWidth;
            _topThicknessOption.CurrentValue = _viewModel.TopThickness;
            _shoulderWidthOption.CurrentValue = _viewModel.ShoulderWidth;
            _shoulderThicknessOption.CurrentValue = _viewModel.ShoulderThickness;
            _middleWidthOption.CurrentValue = _viewModel.MiddleWidth;
            _middleThicknessOption.CurrentValue = _viewModel.MiddleThickness;
            _bottomWidthOption.CurrentValue = _viewModel.BottomWidth;
            _bottomThicknessOption.CurrentValue = _viewModel.BottomThickness;
            _diameterOption.CurrentValue = _viewModel.Diameter;
            // Because this runs only when FalseEvent is false, each guarded batch of writes posts
            // at most one message.
            GetBaseClass.PostCustomMessage(e.PropertyName);            
        }

        /// <summary>
        /// This does nothing until AddGumballs has created the top profile, and again after
        /// DisposeGumballs has nulled it.
        /// </summary>
        private void UpdateGumballs()
        {            

            if (_topProfile != null)
            {
                // Profiles are used by index: 0 seal, 1 corner, 2 top, 3 shoulder, 4 middle and 5
                // bottom, so at least six curves and planes are needed.
                global::Gumballs.ReplayStateFactory.GetProfiles(_viewModel.Parameters, out List<Curve> curves, out List<Plane> planes);
                _sealProfile?.SetValues(curves[0], planes[0]);
                if (!_moveCorner)
                {
                    // The corner gumball sits at plane 1's origin shifted by minus CornerWidth in
                    // X and minus CornerDepth in Y. For example, origin (5,3,0) with width 1 and
                    // depth 0.5 gives (4,2.5,0).
                    var newPlane = new Plane(
                    new Point3d(
                        planes[1].Origin.X - _viewModel.CornerWidth,
                        planes[1].Origin.Y - _viewModel.CornerDepth,
                        planes[1].Origin.Z
                        ), planes[1].Normal);

                    _moveCornerProfile.SetOrigin(newPlane.Origin);
                    _moveCornerProfile.CurrentPlane = newPlane;
                }
                else
                {
                    _moveCorner = false;
                }

                _topProfile?.SetValues(curves[2], planes[2]);
                // The top gumball's X is shifted out by the seal thickness, and OnGumballChange
                // subtracts it again when it derives TopThickness.
                _topProfile.X += _viewModel.Parameters.SealThickness;
                _shoulderProfile?.SetValues(curves[3], planes[3]);
                _middleProfile?.SetValues(curves[4], planes[4]);
                _bottomProfile?.SetValues(curves[5], planes[5]);
            }

        }

        #region Gumballs

        private void AddGumballs()
        {
            // Every gumball is created enabled and placed by UpdateGumballs, and the change
            // handlers are attached only after that first placement.
            _sealProfile = new GumballProfile2D()
            {
                Enabled = true
            };
            _topProfile = new GumballProfile2D()
            {
                Enabled = true
            };
            _shoulderProfile = new GumballProfile2D()
            {
                Enabled = true
            };
            _middleProfile = new GumballProfile2D()
            {
                Enabled = true
            };
            _bottomProfile = new GumballProfile2D()
            {
                Enabled = true
            };
            _moveCornerProfile = new GumballOnPlane(Plane.WorldXY)
            {
                Enabled = true
            };
            UpdateGumballs();
            _sealProfile.OnChange += OnGumballChange;
            _topProfile.OnChange += OnGumballChange;
            _shoulderProfile.OnChange += OnGumballChange;
            _middleProfile.OnChange += OnGumballChange;
            _bottomProfile.OnChange += OnGumballChange;
            _moveCornerProfile.OnChange += OnMoveCornerChange;
        }

        /// <summary>
        /// Each gumball is disabled, unsubscribed, disposed and nulled. Nulling _topProfile turns
        /// any later UpdateGumballs into a no-op.
        /// </summary>
        private void DisposeGumballs()
        {
            // gumballs
            DisposeGumball(_sealProfile);
            _sealProfile = null;

            if (_moveCornerProfile != null)
            {
                _moveCornerProfile.Enabled = false;
                _moveCornerProfile.OnChange -= OnMoveCornerChange;
                _moveCornerProfile.Dispose();
                _moveCornerProfile = null;
            }

            DisposeGumball(_topProfile);
            _topProfile = null;

            DisposeGumball(_shoulderProfile);
            _shoulderProfile = null;

            DisposeGumball(_middleProfile);
            _middleProfile = null;

            DisposeGumball(_bottomProfile);
            _bottomProfile = null;
        }

        /// <summary>
        /// A null gumball is ignored, so calling this again after disposal has no effect.
        /// </summary>
        private void DisposeGumball(GumballProfile2D gumball)
        {
            if (gumball == null)
                return;
            gumball.Enabled = false;
            gumball.OnChange -= OnGumballChange;
            gumball.Dispose();
        }

        /// <summary>
        /// The drag distance is doubled, so moving the gumball 0.5 in X adds 1 to the corner width.
        /// FalseEvent stays true for the width change, so only the depth change can run
        /// OnPropertyChanged. The gumball's origin is then re-anchored at its current plane origin.
        /// </summary>
        private void OnMoveCornerChange(object sender, EventArgs e)
        {
            _moveCorner = true;
            _viewModel.FalseEvent = true;
            _viewModel.AddToCornerWidth(_moveCornerProfile.DistanceMovedToX() * 2);
            _viewModel.FalseEvent = false;
            _viewModel.AddToCornerDepth(_moveCornerProfile.DistanceMovedToY() * 2);
            _moveCornerProfile.SetOrigin(_moveCornerProfile.CurrentPlane.Origin);
        }

        /// <summary>
        /// Widths are twice the profile Y, so Y 4 gives width 8. Seal width and depth are twice X
        /// and Y. Thicknesses are X, except the top, which subtracts the seal thickness. Only the
        /// final BottomThickness write runs outside FalseEvent and can trigger OnPropertyChanged.
        /// </summary>
        private void OnGumballChange(object sender, EventArgs e)
        {
            _viewModel.FalseEvent = true;
            _viewModel.SealWidth = _sealProfile.X * 2;
            _viewModel.SealDepth = _sealProfile.Y * 2;
            _viewModel.TopWidth = _topProfile.Y * 2;
            _viewModel.TopThickness = _topProfile.X - _viewModel.Parameters.SealThickness;
            _viewModel.ShoulderWidth = _shoulderProfile.Y * 2;
            _viewModel.ShoulderThickness = _shoulderProfile.X;
            _viewModel.MiddleWidth = _middleProfile.Y * 2;
            _viewModel.MiddleThickness = _middleProfile.X;
            _viewModel.BottomWidth = _bottomProfile.Y * 2;
            _viewModel.FalseEvent = false;
            _viewModel.BottomThickness = _bottomProfile.X;
        }

        #endregion
    }
}
