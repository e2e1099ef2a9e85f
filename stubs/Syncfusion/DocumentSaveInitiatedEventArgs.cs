// Stand-in for Syncfusion's SfPdfViewer for Xamarin.Forms: the arguments of DocumentSaveInitiated,
// written from the app's calls (args.SaveStream).
using System;
using System.IO;

namespace Syncfusion.SfPdfViewer.XForms
{
    public class DocumentSaveInitiatedEventArgs : EventArgs
    {
        public DocumentSaveInitiatedEventArgs(Stream saveStream)
        {
            SaveStream = saveStream;
        }

        /// <summary>The saved document, at position 0.</summary>
        public Stream SaveStream { get; }
    }
}
