/*
 * Builds a XAML-compiled content view whose members are kept through linking, and whose
 * constructor loads its markup.
 */
using ValriVio.Core.Models;
using ValriVio.Core.ViewModels.Addresses.Documents;

using Acr.UserDialogs;
using ContextMenu.Views;
using FFImageLoading.Forms;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Forms.Views;
using MvvmCross.Logging;
using Rg.Plugins.Popup.Extensions;
using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValriVio.UI.Pages.Addresses.Documents
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public partial class AddressesDocumentsBrowserView : ContentView
    {
        public AddressesDocumentsBrowserView()
        {
            // Builds the child elements from the compiled XAML; named elements stay null until
            // this returns, so any later setup must come after it.
            InitializeComponent();
        }
    }
}
