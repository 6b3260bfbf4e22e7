/*
 * Holds a vehicle string and a VIN in public, mutable fields.
 */
namespace syreFen.Models
{
    public class License
    {
        public string Vehicle;
        public string VIN;

        public License()
        {
        }
    }
}
