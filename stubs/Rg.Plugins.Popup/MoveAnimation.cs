// Stand-in for Rg.Plugins.Popup: the move animation, written from the app's calls (XAML sets PositionIn,
// PositionOut, DurationIn, DurationOut, EasingIn, EasingOut and HasBackgroundAnimation).
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Interfaces.Animations;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Animations
{
    /// <summary>Moves the popup in from and out to a side; the values are held for whoever draws it.</summary>
    public class MoveAnimation : IPopupAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }

        public MoveAnimationOptions PositionOut { get; set; }

        /// <summary>Milliseconds.</summary>
        public uint DurationIn { get; set; }

        /// <summary>Milliseconds.</summary>
        public uint DurationOut { get; set; }

        public Easing EasingIn { get; set; }

        public Easing EasingOut { get; set; }

        public bool HasBackgroundAnimation { get; set; }
    }
}
