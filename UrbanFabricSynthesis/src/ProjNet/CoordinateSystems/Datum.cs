using System;
using GeoAPI.CoordinateSystems;

namespace ProjNet.CoordinateSystems
{
    /// <summary>
    /// A geodetic datum.
    /// </summary>
    /// <remarks>
    /// <para>The datum deals with that part of the geodesy that defines the reference frame within which we measure heights 
    /// and relate positions measured via a GNSS system to the Earth.</para>
    /// <para>Horizontal datum are either geocentric, or based on a "best-fit-locally" reference ellipsoid. Vertical datum can 
    /// be either ellipsoidal or gravity related.</para>
    /// </remarks>
    [Serializable]
    public abstract class Datum : Info, IDatum
    {
        private DatumType _DatumType;

        /// <summary>
        /// Only types in this assembly can derive and construct. The base takes abbreviation before
        /// remarks, which is the reverse of this parameter list.
        /// </summary>
        internal Datum(DatumType type, string name, string authority, long code, string alias, string remarks, string abbreviation)
            : base(name, authority, code, alias, abbreviation, remarks)
        {
            _DatumType = type;
        }


        /// <summary>
        /// Gets or sets the type of the datum.
        /// </summary>
        public DatumType DatumType
        {
            get { return _DatumType; }
            set { _DatumType = value; }
        }

        /// <summary>
        /// Provides a heuristic comparison to another object (ignores FriendlyName)
        /// </summary>
        /// <param name="obj">An object.</param>
        /// <returns><see langword="true"/>, if the <paramref name="obj"/> object and the current Object are equal</returns>
        public override bool EqualParams(object obj)
        {
            // Null and objects that are not a Datum compare unequal.
            if (!(obj is Datum))
                return false;
            // Only the datum type is compared. Name, authority, code and alias are ignored, so any
            // two datums of the same type match.
            return (obj as Datum).DatumType == DatumType;
        }
    }
}
