/*
 * A Label subtype with no added members or behavior, marked with Preserve so the linker keeps all
 * its members.
 */
using MvvmCross;
using MvvmCross.Forms.Views;
using MvvmCross.Views;
using Xamarin.Forms;

namespace ValriVio.UI.Views
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class CopyableLabel : Label
    {
        public CopyableLabel()
        {
        }
    }
}
