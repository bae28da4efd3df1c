using System;
using Grasshopper.Kernel.Parameters;
using LocalizationGlobal.Localization;

namespace Clayoo4Grasshopper.Parameters
{
    /// <summary>
    /// Integer parameter choosing a cap: 0 none, 1 polygonal, 2 n-gon. Components map these to the
    /// kernel's -1, 1 and 0.
    /// </summary>
    public class ParameterCap : Param_Integer
    {
        /// <summary>
        /// The default is 0, which is no cap.
        /// </summary>
        public ParameterCap()
            : this(0)
        {
        }

        public ParameterCap(int defaultValue)
            : this(Localize.sCap, Localize.nCap, defaultValue)
        {
        }

        /// <summary>
        /// The top and bottom caps use this constructor to give their own name and nickname while
        /// keeping the same three named values.
        /// </summary>
        protected ParameterCap(string name, string nickName, int defaultValue)
        {
            Name = name;
            NickName = nickName;
            Description = Localize.sDescription_Parameter_Cap;
            AddNamedValue(Localize.sNone, 0);
            AddNamedValue(Localize.sPolygonal, 1);
            AddNamedValue(Localize.sNgon, 2);
            // The default becomes the persistent data, so an input with no wire gives that value.
            SetPersistentData(defaultValue);
        }

        public override Guid ComponentGuid
        {
            // Grasshopper identifies a saved parameter by this Guid. Each class keeps its own
            // fixed value, so changing one breaks reading saved definitions.
            get { return new Guid("0b7e4f52-3c1a-4e8d-a2f6-6d9c1b5e7a20"); }
        }
    }

    public class ParameterCapTop : ParameterCap
    {
        public ParameterCapTop()
            : this(0)
        {
        }

        public ParameterCapTop(int defaultValue)
            : base(Localize.sCap_Top, Localize.nCapTop, defaultValue)
        {
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("0b7e4f52-3c1a-4e8d-a2f6-6d9c1b5e7a21"); }
        }
    }

    public class ParameterCapBottom : ParameterCap
    {
        public ParameterCapBottom()
            : this(0)
        {
        }

        public ParameterCapBottom(int defaultValue)
            : base(Localize.sCap_Bottom, Localize.nCapBottom, defaultValue)
        {
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("0b7e4f52-3c1a-4e8d-a2f6-6d9c1b5e7a22"); }
        }
    }
}
