/*
 * Mutable generic struct with one public field per edge; IDeviceInfoAdapter uses it for safe-area
 * insets.
 */
using MvvmCross;

namespace ValriVio.Core.Models.Device
{
    [Preserve(AllMembers = true)]
    public struct Thickness<T>
    {
        public T Left;

        public T Top;

        public T Right;

        public T Bottom;
    }
}
