namespace Clay4Rhino.App
{
  using System;

  /// <summary>
  /// Event args triggered when a certain Clay object is selected.
  /// </summary>
  public class ClaySelectionArgs
  {
    /// <summary>
    /// The guid of the object selected,
    /// </summary>
    private readonly Guid guid;

    /// <summary>
    /// The number of vertices selected.
    /// </summary>
    private readonly int vertexNumber;

    /// <summary>
    /// Initializes a new instance of the <see cref="ClaySelectionArgs"/> class. 
    /// </summary>
    /// <param name="id">
    /// Id of the selected Clay object
    /// </param>
    /// <param name="number">
    /// Number of vertices selected with that object.
    /// </param>
    public ClaySelectionArgs(Guid id, int number)
    {
      // Both values are set once and are read-only afterwards, so an instance reflects one
      // object's selection when it was built.
      this.guid = id;
      this.vertexNumber = number;
    }

    /// <summary>
    /// Gets the id of the Clay object selected.
    /// </summary>
    public Guid Id
    {
      get { return this.guid; }
    }

    /// <summary>
    /// Gets the number of vertices selected.
    /// </summary>
    public int Number
    {
      get { return this.vertexNumber; }
    }
  }
}
