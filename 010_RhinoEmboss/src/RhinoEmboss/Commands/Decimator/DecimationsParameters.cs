namespace RhinoEmboss.Commands.Decimator
{
  /// <summary>
  /// class that holds parameters for decimation
  /// </summary>
  public class DecimationsParameters
  {
    #region Variables
    /// <summary>
    /// smooth factor
    /// </summary>
    private int mSmoothFactor;
    #endregion

    #region public Methods
    /// <summary>
    /// constructor
    /// </summary>
    public DecimationsParameters()
    {
    }
    #endregion

    #region Properties
    /// <summary>
    /// Gets or sets the smmooth factor.
    /// </summary>
    /// <value>The smmooth factor.</value>
    public int SmmothFactor { get => mSmoothFactor; set => mSmoothFactor = value; }
    #endregion
  }

  /// <summary>
  /// class that holds parameters for decimation by percentage values
  /// </summary>
  public class DecimationByPercentageParametrs : DecimationsParameters
  {
    #region Variables
    /// <summary>
    /// percentage value
    /// </summary>
    private double mPercentage;
    #endregion

    #region public Methods
    /// <summary>
    /// constructor
    /// </summary>
    public DecimationByPercentageParametrs()
    {

    }
    #endregion

    #region Properties
    /// <summary>
    ///  Gets or sets the percentage.
    /// </summary>
    /// <value>The percentage.</value>
    public double Percentage { get => mPercentage; set => mPercentage = value; }
    #endregion
  }

  /// <summary>
  /// class that holds parameters for decimation by error values
  /// </summary>
  public class DecimationByDistanceParametrs : DecimationsParameters
  {
    #region Variables
    /// <summary>
    /// error value
    /// </summary>
    private double mError = 0.0;
    #endregion

    #region public Methods
    /// <summary>
    /// constructor
    /// </summary>
    public DecimationByDistanceParametrs()
    {

    }
    #endregion

    #region Properties
    /// <summary>
    ///  Gets or sets the Error.
    /// </summary>
    /// <value>The Error.</value>
    public double Error { get => mError; set => mError = value; }
    #endregion
  }
}
