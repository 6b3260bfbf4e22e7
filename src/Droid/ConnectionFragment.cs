using Android.OS;
using Android.Views;
using Android.Widget;

namespace syreFen.Droid
{
    /// <summary>
    /// Shown when no car answers: how to connect. OK returns to the car list.
    /// </summary>
    public class ConnectionFragment : Android.Support.V4.App.Fragment, IFragmentVisible
    {
        public static ConnectionFragment NewInstance() =>
            new ConnectionFragment { Arguments = new Bundle() };

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_connection, container, false);
            view.FindViewById<Button>(Resource.Id.connection_okay).Click += (s, e) => BaseFragment.ShowCars();
            return view;
        }

        public void BecameVisible()
        {
        }
    }
}
