/*
 * One call that puts a string on the platform clipboard.
 */
using MvvmCross;

namespace ValriVio.Core.Adapters
{
    [Preserve(AllMembers = true)]
    public interface IClipboardAdapter
    {
        void CopyToClipboard(string text);
    }
}
