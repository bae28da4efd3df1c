namespace Clay4Rhino.Utilities
{
    /// <summary>The place of a command's icon, and so of its hotkey, within its category.</summary>
    internal enum CommandsIcons
    {
        CLAYOO_SYMMETRY
    }
}
