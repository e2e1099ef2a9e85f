/*
 * Lets an item be checked against a filter string, answering with a bool.
 */
using MvvmCross;

namespace ValriVio.Core.Models
{
    [Preserve(AllMembers = true)]
    public interface IFilterable
    {
        bool Apply(string filter);
    }
}
