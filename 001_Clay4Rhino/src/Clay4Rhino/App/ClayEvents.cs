namespace Clay4Rhino.App
{
  using System;
  using System.Collections.Generic;

  using Clay4Rhino.DocObjects;

  using ClayKernel;

  ///   <summary>
  ///     Events used by Clay.
  ///   </summary>
  public static class ClayEvents
  {
    /// <summary>
    ///   Event raised when the cage or the limb selection changes, e.g. n Clay objects are
    ///   selected.
    /// </summary>
    public static event EventHandler ClayooObjectsSelectedChanged;

    /// <summary>
    ///   Raises the event associated with a change in selected cage or limb.
    /// </summary>
    /// <param name="clayObjects">
    ///   the selected clay objects.
    /// </param>
    /// <param name="mode">
    ///   the selection mode.
    /// </param>
    public static void RaiseClayooObjectsSelected(List<ClayObjectBase> clayObjects, SelectionMode mode)
    {
      // Selection data is gathered only when someone is subscribed. The sender is the ClayEvents
      // type because the event is static.
      if (ClayooObjectsSelectedChanged != null)
      {
        List<ClaySelectionArgs> args = GetClaySelectionArgs(clayObjects);

        ClayooObjectsSelectedChanged(typeof(ClayEvents), new ClaySelectionEventArgs(args, mode));
      }
    }

    /// <summary>
    /// Get the Clay selection args from a list of clay objects.
    /// </summary>
    /// <param name="clayObjects">the list where to take the objects from</param>
    /// <returns>the clay selection args</returns>
    private static List<ClaySelectionArgs> GetClaySelectionArgs(List<ClayObjectBase> clayObjects)
    {
      // There is one entry per object, in input order. An empty list raises the event with no
      // entries.
      List<ClaySelectionArgs> args = new List<ClaySelectionArgs>(clayObjects.Count);

      foreach (ClayObjectBase clayObject in clayObjects)
      {
        // The count of the first item of the selection data is reported as the number of selected
        // vertices.
        int vertexNumber = clayObject.GetSelectionData().Item1.Count;
        args.Add(new ClaySelectionArgs(clayObject.Id, vertexNumber));
      }

      return args;
    }
  }
}
