/*
 * Builds one generation of LAMBDA offspring from a parent list and then joins parents and
 * offspring into AllPopulation. RunEpoch runs the steps in a fixed order: an optional in-place
 * shuffle of the parents, then a fresh offspring list. Crossover fills about CrossoverRate ×
 * LAMBDA slots, Mutate fills part of the rest, and RandomGeneration tops the list up to LAMBDA.
 * Adapt then runs on every offspring. Each new chromosome is a clone of a randomly chosen parent,
 * so the parents' own objects are left unchanged. Offspring are marked as new by setting Age to 0,
 * except in the regeneration step.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;


namespace OptimizationGH
{
    [Serializable]
    public class Offsprings
    {
        protected int _size;
        protected double _randomGenerationPortion;
        protected bool _autoShuffling;
        /// <summary>
        /// Records the parent count at construction time; Clear does not update it.
        /// </summary>
        private int _nrParents;

        /// <summary>
        /// After construction this holds the caller's own list, not a copy. Shuffle therefore
        /// reorders the list that was passed in.
        /// </summary>
        private List<IMultiChromosome> _parentPopulation = new List<IMultiChromosome>();
        private List<IMultiChromosome> _offspringPopulation = new List<IMultiChromosome>();
        protected double _crossoverRate = 0.8;
        protected double _mutationRate = 0.1;

        /// <summary>
        /// A single generator shared by every instance. It is used for every parent pick and for
        /// Shuffle.
        /// </summary>
        private static Random rand = new Random();

        #region Public members

        /// <summary>
        /// Returns Offspring population.
        /// </summary>
        public List<IMultiChromosome> OffspringPopulation => _offspringPopulation;

        /// <summary>
        /// Returns Parent population.
        /// </summary>
        public List<IMultiChromosome> ParentPopulation => _parentPopulation;

        public int LAMBDA { get; protected set; }
        #endregion

        #region Public Properties

        /// <summary>
        /// Returns whole population (parentPopulation + offspringPopulation).
        /// </summary>
        public List<IMultiChromosome> AllPopulation => _allPopulation;
        private List<IMultiChromosome> _allPopulation = new List<IMultiChromosome>();

        /// <summary>
        /// Gets or sets the crossover rate.
        /// </summary>
        public double CrossoverRate { get => _crossoverRate; set => _crossoverRate = value; }

        /// <summary>
        /// Gets or sets the Gene mutation rate.
        /// </summary>
        public double MutationRate
        {
            get => _mutationRate;
            // Clamps the rate into [0.1, 1]. For example, 0.05 becomes 0.1 and 1.5 becomes 1. The
            // constructor goes through this setter, so its argument is clamped too.
            set => _mutationRate = Math.Max(0.1, Math.Min(1, value));
        }

        /// <summary>
        /// Gets or sets the percentage of random generation solutions.
        /// </summary>
        public double RandomGenerationPortion { get => _randomGenerationPortion; set => _randomGenerationPortion = value; }

        /// <summary>
        /// Gets or sets the shuffling option.
        /// </summary>
		public bool AutoShuffling { get => _autoShuffling; set => _autoShuffling = value; }
		#endregion

		#region Constructor

		public Offsprings(List<IMultiChromosome> population,
            int lambda,
            double crossoverRate = 0.8,
            double mutationRate = 0.1,
            double randomSelectionPortion = 0.1,
            bool autoShuffling = true)
        {
            _parentPopulation = population;
            _nrParents = _parentPopulation.Count;
            RandomGenerationPortion = randomSelectionPortion;
			AutoShuffling = autoShuffling;
            CrossoverRate = crossoverRate;
			MutationRate = mutationRate;

            LAMBDA = lambda;
		}

		/// <summary>
		/// Copies only the settings. The parent, offspring and combined lists keep their empty
		/// initial lists, so parents must be supplied again before an epoch can produce anything.
		/// </summary>
		public Offsprings(Offsprings originalPopulation)
		{
			this._size = originalPopulation._size;
			this.LAMBDA = originalPopulation.LAMBDA;
			this._randomGenerationPortion = originalPopulation._randomGenerationPortion;
			this._autoShuffling = originalPopulation._autoShuffling;
			this._crossoverRate = originalPopulation._crossoverRate;
			this._mutationRate = originalPopulation._mutationRate;
            this._nrParents = originalPopulation._nrParents;
		}

        #endregion

        /// <summary>
        /// Replaces both lists with new ones. Any list that was passed to the constructor is left
        /// untouched, and AllPopulation keeps its last value.
        /// </summary>
        public void Clear()
        {
            _parentPopulation = new List<IMultiChromosome>();
            _offspringPopulation = new List<IMultiChromosome>();
        }

		#region Crossover, Mutate, RandomGeneration

        public void Crossover()
        {
            // Each pass adds two children, so the number added is count rounded down to an even
            // number. For example, LAMBDA 10 at rate 0.8 gives count 8: passes run at i = 1, 3, 5,
            // 7, which makes 8 children. A count of 5 gives 4, and a count of 1 gives none.
            int count = (int)(_crossoverRate * LAMBDA);
            for (int i = 1; i < count; i = i + 2)
            {
                // Parents are drawn with replacement, so both picks can be the same parent. An
                // empty parent list fails here, because Next(0) returns 0 and index 0 does not
                // exist.
                int parentIndex = rand.Next(_parentPopulation.Count);

                int secondParentIndex = rand.Next(_parentPopulation.Count);

                IMultiChromosome ff = _parentPopulation[parentIndex].Clone();
                IMultiChromosome ff2 = _parentPopulation[secondParentIndex].Clone();

                ff.Age = 0;
                ff2.Age = 0;

                // Operates on the clones, so the result is recombined into ff and ff2 while both
                // source parents stay as they were.
                ff.Crossover(ff2);

                _offspringPopulation.Add(ff);
                _offspringPopulation.Add(ff2);
            }
        }

        public void Mutate()
        {
            // Splits the slots left after crossover between mutation and regeneration, in
            // proportion to the two rates. With 0.1 and 0.1 the portion is 0.5; for LAMBDA 10 with
            // 8 children already made, (10 − 8) × 0.5 gives 1 mutant. MutationRate is clamped to
            // at least 0.1, so the divisor is never zero.
            double portion = _mutationRate / (_mutationRate + _randomGenerationPortion);
            int count = (int)((LAMBDA - _offspringPopulation.Count) * portion);
            for (int g = 0; g < count; g++)
            {
                if (_offspringPopulation.Count > LAMBDA)
                {
                    break;
                }
                int parentIndex = rand.Next(_parentPopulation.Count);
                IMultiChromosome ff = _parentPopulation[parentIndex].Clone();
                ff.Mutate(_mutationRate);
                ff.Age = 0;
                _offspringPopulation.Add(ff);
            }
        }

        public void RandomGeneration()
        {
            // Whatever is still missing up to LAMBDA is filled here. If crossover already produced
            // LAMBDA or more, the count is zero or negative and the loop does not run.
            int count = LAMBDA - _offspringPopulation.Count;
            for (int i = 0; i < count; i++)
            {
                int parentIndex = rand.Next(_parentPopulation.Count);
                var ff = _parentPopulation[parentIndex].Clone();
                // Generate runs on a clone, so the parent chosen as a template is not modified.
                ff.Generate();
                _offspringPopulation.Add(ff);
            }
        }
        #endregion

        public void Adapt()
        {
            for (int i = 0; i < _offspringPopulation.Count; i++)
            {
                _offspringPopulation[i].Adapt();
            }
        }
        /// <summary>
        /// Do crossover, mutation and random generation steps consecutively.
        /// </summary>
        public void RunEpoch()
        {
            if (_autoShuffling)
            {
                Shuffle();
            }
            // Must start empty, because Mutate and RandomGeneration size themselves from the
            // current offspring count.
            _offspringPopulation = new List<IMultiChromosome>();
            Crossover();
            Mutate();
            RandomGeneration();
            Adapt();

            // The combined population is this epoch's parents and offspring.
            _allPopulation = new List<IMultiChromosome>(_parentPopulation);
            _allPopulation.AddRange(_offspringPopulation);
        }

        /// <summary>
        /// Shuffles the population.
        /// </summary>
		public void Shuffle()
        {
            int count = _parentPopulation.Count;
            // Random permutation: the method copies the parents, empties the list, and then
            // repeatedly moves a randomly chosen remaining element to the end. Every element is
            // moved exactly once.
            List<IMultiChromosome> allPopulace = _parentPopulation.GetRange(0, count);
            _parentPopulation.Clear();
            while (count > 0)
            {
                int i = rand.Next(count);
                _parentPopulation.Add(allPopulace[i]);
                allPopulace.RemoveAt(i);
                --count;
            }
        }
		/// <summary>
		/// Resize population if needed
		/// </summary>
		/// <param name="newPopulationSize"></param>
		public void Resize(int newPopulationSize)
        {
            // Only stores the value. The parent and offspring lists are not resized here.
            _size = newPopulationSize;
		}
	}
}
