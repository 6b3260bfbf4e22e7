/*
 * Reads the connected car's fault codes on a background task, then shows the summary and rows on
 * the UI thread.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Widget;

namespace syreFen.Droid
{
    /// <summary>
    /// Lists the connected car's fault codes.
    /// </summary>
    [Activity(Label = "Fault codes")]
    public class DtcActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_dtc);
            FindViewById<Button>(Resource.Id.dtc_close).Click += (s, e) => Finish();
            var message = FindViewById<TextView>(Resource.Id.dtc_message);
            var list = FindViewById<TextView>(Resource.Id.dtc_list);
            message.Text = "Reading fault codes...";

            // The read runs off the UI thread; the views are only touched inside RunOnUiThread.
            Task.Run(() =>
            {
                string text, rows = string.Empty;
                try
                {
                    var codes = Operation.ReadFaultCodes();
                    // E.g. 3 codes give "3 fault codes:", followed by one "Code Description" row
                    // per code.
                    text = codes.Count == 0 ? "No fault codes stored." : $"{codes.Count} fault codes:";
                    rows = string.Join("\n", codes.Select(c => $"{c.Code} {c.Description}"));
                }
                catch (Exception e)
                {
                    // On failure, rows stay empty and the message shows the exception text.
                    text = "Fault codes could not be read: " + e.Message;
                }
                RunOnUiThread(() =>
                {
                    message.Text = text;
                    list.Text = rows;
                });
            });
        }
    }
}
