using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace RGH_Plot
{
    /// <summary>
    /// Library-level information for Grasshopper, all read from the shared resources, so both
    /// assemblies report the same values.
    /// </summary>
    public class RGH_PlotInfo : GH_AssemblyInfo
    {
        public override string Name
        {
            get
            {
                return SharedResources.SharedUtils.AssemblyName;
            }
        }
        public override Bitmap Icon
        {
            get
            {
                //Return a 24x24 pixel bitmap to represent this GHA library.
                return SharedResources.SharedUtils.AssemblyIcon;
            }
        }
        public override string Description
        {
            get
            {
                //Return a short string describing the purpose of this GHA library.
                return SharedResources.SharedUtils.AssemblyDescription;
            }
        }
        public override Guid Id
        {
            get
            {
                return SharedResources.SharedUtils.AssemblyGuid;
            }
        }

        public override string AuthorName
        {
            get
            {
                //Return a string identifying you or your company.
                return SharedResources.SharedUtils.AssemblyAuthors;
            }
        }
        public override string AuthorContact
        {
            get
            {
                //Return a string representing your preferred contact details.

                return SharedResources.SharedUtils.AssemblyContacts;
            }
        }

        /// <summary>
        /// The version text comes from the shared TimeVersion value, not from the assembly version.
        /// </summary>
        public override string Version
        {
            get
            {
                return SharedResources.SharedUtils.TimeVersion;
            }
        }
    }
}
