/*
 * Deletes a document item from the address documents browser after the user confirms. When a
 * delete request arrives with the tapped item, the handler looks for an AddressDocumentMetadata
 * among the view's parent values and asks for confirmation in an alert. Only when the user
 * confirms does it pass the item to the view model's Delete. The dialog work runs on the UI
 * thread, and any exception inside it, including missing metadata, is caught, so the request ends
 * without deleting.
 */
using System;
using Xamarin.Forms;
using ValriVio.UI.Constants;
using ValriVio.UI.Services.DocumentStorageServices;
using ValriVio.Common.Tools;
using ValriVio.UI.Common.Services.DocumentStorageServices;
using Xamarin.Essentials;
using ValriVio.UI.ViewModels.Objects;
using System.Linq;
using static ValriVio.UI.ViewModels.Objects.EntityBrowserViewModel;
using ValriVio.Core.Utils;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;
using ValriVio.UI.ViewModels;
using Xamarin.Essentials.Interfaces;
using Device = Xamarin.Forms.Device;
using FFImageLoading.Forms;
using ValriVio.Core.ViewModels;
using ValriVio.UI.ViewModels.Calendar;
using ValriVio.UI.Services;
using ValriVio.UI.Services.Implementation;
using ValriVio.Core.Models.Entities;
using ValriVio.Core.Models.Base;
using ValriVio.UI.Pages.Addresses;
using ValriVio.UI.ViewModels.Services;
using ValriVio.UI.ViewModels.Objects.Activities;
using ValriVio.Core.Services;
using ValriVio.UI.ViewModels.Properties;
using ValriVio.UI.Services.Interfaces;
using ValriVio.UI.ViewModels.Network;
using ValriVio.UI.Pages.Addresses.Misc;
using ValriVio.UI.ViewModels.Free;
using ValriVio.UI.ViewModels.Common;
using ValriVio.UI.Pages.Services.Destroy;
using ValriVio.UI.ViewModels.ActiveFilters;
using ValriVio.UI.Pages.Addresses.Availability;
using ValriVio.UI.Common.Services;
using ValriVio.UI.Common.Services.Settings;
using ValriVio.UI.Common.Services.Implementation;
using ValriVio.UI.Pages.Addresses.Fields;
using ValriVio.UI.Pages.Addresses.Activities;
using ValriVio.UI.Models.Network;
using ValriVio.UI.Pages.Utilities;
using ValriVio.UI.Pages.Addresses.Overview;
using ValriVio.UI.Converters;
using ValriVio.Core.Models.Configurations.ActiveFilter;
using static ValriVio.UI.Converters.ActiveFilterToValueConverter;
using ValriVio.UI.Extensions;
using Xamarin.Forms.Xaml;
using ValriVio.UI.UITests;
using ValriVio.UI.ViewModels.Addresses;
using ValriVio.Core.Models.StateHolders;
using ValriVio.Core.Services.Factories;
using ValriVio.UI.Pages.Services;
using ValriVio.UI.Pages.Addresses.Payments;
using ValriVio.UI.Pages.Accounting;
using ValriVio.UI.Services.Interaction;
using ValriVio.UI.ViewModels.Providers;
using ValriVio.UI.Pages.Accounting.Debtors;
using ValriVio.UI.ViewModels.Accounting;
using ValriVio.UI.ViewModels.AddressGroups;
using ValriVio.UI.ViewModels.AddressMessages;
using System.ComponentModel.DataAnnotations;
using ValriVio.UI.Pages.Docs;
using Xamarin.Forms.Internals;
using ValriVio.UI.Utils;

namespace ValriVio.UI.Pages.Addresses.Documents
{
    [Preserve(AllMembers = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddressesDocumentsBrowserView : ContentView
	{
        /// <summary>
        /// Handles a delete request for e.DocumentItem; being async void, its caller cannot await
        /// it or see its exceptions.
        /// </summary>
        private async void OnDeleteData(object sender, DocumentTapData e)
        {
            // The parent values are read on the thread that raised the event, before dispatching,
            // and the lambda below captures them.
            var parentValues = this.GetParentValues();

            // Alerts have to be shown on the main thread; BeginInvokeOnMainThread only queues the
            // work, so OnDeleteData returns before the user answers.
            Device.BeginInvokeOnMainThread(async () =>
            {
                
                    try
                    {
                        // Only the first AddressDocumentMetadata among the parent values counts;
                        // FirstOrDefault yields null when there is none.
                        object userDeclaration = parentValues.OfType<AddressDocumentMetadata>().FirstOrDefault();
                        if (!(userDeclaration is AddressDocumentMetadata vm))
                        {
                            // Throwing jumps straight to the catch below, so without metadata no
                            // dialog appears and nothing is deleted.
                            throw new Exception("No view model - modal");
                        }

                        // DisplayAlert yields true for the Ok button and false for Cancel, with an
                        // empty message body under the title.
                        var confirm = await CurrentNavigation.DisplayAlert(Lexicon.DeleteItemMessage, string.Empty, Lexicon.Ok, Lexicon.Cancel);
                        if (confirm)
                        {
                            _viewModel.Delete(e.DocumentItem);
                        }
                    }
                catch(Exception exc)
                {

                }

            
            });

        }

        public AddressesDocumentsBrowserView()
		{
			// Builds the XAML-defined content of this view; with XamlCompilation the XAML is
			// compiled at build time.
			this.InitializeComponent();
           
        }
	}
}
