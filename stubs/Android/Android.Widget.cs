// Stand-in for the Android host (Mono.Android): Android.Widget, not the real thing.
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
    }

    public class TextView : View
    {
        string text = "";
        public TextView(Context context) : base(context) { }

        public string Text
        {
            get => text;
            set => text = HostRuntime.OffUiThread ? throw new InvalidOperationException("Only the original thread that created a view hierarchy can touch its views.") : value ?? "";
        }

        public string Hint { get; set; }
        public virtual BreakStrategy BreakStrategy { get; set; }
        /// <summary>
        /// Both overloads apply nothing here. Android sets text color, size and style from the
        /// resource.
        /// </summary>
        public virtual void SetTextAppearance(int resId) { }
        public void SetTextAppearance(Context context, int resId) { }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public int Length() => Text.Length;
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public int Progress { get; set; }
        public int Max { get; set; } = 100;
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public Drawable Drawable { get; private set; }
        public Color ColorFilter { get; private set; }
        public void SetImageResource(int resId) => Drawable = AppRes.Drawable(resId);
        public void SetColorFilter(Color color) => ColorFilter = color;
        public void SetColorFilter(int color) => ColorFilter = new Color(color);
    }
}
