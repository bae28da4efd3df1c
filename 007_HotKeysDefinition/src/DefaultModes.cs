/*
 * Modes a hotkey definition can be tied to; the HotKeysDefinition attribute stores one of these as
 * its Mode.
 */
namespace HotKeysDefinition
{
    /// <summary>
    /// Members take int values in declaration order from zero, so Subd is 0 and Off is 3. Inserting
    /// or reordering members changes the numbers of every member after that point.
    /// </summary>
    public enum DefaultModes
    {
        Subd,
        Sculpt,
        Emboss,
        Off,

        // Further modes named by the commands' hotkey definitions.
        All,
        AllDesignModes,
        AllModes,
        ArtisanMode,
        Both,
        BrowsingCommands,
        Clay,
        ClayCatchSelectHide,
        ClayNoObjSel,
        ClayOnly,
        ClayOrEdit,
        ClaySculpt,
        ClayooMode,
        Command,
        CommandMode,
        Default,
        Design,
        DorreTro,
        Edit,
        EditionMode,
        Item,
        Item0,
        Modeless,
        ModellingMode,
        NOT,
        NOT_PRESENT,
        NoDefaultMode,
        NoKey,
        None,
        Normal,
        Other,
        RIGIDTOOLS,
        Rhino,
        RhinoAndPlugins,
        SingleAutoHide,
        Standard,
        Standard6F,
        edition
    }
}
