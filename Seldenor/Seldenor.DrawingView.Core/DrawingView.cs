using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Seldenor.DrawingView.Core
{
    /// <summary>
    /// A photo loaded from FilePath with the user's drawing on top. The platform renderer draws it,
    /// hands in the JPEG writer through JpegSaveInvoker and reports taps on its save and close
    /// buttons through InvokeSave and InvokeClose, which run SaveCommand and CloseCommand.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class DrawingView : View
    {
        public static readonly BindableProperty TintColorProperty =
            BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(DrawingView), Color.LightGray);

        public static readonly BindableProperty FilePathProperty =
            BindableProperty.Create(nameof(FilePath), typeof(string), typeof(DrawingView), null);

        public static readonly BindableProperty IsBusyProperty =
            BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(DrawingView), false);

        public static readonly BindableProperty SaveCommandProperty =
            BindableProperty.Create(nameof(SaveCommand), typeof(ICommand), typeof(DrawingView), null);

        public static readonly BindableProperty CloseCommandProperty =
            BindableProperty.Create(nameof(CloseCommand), typeof(ICommand), typeof(DrawingView), null);

        private static readonly BindablePropertyKey IsEmptyPropertyKey =
            BindableProperty.CreateReadOnly(nameof(IsEmpty), typeof(bool), typeof(DrawingView), true);

        public static readonly BindableProperty IsEmptyProperty = IsEmptyPropertyKey.BindableProperty;

        /// <summary>
        /// Background colour of the round action buttons.
        /// </summary>
        public Color TintColor
        {
            get => (Color)GetValue(TintColorProperty);
            set => SetValue(TintColorProperty, value);
        }

        /// <summary>
        /// Local path of the photo to draw on. A null or empty path leaves the shown photo as it is.
        /// </summary>
        public string FilePath
        {
            get => (string)GetValue(FilePathProperty);
            set => SetValue(FilePathProperty, value);
        }

        /// <summary>
        /// While true, drawing and every button are disabled.
        /// </summary>
        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        /// <summary>
        /// Run when the user taps the save button.
        /// </summary>
        public ICommand SaveCommand
        {
            get => (ICommand)GetValue(SaveCommandProperty);
            set => SetValue(SaveCommandProperty, value);
        }

        /// <summary>
        /// Run when the user taps the close button.
        /// </summary>
        public ICommand CloseCommand
        {
            get => (ICommand)GetValue(CloseCommandProperty);
            set => SetValue(CloseCommandProperty, value);
        }

        /// <summary>
        /// True while nothing is drawn over the photo; kept up to date by the renderer.
        /// </summary>
        public bool IsEmpty => (bool)GetValue(IsEmptyProperty);

        /// <summary>
        /// Set by the platform renderer once its native views exist, and cleared when it lets go of
        /// this view: writes the photo with the drawing as JPEG into the stream, at a quality from
        /// 0 to 1. Null while no renderer is attached.
        /// </summary>
        public Func<Stream, float, Task> JpegSaveInvoker { get; set; }

        /// <summary>
        /// Called by the renderer when the save button is tapped.
        /// </summary>
        public void InvokeSave()
        {
            Execute(SaveCommand);
        }

        /// <summary>
        /// Called by the renderer when the close button is tapped.
        /// </summary>
        public void InvokeClose()
        {
            Execute(CloseCommand);
        }

        /// <summary>
        /// Called by the renderer when the native surface gains its first drawing or loses its last.
        /// </summary>
        public void SetIsEmpty(bool isEmpty)
        {
            SetValue(IsEmptyPropertyKey, isEmpty);
        }

        private static void Execute(ICommand command)
        {
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }
    }
}
