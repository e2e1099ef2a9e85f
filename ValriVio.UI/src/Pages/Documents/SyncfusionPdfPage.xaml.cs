/*
 * Shows a PDF viewer on a modal page and passes the saved document stream to the view model's save
 * command. The view model opens the PDF when the page appears and closes it when the page
 * disappears, followed by a forced garbage collection. Saves arrive either through
 * RequestSaveCommand or through the viewer's own save event.
 */
using System;
using System.Windows.Input;
using MvvmCross.Commands;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using ValriVio.Core.ViewModels.Documents;
using Syncfusion.SfPdfViewer.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValriVio.UI.Pages.Documents
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxModalPresentation(WrapInNavigationPage = true)]
    public partial class SyncfusionPdfPage : MvxContentPage<SyncfusionPdfViewModel>
    {
        private ICommand _requestSaveCommand;
        public ICommand RequestSaveCommand
        {
            get
            {
                // The command is created on first access and cached, so repeated reads return the
                // same instance.
                return _requestSaveCommand ?? (_requestSaveCommand = new MvxCommand(() =>
                {
                    ViewModel.SaveCommand.Execute(pdfViewerControl.SaveDocument());
                }));
            }
        }

        public SyncfusionPdfPage()
        {
            InitializeComponent();

            // Saves started inside the viewer reach the view model through this handler instead of
            // RequestSaveCommand.
            pdfViewerControl.DocumentSaveInitiated += HandleDocumentSaveInitiated;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            ViewModel.OpenPdf();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            ViewModel.ClosePdf();

            // This runs after ClosePdf, so memory the closed document held can be reclaimed,
            // including objects that needed finalizers.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        private void HandleDocumentSaveInitiated(object sender, DocumentSaveInitiatedEventArgs args)
        {
            ViewModel.SaveCommand.Execute(args.SaveStream);
        }
    }
}
