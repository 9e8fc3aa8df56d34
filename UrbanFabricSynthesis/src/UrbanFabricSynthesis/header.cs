using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using OpenTK;

using ZalmeVan.Geometry;
using ZalmeVan.Geometry.PlotGeneration;
using ZalmeVan.VisualObjects;

using Rhino.Geometry;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino;

using System.Windows.Forms;

namespace UrbanFabricSynthesis
{
}
