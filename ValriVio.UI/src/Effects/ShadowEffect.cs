/*
 * Routing effect resolved as "ValriVio.ShadowEffect" with shadow Radius, Color and
 * DistanceX/DistanceY offsets as plain properties; unset float values are zero, and later changes
 * raise no notification.
 */
using Xamarin.Forms;
using MvvmCross;

namespace ValriVio.UI.Effects
{
    [Preserve(AllMembers = true)]
    public class ShadowEffect : RoutingEffect
    {
        public float Radius { get; set; }

        public Color Color { get; set; }

        public float DistanceX { get; set; }

        public float DistanceY { get; set; }

        public ShadowEffect() : base($"ValriVio.{nameof(ShadowEffect)}") { }
    }
}
