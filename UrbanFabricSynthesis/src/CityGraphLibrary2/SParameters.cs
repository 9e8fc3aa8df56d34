/*
 * Plain value type grouping per-path figures: two integer identifiers, a path count, several
 * distance, weight and length sums, a beta value and the path as a list of integers. Because List
 * is a reference type, copies of the struct share that same list.
 */
using System.Collections.Generic;
using ZalmeVan.Geometry;
using ZalmeVan.VisualObjects;
using System.CodeDom;
using System.Xml.Schema;
using System.Xml.XPath;
using DynamicInterop;

namespace CityGraphLibrary2
{
    public struct SParameters
    {
        public int stId;
        public int subind;
        public int pathsCount;
        public double sumOfDist;
        public double sumOfDestinationWeights;
        public double weightedSumOfDist;
        public double pathsMetricLength;
        public double pathsCostLength;
        public double destWeight;
        public double beta;
        public double origWeight;
        public List<int> path;
    }
}
