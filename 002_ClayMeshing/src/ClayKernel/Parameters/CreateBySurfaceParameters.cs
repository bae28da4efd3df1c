/*
 * Holds the options for building from selected surface objects: division counts in two directions,
 * whether to delete the input, and the selected references along with the Brep geometry taken from
 * them. The constructor sets 4 by 4 divisions and keeps the input, then calls SetBreps, which
 * fills both the reference array and the Brep list.
 */
using System.Collections.Generic;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;

namespace ClayKernel.Parameters
{
    public class CreateBySurfaceParameters
    {
        public CreateBySurfaceParameters(ObjRef[] breps)
        {
            DivisionsX = 4;
            DivisionsY = 4;
            DeleteInput = false;

            this.SetBreps(breps);
        }

        private int _mDivisionsX;
        private int _mDivisionsY;
        private bool _mDeleteInput;
        private List<Brep> _mBreps;
        private ObjRef[] _mBrepsRefs;

        public int DivisionsX { get => _mDivisionsX; set => _mDivisionsX = value; }
        public int DivisionsY { get => _mDivisionsY; set => _mDivisionsY = value; }
        public bool DeleteInput { get => _mDeleteInput; set => _mDeleteInput = value; }
        public List<Brep> Breps { get => _mBreps; set => _mBreps = value; }
        public ObjRef[] BrepsRefs { get => _mBrepsRefs; set => _mBrepsRefs = value; }

        public void SetBreps(ObjRef[] breps)
        {
            this.BrepsRefs = breps;
            Breps = new List<Brep>(breps.Length);
            foreach (ObjRef brep in breps)
            {
                // Only references whose geometry is a Brep are kept, so Breps can be shorter than
                // BrepsRefs and their indices need not line up.
                if (brep.Geometry() is Brep)
                {
                    Breps.Add(brep.Brep());
                }
            }
        }
    }
}
