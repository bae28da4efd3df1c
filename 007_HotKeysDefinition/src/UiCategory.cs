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
        Creation

    }
}
