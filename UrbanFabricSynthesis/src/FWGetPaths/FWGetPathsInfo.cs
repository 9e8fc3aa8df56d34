/*
 * Supplies Grasshopper with this plug-in library's metadata: name, icon, description, Guid,
 * authors, contact and version. Every property reads its value from SharedResources.SharedUtils,
 * so these details live in one place.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace FWGetPaths
{
    public class FWGetPathsInfo : GH_AssemblyInfo
        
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
        /// <summary>
        /// Grasshopper tells loaded libraries apart by this Guid. HydrologyAnalysisInfo returns the
        /// same SharedUtils.AssemblyGuid.
        /// </summary>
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

        /// <summary>
        /// The reported version is SharedUtils.TimeVersion, the same value HydrologyAnalysisInfo
        /// returns.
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
