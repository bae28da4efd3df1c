/*
 * Writes the current emboss project and every one of its operations into the user dictionary of a
 * geometry object, so they travel with that geometry as flat key/value entries. Project-wide
 * values are read from the EmbossContext singleton at call time; only the core cavity mesh id
 * comes from the caller. Each operation gets a key prefix built from its list index, and a chain
 * of independent type tests appends extra entries for each operation subclass it matches. Keys
 * come from TextStrings. Any exception stops the writing and yields false, so the project must be
 * fully set up before this is called.
 */
using Rhino;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.UI;

using EmbossOptions;

using RhinoEmboss.Kernel;
using RhinoEmboss.Kernel.Operations;
using RhinoEmboss.Kernel.Tools;
using RhinoEmboss.UI;
using RhinoEmboss.UI.Controls;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace RhinoEmboss.Commands.Emboss
{
    public partial class RhinoEmbossMainUserControl : RhinoEmbossUserControl
    {
        /// <summary>
        /// Save all info in a RhinoObject obtained by EmbossedObject
        /// </summary>
        /// <param name="rhinoObj">EmbossedObject from save information</param>
        /// <returns>False if no save</returns>
        public static bool SaveInfoToRhinoObj(GeometryBase rhinoObj, Guid coreCavityMeshID)
        {
            // A null target is rejected before any dictionary access, so nothing is written and
            // the caller gets false.
            if (rhinoObj == null)
                return false;
            // Every write runs inside this try, so a failing Set, a failed conversion or a null
            // property further down (for example StampData or Brush) ends the whole save with
            // false. Entries written before the failure are not removed, so the dictionary can be
            // left partly filled.
            try
            {
                // Project
                rhinoObj.UserDictionary.Set(TextStrings.UserDictionary_IsEmbossedObject, true);
                // Values come from EmbossContext.Instance.Project as it is at the moment of the
                // call, so the project must hold the state to be saved before this runs.
                rhinoObj.UserDictionary.Set(TextStrings.UserDictionary_DeleteBase, EmbossContext.Instance.Project.DeleteBase);
                rhinoObj.UserDictionary.Set(TextStrings.UserDictionary_BitmapX, EmbossContext.Instance.Project.BitmapX);
                rhinoObj.UserDictionary.Set(TextStrings.UserDictionary_BitmapY, EmbossContext.Instance.Project.BitmapY);
                rhinoObj.UserDictionary.Set(TextStrings.UserDictionary_ProjectX, EmbossContext.Instance.Project.X);
                rhinoObj.UserDictionary.Set(TextStrings.UserDictionary_ProjectY, EmbossContext.Instance.Project.Y);
                rhinoObj.UserDictionary.Set(TextStrings.UserDictionary_ProjectFactorResolution, EmbossContext.Instance.Project.FactorResolution);
                rhinoObj.UserDictionary.Set(TextStrings.UserDictionary_ProjectFlipU, EmbossContext.Instance.Project.FlipU);
                rhinoObj.UserDictionary.Set(TextStrings.UserDictionary_ProjectFlipV, EmbossContext.Instance.Project.FlipV);
                rhinoObj.UserDictionary.Set(TextStrings.UserDictionary_ProjectFlipW, EmbossContext.Instance.Project.FlipW);
                rhinoObj.UserDictionary.Set(TextStrings.UserDictionary_ProjectSurfaceOriginID, EmbossContext.Instance.Project.SurfaceOriginID);
                rhinoObj.UserDictionary.Set(TextStrings.UserDictionary_ProjectSurfaceTargetID, EmbossContext.Instance.Project.SurfaceTargetID);
                rhinoObj.UserDictionary.Set(TextStrings.UserDictionary_ProjectMaxZ, EmbossContext.Instance.Project.MaxZ);
                // The cap type enum is stored as its int value, so reading it back needs a cast to
                // the same enum.
                rhinoObj.UserDictionary.Set(TextStrings.UserDictionary_ProjectProjectCapType, (int)EmbossContext.Instance.Project.ProjectCapType);
                // This id is the caller's parameter, not a project property, so the caller decides
                // which cavity mesh is linked to this object.
                rhinoObj.UserDictionary.Set(TextStrings.UserDictionary_ProjectCoreCavityMeshID, coreCavityMeshID);
                // The bounding box is split into two point entries, Min here and Max on the next
                // line; both are needed to rebuild it.
                rhinoObj.UserDictionary.Set(TextStrings.UserDictionary_ProjectBoundingBoxMin, EmbossContext.Instance.Project.BoundingBox.Min);
                rhinoObj.UserDictionary.Set(TextStrings.UserDictionary_ProjectBoundingBoxMax, EmbossContext.Instance.Project.BoundingBox.Max);
                // The original placed image is stored only when it exists and its byte conversion
                // returns non-null data; otherwise the key is simply absent rather than set to an
                // empty array.
                if (EmbossContext.Instance.Project.PlaceImageBitmapOriginal != null)
                {
                    byte[] bitmapBytes = Graphical.BitmapToByteArray(EmbossContext.Instance.Project.PlaceImageBitmapOriginal);
                    if (bitmapBytes != null)
                    {
                        rhinoObj.UserDictionary.Set(TextStrings.UserDictionary_BitmapInput, bitmapBytes);
                    }
                }
                // We save this info of heights in the shader
                if (EmbossContext.Instance.Project.HeightsDataForShader != null)
                {
                    // Written only when heights exist, so a missing key means there was no shader
                    // height data, not an empty set.
                    rhinoObj.UserDictionary.Set(TextStrings.UserDictionary_ProjectHeightInShader, EmbossContext.Instance.Project.HeightsDataForShader);
                }

                // Operations
                for (int i = 0; i < EmbossContext.Instance.Project.Operations.Count; i++)
                {
                    // Operations are written in list order, and the index i is what separates one
                    // operation's keys from another's.
                    EmbossOperation operation = EmbossContext.Instance.Project.Operations[i];
                    // The prefix is the format string filled with the operation index, e.g. index
                    // 2 gives that format's text with 2 in place. The bare prefix is set to true
                    // as a marker that operation i exists, and all of its other keys are the
                    // prefix plus a suffix.
                    string keyPrefix = string.Format(RhinoEmbossMainUserControl.TextStrings.UserDictionary_PrefixOperationOperation, i);
                    rhinoObj.UserDictionary.Set(keyPrefix, true);
                    rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationColor, operation.Color);
                    rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationDeleteInsideNestedCurves, operation.DeleteInsideNestedCurves);
                    rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationEnable, operation.Enable);
                    rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationNeedToBeCalculate, operation.NeedToBeCalculate);
                    rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationOperationType, (int)operation.OperationType);
                    // Every operation, whatever its type, gets these common entries before any
                    // type-specific ones.
                    rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationPosition, operation.Position);
                    rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationZStart, operation.ZStart);
                    rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationShowGumballs, operation.ShowGumballs);

                    // Curve ids are stored as prefix plus curve suffix plus index j. A null or
                    // empty list writes nothing, and no count is stored, so the number of ids is
                    // shown only by which indexed keys exist.
                    if (operation.CurvesID != null)
                    {
                        if (operation.CurvesID.Any() == true)
                        {
                            for (int j = 0; j < operation.CurvesID.Count; j++)
                            {
                                Guid curveID = operation.CurvesID[j];
                                rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationPrefixCurve + j, curveID);
                            }
                        }
                    }
                    // View each sheet with nested curves
                    List<NestedCurvesOneLevel> nestedCurves = operation.GetNestedCurves();
                    // For each nested level j, the top curve goes under the top-curve suffix plus
                    // j, and each inside curve under the inside-curve suffix plus a number built
                    // from j and k. A null or empty result writes nothing.
                    if (nestedCurves != null)
                    {
                        if (nestedCurves.Any() == true)
                        {
                            for (int j = 0; j < nestedCurves.Count; j++)
                            {
                                PolylineCurve topCurve = nestedCurves[j].TopCurve;
                                List<PolylineCurve> insideCurves = nestedCurves[j].InsideCurves;

                                rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_PrefixTopCurve + j, topCurve);
                                for (int k = 0; k < insideCurves.Count; k++)
                                {
                                    PolylineCurve insideCurve = insideCurves[k];
                                    // j is turned into text with the invariant culture before
                                    // being placed in the format with k, e.g. level 1, inside
                                    // curve 0 fills the format with "1" and 0, so the entries of
                                    // different levels stay apart.
                                    string number = string.Format(TextStrings.UserDictionary_InsideCurveNumberFormat, j.ToString(CultureInfo.InvariantCulture), k);
                                    rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationPrefixInsideCurve + number, insideCurve);
                                }
                            }
                        }
                    }

                    #region Mouse tools
                    // Mouse operations store their own shader heights. The Smooth, Sculpt and
                    // CarbonBrush tests below form an else-if chain, so at most one of those three
                    // writes its entries.
                    if (operation is EmbossOperationMouse)
                    {
                        EmbossOperationMouse operationMouse = operation as EmbossOperationMouse;
                        rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationHeightsDataForShaderAlone, operationMouse.HeightsDataForShaderAlone);
                        #region Smooth
                        if (operation is EmbossOperationSmooth)
                        {
                            EmbossOperationSmooth operationSmooth = operation as EmbossOperationSmooth;
                            // Each mouse subtype sets its own marker key to true, which is what
                            // tells its kind apart from the others in the stored data.
                            rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationMouseSmooth, true);
                            rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationMouseSmoothStepFactor, operationSmooth.StepFactor);
                            // Steps are stored as pairs, Origin and SizeMid, sharing the same
                            // index j. No count is written, so the steps run from index 0 up to
                            // the first missing pair.
                            for (int j = 0; j < operationSmooth.Steps.Count; j++)
                            {
                                SmoothAction action = operationSmooth.Steps[j];
                                rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationMouseSmoothStepsOrigin + j, action.Origin);
                                rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationMouseSmoothStepsSizeMid + j, action.SizeMid);
                            }
                        }
                        #endregion
                        #region Sculpt
                        else if (operation is EmbossOperationSculpt)
                        {
                            rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationMouseSculpt, true);
                        }
                        #endregion
                        #region CarbonBrush
                        else if (operation is EmbossOperationCarbonBrush)
                        {
                            EmbossOperationCarbonBrush operationCarbonBrush = operation as EmbossOperationCarbonBrush;
                            rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationMouseCarbonBrush, true);
                            // Only CarbonBrush stores the accumulate flag, brush height and size.
                            // The height uses the shared OperationHeight key that other branches
                            // also write.
                            rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationMouseCarbonBrushAccumulate, operationCarbonBrush.Acumulate);
                            rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationHeight, operationCarbonBrush.Height);
                            rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationMouseCarbonBrushSize, operationCarbonBrush.Size);
                        }
                        #endregion
                    }
                    #endregion

                    #region Stamps tools
                    // This test and the ones after it are separate ifs, not else-ifs, so an
                    // operation that passes several type checks gets entries from each. Where two
                    // branches write the same key (OperationHeight or OperationStampSide), the
                    // later write replaces the earlier value.
                    if (operation is CurveOperation)
                    {
                        CurveOperation operationCurve = operation as CurveOperation;
                        rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationStamp, true);
                        // Imprint ids go under the imprint suffix plus index j, with no stored
                        // count.
                        for (int j = 0; j < operationCurve.ImprintIds.Count; j++)
                        {
                            Guid itemImprintId = operationCurve.ImprintIds[j];
                            rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationStampImprintId + j, itemImprintId);
                        }
                        // Side is stored as an int, as with the other enums here.
                        rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationStampSide, (int)operationCurve.Side);
                    }

                    if (operation is EmbossOperationStamp)
                    {
                        EmbossOperationStamp operationStamp = operation as EmbossOperationStamp;
                        rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationStampImageBmp, true);
                        rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationHeight, operationStamp.Height);
                        // StampData is dereferenced without a null check, so a stamp without data
                        // ends the save with false through the catch.
                        rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationStampImageBmpName, operationStamp.StampData.Name);
                        rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationStampImageBmpPath, operationStamp.StampData.Path);
                        // The operation type is written a second time under a stamp-specific key,
                        // besides the common OperationType entry written earlier.
                        rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationStampImageBmpType, (int)operationStamp.OperationType);

                        // Parent ids are written by index j, with the same indexed layout as the
                        // imprint ids.
                        for (int j = 0; j < operationStamp.ParentIds.Count; j++)
                        {
                            Guid itemParentId = operationStamp.ParentIds[j];
                            rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationStampImageBmpParentId + j, itemParentId);
                        }

                        // The two dimensions of the stamp height grid are stored under the Stride0
                        // and Stride1 keys so a reader can rebuild the 2D array. Each cell then
                        // gets its own entry, e.g. a 100 by 50 grid writes 5000 cell entries.
                        int lengthFirstDataArray = operationStamp.StampData.Data.GetLength(0);
                        int lengthSecondDataArray = operationStamp.StampData.Data.GetLength(1);
                        rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationStampImageBmpStride0, lengthFirstDataArray);
                        rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationStampImageBmpStride1, lengthSecondDataArray);
                        for (int j = 0; j < lengthFirstDataArray; j++)
                        {
                            for (int k = 0; k < lengthSecondDataArray; k++)
                            {
                                ushort heightHd = operationStamp.StampData.Data[j, k];
                                // The cell key is the data format filled with j and k. The ushort
                                // height is widened to int, and every value from 0 to 65535 fits
                                // without loss.
                                rhinoObj.UserDictionary.Set(keyPrefix + string.Format(RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationStampImageBmpData, j, k), Convert.ToInt32(heightHd));
                            }
                        }
                    }

                    if (operation is EmbossOperationByCurves)
                    {
                        EmbossOperationByCurves operationByCurves = operation as EmbossOperationByCurves;
                        rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationStampImageSvg, true);
                        // Side is written here too, under the same key as in the CurveOperation
                        // branch.
                        rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationStampSide, (int)operationByCurves.Side);
                        for (int j = 0; j < operationByCurves.Curves.Count; j++)
                        {
                            // Each curve is stored whole, under the by-curves suffix plus its
                            // index j.
                            rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationByCurvesCurve + j, operationByCurves.Curves[j]);
                        }
                    }
                    #endregion

                    #region By Curve
                    if (operation is EmbossOperationByProfile)
                    {
                        EmbossOperationByProfile operationByProfile = operation as EmbossOperationByProfile;
                        rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationByCurve, true);
                        // Brush is dereferenced without a null check, so a profile operation
                        // without a brush makes the save return false.
                        rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationByBrushName, operationByProfile.Brush.Name);
                        rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationByBrushCurve, operationByProfile.Brush.Curve);
                        rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationHeight, operationByProfile.Height);
                        rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationByBrushOffset, operationByProfile.Offset);
                        rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationByBrushAutoSmooth, operationByProfile.AutoSmooth);
                        rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationByBrushInflate, operationByProfile.Inflate);
                        rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationByBrushInflateUniform, operationByProfile.InflateUniform);
                        // Inflate curves are skipped when the list is null.
                        if (operationByProfile.InflateCurves != null)
                        {
                            for (int j = 0; j < operationByProfile.InflateCurves.Count; j++)
                            {
                                Curve curve = operationByProfile.InflateCurves[j];
                                // The inflate curves use the InflateUniform key plus index as
                                // their key. The bool flag therefore sits at the bare key and the
                                // curves at the key followed by 0, 1 and so on.
                                rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationByBrushInflateUniform + j, curve);
                            }
                        }
                        // A dictionary has no position index, so this counter numbers the entries.
                        // Each entry stores its parent top curve and its distance under the same
                        // index, in the dictionary's enumeration order.
                        int index = 0;
                        if (operationByProfile.InflateDistances != null)
                        {
                            foreach (KeyValuePair<NestedCurvesOneLevel, double> inflateDistance in operationByProfile.InflateDistances)
                            {
                                PolylineCurve topCurveParent = inflateDistance.Key.TopCurve;
                                double distance = inflateDistance.Value;
                                rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationByBrushInflateDistancesCurvesParent + index, topCurveParent);
                                rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationByBrushInflateDistancesDistance + index, distance);
                                index++;
                            }
                        }
                    }
                    #endregion

                    #region Extrude tool
                    if (operation is EmbossOperationExtrude)
                    {
                        EmbossOperationExtrude operationExtrude = operation as EmbossOperationExtrude;

                        // Extrude stores just its marker and height; all other data comes from the
                        // common entries above.
                        rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationExtrude, true);
                        rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationHeight, operationExtrude.Height);
                    }
                    #endregion

                    #region BITMAP tool
                    if (operation is EmbossOperationHeightField)
                    {
                        EmbossOperationHeightField operationBmp = operation as EmbossOperationHeightField;
                        // Height field operations store their marker, height, angle, intervals,
                        // plane and bounding box corners, then the input bitmap as bytes.
                        rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationHeightField, true);
                        rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationHeight, operationBmp.Height);

                        rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationBmpAngle, operationBmp.Angle);
                        rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationBmpIntervalX, operationBmp.IntervalX);
                        rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationBmpIntervalY, operationBmp.IntervalY);
                        rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationBmpPlane, operationBmp.Plane);
                        rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationBmpBoundingBoxMin, operationBmp.BoundingBox.Min);
                        rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationBmpBoundingBoxMax, operationBmp.BoundingBox.Max);
                        // ImageConverter encodes the input image into a byte array, unlike the
                        // project image above, which uses Graphical.BitmapToByteArray. A reader
                        // must decode each with its matching method.
                        byte[] bitmapBytes = (byte[])new System.Drawing.ImageConverter().ConvertTo(operationBmp.BitmapInput, typeof(byte[]));
                        rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationBmpBitmapInput, bitmapBytes);
                    }
                    #endregion

                    #region Height only
                    if (operation is EmbossOperationHeightOnly)
                    {
                        EmbossOperationHeightOnly operationHeightOnly = operation as EmbossOperationHeightOnly;

                        // Height-only operations are marked with the ProfileBrushes key, which is
                        // the key a reader has to check to recognize this type.
                        rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationProfileBrushes, true);
                        rhinoObj.UserDictionary.Set(keyPrefix + RhinoEmbossMainUserControl.TextStrings.UserDictionary_OperationHeight, operationHeightOnly.Height);
                    }
                    #endregion
                }
            }
            catch
            {
                // Any exception inside the loop or project section lands here. The return value is
                // the only sign of failure, because the exception itself is discarded.
                return false;
            }
            // Reached only when every write above ran without throwing.
            return true;
        }
    }
}
