// Part of the Android host stand-in (Mono.Android), written from the app's calls.
using System;

namespace Android.Views
{
    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        CenterHorizontal = 0x01,
        Left = 0x03,
        Right = 0x05,
        FillHorizontal = 0x07,
        ClipHorizontal = 0x08,
        CenterVertical = 0x10,
        Top = 0x30,
        Bottom = 0x50,
        FillVertical = 0x70,
        ClipVertical = 0x80,
        Center = 0x11,
        Fill = 0x77,
        RelativeLayoutDirection = 0x00800000,
        Start = 0x00800003,
        End = 0x00800005,
        HorizontalGravityMask = 0x07,
        VerticalGravityMask = 0x70,
        RelativeHorizontalGravityMask = 0x00800007,
    }

    public enum TextAlignment
    {
        Inherit = 0,
        Gravity = 1,
        TextStart = 2,
        TextEnd = 3,
        Center = 4,
        ViewStart = 5,
        ViewEnd = 6,
    }

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public enum FocusSearchDirection
    {
        Backward = 0x01,
        Forward = 0x02,
        Left = 0x11,
        Up = 0x21,
        Right = 0x42,
        Down = 0x82,
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 0x40000000,
        AtMost = unchecked((int)0x80000000),
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        Outside = 4,
        PointerDown = 5,
        PointerUp = 6,
        HoverMove = 7,
        Scroll = 8,
        HoverEnter = 9,
        HoverExit = 10,
        Mask = 0xff,
        PointerIndexMask = 0xff00,
        PointerIndexShift = 8,
    }

    [Flags]
    public enum MetaKeyStates
    {
        None = 0,
        ShiftOn = 0x1,
        AltOn = 0x2,
        SymOn = 0x4,
        CtrlOn = 0x1000,
        MetaOn = 0x10000,
    }

    public enum DragAction
    {
        Started = 1,
        Location = 2,
        Drop = 3,
        Ended = 4,
        Entered = 5,
        Exited = 6,
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
        Multiple = 2,
    }

    /// <summary>
    /// Only these six key codes are defined here. The Android enum has many more, and these six
    /// keep the same numbers as in Android.
    /// </summary>
    public enum Keycode
    {
        Unknown = 0,
        Back = 4,
        Tab = 61,
        Space = 62,
        Enter = 66,
        Del = 67,
    }

    [Flags]
    public enum ImportantForAutofill
    {
        Auto = 0,
        Yes = 1,
        No = 2,
        YesExcludeDescendants = 4,
        NoExcludeDescendants = 8,
    }
}
