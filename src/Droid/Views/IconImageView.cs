/*
 * A RelativeLayout holding one tinted ImageView whose image, size and tint come from the
 * IconImageView styled attributes. Each constructor calls Initialize, which creates the inner
 * ImageView, sets its image, works out its size, applies a colour filter that defaults to white
 * and adds the view. SetImageResource reloads the drawable only when the resource id changes.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;


namespace syreFen.Droid.Views
{
    public class IconImageView : RelativeLayout
    {
        private ImageView _imageView;
        /// <summary>
        /// Starts at 0, so a later call with id 0 is skipped.
        /// </summary>
        private int _imageResource;

        public IconImageView(Context context)
            : base(context)
        {
            this.Initialize(context);
        }

        public IconImageView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            this.Initialize(context, attrs);
        }

        public IconImageView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            this.Initialize(context, attrs);
        }

        void Initialize(Context context, IAttributeSet attrs = null)
        {
            TypedArray styledAttributes = context.ObtainStyledAttributes(attrs, Resource.Styleable.IconImageView);

            this._imageView = new ImageView(context);
            // -1 marks a missing image attribute, and any id from 0 up is applied.
            int imgRes = styledAttributes.GetResourceId(Resource.Styleable.IconImageView_imageResource, -1);

            if (imgRes > -1)
            {
                this.SetImageResource(imgRes);
            }

            // -255 marks a side the attributes leave unset.
            int imgWidth = styledAttributes.GetDimensionPixelSize(Resource.Styleable.IconImageView_imageWidth, -255);
            int imgHeight = styledAttributes.GetDimensionPixelSize(Resource.Styleable.IconImageView_imageHeight, -255);

            if (imgWidth > 0 && imgHeight == -255 && _imageView.Drawable != null)
            {
                // Height scales with the aspect ratio, e.g. a 48x24 drawable at width 96 gives
                // height 48. A non-zero intrinsic width is required here.
                imgHeight = (_imageView.Drawable.IntrinsicHeight * imgWidth) / _imageView.Drawable.IntrinsicWidth;
            }
            else if (imgHeight > 0 && imgWidth == -255 && _imageView.Drawable != null)
            {
                // Width follows the aspect ratio, e.g. a 24x48 drawable at height 96 gives width
                // 48. A non-zero intrinsic height is required here.
                imgWidth = (_imageView.Drawable.IntrinsicWidth * imgHeight) / _imageView.Drawable.IntrinsicHeight;
            }
            else
            {
                // Both sides were given, or neither, or there is no image to scale from: each
                // unset side takes the drawable's intrinsic size, or wraps when there is no image.
                if (imgWidth == -255)
                {
                    imgWidth = _imageView.Drawable?.IntrinsicWidth ?? ViewGroup.LayoutParams.WrapContent;
                }

                if (imgHeight == -255)
                {
                    imgHeight = _imageView.Drawable?.IntrinsicHeight ?? ViewGroup.LayoutParams.WrapContent;
                }
            }

            this._imageView.LayoutParameters = new ViewGroup.LayoutParams(imgWidth, imgHeight);

            // Without an imageTint attribute, the image is tinted white.
            this._imageView.SetColorFilter(styledAttributes.GetColor(Resource.Styleable.IconImageView_imageTint, (int)Color.White));
            this.AddView(this._imageView);

            // Recycled after the last read, so no attribute can be read after this line.
            styledAttributes.Recycle();
        }

        public void SetImageResource(int src)
        {
            // An unchanged id returns without reloading the drawable.
            if (this._imageResource != src)
            {
                this._imageView.SetImageResource(src);
                this._imageResource = src;
            }
        }
    }
}
