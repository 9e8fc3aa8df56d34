namespace CityGraphLibrary2
{
    /// <summary>
    /// Structure for keeping parameters for calculating other weights
    /// </summary>
    public class CParameters
    {
        /// <summary>
        /// Radius for searching other objects
        /// </summary>
        public double Radius = 0;

        /// <summary>
        /// Kernel radius for processing other objects weights
        /// </summary>
        public double FilterRadius = 0;

        /// <summary>
        ///  beta for computing nth smallest angle
        /// </summary>
        public double Beta = 0.013;

        /// <summary>
        /// Use or discard generated segments in shortest path search
        /// </summary>
        public bool UseGenerated = false;

        /// <summary>
        /// Count other weights for one line segment
        /// </summary>
        public bool Pairwise = false;

        /// <summary>
        /// Mask for shortest path search, binary number from 0 to 32 bit
        /// </summary>
        public int MaskInput = 1;

        public CParameters() { }
    }
}
