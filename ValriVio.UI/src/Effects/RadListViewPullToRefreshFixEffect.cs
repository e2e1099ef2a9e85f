/*
 * Routing effect resolved as "ValriVio.RadListViewPullToRefreshFixEffect" with no settings;
 * attaching it to a list view activates the platform effect.
 */
using Xamarin.Forms;
using MvvmCross;

namespace ValriVio.UI.Effects
{
    [Preserve(AllMembers = true)]
    public class RadListViewPullToRefreshFixEffect : RoutingEffect
    {
        public RadListViewPullToRefreshFixEffect() : base($"ValriVio.{nameof(RadListViewPullToRefreshFixEffect)}") { }
    }
}
