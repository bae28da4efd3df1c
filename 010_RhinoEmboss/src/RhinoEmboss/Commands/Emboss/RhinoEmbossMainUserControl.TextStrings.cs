using RhinoEmboss.Properties;
using EmbossOptions;
using RhinoEmboss.UI.Controls;

namespace RhinoEmboss.Commands.Emboss
{
  public partial class RhinoEmbossMainUserControl : RhinoEmbossUserControl
  {
    /// <summary>
    /// Keys under which a project is saved in its object's user dictionary; those a saved project
    /// is read back by are the project resources' keys.
    /// </summary>
    internal static class TextStrings
    {
      internal static string UserDictionary_IsEmbossedObject => Resources.DictionaryProjectEmboss;
      internal static string UserDictionary_DeleteBase => "DeleteBase";
      internal static string UserDictionary_BitmapX => Resources.DictionaryCommonDivisionU;
      internal static string UserDictionary_BitmapY => Resources.DictionaryCommonDivisionV;
      internal static string UserDictionary_ProjectX => Resources.DictionaryCommonSizeX;
      internal static string UserDictionary_ProjectY => Resources.DictionaryCommonSizeY;
      internal static string UserDictionary_ProjectFactorResolution => Resources.DictionaryCommonFactorResolution;
      internal static string UserDictionary_ProjectFlipU => Resources.DictionaryCommonMirrorU;
      internal static string UserDictionary_ProjectFlipV => Resources.DictionaryCommonMirrorV;
      internal static string UserDictionary_ProjectFlipW => Resources.DictionaryCommonFlip90;
      internal static string UserDictionary_ProjectSurfaceOriginID => Resources.DictionaryCommonGuid1;
      internal static string UserDictionary_ProjectSurfaceTargetID => Resources.DictionaryCommonGuid2;
      internal static string UserDictionary_ProjectMaxZ => Resources.DictionaryCommonZLevel;
      internal static string UserDictionary_ProjectProjectCapType => Resources.DictionaryCommonCapType;
      internal static string UserDictionary_ProjectCoreCavityMeshID => Resources.DictionaryCommonOriginalGeometryId;
      internal static string UserDictionary_ProjectBoundingBoxMin => Resources.DictionaryCommonSnaPointA;
      internal static string UserDictionary_ProjectBoundingBoxMax => Resources.DictionaryCommonSnaPointB;
      internal static string UserDictionary_BitmapInput => Resources.DictionaryCommonBitmap;
      internal static string UserDictionary_ProjectHeightInShader => Resources.DictionaryCommonArrayHeights;
      internal static string UserDictionary_PrefixOperationOperation => Resources.DictionaryOperation;
      internal static string UserDictionary_OperationColor => Resources.DictionaryColor;
      internal static string UserDictionary_OperationDeleteInsideNestedCurves => Resources.DictionaryDeleteNested;
      internal static string UserDictionary_OperationEnable => "Enable";
      internal static string UserDictionary_OperationNeedToBeCalculate => Resources.DictionaryNeedCalculate;
      internal static string UserDictionary_OperationOperationType => Resources.DictionaryCreateType;
      internal static string UserDictionary_OperationPosition => Resources.DictionaryPosition;
      internal static string UserDictionary_OperationZStart => Resources.DictionaryZbaseInit;
      internal static string UserDictionary_OperationShowGumballs => Resources.DictionaryShowGumballs;
      internal static string UserDictionary_OperationPrefixCurve => Resources.DictionaryCurvesID;
      internal static string UserDictionary_PrefixTopCurve => "TopCurve";
      internal static string UserDictionary_OperationPrefixInsideCurve => "InsideCurve";
      internal static string UserDictionary_InsideCurveNumberFormat => "{0}_{1}";
      internal static string UserDictionary_OperationHeightsDataForShaderAlone => Resources.DictionaryHeightsArray;
      internal static string UserDictionary_OperationMouseSmooth => Resources.DictionarySmooth;
      internal static string UserDictionary_OperationMouseSmoothStepFactor => Resources.DictionarySteps;
      internal static string UserDictionary_OperationMouseSmoothStepsOrigin => Resources.DictionarySmoothPointBase;
      internal static string UserDictionary_OperationMouseSmoothStepsSizeMid => Resources.DictionarySmoothDimensionBase;
      internal static string UserDictionary_OperationMouseSculpt => Resources.DictionarySculpt;
      internal static string UserDictionary_OperationMouseCarbonBrush => Resources.DictionaryCreateByCarbon;
      internal static string UserDictionary_OperationMouseCarbonBrushAccumulate => Resources.DictionaryByCarbonBg;
      internal static string UserDictionary_OperationHeight => Resources.DictionaryBase;
      internal static string UserDictionary_OperationMouseCarbonBrushSize => Resources.DictionaryByCarbonSize;
      internal static string UserDictionary_OperationStamp => Resources.DictionaryByLandscape;
      internal static string UserDictionary_OperationStampImprintId => Resources.DictionaryByLandscape + Resources.LDS;
      internal static string UserDictionary_OperationStampSide => Resources.DictionaryByLandscapeSide;
      internal static string UserDictionary_OperationStampImageBmp => Resources.DictionaryByStamp;
      internal static string UserDictionary_OperationStampImageBmpName => Resources.DictionaryByStampName;
      internal static string UserDictionary_OperationStampImageBmpPath => "StampPath";
      internal static string UserDictionary_OperationStampImageBmpType => Resources.DictionaryByStampType;
      internal static string UserDictionary_OperationStampImageBmpParentId => Resources.DictionaryByStamp + Resources.DictionaryIDSubID;
      internal static string UserDictionary_OperationStampImageBmpStride0 => Resources.DictionaryByStamp + Resources.DictionaryStampSubSX;
      internal static string UserDictionary_OperationStampImageBmpStride1 => Resources.DictionaryByStamp + Resources.DictionaryStampSubSY;
      internal static string UserDictionary_OperationStampImageBmpData => Resources.DictionaryStampSubtractData;
      internal static string UserDictionary_OperationStampImageSvg => Resources.DictionaryByLandscapeCurves;
      internal static string UserDictionary_OperationByCurvesCurve => Resources.DictionaryByLandscapeCurves + Resources.DictionarySubCurve;
      internal static string UserDictionary_OperationByCurve => Resources.DictionaryByProfile;
      internal static string UserDictionary_OperationByBrushName => Resources.DictionaryByProfileBrush;
      internal static string UserDictionary_OperationByBrushCurve => Resources.DictionaryByProfileCurve;
      internal static string UserDictionary_OperationByBrushOffset => Resources.DictionaryByProfileOffset;
      internal static string UserDictionary_OperationByBrushAutoSmooth => Resources.DictionaryByProfileAutoSmooth;
      internal static string UserDictionary_OperationByBrushInflate => Resources.DictionaryByProfileInflate;
      internal static string UserDictionary_OperationByBrushInflateUniform => Resources.DictionaryByProfileUInflate;
      internal static string UserDictionary_OperationByBrushInflateDistancesCurvesParent => Resources.DictionaryInflateDistances + Resources.DictionarySubCurve;
      internal static string UserDictionary_OperationByBrushInflateDistancesDistance => Resources.DictionaryInflateDistances + Resources.DictionarySubInflateDistance;
      internal static string UserDictionary_OperationExtrude => Resources.DictionaryCreateByExtrude;
      internal static string UserDictionary_OperationHeightField => Resources.DictionaryCreateByField;
      internal static string UserDictionary_OperationBmpAngle => Resources.DictionaryRotateAngle;
      internal static string UserDictionary_OperationBmpIntervalX => Resources.DictionaryByFieldIntervalX;
      internal static string UserDictionary_OperationBmpIntervalY => Resources.DictionaryByFieldIntervalY;
      internal static string UserDictionary_OperationBmpPlane => Resources.DictionaryByFieldPlane;
      internal static string UserDictionary_OperationBmpBoundingBoxMin => Resources.DictionaryByFieldBoxMin;
      internal static string UserDictionary_OperationBmpBoundingBoxMax => Resources.DictionaryByFieldBoxMax;
      internal static string UserDictionary_OperationBmpBitmapInput => Resources.DictionaryByFieldImage;
      internal static string UserDictionary_OperationProfileBrushes => Resources.DictionaryCreateByPlane;
    }

    /// <summary>
    /// Draws the relief preview in the views, or stops: the preview follows the relief button's
    /// state while enabled.
    /// </summary>
    private void EnableTheOpenGLBasedOnChecked(bool enable)
    {
      drawingEnabled = enable;
      if (enable && EmbossContext.Instance.Project != null)
        EmbossContext.Instance.Project.UpdateShader = true;
      shaderInitialized = shaderInitialized && enable;
    }
  }
}
