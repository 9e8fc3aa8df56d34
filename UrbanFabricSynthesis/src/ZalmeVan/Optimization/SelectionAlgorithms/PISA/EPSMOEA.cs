/*
 * Supplies the settings for running the EPSMOEA selector through PisaWrapper: each constructor
 * fills one name-to-text dictionary with epsilon, seed, tournament and outgen, GetParams hands
 * that dictionary out, and the two path overrides give the selector's parameter file and
 * executable as relative paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace ZalmeVan.Optimization.SelectionAlgorithms.PISA
{
    [Serializable]
    public class EPSMOEA : PisaWrapper
    {
        /// <summary>
        /// Filled once by the constructor, and Add would throw if a key came twice. GetParams
        /// returns this same instance, so any change a caller makes to it remains.
        /// </summary>
        private Dictionary<string, string> parameters = new Dictionary<string, string>();
        /// <summary>
        /// Defaults: epsilon 0.2 for every objective, seed 12, tournament 2, outgen 4999.
        /// </summary>
        public EPSMOEA(int lambda, int mu, int dimension) : this(lambda, mu, dimension, Enumerable.Repeat(0.2, dimension), 12, 2, 4999)
        {
        }

        public EPSMOEA(int lambda, int mu, int dimension, IEnumerable<double> epsilon, int seed, int tournament, int outgen) : base(lambda, mu, dimension)
        {
            // All epsilon values go on one line separated by spaces, for example "0.2 0.2" for two
            // objectives.
            parameters.Add("epsilon", string.Join(" ", epsilon.Select(e => e.ToString(CultureInfo.InvariantCulture))));
            parameters.Add("seed", seed.ToString());
            parameters.Add("tournament", tournament.ToString());
            parameters.Add("outgen", outgen.ToString());
        }

        public override Dictionary<string, string> GetParams()
        {
            return parameters;
        }

        protected override string GetSelectorParamsPath()
        {
            return @"selectors\epsmoea\epsmoea_param.txt";
        }

        protected override string GetSelectorExecutablePath()
        {
            return @"selectors\epsmoea\epsmoea.exe";
        }
    }
}
