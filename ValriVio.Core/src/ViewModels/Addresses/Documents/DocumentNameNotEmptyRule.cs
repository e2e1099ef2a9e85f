using MvvmCross;
using ValriVio.Core.Localization;
using ValriVio.Core.Models.Validations.Base;

namespace ValriVio.Core.ViewModels.Addresses.Documents
{
    /// <summary>
    /// Fails for a null name, an empty one, or one made of white space only.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class DocumentNameNotEmptyRule : IValidationRule<string>
    {
        public string ValidationMessage { get; set; }

        public DocumentNameNotEmptyRule(LocalizedResources resources)
        {
            ValidationMessage = resources["AddressDocumentsPageErrorNameEmpty"];
        }

        public bool Check(string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        }
    }
}
