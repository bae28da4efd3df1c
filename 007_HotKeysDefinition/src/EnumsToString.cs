/*
 * Turns a UiCategory into the text shown to users. Six categories map to localized strings from
 * Localize, and every other value falls back to the enum member's own name.
 */
using LocalizationGlobal.Localization;

namespace HotKeysDefinition
{
    public static class EnumsToString
    {
        public static string ToFriendlyString(this UiCategory uiCategory)
        {
            switch (uiCategory)
            {
                case UiCategory.GeneralCommands:
                    return Localize.sGeneral_Commands;

                case UiCategory.Sculpt:
                    return Localize.sSculpt;

                case UiCategory.Selection:
                    return Localize.sSelection;

                case UiCategory.Primitives:
                    return Localize.sPrimitives;

                case UiCategory.Edition:
                    return Localize.sEdition;
                
                case UiCategory.Creation:
                    return Localize.sCreation;

                // Any category not listed above comes out unlocalized. For example,
                // UiCategory.Clay returns "Clay".
                default:
                    return uiCategory.ToString();
            }
        }

    }
}
