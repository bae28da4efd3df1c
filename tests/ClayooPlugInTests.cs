using System;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Clay4Rhino.App;
using Clay4Rhino.SelectionSets;
using Clay4Rhino.UI.CustomUserControls;
using Clay4Rhino.UI.CustomUserControls.Hotkeys;
using Clay4Rhino.UI.RhinoPanels;
using Clayoo.Commandos.About;
using Clayoo.Commandos.Options;
using Clayoo.Commandos.ReportFeedback;
using Clayoo.Commandos.Sculpt;
using Clayoo.Commandos.Settings;
using Clayoo.Kernel.Sculpt;
using Clayoo.UI.Sculpt;
using HotKeysDefinition;
using LocalizationGlobal.Localization;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.UI;
using IXVANOR.UI;
using RhinoEmboss.UI.Controls;
using Xunit;
using Point = System.Drawing.Point;

namespace Clayoo.Tests
{
    /// <summary>
    /// Drives the plug-in through its commands, panels and pages in the running host. Some steps
    /// reach non-public members by reflection.
    /// </summary>
    public class ClayooPlugInTests
    {
        private static ClayooPlugIn PlugIn => ClayooPlugIn.ThePlugIn;

        /// <summary>The user's part: message boxes the step opens (the sculpt renderer's shader log, no OpenGL here) are answered.</summary>
        internal static void Answering(Action step)
        {
            // A Forms timer only ticks while the thread pumps messages, for example inside a modal
            // dialog's own loop. Every 100 ms it closes whatever modal forms are open.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            // The open forms are copied first, because closing a form changes
            // Application.OpenForms.
            timer.Tick += (s, e) => { foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList()) box.Close(); };
            timer.Start();
            // The timer is disposed even when the step throws, so it cannot close dialogs of later
            // tests.
            try { step(); } finally { timer.Dispose(); }
        }

        /// <summary>Behind ClaySculpt's licence check: the selected objects gathered into the scene, switched on (its WPF view skipped).</summary>
        internal static Scene StartSculpt(RhinoDoc doc, params Guid[] ids)
        {
            // Clearing the selection first means only the given objects are gathered.
            doc.Objects.UnselectAll();
            foreach (var id in ids) doc.Objects.Select(id);
            // GetMesh is non-public, so it is called by reflection. It must report true for the
            // scene to have meshes.
            Answering(() => Assert.True((bool)typeof(ClaySculpt).GetMethod("GetMesh", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ClaySculpt.Instance, null)));
            PlugIn.SculptScene.Enabled = true;
            return PlugIn.SculptScene;
        }

        /// <summary>Rhino's part: the mouse in the top view (10 pixels a unit, the origin at 500,500) hovers and presses at the
        /// first point, drags through the others and lets go.</summary>
        internal static void Stroke(Scene scene, RhinoDoc doc, params Point[] path)
        {
            // Three points give five events: move and down at the first point, a move to each
            // later point, and up at the last.
            var steps = new[] { "OnMouseMove", "OnMouseDown" }.Select(n => Tuple.Create(n, path[0]))
                .Concat(path.Skip(1).Select(p => Tuple.Create("OnMouseMove", p))).Append(Tuple.Create("OnMouseUp", path.Last()));
            // The mouse handlers are non-public on MouseCallback and are invoked on the scene
            // itself.
            foreach (var step in steps)
                typeof(MouseCallback).GetMethod(step.Item1, BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(scene, new object[] { new MouseCallbackEventArgs(doc.Views.ActiveView, MouseButtons.Left, step.Item2) });
        }

        [Fact]
        public void PlugInLoadRegistersCommandsPanelsAndTheLicenceManager()
        {
            ClayooHost.Start();
            // The plug-in and the sculpt manager must share one licence object.
            Assert.Same(PlugIn.Licensing, SculptManagerHost.Instance.Manager);
            var names = PlugIn.GetCommands().Select(c => c.EnglishName).ToList();
            // Superset only requires these names to be among the registered ones.
            Assert.Superset(new[] { Common._ClayAbout, Common._ClayUpdate, Common._ClaySculptTwist, Common._ClayBox, "ClayEmboss" }.ToHashSet(), names.ToHashSet());
            Assert.True(PlugIn.HotKeys.Settings.CommandToAttributes.ContainsKey(new Guid("6F3D0EE0-D42B-4193-B167-143694387254")));
            Panels.OpenPanel(RhinoEmbossControl.Id);
            Assert.True(Panels.IsPanelVisible(RhinoEmbossControl.Id));
            Assert.NotNull(RhinoEmbossControl.GetCurrentControl());
        }

        [Fact]
        public void AboutShowsThePlugInVersion()
        {
            // The "_" prefix runs the command by its English name.
            Assert.Equal(Result.Success, ClayooHost.Run("_" + Common._ClayAbout));
            // Single fails unless exactly one about dialog is open.
            var about = Application.OpenForms.OfType<AboutDlg>().Single();
            Assert.Contains(about.Controls.Cast<Control>(), c => c.Text == PlugIn.Version);
            // The dialog is closed so later tests do not see a second one.
            about.Close();
        }

        [Fact]
        public void ReportFeedbackOpensItsWindowAndWritesTheReportToTheLocalMailbox()
        {
            Assert.Equal(Result.Success, ClayooHost.Run("_" + Common._ClayReportFeedback));
            var window = Assert.IsType<ReportWindow>(ClayooReportFeedback.FeedbackWindow.Content);
            var report = Assert.IsType<ReportViewModel>(window.DataContext);
            report.Subject = "Crash";
            report.DescriptionText = "It broke on weld";
            // CreateMessage builds the mail without sending it.
            var mail = (MailMessage)typeof(ReportViewModel).GetMethod("CreateMessage", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(report, null);
            Assert.Equal("report@localhost", mail.From.Address);
            Assert.Equal("report@localhost", mail.To.Single().Address);
            Assert.Equal("Clayoo: Crash", mail.Subject);
            // EndsWith, because the body carries more text ahead of the description.
            Assert.EndsWith("It broke on weld", mail.Body);
        }

        [Fact]
        public void SculptGathersTheSelectedMeshesAndHidesThem()
        {
            var doc = ClayooHost.Start();
            var a = doc.Objects.AddMesh(Mesh.CreateFromSphere(new Sphere(Point3d.Origin, 10), 24, 16));
            var b = doc.Objects.AddMesh(Mesh.CreateFromBox(new BoundingBox(20, 0, 0, 22, 2, 2), 1, 1, 1));
            // Run as a command, sculpting fails here. StartSculpt below goes straight to the
            // gathering step instead.
            Assert.Equal(Result.Failure, ClayooHost.Run("_-" + Common._ClaySculpt));

            var scene = StartSculpt(doc, a, b);
            var sculpt = scene.BuildRhinoMesh();
            Assert.True(sculpt.Faces.Count > ((Mesh)doc.Objects.Find(a).Geometry).Faces.Count);
            // The sphere's left side at -10 and the box's right side at 22 both show up, so both
            // meshes were gathered.
            Assert.Equal(-10, sculpt.GetBoundingBox(true).Min.X, 3);
            Assert.Equal(22, sculpt.GetBoundingBox(true).Max.X, 3);
            Assert.True(doc.Objects.Find(a).IsHidden && doc.Objects.Find(b).IsHidden);
            // After finishing, the scene must be off and both objects shown again.
            scene.FinishSculpt(false);
            Assert.False(scene.Enabled || doc.Objects.Find(a).IsHidden || doc.Objects.Find(b).IsHidden);
            // The objects are deleted so the shapes do not stay in the document.
            doc.Objects.Delete(a, true);
            doc.Objects.Delete(b, true);
        }

        [Theory]
        [InlineData("ClaySculptBrush", OperationTypes.Brush)]
        [InlineData("ClaySculptCrease", OperationTypes.Crease)]
        [InlineData("ClaySculptDrag", OperationTypes.Drag)]
        [InlineData("ClaySculptFlatten", OperationTypes.Flatten)]
        [InlineData("ClaySculptInflate", OperationTypes.Inflate)]
        [InlineData("ClaySculptPinch", OperationTypes.Pinch)]
        [InlineData("ClaySculptSmooth", OperationTypes.Smooth)]
        [InlineData("ClaySculptTwist", OperationTypes.Twist)]
        public void SculptToolCommandStrokesTheMeshUnderTheBrush(string command, OperationTypes tool)
        {
            var doc = ClayooHost.Start();
            var id = doc.Objects.AddMesh(Mesh.CreateFromSphere(new Sphere(Point3d.Origin, 10), 24, 16));
            var scene = StartSculpt(doc, id);
            // The "_-" prefix runs the scripted form of the command.
            Assert.Equal(Result.Success, ClayooHost.Run("_-" + command));
            Assert.Equal(tool, scene.CurrentOperation);

            var before = scene.BuildRhinoMesh().Vertices.ToPoint3dArray();
            // At 10 pixels a unit, the points are the origin, then (1.2, 0) and (1.2, 1.2) in
            // world units, over the sphere's top.
            Stroke(scene, doc, new Point(500, 500), new Point(512, 500), new Point(512, 512));
            var after = scene.BuildRhinoMesh().Vertices.ToPoint3dArray();
            // Vertices count as moved only beyond 1e-4, which ignores rounding.
            var moved = Enumerable.Range(0, before.Length).Where(i => before[i].DistanceTo(after[i]) > 1e-4).ToList();
            // The brush is 50 pixels, 5 units, around where the cursor hits the top of the sphere, at most 1.7 units from its axis.
            Assert.NotEmpty(moved);
            // The bound 7 is the brush's 5 units plus about 1.7 from the axis to the farthest
            // stroke point (1.2 times the square root of 2).
            Assert.All(moved, i => Assert.InRange(before[i].DistanceTo(new Point3d(0, 0, 10)), 0, 7));
            scene.FinishSculpt(false);
            doc.Objects.Delete(id, true);
        }

        [Fact]
        public void HotkeyOfASculptToolRunsItsCommand()
        {
            var doc = ClayooHost.Start();
            var settings = PlugIn.HotKeys.Settings;
            // In Clay mode the T key must map to the twist command's id.
            var twist = settings.ModesHotkeys[DefaultModes.Clay][new Hotkey(Keys.None, Keys.T)];
            Assert.Equal(Localize.cSculptTwist, settings.CommandToAttributes[twist].TitleExecute(twist));

            var id = doc.Objects.AddMesh(Mesh.CreateFromSphere(new Sphere(Point3d.Origin, 10), 12, 8));
            var scene = StartSculpt(doc, id);
            settings.CommandToAttributes[twist].HotkeyExecute();
            Assert.Equal(OperationTypes.Twist, scene.CurrentOperation);
            scene.FinishSculpt(false);
            doc.Objects.Delete(id, true);
        }

        [Fact]
        public void HotKeysCommandStartsCapturingTheKeys()
        {
            ClayooHost.Start();
            // Capture is switched off first, so the assertion shows that the command turned it on.
            PlugIn.HotKeys.DisableCapture();
            Assert.Equal(Result.Success, ClayooHost.Run("_" + Common._ClayHotKeys));
            Assert.True(PlugIn.HotKeys.IsHooking);
            Assert.Equal(DefaultModes.RhinoAndPlugins, PlugIn.HotKeys.CurrentType);
            Assert.True(Settings.ClaySettings.HotkeysActiveAtStart);
        }

        [Fact]
        public void ToolbarResetClosesTheOpenClayToolbars()
        {
            ClayooHost.Start();
            // The folder may not exist yet, and WriteAllText needs it.
            Directory.CreateDirectory(Path.GetDirectoryName(PlugIn.ToolbarFile));
            File.WriteAllText(PlugIn.ToolbarFile, "<RhinoUI/>");
            Assert.NotNull(RhinoApp.ToolbarFiles.Open(PlugIn.ToolbarFile));
            Assert.Equal(Result.Success, ClayooHost.Run("_" + Common._ClayToolbarReset));
            // Resetting must close every open toolbar file, including the one just opened.
            Assert.Empty(RhinoApp.ToolbarFiles);
            File.Delete(PlugIn.ToolbarFile);
        }

        [Fact]
        public void UpdateAsksTheUpdaterAndReportsNoUpdate()
        {
            ClayooHost.Start();
            var output = new StringWriter();
            var console = Console.Out;
            // The update worker writes from another thread, so the writer is synchronized.
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                Assert.Equal(Result.Success, ClayooHost.Run("_" + Common._ClayUpdate));
                // The worker's end reaches the command line through the user interface thread's messages.
                Assert.True(SpinWait.SpinUntil(() => { Application.DoEvents(); return output.ToString().Contains(Localize.sThere_are_no_updates_available); }, 10000));
            }
            finally { Console.SetOut(console); }
        }

        [Fact]
        public void ResetUserFolderCopiesTheShippedFolderAfresh()
        {
            ClayooHost.Start();
            var shipped = Path.Combine(PlugIn.OriginalUserFolder, "Materials");
            Directory.CreateDirectory(shipped);
            File.WriteAllText(Path.Combine(shipped, "gold.txt"), "gold");
            Directory.CreateDirectory(PlugIn.UserFolder);
            // A file that exists only in the user folder must be gone after the reset, so the
            // folder is replaced rather than merged.
            var stray = Path.Combine(PlugIn.UserFolder, "stray.txt");
            File.WriteAllText(stray, "");
            try
            {
                Assert.Equal(Result.Success, ClayooHost.Run("_" + Common._ClayResetUserFolder));
                Assert.False(File.Exists(stray));
                Assert.Equal("gold", File.ReadAllText(Path.Combine(PlugIn.UserFolder, "Materials", "gold.txt")));
                Assert.True(Directory.Exists(Path.Combine(PlugIn.CustomUserFolder, "Materials")));
                // The reset records the plug-in version as UserFolderVersion.
                Assert.Equal(PlugIn.Version, IXVANOR.Register.LoadOnCu(ClayooPlugIn.RegFolder, "UserFolderVersion"));
            }
            finally { Directory.Delete(shipped, true); }
        }

        [Fact]
        public void AnalyticsPageShowsAndAppliesTheStoredFlags()
        {
            ClayooHost.Start();
            Settings.ClaySettings.Analytics = true;
            Settings.ClaySettings.ReleaseCandidate = false;
            // The page reads the stored flags when its control is created.
            var page = new AnalyticsOptionsPage();
            ((PanelAnalyticsControl)page.PageControl).CreateControl();
            Assert.True(page.AnalyticsEnabled);
            // Changing the setting after the page was created must not reach the page. Applying
            // writes the page's value, true, back.
            Settings.ClaySettings.Analytics = false;
            Assert.True(page.OnApply());
            Assert.True(Settings.ClaySettings.Analytics);
            Assert.False(Settings.ClaySettings.ReleaseCandidate);
        }

        [Fact]
        public void OpeningTheClayPanelsCreatesTheirControls()
        {
            ClayooHost.Start();
            // Sculpt opens the clay panel and shows its view there, under its title.
            ClaySculpt.ShowPanel(true);
            Assert.True(Panels.IsPanelVisible(ClayControlWpf.Id));
            var panel = Clay4Rhino.UI.RhinoPanels.PanelLocator.GetPanelFromId<ClayControlWpf>(RhinoDoc.ActiveDoc, ClayControlWpf.Id);
            var control = Assert.IsType<ClayControlBase>(panel.Child);
            Assert.IsType<SculptView>(control.ContentHost.Content);
            Assert.Equal(Localize.cSculpt, control.TitleText.Text);
            Assert.Equal(System.Windows.Visibility.Visible, ClaySculpt.Instance.ViewModel.ControlsVisibility);
            ClaySculpt.ShowPanel(false);
            // Hiding the panel clears its content.
            Assert.Null(control.ContentHost.Content);

            Panels.OpenPanel(SelectionSetsControlWpf.Id);
            var sets = SelectionSetsControlWpf.GetInstance();
            Assert.True(Panels.IsPanelVisible(SelectionSetsControlWpf.Id));
            Assert.NotNull(Assert.IsType<SelectionSetView>(sets.Child).SelectionPanel);
        }

        [Fact]
        public void OptionsDialogGetsTheClayooPageWithItsLicenceHotkeysAnalyticsAndTextureLibraryPages()
        {
            ClayooHost.Start();
            var pages = new System.Collections.Generic.List<OptionsDialogPage>();
            // OptionsDialogPages is non-public and fills the list it is given.
            typeof(ClayooPlugIn).GetMethod("OptionsDialogPages", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(PlugIn, new object[] { pages });
            var root = Assert.IsType<ClayOptionsPage>(pages.Single());
            Assert.Equal(Localize.sClayoo, root.EnglishPageTitle);
            var settings = (Clayoo.UI.Settings.SettingsControl)((ClayOptionsWpf)root.PageControl).Child;
            Assert.Equal(Settings.ClaySettings.SmoothLevel, ((SettingsViewModel)settings.DataContext).SmoothLevel);
            // The order of the child pages is checked, not just their presence.
            Assert.Collection(root.Children, p => Assert.IsType<LicenseOptionsPage>(p), p => Assert.IsType<HotkeysOptionsPage>(p), p => Assert.IsType<AnalyticsOptionsPage>(p), p => Assert.IsType<EmbossOptions.TextureManagerOptionsPage>(p));
            Assert.True(root.ShowDefaultsButton);
        }

        [Fact]
        public void HotkeysPageLoadsTheManagersHotkeysAndAppliesTheActiveConfiguration()
        {
            ClayooHost.Start();
            var page = new HotkeysOptionsPage();
            var host = (ClayControlHotkeysWpf)page.PageControl;
            // Shown, the page loads one configuration a tab from the hotkey manager. (Its list of commands then stops at the
            // gumball modes' titles, found by ids that are hidden strings, blank here.)
            host.CreateControl();
            var view = (HotkeysBaseControl)host.FrameworkElement;
            // Each configuration tab must bind T in Clay mode to this id.
            var twist = new Guid("A52051CC-5DC4-4026-8871-7E995DA403E5");
            Assert.All(view.HotkeysViewModel.TabSettings, tab => Assert.Equal(twist, tab.ModesHotkeys[DefaultModes.Clay][new Hotkey(Keys.None, Keys.T)]));
            try
            {
                Assert.True(page.OnApply());
                // The active configuration's tab becomes the manager's settings.
                Assert.Same(view.HotkeysViewModel.TabSettings[Settings.ClaySettings.HotkeyConfigActive], PlugIn.HotKeys.Settings);
                // Applying writes configuration 2's file.
                Assert.True(File.Exists(HotkeysViewModel.GetCurrentPath(2)));
            }
            finally { foreach (var tab in new[] { 0, 1, 2 }) File.Delete(HotkeysViewModel.GetCurrentPath(tab)); }
        }
    }
}
