/*
 * Describes the plug-in assembly to Grasshopper. Every property returns a value from SharedUtils,
 * so the name, icon, description, id, authors and version are all defined there.
 */
using Grasshopper.Kernel;
using System;
using System.Drawing;
using System.Windows.Forms;

using SharedResources;
using System.Reflection;

namespace BuildSegmentGraph
{
    public class BuildSegmentGraphInfo : GH_AssemblyInfo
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
        /// <summary>
        /// Grasshopper uses this id to tell this assembly apart from others, so its value comes
        /// from SharedUtils and not from this class.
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
        public override string Version
        {
            get
            {
                // The version string is TimeVersion from SharedUtils, not a number kept in this
                // class.
                return SharedUtils.TimeVersion;
            }
        }
    }
}
