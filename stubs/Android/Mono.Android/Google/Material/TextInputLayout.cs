// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// A vertical layout around an EditText; its hint is the EditText's when it has none of its own.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Google.Android.Material.TextField
{
    public class TextInputLayout : LinearLayout
    {
        public TextInputLayout(Context context) : base(context)
        {
            Orientation = Orientation.Vertical;
        }

        public TextInputLayout(Context context, IAttributeSet attrs) : this(context)
        {
        }

        protected TextInputLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public EditText EditText { get; private set; }

        string _hint;

        public string Hint
        {
            get => _hint ?? EditText?.Hint;
            set => _hint = value;
        }

        public string Error { get; set; }

        public bool ErrorEnabled { get; set; }

        public override void OnViewAdded(View child)
        {
            base.OnViewAdded(child);
            if (EditText == null && child is EditText editText)
            {
                EditText = editText;
            }
        }
    }
}
