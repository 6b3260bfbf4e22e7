using System.Net.Sockets;
using syreFen.Models;
using System.Timers;
using Plugin.InAppBilling;
using Java.Security;
using System.Net.Http;
using Android.Media;
using System.Runtime.CompilerServices;
using NLog;
using Newtonsoft.Json;

namespace syreFen.Droid
{
    /// <summary>
    /// Lets a container notify a fragment when it comes into view.
    /// </summary>
    interface IFragmentVisible
    {
        void BecameVisible();
    }

    //single screen per series
    public enum PurchaseSeries
    {
        ESeries,//series e
        /// <summary>
        /// One purchase screen serves both F and G series.
        /// </summary>
        FSeries//series f,g
    }
}
