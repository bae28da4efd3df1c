/*
 * Holds the options of a match edit (weld, average, flip and a pair of curve-domain values) and
 * the symmetry selection they act on, raising a change notification from each public setter.
 * SetFirstMatch and ReverseMatches rewrite the order of the selection's secondary indices and then
 * call Compute to refresh the result. When the selection is flipped, the list repeats its first
 * value at the end, so both methods remove that closing entry before working on the cycle and add
 * it back afterwards.
 */
namespace Clay4Rhino.Commands.Edition
{
  using System.Collections.Generic;
  using System.Linq;
  using Utils;
  using global::Gumballs;

  public class MatchViewModel : ClayBaseViewModel
  {
    internal readonly SymmetrySelection selection;

    internal bool weld;
    internal bool average;
    internal bool flip;

    internal double curveDomainT0;

    internal double curveDomainT1;


    /// <summary>
    /// Routes this object's own change notifications to PropertyChangedBase, so every setter below
    /// also reaches the base-class handling.
    /// </summary>
    internal MatchViewModel(SymmetrySelection matchSelection)
    {
      selection = matchSelection;

      PropertyChanged += PropertyChangedBase;
    }

    public double CurveDomainT0
    {
      get { return curveDomainT0; }
      set
      {
        curveDomainT0 = value;
        RaisePropertyChangedEvent(StringTable.GetString(12558));
      }
    }

    public double CurveDomainT1
    {
      get { return curveDomainT1; }
      set
      {
        curveDomainT1 = value;
        RaisePropertyChangedEvent(StringTable.GetString(12558));
      }
    }

    public bool Weld
    {
      get { return weld; }
      set
      {
        weld = value;
        RaisePropertyChangedEvent(StringTable.GetString(12585));
      }
    }

    public bool Average
    {
      get { return average; }
      set
      {
        average = value;
        RaisePropertyChangedEvent(StringTable.GetString(12594));
      }
    }

    public bool Flip
    {
      get { return flip; }
      set
      {
        flip = value;
        RaisePropertyChangedEvent(StringTable.GetString(12549));
      }
    }


    internal SymmetrySelection MatchSelection
    {
      get { return selection; }
    }

    /// <summary>
    /// Example: a flipped list [3,4,5,3] with index 1 drops the closing 3, asks the circular list
    /// to start at value 4, then closes the cycle again by appending the new first entry.
    /// </summary>
    internal void SetFirstMatch(int index)
    {
      List<int> indices =
        new List<int>(selection.SecondaryIndices);
      if (selection.IsFlipped)
      {
        indices.RemoveAt(indices.Count - 1);
      }

      global::Utils.CircularList<int> circularIndices = new global::Utils.CircularList<int>(indices);
      bool found =
        circularIndices.SetFirst(
          selection.SecondaryIndices[index]);

      List<int> x = circularIndices.ToList();
      if (selection.IsFlipped)
        x.Add(x[0]);
      selection.SecondaryIndices = x;
      Compute();
    }

    internal void ReverseMatches()
    {
      // The closing duplicate is removed so that it does not appear twice in the reversed cycle;
      // it is restored from the new first entry.
      if (selection.IsFlipped)
      {
        List<int> indices =
          new List<int>(selection.SecondaryIndices);
        indices.RemoveAt(indices.Count - 1);
        global::Utils.CircularList<int> circularIndices = new global::Utils.CircularList<int>(indices);
        circularIndices.ReverseDirection();
        List<int> x = circularIndices.ToList();
        x.Add(x[0]);
        selection.SecondaryIndices = x;
      }
      else
      {
        // Without a closing duplicate, the plain list order is reversed directly.
        selection.SecondaryIndices.Reverse();
      }

      Compute();
    }
  }
}
