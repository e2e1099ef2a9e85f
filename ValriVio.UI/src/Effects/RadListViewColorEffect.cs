/*
 * Routing effect resolved as "ValriVio.RadListViewColorEffect" whose IndicatorColor and
 * BackgroundColor are plain properties, not bindable ones, so changing them raises no
 * notification.
 */
using Xamarin.Forms;
using MvvmCross;

namespace ValriVio.UI.Effects
{
    [Preserve(AllMembers = true)]
    public class RadListViewColorEffect : RoutingEffect
    {
        public Color IndicatorColor { get; set; }
        public Color BackgroundColor { get; set; }

        public RadListViewColorEffect() : base($"ValriVio.{nameof(RadListViewColorEffect)}")
        {
        }
    }
}
