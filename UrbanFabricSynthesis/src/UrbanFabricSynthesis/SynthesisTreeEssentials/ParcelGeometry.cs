/*
 * Declares a parcel shape as a Polygon subclass that adds nothing beyond the parameterless base
 * constructor.
 */
using OpenTK;
using ZalmeVan.Geometry;

namespace UrbanFabricSynthesis.SynthesisTreeEssentials
{
    public class ParcelGeometry : Polygon
    {
    
        #region Contructors and Destructors
        public ParcelGeometry() : base()
        {
        }
        #endregion
    }
}
