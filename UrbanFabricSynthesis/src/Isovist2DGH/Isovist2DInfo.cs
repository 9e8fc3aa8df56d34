namespace Isovist2DGH
{

    using System.Drawing;
    using System;
    using SharedResources;

    /// <summary>
    /// Info class that defines the Isovist2D GH component.
    /// </summary>
    public class Isovist2DInfo : Grasshopper.Kernel.GH_AssemblyInfo
    {
        /// <summary>
        /// Returns name of the assembly.
        /// </summary>
        public override string Name
        {
            // Every member returns a value from SharedUtils, so that class is where these details
            // are changed, not here.
            get
            {
                return SharedUtils.AssemblyName;
            }
        }
        /// <summary>
        /// Returns icon of the Grasshopper assembly.
        /// </summary>
        public override Bitmap Icon
        {
            get
            {
                return SharedUtils.AssemblyIcon;
            }
        }
        /// <summary>
        /// Returns desctiption text of the assembly.
        /// </summary>
        public override string Description
        {
            get
            {
                return SharedUtils.AssemblyDescription;
            }
        }
        /// <summary>
        /// Retruns guid ID of the Grasshopper assembly.
        /// </summary>
        public override System.Guid Id
        {
            // Grasshopper identifies the plug-in assembly by this value, so it must stay the same
            // from build to build and must not be shared with any other assembly.
            get
            {
                return SharedUtils.AssemblyGuid;
            }
        }
        /// <summary>
        /// Retruns author's name.
        /// </summary>
        public override string AuthorName
        {
            get
            {
                return SharedUtils.AssemblyAuthors;
            }
        }
        /// <summary>
        /// Retruns authore's contact details.
        /// </summary>
        public override string AuthorContact
        {
            get
            {
                return SharedUtils.AssemblyContacts;
            }
        }

        /// <summary>
        /// Unlike the other members this reports SharedUtils.TimeVersion rather than a value named
        /// for the assembly, so the version shown for the plug-in follows whatever that shared
        /// value holds.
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
