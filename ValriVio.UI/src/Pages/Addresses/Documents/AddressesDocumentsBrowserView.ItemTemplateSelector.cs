/*
 * Defines a content view whose markup is compiled at build time, plus a selector choosing a list
 * item's template by whether the item is a directory.
 */
#pragma warning disable RECS0001
using ValriVio.Core.ViewModels.Addresses.Documents;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ValriVio.UI.Pages.Addresses.Documents
{
	[Preserve(AllMembers = true)]
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddressesDocumentsBrowserView : ContentView
	{
		public AddressesDocumentsBrowserView()
		{
			InitializeComponent();
		}
    }

    public class AddressDocumentItemViewDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate Directory { get; set; }

        public DataTemplate Document { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Null or any object other than an AddressDocumentItemViewModel falls through to
            // Document, so Document serves as the fallback template.
            return item is AddressDocumentItemViewModel model && model.IsDirectory ? Directory : Document;
        }
    }
}
#pragma warning restore RECS0001
