using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross;
using ValriVio.Core.Localization;
using ValriVio.Core.Models.Validations.Base;

namespace ValriVio.Core.ViewModels.Addresses.Documents
{
    /// <summary>
    /// The given names, without extensions, already include the candidate itself, so a name is
    /// taken when it appears more than once. Names are compared ignoring case, as Windows does.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class DocumentUniqueFileNameRule : IValidationRule<string>
    {
        private readonly IList<string> _existingNames;

        public string ValidationMessage { get; set; }

        public DocumentUniqueFileNameRule(IList<string> existingNamesWithoutExt, LocalizedResources resources)
        {
            _existingNames = existingNamesWithoutExt;
            ValidationMessage = resources["AddressDocumentsPageErrorNameNotUnique"];
        }

        public bool Check(string value)
        {
            return _existingNames.Count(next => string.Equals(next, value, StringComparison.OrdinalIgnoreCase)) <= 1;
        }
    }
}
