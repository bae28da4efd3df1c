namespace LocalizationGlobal.Localization {
    /// <summary>
    ///   The strings of Clay4Rhino's base classes, kept among the common ones.
    /// </summary>
    public class BaseCommon {
        
        public static string _EnumTypeMustBeEnumType {
            get {
                return Common.ResourceManager.GetString("_EnumTypeMustBeEnumType", Common.Culture);
            }
        }

        public static string _TheEnumTypeIsNotSet {
            get {
                return Common.ResourceManager.GetString("_TheEnumTypeIsNotSet", Common.Culture);
            }
        }
    }
}
