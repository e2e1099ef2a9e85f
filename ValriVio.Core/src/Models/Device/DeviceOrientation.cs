/*
 * Portrait (0) or Landscape (1), as reported by IDeviceInfoAdapter.Orientation.
 */
using MvvmCross;

namespace ValriVio.Core.Models.Device
{
    [Preserve(AllMembers = true)]
    public enum DeviceOrientation : int
    {
        Portrait = 0,

        Landscape = 1,
    }
}
