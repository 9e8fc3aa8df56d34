using System.Linq;

namespace CityGraphLibrary3
{
    /// <summary>
    /// Defaults apply until set. CopyBuilder copies Beta, MaskInput, Pairwise and Radius, but not
    /// FilterRadius or UseGenerated.
    /// </summary>
    public class CParameters    
    {        
        #region - -Building parameters -                
        // rays cast            
        public double Radius = 0;
       
        // filter radius
        public double FilterRadius = 0;
       
        //decay param
        public float Beta = 0.013f;

        // visibility from every node vs from visibility graph only
        public bool UseGenerated = false;

        public bool Pairwise = false;

        //Geometry mask
        public int MaskInput = 1;
        #endregion        
    }
}
