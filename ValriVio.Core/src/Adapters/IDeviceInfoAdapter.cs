/*
 * Read-only snapshot of screen size, status and soft-button bar sizes, orientation, safe-area
 * insets, device and OS details and language. Sizes are given in points.
 */
using ValriVio.Core.Models.Device;
using MvvmCross;

namespace ValriVio.Core.Adapters
{
    [Preserve(AllMembers = true)]
    public interface IDeviceInfoAdapter
    {
        float ScreenWidthInPoints { get; }

        float ScreenHeightInPoints { get; }

        float StatusBarHeightInPoints { get; }

        float SoftButtonsBarHeightInPoints { get; }

        float SoftButtonsBarWidthInPoints { get; }

        DeviceOrientation Orientation { get; }

        /// <summary>
        /// Insets use the Thickness struct, with one float per edge.
        /// </summary>
        Thickness<float> SafeAreaInsets { get; }

        DeviceInfo DeviceInfo { get; }

        OSInfo OSInfo { get; }

        string DeviceLanguage { get; }
    }
}
