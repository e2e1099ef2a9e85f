/*
 * Turns the callback-based Android color picker dialog into an awaitable task. PickColorAsync
 * shows the dialog and returns a pending task. The dialog's listener callbacks then complete that
 * task with a Color, or with null when the dialog is dismissed. The single TaskCompletionSource
 * field is the shared state: it is non-null only while a dialog is open, and clearing it lets the
 * next pick start.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Graphics;
using Com.Jaredrummler.Android.Colorpicker;
using Java.Lang;
using Xamarin.Essentials;

namespace Seldenor.DrawingView.Android.ColorPicker
{
    public class ColorPickerImplementation : Java.Lang.Object, IColorPicker, IColorPickerDialogListener
    {
        private readonly Func<Activity>? _currentActivity;
        private TaskCompletionSource<Color?>? _taskCompletionSource;
        /// <summary>
        /// Uses the injected activity provider when one was given and it returns non-null,
        /// otherwise falls back to the Xamarin.Essentials current activity.
        /// </summary>
        private Activity Activity => _currentActivity?.Invoke() ?? Platform.CurrentActivity;

        public ColorPickerImplementation()
        {
        }

        public ColorPickerImplementation(Func<Activity> currentActivity)
        {
            _currentActivity = currentActivity;
        }

        public Task<Color?> PickColorAsync(Color defaultColor)
        {
            // A pending source means a dialog is still open, so a second call is rejected rather
            // than overwriting the first caller's task.
            if (_taskCompletionSource != null)
                throw new NotSupportedException("It's not allowed to open two or more color pickers at the same time");
            _taskCompletionSource = new TaskCompletionSource<Color?>();

            try
            {
                var cp = ColorPickerDialog.NewBuilder().SetColor(defaultColor).Create();
                cp.SetColorPickerDialogListener(this);
                cp.Show(Activity.FragmentManager, nameof(ColorPickerImplementation));
            }
            catch
            {
                // Clearing the field when building or showing the dialog fails keeps every later
                // call from being rejected as a second open picker.
                _taskCompletionSource = null;
                throw;
            }

            return _taskCompletionSource.Task;
        }
        
        public void SetResult(Color color)
        {
            if (_taskCompletionSource != null)
            {
                _taskCompletionSource.TrySetResult(color);
                _taskCompletionSource = null;
            }
        }

        public void SetDismissed()
        {
            if (_taskCompletionSource != null)
            {
                _taskCompletionSource.TrySetResult(null);
                _taskCompletionSource = null;
            }
        }

        /// <summary>
        /// The dialog id is ignored, and the int is wrapped as an Android Color.
        /// </summary>
        public void OnColorSelected(int dialogId, int color)
        {
            SetResult(new Color(color));
        }

        public void OnDialogDismissed(int dialogId)
        {
            SetDismissed();
        }
    }
}
