using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using DevComponents.DotNetBar;

using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Commands;
using Rhino.UI;
using Rhino.Views;
using Rhino.Collections;

using Kitware.VTK;

using EmbossOptions;
using RhinoEmboss.Kernel;
using RhinoEmboss.Kernel.Interfaces;
using RhinoEmboss.Kernel.Operations;
using RhinoEmboss.Kernel.Tools;
using RhinoEmboss.Properties;
using RhinoEmboss.UI.Controls;

namespace RhinoEmboss.Commands.Emboss
{
    public partial class RhinoEmbossMainUserControl : RhinoEmbossUserControl
    {
        #region Usercontrol conduit events for place in project
        /// <summary>
        /// Load the emboss project stored in the user dictionary of a document object
        /// </summary>
        /// <param name="docObject">Geometry that content User Dictionary with emboss project</param>
        /// <returns>Result operation</returns>
        private bool LoadProjectFromObject(RhinoObject docObject)
        {
            if (docObject == null)
                return false;
            if (docObject.Geometry == null)
                return false;

            #region Test if exists emboss MARK as emboss project
            if (!docObject.Geometry.UserDictionary.ContainsKey(global::RhinoEmboss.Properties.Resources.DictionaryProjectEmboss))
                return false;
            #endregion

            #region Common parameters
            bool flipU = false;
            bool flipV = false;
            bool flip90 = false;
            bool odd = false;
            double lengthX = 100d;
            double lengthY = 100d;
            int oMax = 100;
            int pMax = 100;
            int factorResolution = 1;
            int capType = 0;
            float rZlevel = 0;
            Bitmap pictureOriginal = null;
            float[] heightsAll = null;
            Point3d snaPointA = Point3d.Unset;
            Point3d snaPointB = Point3d.Unset;
            docObject.Geometry.UserDictionary.TryGetBool(Resources.DictionaryCommonMirrorU, out flipU);
            docObject.Geometry.UserDictionary.TryGetDouble(Resources.DictionaryCommonSizeX, out lengthX);
            docObject.Geometry.UserDictionary.TryGetDouble(Resources.DictionaryCommonSizeY, out lengthY);
            bool th1 = docObject.Geometry.UserDictionary.TryGetInteger(Resources.DictionaryCommonDivisionU, out oMax);
            docObject.Geometry.UserDictionary.TryGetInteger(Resources.DictionaryCommonDivisionV, out pMax);
            bool th2 = docObject.Geometry.UserDictionary.TryGetInteger(Resources.DictionaryCommonFactorResolution, out factorResolution);
            docObject.Geometry.UserDictionary.TryGetBool(Resources.DictionaryCommonMirrorV, out flipV);
            bool th3 = docObject.Geometry.UserDictionary.TryGetBool(Resources.DictionaryCommonFlip90, out flip90);
            docObject.Geometry.UserDictionary.TryGetBool(Resources.DictionaryCommonODD, out odd);
            docObject.Geometry.UserDictionary.TryGetBool(TextStrings.UserDictionary_DeleteBase, out bool deleteBase);
            bool th4 = docObject.Geometry.UserDictionary.TryGetInteger(Resources.DictionaryCommonCapType, out capType);
            bool th5 = docObject.Geometry.UserDictionary.TryGetGuid(Resources.DictionaryCommonGuid1, out Guid surfaceOriginID);
            bool th6 = docObject.Geometry.UserDictionary.TryGetGuid(Resources.DictionaryCommonGuid2, out Guid surfaceTargetID);
            bool th7 = docObject.Geometry.UserDictionary.TryGetFloat(Resources.DictionaryCommonZLevel, out rZlevel);
            bool th9 = docObject.Geometry.UserDictionary.TryGetGuid(Resources.DictionaryCommonOriginalGeometryId, out cavityMeshId);
            bool th10 = docObject.Geometry.UserDictionary.TryGetPoint3d(Resources.DictionaryCommonSnaPointA, out snaPointA);
            bool th11 = docObject.Geometry.UserDictionary.TryGetPoint3d(Resources.DictionaryCommonSnaPointB, out snaPointB);
            if (docObject.Geometry.UserDictionary.TryGetValue(Resources.DictionaryCommonBitmap, out object test) && test is byte[])
            {
                pictureOriginal = Graphical.ByteArrayToBitmap(test as byte[]);
            }
            #endregion

            if (EmbossContext.Instance.Project == null)
                EmbossContext.Instance.Project = new EmbossProject(lengthX, lengthY, oMax + 1, pMax + 1, (ProjectCapType)capType);

            EmbossContext.Instance.Project.FactorResolution = factorResolution;

            List<EmbossOperation> operations = new List<EmbossOperation>();

            int indexOperation = 0;
            string nameDictionary = string.Format(Resources.DictionaryOperation, indexOperation);
            object hTemp;
            while (docObject.Geometry.UserDictionary.ContainsKey(nameDictionary))
            {
                EmbossOperation operation = null;
                if (docObject.Geometry.UserDictionary.ContainsKey(nameDictionary + Resources.DictionarySculpt))
                {

                    EmbossOperationSculpt sculpt = new EmbossOperationSculpt();
                    if (docObject.Geometry.UserDictionary.TryGetValue(nameDictionary + Resources.DictionaryHeightsArray, out object hAll) && hAll is float[])
                    {
                        sculpt.HeightsDataForShaderAlone = hAll as float[];
                    }
                    operation = sculpt;
                }
                if (docObject.Geometry.UserDictionary.ContainsKey(nameDictionary + Resources.DictionarySmooth))
                {
                    EmbossOperationSmooth sm = new EmbossOperationSmooth();
                    if (docObject.Geometry.UserDictionary.TryGetValue(nameDictionary + Resources.DictionaryHeightsArray, out object hAll) && hAll is float[])
                    {
                        sm.HeightsDataForShaderAlone = hAll as float[];
                    }
                    if (docObject.Geometry.UserDictionary.TryGetInteger(nameDictionary + Resources.DictionarySteps, out int steps))
                    {
                        sm.StepFactor = steps;
                    }
                    int nSteps = 0;
                    List<SmoothAction> loadSteps = new List<SmoothAction>();
                    while (docObject.Geometry.UserDictionary.ContainsKey(nameDictionary + Resources.DictionarySmoothPointBase + nSteps) && docObject.Geometry.UserDictionary.ContainsKey(nameDictionary + Resources.DictionarySmoothDimensionBase + nSteps))
                    {
                        Point3d tpt = docObject.Geometry.UserDictionary.GetPoint3d(nameDictionary + Resources.DictionarySmoothPointBase + nSteps);
                        float tdim = docObject.Geometry.UserDictionary.GetFloat(nameDictionary + Resources.DictionarySmoothDimensionBase + nSteps);
                        loadSteps.Add(new SmoothAction() { Origin = tpt, SizeMid = tdim });
                        nSteps++;
                    }
                    sm.Steps = loadSteps;
                    operation = sm;
                }
                if (docObject.Geometry.UserDictionary.ContainsKey(nameDictionary + Resources.DictionaryByLandscape))
                {
                    CurveOperation tLoadByLandscape = new CurveOperation();
                    List<Guid> loadLDS = new List<Guid>();
                    int nCurves = 0;
                    while (docObject.Geometry.UserDictionary.ContainsKey(nameDictionary + Resources.DictionaryByLandscape + Resources.LDS + nCurves))
                    {
                        bool getV = docObject.Geometry.UserDictionary.TryGetGuid(nameDictionary + Resources.DictionaryByLandscape + Resources.LDS + nCurves, out Guid test123);
                        if (test123 != Guid.Empty)
                        {
                            loadLDS.Add(test123);
                        }
                        nCurves++;
                    }
                    if (loadLDS.Any())
                    {
                        tLoadByLandscape.Ids = loadLDS;
                    }
                    if (docObject.Geometry.UserDictionary.TryGetInteger(nameDictionary + Resources.DictionaryByLandscapeSide, out int side))
                    {
                        tLoadByLandscape.Side = (Side)side;
                    }
                    operation = tLoadByLandscape;
                }
                else if (docObject.Geometry.UserDictionary.ContainsKey(nameDictionary + Resources.DictionaryByLandscapeCurves + Resources.DictionarySubCurve + 0))
                {
                    EmbossOperationByCurves tLoadCurves = new EmbossOperationByCurves();
                    int nCurves = 0;
                    List<Curve> loadCurves = new List<Curve>();
                    while (docObject.Geometry.UserDictionary.ContainsKey(nameDictionary + Resources.DictionaryByLandscapeCurves + Resources.DictionarySubCurve + nCurves))
                    {
                        docObject.Geometry.UserDictionary.TryGetValue(nameDictionary + Resources.DictionaryByLandscapeCurves + Resources.DictionarySubCurve + nCurves, out object tCurve);
                        if (tCurve is Curve)
                        {
                            loadCurves.Add(tCurve as Curve);
                        }
                        nCurves++;
                    }
                    if (docObject.Geometry.UserDictionary.TryGetInteger(nameDictionary + Resources.DictionaryByLandscapeSide, out int side))
                    {
                        tLoadCurves.Side = (Side)side;
                    }
                    operation = tLoadCurves;
                }
                else if (docObject.Geometry.UserDictionary.ContainsKey(nameDictionary + Resources.DictionaryByProfile))
                {
                    EmbossOperationByProfile newOperationByProfile = new EmbossOperationByProfile();
                    if (docObject.Geometry.UserDictionary.TryGetString(nameDictionary + Resources.DictionaryByProfileBrush, out string cloneNameBrushLibrary))
                    {
                        if (!EmbossContext.Instance.BrushLibrary.ExistByName(cloneNameBrushLibrary))
                        {
                            bool getV = docObject.Geometry.UserDictionary.TryGetValue(nameDictionary + Resources.DictionaryByProfileCurve, out object tempCurve);
                            if (tempCurve is Curve)
                            {
                                BrushTemplate create = new BrushTemplate(tempCurve as Curve, cloneNameBrushLibrary);
                                bool isSave = create.Save();
                            }
                        }
                        newOperationByProfile.Brush = EmbossContext.Instance.BrushLibrary.FindByName(cloneNameBrushLibrary);
                        if (newOperationByProfile.Brush == null)
                        {
                            if (EmbossContext.Instance.BrushLibrary.Brushes != null)
                            {
                                if (EmbossContext.Instance.BrushLibrary.Brushes.Any())
                                {
                                    newOperationByProfile.Brush = EmbossContext.Instance.BrushLibrary.Brushes[0];
                                }
                            }
                        }
                    }
                    if (docObject.Geometry.UserDictionary.TryGetDouble(nameDictionary + Resources.DictionaryBase, out double getBase))
                    {
                        newOperationByProfile.Height = getBase;
                    }
                    if (docObject.Geometry.UserDictionary.TryGetDouble(nameDictionary + Resources.DictionaryByProfileOffset, out double getOffset))
                    {
                        newOperationByProfile.Offset = getOffset;
                    }
                    if (docObject.Geometry.UserDictionary.TryGetBool(nameDictionary + Resources.DictionaryByProfileAutoSmooth, out bool getAutoSmooth))
                    {
                        newOperationByProfile.AutoSmooth = getAutoSmooth;
                    }
                    bool getInflate = docObject.Geometry.UserDictionary.TryGetBool(nameDictionary + Resources.DictionaryByProfileInflate, out bool getInflateValue);
                    bool getInflateUniform = docObject.Geometry.UserDictionary.TryGetBool(nameDictionary + Resources.DictionaryByProfileUInflate, out bool getInflateUniformValue);
                    newOperationByProfile.Inflate = getInflateValue;
                    newOperationByProfile.InflateUniform = getInflateUniformValue;
                    newOperationByProfile.InflateCurves = new List<Curve>();
                    int nInflateCurves = 0;
                    while (docObject.Geometry.UserDictionary.TryGetValue(nameDictionary + Resources.DictionaryByProfileUInflate + nInflateCurves, out object getInflateCurve))
                    {
                        if (getInflateCurve is PolylineCurve asPC)
                        {
                            newOperationByProfile.InflateCurves.Add(asPC);
                        }
                        nInflateCurves++;
                    }
                    newOperationByProfile.InflateDistances = new Dictionary<NestedCurvesOneLevel, double>();
                    nInflateCurves = 0;
                    while (docObject.Geometry.UserDictionary.TryGetValue(nameDictionary + Resources.DictionaryInflateDistances + Resources.DictionarySubCurve + nInflateCurves, out object getInflateCurve) && docObject.Geometry.UserDictionary.TryGetDouble(nameDictionary + Resources.DictionaryInflateDistances + Resources.DictionarySubInflateDistance + nInflateCurves, out double getInflateDistance))
                    {
                        if (getInflateCurve is PolylineCurve asPC)
                        {
                            newOperationByProfile.InflateDistances.Add(new NestedCurvesOneLevel(asPC), getInflateDistance);
                        }
                        nInflateCurves++;
                    }
                    operation = newOperationByProfile;
                }
                else if (docObject.Geometry.UserDictionary.ContainsKey(nameDictionary + Resources.DictionaryByStamp))
                {
                    EmbossOperationStamp newOperationByStamp = new EmbossOperationStamp();
                    docObject.Geometry.UserDictionary.TryGetDouble(nameDictionary + Resources.DictionaryBase, out double getBase);
                    docObject.Geometry.UserDictionary.TryGetString(nameDictionary + Resources.DictionaryByStampName, out string nameStamp);
                    bool nSX = docObject.Geometry.UserDictionary.TryGetString(nameDictionary + Resources.DictionaryByStampType, out string nameStampType);
                    newOperationByStamp.Height = getBase;
                    bool getType = docObject.Geometry.UserDictionary.TryGetInteger(nameDictionary + Resources.DictionaryByStampType, out int typeInt);
                    EmbossOperation.OperationTypeEnum typeValue = (EmbossOperation.OperationTypeEnum)typeInt;
                    newOperationByStamp.OperationType = typeValue;
                    List<Guid> ids = new List<Guid>();
                    int nIDs = 0;
                    while (docObject.Geometry.UserDictionary.TryGetGuid(nameDictionary + Resources.DictionaryByStamp + Resources.DictionaryIDSubID + nIDs, out Guid loadID))
                    {
                        ids.Add(loadID);
                        nIDs++;
                    }
                    newOperationByStamp.ParentIds = ids;
                    bool getSX = docObject.Geometry.UserDictionary.TryGetInteger(nameDictionary + Resources.DictionaryByStamp + Resources.DictionaryStampSubSX, out int sx);
                    bool getSY = docObject.Geometry.UserDictionary.TryGetInteger(nameDictionary + Resources.DictionaryByStamp + Resources.DictionaryStampSubSY, out int sy);
                    if (EmbossContext.Instance.StampsLibrary.ExistByName(nameStamp))
                    {
                        StampData libStampData = EmbossContext.Instance.StampsLibrary.FindByName(nameStamp);
                        newOperationByStamp.StampData = libStampData;
                    }
                    else
                    {
                        ushort[,] tArrayRec = new ushort[sx, sy];
                        for (int nx = 0; nx < sx; nx++)
                        {
                            for (int ny = 0; ny < sy; ny++)
                            {
                                string newName = nameDictionary + string.Format(Resources.DictionaryStampSubtractData, nx, ny);
                                if (docObject.Geometry.UserDictionary.TryGetValue(newName, out object getObj))
                                {
                                    ushort converter = (ushort)getObj;
                                    tArrayRec[nx, ny] = converter;
                                }
                            }
                        }
                        newOperationByStamp.StampData = EmbossContext.Instance.StampsLibrary.CreateStampDataByData(tArrayRec, nameStamp);
                    }
                    foreach (Guid currentID in ids)
                    {
                        RhinoObject tRhinoObjectConvert = RhinoDoc.ActiveDoc.Objects.Find(currentID);
                        if (tRhinoObjectConvert == null)
                            continue;
                        EmbossedBrepObject tEmbossBrep = tRhinoObjectConvert as EmbossedBrepObject;
                        if (tEmbossBrep == null)
                        {
                            tEmbossBrep = new EmbossedBrepObject(newOperationByStamp, tRhinoObjectConvert.DuplicateGeometry() as Brep);
                            bool nR = RhinoDoc.ActiveDoc.Objects.Replace(new ObjRef(tRhinoObjectConvert), tEmbossBrep);
                        }
                        else
                        {
                            tEmbossBrep.Component = newOperationByStamp;
                        }
                        tEmbossBrep.ApplyTextureMaterial();
                    }
                    operation = newOperationByStamp;
                }
                else if (docObject.Geometry.UserDictionary.ContainsKey(nameDictionary + Resources.DictionaryCreateByExtrude))
                {
                    EmbossOperationExtrude extrude = new EmbossOperationExtrude();
                    if (docObject.Geometry.UserDictionary.TryGetDouble(nameDictionary + Resources.DictionaryBase, out double tHeight))
                    {
                        extrude.Height = tHeight;
                    }
                    operation = extrude;
                }
                else if (docObject.Geometry.UserDictionary.ContainsKey(nameDictionary + Resources.DictionaryCreateByField))
                {
                    EmbossOperationHeightField field = new EmbossOperationHeightField();
                    if (docObject.Geometry.UserDictionary.TryGetDouble(nameDictionary + Resources.DictionaryBase, out double tHeight))
                    {
                        field.Height = tHeight;
                    }
                    if (docObject.Geometry.UserDictionary.TryGetDouble(nameDictionary + Resources.DictionaryRotateAngle, out double tAngle))
                    {
                        field.Angle = tAngle;
                    }
                    if (docObject.Geometry.UserDictionary.TryGetValue(nameDictionary + Resources.DictionaryByFieldIntervalX, out object hIX) && hIX is Interval)
                    {
                        field.IntervalX = (Interval)hIX;
                    }
                    if (docObject.Geometry.UserDictionary.TryGetValue(nameDictionary + Resources.DictionaryByFieldIntervalY, out object hIY) && hIY is Interval)
                    {
                        field.IntervalY = (Interval)hIY;
                    }
                    if (docObject.Geometry.UserDictionary.TryGetValue(nameDictionary + Resources.DictionaryByFieldPlane, out object hP) && hP is Plane)
                    {
                        field.Plane = (Plane)hP;
                    }
                    if (docObject.Geometry.UserDictionary.TryGetValue(nameDictionary + Resources.DictionaryByFieldImage, out object hI) && hI is byte[])
                    {
                        Bitmap bitmap = new Bitmap(new MemoryStream(hI as byte[]));
                        field.BitmapInput = bitmap;
                    }
                    if (docObject.Geometry.UserDictionary.TryGetPoint3d(nameDictionary + Resources.DictionaryByFieldBoxMin, out Point3d pointMin))
                    {
                        if (docObject.Geometry.UserDictionary.TryGetPoint3d(nameDictionary + Resources.DictionaryByFieldBoxMax, out Point3d pointMax))
                        {
                            field.BoundingBox = new BoundingBox(pointMin, pointMax);
                        }
                    }
                    operation = field;
                }
                else if (docObject.Geometry.UserDictionary.ContainsKey(nameDictionary + Resources.DictionaryCreateByPlane))
                {
                    EmbossOperationHeightOnly plane = new EmbossOperationHeightOnly();
                    if (docObject.Geometry.UserDictionary.TryGetDouble(nameDictionary + Resources.DictionaryBase, out double tHeight))
                    {
                        plane.Height = tHeight;
                    }
                    operation = plane;
                }
                else if (docObject.Geometry.UserDictionary.ContainsKey(nameDictionary + Resources.DictionaryCreateByCarbon))
                {
                    EmbossOperationCarbonBrush carbon = new EmbossOperationCarbonBrush();
                    if (docObject.Geometry.UserDictionary.TryGetValue(nameDictionary + Resources.DictionaryHeightsArray, out object getBase) && getBase is float[])
                    {
                        carbon.HeightsDataForShaderAlone = getBase as float[];
                    }
                    if (docObject.Geometry.UserDictionary.TryGetBool(nameDictionary + Resources.DictionaryByCarbonBg, out bool getBg))
                    {
                        carbon.Acumulate = getBg;
                    }
                    if (docObject.Geometry.UserDictionary.TryGetDouble(nameDictionary + Resources.DictionaryBase, out double getHBase))
                    {
                        carbon.Height = getHBase;
                    }
                    if (docObject.Geometry.UserDictionary.TryGetDouble(nameDictionary + Resources.DictionaryByCarbonSize, out double getSize))
                    {
                        carbon.Size = getSize;
                    }
                    operation = carbon;
                }
                if (operation != null)
                {
                    if (docObject.Geometry.UserDictionary.TryGetValue(nameDictionary + Resources.DictionaryColor, out object getColor) && getColor is Color)
                    {
                        operation.Color = (Color)getColor;
                    }
                    List<Guid> ids = new List<Guid>();
                    int nIds = 0;
                    while (docObject.Geometry.UserDictionary.ContainsKey(nameDictionary + Resources.DictionaryCurvesID + nIds))
                    {
                        bool r = docObject.Geometry.UserDictionary.TryGetGuid(nameDictionary + Resources.DictionaryCurvesID + nIds, out Guid idargument);
                        if (r)
                        {
                            if (RhinoDoc.ActiveDoc.Objects.Find(idargument) != null)
                            {
                                ids.Add(idargument);
                            }
                        }
                        nIds++;
                    }
                    if (ids.Any())
                    {
                        operation.CurvesID = ids;
                    }
                    if (docObject.Geometry.UserDictionary.TryGetBool(nameDictionary + Resources.DictionaryDeleteNested, out bool getDeleteInside))
                    {
                        operation.DeleteInsideNestedCurves = getDeleteInside;
                    }

                    operation.Enable = true;

                    if (docObject.Geometry.UserDictionary.TryGetBool(nameDictionary + Resources.DictionaryNeedCalculate, out bool hNC))
                    {
                        operation.NeedToBeCalculate = true;
                    }
                    if (docObject.Geometry.UserDictionary.TryGetDouble(nameDictionary + Resources.DictionaryZbaseInit, out double hZbaseInit))
                    {
                        operation.ZStart = hZbaseInit;
                    }
                    if (docObject.Geometry.UserDictionary.TryGetInteger(nameDictionary + Resources.DictionaryCreateType, out int type))
                    {
                        operation.OperationType = (EmbossOperation.OperationTypeEnum)type;
                    }
                    if (docObject.Geometry.UserDictionary.TryGetInteger(nameDictionary + Resources.DictionaryPosition, out int position))
                    {
                        operation.Position = position;
                    }
                    if (docObject.Geometry.UserDictionary.TryGetBool(nameDictionary + Resources.DictionaryShowGumballs, out bool showGumballs))
                    {
                        operation.ShowGumballs = showGumballs;
                    }
                    operations.Add(operation);
                }
                if (operation is EmbossOperationHeightField)
                {
                    (operation as EmbossOperationHeightField).CreateNormalMap(true, true);
                }
                #region Add to operation
                indexOperation++;
                nameDictionary = string.Format(Resources.DictionaryOperation, indexOperation);
                #endregion
            }

            if (docObject.Geometry.UserDictionary.TryGetValue(Resources.DictionaryCommonArrayHeights, out hTemp))
            {
                heightsAll = (float[])hTemp;
            }
            snaPointA = new Point3d(0, 0, 0);
            snaPointB = new Point3d(lengthX, lengthY, rZlevel);
            snaPointA.Transform(Transform.Translation(EmbossContext.Instance.Project.Translation));
            snaPointB.Transform(Transform.Translation(EmbossContext.Instance.Project.Translation));
            if (rZlevel < double.Epsilon && heightsAll != null)
            {
                float min = float.MaxValue;
                float max = float.MinValue;
                foreach (var item in heightsAll)
                {
                    if (item > max)
                        max = item;
                    if (item < min)
                        min = item;
                }
                snaPointA = new Point3d(snaPointA.X, snaPointA.Y, (double)min);
                snaPointB = new Point3d(snaPointB.X, snaPointB.Y, (double)max);
                rZlevel = max;
            }

            if (Shader != null)
                Shader.SetZlights(rZlevel);

            EmbossContext.Instance.Project.Operations = operations;
            EmbossContext.Instance.Project.FlipU = flipU;
            EmbossContext.Instance.Project.FlipV = flipV;
            EmbossContext.Instance.Project.FlipW = flip90;
            if (pictureOriginal != null)
            {
                EmbossContext.Instance.Project.PlaceImageBitmapOriginal = pictureOriginal;
                SetPlaceImageEnabled(true);
            }
            if (heightsAll != null)
            {
                EmbossContext.Instance.Project.HeightsDataForShader = heightsAll;
            }
            EmbossContext.Instance.Project.SurfaceOriginID = surfaceOriginID;
            EmbossContext.Instance.Project.SurfaceTargetID = surfaceTargetID;
            #region sort
            EmbossContext.Instance.Project.Operations = EmbossContext.Instance.Project.Operations.OrderBy(T => T.Position).ToList();
            foreach (EmbossOperation operation in EmbossContext.Instance.Project.Operations)
            {
                AddOperationControl(operation);
            }
            foreach (object item32 in operationPanel.Controls)
            {
                object ctrl = item32;
                if (ctrl is OperationControl)
                {
                    OperationControl ftpm = ctrl as OperationControl;
                    ftpm.SetGumballsVisible(ftpm.Operation.ShowGumballs);
                    if (ftpm.Operation is EmbossOperationStamp)
                    {
                        ftpm.EnablePipeline();
                    }

                }
            }
            #endregion sort
            EmbossContext.Instance.Project.SetParameters(lengthX, lengthY, oMax, pMax, (ProjectCapType)capType, deleteBase);
            EmbossContext.Instance.Project.BoundingBox = new BoundingBox(snaPointA, snaPointB);
            if (docObject.Geometry.UserDictionary.TryGetValue(Resources.DictionaryCommonArrayHeights, out test))
            {
                heightsAll = (float[])test;
            }
            EmbossContext.Instance.Project.HeightsDataForShader = heightsAll;
            return true;
        }
    }
    #endregion Usercontrol conduit events for place in project
}
