using MvvmCross;
using ValriVio.Core.Localization;
using ValriVio.Core.Models.Validations.Base;

namespace ValriVio.Core.ViewModels.Addresses.Documents
{
    /// <summary>
    /// Fails for a name longer than maxLength characters. The message gets maxLength as {0}. A
    /// null name passes; the empty-name rule handles it.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class DocumentFileNameLengthRule : IValidationRule<string>
    {
        private readonly int _maxLength;

        public string ValidationMessage { get; set; }

        public DocumentFileNameLengthRule(int maxLength, LocalizedResources resources)
        {
            _maxLength = maxLength;
            ValidationMessage = string.Format(resources["AddressDocumentsPageErrorNameTooLong"], maxLength);
        }

        public bool Check(string value)
        {
            return value == null || value.Length <= _maxLength;
        }
    }
}
