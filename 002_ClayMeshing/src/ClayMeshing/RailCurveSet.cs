/*
 * Holds a picked rail curve together with the section curves placed along it, and prepares them
 * for meshing. A set is built from a picked rail or from a bare curve. Sections are then appended
 * with AddRailObject, which also tracks the largest control-point count. NormalizeSeams runs
 * afterwards: it classifies the sections, moves or cuts the rail's seam so the rail starts at or
 * spans the sections, and reorders the sections to match the kept span. The dual-rail subclass
 * does the same on a second rail and also requires both rails to share closure, while the show and
 * hide methods toggle the picked objects' visibility.
 */
using System;
using System.Collections.Generic;

using Rhino;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.Display;
using Rhino.DocObjects;

namespace ClayMeshing
{
    /// <summary>
    /// Rail and section state is open to the assembly and is changed in place by NormalizeSeams, so
    /// RailCurve and SectionCurves hold the normalized seam only after that call.
    /// </summary>
    internal class RailCurveSet
    {
        public bool IsRailClosed { get { return isRailClosed; } protected set { isRailClosed = value; } }

        internal bool
        HasClosedSection { get { return ClosedSectionFound; } }

        internal bool
        HasOpenSection { get { return OpenSectionFound; } }

        /// <summary>
        /// Control-point count of the rail's NURBS form at construction; MaxPointCount starts equal
        /// to it and is replaced by the largest section count in AddRailObject.
        /// </summary>
        internal int InitialPointCount;
        internal int MaxPointCount;
        internal Rhino.DocObjects.ObjRef
        RailObject { get { return SourceObject; } }
        /// <summary>
        /// Returns a fresh array copy, so callers cannot alter the internal list through it.
        /// </summary>
        internal Rhino.DocObjects.ObjRef[]
        RailObjects { get { return railObjects.ToArray(); } }
        internal Rhino.Geometry.Curve RailCurve;
        internal List<Curve> SectionCurves;
        /// <summary>
        /// Parameter at the user's pick point on the rail; NormalizeSeams moves a closed rail's
        /// seam there before cutting it.
        /// </summary>
        internal double RailParameter;
        /// <summary>
        /// These flags are only ever set to true and never cleared, so after repeated
        /// NormalizeSeams calls they reflect every section seen.
        /// </summary>
        protected bool ClosedSectionFound;
        protected bool OpenSectionFound;
        protected ObjRef SourceObject;
        private List<ObjRef> railObjects;
        private bool isRailClosed;
        internal RailCurveSet(ObjRef railRef)
        {
            // CurveParameter returns the rail geometry and writes the parameter where the user
            // picked it.
            RailCurve = railRef.CurveParameter(out RailParameter);
            InitialPointCount = MaxPointCount = RailCurve.ToNurbsCurve().Points.Count;
            SourceObject = railRef;
            IsRailClosed = RailCurve.IsClosed;
            SectionCurves = new List<Curve>();
            railObjects = new List<ObjRef>();
        }

        /// <summary>
        /// Built from geometry alone, so SourceObject stays null and RailParameter keeps its
        /// default 0.
        /// </summary>
        internal RailCurveSet(Curve rail)
        {
            RailCurve = rail;
            InitialPointCount = MaxPointCount = RailCurve.ToNurbsCurve().Points.Count;
            IsRailClosed = RailCurve.IsClosed;
            SectionCurves = new List<Curve>();
            railObjects = new List<ObjRef>();
        }

        /// <summary>
        /// Returns true only when there is at least one section and all sections are closed or all
        /// are open; with no sections both flags stay false and it returns false.
        /// </summary>
        internal virtual bool NormalizeSeams()
        {
            foreach (Curve section in SectionCurves)
            {
                if (section.IsClosed)
                    ClosedSectionFound = true;
                else
                    OpenSectionFound = true;
            }
            // A closed rail with one section gets its seam moved to the rail point nearest the
            // section's midpoint, so the rail starts at that section; this happens whether the
            // section is open or closed.
            if (IsRailClosed && SectionCurves.Count == 1)
            {
                double seamParameter;
                RailCurve.ClosestPoint(SectionCurves[0].PointAt(SectionCurves[0].Domain.Mid), out seamParameter);
                RailCurve.ChangeClosedCurveSeam(seamParameter);
            }
            else if (ClosedSectionFound ^ OpenSectionFound)
            {
                if (IsRailClosed)
                {
                    if (SectionCurves.Count > 1)
                    {
                        // Putting the seam at the pick point first means the span trimmed below,
                        // which passes through the seam, is the part of the loop around where the
                        // user picked.
                        RailCurve.ChangeClosedCurveSeam(RailParameter);
                        double firstParameter;
                        RailCurve.ClosestPoint(SectionCurves[0].PointAt(SectionCurves[0].Domain.Mid), out firstParameter);
                        double lastParameter;
                        RailCurve.ClosestPoint(SectionCurves[SectionCurves.Count - 1].PointAt(SectionCurves[SectionCurves.Count - 1].Domain.Mid), out lastParameter);
                        // The first and last sections project to the same rail parameter, as when
                        // the last section repeats the first, so the duplicate last one is dropped
                        // and the rail stays whole.
                        if (firstParameter == lastParameter)
                        {
                            SectionCurves.RemoveAt(SectionCurves.Count - 1);
                        }
                        else if (firstParameter > lastParameter)
                        {
                            // With first greater than last, trimming a closed curve from the
                            // higher to the lower parameter keeps the span that wraps through the
                            // seam, running from the first section to the last, so the section
                            // order already matches.
                            RailCurve = RailCurve.Trim(firstParameter, lastParameter);
                        }
                        else
                        {
                            // Here first is less than last, so cutting from last back to first
                            // keeps the wrapping span running from the last section to the first,
                            // and the section list must be reversed to match.
                            RailCurve = RailCurve.Trim(lastParameter, firstParameter);
                            if (SectionCurves.Count < 3)
                            {
                                SectionCurves.Reverse();
                            }
                            else
                            {
                                // Reversing both halves and joining them gives the whole list
                                // reversed: for [A,B,C,D,E], Count/2 is 2, the rest [C,D,E]
                                // becomes [E,D,C], then [B,A] is appended, giving [E,D,C,B,A].
                                List<Curve> firstHalf = SectionCurves.GetRange(0, SectionCurves.Count / 2);
                                SectionCurves.RemoveRange(0, SectionCurves.Count / 2);
                                SectionCurves.Reverse();
                                firstHalf.Reverse();
                                SectionCurves.AddRange(firstHalf);
                            }
                        }
                        // Closure is read again after the trim, since the rail may now be an open
                        // span.
                        IsRailClosed = RailCurve.IsClosed;
                    }
                }
            }
            return ClosedSectionFound ^ OpenSectionFound;
        }

        /// <summary>
        /// Appends a section: its ref and curve go into parallel lists at the same index, the
        /// object is hidden when a document is given, and MaxPointCount is recomputed.
        /// </summary>
        internal void AddRailObject(ObjRef sectionRef, RhinoDoc doc = null)
        {
            railObjects.Add(sectionRef);
            SectionCurves.Add(sectionRef.Curve());
            if (doc != null)
            {
                HideObject(doc, sectionRef);
            }
            // The maximum starts at 1 and is taken over the sections only, replacing the rail's
            // count: sections with 4 and 7 control points give 7 even if the rail has 10.
            int maxCount = 1;
            foreach (Curve section in SectionCurves)
            {
                if (section.ToNurbsCurve().Points.Count > maxCount)
                {
                    maxCount = section.ToNurbsCurve().Points.Count;
                }
            }
            MaxPointCount = maxCount;
        }

        /// <summary>
        /// Hides every section object added so far; the rail itself is toggled separately by
        /// HideRailObject.
        /// </summary>
        internal void HideRailObjects(RhinoDoc doc)
        {
            foreach (ObjRef objRef in railObjects)
                HideObject(doc, objRef);
        }

        internal void ShowRailObjects(RhinoDoc doc)
        {
            foreach (ObjRef objRef in railObjects)
                doc.Objects.Show(objRef.ObjectId, true);
        }

        internal void HideRailObject(RhinoDoc doc)
        {
            doc.Objects.Hide(SourceObject, true);
        }

        internal void ShowRailObject(RhinoDoc doc)
        {
            doc.Objects.Show(SourceObject, true);
        }

        private static void HideObject(RhinoDoc doc, ObjRef objRef)
        {
            doc.Objects.Hide(objRef.ObjectId, true);
        }
    }



    /// <summary>
    /// Follows the base flow with a second rail: point counts take the larger of the two rails,
    /// seams are moved on both, and normalization succeeds only when both rails are closed or both
    /// are open.
    /// </summary>
    internal class DualRailCurveSet : RailCurveSet
    {
        internal Rhino.DocObjects.ObjRef SecondRailObject { get { return secondRailObject; } }
        internal Rhino.Geometry.Curve SecondRailCurve;
        internal double SecondRailParameter;
        private ObjRef
        secondRailObject;
        private bool
        bothRailsClosed;
        private bool
        bothRailsOpen;
        internal DualRailCurveSet(ObjRef railRef, ObjRef secondRailRef)
            : base(railRef)
        {
            SecondRailCurve = secondRailRef.CurveParameter(out SecondRailParameter);
            secondRailObject = secondRailRef;
            NurbsCurve firstNurbs = RailCurve.ToNurbsCurve();
            NurbsCurve secondNurbs = SecondRailCurve.ToNurbsCurve();
            // Keeps the larger of the two rails' control-point counts; for example 5 and 8 give 8,
            // and on a tie the second rail's equal count is used.
            if (firstNurbs.Points.Count > secondNurbs.Points.Count)
            {
                InitialPointCount = MaxPointCount = firstNurbs.Points.Count;
                return;
            }
            InitialPointCount = MaxPointCount = secondNurbs.Points.Count;
        }

        /// <summary>
        /// As with the base bare-curve constructor, no source object is kept and
        /// SecondRailParameter stays 0.
        /// </summary>
        internal DualRailCurveSet(Curve rail, Curve secondRail)
            : base(rail)
        {
            SecondRailCurve = secondRail;
            NurbsCurve firstNurbs = RailCurve.ToNurbsCurve();
            NurbsCurve secondNurbs = SecondRailCurve.ToNurbsCurve();
            if (firstNurbs.Points.Count > secondNurbs.Points.Count)
            {
                InitialPointCount = MaxPointCount = firstNurbs.Points.Count;
                return;
            }
            InitialPointCount = MaxPointCount = secondNurbs.Points.Count;
        }

        internal override bool NormalizeSeams()
        {
            foreach (Curve section in SectionCurves)
            {
                if (section.IsClosed)
                    ClosedSectionFound = true;
                else
                    OpenSectionFound = true;
            }
            // One section on a closed first rail moves both rails' seams to their points nearest
            // that section's midpoint.
            if (IsRailClosed && SectionCurves.Count == 1)
            {
                double seamParameter;
                Point3d sectionMid = SectionCurves[0].PointAt(SectionCurves[0].Domain.Mid);
                RailCurve.ClosestPoint(sectionMid, out seamParameter);
                RailCurve.ChangeClosedCurveSeam(seamParameter);
                SecondRailCurve.ClosestPoint(sectionMid, out seamParameter);
                SecondRailCurve.ChangeClosedCurveSeam(seamParameter);
            }
            else if (ClosedSectionFound ^ OpenSectionFound)
            {
                // Cutting to a span happens only when both rails are closed; otherwise the rails
                // are left unchanged.
                if (IsRailClosed && SecondRailCurve.IsClosed)
                {
                    if (SectionCurves.Count > 1)
                    {
                        // Each rail's seam goes to its own pick point, and the four parameters
                        // below locate the first and last sections on each rail separately,
                        // because the rails are parameterized independently.
                        RailCurve.ChangeClosedCurveSeam(RailParameter);
                        SecondRailCurve.ChangeClosedCurveSeam(SecondRailParameter);
                        double firstParameter;
                        RailCurve.ClosestPoint(SectionCurves[0].PointAt(SectionCurves[0].Domain.Mid), out firstParameter);
                        double secondFirstParameter;
                        SecondRailCurve.ClosestPoint(SectionCurves[0].PointAt(SectionCurves[0].Domain.Mid), out secondFirstParameter);
                        double lastParameter;
                        RailCurve.ClosestPoint(SectionCurves[SectionCurves.Count - 1].PointAt(SectionCurves[SectionCurves.Count - 1].Domain.Mid), out lastParameter);
                        double secondLastParameter;
                        SecondRailCurve.ClosestPoint(SectionCurves[SectionCurves.Count - 1].PointAt(SectionCurves[SectionCurves.Count - 1].Domain.Mid), out secondLastParameter);
                        // Only the first rail's parameters decide which case applies, and the
                        // second rail follows the same branch.
                        if (firstParameter == lastParameter)
                        {
                            SectionCurves.RemoveAt(SectionCurves.Count - 1);
                        }
                        else if (firstParameter > lastParameter)
                        {
                            RailCurve = RailCurve.Trim(firstParameter, lastParameter);
                            // Each guide is cut at its own nearest parameters, and each keeps the
                            // span that wraps through its own seam, the part around its pick point.
                            SecondRailCurve = SecondRailCurve.Trim(Math.Max(secondFirstParameter, secondLastParameter), Math.Min(secondFirstParameter, secondLastParameter));
                        }
                        else
                        {
                            RailCurve = RailCurve.Trim(lastParameter, firstParameter);
                            SecondRailCurve = SecondRailCurve.Trim(Math.Max(secondFirstParameter, secondLastParameter), Math.Min(secondFirstParameter, secondLastParameter));
                            if (SectionCurves.Count < 3)
                            {
                                SectionCurves.Reverse();
                            }
                            else
                            {
                                List<Curve> firstHalf = SectionCurves.GetRange(0, SectionCurves.Count / 2);
                                SectionCurves.RemoveRange(0, SectionCurves.Count / 2);
                                SectionCurves.Reverse();
                                firstHalf.Reverse();
                                SectionCurves.AddRange(firstHalf);
                            }
                        }
                        IsRailClosed = RailCurve.IsClosed || SecondRailCurve.IsClosed;
                    }
                }
            }
            // These four lines compute both-closed and both-open; a closed first rail with an open
            // second rail leaves both false.
            bothRailsClosed = RailCurve.IsClosed;
            bothRailsClosed = bothRailsClosed ? SecondRailCurve.IsClosed : bothRailsClosed;
            bothRailsOpen = !RailCurve.IsClosed;
            bothRailsOpen = bothRailsOpen ? !SecondRailCurve.IsClosed : bothRailsOpen;
            IsRailClosed = bothRailsClosed;
            // ^ binds tighter than &&, so this is true only when the sections are uniformly closed
            // or open and the rails share closure.
            return ClosedSectionFound ^ OpenSectionFound && bothRailsClosed ^ bothRailsOpen;
        }

        /// <summary>
        /// True when the rails were both closed or both open at the last NormalizeSeams call; it is
        /// false before any call, because both flags start false.
        /// </summary>
        internal bool HasMixedClosure()
        {
            return bothRailsClosed ^ bothRailsOpen;
        }

        internal void HideSecondRailObject(RhinoDoc doc)
        {
            doc.Objects.Hide(secondRailObject, true);
        }

        internal void ShowSecondRailObject(RhinoDoc doc)
        {
            doc.Objects.Show(secondRailObject, true);
        }
    }
}
