using System.Linq;
using MvvmCross;
using ValriVio.Core.Localization;
using ValriVio.Core.Models.Validations.Base;

namespace ValriVio.Core.ViewModels.Addresses.Documents
{
    /// <summary>
    /// Fails for a name holding a character NTFS does not allow in file names: &lt; &gt; : " / \ | ? *
    /// or a control character (code 0 to 31). A null name passes; the empty-name rule handles it.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class NtfsReservedCharactersFileNameRule : IValidationRule<string>
    {
        private static readonly char[] ReservedCharacters = { '<', '>', ':', '"', '/', '\\', '|', '?', '*' };

        public string ValidationMessage { get; set; }

        public NtfsReservedCharactersFileNameRule(LocalizedResources resources)
        {
            ValidationMessage = resources["AddressDocumentsPageErrorNameReservedCharacters"];
        }

        public bool Check(string value)
        {
            return value == null || (value.IndexOfAny(ReservedCharacters) < 0 && !value.Any(next => next < ' '));
        }
    }
}
