/*
 * One check over a value of type T, paired with a settable ValidationMessage.
 */
using MvvmCross;

namespace ValriVio.Core.Models.Validations.Base
{
    [Preserve(AllMembers = true)]
    public interface IValidationRule<T>
    {
        string ValidationMessage { get; set; }

        bool Check(T value);
    }
}
