/*
 * Describes a tool entry: its id, text, up to two button labels, the conditions those buttons need
 * and a loaded flag.
 */
namespace syreFen.Models
{
    public class Tool
    {
        public string Id { get; set; } = string.Empty;

        public string Title { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        private int _buttons;

        /// <summary>
        /// Any value outside 0 to 2 is stored as 0. For example, 3 becomes 0, -1 becomes 0 and 2
        /// stays 2.
        /// </summary>
        public int Buttons { get => _buttons; set => _buttons = value < 0 || value > 2 ? 0 : value; }

        public bool Button1Dark { get; set; }

        public string Button1 { get; set; } = string.Empty;

        public string Button2 { get; set; } = string.Empty;

        public bool ButtonsConnectRequired { get; set; }

        public bool ButtonsLicenseRequired { get; set; }

        public ToolType ToolType { get; set; }

        public bool ToolLoaded;
    }
}
