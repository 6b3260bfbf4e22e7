/*
 * Declares plain enums for account and server-verify states, tool types, purchase origins, redeem
 * outcomes and progress styles.
 */
using System.Runtime.CompilerServices;

namespace syreFen.Models
{
    public enum AccountStatus
    {
        NOT_LOGGED_IN,
        NO_INTERNET,
        CHECKED
    }

    public enum ToolType
    {
        Basic,
        DTC
    }

    public enum ServerVerifySuccess
    {
        Error,
        Success,
        Retry,
        None
    }

    /// <summary>
    /// Operation.Purchased returns Google, Web or None, and None means the car has no licence.
    /// </summary>
    public enum PurchaseOrigin
    {
        Google,
        Apple,
        Web,
        None
    }

    public enum RedeemResponse
    {
        Error,
        WIFI,
        Success
    }

    public enum ProgressStyle
    {
        None,
        Updating,
        Wait
    }
}
