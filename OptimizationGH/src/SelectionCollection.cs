/*
 * Two selection methods that each replace the contents of the list they are given.
 * MultiEliteSelection picks chromosomes round-robin across objectives, taking the lowest value in
 * each objective first. NonDominatedSelection keeps only chromosomes that no other chromosome
 * beats in every objective, where lower values are better. When a target size is given, it then
 * pads the set with random clones or trims it toward that size. Trimming first removes members
 * with identical fitness vectors and then thins the most crowded cells of a 10-band grid over the
 * normalised objective space.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OptimizationGH
{
    #region Selection Methods

    [Serializable]
    public class MultiEliteSelection : IMultiSelectionMethod
    {
        /// <summary>
        /// Overwrites the caller's list in place with the selected elites.
        /// </summary>
        public void ApplySelection(List<IMultiChromosome> chromosomes, int size)
        {
            List<IMultiChromosome> elites = EliteSet(chromosomes, size);
            chromosomes.Clear();
            chromosomes.AddRange(elites);
        }

        private List<IMultiChromosome> EliteSet(List<IMultiChromosome> chromosomes, int size)
        {
            // One ascending dictionary per objective, keyed by fitness value. The number of
            // objectives is taken from the first chromosome, so the input must not be empty.
            List<SortedDictionary<double, IMultiChromosome>> sortedFitness = new List<SortedDictionary<double, IMultiChromosome>>();

            for (int i = 0; i < chromosomes[0].FitnessValues.Length; i++)
            {
                SortedDictionary<double, IMultiChromosome> objectiveSortedDic = new SortedDictionary<double, IMultiChromosome>();
                foreach (IMultiChromosome chrom in chromosomes)
                {
                    // When two chromosomes share a value for an objective, only the first one is
                    // kept for that objective.
                    if (!objectiveSortedDic.ContainsKey(chrom.FitnessValues[i]))
                        objectiveSortedDic.Add(chrom.FitnessValues[i], chrom);
                }
                sortedFitness.Add(objectiveSortedDic);
            }

            int level = 0;
            List<IMultiChromosome> selected = new List<IMultiChromosome>();
            // Each level takes the level-th lowest chromosome from each objective in turn,
            // skipping chromosomes already chosen. For example, with A = (1,5), B = (2,3), C =
            // (3,1) and size 2, level 0 takes A from the first objective and C from the second.
            // The loop can end below size once every objective runs out of levels.
            while (selected.Count < size && sortedFitness.Any(o => level < o.Count))
            {
                foreach (SortedDictionary<double, IMultiChromosome> objective in sortedFitness)
                {
                    List<IMultiChromosome> values = objective.Values.ToList();

                    // Objectives with no value at this level, and chromosomes already picked, are
                    // skipped.
                    if (level >= objective.Count || selected.Contains(objective.ElementAt(level).Value))
                    {
                        continue;
                    }
                    selected.Add(objective.ElementAt(level).Value);

                    if (selected.Count >= size)
                    {
                        break;
                    }
                }
                level++;
            }
            return selected;
        }
    }

    [Serializable]
    public class NonDominatedSelection : IMultiSelectionMethod
    {
        /// <summary>
        /// Number of chromosomes in each grid cell. This and chromosByAdress are rebuilt by
        /// CalculateSqueezeFactor and are only meaningful during the same ApplySelection call.
        /// </summary>
        private Dictionary<string, int> multiGrid;
        private Dictionary<string, List<IMultiChromosome>> chromosByAdress;
        private static Random _rand = new Random();

        /// <summary>
        /// A size of -1 means no target: only dominated chromosomes are dropped and no padding or
        /// thinning takes place.
        /// </summary>
        public void ApplySelection(List<IMultiChromosome> chromosomes, int size = -1)
        {
            List<IMultiChromosome> nonDomSet = NonDominatedSet(chromosomes);
            //Now, we should eliminate some of solutions or generate some solution to sure that the count of nonDominatedSet is equal to MU
            if (size != -1)
            {

                // Pads with clones of random members of the whole input, which may include
                // dominated ones. A non-empty input is needed, otherwise indexing fails.
                while (nonDomSet.Count < size)
                {
                    int index = _rand.Next(chromosomes.Count);

                    IMultiChromosome ch = chromosomes[index].Clone();

                    nonDomSet.Add(ch);
                }
                if (nonDomSet.Count > size)
                {
                    // For each pair with identical fitness vectors, the earlier member is listed.
                    // For three identical members X, Y, Z the list is [X, X, Y], so Z is never
                    // removed by this step.
                    List<IMultiChromosome> equalsChromosoms = new List<IMultiChromosome>();

                    for (int i = 0; i < nonDomSet.Count(); i++)
                    {
                        IMultiChromosome actual = nonDomSet[i];
                        for (int j = i + 1; j < nonDomSet.Count(); j++)
                        {
                            bool isEqual = true;
                            IMultiChromosome next = nonDomSet[j];

                            for (int index = 0; index < actual.FitnessValues.Length; index++)
                            {
                                if (actual.FitnessValues[index] != next.FitnessValues[index])
                                {
                                    isEqual = false;
                                    break;
                                }
                            }
                            if (isEqual)
                            {
                                equalsChromosoms.Add(actual);
                            }
                        }
                    }

                    // Random listed duplicates are removed until the target is met or the list
                    // runs out. The set can still be larger than size afterwards.
                    while (nonDomSet.Count > size && equalsChromosoms.Count > 0)
                    {
                        int index = _rand.Next(equalsChromosoms.Count);
                        IMultiChromosome equalChrom = equalsChromosoms[index];
                        nonDomSet.Remove(equalChrom);

                        equalsChromosoms.Remove(equalChrom);
                    }
                }
            }

            // Runs even when the set is already at or below size, in which case the loop inside
            // does nothing.
            if (size != -1)
                RemoveMostDenseSolutions(nonDomSet, size);

            chromosomes.Clear();
            chromosomes.AddRange(nonDomSet);
        }

        /// <summary>
        /// Pairwise O(n²) check that keeps a clone of every chromosome no other member dominates.
        /// Identical fitness vectors do not dominate each other, so duplicates survive this step.
        /// </summary>
        private List<IMultiChromosome> NonDominatedSet(List<IMultiChromosome> population)
        {
            List<IMultiChromosome> nondominatedSet = new List<IMultiChromosome>();

            bool isDominated = false;
            for (int i = 0; i < population.Count(); i++)
            {
                isDominated = false;
                for (int j = 0; j < population.Count(); j++)
                {
                    if (i != j)
                    {
                        isDominated = IsDominated(population[i], population[j]);
                        if (isDominated)
                        {
                            break;
                        }
                    }
                }
                if (!isDominated)
                {
                    nondominatedSet.Add(population[i].Clone());
                }
            }
            return nondominatedSet;
        }

        /// <summary>
        /// Returns true only when actual is strictly greater than next in every objective. For
        /// example, (3,4) versus (2,4) is not dominated because 4 is not greater than 4. Vectors of
        /// different lengths throw.
        /// </summary>
        private bool IsDominated(IMultiChromosome actual, IMultiChromosome next)
        {
            if (actual.FitnessValues.Length == next.FitnessValues.Length)
            {
                int greatnessCounter = 0;
                for (int i = 0; i < actual.FitnessValues.Length; i++)
                {
                    if (actual.FitnessValues[i] > next.FitnessValues[i])
                    {
                        greatnessCounter++;
                    }
                }
                if (greatnessCounter == actual.FitnessValues.Length)
                {
                    return true;
                }
            }
            else
            {
                throw new IndexOutOfRangeException("Count of chromosomes' fintess values are not the same!");
            }
            return false;
        }

        /// <summary>
        /// Removes the solutions united in the most dense area in the objective space
        /// </summary>
        /// <param name="nonDomSet"></param>
        /// <param name="size"></param>
        private void RemoveMostDenseSolutions(List<IMultiChromosome> nonDomSet, int size)
        {
            CalculateSqueezeFactor(nonDomSet);

            // Each pass finds the highest cell count and removes one random member from every cell
            // that has that count. It stops as soon as size is reached. For example, counts {a:3,
            // b:1} with size 2 remove two members from a.
            while (nonDomSet.Count > size)
            {
                int MaxValue = 0;
                foreach (KeyValuePair<string, int> grid in multiGrid)
                {
                    if (grid.Value > MaxValue)
                    {
                        MaxValue = grid.Value;
                    }
                }

                // When every cell holds at most one chromosome, the grid cannot thin further, so
                // the set may stay larger than size.
                if (MaxValue <= 1)
                {
                    break;
                }

                List<string> cellsUnderMaxValue = new List<string>();
                foreach (KeyValuePair<string, int> grid in multiGrid)
                {
                    if (grid.Value == MaxValue)
                    {
                        cellsUnderMaxValue.Add(grid.Key);
                    }
                }

                foreach (string cell in cellsUnderMaxValue)
                {
                    List<IMultiChromosome> inThatCell = chromosByAdress[cell];

                    int index = _rand.Next(inThatCell.Count);

                    IMultiChromosome removeMe = inThatCell[index];

                    nonDomSet.Remove(removeMe);
                    inThatCell.Remove(removeMe);
                    multiGrid[cell]--;

                    if (nonDomSet.Count <= size)
                    {
                        break;
                    }
                }
            }
        }

        private void CalculateSqueezeFactor(List<IMultiChromosome> nonDomSet)
        {
            IMultiChromosome curr;
            // Each normalised objective is split into 10 bands of width 0.1.
            int Segmentation = 10;

            int numObjs = nonDomSet[0].FitnessValues.Length;
            double[] maxObjs = new double[numObjs];
            for (int i = 0; i < numObjs; i++)
            {
                // Running maximum per objective, used to normalise each value into a fraction of
                // the set's largest value.
                maxObjs[i] = Double.MinValue;
            }

            double[] objs = new double[numObjs];

            multiGrid = new Dictionary<string, int>();
            chromosByAdress = new Dictionary<string, List<IMultiChromosome>>();

            int[] adress = new int[numObjs];
            double gridSize = 1.0 / Segmentation;
            string key;
            List<IMultiChromosome> inGrid;

            for (int i = 0; i < nonDomSet.Count; i++)
            {
                curr = nonDomSet[i];

                for (int obj = 0; obj < numObjs; obj++)
                {
                    if (maxObjs[obj] < curr.FitnessValues[obj])
                    {
                        maxObjs[obj] = curr.FitnessValues[obj];
                    }
                }
            }

            for (int i = 0; i < nonDomSet.Count; i++)
            {
                curr = nonDomSet[i];

                for (int obj = 0; obj < numObjs; obj++)
                {
                    // The value is divided by the objective's maximum and its band is truncated.
                    // For example, 6 with a maximum of 8 gives 0.75, which falls in band 7. The
                    // set must not be empty, because the number of objectives comes from its first
                    // member.
                    objs[obj] = curr.FitnessValues[obj] / maxObjs[obj];
                    adress[obj] = (int)Math.Truncate(objs[obj] / gridSize);
                }
                key = CreateKey(adress);
                if (multiGrid.ContainsKey(key))
                {
                    multiGrid[key]++;
                    inGrid = chromosByAdress[key];
                    inGrid.Add(curr);
                }
                else
                {
                    multiGrid.Add(key, 1);
                    inGrid = new List<IMultiChromosome>();
                    inGrid.Add(curr);
                    chromosByAdress.Add(key, inGrid);
                }
            }
        }

        /// <summary>
        /// Joins the band indices as three-digit groups, so [7, 2] becomes "007002". Chromosomes in
        /// the same cell share a key.
        /// </summary>
        private string CreateKey(int[] adress)
        {
            string format = "000";
            string key = "";
            for (int i = 0; i < adress.Length; i++)
            {
                key += adress[i].ToString(format);
            }
            return key;
        }
    }

    #endregion
}
