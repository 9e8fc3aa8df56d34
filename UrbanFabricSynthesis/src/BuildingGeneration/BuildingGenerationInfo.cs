/*
 * Registers the BuildingGeneration assembly with Grasshopper, reporting its name and a fixed
 * identifying GUID, with no icon and empty description and author fields.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace BuildingGeneration
{
    public class BuildingGenerationInfo : GH_AssemblyInfo
    {
        public override string Name
        {
            get
            {
                return "BuildingGeneration";
            }
        }
        public override Bitmap Icon
        {
            get
            {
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
                // Grasshopper identifies the assembly by this GUID, so changing it makes the
                // plug-in count as a different assembly.
                return new Guid("76a35721-adba-4ebc-a831-d9ad72b52f74");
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
