/*
 * Shows a layout with one okay button that leads back to the cars list through
 * BaseFragment.ShowCars. The view is inflated in OnCreateView, and the click handler is attached
 * in OnStart and removed in OnStop, so it is only wired while the fragment is started and is never
 * added twice.
 */
using System;

using Android.OS;
using Android.Views;
using Android.Widget;


namespace syreFen.Droid
{
    public class DifferentFragment : Android.Support.V4.App.Fragment, IFragmentVisible
    {
        Button _okayButton;

        public static DifferentFragment NewInstance()
        {
            return new DifferentFragment { Arguments = new Bundle() };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View v = inflater.Inflate(Resource.Layout.fragment_different, container, false);
            _okayButton = v.FindViewById<Button>(Resource.Id.okay_button);

            return v;
        }

        public override void OnStart()
        {
            base.OnStart();
            _okayButton.Click += OkayButton_Click;
        }

        public override void OnStop()
        {
            base.OnStop();
            _okayButton.Click -= OkayButton_Click;
        }

        /// <summary>
        /// The body is empty, so showing this screen triggers nothing.
        /// </summary>
        public void BecameVisible()
        {

        }

        void OkayButton_Click(object sender, EventArgs e)
        {
            BaseFragment.ShowCars();
        }
    }
}
