// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// Progress bars keep their progress and tints; seek and rating bars raise their change events.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class ProgressBar : View
    {
        int _progress;
        Drawable _indeterminateDrawable;
        Drawable _progressDrawable;

        public ProgressBar(Context context) : base(context)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>defStyleAttr android.R.attr.progressBarStyleHorizontal makes a horizontal bar.</summary>
        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            // Only this constructor can make the bar horizontal, and only when defStyleAttr is
            // exactly that attribute; in Android the applied style decides, including a style set
            // in the layout attributes.
            IsHorizontal = defStyleAttr == Android.Resource.Attribute.ProgressBarStyleHorizontal;
        }

        protected ProgressBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        internal bool IsHorizontal { get; }

        public bool Indeterminate { get; set; }

        public Drawable IndeterminateDrawable
        {
            get => _indeterminateDrawable ?? (_indeterminateDrawable = new ColorDrawable(new Color(0)));
            set => _indeterminateDrawable = value;
        }

        public Drawable ProgressDrawable
        {
            get => _progressDrawable ?? (_progressDrawable = new ColorDrawable(new Color(0)));
            set => _progressDrawable = value;
        }

        public ColorStateList IndeterminateTintList { get; set; }

        public ColorStateList ProgressTintList { get; set; }

        public ColorStateList ProgressBackgroundTintList { get; set; }

        public int Max { get; set; } = 100;

        public int Min { get; set; }

        /// <summary>
        /// Stored as given; Android clamps the secondary progress to Min..Max.
        /// </summary>
        public int SecondaryProgress { get; set; }

        public virtual int Progress
        {
            get => _progress;
            set => SetProgress(value, false);
        }

        internal void SetProgress(int value, bool fromUser)
        {
            // The value is stored even while Indeterminate is true, unlike Android, which ignores
            // progress changes on an indeterminate bar.
            value = Math.Max(Min, Math.Min(Max, value));
            if (value == _progress)
            {
                return;
            }

            _progress = value;
            OnProgressChanged(fromUser);
        }

        internal virtual void OnProgressChanged(bool fromUser)
        {
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var density = Resources.DisplayMetrics.Density;
            int size = (int)((IsHorizontal ? 4 : 48) * density);
            SetMeasuredDimension(ResolveSize(IsHorizontal ? (int)(48 * density) : size, widthMeasureSpec), ResolveSize(size, heightMeasureSpec));
        }
    }

    public class SeekBar : ProgressBar
    {
        public SeekBar(Context context) : base(context)
        {
        }

        public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected SeekBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        internal override void OnProgressChanged(bool fromUser) => ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, Progress, fromUser));

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser)
            {
                SeekBar = seekBar;
                Progress = progress;
                FromUser = fromUser;
            }

            public SeekBar SeekBar { get; }
            public int Progress { get; }
            public bool FromUser { get; }
        }
    }

    public class RatingBar : ProgressBar
    {
        float _rating;

        public RatingBar(Context context) : base(context)
        {
        }

        public RatingBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected RatingBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public int NumStars { get; set; } = 5;

        public float StepSize { get; set; } = 0.5f;

        public float Rating
        {
            get => _rating;
            set
            {
                // The rating is clamped to 0..NumStars but is not rounded to StepSize, and it is
                // kept apart from Progress; in Android the rating is stored as integer progress,
                // so it moves in steps and the two stay in step.
                var rating = Math.Max(0, Math.Min(NumStars, value));
                if (rating == _rating)
                {
                    return;
                }

                _rating = rating;
                RatingBarChange?.Invoke(this, new RatingBarChangeEventArgs(this, rating, false));
            }
        }

        public event EventHandler<RatingBarChangeEventArgs> RatingBarChange;

        public class RatingBarChangeEventArgs : EventArgs
        {
            public RatingBarChangeEventArgs(RatingBar ratingBar, float rating, bool fromUser)
            {
                RatingBar = ratingBar;
                Rating = rating;
                FromUser = fromUser;
            }

            public RatingBar RatingBar { get; }
            public float Rating { get; }
            public bool FromUser { get; }
        }
    }
}
