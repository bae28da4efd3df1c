namespace HotKeysDefinition
{
    /// <summary>
    /// Members without a localized name show their enum name.
    /// </summary>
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
        Clay,
        ClayNewEditSubd,
        ClayPrimitive,
        ClaySculpt,
        ClayToNurbs,
        ClayTools,
        Clayoo,
        Command,
        Commands,
        Create,
        EDITION,
        EditObject,
        Finishing,
        General,
        Item,
        Modelling,
        RIBBON,
        RhinoclayooViewsCommands,
        SelectionTools,
        Solid,
        Toolbar,
        View,
        Widget
    }
}
