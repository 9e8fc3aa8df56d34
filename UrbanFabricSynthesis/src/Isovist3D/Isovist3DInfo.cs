/*
 * Registers the Isovist3D assembly with Grasshopper through GH_AssemblyInfo overrides that return
 * fixed values: a name, no icon, empty description and contact, and a constant Guid.
 */
using System;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Isovist3D
{
  public class Isovist3DInfo : GH_AssemblyInfo
  {
    public override string Name
    {
      get
      {
        return "Isovist3D";
      }
    }
    public override System.Drawing.Bitmap Icon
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
        // Grasshopper identifies the assembly by this Id, so it must stay constant across builds.
        return new Guid("175c73c1-b32c-4cc2-a11b-72f2cba189dc");
      }
    }

    public override string AuthorName
    {
      get
      {
        return "Example Studio";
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
