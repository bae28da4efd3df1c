namespace Clayoo4Grasshopper.Components.Edition
{
    /// <summary>
    /// The shell component's mode input: 0 shells the faces as they are, 1 also fills the borders.
    /// </summary>
    public enum ShellMode
    {
        Regular = 0,
        BordersFilled = 1,
    }
}
