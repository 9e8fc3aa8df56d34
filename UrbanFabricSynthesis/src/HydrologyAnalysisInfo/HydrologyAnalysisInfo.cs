/*
 * Gives Grasshopper a library's metadata (name, icon, description, Guid, authors, contact and
 * version), reading every value from SharedResources.SharedUtils. It returns exactly what
 * FWGetPathsInfo returns, so both libraries show identical details, including the Guid.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using SharedResources;

namespace HydrologyAnalysisInfo
{
    public class HydrologyAnalysisInfo : GH_AssemblyInfo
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
                // Grasshopper uses this Guid to tell loaded libraries apart. FWGetPathsInfo
                // returns the same SharedUtils.AssemblyGuid.
                return SharedResources.SharedUtils.AssemblyGuid;
            }
        }

        public override string AuthorName
        {
            get
            {
                return SharedResources.SharedUtils.AssemblyAuthors;
            }
        }
        public override string AuthorContact
        {
            get
            {
                return SharedResources.SharedUtils.AssemblyContacts;
            }
        }

        public override string Version

        {
            get
            {
                // The version shown is SharedUtils.TimeVersion, the same shared value
                // FWGetPathsInfo reports.
                return SharedResources.SharedUtils.TimeVersion;
            }
        }
    }
}
