/*
 * Runs an interactive match edit on clay objects. The originals are hidden when the command is
 * built, and a command-line loop handles options and custom messages until the user cancels or
 * confirms. FinishEdit then settles the document. On confirmation the originals are deleted, and
 * the view model's clay objects, reoriented where possible, are added with the saved attributes.
 * Otherwise the originals are shown again. OnPickCompleted and OnOptionSelected are hooks for
 * derived commands.
 */
using System;
using System.Collections.Generic;
using Clay4Rhino.DocObjects;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.DocObjects.Custom;
using Rhino.Input;

namespace Gumballs
{
  class MatchCommand<TViewModel> : 
    Clay4Rhino.Commands.ClayBaseCommand<TViewModel>
    where
    TViewModel : Clay4Rhino.Commands.Edition.MatchViewModel
  {
    /// <summary>
    /// Ids of the originals hidden during the edit; FinishEdit either deletes them or shows them
    /// again.
    /// </summary>
    readonly List<Guid> hiddenObjectIds;
    
    internal MatchCommand(List<ClayObjectBase> clayObjects)
    {
      hiddenObjectIds = new List<Guid>(clayObjects.Count);
      foreach (ClayObjectBase clayObject in clayObjects)
      {
        // Casting to object forces a reference null check, which bypasses any overloaded equality
        // operator; null entries are skipped and never hidden.
        if ((object)clayObject != null)
        {
          hiddenObjectIds.Add((clayObject.Id));
          RhinoDoc.ActiveDoc.Objects.Hide(clayObject.Id,
            true);
        }
      }
    }
    
    internal Result FinishEdit(GetResult
      result)
    {
      if (result == GetResult.Nothing)
      {
        // With no view model or object list, control falls through to restore the originals and
        // returns Failure.
        if (_viewModel?.ClayObjects != null)
        {
          List<ObjectAttributes> attributes =
            new List<ObjectAttributes>(hiddenObjectIds.Count);
          foreach (Guid id in
            hiddenObjectIds)
          {
            RhinoDoc.ActiveDoc.Objects.Show(id,
              true);
            attributes.Add(RhinoDoc.ActiveDoc.Objects.Find(id).Attributes.Duplicate());
            RhinoDoc.ActiveDoc.Objects.Delete(id,
              true);
          }
          for (int i = 0; i < _viewModel.ClayObjects.Count; i++)
          {
            ComputeResult ch =
              ClayMeshing.ClayCutter.OrientClay(
                _viewModel.ClayObjects[i]
                .GetClay());
            // If orientation reports an error, the unoriented object is kept as it is.
            if(!ch.HasError)
            {
              _viewModel.ClayObjects[i] = ClayMeshBuilder.CreateClayObject(ch.Clays[0], _viewModel.ClayObjects[i].ViewMode,_viewModel.ClayObjects[i].SmoothLevel,
                _viewModel.ClayObjects[i].GetSymmetryInfo());
            }
          }

          for (int i = 0; i < _viewModel.ClayObjects.Count; i++)
          {
            // Attributes are matched by position. With 2 originals and 3 new objects, the third
            // object is added with default attributes.
            ObjectAttributes oa = i > attributes.Count - 1 ? null : attributes[i];
            RhinoDoc.ActiveDoc.Objects.AddRhinoObject(
              (CustomMeshObject)_viewModel.ClayObjects[i]);
            if (null != oa)
            {
              RhinoDoc.ActiveDoc.Objects.ModifyAttributes(
                _viewModel.ClayObjects[i].Id, oa, true);
            }
          }
          return Result.Success;
        }
      }
      foreach (Guid hiddenId in hiddenObjectIds)
      {
        RhinoDoc.ActiveDoc.Objects.Show(hiddenId,
          true);
      }
      return result == GetResult.Cancel ? Result.Cancel : Result.Failure;
    }
    
    internal Result ExecuteCommand(RhinoDoc
      doc, RunMode mode)
    {
      // Without a confirmed result FinishEdit shows the hidden originals again and reports Failure.
      if (base.RunCommand(doc, mode) != Result.Success)
        return FinishEdit(GetResult.NoResult);
      GetResult result = GetResult.NoResult;
      while (result != GetResult.Cancel && result != GetResult
        .Nothing)
      {
        result = _commandLine.Get();
        if (result == GetResult.Option)
        {
          OnOptionSelected(_commandLine.OptionIndex());
        }
        // The handler's result replaces the Get result, so a custom message can end the loop.
        if (result == GetResult.CustomMessage)
          result = ProcessCustomMessage();
        RhinoDoc.ActiveDoc.Views.Redraw();
      }
      // This runs whether the loop ended by cancel or by confirmation.
      OnPickCompleted();
      return FinishEdit(result);
    }
    protected virtual void OnPickCompleted()
    {
      
    }
    protected virtual void OnOptionSelected(int
      optionIndex)
    {
    }
  }
}
