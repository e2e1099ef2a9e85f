// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// Input events: touches (MotionEvent), drags from other apps (DragEvent) and keys (KeyEvent).
using System;
using Android.Content;

namespace Android.Views
{
    public sealed class MotionEvent : Java.Lang.Object
    {
        float _x;
        float _y;

        MotionEvent()
        {
        }

        public long DownTime { get; private set; }
        public long EventTime { get; private set; }
        public MotionEventActions Action { get; set; }
        public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;
        public int ActionIndex => 0;
        public MetaKeyStates MetaState { get; private set; }
        /// <summary>
        /// Only one pointer exists here: PointerCount is 1, and ActionIndex and every pointer id
        /// are 0. The indexed GetX and GetY ignore their index, where Android reads the pointer at
        /// that index.
        /// </summary>
        public int PointerCount => 1;

        /// <summary>The position on the screen; GetX/GetY are relative to the view receiving the event.</summary>
        public float RawX { get; private set; }
        public float RawY { get; private set; }
        public float X => _x;
        public float Y => _y;

        public float GetX() => _x;
        public float GetY() => _y;
        public float GetX(int pointerIndex) => _x;
        public float GetY(int pointerIndex) => _y;
        public int GetPointerId(int pointerIndex) => 0;

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, MetaKeyStates metaState) =>
            new MotionEvent
            {
                DownTime = downTime,
                EventTime = eventTime,
                Action = action,
                _x = x,
                _y = y,
                RawX = x,
                RawY = y,
                MetaState = metaState,
            };

        public static MotionEvent Obtain(MotionEvent other) =>
            new MotionEvent
            {
                DownTime = other.DownTime,
                EventTime = other.EventTime,
                Action = other.Action,
                _x = other._x,
                _y = other._y,
                RawX = other.RawX,
                RawY = other.RawY,
                MetaState = other.MetaState,
            };

        public void OffsetLocation(float deltaX, float deltaY)
        {
            _x += deltaX;
            _y += deltaY;
        }

        public void SetLocation(float x, float y)
        {
            _x = x;
            _y = y;
        }

        /// <summary>
        /// Recycle does nothing in this stub, and Obtain always creates a new event. Android
        /// returns the event to a pool, and it must not be used after that.
        /// </summary>
        public void Recycle()
        {
        }

        public override string ToString() => "MotionEvent { action=" + Action + ", x=" + _x + ", y=" + _y + ", rawX=" + RawX + ", rawY=" + RawY + " }";
    }

    public class DragEvent : Java.Lang.Object
    {
        internal DragEvent(DragAction action, float x, float y, ClipData clipData)
        {
            Action = action;
            X = x;
            Y = y;
            ClipData = clipData;
        }

        public DragAction Action { get; }
        public ClipData ClipData { get; }
        public Java.Lang.Object LocalState { get; internal set; }
        public bool Result { get; internal set; }
        public float X { get; internal set; }
        public float Y { get; internal set; }

        public float GetX() => X;
        public float GetY() => Y;

        public override string ToString() => "DragEvent { action=" + Action + ", x=" + X + ", y=" + Y + ", clip=" + ClipData + " }";
    }

    /// <summary>Read access to a drop's content URIs; every URI is readable on this device, so Release has nothing to give back.</summary>
    public sealed class DragAndDropPermissions : Java.Lang.Object, Android.OS.IParcelable
    {
        internal DragAndDropPermissions()
        {
        }

        public void Release()
        {
        }
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }
}
