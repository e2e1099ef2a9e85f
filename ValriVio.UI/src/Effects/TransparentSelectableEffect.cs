/*
 * Routing effect resolved as "ValriVio.TransparentSelectableEffect" with Color and IsBorderless as
 * plain properties; unset, Color holds the struct's default value and IsBorderless is false.
 */
using Xamarin.Forms;
using MvvmCross;

namespace ValriVio.UI.Effects
{
    [Preserve(AllMembers = true)]
    public class TransparentSelectableEffect : RoutingEffect
    {
        public Color Color { get; set; }
        public bool IsBorderless { get; set; }

        public TransparentSelectableEffect() : base($"ValriVio.{nameof(TransparentSelectableEffect)}")
        {
        }
    }
}
