/*
 * Rebuilds an emboss project from the key/value entries stored in a Rhino object's geometry user
 * dictionary and installs it into the shared EmbossContext singleton project. The method first
 * reads project-wide settings, then walks numbered operation keys upward from index 0 until one is
 * missing, building one operation per index from whichever type marker key is present. It then
 * attaches the settings every operation shares. After the loop it derives a bounding box and light
 * height from the size and height data, assigns everything to the project, sorts operations by
 * Position and creates one panel control for each. The singleton project, this control's panel
 * and, for stamp operations, objects in the active document are all changed along the way.
 */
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
            // Null guards return false before anything is touched, so the caller can tell "not a
            // project" apart from a successful load.
            if (docObject == null)
                return false;
            if (docObject.Geometry == null)
                return false;

            #region Test if exists emboss MARK as emboss project
            // Only the presence of the marker key matters; its stored value is never read. Without
            // it the object is not treated as an emboss project.
            if (!docObject.Geometry.UserDictionary.ContainsKey(global::RhinoEmboss.Properties.Resources.DictionaryProjectEmboss))
                return false;
            #endregion

            #region Common parameters
            // Project-wide settings live under fixed resource keys. The TryGet results are not
            // checked, so reading goes on whether or not each key exists.
            bool flipU = false;
            bool flipV = false;
            bool flip90 = false;
            bool odd = false;
            double lengthX = 100d;
            double lengthY = 100d;
            int bitmapX = 100;
            int bitmapY = 100;
            int factorResolution = 1;
            int capType = 0;
            float maxZ = 0;
            Bitmap pictureOriginal = null;
            float[] heightsAll = null;
            Point3d snaPointA = Point3d.Unset;
            Point3d snaPointB = Point3d.Unset;
            docObject.Geometry.UserDictionary.TryGetBool(Resources.DictionaryCommonMirrorU, out flipU);
            docObject.Geometry.UserDictionary.TryGetDouble(Resources.DictionaryCommonSizeX, out lengthX);
            docObject.Geometry.UserDictionary.TryGetDouble(Resources.DictionaryCommonSizeY, out lengthY);
            docObject.Geometry.UserDictionary.TryGetInteger(Resources.DictionaryCommonDivisionU, out bitmapX);
            docObject.Geometry.UserDictionary.TryGetInteger(Resources.DictionaryCommonDivisionV, out bitmapY);
            docObject.Geometry.UserDictionary.TryGetInteger(Resources.DictionaryCommonFactorResolution, out factorResolution);
            docObject.Geometry.UserDictionary.TryGetBool(Resources.DictionaryCommonMirrorV, out flipV);
            docObject.Geometry.UserDictionary.TryGetBool(Resources.DictionaryCommonFlip90, out flip90);
            docObject.Geometry.UserDictionary.TryGetBool(Resources.DictionaryCommonODD, out odd);
            // The delete-base flag is only passed on later through SetParameters.
            docObject.Geometry.UserDictionary.TryGetBool(TextStrings.UserDictionary_DeleteBase, out bool deleteBase);
            docObject.Geometry.UserDictionary.TryGetInteger(Resources.DictionaryCommonCapType, out capType);
            docObject.Geometry.UserDictionary.TryGetGuid(Resources.DictionaryCommonGuid1, out Guid surfaceOriginID);
            docObject.Geometry.UserDictionary.TryGetGuid(Resources.DictionaryCommonGuid2, out Guid surfaceTargetID);
            docObject.Geometry.UserDictionary.TryGetFloat(Resources.DictionaryCommonZLevel, out maxZ);
            // This writes straight into the cavityMeshId field of the control, not into a local,
            // so loading changes control state even before the project is assigned.
            docObject.Geometry.UserDictionary.TryGetGuid(Resources.DictionaryCommonOriginalGeometryId, out cavityMeshId);
            docObject.Geometry.UserDictionary.TryGetPoint3d(Resources.DictionaryCommonSnaPointA, out snaPointA);
            docObject.Geometry.UserDictionary.TryGetPoint3d(Resources.DictionaryCommonSnaPointB, out snaPointB);
            // The source image is stored as raw bytes and is decoded only when the stored value
            // really is a byte array; anything else leaves pictureOriginal null, and place-image
            // mode stays off below.
            if (docObject.Geometry.UserDictionary.TryGetValue(Resources.DictionaryCommonBitmap, out object storedValue) && storedValue is byte[])
            {
                pictureOriginal = Graphical.ByteArrayToBitmap(storedValue as byte[]);
            }
            #endregion

            // An existing project is reused rather than replaced, and only a missing one is
            // created. The constructor gets one more than each stored division count, so 100
            // divisions by 80 gives a 101 by 81 grid.
            if (EmbossContext.Instance.Project == null)
                EmbossContext.Instance.Project = new EmbossProject(lengthX, lengthY, bitmapX + 1, bitmapY + 1, (ProjectCapType)capType);

            // The resolution factor is applied whether the project was just created or already
            // existed.
            EmbossContext.Instance.Project.FactorResolution = factorResolution;

            List<EmbossOperation> operations = new List<EmbossOperation>();

            int indexOperation = 0;
            // Operation keys are built from a format pattern and a running index. Loading stops at
            // the first index with no key, so if index 2 is missing, index 3 and later are never
            // read.
            string nameDictionary = string.Format(Resources.DictionaryOperation, indexOperation);
            object heightsValue;
            while (docObject.Geometry.UserDictionary.ContainsKey(nameDictionary))
            {
                EmbossOperation operation = null;
                // Sculpt and smooth are tested with separate ifs outside the else-if chain below.
                // If a later marker for the same index also matches, that branch replaces the
                // operation chosen here.
                if (docObject.Geometry.UserDictionary.ContainsKey(nameDictionary + Resources.DictionarySculpt))
                {

                    EmbossOperationSculpt sculpt = new EmbossOperationSculpt();
                    if (docObject.Geometry.UserDictionary.TryGetValue(nameDictionary + Resources.DictionaryHeightsArray, out object heights) && heights is float[])
                    {
                        // The stored per-operation height array is attached only when it is a
                        // float array; otherwise the operation keeps its own default data.
                        sculpt.HeightsDataForShaderAlone = heights as float[];
                    }
                    operation = sculpt;
                }
                if (docObject.Geometry.UserDictionary.ContainsKey(nameDictionary + Resources.DictionarySmooth))
                {
                    EmbossOperationSmooth smooth = new EmbossOperationSmooth();
                    if (docObject.Geometry.UserDictionary.TryGetValue(nameDictionary + Resources.DictionaryHeightsArray, out object heights) && heights is float[])
                    {
                        smooth.HeightsDataForShaderAlone = heights as float[];
                    }
                    if (docObject.Geometry.UserDictionary.TryGetInteger(nameDictionary + Resources.DictionarySteps, out int steps))
                    {
                        smooth.StepFactor = steps;
                    }
                    int nSteps = 0;
                    List<SmoothAction> loadSteps = new List<SmoothAction>();
                    // Smooth steps are numbered from 0 and read while both the point key and the
                    // dimension key exist for that number. A step with only one of the two ends
                    // the list.
                    while (docObject.Geometry.UserDictionary.ContainsKey(nameDictionary + Resources.DictionarySmoothPointBase + nSteps) && docObject.Geometry.UserDictionary.ContainsKey(nameDictionary + Resources.DictionarySmoothDimensionBase + nSteps))
                    {
                        Point3d origin = docObject.Geometry.UserDictionary.GetPoint3d(nameDictionary + Resources.DictionarySmoothPointBase + nSteps);
                        float sizeMid = docObject.Geometry.UserDictionary.GetFloat(nameDictionary + Resources.DictionarySmoothDimensionBase + nSteps);
                        loadSteps.Add(new SmoothAction() { Origin = origin, SizeMid = sizeMid });
                        nSteps++;
                    }
                    // The step list is always assigned, so a smooth with no stored steps gets an
                    // empty list rather than keeping any previous value.
                    smooth.Steps = loadSteps;
                    operation = smooth;
                }
                // This starts the main type chain. At most one of the landscape, curves, profile,
                // stamp, extrude, field, plane and carbon branches runs for each index, tested in
                // that order.
                if (docObject.Geometry.UserDictionary.ContainsKey(nameDictionary + Resources.DictionaryByLandscape))
                {
                    CurveOperation curveOperation = new CurveOperation();
                    List<Guid> imprintIds = new List<Guid>();
                    int nCurves = 0;
                    while (docObject.Geometry.UserDictionary.ContainsKey(nameDictionary + Resources.DictionaryByLandscape + Resources.LDS + nCurves))
                    {
                        docObject.Geometry.UserDictionary.TryGetGuid(nameDictionary + Resources.DictionaryByLandscape + Resources.LDS + nCurves, out Guid imprintId);
                        // Empty GUIDs are skipped but still advance the counter, so later numbered
                        // ids are still found.
                        if (imprintId != Guid.Empty)
                        {
                            imprintIds.Add(imprintId);
                        }
                        nCurves++;
                    }
                    // Ids are only assigned when at least one was read; otherwise the
                    // CurveOperation keeps what its constructor set.
                    if (imprintIds.Any())
                    {
                        curveOperation.Ids = imprintIds;
                    }
                    if (docObject.Geometry.UserDictionary.TryGetInteger(nameDictionary + Resources.DictionaryByLandscapeSide, out int side))
                    {
                        curveOperation.Side = (Side)side;
                    }
                    operation = curveOperation;
                }
                else if (docObject.Geometry.UserDictionary.ContainsKey(nameDictionary + Resources.DictionaryByLandscapeCurves) || docObject.Geometry.UserDictionary.ContainsKey(nameDictionary + Resources.DictionaryByLandscapeCurves + Resources.DictionarySubCurve + 0))
                {
                    EmbossOperationByCurves byCurves = new EmbossOperationByCurves();
                    int nCurves = 0;
                    List<Curve> loadCurves = new List<Curve>();
                    while (docObject.Geometry.UserDictionary.ContainsKey(nameDictionary + Resources.DictionaryByLandscapeCurves + Resources.DictionarySubCurve + nCurves))
                    {
                        docObject.Geometry.UserDictionary.TryGetValue(nameDictionary + Resources.DictionaryByLandscapeCurves + Resources.DictionarySubCurve + nCurves, out object curve);
                        if (curve is Curve)
                        {
                            loadCurves.Add(curve as Curve);
                        }
                        nCurves++;
                    }
                    byCurves.Curves = loadCurves;
                    if (docObject.Geometry.UserDictionary.TryGetInteger(nameDictionary + Resources.DictionaryByLandscapeSide, out int side))
                    {
                        byCurves.Side = (Side)side;
                    }
                    operation = byCurves;
                }
                else if (docObject.Geometry.UserDictionary.ContainsKey(nameDictionary + Resources.DictionaryByProfile))
                {
                    EmbossOperationByProfile newOperationByProfile = new EmbossOperationByProfile();
                    // With no stored brush name the Brush property is left untouched. With a name,
                    // the brush is looked up in the shared library, rebuilt from the stored curve
                    // when the library lacks it, and otherwise replaced by the library's first
                    // brush.
                    if (docObject.Geometry.UserDictionary.TryGetString(nameDictionary + Resources.DictionaryByProfileBrush, out string brushName))
                    {
                        if (!EmbossContext.Instance.BrushLibrary.ExistByName(brushName))
                        {
                            docObject.Geometry.UserDictionary.TryGetValue(nameDictionary + Resources.DictionaryByProfileCurve, out object brushCurve);
                            if (brushCurve is Curve)
                            {
                                // Saving the rebuilt template comes before FindByName below, so
                                // that the brush can be found by its name.
                                BrushTemplate brush = new BrushTemplate(brushCurve as Curve, brushName);
                                brush.Save();
                            }
                        }
                        newOperationByProfile.Brush = EmbossContext.Instance.BrushLibrary.FindByName(brushName);
                        // This fallback covers a name that is missing from the library and has no
                        // stored curve. If the library is empty or its list is null, Brush stays
                        // null.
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
                    if (docObject.Geometry.UserDictionary.TryGetDouble(nameDictionary + Resources.DictionaryBase, out double height))
                    {
                        newOperationByProfile.Height = height;
                    }
                    if (docObject.Geometry.UserDictionary.TryGetDouble(nameDictionary + Resources.DictionaryByProfileOffset, out double offset))
                    {
                        newOperationByProfile.Offset = offset;
                    }
                    if (docObject.Geometry.UserDictionary.TryGetBool(nameDictionary + Resources.DictionaryByProfileAutoSmooth, out bool autoSmooth))
                    {
                        newOperationByProfile.AutoSmooth = autoSmooth;
                    }
                    // Both inflate flags are assigned whether or not their keys were found, taking
                    // whatever the TryGet calls wrote out.
                    docObject.Geometry.UserDictionary.TryGetBool(nameDictionary + Resources.DictionaryByProfileInflate, out bool inflate);
                    docObject.Geometry.UserDictionary.TryGetBool(nameDictionary + Resources.DictionaryByProfileUInflate, out bool inflateUniform);
                    newOperationByProfile.Inflate = inflate;
                    newOperationByProfile.InflateUniform = inflateUniform;
                    newOperationByProfile.InflateCurves = new List<Curve>();
                    int nInflateCurves = 0;
                    // Inflate curves use the uniform-inflate key plus a number, counting from 0
                    // until a key is missing. Only PolylineCurve values are kept, but other values
                    // still advance the count.
                    while (docObject.Geometry.UserDictionary.TryGetValue(nameDictionary + Resources.DictionaryByProfileUInflate + nInflateCurves, out object inflateCurve))
                    {
                        if (inflateCurve is PolylineCurve polylineCurve)
                        {
                            newOperationByProfile.InflateCurves.Add(polylineCurve);
                        }
                        nInflateCurves++;
                    }
                    newOperationByProfile.InflateDistances = new Dictionary<NestedCurvesOneLevel, double>();
                    nInflateCurves = 0;
                    // Distances are stored as numbered curve/value pairs. Reading stops at the
                    // first number where either the curve or a readable double is missing;
                    // non-polyline curves are skipped.
                    while (docObject.Geometry.UserDictionary.TryGetValue(nameDictionary + Resources.DictionaryInflateDistances + Resources.DictionarySubCurve + nInflateCurves, out object inflateCurve) && docObject.Geometry.UserDictionary.TryGetDouble(nameDictionary + Resources.DictionaryInflateDistances + Resources.DictionarySubInflateDistance + nInflateCurves, out double inflateDistance))
                    {
                        if (inflateCurve is PolylineCurve polylineCurve)
                        {
                            newOperationByProfile.InflateDistances.Add(new NestedCurvesOneLevel(polylineCurve), inflateDistance);
                        }
                        nInflateCurves++;
                    }
                    operation = newOperationByProfile;
                }
                else if (docObject.Geometry.UserDictionary.ContainsKey(nameDictionary + Resources.DictionaryByStamp))
                {
                    EmbossOperationStamp newOperationByStamp = new EmbossOperationStamp();
                    docObject.Geometry.UserDictionary.TryGetDouble(nameDictionary + Resources.DictionaryBase, out double height);
                    // The stamp-type key is read both as a string and as an integer. Only the
                    // integer is used, cast straight to the operation type enum, and the common
                    // create-type key further down can overwrite it.
                    docObject.Geometry.UserDictionary.TryGetString(nameDictionary + Resources.DictionaryByStampName, out string nameStamp);
                    docObject.Geometry.UserDictionary.TryGetString(nameDictionary + Resources.DictionaryByStampType, out string nameStampType);
                    newOperationByStamp.Height = height;
                    docObject.Geometry.UserDictionary.TryGetInteger(nameDictionary + Resources.DictionaryByStampType, out int typeInt);
                    EmbossOperation.OperationTypeEnum typeValue = (EmbossOperation.OperationTypeEnum)typeInt;
                    newOperationByStamp.OperationType = typeValue;
                    List<Guid> ids = new List<Guid>();
                    int nIDs = 0;
                    // Parent ids are read from numbered keys until the first lookup fails.
                    while (docObject.Geometry.UserDictionary.TryGetGuid(nameDictionary + Resources.DictionaryByStamp + Resources.DictionaryIDSubID + nIDs, out Guid parentId))
                    {
                        ids.Add(parentId);
                        nIDs++;
                    }
                    newOperationByStamp.ParentIds = ids;
                    // The stored stamp width and height are needed only when the named stamp is
                    // not in the library and its pixels must be rebuilt.
                    docObject.Geometry.UserDictionary.TryGetInteger(nameDictionary + Resources.DictionaryByStamp + Resources.DictionaryStampSubSX, out int sx);
                    docObject.Geometry.UserDictionary.TryGetInteger(nameDictionary + Resources.DictionaryByStamp + Resources.DictionaryStampSubSY, out int sy);
                    if (EmbossContext.Instance.StampsLibrary.ExistByName(nameStamp))
                    {
                        StampData libStampData = EmbossContext.Instance.StampsLibrary.FindByName(nameStamp);
                        newOperationByStamp.StampData = libStampData;
                    }
                    else
                    {
                        // The pixel grid is rebuilt from one key per cell, formatted with its x
                        // and y index. For sx = 2 and sy = 3 that is six keys; a missing key
                        // leaves that cell at 0. Each stored value must be a boxed ushort, or the
                        // unboxing cast throws.
                        ushort[,] data = new ushort[sx, sy];
                        for (int nx = 0; nx < sx; nx++)
                        {
                            for (int ny = 0; ny < sy; ny++)
                            {
                                string key = nameDictionary + string.Format(Resources.DictionaryStampSubtractData, nx, ny);
                                if (docObject.Geometry.UserDictionary.TryGetValue(key, out object pixel))
                                {
                                    data[nx, ny] = (ushort)pixel;
                                }
                            }
                        }
                        // The rebuilt data is turned into a stamp through the library under the
                        // stored name.
                        newOperationByStamp.StampData = EmbossContext.Instance.StampsLibrary.CreateStampDataByData(data, nameStamp);
                    }
                    // Every parent object still present in the active document is tied to this
                    // stamp operation. Ids no longer found are skipped.
                    foreach (Guid currentID in ids)
                    {
                        RhinoObject rhinoObject = RhinoDoc.ActiveDoc.Objects.Find(currentID);
                        if (rhinoObject == null)
                            continue;
                        EmbossedBrepObject embossedBrep = rhinoObject as EmbossedBrepObject;
                        // A plain object is swapped in the document for an EmbossedBrepObject
                        // built on a copy of its geometry cast to Brep. An object that is already
                        // embossed just gets the new operation as its component.
                        if (embossedBrep == null)
                        {
                            embossedBrep = new EmbossedBrepObject(newOperationByStamp, rhinoObject.DuplicateGeometry() as Brep);
                            RhinoDoc.ActiveDoc.Objects.Replace(new ObjRef(rhinoObject), embossedBrep);
                        }
                        else
                        {
                            embossedBrep.Component = newOperationByStamp;
                        }
                        // The texture material is applied in both cases, after the component has
                        // been set.
                        embossedBrep.ApplyTextureMaterial();
                    }
                    operation = newOperationByStamp;
                }
                else if (docObject.Geometry.UserDictionary.ContainsKey(nameDictionary + Resources.DictionaryCreateByExtrude))
                {
                    EmbossOperationExtrude extrude = new EmbossOperationExtrude();
                    // Extrude, height-only and carbon operations keep their own default height
                    // when the base key is absent.
                    if (docObject.Geometry.UserDictionary.TryGetDouble(nameDictionary + Resources.DictionaryBase, out double height))
                    {
                        extrude.Height = height;
                    }
                    operation = extrude;
                }
                else if (docObject.Geometry.UserDictionary.ContainsKey(nameDictionary + Resources.DictionaryCreateByField))
                {
                    EmbossOperationHeightField field = new EmbossOperationHeightField();
                    if (docObject.Geometry.UserDictionary.TryGetDouble(nameDictionary + Resources.DictionaryBase, out double height))
                    {
                        field.Height = height;
                    }
                    // Rotation angle, intervals and plane are set only when present and of the
                    // expected type, so missing entries keep the field's defaults.
                    if (docObject.Geometry.UserDictionary.TryGetDouble(nameDictionary + Resources.DictionaryRotateAngle, out double angle))
                    {
                        field.Angle = angle;
                    }
                    if (docObject.Geometry.UserDictionary.TryGetValue(nameDictionary + Resources.DictionaryByFieldIntervalX, out object intervalX) && intervalX is Interval)
                    {
                        field.IntervalX = (Interval)intervalX;
                    }
                    if (docObject.Geometry.UserDictionary.TryGetValue(nameDictionary + Resources.DictionaryByFieldIntervalY, out object intervalY) && intervalY is Interval)
                    {
                        field.IntervalY = (Interval)intervalY;
                    }
                    if (docObject.Geometry.UserDictionary.TryGetValue(nameDictionary + Resources.DictionaryByFieldPlane, out object plane) && plane is Plane)
                    {
                        field.Plane = (Plane)plane;
                    }
                    if (docObject.Geometry.UserDictionary.TryGetValue(nameDictionary + Resources.DictionaryByFieldImage, out object imageBytes) && imageBytes is byte[])
                    {
                        // The image bytes go into a bitmap through a memory stream that is not
                        // disposed; GDI+ needs that stream for as long as the bitmap lives.
                        Bitmap bitmap = new Bitmap(new MemoryStream(imageBytes as byte[]));
                        field.BitmapInput = bitmap;
                    }
                    // The bounding box is set only when both corners are stored; a lone minimum is
                    // ignored.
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
                    EmbossOperationHeightOnly heightOnly = new EmbossOperationHeightOnly();
                    if (docObject.Geometry.UserDictionary.TryGetDouble(nameDictionary + Resources.DictionaryBase, out double height))
                    {
                        heightOnly.Height = height;
                    }
                    operation = heightOnly;
                }
                else if (docObject.Geometry.UserDictionary.ContainsKey(nameDictionary + Resources.DictionaryCreateByCarbon))
                {
                    EmbossOperationCarbonBrush carbon = new EmbossOperationCarbonBrush();
                    if (docObject.Geometry.UserDictionary.TryGetValue(nameDictionary + Resources.DictionaryHeightsArray, out object heights) && heights is float[])
                    {
                        carbon.HeightsDataForShaderAlone = heights as float[];
                    }
                    if (docObject.Geometry.UserDictionary.TryGetBool(nameDictionary + Resources.DictionaryByCarbonBg, out bool accumulate))
                    {
                        // The stored background flag is what sets the carbon brush's accumulate
                        // mode.
                        carbon.Acumulate = accumulate;
                    }
                    if (docObject.Geometry.UserDictionary.TryGetDouble(nameDictionary + Resources.DictionaryBase, out double height))
                    {
                        carbon.Height = height;
                    }
                    if (docObject.Geometry.UserDictionary.TryGetDouble(nameDictionary + Resources.DictionaryByCarbonSize, out double size))
                    {
                        carbon.Size = size;
                    }
                    operation = carbon;
                }
                // Shared settings are read only when some type branch matched. An index with no
                // known marker is skipped, but the index still advances, so later operations still
                // load.
                if (operation != null)
                {
                    if (docObject.Geometry.UserDictionary.TryGetValue(nameDictionary + Resources.DictionaryColor, out object color) && color is Color)
                    {
                        operation.Color = (Color)color;
                    }
                    List<Guid> ids = new List<Guid>();
                    int nIds = 0;
                    // Curve ids are kept only when the curve still exists in the active document;
                    // deleted curves drop out silently. CurvesID is assigned only when at least
                    // one survives.
                    while (docObject.Geometry.UserDictionary.ContainsKey(nameDictionary + Resources.DictionaryCurvesID + nIds))
                    {
                        bool found = docObject.Geometry.UserDictionary.TryGetGuid(nameDictionary + Resources.DictionaryCurvesID + nIds, out Guid curveId);
                        if (found)
                        {
                            if (RhinoDoc.ActiveDoc.Objects.Find(curveId) != null)
                            {
                                ids.Add(curveId);
                            }
                        }
                        nIds++;
                    }
                    if (ids.Any())
                    {
                        operation.CurvesID = ids;
                    }
                    if (docObject.Geometry.UserDictionary.TryGetBool(nameDictionary + Resources.DictionaryDeleteNested, out bool deleteInside))
                    {
                        operation.DeleteInsideNestedCurves = deleteInside;
                    }

                    // Every loaded operation starts enabled; no stored enable state is read.
                    operation.Enable = true;

                    // The flag is set to true whenever the key is present; the stored value itself
                    // does not change the outcome.
                    if (docObject.Geometry.UserDictionary.TryGetBool(nameDictionary + Resources.DictionaryNeedCalculate, out bool needCalculate))
                    {
                        operation.NeedToBeCalculate = true;
                    }
                    if (docObject.Geometry.UserDictionary.TryGetDouble(nameDictionary + Resources.DictionaryZbaseInit, out double zStart))
                    {
                        operation.ZStart = zStart;
                    }
                    // This overrides the type taken from the stamp-type key in the stamp branch
                    // whenever the create-type key exists.
                    if (docObject.Geometry.UserDictionary.TryGetInteger(nameDictionary + Resources.DictionaryCreateType, out int type))
                    {
                        operation.OperationType = (EmbossOperation.OperationTypeEnum)type;
                    }
                    // Position decides the final order after loading, not the order of the
                    // numbered keys.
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
                // A height field builds its normal map as soon as it is loaded, after its bitmap,
                // plane and box have been set above.
                if (operation is EmbossOperationHeightField)
                {
                    (operation as EmbossOperationHeightField).CreateNormalMap(true, true);
                }
                #region Add to operation
                // The key for the next index is built here; the while condition then decides
                // whether loading goes on.
                indexOperation++;
                nameDictionary = string.Format(Resources.DictionaryOperation, indexOperation);
                #endregion
            }

            // The merged height array is cast directly, so a stored value of another type throws.
            if (docObject.Geometry.UserDictionary.TryGetValue(Resources.DictionaryCommonArrayHeights, out heightsValue))
            {
                heightsAll = (float[])heightsValue;
            }
            // The stored snap points are replaced. The box runs from the origin to (lengthX,
            // lengthY, maxZ), shifted by the project translation. For example 100 by 50 with maxZ
            // 10 and translation (5, 0, 0) gives (5, 0, 0) and (105, 50, 10).
            snaPointA = new Point3d(0, 0, 0);
            snaPointB = new Point3d(lengthX, lengthY, maxZ);
            snaPointA.Transform(Transform.Translation(EmbossContext.Instance.Project.Translation));
            snaPointB.Transform(Transform.Translation(EmbossContext.Instance.Project.Translation));
            // When no positive Z level was stored, the Z range comes from the height data. Heights
            // {-2, 0, 3.5} give corner Z values -2 and 3.5 and maxZ 3.5. An empty array leaves min
            // at float.MaxValue and max at float.MinValue, and those become the Z values.
            if (maxZ < double.Epsilon && heightsAll != null)
            {
                float min = float.MaxValue;
                float max = float.MinValue;
                foreach (var height in heightsAll)
                {
                    if (height > max)
                        max = height;
                    if (height < min)
                        min = height;
                }
                snaPointA = new Point3d(snaPointA.X, snaPointA.Y, (double)min);
                snaPointB = new Point3d(snaPointB.X, snaPointB.Y, (double)max);
                maxZ = max;
            }

            // The shader's light height uses maxZ after it may have been derived from the heights
            // above.
            if (Shader != null)
                Shader.SetZlights(maxZ);

            EmbossContext.Instance.Project.Operations = operations;
            EmbossContext.Instance.Project.FlipU = flipU;
            EmbossContext.Instance.Project.FlipV = flipV;
            // The stored 90-degree flip flag drives the project's W flip.
            EmbossContext.Instance.Project.FlipW = flip90;
            // Place-image mode is switched on only when a source image was decoded.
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
            // OrderBy is stable, so operations with equal Position keep their load order. Controls
            // are then added in this sorted order.
            EmbossContext.Instance.Project.Operations = EmbossContext.Instance.Project.Operations.OrderBy(op => op.Position).ToList();
            foreach (EmbossOperation operation in EmbossContext.Instance.Project.Operations)
            {
                AddOperationControl(operation);
            }
            // This pass covers every OperationControl now in the panel, including any that were
            // there before this load, and syncs gumball visibility from each operation. Stamp
            // operations also get their pipeline enabled.
            foreach (object control in operationPanel.Controls)
            {
                if (control is OperationControl)
                {
                    OperationControl operationControl = control as OperationControl;
                    operationControl.SetGumballsVisible(operationControl.Operation.ShowGumballs);
                    if (operationControl.Operation is EmbossOperationStamp)
                    {
                        operationControl.EnablePipeline();
                    }

                }
            }
            #endregion sort
            // Unlike the constructor call above, SetParameters gets the stored division counts
            // without the extra one, together with the delete-base flag.
            EmbossContext.Instance.Project.SetParameters(lengthX, lengthY, bitmapX, bitmapY, (ProjectCapType)capType, deleteBase);
            // The box is built from the corners computed after the loop.
            EmbossContext.Instance.Project.BoundingBox = new BoundingBox(snaPointA, snaPointB);
            // The heights are read again from the same key, and this assignment runs even when
            // heightsAll is null, unlike the guarded one above.
            if (docObject.Geometry.UserDictionary.TryGetValue(Resources.DictionaryCommonArrayHeights, out storedValue))
            {
                heightsAll = (float[])storedValue;
            }
            EmbossContext.Instance.Project.HeightsDataForShader = heightsAll;
            // True is returned whenever the marker key exists, even if no operation was loaded.
            return true;
        }
    }
    #endregion Usercontrol conduit events for place in project
}
