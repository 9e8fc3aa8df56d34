/*
 * An empty class: no fields, only a parameterless constructor.
 */
namespace CityGraphLibrary2
{
    public class CWeight
    {
        public CWeight()
        {
        }
    }
}
