/*
 * Encoding choices are coded 0 to 3, so the default value is UrlEncoded, not None.
 */
using MvvmCross;

namespace ValriVio.Core.Models.API
{
    [Preserve(AllMembers = true)]
    public enum UrlEncodeMode
    {
        UrlEncoded = 0,
        EscapedUriString = 1,
        EscapedDataString = 2,
        None = 3
    }
}
