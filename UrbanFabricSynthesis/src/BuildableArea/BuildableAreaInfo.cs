/*
 * Describes the BuildableArea plug-in assembly to Grasshopper with fixed values: a name, a null
 * icon, empty description and author texts, and a literal GUID.
 */
using Grasshopper.Kernel;
using System;
using System.Drawing;

namespace BuildableArea
{
    public class BuildableAreaInfo : GH_AssemblyInfo
    {
        public override string Name
        {
            get
            {
                return "BuildableArea";
            }
        }
        public override Bitmap Icon
        {
            get
            {
                //Return a 24x24 pixel bitmap to represent this GHA library.
                return null;
            }
        }
        public override string Description
        {
            get
            {
                return "";
            }
        }
        public override Guid Id
        {
            get
            {
                // The literal GUID is the assembly's identity in Grasshopper; a different value
                // makes it a separate library.
                return new Guid("aea0f9c2-6217-4ca2-a5e5-e374c29d6a14");
            }
        }

        public override string AuthorName
        {
            get
            {
                return "";
            }
        }
        public override string AuthorContact
        {
            get
            {
                return "";
            }
        }
    }
}
