/*
 * Static bit values tested against Parameters.MaskInput, plus fixed position indices for the
 * individual measures.
 */
namespace CityGraphLibrary3
{
    public static class Measures
    {
        /// <summary>
        /// Fields without an initializer hold 0. Testing a 0 flag with (mask &amp; 0) == 0 gives
        /// true for any mask.
        /// </summary>
        public static int bc_flag_input;
        public static int cc_flag_input;
        public static int cc_o_flag_input;
        public static int g_flag_input;
        public static int bw_flag_input;
        public static int bn_flag_input;
        public static int cw_flag_input;
        public static int additional_geometry_flag_input = 64;
        public static int pth_flag_input = 128;
        public static int tree_graph_geometry_flag_input = 256;
        public static int output_geometry = 256;
        public static int tree_tags_flag_input = 512;
        public static int output_geometry_flag_input = 1024;
        public static int output_geometry_length = 2048;

        public static int index_bc = 0;
        public static int index_cco = 1;
        public static int index_cc = 2;
        public static int index_cw = 3;
        public static int index_gw = 4;
        public static int index_bw = 5;
    }
}
