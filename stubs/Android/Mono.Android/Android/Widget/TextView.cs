// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// Text views keep their text and its looks; setting the text raises BeforeTextChanged, TextChanged and
// AfterTextChanged as on Android. OnEditorAction is the IME action key (what the device stand-in's
// "enter" sends to a focused entry).
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.StandIn;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public class TextView : View
    {
        string _text = string.Empty;
        readonly Drawable[] _compound = new Drawable[4];
        ColorStateList _textColors = ColorStateList.ValueOf(new Color(unchecked((int)0xde000000)));
        IOnEditorActionListener _editorActionListener;

        public TextView(Context context) : base(context)
        {
            TextSize = TypedValue.ApplyDimension(ComplexUnitType.Sp, 14, Resources.DisplayMetrics);
        }

        /// <summary>
        /// The attribute set is ignored here, unlike Android, which reads text, hint, colours and
        /// the like from the layout attributes.
        /// </summary>
        public TextView(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
        {
        }

        protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual string Text
        {
            get => _text;
            set => SetText(value);
        }

        public Java.Lang.ICharSequence TextFormatted
        {
            get => new Java.Lang.String(_text);
            set => SetText(value?.ToString());
        }

        public event EventHandler<TextChangedEventArgs> BeforeTextChanged;

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public void SetText(string text)
        {
            var old = _text;
            var value = text ?? string.Empty;
            BeforeTextChanged?.Invoke(this, new TextChangedEventArgs(old, 0, old.Length, value.Length));
            _text = value;
            OnTextChanged(value, 0, old.Length, value.Length);
            TextChanged?.Invoke(this, new TextChangedEventArgs(value, 0, old.Length, value.Length));
            AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new EditableText(value)));
            RequestLayout();
        }

        public void SetText(int resid) => SetText(Context.GetString(resid));

        protected virtual void OnTextChanged(Java.Lang.ICharSequence text, int start, int lengthBefore, int lengthAfter)
        {
        }

        void OnTextChanged(string text, int start, int lengthBefore, int lengthAfter) =>
            OnTextChanged(new Java.Lang.String(text), start, lengthBefore, lengthAfter);

        public int Length() => _text.Length;

        public string Hint { get; set; }

        public void SetHint(int resid) => Hint = Context.GetString(resid);

        public GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Start;

        public Typeface Typeface { get; set; }

        public void SetTypeface(Typeface tf) => Typeface = tf;

        public ImeAction ImeOptions { get; set; }

        public InputTypes InputType { get; set; } = InputTypes.ClassText;

        /// <summary>The text size in pixels.</summary>
        public float TextSize { get; set; }

        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = TypedValue.ApplyDimension(unit, size, Resources.DisplayMetrics);

        public ColorStateList TextColors => _textColors;

        public int CurrentTextColor => _textColors.DefaultColor;

        public void SetTextColor(Color color) => _textColors = ColorStateList.ValueOf(color);

        public void SetTextColor(ColorStateList colors) => _textColors = colors ?? throw new ArgumentNullException(nameof(colors));

        public ColorStateList HintTextColors { get; private set; }

        public void SetHintTextColor(Color color) => HintTextColors = ColorStateList.ValueOf(color);

        public void SetHintTextColor(ColorStateList colors) => HintTextColors = colors;

        public bool TextIsSelectable { get; private set; }

        /// <summary>Selectable text takes focus and long presses, as on Android.</summary>
        public void SetTextIsSelectable(bool selectable)
        {
            TextIsSelectable = selectable;
            Focusable = selectable;
            FocusableInTouchMode = selectable;
            LongClickable = selectable;
        }

        public int MaxLines { get; private set; } = int.MaxValue;

        public void SetMaxLines(int maxLines) => MaxLines = maxLines;

        /// <summary>
        /// Only MaxLines is set; Android's setLines makes the view exactly that many lines tall by
        /// setting the minimum as well.
        /// </summary>
        public void SetLines(int lines) => MaxLines = lines;

        public void SetSingleLine(bool singleLine) => MaxLines = singleLine ? 1 : int.MaxValue;

        public void SetSingleLine() => SetSingleLine(true);

        /// <summary>
        /// Counts only newline-separated lines, capped at MaxLines, with no wrapping; Android
        /// counts the lines of the laid-out text, wrapped lines included.
        /// </summary>
        public int LineCount => Math.Min(MaxLines, Math.Max(1, _text.Split('\n').Length));

        #region Compound drawables

        Drawable Load(int id) => id == 0 ? null : Resources.GetDrawable(id, Context?.Theme);

        static Drawable WithIntrinsicBounds(Drawable drawable)
        {
            drawable?.SetBounds(0, 0, drawable.IntrinsicWidth, drawable.IntrinsicHeight);
            return drawable;
        }

        public void SetCompoundDrawables(Drawable left, Drawable top, Drawable right, Drawable bottom)
        {
            _compound[0] = left;
            _compound[1] = top;
            _compound[2] = right;
            _compound[3] = bottom;
            RequestLayout();
        }

        public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom) =>
            SetCompoundDrawables(WithIntrinsicBounds(left), WithIntrinsicBounds(top), WithIntrinsicBounds(right), WithIntrinsicBounds(bottom));

        public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom) =>
            SetCompoundDrawablesWithIntrinsicBounds(Load(left), Load(top), Load(right), Load(bottom));

        /// <summary>
        /// Start and end are always stored as left and right; Android swaps them in a right-to-left
        /// layout.
        /// </summary>
        public void SetCompoundDrawablesRelativeWithIntrinsicBounds(Drawable start, Drawable top, Drawable end, Drawable bottom) =>
            SetCompoundDrawablesWithIntrinsicBounds(start, top, end, bottom);

        public void SetCompoundDrawablesRelativeWithIntrinsicBounds(int start, int top, int end, int bottom) =>
            SetCompoundDrawablesWithIntrinsicBounds(start, top, end, bottom);

        /// <summary>Left, top, right, bottom.</summary>
        public Drawable[] GetCompoundDrawables() => (Drawable[])_compound.Clone();

        /// <summary>Start, top, end, bottom.</summary>
        public Drawable[] GetCompoundDrawablesRelative() => (Drawable[])_compound.Clone();

        #endregion

        #region Editor action

        public event EventHandler<EditorActionEventArgs> EditorAction;

        public void SetOnEditorActionListener(IOnEditorActionListener l) => _editorActionListener = l;

        /// <summary>
        /// The IME's action key: the listener and EditorAction handlers may take it; otherwise Done, Go
        /// and Send close the keyboard and Next moves focus on.
        /// </summary>
        public virtual void OnEditorAction(ImeAction actionCode)
        {
            if (_editorActionListener != null && _editorActionListener.OnEditorAction(this, actionCode, null))
            {
                return;
            }

            if (EditorAction != null)
            {
                var args = new EditorActionEventArgs(true, actionCode, null);
                EditorAction(this, args);
                if (args.Handled)
                {
                    return;
                }
            }

            // Go and Send also close the keyboard here; Android's TextView closes it by default
            // only for Done.
            if (actionCode == ImeAction.Done || actionCode == ImeAction.Go || actionCode == ImeAction.Send)
            {
                Device.IsSoftKeyboardShown = false;
            }
        }

        public interface IOnEditorActionListener : IJavaObject, Java.Interop.IJavaPeerable
        {
            bool OnEditorAction(TextView v, ImeAction actionId, KeyEvent e);
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e)
            {
                Handled = handled;
                ActionId = actionId;
                Event = e;
            }

            public bool Handled { get; set; }
            public ImeAction ActionId { get; }
            public KeyEvent Event { get; }
        }

        #endregion

        /// <summary>A rough text measure: about half an em per character, 1.2 lines' height per line.</summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var longest = 0;
            foreach (var line in (string.IsNullOrEmpty(_text) ? Hint ?? string.Empty : _text).Split('\n'))
            {
                longest = Math.Max(longest, line.Length);
            }

            var compoundWidth = (_compound[0]?.IntrinsicWidth ?? 0) + (_compound[2]?.IntrinsicWidth ?? 0);
            var width = (int)Math.Ceiling(longest * TextSize * 0.55f) + PaddingLeft + PaddingRight + Math.Max(0, compoundWidth);
            var height = (int)Math.Ceiling(LineCount * TextSize * 1.2f) + PaddingTop + PaddingBottom;
            SetMeasuredDimension(ResolveSize(Math.Max(width, SuggestedMinimumWidth), widthMeasureSpec),
                ResolveSize(Math.Max(height, SuggestedMinimumHeight), heightMeasureSpec));
        }

        public override string ToString() => base.ToString() + " \"" + _text + "\"";
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            Focusable = true;
            FocusableInTouchMode = true;
            Clickable = true;
            LongClickable = true;
        }

        public EditText(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
        {
        }

        protected EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public int SelectionStart { get; private set; }

        public int SelectionEnd { get; private set; }

        public void SetSelection(int index) => SetSelection(index, index);

        public void SetSelection(int start, int stop)
        {
            if (start < 0 || stop < 0 || start > Text.Length || stop > Text.Length)
            {
                throw new Java.Lang.IndexOutOfBoundsException("setSpan (" + start + " ... " + stop + ") ends beyond length " + Text.Length);
            }

            SelectionStart = start;
            SelectionEnd = stop;
        }

        public void SelectAll() => SetSelection(0, Text.Length);

        protected override void OnTextChanged(Java.Lang.ICharSequence text, int start, int lengthBefore, int lengthAfter)
        {
            // Any text change puts the cursor at the end; on Android, setText leaves an EditText's
            // cursor at the start.
            SelectionStart = SelectionEnd = text.Length();
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
            Clickable = true;
            Focusable = true;
            Gravity = GravityFlags.Center;
        }

        public Button(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
        {
        }

        protected Button(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public class CompoundButton : Button
    {
        bool _checked;

        public CompoundButton(Context context) : base(context)
        {
        }

        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected CompoundButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value)
                {
                    return;
                }

                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public virtual void Toggle() => Checked = !Checked;

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        /// <summary>A click toggles the button, then the click listeners run.</summary>
        public override bool PerformClick()
        {
            Toggle();
            base.PerformClick();
            // Always true; Android's CompoundButton returns whether a click listener ran.
            return true;
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }

        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected CheckBox(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}

namespace Java.Lang
{
    public class IndexOutOfBoundsException : Throwable
    {
        public IndexOutOfBoundsException()
        {
        }

        public IndexOutOfBoundsException(string message) : base(message)
        {
        }
    }
}
