/*
 * Describes the ProcessGeometry assembly to Grasshopper, taking every property from SharedUtils so
 * that name, icon, description, Guid, authors, contacts and version are defined in one shared
 * place.
 */
using System;

using Grasshopper;
using Grasshopper.Kernel;
using SharedResources;
using System.Drawing;

namespace ProcessGeometry
{
  public class ProcessGeometryInfo : GH_AssemblyInfo
  {
    public override string Name
    {
      get
      {
        return SharedUtils.AssemblyName;
      }
    }
    public override System.Drawing.Bitmap Icon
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
    /// Also overrides Version, reporting SharedUtils.TimeVersion.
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
