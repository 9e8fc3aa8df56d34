/*
 * Runs one external PISA selector, chosen by name, over successive batches of offspring. It keeps
 * several views of the results: every chromosome seen, the current archive, all archives merged by
 * ChromoID, a non-dominated subset and the per-objective extremes. The constructor points the
 * shared PISA directory at a folder beside the assembly and stops processes of the chosen name
 * before creating the selector. Each RunSelection call stamps the batch with the iteration number,
 * asks the selector to keep MU, reads the archive back, and then rebuilds the derived sets in
 * order, finishing with SetExtremes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using OptimizationGH.PISA;

namespace OptimizationGH
{
    [Serializable]
    public class Selection
    {
        public int MU { get; protected set; }
        public int LAMBDA { get; protected set; }

        /// <summary>
        /// The selector that RunSelection and SetExtremes query for selection and archive contents.
        /// </summary>
        public PisaWrapper Sel { get; protected set; }

        #region Public members

        /// <summary>
        /// Returns all chromosomes.
        /// </summary>
        public List<IMultiChromosome> AllChromosomes => _allChromosomes;
        private List<IMultiChromosome> _allChromosomes = new List<IMultiChromosome>();

        /// <summary>
        /// Returns all archive populations.
        /// </summary>
        public List<IMultiChromosome> AllArchives => _allArchives;
        private List<IMultiChromosome> _allArchives = new List<IMultiChromosome>();

        /// <summary>
        /// Returns non-dominated set.
        /// </summary>
        public List<IMultiChromosome> NonDominatedSet => _nonDominated;

        /// <summary>
        /// Returns the actual population.
        /// </summary>
        public List<IMultiChromosome> SelectedPopulation => _selectedPopulation;
        private List<IMultiChromosome> _selectedPopulation = new List<IMultiChromosome>();

        /// <summary>
        /// Returns the archive population.
        /// </summary>
        public List<IMultiChromosome> ArchivePopulation => _archive;
        private List<IMultiChromosome> _archive = new List<IMultiChromosome>();

        /// <summary>
        /// Returns the extreme solutions.
        /// </summary>
        public List<IMultiChromosome> Extremes => _extremes;
        private List<IMultiChromosome> _extremes = new List<IMultiChromosome>();

        #endregion

        #region Constructor

        private List<IMultiChromosome> _nonDominated = new List<IMultiChromosome>();
        /// <summary>
        /// Counts RunSelection calls and is used as the Age stamp for each batch.
        /// </summary>
        private int _iterationNr;
        private string pathToPISA;
        public Selection(int lambda, int mu, int dimensions, string selectionAlgo)
        {
            _allChromosomes = new List<IMultiChromosome>();
            _allArchives = new List<IMultiChromosome>();

            _iterationNr = 0;

            var curLocation = Assembly.GetExecutingAssembly().Location;
            var dirName = Path.GetDirectoryName(curLocation);
            pathToPISA = Path.Combine(dirName, "PISA\\");
            // PISA_DIR is static, so this path applies to every wrapper in the process, not just
            // this selector.
            PisaWrapper.PISA_DIR = pathToPISA;
            MU = mu;
            LAMBDA = lambda;

            // Targets processes named exactly after the given string. For an unrecognised name
            // that falls back to HYPE, this call looks for that unrecognised name.
            TerminateProcess(selectionAlgo);
            PisaWrapper.TerminateAll();

            switch (selectionAlgo)
            {
                case "epsmoea":
                    Sel = new EPSMOEA(LAMBDA, MU, dimensions);
                    break;
                case "femo":
                    Sel = new FEMO(LAMBDA, MU, dimensions);
                    break;
                case "hype":
                    Sel = new HYPE(LAMBDA, MU, dimensions);
                    break;
                case "ibea":
                    Sel = new IBEA(LAMBDA, MU, dimensions);
                    break;
                case "msops":
                    Sel = new MSOPS(LAMBDA, MU, dimensions);
                    break;
                case "nsga2":
                    Sel = new OptimizationGH.PISA.NSGA2(LAMBDA, MU, dimensions);
                    break;
                case "semo2":
                    Sel = new SEMO2(LAMBDA, MU, dimensions);
                    break;
                case "shv":
                    Sel = new SHV(LAMBDA, MU, dimensions);
                    break;
                case "spam":
                    Sel = new SPAM(LAMBDA, MU, dimensions);
                    break;
                case "spea2":
                    Sel = new SPEA2(LAMBDA, MU, dimensions);
                    break;
                // Any unrecognised name, including a different letter case, selects HYPE.
                default:
                    Sel = new HYPE(LAMBDA, MU, dimensions);
                    break;
            }
        }

        /// <summary>
        /// Asks each matching process to close its main window first, then force-kills any that are
        /// still running. If nothing matches, it returns at once.
        /// </summary>
        public void TerminateProcess(string processName)
        {
            Process[] MyProc = Process.GetProcessesByName(processName);
            if (MyProc.Length == 0)
            {
                return;
            }
            //no need to kill

            foreach (Process cprocess in MyProc)
            {
                cprocess.CloseMainWindow();
            }


            // Gives the processes half a second to close before the list is fetched again and
            // checked.
            Thread.Sleep(500);
            //checking if process is still open, then kill
            MyProc = Process.GetProcessesByName(processName);
            foreach (Process p in MyProc)
            {
                if (!p.HasExited)
                {
                    p.Kill();
                }
            }
        }
        #endregion

        public void Clear()
        {
            _selectedPopulation = new List<IMultiChromosome>();
        }
        public void RunSelection(List<IMultiChromosome> curOffsprings)
        {
            // Incremented before stamping, so the first batch gets Age 1, the second Age 2, and so
            // on.
            _iterationNr++;

            // Accumulates every batch ever passed in, with no deduplication.
            _allChromosomes.AddRange(curOffsprings);

            _selectedPopulation = new List<IMultiChromosome>(curOffsprings);

            foreach (IMultiChromosome chromo in _selectedPopulation)
            {
                // Sets Age on the chromosome objects themselves, so the caller's offspring objects
                // are stamped as well.
                chromo.Age = _iterationNr;
            }

            Sel.ApplySelection(_selectedPopulation, MU);

            Sel.Clean();
            _archive = Sel.GetArchive();
            MaintainID(_archive);
            // Archives are added in call order, so the grouping below keeps the earliest stored
            // chromosome for each ChromoID.
            _allArchives.AddRange(_archive);

            // Deduplicates by ChromoID, keeping the first member of each group. If archives with
            // IDs {1,2} and then {2,3} are seen, the result holds 1, the first 2, and 3.
            List<IMultiChromosome> allArchiveFiltered = (from i in _allArchives
                                                         group i by i.ChromoID into g
                                                         select g.First()).ToList();
            _allArchives = allArchiveFiltered;

            _nonDominated = new List<IMultiChromosome>();
            foreach (IMultiChromosome chromo in _archive)
            {
                // Clones are used so that reducing the non-dominated set does not change the
                // archive's objects.
                _nonDominated.Add(chromo.Clone());
            }

            NonDominatedSelection nonDominatedSelection = new NonDominatedSelection();

            // With no size given, the set is reduced to non-dominated solutions.
            // RemoveMostDenseSolutions is then skipped, so no non-dominated solution is removed.
            nonDominatedSelection.ApplySelection(_nonDominated);

			MaintainID(_nonDominated);
            MaintainID(_selectedPopulation);
            MaintainID(_archive);
            MaintainID(_nonDominated);

            SetExtremes();
        }

        /// <summary>
        /// Keeps, for each objective, the chromosome with the largest fitness value. Previous
        /// extremes are merged into the current archive as clones, so an extreme survives until a
        /// later archive beats it. The first archive entry seeds every slot. A candidate replaces a
        /// slot only if it is strictly larger. For example, with A = (3,1) and B = (2,5) the slots
        /// go [A,A] → [A,B].
        /// </summary>
        public void SetExtremes()
        {
            if (_extremes == null || _extremes.Count == 0)
            {
                _extremes = new List<IMultiChromosome>();
            }

            List<IMultiChromosome> allArchive = Sel.GetArchive();
            foreach (IMultiChromosome extreme in _extremes)
            {
                allArchive.Add(extreme.Clone());
            }
            if (allArchive == null)
            {
                return;
            }
            if (allArchive.Count == 0)
            {
                return;
            }

            List<IMultiChromosome> allExtremes = new List<IMultiChromosome>();
            foreach (double obj in allArchive[0].FitnessValues)
            {
                allExtremes.Add(allArchive[0]);
            }

            foreach (IMultiChromosome factor in allArchive)
            {
                // If a chromosome has more objectives than the first one, a clone of it fills the
                // extra slot before the comparison loop reaches that index.
                if (allExtremes.Count < factor.FitnessValues.Length)
                {
                    allExtremes.Add(factor.Clone());
                }
                for (int i = 0; i < factor.FitnessValues.Length; i++)
                {
                    if (factor.FitnessValues[i] > allExtremes[i].FitnessValues[i])
                    {
                        allExtremes[i] = factor.Clone();
                    }
                }
            }

            _extremes = allExtremes;
        }

        /// <summary>
        /// Copies each chromosome's ChromoID into RefID.
        /// </summary>
        public void SetRefID(List<IMultiChromosome> population)
        {
            for (int i = 0; i < population.Count; i++)
            {
                IMultiChromosome c = population[i];
                c.RefID = c.ChromoID;
            }
        }

        /// <summary>
        /// Copies each chromosome's RefID into ResetID.
        /// </summary>
        public void MaintainID(List<IMultiChromosome> population)
        {
            for (int i = 0; i < population.Count; i++)
            {
                IMultiChromosome c = population[i];
                c.ResetID = c.RefID;
            }
        }
    }
}
