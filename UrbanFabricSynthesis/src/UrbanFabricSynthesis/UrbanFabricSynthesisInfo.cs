/*
 * Describes the plug-in library to Grasshopper, with each property returning a value kept
 * centrally in SharedUtils.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using SharedResources;

namespace UrbanFabricSynthesis
{
    /// <summary>
    /// Grasshopper reads these overrides to show and identify the library.
    /// </summary>
    public class UrbanFabricSynthesisInfo : GH_AssemblyInfo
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
                //Return a 24x24 pixel bitmap to represent this GHA library.
                return SharedUtils.AssemblyIcon;
            }
        }
        public override string Description
        {
            get
            {
                //Return a short string describing the purpose of this GHA library.
                return SharedUtils.AssemblyDescription;
            }
        }
        /// <summary>
        /// Grasshopper identifies the library by this GUID, so the value returned by SharedUtils
        /// must stay the same from one build to the next.
        /// </summary>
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
        /// The version string comes from SharedUtils.TimeVersion instead of from assembly
        /// attributes.
        /// </summary>
        public override string Version
        {
            get { return SharedUtils.TimeVersion; }
        }
    }
}
