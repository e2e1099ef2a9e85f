// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// AppCompat: the activity base of the Forms activity, and its AlertDialog (shown on the device's screen
// like the framework one; the button handlers get this AlertDialog as sender).
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.StandIn;
using Android.Views;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        public AppCompatActivity()
        {
        }

        protected AppCompatActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public class AppCompatDialog : Dialog
    {
        public AppCompatDialog(Context context) : base(context)
        {
        }

        public AppCompatDialog(Context context, int theme) : base(context, theme)
        {
        }

        protected AppCompatDialog(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public class AlertDialog : AppCompatDialog
    {
        readonly AlertModel _model;

        internal AlertDialog(AlertModel model) : base(model.Context)
        {
            _model = model;
            SetCancelable(model.Cancelable);
            base.SetTitle(model.Title);
        }

        protected AlertDialog(Context context) : base(context)
        {
            _model = new AlertModel { Context = context };
        }

        public void SetMessage(string message) => _model.Message = message;

        public void SetView(View view) => _model.View = view;

        public override void SetTitle(string title)
        {
            base.SetTitle(title);
            _model.Title = title;
        }

        internal override DeviceDialog CreateDeviceDialog() => _model.Create(this, this);

        public class Builder : Java.Lang.Object
        {
            readonly AlertModel _model;

            public Builder(Context context)
            {
                _model = new AlertModel { Context = context };
            }

            /// <summary>
            /// The theme resource is ignored, unlike Android, where it styles the dialog.
            /// </summary>
            public Builder(Context context, int themeResId) : this(context)
            {
            }

            public Context Context => _model.Context;

            public Builder SetTitle(string title) { _model.Title = title; return this; }
            public Builder SetTitle(int titleId) { _model.Title = _model.Text(titleId); return this; }
            public Builder SetMessage(string message) { _model.Message = message; return this; }
            public Builder SetMessage(int messageId) { _model.Message = _model.Text(messageId); return this; }
            public Builder SetView(View view) { _model.View = view; return this; }
            public Builder SetCancelable(bool cancelable) { _model.Cancelable = cancelable; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { _model.SetButton(DialogButtonType.Positive, text, handler); return this; }
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(_model.Text(textId), handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { _model.SetButton(DialogButtonType.Negative, text, handler); return this; }
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(_model.Text(textId), handler);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { _model.SetButton(DialogButtonType.Neutral, text, handler); return this; }
            public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNeutralButton(_model.Text(textId), handler);
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { _model.Items = items; _model.ItemsHandler = handler; return this; }

            public AlertDialog Create() => new AlertDialog(_model);

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    /// <summary>AndroidX.AppCompat.Widget is only imported by the app (DrawingViewRenderer); this type keeps the namespace.</summary>
    public class AppCompatTextView : Android.Widget.TextView
    {
        public AppCompatTextView(Context context) : base(context)
        {
        }
    }
}

namespace AndroidX.AppCompat.Graphics.Drawable
{
    /// <summary>AndroidX.AppCompat.Graphics.Drawable is only imported by the app (XamarinOnDragListener); this type keeps the namespace.</summary>
    public class DrawerArrowDrawable : Android.Graphics.Drawables.Drawable
    {
        public DrawerArrowDrawable(Context context)
        {
        }

        public float Progress { get; set; }
    }
}
