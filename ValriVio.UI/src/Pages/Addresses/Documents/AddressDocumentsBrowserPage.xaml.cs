namespace ValriVio.UI.Pages.Addresses.Documents;

using MvvmCross.Forms.Presenters.Attributes;
using ValriVio.Core.ViewModels.Addresses.Documents;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

/// <summary>
/// Address documents browser page.
/// </summary>
[Preserve( AllMembers = true )]
[XamlCompilation( XamlCompilationOptions.Compile )]
[MvxMasterDetailPagePresentation( MasterDetailPosition.Detail, Position = MasterDetailPosition.Detail, WrapInNavigationPage = true )]
public partial class AddressDocumentsBrowserPage
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AddressDocumentsBrowserPage"/> class.
    /// </summary>
    public AddressDocumentsBrowserPage()
    {
        // Builds the compiled XAML layout: the folder trail on top, a one-unit divider, then the
        // document list, in that vertical order.
        this.InitializeComponent();
    }
}
