/*
 * Turns the current document selection of clay and curve objects into gumballs, and passes gumball
 * drag events to preview wrappers around those objects. Activate reads the selection, disposes
 * existing gumballs and, through AssignGumballs, builds a gumball at the averaged selection
 * center. Each gumball is paired with a SymmetryClayObject or SmoothCurveObject for every selected
 * object. During a drag, begin-move calls OnRemoved on the wrappers, change events apply the
 * gumball transform, and end-move commits them inside one undo record. The isReady, isDirty and
 * _isSingleSelection flags carry state from one drag event to the next.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.ApplicationSettings;
using Clay4Rhino.DocObjects;
using Clay4Rhino.Gumballs;
using System.Windows.Forms;
using ClayKernel;

namespace Gumballs
{
   internal sealed class GumballSession : GumballController
   {
      /// <summary>
      /// Each entry pairs one gumball with the preview wrappers it moves. Every event handler walks
      /// all entries, so a transform from one gumball reaches the wrappers of every entry, not only
      /// the sender's.
      /// </summary>
      private List<Tuple<Gumball3D, List<PreviewObjectBase>>> GumsAndObjects;

      /// <summary>
      /// True when the wrappers are all clay or all curves. It decides whether an extrude change
      /// goes through ReserveChanges or straight to OnGumballChange, and it is set in
      /// AssignGumballs and again after each drag.
      /// </summary>
      private bool _isSingleSelection = true;

      /// <summary>
      /// Constructor
      /// </summary>
      internal GumballSession()
      {
         GumsAndObjects = new List<Tuple<Gumball3D, List<PreviewObjectBase>>>();
      }

      /// <summary>
      /// List of Tuples containing Gumballs and transformed objects.
      /// </summary>
      internal List<Tuple<Gumball3D, List<PreviewObjectBase>>> Gumballs
      {
         get { return GumsAndObjects; }
      }

      /// <summary>
      /// Adds a gumball alongside the existing ones. It does so only while enabled and outside
      /// OptionD, and when locked only in OptionC; the views are redrawn afterwards so the new
      /// gumball shows.
      /// </summary>
      private void AddGumballs(List<ClayObjectBase> clayObjects, List<CurveObject> curveObjects, Plane plane)
      {
         // only run when session is enabled, and the mode is valid
         if (!Enabled) return;
         if (Mode == OptionKind.OptionD) return;
         if (GumsAndObjects == null) return;

         // if it is a locked session and the mode is not
         if (IsLock)
         {
            if (Mode != OptionKind.OptionC)
            return;
         }
         
         AssignGumballs(clayObjects, curveObjects, plane);
         RhinoDoc.ActiveDoc.Views.Redraw();
      }

      /// <summary>
      /// Create gumball and transform object objects.
      /// </summary>
      /// <param name="clayObjects"></param>
      /// <param name="curveObjects"></param>
      private void AssignGumballs(List<ClayObjectBase> clayObjects, List<CurveObject> curveObjects, Plane plane)
      {
         // off - do nothing
         if (Mode == OptionKind.OptionD)
            return;

         // restrict auto gumball from manully draw over the gumball
         ModelAidSettings.AutoGumballEnabled = false;

         // get world center and vector
         Point3d center;
         Vector3d vector;
         // With neither a clay nor a curve center available, no gumball is built.
         if (!GetCenterAndVector(clayObjects, curveObjects, out center, out vector))
            return;

         // overwright the center
         if (plane.IsValid)
            center = plane.Origin;

         // create a working plane at location
         Plane wp = new Plane(center, Vector3d.ZAxis);
         // Stops here if the center is unusable, before any gumball or wrapper is created.
         if (!wp.IsValid)
            return;

         // set single selection base on object count
         if (clayObjects.Count > 0 && curveObjects.Count > 0)
            _isSingleSelection = false;
         else
            _isSingleSelection = true;

         // based on the mode, create the respective gumball
         Gumball3D gum = null;
         // Mode picks the gumball kind. In OptionC the Buildings selection mode gets
         // PlaneGumball2, and other selection modes get a PlaneGumball whose normal is the
         // averaged selection vector.
         switch (Mode)
         {
            case OptionKind.OptionC:
               if (SelectionCallback.Instance.SelectionMode == ClayKernel.SelectionMode.Buildings)
                  gum = new PlaneGumball2(wp);
               else
               {
                  gum = new PlaneGumball(wp);
                  (gum as PlaneGumball).SetNormal(vector);
               }
               break;
            case OptionKind.OptionA:
               gum = new RotationGumball(wp);
               break;
            case OptionKind.OptionB:
               gum = new AxisGumball(wp);
               break;
            default:
               GumsAndObjects = null;
               UnhookGumballEvents();

               break;
         }

         if (gum == null)
            return;

         // create and assign transform object to the gumball
         List<PreviewObjectBase> curClayObjects = new List<PreviewObjectBase>();
         foreach (ClayObjectBase piece in clayObjects)
         {
            // The flag passed to each wrapper is true only in OptionB, the mode that builds an
            // AxisGumball.
            curClayObjects.Add(new SymmetryClayObject(piece, Mode == OptionKind.OptionB));
         }

         // create and assign tranform object to the gumball
         foreach (CurveObject crv in curveObjects)
         {
            // Curve wrappers go into the same list after the clay wrappers, so one gumball moves
            // both kinds.
            curClayObjects.Add(new SmoothCurveObject(crv, Mode == OptionKind.OptionB));
         }

         // adding the gumball and transform objects to list. 
         GumsAndObjects.Add(new Tuple<Gumball3D, List<PreviewObjectBase>>(gum, curClayObjects));

         // Events are hooked only after the entry is in the list, so handlers that walk
         // GumsAndObjects see this gumball's wrappers.
         HookGumballEvents(gum);

         Enabled = true;
      }

      #region get center and vector methods
      /// <summary>
      /// Calculate the world center and world vector for the collection of Rhino Objects.
      /// </summary>
      /// <param name="clayObjects">List of Clay Objects to calculate from</param>
      /// <param name="curveObjects">List of Curve Objects to caculate from</param>
      /// <param name="center">Center of the Clay Objects and Curves in world space</param>
      /// <param name="vector">Direction of Clay Objects and Curves in world space</param>
      /// <returns>If operation was successful</returns>
      private bool GetCenterAndVector(
         List<ClayObjectBase> clayObjects,
         List<CurveObject> curveObjects,
         out Point3d center,
         out Vector3d vector)
      {
         // These stay unset when neither helper succeeds and false is returned.
         center = Point3d.Unset;
         vector = Vector3d.Unset;

         Point3d clayCenter;
         Vector3d clayVector;
         int avgCount = 0;
         if (CalculateClayCenterAndVector(clayObjects, out clayCenter, out clayVector))
            avgCount++;

         Point3d curveCenter;
         Vector3d curveVector;
         if (CalculateCurveCenterAndVector(curveObjects, out curveCenter, out curveVector))
            avgCount++;

         if (avgCount == 0)
            return false;

         // A helper that fails leaves its center and vector at zero, so dividing the sum by the
         // success count averages only the successful ones. For example, clay center (2,0,0) and
         // curve center (0,4,0) give (1,2,0); with clay only the result is (2,0,0)/1.
         center = ((clayCenter + curveCenter) / avgCount);
         vector = ((clayVector + curveVector) / avgCount);
         // The average of two unit vectors can be shorter than one, so it is unitized again.
         // Opposite vectors sum to zero, which cannot be unitized.
         vector.Unitize();


         return true;
      }

      /// <summary>
      /// Averages the bounding-box centers of the curves and always reports the world Z axis as
      /// their direction. Returns false only for an empty list.
      /// </summary>
      private bool CalculateCurveCenterAndVector(List<CurveObject> curveObjects, out Point3d center, out Vector3d vector)
      {
         center = new Point3d(0, 0, 0);
         vector = new Vector3d(0, 0, 0);

         if (curveObjects.Count == 0) return false;
         foreach (CurveObject crv in curveObjects)
         {
            // GetBoundingBox(false) asks for the estimated box rather than a tight one, so the
            // center can be approximate for curved shapes.
            center += crv.CurveGeometry.GetBoundingBox(false).Center;
         }

         center /= curveObjects.Count;

         vector = new Vector3d(0, 0, 1);

         return true;
      }

      /// <summary>
      /// Averages each clay object's selection-frame center. The vectors are summed and then
      /// unitized, so the direction is the normalized sum rather than a per-object mean.
      /// </summary>
      private bool CalculateClayCenterAndVector(List<ClayObjectBase> clayObjects, out Point3d center, out Vector3d vector)
      {
         center = new Point3d(0, 0, 0);
         vector = new Vector3d(0, 0, 0);

         if (clayObjects.Count == 0)
            return false;

         foreach (ClayObjectBase piece in clayObjects)
         {
            Point3d pCenter;
            Vector3d pVector;
            piece.GetSelectionFrame(out pCenter, out pVector);
            // avg center
            center += pCenter;

            // avg vector
            vector += pVector;
         }

         center /= clayObjects.Count;

         vector.Unitize();

         return true;
      }
      #endregion

      #region gum ev

      /// <summary>
      /// With Control held, the drag is flagged ready and the wrappers are left untouched.
      /// OnGumballEndMove then skips the commit and undo record for that drag.
      /// </summary>
      protected override void OnGumballBeginMove(object sender, EventArgs e)
      {
         base.OnGumballBeginMove(sender, e);


         Gumball3D gum = sender as Gumball3D;
         if (gum == null)
            throw new ArgumentNullException("crap");

         // handle the control key regardless
         if (Control.ModifierKeys == Keys.Control
            )
         {
            isReady = true;
            gum.ControlPressed = true;
            return;
         }

         // get all the rhino objects in the selected gumball

         try
         {
            // Calls OnRemoved on every wrapper of every entry. Any exception from these calls is
            // caught so that the display hooks are still switched on.
            foreach (var tupleLisObjs in GumsAndObjects)
            {
               foreach (PreviewObjectBase obj in tupleLisObjs.Item2)
               {
                  obj.OnRemoved();
               }
            }
         }
         catch (Exception)
         {

         }

         // The display hooks stay on until OnGumballEndMove turns them off after the commit.
         SetDisplayHooks(true);
      }

      /// <summary>
      /// If the sender is missing or the list is empty, all gumballs are disposed instead of
      /// transforming anything.
      /// </summary>
      protected override void OnGumballChange(object sender, EventArgs e)
      {
         Gumball3D gumball = sender as Gumball3D;
         if (gumball == null || GumsAndObjects.Count == 0)
         {
            DisposeGumballs();
            return;
         }

         // A rotation gumball with Shift held re-initializes every wrapper before the new
         // transform is applied.
         if (gumball is RotationGumball && gumball.ShiftPressed)
         {
            foreach (Tuple<Gumball3D, List<PreviewObjectBase>> tupleLisObjs in GumsAndObjects)
            {
               foreach (PreviewObjectBase obj in tupleLisObjs.Item2)
               {
                  obj.Initialize();
               }
            }
         }

         // If the transform is invalid, the wrappers keep their last state and no redraw is
         // requested.
         Transform transform = gumball.GetTransform();
         if (!transform.IsValid)
            return;

         foreach (Tuple<Gumball3D, List<PreviewObjectBase>> tupleLisObjs in GumsAndObjects)
         {
            foreach (PreviewObjectBase obj in tupleLisObjs.Item2)
            {
               obj.ApplyTransform(transform, Mode);
            }
         }
         RhinoDoc.ActiveDoc.Views.Redraw();
      }

      /// <summary>
      /// The first extrude change of a drag with a single-kind selection goes to ReserveChanges and
      /// sets isDirty. Every later change in the same drag, and any change with mixed clay and
      /// curves, is handled as an ordinary transform.
      /// </summary>
      protected override void OnGumballChangeExtrude(object sender, EventArgs e)
      {
         Gumball3D gumball = sender as Gumball3D;
         if (gumball == null || GumsAndObjects.Count == 0)
         {
            DisposeGumballs();
            return;
         }

         if (isDirty || !_isSingleSelection)
         {

            OnGumballChange(sender, e);
            return;
         }

         ReserveChanges(gumball);


         isDirty = true;
      }

      /// <summary>
      /// Prepares each wrapper for the extrude. Clay wrappers try symmetry along the gumball vector
      /// in Faces mode or refresh their selection in Panel mode, and curve wrappers apply the mode
      /// on the gumball plane.
      /// </summary>
      private void ReserveChanges(Gumball3D gumball)
      {
         bool isalldone = true;
         Vector3d vector3D = gumball.GetVector();

         Plane wp = gumball.GetPlane();

         bool isAllInCheck = true;
         foreach (Tuple<Gumball3D, List<PreviewObjectBase>> tupleLisObjs in GumsAndObjects)
         {
            foreach (PreviewObjectBase obj in tupleLisObjs.Item2)
            {
               //if its a clayobject, do this
               if (obj is SymmetryClayObject )
               {
                  switch (SelectionCallback.Instance.SelectionMode)
                  {
                     case ClayKernel.SelectionMode.Faces:
                        if (!(obj as SymmetryClayObject).TryApplySymmetry(vector3D))
                           isalldone = false;
                        break;
                     case ClayKernel.SelectionMode.Panel:
                        if (!(obj as SymmetryClayObject).TryUpdateSelection())
                           isalldone = false;
                        break;
                     default:
                        // A clay wrapper under any other selection mode blocks the OnAdded pass
                        // below.
                        isAllInCheck = false;
                        break;
                  }
               }
               else if ( obj is SmoothCurveObject)
               {
                  if (!(obj as SmoothCurveObject).ApplyMode(Mode, wp) )
                     isalldone = false;
               }
            }

         }

         // OnAdded runs on every wrapper only when each one succeeded and no clay wrapper met an
         // unsupported selection mode. The redraw happens either way.
         if (isalldone && isAllInCheck)
         {
            foreach (Tuple<Gumball3D, List<PreviewObjectBase>> tupleLisObjs in GumsAndObjects)
            {
               foreach (PreviewObjectBase obj in tupleLisObjs.Item2)
               {
                  //end when its done
                  obj.OnAdded();
               }
            }
         }

         RhinoDoc.ActiveDoc.Views.Redraw();
      }

      /// <summary>
      /// The cast may fail here; the commit still runs, and only the Control flag reset needs the
      /// gumball itself.
      /// </summary>
      protected override void OnGumballEndMove(object sender, EventArgs e)
      {
         base.OnGumballEndMove(sender, e);

         Gumball3D gumball = sender as Gumball3D;

         if (GumsAndObjects.Count == 0)
            return;

         // End Drag  - gumball to true
         if (!isReady)
         {
            // IsApplyingChanges brackets the disposal and commit. The undo record wraps them so
            // that a single undo reverts the whole drag.
            IsApplyingChanges = true;

            // applying if cut from mouse  up
            ClearBuildingComponents();

            uint serial = RhinoDoc.ActiveDoc.BeginUndoRecord(LocalizationGlobal.Localization.Localize.sGumball_Replacement);

            EndGumballTransform();



            IsApplyingChanges = false;

            // setting it to false after mouse up
            SetDisplayHooks(false);

            RhinoDoc.ActiveDoc.EndUndoRecord(serial);
         }

         // reset to false after drag is ended
         isDirty = false;

         // Both flags reset so the next drag gets a fresh ReserveChanges pass and a fresh Control
         // check.
         isReady = false;
         // Recomputed after every drag from the objects the gumballs move.
         _isSingleSelection = IsSingleKindSelection();

         if (gumball != null)
            gumball.ControlPressed = false;

         RhinoDoc.ActiveDoc.Views.Redraw();
      }

      #endregion

      #region helpers

      /// <summary>
      /// Returns true unless the list holds both clay and curve wrappers. An empty list counts as
      /// single kind.
      /// </summary>
      private bool IsSingleKindSelection()
      {
         bool hasClay = false;
         bool hasCurve = false;
         foreach (Tuple<Gumball3D, List<PreviewObjectBase>> tupleLisObjs in GumsAndObjects)
         {
            foreach (PreviewObjectBase obj in tupleLisObjs.Item2)
            {
               if (obj is SymmetryClayObject)
                  hasClay = true;
               else if (obj is SmoothCurveObject)
                  hasCurve = true;
            }
         }
         return !(hasClay && hasCurve);
      }

      /// <summary>
      /// Calls OnDisposed on every wrapper just before the commit in OnGumballEndMove.
      /// </summary>
      private void ClearBuildingComponents()
      {
         foreach (Tuple<Gumball3D, List<PreviewObjectBase>> tupleLisObjs in GumsAndObjects)
         {
            foreach (PreviewObjectBase obj in tupleLisObjs.Item2)
            {
               obj.OnDisposed();
            }
         }
      }

      /// <summary>
      /// Commits every wrapper, inside the undo record opened by OnGumballEndMove.
      /// </summary>
      private void EndGumballTransform()
      {
         foreach (var tupleLisObjs in GumsAndObjects)
         {
            foreach (PreviewObjectBase obj in tupleLisObjs.Item2)
            {
               obj.Commit();
            }
         }
      }
      #endregion

      /// <summary>
      /// When the selection is inactive or the session is disabled, only the stored mode changes,
      /// and switching to OptionC also clears the lock. Otherwise an unchanged mode is ignored, and
      /// a new one is written into every gumball before Activate rebuilds them.
      /// </summary>
      internal override void ApplyMode(
         OptionKind drawmode,
         bool refresh = true)
      {
         if (!SelectionCallback.Instance.IsActive || !Enabled)
         {
            Mode = drawmode;

            if (Mode == OptionKind.OptionC)
            {
               if (IsLock)
                  IsLock = false;
            }
            return;
         }


         if (drawmode == Mode)
            return;

         Mode = drawmode;
         // A lone gumball's plane is passed to Activate so its origin becomes the new center. With
         // zero or several gumballs, Plane.Unset is invalid and AssignGumballs falls back to the
         // selection center.
         Plane temp = GumsAndObjects.Count == 1 ? GumsAndObjects[0].Item1.GetPlane() : Plane.Unset;

         // not normal way - quick fix
         foreach (var tupleLisObjs in GumsAndObjects)
         {
            tupleLisObjs.Item1.GumballMode = drawmode;
         }

         if (refresh)
            Activate(false, temp);

      }

      /// <summary>
      /// Determines if there are active objects
      /// </summary>
      /// <returns>True or False</returns>
      public override bool CanToggle()
      {

         // True as soon as any gumball reports IsOn; an empty list gives false.
         foreach (var getgumball in GumsAndObjects)
         {
            if (getgumball.Item1.IsOn)
               return true;
         }

         return false;
      }

      /// <summary>
      /// The origin moves only when exactly one gumball exists. A null list or several gumballs
      /// leave everything unchanged.
      /// </summary>
      internal void SetGumballPosition(Point3d worldLocation)
      {
         List<Tuple<Gumball3D, List<PreviewObjectBase>>> temp = GumsAndObjects;
         if (temp == null) return;
         // only allow on one gumball, perhaps move this into control class for translation
         if (temp.Count != 1) return;
         temp[0].Item1.SetOrigin(worldLocation, false);
      }

      /// <summary>
      /// When several gumballs exist, the first one's plane is returned.
      /// </summary>
      internal override Plane GetWorkPlane()
      {
         if (GumsAndObjects.Count > 0)
            return GumsAndObjects[0].Item1.GetPlane();

         return base.GetWorkPlane();
      }

      /// <summary>
      /// Rebuilds the gumballs from the current selection. An inactive selection disposes them, and
      /// an empty selection disables existing ones through SetEnabled and then sets Enabled back to
      /// true so the next selection can build again.
      /// </summary>
      internal override void Activate(
         bool onlyEnabled = false,
         Plane plane = default(Plane))
      {
         if (!(SelectionCallback.Instance.IsActive))
         {
            DisposeGumballs();

            return;
         }

         if (!Enabled)
            return;

         List<ClayObjectBase> clayObjects = DocumentTools.GetSelectedObjects<ClayObjectBase>();
         // Clay objects whose GetSelectionData is null are dropped. If only such objects and no
         // curves are selected, this counts as an empty selection.
         int removeCounter = clayObjects.RemoveAll((ClayObjectBase piece) => piece.GetSelectionData() == null);
         List<CurveObject> curveObjects = DocumentTools.GetSelectedObjects<CurveObject>();

         if (clayObjects.Count == 0)
         {
            if (curveObjects.Count == 0)
            {
               if (GumsAndObjects.Count > 0)
                  SetEnabled(false, default(Plane));
               Enabled = true;

               return;
            }
         }

         if (!Enabled)
            return;

         bool reAssign = false;
         // Existing gumballs are disposed first. If the list is then empty, or onlyEnabled is set,
         // AssignGumballs builds the new gumball and the method ends there.
         DisposeGumballs();

         if (GumsAndObjects.Count == 0 || onlyEnabled)
         {
            reAssign = true;
            AssignGumballs(clayObjects, curveObjects, plane);
         }

         if (IsLock) return;

         if (reAssign)
            return;

         // Reached only when gumballs remain after disposal and no lock is set; AddGumballs then
         // adds the new gumball next to them.
         AddGumballs(clayObjects, curveObjects, plane);
      }
   }
}
