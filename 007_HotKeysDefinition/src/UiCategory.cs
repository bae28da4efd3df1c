/*
 * Groups that hotkey commands belong to in the UI. Only the first six members get localized titles
 * from ToFriendlyString; all the others display their raw names.
 */
namespace HotKeysDefinition
{
    public enum UiCategory
    {
        GeneralCommands,
        Sculpt,
        Selection,
        Primitives,
        Edition,
        Creation,

        // Further categories named by the commands' hotkey definitions.
        APPENDTOOLS,
        CLAYOO,
        CLAYOO_EDITION_GROUP,
        Clay,
        ClayNewEditSubd,
        ClayPrimitive,
        ClaySculpt,
        ClayToNurbs,
        ClayTools,
        Clay_Solid,
        Clayoo,
        Clayoo4Rhino,
        Command,
        Commands,
        Create,
        /// <summary>
        /// This differs from Edition only by case, and ToFriendlyString localizes only Edition, so
        /// this member displays as "EDITION".
        /// </summary>
        EDITION,
        EditObject,
        Finishing,
        General,
        Item,
        Item4,
        Modelling,
        RIBBON,
        RIBBON_MODELLING,
        RhinoclayooViewsCommands,
        SelectionTools,
        Solid,
        Toolbar,
        View,
        Widget
    }
}
