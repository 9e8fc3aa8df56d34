/*
 * Reports the CityGraph assembly's identity to Grasshopper, taking every value, including the
 * GUID, the authors and a version string, from SharedUtils rather than from literals in this
 * class.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using SharedResources;

namespace CityGraph
{
    public class CityGraphInfo : GH_AssemblyInfo
    {
        public override string Name
        {
            get
            {
                return SharedUtils.AssemblyName;
            }
        }
        public override Bitmap Icon
        {
            get
            {
                return SharedUtils.AssemblyIcon;

            }
        }
        public override string Description
        {
            get
            {
                return SharedUtils.AssemblyDescription;
            }
        }
        public override Guid Id
        {
            get
            {
                return SharedUtils.AssemblyGuid;
            }
        }

        public override string AuthorName
        {
            get
            {
                return SharedUtils.AssemblyAuthors;
            }
        }
        public override string AuthorContact
        {
            get
            {
                return SharedUtils.AssemblyContacts;
            }
        }

        /// <summary>
        /// Grasshopper reads the plug-in version from this property, and the value comes from
        /// SharedUtils.TimeVersion.
        /// </summary>
        public override string Version
        {
            get
            {
                return SharedUtils.TimeVersion;
            }
        }
    }
}
