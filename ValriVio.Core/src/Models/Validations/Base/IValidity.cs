/*
 * A read-write IsValid flag for objects that carry validation state.
 */
using MvvmCross;

namespace ValriVio.Core.Models.Validations.Base
{
    [Preserve(AllMembers = true)]
    public interface IValidity
    {
        bool IsValid { get; set; }
    }
}
