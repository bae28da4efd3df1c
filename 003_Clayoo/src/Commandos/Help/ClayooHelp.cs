/*
 * Rhino command that, when run, asks the Gumballs document tools to open a URL and then reports
 * success without looking at the outcome. Its English and localized command names both come from
 * the shared localization tables.
 */
using System;
using System.Runtime.InteropServices;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Clayoo.Commandos.Options;

namespace Clayoo.Commandos.Help
{
    [System.Runtime.InteropServices.Guid("54c83a2b-8b3d-4e40-b53d-0f709ee3b360")]
    public class ClayooHelp : Command
    {
        public ClayooHelp()
        {
        }

        public override string EnglishName
        {
            get { return  LocalizationGlobal.Localization.Common._ClayHelp; }
        }

        public override string LocalName
        {
            get
            {
                return LocalizationGlobal.Localization.Localize._ClayHelp;
            }
        }

        protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
        {
            Gumballs.DocumentTools.OpenUrl("");

            return Result.Success;
        }

    }
}
