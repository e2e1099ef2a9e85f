// Part of the Android host stand-in (Mono.Android), written from the app's calls.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class ImageView : View
    {
        Drawable _drawable;

        public ImageView(Context context) : base(context)
        {
        }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Drawable Drawable => _drawable;

        public virtual void SetImageDrawable(Drawable drawable)
        {
            if (_drawable == drawable)
            {
                return;
            }

            _drawable = drawable;
            RequestLayout();
            Invalidate();
        }

        public virtual void SetImageBitmap(Bitmap bm) => SetImageDrawable(bm == null ? null : new BitmapDrawable(Resources, bm));

        public virtual void SetImageResource(int resId) => SetImageDrawable(resId == 0 ? null : Resources.GetDrawable(resId, Context?.Theme));

        /// <summary>
        /// This is stored but never read by OnMeasure, which takes the drawable's intrinsic size.
        /// Android keeps the drawable's aspect ratio when this is set.
        /// </summary>
        public bool AdjustViewBounds { get; set; }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            int width = Math.Max(_drawable?.IntrinsicWidth ?? 0, 0) + PaddingLeft + PaddingRight;
            int height = Math.Max(_drawable?.IntrinsicHeight ?? 0, 0) + PaddingTop + PaddingBottom;
            SetMeasuredDimension(ResolveSize(Math.Max(width, SuggestedMinimumWidth), widthMeasureSpec),
                ResolveSize(Math.Max(height, SuggestedMinimumHeight), heightMeasureSpec));
        }
    }
}
