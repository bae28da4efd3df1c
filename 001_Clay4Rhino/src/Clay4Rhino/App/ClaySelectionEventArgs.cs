using System;
using System.Collections.Generic;

using ClayKernel;

namespace Clay4Rhino.App
{
  /// <summary>
  /// Event args triggered when Clay objects are selected.
  /// </summary>
  public class ClaySelectionEventArgs : EventArgs
  {
    /// <summary>
    /// The mode that is triggered, e.g. the Cage mode or the Limb mode
    /// </summary>
    private readonly SelectionMode selectionMode;

    /// <summary>
    /// The selection arguments with the selected guids and number of vertices selected.
    /// </summary>
    public List<ClaySelectionArgs> ObjectsSelected;

    /// <summary>
    /// Initializes a new instance of the <see cref="ClaySelectionEventArgs"/> class.
    /// </summary>
    /// <param name="objectsSelected">
    /// The selected arguments.
    /// </param>
    /// <param name="mode">
    /// The mode that will be triggered.
    /// </param>
    public ClaySelectionEventArgs(List<ClaySelectionArgs> objectsSelected, SelectionMode mode)
    {
      // The list is stored as passed and the field is public, so every handler sees and can change
      // the same list.
      ObjectsSelected = objectsSelected;
      this.selectionMode = mode;
    }

    /// <summary>
    /// Gets the selection mode of the command.
    /// </summary>
    public SelectionMode SelectionMode
    {
      // The mode is fixed at construction. Only ObjectsSelected can be reassigned.
      get { return this.selectionMode; }
    }
  }
}
