// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// Views keep their state (text, visibility, enabled, background, layout parameters, listeners) so the
// device stand-in can show native views as text and deliver clicks (PerformClick), touches
// (DispatchTouchEvent, reaching touch listeners, the Touch event and OnTouchEvent) and drags
// (DispatchDragEvent). Nothing is drawn: a view's frame comes from a simple measure and layout pass.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.StandIn;
using Android.Util;

namespace Android.Views
{
    public interface IViewParent : IJavaObject, Java.Interop.IJavaPeerable
    {
        IViewParent Parent { get; }

        void RequestLayout();

        void ChildDrawableStateChanged(View child);
    }

    public class View : Java.Lang.Object
    {
        /// <summary>
        /// One focused view is kept for the whole process in this stub, unlike Android, which keeps
        /// focus per window, so focusing a view in one window takes focus from a view in another.
        /// </summary>
        static View sFocused;

        Drawable _background;
        ViewGroup.LayoutParams _layoutParameters;
        bool _enabled = true;
        bool _clickable;
        bool _pressed;
        ViewStates _visibility = ViewStates.Visible;
        IBinder _windowToken;
        internal ViewTreeObserver _observer;
        IOnClickListener _clickListener;
        IOnLongClickListener _longClickListener;
        IOnTouchListener _touchListener;
        IOnDragListener _dragListener;
        IOnFocusChangeListener _focusListener;
        EventHandler _click;

        public View(Context context)
        {
            Context = context;
        }

        /// <summary>
        /// The attribute set is ignored in this stub, unlike Android, which applies the XML
        /// attributes and styles to the new view; the constructors that also take style arguments
        /// ignore those as well.
        /// </summary>
        public View(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context)
        {
        }

        protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Context Context { get; private set; }

        public int Id { get; set; } = -1;

        public Java.Lang.Object Tag { get; set; }

        public IViewParent Parent { get; internal set; }

        public View RootView
        {
            get
            {
                View view = this;
                while (view.Parent is View parent)
                {
                    view = parent;
                }

                return view;
            }
        }

        public Resources Resources => Context?.Resources ?? Resources.System;

        #region Background

        public Drawable Background
        {
            get => _background;
            set => SetBackground(value);
        }

        public void SetBackground(Drawable background)
        {
            _background = background;
            Invalidate();
        }

        [Obsolete]
        public void SetBackgroundDrawable(Drawable background) => SetBackground(background);

        /// <summary>The drawable of the resource (0 removes the background).</summary>
        public virtual void SetBackgroundResource(int resid) =>
            SetBackground(resid == 0 ? null : Resources.GetDrawable(resid, Context?.Theme));

        public virtual void SetBackgroundColor(Color color) => SetBackground(new ColorDrawable(color));

        public ColorStateList BackgroundTintList { get; set; }

        #endregion

        #region State

        public bool Clickable
        {
            get => _clickable;
            set => _clickable = value;
        }

        public bool LongClickable { get; set; }

        public bool Focusable { get; set; }

        public bool FocusableInTouchMode { get; set; }

        public virtual bool Enabled
        {
            get => _enabled;
            set
            {
                _enabled = value;
                Invalidate();
            }
        }

        public bool Selected { get; set; }

        public bool Pressed => _pressed;

        public virtual ViewStates Visibility
        {
            get => _visibility;
            set
            {
                if (_visibility == value)
                {
                    return;
                }

                var wasGone = _visibility == ViewStates.Gone || value == ViewStates.Gone;
                _visibility = value;
                if (value != ViewStates.Visible && IsFocused)
                {
                    ClearFocus();
                }

                if (wasGone)
                {
                    RequestLayout();
                }

                Invalidate();
            }
        }

        public bool IsShown
        {
            get
            {
                View view = this;
                while (view != null)
                {
                    if (view._visibility != ViewStates.Visible)
                    {
                        return false;
                    }

                    view = view.Parent as View;
                }

                return true;
            }
        }

        /// <summary>
        /// Alpha, translations and elevation are only stored in this stub: nothing here applies
        /// them to hit testing or location, unlike Android, where translation moves the view for
        /// both.
        /// </summary>
        public float Alpha { get; set; } = 1f;

        public float TranslationX { get; set; }

        public float TranslationY { get; set; }

        public float Elevation { get; set; }

        public virtual ViewGroup.LayoutParams LayoutParameters
        {
            get => _layoutParameters;
            set
            {
                _layoutParameters = value;
                RequestLayout();
            }
        }

        public string ContentDescription { get; set; }

        public const string AutofillHintEmailAddress = "emailAddress";
        public const string AutofillHintPassword = "password";
        public const string AutofillHintUsername = "username";

        string[] _autofillHints;

        public ImportantForAutofill ImportantForAutofill { get; set; }

        public void SetAutofillHints(params string[] autofillHints) => _autofillHints = autofillHints == null || autofillHints.Length == 0 ? null : (string[])autofillHints.Clone();

        public string[] GetAutofillHints() => _autofillHints == null ? null : (string[])_autofillHints.Clone();

        public TextAlignment TextAlignment { get; set; } = TextAlignment.Gravity;

        /// <summary>
        /// This stub always reports touch mode, unlike Android, which reports the window's current
        /// mode.
        /// </summary>
        public virtual bool IsInTouchMode => true;

        #endregion

        #region Frame and layout

        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        public int Width => Right - Left;
        public int Height => Bottom - Top;
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public int PaddingStart => PaddingLeft;
        public int PaddingEnd => PaddingRight;
        public int MinimumWidth { get; set; }
        public int MinimumHeight { get; set; }
        public bool IsLayoutRequested { get; private set; } = true;

        protected virtual int SuggestedMinimumWidth => Math.Max(MinimumWidth, _background?.IntrinsicWidth ?? 0);

        protected virtual int SuggestedMinimumHeight => Math.Max(MinimumHeight, _background?.IntrinsicHeight ?? 0);

        public virtual void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
            RequestLayout();
        }

        public virtual void SetPaddingRelative(int start, int top, int end, int bottom) => SetPadding(start, top, end, bottom);

        public virtual void RequestLayout()
        {
            IsLayoutRequested = true;
            if (Parent != null)
            {
                Parent.RequestLayout();
            }
            else if (_windowToken != null || Width > 0 || Height > 0)
            {
                ScheduleRootLayout();
            }
        }

        bool _rootLayoutPending;

        void ScheduleRootLayout()
        {
            if (_rootLayoutPending)
            {
                return;
            }

            _rootLayoutPending = true;
            MainLoop.Main.Post(() =>
            {
                _rootLayoutPending = false;
                if (_windowToken != null && Parent == null)
                {
                    LayoutAsRoot();
                }
                else if (Parent == null)
                {
                    // A view its holder laid out (a renderer on a page) is laid out again in its frame, as its parent would.
                    Measure(MeasureSpec.MakeMeasureSpec(Width, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(Height, MeasureSpecMode.Exactly));
                    Layout(Left, Top, Right, Bottom);
                }
            });
        }

        /// <summary>Measures and lays out a window's root view at the screen's size (below the status bar).</summary>
        internal void LayoutAsRoot()
        {
            var metrics = Resources.DisplayMetrics;
            int width = metrics.WidthPixels;
            int height = metrics.HeightPixels - (int)(Device.StatusBarHeightDp * metrics.Density);
            Measure(MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Exactly));
            Layout(0, 0, width, height);
        }

        /// <summary>
        /// Measure only forwards to OnMeasure in this stub, unlike Android, which caches by spec
        /// and throws when OnMeasure does not call SetMeasuredDimension.
        /// </summary>
        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) =>
            SetMeasuredDimension(GetDefaultSize(SuggestedMinimumWidth, widthMeasureSpec), GetDefaultSize(SuggestedMinimumHeight, heightMeasureSpec));

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            MeasuredWidth = measuredWidth;
            MeasuredHeight = measuredHeight;
        }

        public static int GetDefaultSize(int size, int measureSpec)
        {
            switch (MeasureSpec.GetMode(measureSpec))
            {
                case MeasureSpecMode.AtMost:
                case MeasureSpecMode.Exactly:
                    return MeasureSpec.GetSize(measureSpec);
                default:
                    return size;
            }
        }

        public static int ResolveSize(int size, int measureSpec)
        {
            var specSize = MeasureSpec.GetSize(measureSpec);
            switch (MeasureSpec.GetMode(measureSpec))
            {
                case MeasureSpecMode.AtMost:
                    return Math.Min(size, specSize);
                case MeasureSpecMode.Exactly:
                    return specSize;
                default:
                    return size;
            }
        }

        /// <summary>Places the view; OnSizeChanged runs when its size changed, then OnLayout.</summary>
        public void Layout(int l, int t, int r, int b)
        {
            int oldLeft = Left, oldTop = Top, oldRight = Right, oldBottom = Bottom;
            int oldWidth = Width, oldHeight = Height;
            bool changed = l != Left || t != Top || r != Right || b != Bottom;
            Left = l;
            Top = t;
            Right = r;
            Bottom = b;
            if (changed && (oldWidth != Width || oldHeight != Height))
            {
                OnSizeChanged(Width, Height, oldWidth, oldHeight);
            }

            OnLayout(changed, l, t, r, b);
            IsLayoutRequested = false;
            if (changed)
            {
                LayoutChange?.Invoke(this, new LayoutChangeEventArgs(l, t, r, b, oldLeft, oldTop, oldRight, oldBottom));
            }

            if (Parent == null)
            {
                _observer?.DispatchOnGlobalLayout();
            }
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }

        public event EventHandler<LayoutChangeEventArgs> LayoutChange;

        /// <summary>
        /// Only the Left and Top of each ancestor are summed in this stub, unlike Android, which
        /// also applies scroll offsets and translations.
        /// </summary>
        public void GetLocationInWindow(int[] outLocation)
        {
            int x = 0, y = 0;
            View view = this;
            while (view != null)
            {
                x += view.Left;
                y += view.Top;
                view = view.Parent as View;
            }

            outLocation[0] = x;
            outLocation[1] = y;
        }

        public void GetLocationOnScreen(int[] outLocation)
        {
            GetLocationInWindow(outLocation);
            outLocation[1] += (int)(Device.StatusBarHeightDp * Resources.DisplayMetrics.Density);
        }

        #endregion

        #region Drawing

        /// <summary>
        /// This stub does nothing here, unlike Android, which marks the view dirty and schedules a
        /// redraw; every setter that calls it therefore has no visible effect beyond its stored
        /// value.
        /// </summary>
        public virtual void Invalidate()
        {
        }

        public void PostInvalidate() => Post(Invalidate);

        /// <summary>Draws the view's own content (OnDraw) and its children; views have nothing to draw here.</summary>
        public virtual void Draw(Canvas canvas)
        {
            OnDraw(canvas);
            DispatchDraw(canvas);
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        protected virtual void DispatchDraw(Canvas canvas)
        {
        }

        public virtual void RefreshDrawableState() => Parent?.ChildDrawableStateChanged(this);

        #endregion

        #region Window

        public IBinder WindowToken => RootView._windowToken;

        public bool IsAttachedToWindow => WindowToken != null;

        public ViewTreeObserver ViewTreeObserver
        {
            get
            {
                var root = RootView;
                return root._observer ?? (root._observer = new ViewTreeObserver());
            }
        }

        internal void AttachToWindow(IBinder token)
        {
            _windowToken = token;
            DispatchAttachedToWindow();
            LayoutAsRoot();
        }

        internal void DetachFromWindow()
        {
            if (_windowToken == null)
            {
                return;
            }

            DispatchDetachedFromWindow();
            _windowToken = null;
        }

        internal virtual void DispatchAttachedToWindow() => OnAttachedToWindow();

        internal virtual void DispatchDetachedFromWindow()
        {
            if (IsFocused)
            {
                ClearFocus();
            }

            OnDetachedFromWindow();
        }

        protected virtual void OnAttachedToWindow()
        {
        }

        protected virtual void OnDetachedFromWindow()
        {
        }

        public bool Post(Action action)
        {
            MainLoop.Main.Post(action, this);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            MainLoop.Main.PostDelayed(action, TimeSpan.FromMilliseconds(Math.Max(0, delayMillis)), delayMillis <= MainLoop.BusyHorizon.TotalMilliseconds, this);
            return true;
        }

        public bool RemoveCallbacks(Action action) => MainLoop.Main.RemoveCallbacks(action, this);

        public View FindViewById(int id) => FindViewTraversal(id);

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        #endregion

        #region Focus

        public bool IsFocused => sFocused == this;

        public virtual bool HasFocus => IsFocused;

        public bool RequestFocus() => RequestFocus(FocusSearchDirection.Down, null);

        public virtual bool RequestFocus(FocusSearchDirection direction, Rect previouslyFocusedRect)
        {
            // Focusable alone is enough in this stub even though IsInTouchMode is always true,
            // unlike Android, which in touch mode refuses focus unless FocusableInTouchMode is
            // set.
            if (!(Focusable || FocusableInTouchMode) || _visibility != ViewStates.Visible || !_enabled)
            {
                return false;
            }

            if (sFocused == this)
            {
                return true;
            }

            var previous = sFocused;
            sFocused = this;
            previous?.ChangeFocus(false, direction);
            ChangeFocus(true, direction);
            return true;
        }

        public virtual void ClearFocus()
        {
            if (sFocused != this)
            {
                return;
            }

            sFocused = null;
            ChangeFocus(false, FocusSearchDirection.Forward);
        }

        void ChangeFocus(bool gainFocus, FocusSearchDirection direction)
        {
            OnFocusChanged(gainFocus, direction, null);
            _focusListener?.OnFocusChange(this, gainFocus);
            FocusChange?.Invoke(this, new FocusChangeEventArgs(gainFocus));
        }

        protected virtual void OnFocusChanged(bool gainFocus, FocusSearchDirection direction, Rect previouslyFocusedRect)
        {
        }

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public void SetOnFocusChangeListener(IOnFocusChangeListener l) => _focusListener = l;

        #endregion

        #region Click, touch and drag

        /// <summary>Adding a handler makes the view clickable, as on Android.</summary>
        public event EventHandler Click
        {
            add
            {
                _click += value;
                Clickable = true;
            }
            remove => _click -= value;
        }

        public event EventHandler<LongClickEventArgs> LongClick;

        public event EventHandler<TouchEventArgs> Touch;

        public event EventHandler<DragEventArgs> Drag;

        public void SetOnClickListener(IOnClickListener l)
        {
            _clickListener = l;
            if (l != null)
            {
                Clickable = true;
            }
        }

        public void SetOnLongClickListener(IOnLongClickListener l)
        {
            _longClickListener = l;
            if (l != null)
            {
                LongClickable = true;
            }
        }

        public void SetOnTouchListener(IOnTouchListener l) => _touchListener = l;

        public void SetOnDragListener(IOnDragListener l) => _dragListener = l;

        public bool HasOnClickListeners => _clickListener != null || _click != null;

        /// <summary>Runs the click listener and Click handlers; true when there was one.</summary>
        public virtual bool PerformClick()
        {
            bool result = false;
            if (_clickListener != null)
            {
                _clickListener.OnClick(this);
                result = true;
            }

            if (_click != null)
            {
                _click(this, EventArgs.Empty);
                result = true;
            }

            return result;
        }

        public virtual bool PerformLongClick()
        {
            bool handled = false;
            if (_longClickListener != null)
            {
                handled = _longClickListener.OnLongClick(this);
            }

            if (!handled && LongClick != null)
            {
                var args = new LongClickEventArgs(true);
                LongClick(this, args);
                handled = args.Handled;
            }

            return handled;
        }

        /// <summary>
        /// Delivers a touch: the touch listener first, then Touch handlers (handled unless they say
        /// otherwise), then OnTouchEvent.
        /// </summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (_enabled && _touchListener != null && _touchListener.OnTouch(this, e))
            {
                return true;
            }

            if (_enabled && Touch != null)
            {
                var args = new TouchEventArgs(true, e);
                Touch(this, args);
                if (args.Handled)
                {
                    return true;
                }
            }

            return OnTouchEvent(e);
        }

        /// <summary>A clickable view takes the touch: Down presses it (and focuses it if it takes focus in touch mode), Up clicks it.</summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            bool clickable = Clickable || LongClickable;
            if (!_enabled)
            {
                return clickable;
            }

            if (!clickable)
            {
                return false;
            }

            switch (e.Action & MotionEventActions.Mask)
            {
                case MotionEventActions.Down:
                    _pressed = true;
                    if (FocusableInTouchMode && !IsFocused)
                    {
                        RequestFocus();
                    }

                    break;
                case MotionEventActions.Up:
                    if (_pressed)
                    {
                        _pressed = false;
                        if (Clickable)
                        {
                            PerformClick();
                        }
                    }

                    break;
                case MotionEventActions.Cancel:
                    _pressed = false;
                    break;
            }

            return true;
        }

        public virtual bool DispatchDragEvent(DragEvent e)
        {
            if (_enabled && _dragListener != null && _dragListener.OnDrag(this, e))
            {
                return true;
            }

            if (_enabled && Drag != null)
            {
                var args = new DragEventArgs(true, e);
                Drag(this, args);
                if (args.Handled)
                {
                    return true;
                }
            }

            return OnDragEvent(e);
        }

        public virtual bool OnDragEvent(DragEvent e) => false;

        #endregion

        public override string ToString() => GetType().Name + (Id != -1 ? "#" + Id : string.Empty) + "{" + Left + "," + Top + "-" + Right + "," + Bottom + "}";

        public static class MeasureSpec
        {
            const int ModeMask = unchecked((int)0xC0000000);

            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & ~ModeMask) | ((int)mode & ModeMask);

            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & ModeMask);

            public static int GetSize(int measureSpec) => measureSpec & ~ModeMask;
        }

        public interface IOnClickListener : IJavaObject, Java.Interop.IJavaPeerable
        {
            void OnClick(View v);
        }

        public interface IOnLongClickListener : IJavaObject, Java.Interop.IJavaPeerable
        {
            bool OnLongClick(View v);
        }

        public interface IOnTouchListener : IJavaObject, Java.Interop.IJavaPeerable
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public interface IOnDragListener : IJavaObject, Java.Interop.IJavaPeerable
        {
            bool OnDrag(View v, DragEvent e);
        }

        public interface IOnFocusChangeListener : IJavaObject, Java.Interop.IJavaPeerable
        {
            void OnFocusChange(View v, bool hasFocus);
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public class DragEventArgs : EventArgs
        {
            public DragEventArgs(bool handled, DragEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }
            public DragEvent Event { get; }
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus)
            {
                HasFocus = hasFocus;
            }

            public bool HasFocus { get; }
        }

        public class LayoutChangeEventArgs : EventArgs
        {
            public LayoutChangeEventArgs(int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
            {
                Left = left;
                Top = top;
                Right = right;
                Bottom = bottom;
                OldLeft = oldLeft;
                OldTop = oldTop;
                OldRight = oldRight;
                OldBottom = oldBottom;
            }

            public int Left { get; }
            public int Top { get; }
            public int Right { get; }
            public int Bottom { get; }
            public int OldLeft { get; }
            public int OldTop { get; }
            public int OldRight { get; }
            public int OldBottom { get; }
        }
    }
}
