/*
 * Routing effect resolved as "ValriVio.NoBordersEffect" with no settings, so attaching it only
 * activates the platform effect.
 */
using Xamarin.Forms;
using MvvmCross;

namespace ValriVio.UI.Effects
{
    [Preserve(AllMembers = true)]
    public class NoBordersEffect : RoutingEffect
    {
        public NoBordersEffect() : base($"ValriVio.{nameof(NoBordersEffect)}") { }
    }
}
