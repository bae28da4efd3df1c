using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;
using Rhino.Runtime;
using Clayoo.Kernel.Sculpt;
using System.IO;
using System.Globalization;
using System.Threading;
using Clayoo.Commandos.Toolbar;
using LocalizationGlobal.Localization;
using Clayoo.Commandos.About;
using IXVANOR.Analytics;
using System.Drawing;
using Clayoo.Commandos.UserFolder;
using Clay4Rhino.UI.CustomUserControls.Hotkeys;
using System.Reflection;
using IXVANOR;
using Clay4Rhino.UI.RhinoPanels;
using IXVANORRhino.Network;
using Clayoo.Commandos.Elements;
using Clayoo.Commandos.Options;
using HotKeys;
using static Clay4Rhino.App.Settings;
using Clay4Rhino.DocObjects;
using IXVANOR.Product;
using IXVANOR.Updater;
using IXVANOR.UI;
using Clay4Rhino.Commands;
using RhinoEmboss.UI.Controls;
using Rhino.Display;
using Rhino.UI;

namespace Clayoo
{
    ///<summary>
    /// <para>Every RhinoCommon .rhp assembly must have one and only one PlugIn-derived
    /// class. DO NOT create instances of this class yourself. It is the
    /// responsibility of Rhino to create an instance of this class.</para>
    /// <para>To complete plug-in information, please also see all PlugInDescription
    /// attributes in AssemblyInfo.cs (you might need to click "Project" ->
    /// "Show All Files" to see it in the "Solution Explorer" window).</para>
    ///</summary>
    public class ClayooPlugIn : PlugIn
    {
        public readonly string CustomUserFolder;
        internal EventHelper AnalyticsHelper;
        internal ClientSocket NetworkClient;
        internal HotKeysManager HotKeys;
        internal LicenseManager Licensing;

        private const string RegSubFolderHardware = "Hardware";
        private const string RegSubFolderViewsMode = "ViewMode";
        private const string ResourcesPath = "ElleVel\\ClayooRhino6\\2\\Resources";
        private const string DocumentsUserFolder = "ElleVel\\ClayooRhino6\\2\\User";

        public const string DisplayModeSculptId = "00e2c039-6013-46c2-bbc0-84ffcff35302";

        static ClayooPlugIn LastPlugInObject;
        readonly IxvanorProduct _mainPackageProduct;
        
        Dictionary<Guid, Command> _commands;
        readonly string _applicationPath;
        readonly string _originalUserFolderPath;
        readonly string _applicationToolbarFilePath;
        readonly string _userFolderPath;
        RhinoDoc _activeRhinoDoc;
        bool _undostatus;
        Scene _scene;
        #region private

        bool _getProduct = true;
        private readonly Dictionary<Guid, CommandRecord> _commandsUsed = new Dictionary<Guid, CommandRecord>();

        public ClayooPlugIn()
        {
            // Culture is set first so every localized string read later in the constructor and
            // during load follows Rhino's language setting.
            InitLocalization();
            LastPlugInObject = this;
            
            var appdataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            _userFolderPath = Path.Combine(appdataFolder, DocumentsUserFolder);
            CustomUserFolder = Path.Combine(appdataFolder, ResourcesPath);
            
            // This depends on _userFolderPath already being set, since UserFolder returns that
            // field.
            var toolbarFilePath = Path.Combine(UserFolder, "ClayooToolbars", "Clayoo2Resources");
            _applicationPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // This uses _applicationPath, so it must stay after the line above.
            _originalUserFolderPath = Path.Combine(ThePlugIn.ApplicationPath, "ResourcesFiles", "User");
            _applicationToolbarFilePath = toolbarFilePath;
            _commands = new Dictionary<Guid, Command>();
            
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            // When the assembly version calls for it, the user folder is reset. Legacy files are
            // then migrated on every construction, whether or not a reset happened.
            CheckVersionUser(version);
            _mainPackageProduct = new IxvanorProduct("Clayoo 2 for Rhino", version.ToString());
        }

        public static String RegFolder
        {
            get
            {
                return @"SOFTWARE\DalvoZa\Clayoo2";
            }
        }

        public static ClayooPlugIn ThePlugIn
        {
            get
            {
                return LastPlugInObject;
            }
        }

        public string ApplicationPath
        {
            get { return _applicationPath; }
        }

        public override PlugInLoadTime LoadTime
        {
            get { return PlugInLoadTime.WhenNeededIgnoreDockingBars; }
        }

        public string OriginalUserFolder
        {
            get { return _originalUserFolderPath; }
        }

        public string ToolbarFile
        {
            get { return _applicationToolbarFilePath; }
        }

        public string UserFolder
        {
            get { return _userFolderPath; }
        }

        internal IxvanorProduct ProductInfo
        {
            get { return _mainPackageProduct; }
        }

        /// <summary>Gets the scene.</summary>
        internal Scene SculptScene
        {
            get
            {
                if (_activeRhinoDoc == null)
                    _activeRhinoDoc = RhinoDoc.ActiveDoc;
                // The scene is created lazily, so even reading Enabled creates one. After
                // OnDocumentChanged clears _scene, the next read builds a fresh scene.
                return _scene ?? (_scene = new Scene());
            }
            set { _scene = value; }
        }

        void ConfigureWebsocket()
        {
            var clientName = StringLookup.GetString(63);
            NetworkClient = new ClayooClientSocket(_mainPackageProduct, clientName);
            NetworkClient.SetListeners(Licensing.GetAccountId(), Licensing.GetAccessToken());
        }

        internal void ResetToolbarIfNeeded()
        {
            // The Theme Studio skin, a dark theme, restricted subdivision and offline installs all
            // close the toolbars. Only the remaining case rewrites the toolbar file.
            if (Skin.ActiveSkin.ToString().Contains("Theme Studio"))
                ClayToolbarReset.CloseClayToolbars();
            else if (EnvironmentChecks.IsDarkThemeActive()
                      ||
                      LicenseChecks.SubdivisionChecks.IsRestricted()
                      ||
                      EnvironmentChecks.IsOfflineInstall())
                ClayToolbarReset.CloseClayToolbars();
            else
                ClayToolbarReset.ResetToolbarFile(false);
        }
        #endregion

        protected override void CreateCommands()
        {
            base.CreateCommands();
            try
            {
                // If GetTypes throws while loading one assembly, the assemblies after it in this
                // list are not registered. The loader messages are only written to the command
                // line.
                RegisterCommandClasses(nameof(Clayoo));
                RegisterCommandClasses(nameof(Clay4Rhino));
                RegisterCommandClasses(nameof(RhinoEmboss));
            }
            catch (ReflectionTypeLoadException ex)
            {
                RhinoApp.WriteLine(ex.Message);
                foreach (var loaderException in ex.LoaderExceptions)
                    RhinoApp.WriteLine(loaderException.Message);
            }
        }

        private void RegisterCommandClasses(string name)
        {
            var asm = Assembly.Load(name);
            var types = asm.GetTypes();
            foreach (var type in types)
            {
                // Only Command subclasses are considered. Each one is instantiated before the
                // sealed check, so constructors of non-sealed commands still run, although those
                // commands are never registered.
                if (!type.IsSubclassOf(typeof(Command))) continue;
                try
                {
                    var command = asm.CreateInstance(type.FullName) as Command;
                    if (!type.IsSealed) continue;
                    RegisterCommand(command);
                    // Add throws on a duplicate command Id after RegisterCommand has already run.
                    // The catch below swallows that exception, just like constructor failures.
                    _commands.Add(command.Id, command);
                }
                catch (Exception)
                {
                    //skip all non registered commands
                    //any TypeLoadException gets launched from here
                }
            }
        }

        protected override LoadReturnCode OnLoad(ref string message)
        {
            // Load is refused on 32-bit processes before licensing or any other setup is touched.
            if (!Environment.Is64BitProcess)
            {
                message = Localize.sClayoo_run_64b;
                return LoadReturnCode.ErrorShowDialog;
            }
            
            RhinoApp.WriteLine(Localize.sWelcome_to_Clayoo__0__, Version.ToString(CultureInfo.InvariantCulture));
            // Licensing must exist before InitPlugins, because ReloadLicense, CreateHotKeysManager
            // and ConfigureWebsocket all read it.
            InitLicenseManager();

            if (Licensing.IsWizardFinished())
                Licensing.StartAccountWizard();
            InitPlugins();
            return base.OnLoad(ref message);
        }

        protected override void OptionsDialogPages(List<OptionsDialogPage> pages)
        {
            var clayooRoot = new ClayOptionsPage();
            var licensePage = new LicenseOptionsPage(StringLookup.GetString(141),
                new AccountManager.UI.LicenseOptionsUC(Licensing,
                    ImageResources.Clayoo_Logo, StringLookup.GetString(168),
                    CheckLicense,
                    ReloadLicense,
                    null), false);
            var hotkeys = new HotkeysOptionsPage();
            var analytics = new AnalyticsOptionsPage();
            clayooRoot.Children.Add(licensePage);
            clayooRoot.Children.Add(hotkeys);
            clayooRoot.Children.Add(analytics);
            clayooRoot.Children.Add(new EmbossOptions.TextureManagerOptionsPage());
            pages.Add(clayooRoot);
            base.OptionsDialogPages(pages);
        }

        static void RegisterRhinoPanels()
        {
            Panels.RegisterPanel(ThePlugIn, typeof(ClayControlWpf), Localize.sClayoo, ImageResources.clayoo2_icon);
            Panels.RegisterPanel(ThePlugIn, typeof(SelectionSetsControlWpf), Localize.sClayoo + " / " + Localize.sSelection_Sets, ImageResources.Clayoo_sets);
            Panels.RegisterPanel(ThePlugIn, typeof(RhinoEmbossControl), Localize.sEmboss, EmbossOptions.IconResources.RhinoEmboss);
        }
        private static void InitLocalization()
        {
            var langId = Rhino.ApplicationSettings.AppearanceSettings.LanguageIdentifier;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(langId);
        }

        private void SendStatistics()
        {
            var product = _mainPackageProduct;
            var updateChannel = Clay4Rhino.App.Settings.ClaySettings.ReleaseCandidate ? StringLookup.GetString(265) : StringLookup.GetString(252);
            var request = new DataUpdaterRequest(product, updateChannel, RhinoApp.Version.Major);
            IxvanorUpdater.CheckUpdates(UpdaterType.Manual, request, result =>
            {
                if (result.Result != StringLookup.GetString(473)) return;
                if (!result.Data.NewVersionAvailable) return;
                var myAlert = new AlertCustom(result.Data.Product, ImageResources.Clayoo_Logo, result.Data.Url);
                myAlert.Show(RhinoApp.MainApplicationWindow);
            });
        }

        private void OnLeaseChanged(LicenseLeaseChangedEventArgs args, out Icon icon)
        {
            icon = ImageResources.clayoo2_icon;
        }

        private void CheckLicense()
        {
            if (Licensing.IsLicenseValid())
            {
                // The packaging dialog is offered only while _getProduct is true. Once the license
                // becomes valid after the dialog, the flag is cleared and the dialog is not
                // offered again in this session.
                if (Licensing.CanOfferPackages() && _getProduct)
                {
                    DialogHelper.ShowDialog(new PackagingDialog(Licensing, ImageResources.packaging_clayoo));
                    if (Licensing.IsLicenseValid())
                    {
                        _getProduct = false;
                        return;
                    }
                }
            }
            else
            {
                LicenseSelectDialog selectDialog;
                // The dialog opens in sign-in mode until the account wizard has finished, and in
                // license selection mode afterwards.
                if (!Licensing.IsWizardFinished())
                    selectDialog = new LicenseSelectDialog(Licensing, _mainPackageProduct, LicenseSelectDialog.LicenseSelectMode.SignIn, ImageResources.SELECT_LICENSE_CLAYOO_LOGO);
                else
                    selectDialog = new LicenseSelectDialog(Licensing, _mainPackageProduct, LicenseSelectDialog.LicenseSelectMode.SelectLicense, ImageResources.SELECT_LICENSE_CLAYOO_LOGO);
                DialogHelper.ShowDialog(selectDialog);

                if (Licensing.User.IsSignedIn())
                    Licensing.StartAccountWizard();

                // If the selection dialog produced a valid license, the packaging offer below is
                // skipped.
                if (Licensing.IsLicenseValid())
                    return;

                if (Licensing.IsWizardFinished())
                {
                    if (!Licensing.IsLicenseValid() && _getProduct)
                        DialogHelper.ShowDialog(new PackagingDialog(Licensing, ImageResources.packaging_clayoo));
                    if (Licensing.IsLicenseValid())
                        _getProduct = false;
                }
            }
        }

        private void CheckVersionUser(Version executingAssemblyVersion)
        {
            if (UserFolderCopier.IsUpdateNeeded(executingAssemblyVersion))
                ClayResetUserFolder.ResetUserFolder(executingAssemblyVersion.ToString());
            LegacyFileMigrator.MigrateLegacyFiles();
        }

        private void SubscribeCommandEvents(bool subscribe)
        {
            if (subscribe)
            {
                Command.BeginCommand += Command_BeginCommand;
                Command.EndCommand += Command_EndCommand;
                RhinoDoc.BeginSaveDocument += RhinoDoc_BeginSaveDocument;
                RhinoDoc.EndSaveDocument += RhinoDoc_EndSaveDocument;
                RhinoDoc.EndOpenDocument += RhinoDoc_EndOpenDocument;
                RhinoDoc.NewDocument += RhinoDoc_NewDocument;
            }
            else
            {
                Command.BeginCommand -= Command_BeginCommand;
                Command.EndCommand -= Command_EndCommand;
                RhinoDoc.BeginSaveDocument -= RhinoDoc_BeginSaveDocument;
                RhinoDoc.EndSaveDocument -= RhinoDoc_EndSaveDocument;
                RhinoDoc.EndOpenDocument -= RhinoDoc_EndOpenDocument;
                RhinoDoc.NewDocument -= RhinoDoc_NewDocument;
            }
        }

        private void CreateHotKeysManager()
        {
            // The manager is created once. Later calls keep the existing instance and its
            // bindings.
            if (ThePlugIn.HotKeys == null)
            {
                var rootPath = ClaySettings.HotkeyConfigActive;
                ThePlugIn.HotKeys = new HotKeysManager(ThePlugIn.GetCommands(), HotkeysViewModel.GetCurrentPath(rootPath));
                Gumballs.SelectionCallback.Instance.Hotkeys = HotKeys;
            }
        }


        private void InitPlugins()
        {
            ReloadLicense();
            RegisterRhinoPanels();
            CheckOrImportDisplayModes();
            ResetToolbarIfNeeded();

            CreateHotKeysManager();

            SubscribeCommandEvents(true);
            // Restricted or offline installs never check for updates or open the network client.
            // NetworkClient can therefore stay null, which OnShutdown allows for.
            if (!LicenseChecks.SubdivisionChecks.IsRestricted() && !EnvironmentChecks.IsOfflineInstall())
            {
                SendStatistics();
                ConfigureWebsocket();
            }
        }

        /// <summary>
        /// Initializes the license account
        /// </summary>
        private void InitLicenseManager()
        {
            
            Licensing = new LicenseManager(AccountColor.AccountDefault, _mainPackageProduct);

            // The analytics helper is built only in response to this event, so AnalyticsHelper
            // stays null until an account change fires.
            Licensing.UserChanged += OnAccountChanged;

            Gumballs.SelectionCallback.Instance.Licensing = Licensing;
            SculptManagerHost.Instance.Manager = Licensing;
            EmbossOptions.EmbossContext.Instance.Manager = new EmbossOptions.HostManager(Licensing);
        }

        private void OnAccountChanged(object sender, EventArgs e)
        {
            try
            {
                // When analytics are disabled, no helper is created. Every AnalyticsHelper?. call
                // elsewhere then does nothing.
                if (!ClaySettings.Analytics)
                    return;
                AnalyticsHelper = new EventHelper(_mainPackageProduct.Name, Licensing.UserInfo.Id, _mainPackageProduct.Version, string.Empty, Enum.GetNames(typeof(EventHelper.EventTypes)));
                AnalyticsHelper?.RecordEvent(EventHelper.EventTypes.OpenSession);
                var accountName = MachineIdentity.GetMachineId();
                var accountHashString = HashUtility.ComputeHash(accountName);
                // Only a hash of the machine id is stored. UserChanged is recorded only when that
                // hash differs from the stored one, so repeated sessions on the same machine log
                // it once.
                if (Settings.GetString(@"AccountHash", string.Empty) != accountHashString)
                {
                    Settings.SetString(@"AccountHash", accountHashString);
                    AnalyticsHelper?.RecordEvent(EventHelper.EventTypes.UserChanged, accountName);
                }

            }
            catch (Exception ex)
            {
                // Exceptions are written to the command line and not rethrown, so a failure here
                // cannot break the UserChanged event chain.
                RhinoApp.WriteLine(ex.Message);
            }

        }

        /// <summary>
        /// Selection state and the current sculpt are closed before the new document becomes
        /// active, so a scene never carries over between documents.
        /// </summary>
        private void OnDocumentChanged(RhinoDoc document)
        {
            if (Gumballs.SelectionCallback.Instance != null)
                Gumballs.SelectionCallback.Instance.ClearState();

            if (_scene != null)
            {
                _scene.FinishSculpt(false);
                _scene = null;
            }

            _activeRhinoDoc = document;
            if (Gumballs.SelectionCallback.Instance != null && Gumballs.SelectionCallback.Instance.Sculpting)
                Gumballs.SelectionCallback.Instance.Sculpting = false;
        }

        private void CheckOrImportDisplayModes()
        {
            // The display mode is imported only when its fixed Id is missing, so repeated loads do
            // not add duplicate modes.
            var displayMode = DisplayModeDescription.GetDisplayMode(System.Guid.Parse(DisplayModeSculptId));
            if (displayMode != null)
                return;

            var displaymodeFile = Path.Combine(ThePlugIn.ApplicationPath, "ResourcesFiles", "DisplayModes", "SculptDisplay.3dm_displaymodes");
            DisplayModeDescription.ImportFromFile(displaymodeFile);
        }

        private void RhinoDoc_NewDocument(object sender, DocumentEventArgs e)
        {
            OnDocumentChanged(e.Document);
        }

        private void ReloadLicense()
        {
            var registryLicenseCu = Register.LoadOnCu(RegFolder, "License");
            var registryLicenseLm = Register.LoadOnLm(RegFolder, "License");

            // Check null
            if (string.IsNullOrEmpty(registryLicenseCu))
                registryLicenseCu = string.Empty;
            if (string.IsNullOrEmpty(registryLicenseLm))
                registryLicenseLm = string.Empty;

            // Installer changed registry value
            if (registryLicenseCu == "-1" || (registryLicenseLm == "-1" && registryLicenseCu != StringLookup.GetString(470)))
            {
                var reg = GetLicense(LicenseCapabilities.CanBeSpecified, string.Empty, OnCommitKey,
                    OnLeaseChanged);
            }
        }

        private void Command_BeginCommand(object sender, CommandEventArgs e)
        {
            // The About command is exempt from the license check and from command tracking.
            if (e.CommandId == ClayooAbout.TheCommand.Id)
                return;

            if (e.CommandEnglishName == "Test User Number")
                _undostatus = true;

            // Only this plug-in's commands are license-checked and timed.
            if (e.CommandPluginName == this.Name)
            {
                CheckLicense();

                // If a command is registered through this plug-in and reports no mandatory edit,
                // it ends an active sculpt before it runs.
                if (SculptScene.Enabled && _commands.ContainsKey(e.CommandId))
                {
                    if (_commands[e.CommandId] is IMandatoryEdit)
                    {
                        var mandatoryEdit = (IMandatoryEdit)_commands[e.CommandId];
                        if (!mandatoryEdit.GetMandatoryEdit())
                        {
                            SculptScene.FinishSculpt(true);
                        }

                    }
                }

                // At most one open record may exist per command Id. A second BeginCommand for the
                // same Id before its EndCommand makes Add throw.
                _commandsUsed.Add(e.CommandId, new CommandRecord { CommandName = e.CommandEnglishName, StartTime = DateTime.UtcNow });
            }
        }

        private void Command_EndCommand(object sender, CommandEventArgs e)
        {
            if (e.CommandEnglishName == "Test User Number")
                _undostatus = false;

            if (e.CommandPluginName == this.Name)
                if (_commandsUsed.ContainsKey(e.CommandId))
                {
                    var lastCommand = _commandsUsed[e.CommandId];
                    lastCommand.EndTime = DateTime.UtcNow;
                    lastCommand.Result = e.CommandResult.ToString();
                    AnalyticsHelper?.RecordCommand(lastCommand);
                    _commandsUsed.Remove(e.CommandId);
                }
        }
        private void RhinoDoc_BeginSaveDocument(object sender, DocumentSaveEventArgs e)
        {
            if (RhinoDoc.ActiveDoc == null)
                return;
           
            // in case they are all hidden, all objects are showed to be saved on 3dm
            if (ThePlugIn.SculptScene.Enabled)
            {
                var ids = ThePlugIn.SculptScene.GetSelectedObjectIds();

                for (var i = 0; i < ids.Count; i++)
                    RhinoDoc.ActiveDoc.Objects.Show(ids[i], true);
            }

            var helpers = Gumballs.DocumentTools.GetObjects<ClayObjectBase>(true, true);
            foreach (var helper in helpers)
                helper.WriteUserData();

            foreach (var mCage in Gumballs.DocumentTools.GetObjects<Gumballs.BluePrintMeshObject>(true, true))
            {
                mCage?.SaveToUserData();
            }

            // The HideWP value is written to settings on each save.
            Settings.SetInteger("WorkplaneNotUpdate", (int)Gumballs.SelectionCallback.Instance.HideWP);
        }

        private void RhinoDoc_EndOpenDocument(object sender, DocumentOpenEventArgs e)
        {
            // A merge keeps the current document's scene and selection state; only a real open
            // resets them.
            if (!e.Merge)
                OnDocumentChanged(e.Document);

            // This also runs for merges. The flag is false while the "Test User Number" command is
            // running, because _undostatus is set in BeginCommand and cleared in EndCommand.
            Gumballs.DocumentTools.ConvertMeshesToClay(RhinoDoc.ActiveDoc, !_undostatus);
        }

        private void RhinoDoc_EndSaveDocument(object sender, DocumentSaveEventArgs e)
        {
            if (ThePlugIn.SculptScene.Enabled)
            {
                var ids = ThePlugIn.SculptScene.GetSelectedObjectIds();

                foreach (var id in ids)
                    RhinoDoc.ActiveDoc.Objects.Hide(id, true);
            }
        }

        protected override void OnShutdown()
        {
            NetworkClient?.Dispose();
            ThePlugIn.HotKeys?.Dispose();
            // An immediate event is used because the plug-in is shutting down and queued events
            // might not be sent.
            AnalyticsHelper?.RecordImmediateEvent(EventHelper.EventTypes.CloseSession);
            ClaySettings.SaveSettingToRegister();
            // Handlers are detached before base shutdown so no document or command event reaches a
            // plug-in that is shutting down.
            SubscribeCommandEvents(false);
            base.OnShutdown();
        }

        private ValidateResult OnCommitKey(string registry, out LicenseData licenseData)
        {
            licenseData = new LicenseData();
            if (string.IsNullOrEmpty(registry))
                return ValidateResult.ErrorShowMessage;
            var arrayLicense = registry.Split(';');
            // The key must contain exactly four ';'-separated fields. For example, "u;a;c;x" gives
            // userId "u", account "a" and licenseCode "c"; the fourth field is not read here.
            if (arrayLicense.Length != 4)
                return ValidateResult.ErrorShowMessage;
            // The whole key string is kept as the product license, and the serial number is parsed
            // from it.
            licenseData.ProductLicense = registry;
            licenseData.SerialNumber =
                SerialNumberParser.Parse(registry);
            licenseData.LicenseTitle = "Clayoo";
            licenseData.BuildType = LicenseBuildType.Release;
            licenseData.LicenseCount = 1;
            licenseData.DateToExpire = null;
            licenseData.ProductIcon = ImageResources.clayoo2_icon;
            var userId = arrayLicense[0];
            var account = arrayLicense[1];
            var licenseCode = arrayLicense[2];
            Licensing.SetAccountData(userId, account, licenseCode);

            return ValidateResult.Success;
        }
    }
}
