using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EmbossOptions;
using IXVANOR.Product;
using IXVANOR.UI;
using Kitware.VTK;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.PlugIns;
using Rhino.UI;
using RhinoEmboss.Commands;
using RhinoEmboss.Commands.Decimator;
using RhinoEmboss.Commands.Emboss;
using RhinoEmboss.Commands.Emboss.OutputMesh;
using RhinoEmboss.Commands.Emboss.Selectors;
using RhinoEmboss.Commands.TextOnCurve;
using RhinoEmboss.Commands.TextureCreator;
using RhinoEmboss.Commands.Triangulator;
using RhinoEmboss.Kernel;
using RhinoEmboss.Kernel.Libraries;
using RhinoEmboss.Kernel.Operations;
using RhinoEmboss.UI.Controls;
using Xunit;

namespace Clayoo.Tests
{
    public class RhinoEmbossTests
    {
        private static Guid AddSquare(RhinoDoc doc, double half)
        {
            return doc.Objects.AddCurve(new PolylineCurve(new[] { new Point3d(-half, -half, 0), new Point3d(half, -half, 0), new Point3d(half, half, 0), new Point3d(-half, half, 0), new Point3d(-half, -half, 0) }));
        }

        /// <summary>Computes the project's heights as the refresh button does and waits for them.</summary>
        private static void Compute(EmbossProject project)
        {
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                EventHandler<ProjectFinishEventArgs> finished = (s, e) => { Assert.Null(e.Object); done.Set(); };
                project.OnComputeFinish += finished;
                project.Preview();
                Assert.True(done.Wait(60000));
                project.OnComputeFinish -= finished;
                // The worker ends just after raising the event; a refresh while it runs is ignored.
                Assert.True(SpinWait.SpinUntil(() => !project.IsComputing, 60000));
            }
        }

        private static float HeightAt(EmbossProject project, double x, double y)
        {
            int i = (int)Math.Round((x - project.Translation.X) / project.PixelSizeMmX);
            int j = (int)Math.Round((y - project.Translation.Y) / project.PixelSizeMmY);
            return project.HeightsDataForShader[project.Get1DPositionFrom2D(i, j)];
        }

        /// <summary>Calls a private event handler of a form or control, as its click does.</summary>
        private static void Click(object target, string handler)
        {
            target.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, new object[] { target, EventArgs.Empty });
        }

        /// <summary>ClayEmboss behind its licence check; a project selector it opens is answered by double-clicking the given project.</summary>
        private static Result EmbossBehindTheCheck(Guid project)
        {
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (SelectorProjectDlg selector in Application.OpenForms.OfType<SelectorProjectDlg>().ToList())
                    {
                        selector.listViewProjects.Items.Cast<ListViewItem>().Single(i => (i.Tag as RhinoObject)?.Id == project).Selected = true;
                        Click(selector, "ListViewProjectsDoubleClick");
                    }
                };
                timer.Start();
                using (ClayooHost.BehindTheCheck(typeof(RhinoEmbossCmd).GetMethod("RunCommand", BindingFlags.Instance | BindingFlags.NonPublic)))
                    return ClayooHost.Run("_-ClayEmboss");
            }
        }

        [Fact]
        public void EmbossFromAFreshStartMakesAProjectThatReopensFromItsOutputMeshAsSaved()
        {
            // A fresh start: no emboss project in the document, the emboss panel closed.
            RhinoDoc doc = ClayooHost.Start();
            string key = RhinoEmboss.Properties.Settings.Default.keyTextInfo;
            foreach (RhinoObject project in doc.Objects.Where(o => o.Geometry.UserDictionary.ContainsKey(key)).ToList())
                doc.Objects.Delete(project, true);
            RhinoEmbossControl.GetCurrentControl()?.Dispose();
            Panels.ClosePanel(RhinoEmbossControl.Id);
            Assert.Equal(Result.Failure, ClayooHost.Run("_-ClayEmboss"));

            // Behind the check the settings dialog opens: a 30 x 20 project at resolution 2, a
            // 60 x 40 bitmap, with a white image inside a square, refreshed.
            Assert.Equal(Result.Success, EmbossBehindTheCheck(Guid.Empty));
            ProjectSettingsDlg settings = Application.OpenForms.OfType<ProjectSettingsDlg>().Single();
            NumericUpDown Box(string name) => (NumericUpDown)typeof(ProjectSettingsDlg).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(settings);
            Box("numericUpDownSizeX").Value = 30;
            Box("numericUpDownSizeY").Value = 20;
            Box("numericUpDownResolution").Value = 2;
            Click(settings, "buttonXOk_Click");
            EmbossProject saved = EmbossContext.Instance.Project;
            Bitmap image = new Bitmap(8, 8);
            using (Graphics g = Graphics.FromImage(image))
                g.Clear(Color.White);
            Guid square = AddSquare(doc, 5);
            EmbossOperationHeightField field = new EmbossOperationHeightField { Height = 2, BitmapInput = image };
            field.CurvesID = new List<Guid> { square };
            Assert.True(saved.AddOperation(field));
            Compute(saved);

            // The panel's output button makes the mesh and closes the project.
            Click(RhinoEmbossControl.GetCurrentControl().Controls[0], "OnOutputMeshClick");
            Assert.True(SpinWait.SpinUntil(() => { Application.DoEvents(); return !Application.OpenForms.OfType<OutputMeshDlg>().Any(); }, 60000));
            RhinoObject output = doc.Objects.Single(o => o.Geometry.UserDictionary.ContainsKey(key));
            Assert.Equal(2.0, output.Geometry.GetBoundingBox(true).Max.Z, 3);

            // Reopened through the project selector, it has its grid and its heights back.
            Assert.Equal(Result.Success, EmbossBehindTheCheck(output.Id));
            EmbossProject reopened = EmbossContext.Instance.Project;
            Assert.Equal(new Size(61, 41), new Size(reopened.SamplesX, reopened.SamplesY));
            Assert.Equal(2f, HeightAt(reopened, 0, 0), 3);
            Assert.Equal(0f, HeightAt(reopened, 8, 8), 3);
            RhinoEmbossControl.GetCurrentControl().Dispose();
            doc.Objects.Delete(output, true);
            doc.Objects.Delete(square, true);
        }

        [Fact]
        public void ReopenedProjectKeepsItsDeletedBaseAndItsByCurvesSteps()
        {
            // A project saved with its base deleted, reopened as from the project selector.
            RhinoDoc doc = ClayooHost.Start();
            EmbossContext.Instance.Project = new EmbossProject(20, 20, 41, 41, ProjectCapType.None) { DeleteBase = true };
            Mesh output = Mesh.CreateFromSphere(new Sphere(Point3d.Origin, 1), 8, 8);
            Assert.True(RhinoEmbossMainUserControl.SaveInfoToRhinoObj(output, Guid.Empty));
            Guid id = doc.Objects.AddMesh(output);
            EmbossContext.Instance.Project = null;
            using (new RhinoEmbossMainUserControl(doc.Objects.Find(id)))
            {
                // Refreshed, it is still without base.
                Compute(EmbossContext.Instance.Project);
                Assert.True(float.IsNaN(HeightAt(EmbossContext.Instance.Project, 9, 9)));
            }
            doc.Objects.Delete(id, true);

            // By-curves steps, one on a document curve at height 1 and one holding its own curve
            // at height 2, reopen both.
            EmbossProject byCurves = new EmbossProject(20, 20, 41, 41, ProjectCapType.None);
            EmbossContext.Instance.Project = byCurves;
            Guid line = doc.Objects.AddCurve(new LineCurve(new Point3d(-5, 0, 1), new Point3d(5, 0, 1)));
            EmbossOperationByCurves onDocument = new EmbossOperationByCurves();
            onDocument.CurvesID = new List<Guid> { line };
            byCurves.AddOperation(onDocument);
            byCurves.AddOperation(new EmbossOperationByCurves { Curves = new List<Curve> { new LineCurve(new Point3d(-5, 0, 2), new Point3d(5, 0, 2)) } });
            output = Mesh.CreateFromSphere(new Sphere(Point3d.Origin, 1), 8, 8);
            Assert.True(RhinoEmbossMainUserControl.SaveInfoToRhinoObj(output, Guid.Empty));
            id = doc.Objects.AddMesh(output);
            EmbossContext.Instance.Project = null;
            using (new RhinoEmbossMainUserControl(doc.Objects.Find(id)))
            {
                Compute(EmbossContext.Instance.Project);
                Assert.Equal(3f, HeightAt(EmbossContext.Instance.Project, 0, 5), 3);
            }
            doc.Objects.Delete(id, true);
            doc.Objects.Delete(line, true);
        }

        [Fact]
        public void DecimatorRemovesHalfTheTrianglesOfAMesh()
        {
            RhinoDoc doc = ClayooHost.Start();
            Guid id = doc.Objects.AddMesh(Mesh.CreateFromSphere(new Sphere(Point3d.Origin, 10), 24, 16));
            Assert.Equal(Result.Failure, ClayooHost.Run("_-ClayEmbossDecimator"));

            // Behind the licence check: the command's conversion and decimation windows.
            Mesh mesh = ((Mesh)doc.Objects.Find(id).Geometry).DuplicateMesh();
            mesh.Faces.ConvertQuadsToTriangles();
            int triangles = mesh.Faces.Count;
            vtkPolyData data;
            using (ConvertRhinoMeshDlg convert = new ConvertRhinoMeshDlg(mesh))
            {
                Assert.Equal(DialogResult.OK, convert.ShowDialog());
                data = convert.PolyData;
            }
            using (DecimatorDlg decimator = new DecimatorDlg(data, id))
                Assert.NotNull(decimator.Decimate(new DecimationByPercentageParametrs { Percentage = 50, SmmothFactor = 1 }));
            Mesh result = (Mesh)doc.Objects.Find(id).Geometry;
            Assert.InRange(result.Faces.Count, triangles * 4 / 10, triangles * 6 / 10);
            BoundingBox box = result.GetBoundingBox(true);
            Assert.InRange(box.Max.X - box.Min.X, 16.0, 20.0);
        }

        [Fact]
        public void DecimatingByDistanceCollapsesOnlyEdgesShorterThanIt()
        {
            // A 10 x 10 grid of unit squares: no edge is shorter than 1.
            Mesh grid = new Mesh();
            for (int j = 0; j <= 10; j++)
                for (int i = 0; i <= 10; i++)
                    grid.Vertices.Add(i, j, 0);
            for (int j = 0; j < 10; j++)
                for (int i = 0; i < 10; i++)
                    grid.Faces.AddFace(j * 11 + i, j * 11 + i + 1, (j + 1) * 11 + i + 1, (j + 1) * 11 + i);
            vtkPolyData data = ConvertRhinoMeshDlg.ToPolyData(grid);
            Assert.Equal(200, DecimatorDlg.Decimate(data, new DecimationByDistanceParametrs { Error = 0.5 }).Faces.Count);
            Mesh coarse = DecimatorDlg.Decimate(data, new DecimationByDistanceParametrs { Error = 2.5 });
            Assert.InRange(coarse.Faces.Count, 1, 199);
            // The plane stays flat and keeps its outline.
            BoundingBox box = coarse.GetBoundingBox(true);
            Assert.Equal(0.0, box.Max.Z - box.Min.Z, 6);
            Assert.Equal(10.0, box.Max.X - box.Min.X, 6);
        }

        [Fact]
        public void TextOnCurveAddsTheLetterOutlinesStandingOnTheCurve()
        {
            RhinoDoc doc = ClayooHost.Start();
            Guid line = doc.Objects.AddCurve(new LineCurve(new Point3d(0, 0, 0), new Point3d(100, 0, 0)));
            Assert.Equal(Result.Failure, ClayooHost.Run("_-ClayEmbossTextOnCurve"));

            // Behind the licence check: the control the command puts in the panel.
            using (UserControlTextOnCurve control = new UserControlTextOnCurve { CurveId = line })
            {
                List<Guid> ids = control.Create();
                Assert.True(ids.Count >= 4);
                foreach (Guid id in ids)
                {
                    Curve outline = (Curve)doc.Objects.Find(id).Geometry;
                    Assert.True(outline.IsClosed);
                    BoundingBox box = outline.GetBoundingBox(true);
                    Assert.InRange(box.Min.X, 0.0, 100.0);
                    Assert.InRange(box.Min.Y, -2.0, 8.0);
                    Assert.InRange(box.Max.Y, 0.0, 8.0);
                }
            }
        }

        [Fact]
        public void TextureCreatorSamplesAMeshIntoAGrayTexture()
        {
            RhinoDoc doc = ClayooHost.Start();
            Assert.Equal(Result.Failure, ClayooHost.Run("_-ClayEmbossTextureCreator"));

            // Behind the licence check: a pyramid sampled from above into the texture library.
            string folder = Path.Combine(Path.GetTempPath(), "EmbossTextures" + Guid.NewGuid().ToString("N"));
            EmbossContext.Instance.TexturesFolder = folder;
            EmbossContext.Instance.TextureLibrary = new TexturesLibrary();
            Mesh pyramid = new Mesh();
            pyramid.Vertices.Add(0, 0, 0);
            pyramid.Vertices.Add(10, 0, 0);
            pyramid.Vertices.Add(10, 10, 0);
            pyramid.Vertices.Add(0, 10, 0);
            pyramid.Vertices.Add(5, 5, 5);
            for (int i = 0; i < 4; i++)
                pyramid.Faces.AddFace(i, (i + 1) % 4, 4);
            Texture texture = TextureCreatorUserControl.CreateTexture(pyramid, "Pyramid", new Size(20, 20), true);
            Assert.NotNull(texture);
            Assert.True(File.Exists(Path.Combine(folder, "Pyramid.png")));
            Assert.Equal(new Size(20, 20), texture.Size);
            Assert.True(texture.Bitmap.GetPixel(10, 10).R > 200);
            Assert.True(texture.Bitmap.GetPixel(1, 1).R < 60);
            // A second texture of the same name is refused.
            Assert.Null(TextureCreatorUserControl.CreateTexture(pyramid, "Pyramid", new Size(20, 20), true));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void BrushSavedToTheLibraryReadsBackWithItsCurve()
        {
            ClayooHost.Start();
            Assert.Equal(Result.Failure, ClayooHost.Run("_-ClayEmboss"));

            // Behind the licence check: a brush named in the brush editor and saved to the library,
            // then the library read afresh, as at the next start.
            string folder = Path.Combine(Path.GetTempPath(), "EmbossProfiles" + Guid.NewGuid().ToString("N"));
            EmbossContext.Instance.ProfilesFolder = folder;
            EmbossContext.Instance.BrushLibrary = new BrushLibrary();
            BrushTemplate brush = new BrushTemplate(new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(1, 3, 0), new Point3d(4, 0, 0) }), "Ridge");
            using (RhinoEmboss.UI.Dialogs.BrushEditorDlg editor = new RhinoEmboss.UI.Dialogs.BrushEditorDlg(brush))
            {
                editor.textBoxName.Text = "Peak";
                editor.GetType().GetMethod("Button_OK_Click", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(editor, new object[] { null, EventArgs.Empty });
            }
            // A brush file that does not read opens a message box, answered.
            Curve read = null;
            ClayooPlugInTests.Answering(() => read = new BrushLibrary().FindByName("Peak")?.Curve);
            Assert.Equal(brush.Curve.GetBoundingBox(true), read.GetBoundingBox(true));
            Assert.Equal(brush.Curve.PointAt(brush.Curve.Domain.Mid), read.PointAt(read.Domain.Mid));
            // An outline drawn in a side view is laid on the XY plane and fitted to the unit square.
            BoundingBox side = new BrushTemplate(new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(0, 1, 3), new Point3d(0, 4, 0) }), "Side").Curve.GetBoundingBox(true);
            Assert.Equal(1.0, side.Max.X - side.Min.X, 6);
            Assert.Equal(1.0, side.Max.Y - side.Min.Y, 6);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void OperationsCombineByTypeAndInsideCurvesCutHoles()
        {
            RhinoDoc doc = ClayooHost.Start();
            EmbossProject project = new EmbossProject(20, 20, 41, 41, ProjectCapType.None);
            EmbossContext.Instance.Project = project;
            Guid outer = AddSquare(doc, 8), inner = AddSquare(doc, 2), small = AddSquare(doc, 5);

            EmbossOperationExtrude ring = new EmbossOperationExtrude { Height = 2 };
            ring.CurvesID = new List<Guid> { outer, inner };
            project.AddOperation(ring);
            EmbossOperationExtrude engrave = new EmbossOperationExtrude { Height = 0.5, OperationType = EmbossOperation.OperationTypeEnum.Subtract };
            engrave.CurvesID = new List<Guid> { small };
            project.AddOperation(engrave);
            Compute(project);
            Assert.Equal(0f - 0.5f, HeightAt(project, 0, 0), 3);   // in the hole, engraved
            Assert.Equal(1.5f, HeightAt(project, 4, 0), 3);        // ring, engraved
            Assert.Equal(2f, HeightAt(project, 7, 0), 3);          // ring only
            Assert.Equal(0f, HeightAt(project, 9, 9), 3);          // outside

            // Filled instead of cut, the hole rises with the ring.
            ring.DeleteInsideNestedCurves = false;
            ring.NeedToBeCalculate = true;
            Compute(project);
            Assert.Equal(1.5f, HeightAt(project, 0, 0), 3);
        }

        [Fact]
        public void ProfileRisesFromTheEdgeAndDeletedBaseLeavesAnOpenRelief()
        {
            RhinoDoc doc = ClayooHost.Start();
            EmbossProject project = new EmbossProject(20, 20, 41, 41, ProjectCapType.Thickness) { DeleteBase = true };
            EmbossContext.Instance.Project = project;
            EmbossOperationByProfile profile = new EmbossOperationByProfile { Brush = null, Height = 3 };
            profile.CurvesID = new List<Guid> { AddSquare(doc, 5) };
            project.AddOperation(profile);
            Compute(project);
            // Without a brush the profile is a straight ramp from the edge to the middle.
            Assert.Equal(3f, HeightAt(project, 0, 0), 3);
            Assert.Equal(1.2f, HeightAt(project, 3, 0), 3);
            Assert.True(float.IsNaN(HeightAt(project, 8, 8)));

            Mesh mesh = project.CreateMesh(null);
            Assert.True(mesh.IsClosed);
            BoundingBox box = mesh.GetBoundingBox(true);
            Assert.Equal(10.0, box.Max.X - box.Min.X, 3);
            Assert.Equal(3.0, box.Max.Z, 3);
        }
    }
}
