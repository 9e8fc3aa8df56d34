using OptimizationGH.PISA;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;


namespace OptimizationGH
{
    /// <summary>
    /// Abstract base that drives one external selector process through shared files; subclasses
    /// only supply parameters and the executable and parameter file paths.
    /// </summary>
    [Serializable]
    public abstract class PisaWrapper : IMultiSelectionMethod
    {
        /// <summary>
        /// Both maps hold clones, so a chromosome keeps its identifier even if the caller's
        /// population is mutated later.
        /// </summary>
        private Dictionary<IMultiChromosome, int> chromosomeToIdentifier;
        private Dictionary<int, IMultiChromosome> identifierToChromosome;
        /// <summary>
        /// Only ever incremented, so an identifier is never reused within one instance, including
        /// those given to dummy chromosomes.
        /// </summary>
        private int currentIdentifier;
        public bool IsPisAinitialized = false;
        /// <summary>
        /// Shared by the response poll and by Terminate's wait for exit; at 100000 ms a stalled
        /// selector blocks for 100 seconds.
        /// </summary>
        public static int MAX_PISA_TIMEOUT_MS = 100000;
        /// <summary>
        /// Passed to the selector on its command line as its file polling interval.
        /// </summary>
        public static double REFRESH_INTERVAL = 0.1;

        //constat paths
        public static string PISA_DIR = "\\PISA\\";
        /// <summary>
        /// These paths are reassigned by InitializePathes, so changing PISA_DIR before constructing
        /// an instance moves all of them.
        /// </summary>
        protected static string PISA_WORKING_DIR = PISA_DIR + "workspace\\";
        protected static string STATUS_FILE = PISA_WORKING_DIR + "PISA_sta";
        protected static string ARCHIVE_FILE = PISA_WORKING_DIR + "PISA_arc";
        protected static string VARIATOR_FILE = PISA_WORKING_DIR + "PISA_var";
        protected static string SELECTOR_FILE = PISA_WORKING_DIR + "PISA_sel";
        protected static string INIT_FILE = PISA_WORKING_DIR + "PISA_ini";
        protected static string CONFIG_FILE = PISA_WORKING_DIR + "PISA_cfg";

        //static active instance handling (only one may run at a time)
        private static PisaWrapper sActiveInstance = null; //only one active instance is allowed
        /// <summary>
        /// Fixed at construction; ApplySelection rejects any later call whose sizes differ from
        /// these.
        /// </summary>
        private readonly int LAMBDA;
        private readonly int MU;
        private readonly int DIMENSION;
        /// <summary>
        /// Every fitness value is float.MaxValue, used to pad later generations up to LAMBDA
        /// entries.
        /// </summary>
        private readonly IMultiChromosome dummyChromosome;
        /// <summary>
        /// Terminates the PISA instance currently running. Use this method to make sure that there is no running instance when instanciating the PISA wrapper.
        /// Keep in mind that this might take some time because its waiting for the instance to terminate itself gracefully.
        /// </summary>
        public static void TerminateAll()
        {
            // Checking IsTerminated avoids writing the stop status and waiting again for an
            // instance already stopped.
            if (sActiveInstance != null && !sActiveInstance.IsTerminated())
            {
                sActiveInstance.Terminate();
            }
        }

        /// <summary>
        /// A running process cannot be serialized; after deserialization this field is null, so
        /// Terminate would fail.
        /// </summary>
        [NonSerialized]
        private Process ExternalProcess;

        /// <summary>
        /// Base class for PISA wrappers.
        /// You may not create more than one instance of this or any derivative class.
        /// </summary>
        /// <param name="lambda"> Lambda determines the population size between each epoch</param>
        /// <param name="mu">Mu determines the selection size between each epoch</param>
        /// <param name="dimension">dimension indicates the amount of objective functions</param>
        public PisaWrapper(int lambda, int mu, int dimension)
        {
            // Enforces a single live selector, since all instances share the same workspace files.
            if (sActiveInstance != null)
            {
                TerminateAll();
            }
            // Must run before the process paths are built below, because they read
            // PISA_WORKING_DIR.
            InitializePathes();
            sActiveInstance = this;
            chromosomeToIdentifier = new Dictionary<IMultiChromosome, int>();
            identifierToChromosome = new Dictionary<int, IMultiChromosome>();
            LAMBDA = lambda;
            MU = mu;
            DIMENSION = dimension;
            // With dimension 3 this gives fitness values {3.4e38, 3.4e38, 3.4e38}.
            dummyChromosome = new DummyChromosome(Enumerable.Repeat<double>(float.MaxValue, dimension).ToArray());
            ExternalProcess = new Process();
            ExternalProcess.StartInfo.FileName = PISA_DIR + GetSelectorExecutablePath();
            // The second argument is a file name prefix: the working directory followed by
            // "PISA_", matching the file names above.
            ExternalProcess.StartInfo.Arguments = string.Format("\"{0}\" \"{1}PISA_\" {2}", PISA_DIR + GetSelectorParamsPath(), PISA_WORKING_DIR, REFRESH_INTERVAL);
            ExternalProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
        }

        /// <summary>
        /// Initializes all file pathes with the default PISA directory
        /// </summary>
        private void InitializePathes() 
        {
            PISA_WORKING_DIR = PISA_DIR + "workspace\\";
            STATUS_FILE = PISA_WORKING_DIR + "PISA_sta";
            ARCHIVE_FILE = PISA_WORKING_DIR + "PISA_arc";
            VARIATOR_FILE = PISA_WORKING_DIR + "PISA_var";
            SELECTOR_FILE = PISA_WORKING_DIR + "PISA_sel";
            INIT_FILE = PISA_WORKING_DIR + "PISA_ini";
            CONFIG_FILE = PISA_WORKING_DIR + "PISA_cfg";
        }

        /// <summary>
        /// Terminates the PISA selector instance. PISA might not terminate instantly.
        /// </summary>
        public void Terminate()
        {
            if (isPISAterminated) return;
            // Status 6 asks the selector to stop itself; it is killed only if it has not exited
            // within the timeout.
            File.WriteAllText(STATUS_FILE, "6");
            if (!ExternalProcess.WaitForExit(MAX_PISA_TIMEOUT_MS))
            {
                ExternalProcess.Kill();
            }
            isPISAterminated = true;
            sActiveInstance = null;
        }

        /// <summary>
        /// Starts true because the process is only launched on the first ApplySelection.
        /// </summary>
        private bool isPISAterminated = true;

        /// <summary>
        /// Checks if the PISA selector instance is terminated.
        /// </summary>
        public bool IsTerminated()
        {
            return isPISAterminated;
        }

        /// <summary>
        /// Apply the selection to the population.
        /// </summary>
        public void ApplySelection(List<IMultiChromosome> chromosomes, int size)
        {
            // Checked before the empty check, so even an empty call with the wrong size throws.
            if (size != MU)
            {
                throw new ArgumentException("PISA does not allow variable amount of selected individuals between epochs");
            }
            // The first call may pass any count, which becomes the initial size written to the
            // config file.
            if (IsPisAinitialized && chromosomes.Count != LAMBDA)
            {
                throw new ArgumentException("PISA does not allow variable amount input individual between epochs");
            }
            if (chromosomes.Count == 0)
            {
                return;
            }
            // Only the first chromosome's dimension is checked.
            if (chromosomes[0].FitnessValues.Length != DIMENSION)
            {
                throw new ArgumentException("PISA does not allow variable dimension size between epochs");
            }
            List<Tuple<int, IMultiChromosome>> toAddIndex = new List<Tuple<int, IMultiChromosome>>();
            foreach (IMultiChromosome chromo in chromosomes)
            {
                // Chromosomes already known keep their identifier and are not written again, so
                // only new individuals are sent.
                if (!chromosomeToIdentifier.ContainsKey(chromo))
                {
                    // Must be set before cloning so the stored copy carries it.
                    chromo.RefID = chromo.ChromoID; //for uniform output
                    toAddIndex.Add(Tuple.Create(currentIdentifier, chromo.Clone()));//changes could be made to population that are forwarded to the chromosomes, so we clone here.
                    identifierToChromosome.Add(currentIdentifier, toAddIndex.Last().Item2);
                    chromosomeToIdentifier.Add(toAddIndex.Last().Item2, currentIdentifier++);
                }
            }
            // The first call writes the configuration and initial population and starts the
            // process; later calls only exchange variator data.
            if (!IsPisAinitialized)
            {
                IsPisAinitialized = true;
                //create config files
                CreateFile(GetParams(), PISA_DIR + GetSelectorParamsPath());
                CreateConfigFile(toAddIndex.Count, LAMBDA, MU, DIMENSION);
                PopulateFile(toAddIndex, INIT_FILE, DIMENSION);
                // Resetting the other exchange files to "0" before status 1 keeps the selector
                // from reading stale content.
                File.WriteAllText(SELECTOR_FILE, "0");
                File.WriteAllText(ARCHIVE_FILE, "0");
                File.WriteAllText(VARIATOR_FILE, "0");
                //start PISA process
                File.WriteAllText(STATUS_FILE, "1");
                ExternalProcess.Start();
                isPISAterminated = false;
            }
            else
            {
                //dummy individuals fill the population up to the size PISA expects
                while (toAddIndex.Count != LAMBDA)
                {
                    toAddIndex.Add(Tuple.Create(currentIdentifier, dummyChromosome));
                    identifierToChromosome.Add(currentIdentifier++, dummyChromosome);
                }
                PopulateFile(toAddIndex, VARIATOR_FILE, DIMENSION);
                //mark the other files as used to prevent PISA waiting for a file writing
                File.WriteAllText(SELECTOR_FILE, "0");
                File.WriteAllText(ARCHIVE_FILE, "0");
                // Status 3 signals new variator data; the loop below waits for the selector to set
                // status 2.
                File.WriteAllText(STATUS_FILE, "3");
            }

            int currentWaitingTime = 0;
            bool isResponseFetched;
            do {
                try {
                    isResponseFetched = 2 == int.Parse(File.ReadAllText(STATUS_FILE));
                }catch(IOException){
                    // A read can collide with the selector writing the file; that poll is simply
                    // retried.
                    isResponseFetched = false; //error since PISA might write currently, so we should retry
                }catch(FormatException){
                    isResponseFetched = false; //file may be empty or partly written, so we should retry
                }
                System.Threading.Thread.Sleep(100);
                currentWaitingTime += 100;
            } while (!isResponseFetched && currentWaitingTime < MAX_PISA_TIMEOUT_MS);

            // This also throws when status 2 arrives on the final poll, since the time has already
            // reached the limit.
            if (currentWaitingTime >= MAX_PISA_TIMEOUT_MS)
            {
                throw new Exception(string.Format("Maximum timeout {0} for PISA response reached.", MAX_PISA_TIMEOUT_MS));
            }

            // read selection file
            List<IMultiChromosome> newPopulation = new List<IMultiChromosome>();
            string[] selInds = File.ReadAllLines(SELECTOR_FILE);
            // The first line holds the count and the last the END marker, so only lines between
            // them are identifiers.
            for (int currentLine = 1; currentLine < selInds.Count() - 1; currentLine++)
            {
                int currentIndentifier = int.Parse(selInds[currentLine]);
                // Dummy identifiers are also in the map, so a dummy is caught by the chromosome
                // stored under its identifier.
                if (!identifierToChromosome.ContainsKey(currentIndentifier) || identifierToChromosome[currentIndentifier] == dummyChromosome)
                {
                    throw new Exception("getting dummy chromosome from selector should not happen");
                }
                // Clones are returned so the caller cannot alter the stored copies.
                newPopulation.Add(identifierToChromosome[currentIndentifier].Clone());
            }
            chromosomes.Clear();
            chromosomes.AddRange(newPopulation);
            return;
        }


        /// <summary>
        /// Returns the extreme solutions found per fitness function until the moment of call
        /// </summary>
        public List<IMultiChromosome> GetExtremeSolutions()
        {
            // One entry per objective, each holding the archive member with the largest value in
            // that objective.
            List<IMultiChromosome> extremeSolutions = new List<IMultiChromosome>();
            List<IMultiChromosome> archive = GetArchive();
            // Returns null rather than an empty list when the archive is empty.
            if (archive == null) return null;
            if (archive.Count == 0) return null;
            //initialize ex with first value
            foreach (double a in archive[0].FitnessValues) {
                // The first entry is not cloned, unlike later replacements.
                extremeSolutions.Add(archive[0]);
            }
            foreach(IMultiChromosome chromo in archive)
            {
                if (extremeSolutions.Count < chromo.FitnessValues.Length)
                {
                    extremeSolutions.Add(chromo.Clone());
                }
                for(int i = 0; i < chromo.FitnessValues.Length; i++)
                {
                    // A strict comparison keeps the earliest archive member on ties.
                    if(chromo.FitnessValues[i] > extremeSolutions[i].FitnessValues[i])
                    {
                        extremeSolutions[i] = chromo.Clone();
                    }
                }
            }
            return extremeSolutions;
        }

        private void printArchive()
        {
            Console.WriteLine("Archive: ");
            string[] archive = File.ReadAllLines(ARCHIVE_FILE);
            for (int currentLine = 1; currentLine < archive.Count() - 1; currentLine++)
            {
                int currentIndentifier = int.Parse(archive[currentLine]);
                Console.WriteLine(identifierToChromosome[currentIndentifier].ToString());
            }
        }

        /// <summary>
        /// Returns the Archive of the PISA algorithm (all non-dominated solutions found until the moment of call)
        /// </summary>
        public List<IMultiChromosome> GetArchive()
        {
            List<IMultiChromosome> archive = new List<IMultiChromosome>();
            // Reads whatever archive the selector last wrote; before the first selection it holds
            // only "0".
            string[] archiveInds = File.ReadAllLines(ARCHIVE_FILE);
            for (int currentLine = 1; currentLine < archiveInds.Count() - 1; currentLine++)
            {
                int currentIndentifier = int.Parse(archiveInds[currentLine]);
                // Throws KeyNotFoundException for identifiers removed by Clean.
                IMultiChromosome toAdd = identifierToChromosome[currentIndentifier];
                // Changes the stored copy, not only the returned clone.
                toAdd.RefID = toAdd.ChromoID;
                archive.Add(toAdd.Clone());
            }
            return archive;
        }

        /// <summary>
        /// Cleans the memory from stored, unnecessary chromosomes.
        /// Call this method only after the optimization is finished - otherwise this method might close gaps in the chromosomeIDs.
        /// </summary>
        public void Clean()
        {
            // Keeps only chromosomes whose clone is an archive member (the clone's RefID is their
            // ChromoID); everything else is dropped from both maps.
            List<IMultiChromosome> archive = GetArchive();
            List<IMultiChromosome> ToRemove = new List<IMultiChromosome>();
            foreach (IMultiChromosome chromo in chromosomeToIdentifier.Keys)
            {
                bool toRemove = true;
                for (int i = 0; i < archive.Count; i++)
                {
                    IMultiChromosome toTest = archive[i];
                    if (chromo.ChromoID == toTest.RefID)
                    {
                        toRemove = false;
                    }
                }
                if (toRemove)
                {
                    ToRemove.Add(chromo);
                }
            }
            foreach(IMultiChromosome chromo in ToRemove)
            {
                chromosomeToIdentifier.Remove(chromo);
            }

            List<int> ToRemoveIds = new List<int>();
            foreach (IMultiChromosome chromo in identifierToChromosome.Values)
            {
                bool toRemove = true;
                // The reverse lookup finds the first key whose value is equal, so equal
                // chromosomes under several identifiers resolve to one key.
                int id = identifierToChromosome.FirstOrDefault(x => x.Value.Equals(chromo)).Key;
                for (int i = 0; i < archive.Count; i++)
                {
                    IMultiChromosome toTest = archive[i];
                    if (chromo.ChromoID == toTest.RefID)
                    {
                        toRemove = false;
                        break;
                    }
                }
                if (toRemove && id >= 0)
                {
                    ToRemoveIds.Add(id);
                }
            }
            foreach (int id in ToRemoveIds)
            {
                identifierToChromosome.Remove(id);
            }
        }

        /// <summary>
        /// Returns the chromsome ID of a stored chromosome.
        /// </summary>
        public int GetChromosomeID(IMultiChromosome toTestChromo)
        {
            // Throws KeyNotFoundException for a chromosome never stored or removed by Clean.
            return chromosomeToIdentifier[toTestChromo];
        }

        private static void CreateFile(Dictionary<string, string> values, string filePath)
        {
            StringBuilder content = new StringBuilder();
            //construct values
            foreach (KeyValuePair<string, string> valueEntry in values)
            {
                // One "key value" pair per line, written in dictionary order.
                content.AppendFormat("{0} {1}\n", valueEntry.Key, valueEntry.Value);
            }
            //write file
            File.WriteAllText(filePath, content.ToString());
        }

        private static void CreateConfigFile(int initialSize, int populationSize, int selectionSize, int dim)
        {
            StringBuilder configContent = new StringBuilder();
            // alpha is the initial population size, which may differ from lambda.
            configContent.AppendFormat("alpha {0}\n", initialSize);
            configContent.AppendFormat("mu {0}\n", selectionSize);
            configContent.AppendFormat("lambda {0}\n", populationSize);
            configContent.AppendFormat("dim {0}\n", dim);
            File.WriteAllText(CONFIG_FILE, configContent.ToString());
        }

        /// <summary>
        /// Writes chromosomes fitness values into a file following the PISA guidelines
        /// </summary>
        public static void PopulateFile(List<Tuple<int, IMultiChromosome>> chromosomes, string filePath, int dim)
        {
            StringBuilder content = new StringBuilder();
            // The header is the count of values that follow; 4 chromosomes with dim 2 give 4 * 3 =
            // 12, counting each identifier.
            content.Append(chromosomes.Count * (dim + 1)).AppendLine();
            foreach (Tuple<int, IMultiChromosome> chromodata in chromosomes)
            {
                content.Append(chromodata.Item1);
                foreach (double fitness in chromodata.Item2.FitnessValues)
                {
                    // Uses the invariant culture, so the decimal separator is always a point.
                    content.AppendFormat(CultureInfo.InvariantCulture, " {0}", fitness);
                }
                content.AppendLine();
            }
            // The readers skip the last line of the selector's files for the same END marker.
            content.AppendLine("END");
            File.WriteAllText(filePath, content.ToString());
        }

        public abstract Dictionary<string, string> GetParams();

        protected abstract string GetSelectorParamsPath();
        protected abstract string GetSelectorExecutablePath();
    }
}
