// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// A native dialog on the device's screen (AlertDialog, the Acr dialogs, the colour picker): title,
// message, buttons, an optional text input, and a way to answer it. The device stand-in shows the open
// ones (Device.Dialogs) and answers them from the user's typed line; the answer runs on the main loop.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.StandIn
{
    public class DeviceDialog
    {
        readonly Action<int, string> _onAnswer;
        readonly Action _onDismiss;
        int _closed;

        /// <param name="kind">What shows it, e.g. "alert", "action-sheet", "prompt", "confirm", "color", "toast", "loading".</param>
        /// <param name="buttons">Labels to choose from, in the order shown.</param>
        /// <param name="onAnswer">Run on the main loop with the chosen button's index and the input text.</param>
        /// <param name="onDismiss">Run on the main loop when the dialog is dismissed without a choice (back / cancel).</param>
        public DeviceDialog(string kind, string title, string message, IEnumerable<string> buttons,
            Action<int, string> onAnswer, Action onDismiss = null)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Buttons = (buttons ?? Enumerable.Empty<string>()).ToList().AsReadOnly();
            _onAnswer = onAnswer;
            _onDismiss = onDismiss;
        }

        public string Kind { get; }
        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> Buttons { get; }

        /// <summary>Whether the dialog has a text input; InputText holds its current text.</summary>
        public bool HasInput { get; set; }
        public string InputText { get; set; }
        public string InputHint { get; set; }
        /// <summary>Whether back / cancel may dismiss it without a choice.</summary>
        public bool Cancelable { get; set; } = true;
        /// <summary>Whatever showed the dialog (an AlertDialog, a config object...).</summary>
        public object Source { get; set; }

        public bool IsOpen => _closed == 0 && Device.Dialogs.Contains(this);

        /// <summary>Raised (on the answering thread) once the dialog is closed in any way.</summary>
        public event EventHandler Closed;

        /// <summary>Chooses a button by index; with inputText the text input is set first.</summary>
        public void Answer(int buttonIndex, string inputText = null)
        {
            if (buttonIndex < 0 || buttonIndex >= Buttons.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(buttonIndex), "The dialog has " + Buttons.Count + " buttons.");
            }

            if (!TryClose())
            {
                return;
            }

            if (inputText != null)
            {
                InputText = inputText;
            }

            var text = InputText;
            if (_onAnswer != null)
            {
                MainLoop.Main.Post(() => _onAnswer(buttonIndex, text));
            }
        }

        /// <summary>Chooses a button by its label (case-insensitive).</summary>
        public void Answer(string buttonLabel, string inputText = null)
        {
            var index = Buttons.ToList().FindIndex(b => string.Equals(b, buttonLabel, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
            {
                throw new ArgumentException("No button \"" + buttonLabel + "\".", nameof(buttonLabel));
            }

            Answer(index, inputText);
        }

        /// <summary>Dismisses without a choice, as back or a tap outside would.</summary>
        public void Dismiss()
        {
            if (!TryClose())
            {
                return;
            }

            if (_onDismiss != null)
            {
                MainLoop.Main.Post(_onDismiss);
            }
        }

        /// <summary>Takes the dialog off the screen without running any callback (the app closed it).</summary>
        public void Close() => TryClose();

        bool TryClose()
        {
            if (System.Threading.Interlocked.Exchange(ref _closed, 1) != 0)
            {
                return false;
            }

            Device.RemoveDialog(this);
            Closed?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public override string ToString()
        {
            var text = Kind + ": " + Title;
            if (!string.IsNullOrEmpty(Message))
            {
                text += " - " + Message;
            }

            if (HasInput)
            {
                text += " [input: " + InputText + "]";
            }

            if (Buttons.Count > 0)
            {
                text += " (" + string.Join(" | ", Buttons) + ")";
            }

            return text;
        }
    }
}
