// The plug-in's component icons. No image files ship with the sources, so each icon is a blank 24x24 bitmap.
using System.Drawing;

namespace SharedResources.Properties
{
    internal static class Resources
    {
        /// <summary>
        /// Blank is expression-bodied, so each read builds a new 24x24 bitmap; no instance is
        /// cached or shared between callers.
        /// </summary>
        static Bitmap Blank => new Bitmap(24, 24);
        /// <summary>
        /// Every icon property below forwards to Blank, so each access returns its own separate
        /// Bitmap object, and all the icons look the same.
        /// </summary>
        internal static Bitmap AnalyseHydroNet => Blank;
        internal static Bitmap box => Blank;
        internal static Bitmap buildable_area => Blank;
        internal static Bitmap buildings => Blank;
        internal static Bitmap C_CustomizedParameters => Blank;
        internal static Bitmap C_RsTree => Blank;
        internal static Bitmap C_SynthesisForest => Blank;
        internal static Bitmap C_SynthesisTree => Blank;
        internal static Bitmap CG_3_build_graph => Blank;
        internal static Bitmap CG_4_DJ => Blank;
        internal static Bitmap CG_4_FW => Blank;
        internal static Bitmap CG_5_FW_get => Blank;
        internal static Bitmap CG_All_01 => Blank;
        internal static Bitmap ChromosomeFactory => Blank;
        internal static Bitmap ChromosomeInfo => Blank;
        internal static Bitmap ChromosomeMapper => Blank;
        internal static Bitmap COf => Blank;
        internal static Bitmap ConvexSpace => Blank;
        internal static Bitmap Cor => Blank;
        internal static Bitmap GH_2_geom_proc => Blank;
        internal static Bitmap grid_01_01 => Blank;
        /// <summary>
        /// The heatmap component's Icon getter reads this property, so each call to that getter
        /// gets a newly made blank bitmap.
        /// </summary>
        internal static Bitmap heatm => Blank;
        internal static Bitmap Hist => Blank;
        internal static Bitmap NetworkSmooth2 => Blank;
        internal static Bitmap NetworkToPolylines => Blank;
        internal static Bitmap NetworkToSegments => Blank;
        internal static Bitmap OffspringGenerator => Blank;
        internal static Bitmap plot => Blank;
        internal static Bitmap Plots => Blank;
        internal static Bitmap polygon => Blank;
        internal static Bitmap polygon_2 => Blank;
        internal static Bitmap polygon_3 => Blank;
        internal static Bitmap R => Blank;
        internal static Bitmap ReadHydroNet => Blank;
        internal static Bitmap Selection => Blank;
        internal static Bitmap StreetNetworkSynthesis => Blank;
        internal static Bitmap StreetNetworkSynthesis_Ch => Blank;
        internal static Bitmap sum => Blank;
        internal static Bitmap WriteHydroNet => Blank;
    }
}
