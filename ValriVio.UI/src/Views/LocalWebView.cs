/*
 * Adds no members to WebView; only its own distinct type sets it apart.
 */
using MvvmCross;
using Xamarin.Forms;

namespace ValriVio.UI.Views
{
    [Preserve(AllMembers = true)]
    public class LocalWebView : WebView
    {
    }
}
