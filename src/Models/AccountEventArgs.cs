/*
 * Event arguments that carry one AccountStatus value to account event handlers.
 */
using System;

namespace syreFen.Models
{
    public class AccountEventArgs : EventArgs
    {
        public AccountStatus Status { get; set; }

        public AccountEventArgs(AccountStatus status)
        {
            Status = status;
        }
    }
}
