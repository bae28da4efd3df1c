namespace Gumballs
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Linq;

  using static Clay4Rhino.App.Settings;
  using Clay4Rhino.DocObjects;

  using global::ClayKernel;

  using Rhino;
  using Rhino.DocObjects;
  using Rhino.Geometry;
  using Rhino.Input;
  using Rhino.Input.Custom;

  /// <summary>
  ///     Takes tools function and adapts them to inputs in the Rhino interface.
  /// </summary>
  internal static class DocumentTools
  {
    #region Methods

    /// <summary>
    ///     Converts the meshes in the current file into Clay subd
    /// </summary>
    /// <param name="doc">
    ///     The active document.
    /// </param>
    /// <param name="keepOldMeshs">
    ///     If the input meshes are to be kept
    /// </param>
    internal static void ConvertMeshesToClay(RhinoDoc doc, bool keepOldMeshs = true)
    {
      // Hidden and locked meshes are included, so every mesh in the document is considered.
      IEnumerable<RhinoObject> rhinoObjects = doc.Objects.GetObjectList(new ObjectEnumeratorSettings { ObjectTypeFilter = ObjectType.Mesh, HiddenObjects = true, LockedObjects = true });

      // The list is copied first because the loop deletes and adds objects in the same table.
      foreach (RhinoObject currentObject in rhinoObjects.ToList())
      {
        // Meshes that are already Clay objects are left alone.
        if (currentObject is ClayObjectBase)
        {
          continue;
        }

        ObjRef currentObjectRef = new ObjRef(currentObject.Id);
        Mesh rhinoMesh = currentObject.Geometry as Mesh;
        // The attributes are duplicated before the delete so they can be applied to the
        // replacement.
        ObjectAttributes attr = currentObjectRef.Object().Attributes.Duplicate();

        BluePrintMeshObject newObject;

        // Blueprint conversion is tried first. Otherwise a Clay cage is built at the current
        // smooth level.
        if (BluePrintMeshObject.TryFromMesh(rhinoMesh, out newObject))
        {
          // The source mesh is removed before its replacement is added. The copied attributes are
          // then applied to the new object's id.
          bool result = doc.Objects.Delete(currentObjectRef, true, true);
          // Add the new object to the document
          doc.Objects.AddRhinoObject(newObject);
          bool settings = doc.Objects.ModifyAttributes(new ObjRef(newObject.Id), attr, true);
        }
        else
        {
          // Instantiate a new cage
          ClayObjectBase newClayObject = ClayMeshBuilder.ReadClayObject(rhinoMesh, ClaySettings.SmoothLevel);
          // If neither conversion succeeds, the mesh stays in the document unchanged.
          if (newClayObject != null)
          {
            bool result = doc.Objects.Delete(currentObjectRef, true, true);
            // Add the new object to the document
            doc.Objects.AddRhinoObject(newClayObject);
            bool settings = doc.Objects.ModifyAttributes(new ObjRef(newClayObject.Id), attr, true);
          }
        }
      }
    }

    /// <summary>
    /// Locks the layers which are locked passed as input and hides the ones which are hidden.
    /// </summary>
    /// <param name="layersLocked">the layers locked passed as input</param>
    /// <param name="layersHidden">the layers hidden passed as input</param>
    internal static void LockAndHideLayers(List<Layer> layersLocked, List<Layer> layersHidden)
    {
      // A null list is skipped, so either argument may be omitted.
      if (layersLocked != null)
      {
        foreach (Layer layer in layersLocked)
        {
          layer.IsLocked = true;
          // Each layer change only takes effect in the document once committed.
          bool result = layer.CommitChanges();
        }
      }

      if (layersHidden != null)
      {
        foreach (Layer layer in layersHidden)
        {
          layer.IsVisible = false;
          bool result = layer.CommitChanges();
        }
      }
    }

    /// <summary>
    /// Unlocks and unhides layers and add them in the input list of unlocked and unhidden objects to be able 
    /// to revert.
    /// </summary>
    /// <param name="doc">The active Rhino document.</param>
    /// <param name="layersLocked">
    /// The list containing the locked objects to fill.
    /// </param>
    /// <param name="layersHidden">
    /// The list containing the hidden objects to fill. 
    /// </param>
    internal static bool UnlockAndShowLayers(RhinoDoc doc, out List<Layer> layersLocked, out List<Layer> layersHidden)
    {
      // Both lists are always created, even when nothing changes, so they can go straight to
      // LockAndHideLayers.
      layersLocked = new List<Layer>();
      layersHidden = new List<Layer>();

      // A layer that is both locked and hidden lands in both lists and is committed twice.
      foreach (Layer layer in doc.Layers)
      {
        if (layer.IsLocked)
        {
          layer.IsLocked = false;
          bool result = layer.CommitChanges();
          layersLocked.Add(layer);
        }

        if (!layer.IsVisible)
        {
          layer.IsVisible = true;
          bool result = layer.CommitChanges();
          layersHidden.Add(layer);
        }
      }

      // True only when at least one layer was changed, that is, when there is something to
      // restore.
      return layersLocked.Any() || layersHidden.Any();
    }

    /// <summary>
    /// The signature fits a GetObject geometry filter callback. Only the object's type is checked.
    /// </summary>
    internal static bool IsClayObject(RhinoObject rhinoObject, GeometryBase geometry, ComponentIndex componentIndex)
    {
      return rhinoObject is ClayObjectBase;
    }

    /// <summary>
    /// Only curves that are not closed pass. Every other geometry is rejected.
    /// </summary>
    internal static bool IsOpenCurve(RhinoObject rhinoObject, GeometryBase geometry, ComponentIndex componentIndex)
    {
      if (geometry.ObjectType == ObjectType.Curve)
      {
        return !((Curve)geometry).IsClosed;
      }

      return false;
    }

    /// <summary>
    /// Sets whether the visible and unlocked Clay objects in the scene are selected on pick.
    /// </summary>
    /// <param name="selectOnPick">the state to set on the objects</param>
    internal static void SetClayObjectsState(bool selectOnPick)
    {
      // Hidden and locked objects are excluded, so only visible, unlocked Clay objects change.
      foreach (ClayObjectBase clayObject in GetObjects<ClayObjectBase>(false, false))
      {
        clayObject.SelectOnPick = selectOnPick;
      }
    }

    /// <summary>
    ///   Gets the sub objects selected in the scene.
    /// </summary>
    /// <param name="prompt">prompt to return to the user to select the options</param>
    /// <param name="mode">the selection mode desired, e.g. vertices, edge or faces (subs or limbs) </param>
    /// <param name="selectedClayObjects">the selection states of the Clay objects selected</param>
    /// <returns><c>true</c> if anything selected else <c>false</c> </returns>
    internal static bool PickObjects(string prompt, SelectionMode mode, out Dictionary<Guid, ObjectSelectionState> selectedClayObjects, int minNumber = 0, int maxNumber = 0)
    {
      // Clay objects are pickable only for this pick. They are reset below whatever the result.
      SetClayObjectsState(true);
      selectedClayObjects = new Dictionary<Guid, ObjectSelectionState>();

      // The callback's flag and mode are saved so the pick does not leave them changed.
      bool prevObservable = SelectionCallback.Instance.IsSelectionActive;
      SelectionMode prevSelectionMode = SelectionCallback.Instance.SelectionMode;
      SelectionCallback.Instance.SelectionMode = mode;
      SelectionCallback.Instance.IsSelectionActive = true;

      // Cage mode picks whole objects. Every other mode picks sub-objects.
      GetObject getObject = new GetObject { SubObjectSelect = mode != SelectionMode.Cage };
      // Enter with nothing picked returns Nothing instead of Cancel.
      getObject.AcceptNothing(true);

      ObjectType geometryFilter;
      switch (mode)
      {
        case SelectionMode.Cage:
          geometryFilter = ObjectType.Mesh;
          break;
        case SelectionMode.Face:
          geometryFilter = ObjectType.MeshFace;
          break;
        case SelectionMode.Edge:
          geometryFilter = ObjectType.MeshEdge;
          break;
        // Any mode not listed above picks vertices.
        default:
          geometryFilter = ObjectType.MeshVertex;
          break;
      }

      getObject.GeometryFilter = geometryFilter;
      // An existing selection is kept, and several items can be picked in one go.
      getObject.DeselectAllBeforePostSelect = false;
      getObject.OneByOnePostSelect = false;
      getObject.EnableHighlight(false);

      getObject.SetCommandPrompt(prompt);

      // Update the view.
      RhinoDoc.ActiveDoc.Views.Redraw();
      GetResult getResult = getObject.GetMultiple(minNumber, maxNumber);

      // These are restored before the result is examined, so every return path resets them.
      SetClayObjectsState(false);
      SelectionCallback.Instance.IsSelectionActive = prevObservable;

      switch (getResult)
      {
        case GetResult.Cancel:
          SelectionCallback.Instance.SelectionMode = prevSelectionMode;
          return false;
        // Nothing and Object both collect the picked objects. The result is true only if at least
        // one selection state came back.
        case GetResult.Nothing:
        case GetResult.Object:

          selectedClayObjects = ObjectSelectionState.CreateSelectionStates(getObject.Objects());
          SelectionCallback.Instance.SelectionMode = prevSelectionMode;
          return selectedClayObjects.Count > 0;
        default:
          // The selection mode is restored on every branch.
          SelectionCallback.Instance.SelectionMode = prevSelectionMode;
          return false;
      }
    }

    /// <summary>
    /// Get the objects in the document with the type desired, but limited as well to the class 
    /// provided in generic type T.
    /// </summary>
    /// <typeparam name="T">the type of object to look for in the doc</typeparam>
    /// <param name="hidden">if hidden objects should be taken into account</param>
    /// <param name="locked">if the locked objects should be taken into account</param>
    /// <returns>the list of objects found in the doc</returns>
    internal static List<T> GetObjects<T>(bool hidden = true, bool locked = true) where T : RhinoObject
    {
      // Without an active document, the result is an empty list rather than a failure.
      if (RhinoDoc.ActiveDoc == null)
      {
        return new List<T>();
      }

      ObjectEnumeratorSettings settings = new ObjectEnumeratorSettings
      {
        ActiveObjects = true,
        DeletedObjects = false,
        HiddenObjects = hidden,
        LockedObjects = locked,
        IdefObjects = false,
        ObjectTypeFilter = ObjectType.AnyObject,
        IncludeGrips = false,
        IncludeLights = false,
        IncludePhantoms = false
      };

      IEnumerable<RhinoObject> objects = RhinoDoc.ActiveDoc.Objects.GetObjectList(settings);
      List<T> outputList = new List<T>();

      // Filter the type
      foreach (RhinoObject current in objects)
      {
        // The enumerator filters only by Rhino object type, so the class filter is applied here.
        if (current is T)
        {
          outputList.Add(current as T);
        }
      }

      return outputList;
    }

    /// <summary>
    /// Get the selected objects in the scene, of type <see cref="ClayObjectBase"/> 
    /// </summary>
    /// <typeparam name="T">the type of object to retrieve specifically, if  not Clay object based</typeparam>
    /// <returns>the list of Clay having the right type</returns>
    internal static List<T> GetSelectedObjects<T>() where T : RhinoObject
    {
      List<T> selectedObjs = new List<T>();

      foreach (T rhinoObject in GetObjects<T>())
      {
        // Passing true also counts sub-object selection, so objects with only vertices, edges or
        // faces selected are included.
        if (rhinoObject is T && rhinoObject.IsSelected(true) != 0)
        {
          T rhinoObj = rhinoObject;
          if (rhinoObj != null)
          {
            selectedObjs.Add(rhinoObj);
          }
        }
      }

      return selectedObjs;
    }

    internal static void OpenUrl(string subject = "")
    {
      // The fixed suffix is added only when a subject is given. An empty subject searches with an
      // empty query.
      string newly = string.IsNullOrEmpty(subject) ? string.Empty : "#cl";
      // The wiki's address is the WikiUrl application setting; without it, a wiki on this machine.
      Process.Start((System.Configuration.ConfigurationManager.AppSettings["WikiUrl"] ?? "http://localhost/wiki/") + "index.php?search=" + subject + newly);
    }

    internal static void ShowOrHideObjects(RhinoDoc doc, IEnumerable<ClayObjectBase> objects, bool show)
    {
      foreach (ClayObjectBase clayObject in objects)
      {
        if (show)
        {
          // Passing true lets showing and hiding act regardless of the object's layer state.
          doc.Objects.Show(clayObject, true);
        }
        else
        {
          doc.Objects.Hide(clayObject, true);
        }
      }
    }
    #endregion
  }
}
