/*
 * Routing effect resolved as "ValriVio.SearchBarColorEffect"; BackgroundColor and the two style
 * strings are plain properties without change notification, and unset strings stay null.
 */
using Xamarin.Forms;
using MvvmCross;

namespace ValriVio.UI.Effects
{
    [Preserve(AllMembers = true)]
    public class SearchBarColorEffect : RoutingEffect
    {
        public Color BackgroundColor { get; set; }
        public string SearchBarStyle { get; set; }
        public string BarStyle { get; set; }

        public SearchBarColorEffect() : base($"ValriVio.{nameof(SearchBarColorEffect)}") { }
    }
}
