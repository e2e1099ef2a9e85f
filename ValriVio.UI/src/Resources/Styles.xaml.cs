using MvvmCross;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValriVio.UI.Resources
{
    [XamlCompilation( XamlCompilationOptions.Compile )]
    [Preserve( AllMembers = true )]
    public partial class Styles : ResourceDictionary
    {
        /// <summary>
        /// InitializeComponent loads the app-wide sizes, converters and styles from the paired XAML
        /// into this dictionary.
        /// </summary>
        public Styles()
        {
            InitializeComponent();
        }
    }
}
