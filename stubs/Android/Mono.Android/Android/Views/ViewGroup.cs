// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// View groups keep their children; touches and drags go to the child under the point; a simple
// measure and layout places children by their layout parameters (size and margins).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public class ViewGroup : View, IViewParent
    {
        readonly List<View> _children = new List<View>();
        View _touchTarget;

        public ViewGroup(Context context) : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public int IndexOfChild(View child) => _children.IndexOf(child);

        public virtual void AddView(View child) => AddView(child, -1);

        public virtual void AddView(View child, int index) =>
            AddView(child, index, child?.LayoutParameters ?? GenerateDefaultLayoutParams());

        public virtual void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);

        public virtual void AddView(View child, int width, int height) => AddView(child, -1, new LayoutParams(width, height));

        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            if (child == null)
            {
                throw new Java.Lang.IllegalArgumentException("Cannot add a null child view to a ViewGroup");
            }

            if (child.Parent != null)
            {
                throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            }

            if (@params != null && child.LayoutParameters != @params)
            {
                child.LayoutParameters = @params;
            }

            if (index < 0 || index > _children.Count)
            {
                _children.Add(child);
            }
            else
            {
                _children.Insert(index, child);
            }

            child.Parent = this;
            if (child._observer != null)
            {
                ViewTreeObserver.Merge(child._observer);
                child._observer = null;
            }

            if (IsAttachedToWindow)
            {
                child.DispatchAttachedToWindow();
            }

            OnViewAdded(child);
            RequestLayout();
        }

        public virtual void RemoveView(View view)
        {
            if (view == null || !_children.Contains(view))
            {
                return;
            }

            RemoveViewInternal(view);
        }

        public virtual void RemoveViewAt(int index)
        {
            var view = GetChildAt(index);
            if (view != null)
            {
                RemoveViewInternal(view);
            }
        }

        public virtual void RemoveAllViews()
        {
            foreach (var child in _children.ToList())
            {
                RemoveViewInternal(child);
            }
        }

        void RemoveViewInternal(View view)
        {
            if (IsAttachedToWindow)
            {
                view.DispatchDetachedFromWindow();
            }

            _children.Remove(view);
            view.Parent = null;
            if (_touchTarget == view)
            {
                _touchTarget = null;
            }

            OnViewRemoved(view);
            RequestLayout();
        }

        public virtual void OnViewAdded(View child)
        {
        }

        public virtual void OnViewRemoved(View child)
        {
        }

        protected virtual LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        public virtual void ChildDrawableStateChanged(View child)
        {
        }

        public override bool HasFocus => IsFocused || _children.Any(c => c.HasFocus);

        internal override View FindViewTraversal(int id)
        {
            if (Id == id)
            {
                return this;
            }

            foreach (var child in _children)
            {
                var found = child.FindViewTraversal(id);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        internal override void DispatchAttachedToWindow()
        {
            base.DispatchAttachedToWindow();
            foreach (var child in _children.ToList())
            {
                child.DispatchAttachedToWindow();
            }
        }

        internal override void DispatchDetachedFromWindow()
        {
            foreach (var child in _children.ToList())
            {
                child.DispatchDetachedFromWindow();
            }

            base.DispatchDetachedFromWindow();
        }

        #region Touch and drag

        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        /// <summary>
        /// Hit testing uses Left, Top, Right and Bottom only in this stub, unlike Android, which
        /// also applies scroll offsets and each child's translation.
        /// </summary>
        View ChildAt(float x, float y) =>
            _children.AsEnumerable().Reverse().FirstOrDefault(c => c.Visibility == ViewStates.Visible && x >= c.Left && x < c.Right && y >= c.Top && y < c.Bottom);

        /// <summary>A touch goes to the topmost child under it (which keeps the gesture until Up), else to the group itself.</summary>
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            var action = e.Action & MotionEventActions.Mask;
            if (action == MotionEventActions.Down)
            {
                _touchTarget = null;
            }

            if (OnInterceptTouchEvent(e))
            {
                if (_touchTarget != null)
                {
                    var cancel = MotionEvent.Obtain(e);
                    cancel.Action = MotionEventActions.Cancel;
                    DispatchToChild(_touchTarget, cancel);
                    _touchTarget = null;
                }

                return base.DispatchTouchEvent(e);
            }

            bool handled;
            if (action == MotionEventActions.Down)
            {
                handled = false;
                foreach (var child in _children.AsEnumerable().Reverse().Where(c => c.Visibility == ViewStates.Visible
                    && e.GetX() >= c.Left && e.GetX() < c.Right && e.GetY() >= c.Top && e.GetY() < c.Bottom))
                {
                    if (DispatchToChild(child, e))
                    {
                        _touchTarget = child;
                        handled = true;
                        break;
                    }
                }

                if (!handled)
                {
                    handled = base.DispatchTouchEvent(e);
                }
            }
            else if (_touchTarget != null)
            {
                handled = DispatchToChild(_touchTarget, e);
            }
            else
            {
                handled = base.DispatchTouchEvent(e);
            }

            if (action == MotionEventActions.Up || action == MotionEventActions.Cancel)
            {
                _touchTarget = null;
            }

            return handled;
        }

        static bool DispatchToChild(View child, MotionEvent e)
        {
            var local = MotionEvent.Obtain(e);
            local.OffsetLocation(-child.Left, -child.Top);
            return child.DispatchTouchEvent(local);
        }

        /// <summary>Start and end of a drag reach every view; the other events the child under the point, else the group.</summary>
        public override bool DispatchDragEvent(DragEvent e)
        {
            if (e.Action == DragAction.Started || e.Action == DragAction.Ended)
            {
                bool any = false;
                foreach (var child in _children.ToList())
                {
                    any |= child.DispatchDragEvent(e);
                }

                return base.DispatchDragEvent(e) | any;
            }

            var target = ChildAt(e.X, e.Y);
            if (target != null)
            {
                var local = new DragEvent(e.Action, e.X - target.Left, e.Y - target.Top, e.ClipData) { LocalState = e.LocalState };
                if (target.DispatchDragEvent(local))
                {
                    return true;
                }
            }

            return base.DispatchDragEvent(e);
        }

        #endregion

        #region Measure and layout

        public static int GetChildMeasureSpec(int spec, int padding, int childDimension)
        {
            var specMode = MeasureSpec.GetMode(spec);
            var size = Math.Max(0, MeasureSpec.GetSize(spec) - padding);
            if (childDimension >= 0)
            {
                return MeasureSpec.MakeMeasureSpec(childDimension, MeasureSpecMode.Exactly);
            }

            if (childDimension == LayoutParams.MatchParent)
            {
                return specMode == MeasureSpecMode.Unspecified
                    ? MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified)
                    : MeasureSpec.MakeMeasureSpec(size, specMode);
            }

            return specMode == MeasureSpecMode.Unspecified
                ? MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified)
                : MeasureSpec.MakeMeasureSpec(size, MeasureSpecMode.AtMost);
        }

        protected virtual void MeasureChild(View child, int parentWidthMeasureSpec, int parentHeightMeasureSpec)
        {
            var lp = child.LayoutParameters ?? GenerateDefaultLayoutParams();
            child.Measure(GetChildMeasureSpec(parentWidthMeasureSpec, PaddingLeft + PaddingRight, lp.Width),
                GetChildMeasureSpec(parentHeightMeasureSpec, PaddingTop + PaddingBottom, lp.Height));
        }

        protected virtual void MeasureChildWithMargins(View child, int parentWidthMeasureSpec, int widthUsed, int parentHeightMeasureSpec, int heightUsed)
        {
            var lp = child.LayoutParameters ?? GenerateDefaultLayoutParams();
            var margins = lp as MarginLayoutParams;
            child.Measure(
                GetChildMeasureSpec(parentWidthMeasureSpec, PaddingLeft + PaddingRight + (margins?.LeftMargin ?? 0) + (margins?.RightMargin ?? 0) + widthUsed, lp.Width),
                GetChildMeasureSpec(parentHeightMeasureSpec, PaddingTop + PaddingBottom + (margins?.TopMargin ?? 0) + (margins?.BottomMargin ?? 0) + heightUsed, lp.Height));
        }

        /// <summary>
        /// Android's ViewGroup has no such measure and its OnLayout is abstract; this stub measures
        /// and places every non-gone child at the top-left corner like a simple frame, so children
        /// overlap rather than line up.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            int maxWidth = 0, maxHeight = 0;
            foreach (var child in _children.Where(c => c.Visibility != ViewStates.Gone))
            {
                MeasureChildWithMargins(child, widthMeasureSpec, 0, heightMeasureSpec, 0);
                var margins = child.LayoutParameters as MarginLayoutParams;
                maxWidth = Math.Max(maxWidth, child.MeasuredWidth + (margins?.LeftMargin ?? 0) + (margins?.RightMargin ?? 0));
                maxHeight = Math.Max(maxHeight, child.MeasuredHeight + (margins?.TopMargin ?? 0) + (margins?.BottomMargin ?? 0));
            }

            maxWidth = Math.Max(maxWidth + PaddingLeft + PaddingRight, SuggestedMinimumWidth);
            maxHeight = Math.Max(maxHeight + PaddingTop + PaddingBottom, SuggestedMinimumHeight);
            SetMeasuredDimension(ResolveSize(maxWidth, widthMeasureSpec), ResolveSize(maxHeight, heightMeasureSpec));
        }

        /// <summary>Each child at the group's top-left padding plus its margins, with its measured size.</summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            foreach (var child in _children.Where(c => c.Visibility != ViewStates.Gone))
            {
                var margins = child.LayoutParameters as MarginLayoutParams;
                int x = PaddingLeft + (margins?.LeftMargin ?? 0);
                int y = PaddingTop + (margins?.TopMargin ?? 0);
                child.Layout(x, y, x + child.MeasuredWidth, y + child.MeasuredHeight);
            }
        }

        internal IReadOnlyList<View> Children => _children;

        #endregion

        public class LayoutParams : Java.Lang.Object
        {
            public const int FillParent = -1;
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public LayoutParams(LayoutParams source)
            {
                Width = source.Width;
                Height = source.Height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public MarginLayoutParams(LayoutParams source) : base(source)
            {
                if (source is MarginLayoutParams margins)
                {
                    SetMargins(margins.LeftMargin, margins.TopMargin, margins.RightMargin, margins.BottomMargin);
                }
            }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }

            public int MarginStart
            {
                get => LeftMargin;
                set => LeftMargin = value;
            }

            public int MarginEnd
            {
                get => RightMargin;
                set => RightMargin = value;
            }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }

    public sealed class ViewTreeObserver : Java.Lang.Object
    {
        readonly List<IOnGlobalLayoutListener> _listeners = new List<IOnGlobalLayoutListener>();

        internal ViewTreeObserver()
        {
        }

        /// <summary>
        /// Always true in this stub, unlike Android, where an observer is no longer alive after it
        /// has been merged into another; here Merge only drops the child's reference to it.
        /// </summary>
        public bool IsAlive => true;

        public event EventHandler GlobalLayout;

        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener victim) => _listeners.Add(victim);

        public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener victim) => _listeners.Remove(victim);

        [Obsolete]
        public void RemoveGlobalOnLayoutListener(IOnGlobalLayoutListener victim) => _listeners.Remove(victim);

        public void DispatchOnGlobalLayout()
        {
            foreach (var listener in _listeners.ToList())
            {
                listener.OnGlobalLayout();
            }

            GlobalLayout?.Invoke(this, EventArgs.Empty);
        }

        internal void Merge(ViewTreeObserver other)
        {
            _listeners.AddRange(other._listeners);
            GlobalLayout += other.GlobalLayout;
        }

        public interface IOnGlobalLayoutListener : IJavaObject, Java.Interop.IJavaPeerable
        {
            void OnGlobalLayout();
        }
    }
}
