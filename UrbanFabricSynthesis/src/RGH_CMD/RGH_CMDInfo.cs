using Grasshopper.Kernel;
using System;
using System.Drawing;


using static SharedResources.SharedUtils;

namespace RGH_CMD
{
    /// <summary>
    /// Assembly metadata for the free-command plug-in; every value comes from the shared utilities.
    /// </summary>
    public class RGH_CMDInfo : GH_AssemblyInfo
    {
        public override string Name
        {
            get
            {
                return AssemblyName;
            }
        }
        public override Bitmap Icon
        {
            get
            {
                //Return a 24x24 pixel bitmap to represent this GHA library.
                return AssemblyIcon;
            }
        }
        public override string Description
        {
            get
            {
                //Return a short string describing the purpose of this GHA library.
                return AssemblyDescription;
            }
        }
        /// <summary>
        /// The Grasshopper host uses this identifier to tell loaded libraries apart, so it must
        /// stay stable across builds.
        /// </summary>
        public override Guid Id
        {
            get
            {
                return AssemblyGuid;
            }
        }

        public override string AuthorName
        {
            get
            {
                //Return a string identifying you or your company.
                return AssemblyAuthors;
            }
        }
        public override string AuthorContact
        {
            get
            {
                //Return a string representing your preferred contact details.
                return AssemblyContacts;
            }
        }
        public override string Version 
        {
            get
            {
                return TimeVersion;
            }            
        }



    }
}
