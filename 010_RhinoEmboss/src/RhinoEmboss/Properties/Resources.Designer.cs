namespace RhinoEmboss.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("RhinoEmboss.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string C9B9A60290602262C517F52A6347D61F {
            get {
                return ResourceManager.GetString("C9B9A60290602262C517F52A6347D61F", resourceCulture);
            }
        }
        
        internal static string DictionaryBase {
            get {
                return ResourceManager.GetString("DictionaryBase", resourceCulture);
            }
        }
        
        internal static string DictionaryByCarbonBg {
            get {
                return ResourceManager.GetString("DictionaryByCarbonBg", resourceCulture);
            }
        }
        
        internal static string DictionaryByCarbonSize {
            get {
                return ResourceManager.GetString("DictionaryByCarbonSize", resourceCulture);
            }
        }
        
        internal static string DictionaryByFieldBoxMax {
            get {
                return ResourceManager.GetString("DictionaryByFieldBoxMax", resourceCulture);
            }
        }
        
        internal static string DictionaryByFieldBoxMin {
            get {
                return ResourceManager.GetString("DictionaryByFieldBoxMin", resourceCulture);
            }
        }
        
        internal static string DictionaryByFieldImage {
            get {
                return ResourceManager.GetString("DictionaryByFieldImage", resourceCulture);
            }
        }
        
        internal static string DictionaryByFieldIntervalX {
            get {
                return ResourceManager.GetString("DictionaryByFieldIntervalX", resourceCulture);
            }
        }
        
        internal static string DictionaryByFieldIntervalY {
            get {
                return ResourceManager.GetString("DictionaryByFieldIntervalY", resourceCulture);
            }
        }
        
        internal static string DictionaryByFieldPlane {
            get {
                return ResourceManager.GetString("DictionaryByFieldPlane", resourceCulture);
            }
        }
        
        internal static string DictionaryByLandscape {
            get {
                return ResourceManager.GetString("DictionaryByLandscape", resourceCulture);
            }
        }
        
        internal static string DictionaryByLandscapeCurves {
            get {
                return ResourceManager.GetString("DictionaryByLandscapeCurves", resourceCulture);
            }
        }
        
        internal static string DictionaryByLandscapeSide {
            get {
                return ResourceManager.GetString("DictionaryByLandscapeSide", resourceCulture);
            }
        }
        
        internal static string DictionaryByProfile {
            get {
                return ResourceManager.GetString("DictionaryByProfile", resourceCulture);
            }
        }
        
        internal static string DictionaryByProfileAutoSmooth {
            get {
                return ResourceManager.GetString("DictionaryByProfileAutoSmooth", resourceCulture);
            }
        }
        
        internal static string DictionaryByProfileBrush {
            get {
                return ResourceManager.GetString("DictionaryByProfileBrush", resourceCulture);
            }
        }
        
        internal static string DictionaryByProfileCurve {
            get {
                return ResourceManager.GetString("DictionaryByProfileCurve", resourceCulture);
            }
        }
        
        internal static string DictionaryByProfileInflate {
            get {
                return ResourceManager.GetString("DictionaryByProfileInflate", resourceCulture);
            }
        }
        
        internal static string DictionaryByProfileOffset {
            get {
                return ResourceManager.GetString("DictionaryByProfileOffset", resourceCulture);
            }
        }
        
        internal static string DictionaryByProfileUInflate {
            get {
                return ResourceManager.GetString("DictionaryByProfileUInflate", resourceCulture);
            }
        }
        
        internal static string DictionaryByStamp {
            get {
                return ResourceManager.GetString("DictionaryByStamp", resourceCulture);
            }
        }
        
        internal static string DictionaryByStampName {
            get {
                return ResourceManager.GetString("DictionaryByStampName", resourceCulture);
            }
        }
        
        internal static string DictionaryByStampType {
            get {
                return ResourceManager.GetString("DictionaryByStampType", resourceCulture);
            }
        }
        
        internal static string DictionaryColor {
            get {
                return ResourceManager.GetString("DictionaryColor", resourceCulture);
            }
        }
        
        internal static string DictionaryCommonArrayHeights {
            get {
                return ResourceManager.GetString("DictionaryCommonArrayHeights", resourceCulture);
            }
        }
        
        internal static string DictionaryCommonBitmap {
            get {
                return ResourceManager.GetString("DictionaryCommonBitmap", resourceCulture);
            }
        }
        
        internal static string DictionaryCommonCapType {
            get {
                return ResourceManager.GetString("DictionaryCommonCapType", resourceCulture);
            }
        }
        
        internal static string DictionaryCommonDivisionU {
            get {
                return ResourceManager.GetString("DictionaryCommonDivisionU", resourceCulture);
            }
        }
        
        internal static string DictionaryCommonDivisionV {
            get {
                return ResourceManager.GetString("DictionaryCommonDivisionV", resourceCulture);
            }
        }
        
        internal static string DictionaryCommonFactorResolution {
            get {
                return ResourceManager.GetString("DictionaryCommonFactorResolution", resourceCulture);
            }
        }
        
        internal static string DictionaryCommonFlip90 {
            get {
                return ResourceManager.GetString("DictionaryCommonFlip90", resourceCulture);
            }
        }
        
        internal static string DictionaryCommonGuid1 {
            get {
                return ResourceManager.GetString("DictionaryCommonGuid1", resourceCulture);
            }
        }
        
        internal static string DictionaryCommonGuid2 {
            get {
                return ResourceManager.GetString("DictionaryCommonGuid2", resourceCulture);
            }
        }
        
        internal static string DictionaryCommonMirrorU {
            get {
                return ResourceManager.GetString("DictionaryCommonMirrorU", resourceCulture);
            }
        }
        
        internal static string DictionaryCommonMirrorV {
            get {
                return ResourceManager.GetString("DictionaryCommonMirrorV", resourceCulture);
            }
        }
        
        internal static string DictionaryCommonODD {
            get {
                return ResourceManager.GetString("DictionaryCommonODD", resourceCulture);
            }
        }
        
        internal static string DictionaryCommonOriginalGeometryId {
            get {
                return ResourceManager.GetString("DictionaryCommonOriginalGeometryId", resourceCulture);
            }
        }
        
        internal static string DictionaryCommonSizeX {
            get {
                return ResourceManager.GetString("DictionaryCommonSizeX", resourceCulture);
            }
        }
        
        internal static string DictionaryCommonSizeY {
            get {
                return ResourceManager.GetString("DictionaryCommonSizeY", resourceCulture);
            }
        }
        
        internal static string DictionaryCommonSnaPointA {
            get {
                return ResourceManager.GetString("DictionaryCommonSnaPointA", resourceCulture);
            }
        }
        
        internal static string DictionaryCommonSnaPointB {
            get {
                return ResourceManager.GetString("DictionaryCommonSnaPointB", resourceCulture);
            }
        }
        
        internal static string DictionaryCommonZLevel {
            get {
                return ResourceManager.GetString("DictionaryCommonZLevel", resourceCulture);
            }
        }
        
        internal static string DictionaryCreateByCarbon {
            get {
                return ResourceManager.GetString("DictionaryCreateByCarbon", resourceCulture);
            }
        }
        
        internal static string DictionaryCreateByExtrude {
            get {
                return ResourceManager.GetString("DictionaryCreateByExtrude", resourceCulture);
            }
        }
        
        internal static string DictionaryCreateByField {
            get {
                return ResourceManager.GetString("DictionaryCreateByField", resourceCulture);
            }
        }
        
        internal static string DictionaryCreateByPlane {
            get {
                return ResourceManager.GetString("DictionaryCreateByPlane", resourceCulture);
            }
        }
        
        internal static string DictionaryCreateType {
            get {
                return ResourceManager.GetString("DictionaryCreateType", resourceCulture);
            }
        }
        
        internal static string DictionaryCurvesID {
            get {
                return ResourceManager.GetString("DictionaryCurvesID", resourceCulture);
            }
        }
        
        internal static string DictionaryDeleteNested {
            get {
                return ResourceManager.GetString("DictionaryDeleteNested", resourceCulture);
            }
        }
        
        internal static string DictionaryHeightsArray {
            get {
                return ResourceManager.GetString("DictionaryHeightsArray", resourceCulture);
            }
        }
        
        internal static string DictionaryIDSubID {
            get {
                return ResourceManager.GetString("DictionaryIDSubID", resourceCulture);
            }
        }
        
        internal static string DictionaryInflateDistances {
            get {
                return ResourceManager.GetString("DictionaryInflateDistances", resourceCulture);
            }
        }
        
        internal static string DictionaryNeedCalculate {
            get {
                return ResourceManager.GetString("DictionaryNeedCalculate", resourceCulture);
            }
        }
        
        internal static string DictionaryOperation {
            get {
                return ResourceManager.GetString("DictionaryOperation", resourceCulture);
            }
        }
        
        internal static string DictionaryPosition {
            get {
                return ResourceManager.GetString("DictionaryPosition", resourceCulture);
            }
        }
        
        internal static string DictionaryProjectEmboss {
            get {
                return ResourceManager.GetString("DictionaryProjectEmboss", resourceCulture);
            }
        }
        
        internal static string DictionaryRotateAngle {
            get {
                return ResourceManager.GetString("DictionaryRotateAngle", resourceCulture);
            }
        }
        
        internal static string DictionarySculpt {
            get {
                return ResourceManager.GetString("DictionarySculpt", resourceCulture);
            }
        }
        
        internal static string DictionaryShowGumballs {
            get {
                return ResourceManager.GetString("DictionaryShowGumballs", resourceCulture);
            }
        }
        
        internal static string DictionarySmooth {
            get {
                return ResourceManager.GetString("DictionarySmooth", resourceCulture);
            }
        }
        
        internal static string DictionarySmoothDimensionBase {
            get {
                return ResourceManager.GetString("DictionarySmoothDimensionBase", resourceCulture);
            }
        }
        
        internal static string DictionarySmoothPointBase {
            get {
                return ResourceManager.GetString("DictionarySmoothPointBase", resourceCulture);
            }
        }
        
        internal static string DictionaryStampSubSX {
            get {
                return ResourceManager.GetString("DictionaryStampSubSX", resourceCulture);
            }
        }
        
        internal static string DictionaryStampSubSY {
            get {
                return ResourceManager.GetString("DictionaryStampSubSY", resourceCulture);
            }
        }
        
        internal static string DictionaryStampSubtractData {
            get {
                return ResourceManager.GetString("DictionaryStampSubtractData", resourceCulture);
            }
        }
        
        internal static string DictionarySteps {
            get {
                return ResourceManager.GetString("DictionarySteps", resourceCulture);
            }
        }
        
        internal static string DictionarySubCurve {
            get {
                return ResourceManager.GetString("DictionarySubCurve", resourceCulture);
            }
        }
        
        internal static string DictionarySubInflateDistance {
            get {
                return ResourceManager.GetString("DictionarySubInflateDistance", resourceCulture);
            }
        }
        
        internal static string DictionaryZbaseInit {
            get {
                return ResourceManager.GetString("DictionaryZbaseInit", resourceCulture);
            }
        }
        
        internal static string E46F55565807D58313E0BDB306B0C8FC {
            get {
                return ResourceManager.GetString("E46F55565807D58313E0BDB306B0C8FC", resourceCulture);
            }
        }
        
        internal static string F7D4D5DE610D88068D79624CF5F52E8B {
            get {
                return ResourceManager.GetString("F7D4D5DE610D88068D79624CF5F52E8B", resourceCulture);
            }
        }
        
        internal static string LDS {
            get {
                return ResourceManager.GetString("LDS", resourceCulture);
            }
        }
        
    }
}
