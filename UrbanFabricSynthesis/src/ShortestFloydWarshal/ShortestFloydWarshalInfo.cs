/*
 * Supplies the plug-in assembly's name, icon, description, id, authors, contact and version, each
 * read from SharedUtils, so all assembly metadata lives in one shared place.
 */
namespace ShortestFloydWarshal
{
    using System;
    using System.Drawing;
    using Grasshopper.Kernel;
    using Rhino;
    using SharedResources;

    /// <summary>
    ///     Gives the Assembly a name, icon, author and versio
    /// </summary>
    public class ShortestFloydWarshalInfo : GH_AssemblyInfo
    {
        public override string Name
        {
            get { return SharedUtils.AssemblyName; }
        }

        public override Bitmap Icon
        {
            get { return SharedUtils.AssemblyIcon; }
        }

        public override string Description
        {
            get { return SharedUtils.AssemblyDescription; }
        }

        public override Guid Id
        {
            get { return SharedUtils.AssemblyGuid; }
        }

        public override string AuthorName
        {
            get { return SharedUtils.AssemblyAuthors; }
        }

        public override string AuthorContact
        {
            get { return SharedUtils.AssemblyContacts; }
        }

        public override string Version
        {
            get
            {
                // The version string is SharedUtils.TimeVersion, not the assembly's own version
                // number.
                return SharedUtils.TimeVersion;
            }
        }
    }
}
