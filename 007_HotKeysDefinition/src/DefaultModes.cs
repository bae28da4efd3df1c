namespace HotKeysDefinition
{
    /// <summary>
    /// The editing mode a shortcut is declared for.
    /// </summary>
    public enum DefaultModes
    {
        Subd,
        Sculpt,
        Emboss,
        Off
    }
}
