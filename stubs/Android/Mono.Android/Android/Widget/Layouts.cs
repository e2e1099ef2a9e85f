// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// Layouts: FrameLayout places children by gravity and margins, LinearLayout stacks them.
using System;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

        /// <summary>Children are placed inside the padding by their gravity (top-left by default) and margins.</summary>
        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            int parentLeft = PaddingLeft;
            int parentRight = right - left - PaddingRight;
            int parentTop = PaddingTop;
            int parentBottom = bottom - top - PaddingBottom;
            foreach (var child in Children.Where(c => c.Visibility != ViewStates.Gone))
            {
                var lp = child.LayoutParameters as LayoutParams;
                var margins = child.LayoutParameters as MarginLayoutParams;
                int width = child.MeasuredWidth;
                int height = child.MeasuredHeight;
                var gravity = lp == null || (int)lp.Gravity == -1 ? GravityFlags.Top | GravityFlags.Start : lp.Gravity;
                int leftMargin = margins?.LeftMargin ?? 0, rightMargin = margins?.RightMargin ?? 0;
                int topMargin = margins?.TopMargin ?? 0, bottomMargin = margins?.BottomMargin ?? 0;

                int x;
                switch (gravity & GravityFlags.HorizontalGravityMask)
                {
                    case GravityFlags.CenterHorizontal:
                        x = parentLeft + (parentRight - parentLeft - width) / 2 + leftMargin - rightMargin;
                        break;
                    case GravityFlags.Right:
                        x = parentRight - width - rightMargin;
                        break;
                    default:
                        x = parentLeft + leftMargin;
                        break;
                }

                int y;
                switch (gravity & GravityFlags.VerticalGravityMask)
                {
                    case GravityFlags.CenterVertical:
                        y = parentTop + (parentBottom - parentTop - height) / 2 + topMargin - bottomMargin;
                        break;
                    case GravityFlags.Bottom:
                        y = parentBottom - height - bottomMargin;
                        break;
                    default:
                        y = parentTop + topMargin;
                        break;
                }

                child.Layout(x, y, x + width, y + height);
            }
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
                Gravity = (GravityFlags)(-1);
            }

            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height)
            {
                Gravity = gravity;
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
                Gravity = source is LayoutParams frame ? frame.Gravity : (GravityFlags)(-1);
            }

            public GravityFlags Gravity { get; set; }
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Orientation Orientation { get; set; } = Orientation.Horizontal;

        public GravityFlags Gravity { get; set; } = GravityFlags.Start | GravityFlags.Top;

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => Orientation == Orientation.Horizontal
            ? new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            : new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

        /// <summary>
        /// Weight and gravity are ignored here: children get their own measured sizes in order,
        /// with no share of leftover space such as Android's weights give.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            int total = 0, across = 0;
            foreach (var child in Children.Where(c => c.Visibility != ViewStates.Gone))
            {
                var margins = child.LayoutParameters as MarginLayoutParams;
                int marginAlong = Orientation == Orientation.Vertical ? (margins?.TopMargin ?? 0) + (margins?.BottomMargin ?? 0) : (margins?.LeftMargin ?? 0) + (margins?.RightMargin ?? 0);
                int marginAcross = Orientation == Orientation.Vertical ? (margins?.LeftMargin ?? 0) + (margins?.RightMargin ?? 0) : (margins?.TopMargin ?? 0) + (margins?.BottomMargin ?? 0);
                if (Orientation == Orientation.Vertical)
                {
                    MeasureChildWithMargins(child, widthMeasureSpec, 0, heightMeasureSpec, total);
                    total += child.MeasuredHeight + marginAlong;
                    across = Math.Max(across, child.MeasuredWidth + marginAcross);
                }
                else
                {
                    MeasureChildWithMargins(child, widthMeasureSpec, total, heightMeasureSpec, 0);
                    total += child.MeasuredWidth + marginAlong;
                    across = Math.Max(across, child.MeasuredHeight + marginAcross);
                }
            }

            int width = (Orientation == Orientation.Vertical ? across : total) + PaddingLeft + PaddingRight;
            int height = (Orientation == Orientation.Vertical ? total : across) + PaddingTop + PaddingBottom;
            SetMeasuredDimension(ResolveSize(Math.Max(width, SuggestedMinimumWidth), widthMeasureSpec),
                ResolveSize(Math.Max(height, SuggestedMinimumHeight), heightMeasureSpec));
        }

        /// <summary>
        /// Children are placed one after another from the padding edge. The layout's Gravity and
        /// each child's Gravity are ignored, while Android uses them to align children.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            int position = Orientation == Orientation.Vertical ? PaddingTop : PaddingLeft;
            foreach (var child in Children.Where(c => c.Visibility != ViewStates.Gone))
            {
                var margins = child.LayoutParameters as MarginLayoutParams;
                if (Orientation == Orientation.Vertical)
                {
                    int x = PaddingLeft + (margins?.LeftMargin ?? 0);
                    int y = position + (margins?.TopMargin ?? 0);
                    child.Layout(x, y, x + child.MeasuredWidth, y + child.MeasuredHeight);
                    position = y + child.MeasuredHeight + (margins?.BottomMargin ?? 0);
                }
                else
                {
                    int x = position + (margins?.LeftMargin ?? 0);
                    int y = PaddingTop + (margins?.TopMargin ?? 0);
                    child.Layout(x, y, x + child.MeasuredWidth, y + child.MeasuredHeight);
                    position = x + child.MeasuredWidth + (margins?.RightMargin ?? 0);
                }
            }
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, float weight) : base(width, height)
            {
                Weight = weight;
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }

            public float Weight { get; set; }

            public GravityFlags Gravity { get; set; } = (GravityFlags)(-1);
        }
    }

    public class SearchView : LinearLayout
    {
        public SearchView(Context context) : base(context)
        {
        }

        public SearchView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected SearchView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public string Query { get; private set; } = string.Empty;

        public string QueryHint { get; set; }

        /// <summary>
        /// submit is ignored and the query is only stored. Android submits the query to the query
        /// listener when submit is true.
        /// </summary>
        public void SetQuery(string query, bool submit) => Query = query ?? string.Empty;
    }

    public class RadioGroup : LinearLayout
    {
        int _checkedId = -1;

        public RadioGroup(Context context) : base(context)
        {
            Orientation = Orientation.Vertical;
        }

        public RadioGroup(Context context, IAttributeSet attrs) : this(context)
        {
        }

        protected RadioGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public int CheckedRadioButtonId => _checkedId;

        public void Check(int id)
        {
            // This also returns early when id is -1 and nothing is checked, so no event is raised.
            // Android skips that early return for -1.
            if (id == _checkedId)
            {
                return;
            }

            _checkedId = id;
            for (int i = 0; i < ChildCount; i++)
            {
                // Only direct children are matched by Id; Android looks the button up by id
                // anywhere inside the group.
                if (GetChildAt(i) is CompoundButton button)
                {
                    button.Checked = button.Id == id && id != -1;
                }
            }

            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(this, id));
        }

        public void ClearCheck() => Check(-1);

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(RadioGroup group, int checkedId)
            {
                Group = group;
                CheckedId = checkedId;
            }

            public RadioGroup Group { get; }
            public int CheckedId { get; }
        }
    }
}
