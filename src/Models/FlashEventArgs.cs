/*
 * Event arguments that carry a flash mode string to handlers.
 */
using System;

namespace syreFen.Models
{
    public class FlashEventArgs : EventArgs
    {
        public string FlashMode { get; set; }

        public FlashEventArgs(string flashMode)
        {
            FlashMode = flashMode;
        }
    }
}
