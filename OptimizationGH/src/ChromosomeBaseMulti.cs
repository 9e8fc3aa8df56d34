using System;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace OptimizationGH
{
    // Base of the GA chromosomes: identity, age and fitness. Two chromosomes are equal when their ids
    // are (a clone gets a new id; Selection gives the clones it hands out their stored copy's id back).
    [Serializable]
    public abstract class ChromosomeBaseMulti : IMultiChromosome
    {
        public static Random Rnd = new Random();
        protected static int _lastID;
        protected int _ID;
        protected double[] _fitnessValues = new double[0];

        public double[] FitnessValues { get => _fitnessValues; set => _fitnessValues = value; }
        public int ChromoID => _ID;
        public int RefID { get; set; }
        public int ResetID { set => _ID = value; }
        public int Age { get; set; }
        public int LastID => _lastID;

        public abstract void AssignResult(object result);
        public abstract IMultiChromosome CreateNew();
        public abstract IMultiChromosome Clone();
        public abstract void Mutate(double mutateRate);
        public abstract void Generate(int seed = -1);
        public abstract void Crossover(IMultiChromosome pair);
        public abstract GH_Structure<GH_Curve> MapToPhenotype();
        public void Adapt() { }

        public override bool Equals(object obj) => obj is IMultiChromosome c && c.ChromoID == ChromoID;
        public override int GetHashCode() => ChromoID;
        public override string ToString() => $"id {ChromoID}, fitness {string.Join(" ", FitnessValues)}, age {Age}";
    }
}
