using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using ValriVio.Core.ViewModels.Documents;
using Xamarin.Forms.Xaml;

namespace ValriVio.UI.Pages.Documents
{
    [MvxMasterDetailPagePresentation(WrapInNavigationPage = true, Position = MasterDetailPosition.Detail)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmailPreviewerPage : MvxContentPage<EmailPreviewerViewModel>
    {
    }
}
