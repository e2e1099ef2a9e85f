// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// Dialogs are shown on the device's screen (Device.Dialogs) and answered there. An AlertDialog shows its
// title, message, buttons (or list items) and, when its view holds an EditText, a text input; the
// chosen button's handler runs on the main loop with the dialog as sender, then the dialog closes.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    /// <summary>
    /// Shows a dialog by turning it into a DeviceDialog that is handed to Device.ShowDialog and
    /// kept in _shown until Dismiss closes it; Cancel raises CancelEvent first and then dismisses.
    /// An AlertDialog builds its DeviceDialog from an AlertModel that its builder fills. The model
    /// lists items before the positive, negative and neutral buttons, so each choice's index maps
    /// back to its "which". Theme ids passed to the constructors are ignored here, unlike Android.
    /// </summary>
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        DeviceDialog _shown;
        string _title;

        public Dialog(Context context)
        {
            Context = context;
        }

        public Dialog(Context context, int themeResId) : this(context)
        {
        }

        protected Dialog(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Context Context { get; }

        public bool IsShowing => _shown != null;

        public bool Cancelable { get; private set; } = true;

        public View ContentView { get; private set; }

        internal string DialogTitle => _title;

        public event EventHandler CancelEvent;

        public event EventHandler DismissEvent;

        public event EventHandler ShowEvent;

        public virtual void SetTitle(string title) => _title = title;

        /// <summary>
        /// On an AlertDialog this sets only the base title, not the title the alert shows, because
        /// it bypasses the overridden SetTitle(string); Android's setTitle(int) goes through
        /// setTitle with the loaded text.
        /// </summary>
        public virtual void SetTitle(int titleId) => _title = Context.GetString(titleId);

        public void SetCancelable(bool flag) => Cancelable = flag;

        /// <summary>
        /// Does nothing here; on Android it decides whether a touch outside the dialog cancels it.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel)
        {
        }

        public virtual void SetContentView(View view) => ContentView = view;

        /// <summary>Puts the dialog on the device's screen.</summary>
        public virtual void Show()
        {
            if (_shown != null)
            {
                return;
            }

            _shown = CreateDeviceDialog();
            _shown.Cancelable = Cancelable;
            _shown.Source = this;
            Device.ShowDialog(_shown);
            OnStart();
            ShowEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>What the device shows for this dialog; a plain dialog has only its title and view.</summary>
        internal virtual DeviceDialog CreateDeviceDialog() =>
            new DeviceDialog("dialog", _title, DescribeTexts(ContentView), Array.Empty<string>(), null, () => { if (Cancelable) Cancel(); });

        internal static string DescribeTexts(View view)
        {
            var texts = new List<string>();
            void Walk(View v)
            {
                if (v is EditText)
                {
                    return;
                }

                if (v is TextView textView && !string.IsNullOrEmpty(textView.Text))
                {
                    texts.Add(textView.Text);
                }

                if (v is ViewGroup group)
                {
                    for (int i = 0; i < group.ChildCount; i++)
                    {
                        Walk(group.GetChildAt(i));
                    }
                }
            }

            if (view != null)
            {
                Walk(view);
            }

            return texts.Count == 0 ? null : string.Join(" ", texts);
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnStop()
        {
        }

        /// <summary>
        /// Here hiding dismisses the dialog and raises OnStop and DismissEvent; Android's hide only
        /// makes the window invisible, and the dialog can be shown again.
        /// </summary>
        public void Hide() => Dismiss();

        public virtual void Dismiss()
        {
            var shown = _shown;
            if (shown == null)
            {
                return;
            }

            _shown = null;
            shown.Close();
            OnStop();
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Cancel()
        {
            if (_shown == null)
            {
                return;
            }

            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }
    }

    /// <summary>What an alert dialog builder collects; both AlertDialog kinds show it the same way.</summary>
    internal sealed class AlertModel
    {
        internal sealed class Button
        {
            public int Which;
            public string Label;
            public EventHandler<DialogClickEventArgs> Handler;
        }

        public Context Context;
        public string Title;
        public string Message;
        public View View;
        public bool Cancelable = true;
        public string[] Items;
        public EventHandler<DialogClickEventArgs> ItemsHandler;
        public readonly List<Button> Buttons = new List<Button>();

        public string Text(int resId) => Context.GetString(resId);

        public void SetButton(DialogButtonType which, string label, EventHandler<DialogClickEventArgs> handler)
        {
            Buttons.RemoveAll(b => b.Which == (int)which);
            Buttons.Add(new Button { Which = (int)which, Label = label, Handler = handler });
        }

        /// <summary>
        /// The device dialog: list items first (their index is the "which"), then the positive,
        /// negative and neutral buttons. An EditText in the view is the dialog's text input.
        /// </summary>
        public DeviceDialog Create(Dialog dialog, object sender)
        {
            var choices = new List<(string label, int which, EventHandler<DialogClickEventArgs> handler)>();
            if (Items != null)
            {
                for (int i = 0; i < Items.Length; i++)
                {
                    choices.Add((Items[i], i, ItemsHandler));
                }
            }

            foreach (var which in new[] { DialogButtonType.Positive, DialogButtonType.Negative, DialogButtonType.Neutral })
            {
                var button = Buttons.FirstOrDefault(b => b.Which == (int)which);
                if (button != null)
                {
                    choices.Add((button.Label, button.Which, button.Handler));
                }
            }

            var input = FindEditText(View);
            var message = Message ?? Dialog.DescribeTexts(View);
            var shown = new DeviceDialog("alert", Title, message, choices.Select(c => c.label),
                (index, text) =>
                {
                    if (input != null && text != null)
                    {
                        input.Text = text;
                    }

                    var choice = choices[index];
                    choice.handler?.Invoke(sender, new DialogClickEventArgs(choice.which));
                    dialog.Dismiss();
                },
                () => dialog.Cancel());
            if (input != null)
            {
                shown.HasInput = true;
                shown.InputText = input.Text;
                shown.InputHint = input.Hint;
            }

            return shown;
        }

        static EditText FindEditText(View view)
        {
            if (view is EditText editText)
            {
                return editText;
            }

            if (view is ViewGroup group)
            {
                for (int i = 0; i < group.ChildCount; i++)
                {
                    var found = FindEditText(group.GetChildAt(i));
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }
    }

    public class AlertDialog : Dialog
    {
        readonly AlertModel _model;

        internal AlertDialog(AlertModel model) : base(model.Context)
        {
            _model = model;
            SetCancelable(model.Cancelable);
            SetTitle(model.Title);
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

            /// <summary>
            /// Every dialog made by this builder shares its model, so later builder calls, or
            /// SetMessage and SetView on one dialog, also change the others; Android copies the
            /// builder's settings into each new dialog.
            /// </summary>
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
