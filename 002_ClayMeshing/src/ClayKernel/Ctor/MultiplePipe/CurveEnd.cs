namespace ClayKernel.Ctor.MultiplePipe
{
    /// <summary>
    /// The end of a pipe curve that lies at a junction.
    /// </summary>
    public enum CurveEnd
    {
        Start,
        End
    }
}
