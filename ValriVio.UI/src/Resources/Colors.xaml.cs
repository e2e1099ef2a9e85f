/*
 * Code-behind for a XAML resource dictionary; the constructor loads its compiled markup through
 * InitializeComponent.
 */
using MvvmCross;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValriVio.UI.Resources
{
    [XamlCompilation( XamlCompilationOptions.Compile )]
    [Preserve( AllMembers = true )]
    public partial class Colors : ResourceDictionary
    {
        public Colors()
        {
            InitializeComponent();
        }
    }
}
