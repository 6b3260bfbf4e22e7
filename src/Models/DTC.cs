/*
 * Holds a diagnostic code and its text. An empty description is replaced with a fixed placeholder
 * message.
 */
namespace syreFen.Models
{
    public class DTC
    {
        public string Code { get; private set; }
        public string Description { get; private set; }

        public DTC(string code, string description)
        {
            Code = code;
            // The description must not be null, because its Length is read here.
            if (description.Length > 0)
            {
                Description = description;
            } else
            {
                Description = "No description available";
            }
        }
    }

}
