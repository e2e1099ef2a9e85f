/*
 * Code-behind for the value-details documents list. A tapped row whose item implements
 * IValuesDetailsDocumentsList is opened through the view model's OpenDocumentCommand.
 */
using System;

using Acr.UserDialogs;

using MvvmCross.Forms.Presenters;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;

using ValriVio.Core;
using ValriVio.Core.ViewModels.ValuesDetails.Documents;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Diagnostics;
using Xamarin.Forms.Xaml.Diagnostics;

namespace ValriVio.UI.Pages.ValueDetail.Documents
{
	[MvxContentPagePresentation(WrapInNavigationPage = false)]
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ValuesDetailsDocumentsList : MvxContentView<ValuesDetailsDocumentsListViewModel>
	{
		public ValuesDetailsDocumentsList()
		{
			InitializeComponent();
		}
		/// <summary>
		/// Expects sender to be the tapped Grid. Any exception, including a failed cast, is caught
		/// and discarded, so nothing escapes this async void handler.
		/// </summary>
		public async void CellItemView_Tapped(object sender, EventArgs args)
		{
            try {
                var item = ((Grid)sender).BindingContext as Core.ViewModels.Common.CellItemViewModel;

                // Items that are not IValuesDetailsDocumentsList, including a null or
                // non-CellItemViewModel binding context, are ignored.
                if (item is IValuesDetailsDocumentsList dctr)
                {
                    this.RemoveLastTappingResult();

                    await ViewModel.OpenDocumentCommand.Execute(dctr);
                }
            }
            catch(Exception)
            { 
            }
        }
	}
}
