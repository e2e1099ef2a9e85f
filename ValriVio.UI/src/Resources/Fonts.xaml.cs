/*
 * Code-behind for a XAML resource dictionary, compiled at build time, with all members preserved.
 */
using MvvmCross;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValriVio.UI.Resources {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Preserve(AllMembers = true)]
    public partial class Fonts : ResourceDictionary {
        public Fonts() {
            // Loads the entries declared in the matching XAML into this dictionary.
            InitializeComponent();
        }
    }
}
