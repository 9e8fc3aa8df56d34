/*
 * Computes per-node network measures from one path or one origin's totals, described by an
 * SParameters value, into a shared results matrix indexed by node and measure column. Each
 * calculate method writes one fixed column. Closeness-style measures overwrite the origin's cell.
 * The betweenness and gravity measures add with +=, so callers must start from a zeroed matrix and
 * call them once per path or destination.
 */
namespace CityGraphLibrary2{
    using System;

    public static class Measures{

        public static int bc_flag_input;
        public static int cc_flag_input;
        public static int cc_o_flag_input;
        public static int g_flag_input;
        public static int bw_flag_input;
        public static int deg_flag_input;
        /// <summary>
        /// Power-of-two values, so these flags can be combined as bits; the flags without an
        /// initializer start at 0.
        /// </summary>
        public static int additional_geometry_flag_input = 64;
        public static int pth_flag_input = 128;
        public static int cw_flag_input;
        public static int tree_graph_geometry_flag_input = 256;
        public static int tree_tags_flag_input = 512;
        public static int output_geometry_flag_input = 1024;
        public static int output_geometry_length = 2048;
        /// <summary>
        /// These indices match the column numbers hard-coded in the calculate methods below.
        /// </summary>
        public static int index_bc = 0;
        public static int index_cco = 1;
        public static int index_cc = 2;
        public static int index_cw = 3;
        public static int index_gw = 4;
        public static int index_bw = 5;

        public static void calculateBC(SParameters param, ref double[,] results){
            var index = 0;
            foreach (var n in param.path){
                // Each node listed in the path gets one count; a node listed twice counts twice.
                results[n, index]++;
            }
        }

        public static void calculateCCO(SParameters param, ref double[,] results){
            var index = 1;
            var pc = param.pathsCount;
            if(pc != 0){
                var pC = (double)param.pathsCount;
                // Zero total distance divides by 0.01 instead: pathsCount 4 gives 400.
                if(param.sumOfDist == 0){
                    results[param.stId, index] = param.pathsCount/0.01;
                } else{
                    results[param.stId, index] = pC/param.sumOfDist;
                }
            } else {
                // No reachable paths gives positive infinity rather than zero.
                results[param.stId, index] = Double.PositiveInfinity;
            }
        }

        public static void calculateCC(SParameters param, ref double[,] results){
            var index = 2;
            var pc = param.pathsCount;
            if(pc!= 0) {
                // Count raised to 2.5 before dividing: 4 paths and total distance 8 give 32 / 8 =
                // 4.
                var pC = Math.Pow((double)param.pathsCount, 2.5);
                // The zero-distance branch uses the plain count, so 4 paths give 400, not 32 /
                // 0.01.
                if(param.sumOfDist == 0){
                    results[param.stId, index] = param.pathsCount/0.01;
                } else {
                    results[param.stId, index] = pC/param.sumOfDist;
                }
            } else{
                results[param.stId, index] = Double.PositiveInfinity;
            }
        }

        public static void calculateCW(SParameters param, ref double[,] results){
            var index = 3;
            var sw = param.sumOfDestinationWeights;
            if(sw != 0){
                // Same 0.01 rule as the other closeness forms, applied to the weighted sum.
                if (param.weightedSumOfDist == 0){
                    results[param.stId, index] = param.sumOfDestinationWeights/0.01;
                }else{
                    results[param.stId, index] = param.sumOfDestinationWeights/param.weightedSumOfDist;
                }
            } else {
                results[param.stId, index] = Double.PositiveInfinity;
            }
        }

        public static void calculateGW(SParameters param, ref double[,] results){
            var index = 4;
            // e raised to beta times metric length; a beta of 0 makes the divisor 1 and adds the
            // raw destination weight.
            var sum = Math.Pow(2.718281828459045, param.beta*param.pathsMetricLength);
            results[param.stId, index] += param.destWeight/sum;
        }

        public static void calculateBW(SParameters param, ref double[,] results){
            var index = 5;
            var sum = Math.Exp(param.beta*param.pathsCostLength); // exp in c++ = e^differentX
            foreach(var n in param.path){
                // Every node on the path gets the same share: weights 2 and 3 with exp(...) = 2
                // add 3 to each.
                results[n, index] += param.destWeight*param.origWeight/sum;
            }
        }
    }
}
