/*
 * Supplies this plugin assembly's metadata to Grasshopper by forwarding each GH_AssemblyInfo
 * property to a value held in SharedUtils.
 */
using System;

using Grasshopper;
using Grasshopper.Kernel;
using System.Drawing;

using SharedResources;

namespace HydrologyTerrainInfo
{
    public class HydrologyTerrainInfo : GH_AssemblyInfo
    {
        public override string Name => SharedUtils.AssemblyName;

        public override Bitmap Icon => SharedUtils.AssemblyIcon;

        public override string Description => SharedUtils.AssemblyDescription;

        public override Guid Id => SharedUtils.AssemblyGuid;

        public override string AuthorName => SharedUtils.AssemblyAuthors;

        public override string AuthorContact => SharedUtils.AssemblyContacts;

        /// <summary>
        /// The version string is whatever SharedUtils.TimeVersion returns, not a constant written
        /// here.
        /// </summary>
        public override string Version => SharedUtils.TimeVersion;
    }
}
