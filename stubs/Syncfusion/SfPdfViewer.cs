// Stand-in for Syncfusion's SfPdfViewer for Xamarin.Forms, written from the app's calls (InputFileStream
// bound to the view model's stream, MaximumZoomPercentage from XAML, SaveDocument(), and the
// DocumentSaveInitiated event of the viewer's own save button).
using System;
using System.IO;
using Xamarin.Forms;

namespace Syncfusion.SfPdfViewer.XForms
{
    /// <summary>
    /// Shows the PDF document read from InputFileStream. The document's bytes are read when the stream
    /// is set; setting null unloads the document. This viewer does not edit, so the document saved is
    /// the one loaded.
    /// </summary>
    public class SfPdfViewer : View
    {
        public static readonly BindableProperty InputFileStreamProperty =
            BindableProperty.Create(nameof(InputFileStream), typeof(Stream), typeof(SfPdfViewer),
                propertyChanged: (bindable, oldValue, newValue) => ((SfPdfViewer)bindable).LoadDocument((Stream)newValue));

        public static readonly BindableProperty MaximumZoomPercentageProperty =
            BindableProperty.Create(nameof(MaximumZoomPercentage), typeof(int), typeof(SfPdfViewer), 400);

        private byte[] _document;

        /// <summary>Raised by the viewer's own save button, with the saved document.</summary>
        public event EventHandler<DocumentSaveInitiatedEventArgs> DocumentSaveInitiated;

        public Stream InputFileStream
        {
            get => (Stream)GetValue(InputFileStreamProperty);
            set => SetValue(InputFileStreamProperty, value);
        }

        public int MaximumZoomPercentage
        {
            get => (int)GetValue(MaximumZoomPercentageProperty);
            set => SetValue(MaximumZoomPercentageProperty, value);
        }

        /// <summary>Whether a document is loaded.</summary>
        public bool IsDocumentLoaded => _document != null;

        /// <summary>The loaded document's size in bytes, or 0.</summary>
        public long DocumentLength => _document?.LongLength ?? 0;

        /// <summary>A new stream, at position 0, holding the document as it is now; null when none is loaded.</summary>
        public Stream SaveDocument()
        {
            if (_document == null)
                return null;
            return new MemoryStream((byte[])_document.Clone(), writable: false);
        }

        /// <summary>
        /// Host hook: the user presses the viewer's own save button. The document is saved and
        /// DocumentSaveInitiated raised with it; returns false when no document is loaded.
        /// </summary>
        public bool PressSaveButton()
        {
            var saveStream = SaveDocument();
            if (saveStream == null)
                return false;
            DocumentSaveInitiated?.Invoke(this, new DocumentSaveInitiatedEventArgs(saveStream));
            return true;
        }

        private void LoadDocument(Stream stream)
        {
            if (stream == null)
            {
                _document = null;
                return;
            }

            if (stream.CanSeek)
                stream.Position = 0;
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                _document = copy.ToArray();
            }
        }
    }
}
