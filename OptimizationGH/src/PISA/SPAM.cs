/*
 * Gives a PisaWrapper subclass three selector settings and the relative paths of a selector
 * executable and its parameter file. The full constructor stores seed, bound and prefreltype as
 * strings; the shorter one passes fixed defaults to it.
 */
using OptimizationGH;
using System;
using System.Collections.Generic;

namespace OptimizationGH.PISA
{
    /// <summary>
    /// Selector configured by seed, bound and prefreltype.
    /// </summary>
    [Serializable]
    public class SPAM : PisaWrapper
    {
        /// <summary>
        /// Filled only by the constructor, so the three keys are never added twice.
        /// </summary>
        private Dictionary<string, string> parameters = new Dictionary<string, string>();

        public SPAM(int lambda, int mu, int dimension)
            : this(lambda, mu, dimension, 34640576, 1.2, 6)
        {
        }
        public SPAM(int lambda, int mu, int dimension, int seed, double bound, int prefreltype)
            : base(lambda, mu, dimension)
        {
            parameters.Add("seed", seed.ToString());
            // Formatted with the invariant culture, so 1.2 is written as "1.2".
            parameters.Add("bound", bound.ToString(System.Globalization.CultureInfo.InvariantCulture));
            parameters.Add("prefreltype", prefreltype.ToString());
        }

        /// <summary>
        /// Returns the stored dictionary itself, so a caller's edits change what later calls
        /// return.
        /// </summary>
        public override Dictionary<string, string> GetParams()
        {
            return parameters;
        }

        /// <summary>
        /// Both paths are relative and use Windows backslash separators.
        /// </summary>
        protected override string GetSelectorParamsPath()
        {
            return "selectors\\spam\\spam_param.txt";
        }

        protected override string GetSelectorExecutablePath()
        {
            return "selectors\\spam\\spam.exe";
        }
    }
}
