// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// Gesture detection from touches as Android does it: down, show press, single tap up, confirmed single
// tap (after the double-tap timeout, on the main loop), double tap, long press, scroll and fling.
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.Views
{
    public class GestureDetector : Java.Lang.Object
    {
        const int TapTimeout = 100;
        const int LongPressTimeout = 500;
        const int DoubleTapTimeout = 300;
        const int DoubleTapMinTime = 40;

        readonly IOnGestureListener _listener;
        readonly Handler _handler;
        readonly float _touchSlop;
        readonly float _doubleTapSlop;
        readonly float _minimumFlingVelocity;
        IOnDoubleTapListener _doubleTapListener;

        MotionEvent _currentDown;
        MotionEvent _previousUp;
        bool _stillDown;
        bool _deferConfirmSingleTap;
        bool _inLongPress;
        bool _alwaysInTapRegion;
        bool _alwaysInBiggerTapRegion;
        bool _isDoubleTapping;
        float _lastFocusX;
        float _lastFocusY;
        Action _pendingTap;
        Action _pendingLongPress;
        Action _pendingShowPress;

        public GestureDetector(Context context, IOnGestureListener listener) : this(context, listener, null)
        {
        }

        public GestureDetector(Context context, IOnGestureListener listener, Handler handler)
        {
            _listener = listener ?? throw new ArgumentNullException(nameof(listener));
            // Without a handler, this stub posts to the main looper. Android's GestureDetector
            // instead uses the looper of the thread that constructs it.
            _handler = handler ?? new Handler(Looper.MainLooper);
            _doubleTapListener = listener as IOnDoubleTapListener;
            // A null context here still scales the slops and fling velocity by the device density.
            // Android's GestureDetector with a null context uses the unscaled ViewConfiguration
            // defaults. With a density of 2, for example, the touch slop is 16 here but 8 on
            // Android.
            var density = context?.Resources.DisplayMetrics.Density ?? Android.StandIn.Device.Density;
            _touchSlop = 8 * density;
            _doubleTapSlop = 100 * density;
            _minimumFlingVelocity = 50 * density;
        }

        [Obsolete]
        public GestureDetector(IOnGestureListener listener) : this(null, listener, null)
        {
        }

        public bool IsLongpressEnabled { get; set; } = true;

        public void SetOnDoubleTapListener(IOnDoubleTapListener onDoubleTapListener) => _doubleTapListener = onDoubleTapListener;

        void Cancel(ref Action pending)
        {
            if (pending != null)
            {
                _handler.RemoveCallbacks(pending);
                pending = null;
            }
        }

        public bool OnTouchEvent(MotionEvent ev)
        {
            bool handled = false;
            // Only Down, Move, Up and Cancel are handled. Pointer down and pointer up fall through
            // and return false, where Android uses them to move the focus point and reset velocity
            // for multi-touch.
            switch (ev.Action & MotionEventActions.Mask)
            {
                case MotionEventActions.Down:
                    if (_doubleTapListener != null)
                    {
                        bool hadTapMessage = _pendingTap != null;
                        Cancel(ref _pendingTap);
                        if (_currentDown != null && _previousUp != null && hadTapMessage && IsConsideredDoubleTap(_currentDown, _previousUp, ev))
                        {
                            _isDoubleTapping = true;
                            handled |= _doubleTapListener.OnDoubleTap(_currentDown);
                            handled |= _doubleTapListener.OnDoubleTapEvent(ev);
                        }
                        else
                        {
                            var listener = _doubleTapListener;
                            Action tap = null;
                            tap = () =>
                            {
                                if (_pendingTap != tap)
                                {
                                    return;
                                }

                                _pendingTap = null;
                                if (!_stillDown)
                                {
                                    listener.OnSingleTapConfirmed(_currentDown);
                                }
                                else
                                {
                                    _deferConfirmSingleTap = true;
                                }
                            };
                            _pendingTap = tap;
                            _handler.PostDelayed(tap, DoubleTapTimeout);
                        }
                    }

                    _lastFocusX = ev.GetX();
                    _lastFocusY = ev.GetY();
                    _currentDown = MotionEvent.Obtain(ev);
                    _alwaysInTapRegion = true;
                    _alwaysInBiggerTapRegion = true;
                    _stillDown = true;
                    _inLongPress = false;
                    _deferConfirmSingleTap = false;

                    Cancel(ref _pendingLongPress);
                    if (IsLongpressEnabled)
                    {
                        var down = _currentDown;
                        _pendingLongPress = () =>
                        {
                            _pendingLongPress = null;
                            Cancel(ref _pendingTap);
                            _deferConfirmSingleTap = false;
                            _inLongPress = true;
                            _listener.OnLongPress(down);
                        };
                        _handler.PostDelayed(_pendingLongPress, LongPressTimeout);
                    }

                    Cancel(ref _pendingShowPress);
                    var pressed = _currentDown;
                    _pendingShowPress = () =>
                    {
                        _pendingShowPress = null;
                        _listener.OnShowPress(pressed);
                    };
                    _handler.PostDelayed(_pendingShowPress, TapTimeout);
                    handled |= _listener.OnDown(ev);
                    break;

                case MotionEventActions.Move:
                    if (_inLongPress || _currentDown == null)
                    {
                        break;
                    }

                    float scrollX = _lastFocusX - ev.GetX();
                    float scrollY = _lastFocusY - ev.GetY();
                    if (_isDoubleTapping)
                    {
                        handled |= _doubleTapListener.OnDoubleTapEvent(ev);
                    }
                    else if (_alwaysInTapRegion)
                    {
                        float dx = ev.GetX() - _currentDown.GetX();
                        float dy = ev.GetY() - _currentDown.GetY();
                        float distance = dx * dx + dy * dy;
                        if (distance > _touchSlop * _touchSlop)
                        {
                            handled = _listener.OnScroll(_currentDown, ev, scrollX, scrollY);
                            _lastFocusX = ev.GetX();
                            _lastFocusY = ev.GetY();
                            _alwaysInTapRegion = false;
                            Cancel(ref _pendingTap);
                            Cancel(ref _pendingShowPress);
                            Cancel(ref _pendingLongPress);
                        }

                        if (distance > _doubleTapSlop * _doubleTapSlop)
                        {
                            _alwaysInBiggerTapRegion = false;
                        }
                    }
                    else if (Math.Abs(scrollX) >= 1 || Math.Abs(scrollY) >= 1)
                    {
                        handled = _listener.OnScroll(_currentDown, ev, scrollX, scrollY);
                        _lastFocusX = ev.GetX();
                        _lastFocusY = ev.GetY();
                    }

                    break;

                case MotionEventActions.Up:
                    _stillDown = false;
                    var currentUp = MotionEvent.Obtain(ev);
                    if (_isDoubleTapping)
                    {
                        handled |= _doubleTapListener.OnDoubleTapEvent(ev);
                    }
                    else if (_inLongPress)
                    {
                        Cancel(ref _pendingTap);
                        _inLongPress = false;
                    }
                    else if (_alwaysInTapRegion && _currentDown != null)
                    {
                        handled = _listener.OnSingleTapUp(ev);
                        if (_deferConfirmSingleTap && _doubleTapListener != null)
                        {
                            _doubleTapListener.OnSingleTapConfirmed(ev);
                        }
                    }
                    else if (_currentDown != null)
                    {
                        // The fling velocity is the average over the whole gesture, from the down
                        // event to the up event, in pixels per second. It has no upper clamp. For
                        // example, 300 px in 200 ms gives 1500. Android instead reads the recent
                        // speed from a VelocityTracker and caps it at the maximum fling velocity.
                        float seconds = Math.Max(1, ev.EventTime - _currentDown.EventTime) / 1000f;
                        float velocityX = (ev.GetX() - _currentDown.GetX()) / seconds;
                        float velocityY = (ev.GetY() - _currentDown.GetY()) / seconds;
                        if (Math.Abs(velocityY) > _minimumFlingVelocity || Math.Abs(velocityX) > _minimumFlingVelocity)
                        {
                            handled = _listener.OnFling(_currentDown, ev, velocityX, velocityY);
                        }
                    }

                    _previousUp = currentUp;
                    _isDoubleTapping = false;
                    _deferConfirmSingleTap = false;
                    Cancel(ref _pendingShowPress);
                    Cancel(ref _pendingLongPress);
                    break;

                case MotionEventActions.Cancel:
                    Cancel(ref _pendingShowPress);
                    Cancel(ref _pendingLongPress);
                    Cancel(ref _pendingTap);
                    _stillDown = false;
                    _isDoubleTapping = false;
                    _inLongPress = false;
                    _deferConfirmSingleTap = false;
                    break;
            }

            return handled;
        }

        bool IsConsideredDoubleTap(MotionEvent firstDown, MotionEvent firstUp, MotionEvent secondDown)
        {
            if (!_alwaysInBiggerTapRegion)
            {
                return false;
            }

            long deltaTime = secondDown.EventTime - firstUp.EventTime;
            if (deltaTime > DoubleTapTimeout || deltaTime < DoubleTapMinTime)
            {
                return false;
            }

            float dx = firstDown.GetX() - secondDown.GetX();
            float dy = firstDown.GetY() - secondDown.GetY();
            return dx * dx + dy * dy < _doubleTapSlop * _doubleTapSlop;
        }

        public interface IOnGestureListener : IJavaObject, Java.Interop.IJavaPeerable
        {
            bool OnDown(MotionEvent e);
            void OnShowPress(MotionEvent e);
            bool OnSingleTapUp(MotionEvent e);
            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
            void OnLongPress(MotionEvent e);
            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
        }

        public interface IOnDoubleTapListener : IJavaObject, Java.Interop.IJavaPeerable
        {
            bool OnSingleTapConfirmed(MotionEvent e);
            bool OnDoubleTap(MotionEvent e);
            bool OnDoubleTapEvent(MotionEvent e);
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener, IOnDoubleTapListener
        {
            public SimpleOnGestureListener()
            {
            }

            protected SimpleOnGestureListener(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public virtual bool OnDown(MotionEvent e) => false;
            public virtual void OnShowPress(MotionEvent e) { }
            public virtual bool OnSingleTapUp(MotionEvent e) => false;
            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) => false;
            public virtual void OnLongPress(MotionEvent e) { }
            public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;
            public virtual bool OnSingleTapConfirmed(MotionEvent e) => false;
            public virtual bool OnDoubleTap(MotionEvent e) => false;
            public virtual bool OnDoubleTapEvent(MotionEvent e) => false;
        }
    }
}
