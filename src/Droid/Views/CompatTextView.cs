using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Widget;

namespace syreFen.Droid.Views
{
    /// <summary>
    /// This class manages the compatibility between different Android versions. 
    /// </summary>
    public class CompatTextView : TextView
    {
        /// <summary>
        /// Kept for the pre-API-23 SetTextAppearance overload, which needs a context.
        /// </summary>
        private readonly Context _context;

        /// <summary>
        /// Gets or sets the break strategy (TextView) for this text view. Android version check is performed.
        /// </summary>
        /// <returns>The current break strategy.</returns>
        public override BreakStrategy BreakStrategy
        {
            set
            {
                //breakStrategy is available on API 23 and later
                if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                {
                    base.BreakStrategy = value;
                }
            }
            get { return Build.VERSION.SdkInt >= BuildVersionCodes.M ? base.BreakStrategy : BreakStrategy.Simple; }
        }

        public CompatTextView(Context context) : base(context)
        {
            _context = context;
        }
        
        public override void SetTextAppearance(int resId)
        {
            // The single-argument overload exists only from API 23; older versions need the
            // context form.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                base.SetTextAppearance(resId);
            }
            else
            {
                base.SetTextAppearance(_context, resId);
            }
        }
    }
}
