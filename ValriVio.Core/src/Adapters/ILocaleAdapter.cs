/*
 * Exposes the current CultureInfo as reported by the platform side.
 */
using MvvmCross;
using System.Globalization;

namespace ValriVio.Core.Adapters
{
    [Preserve(AllMembers = true)]
    public interface ILocaleAdapter
    {
        CultureInfo CurrentCultureInfo { get; }
    }
}
