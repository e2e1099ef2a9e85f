/*
 * Checks the document name rules in the order the browser combines them: not empty, unique in the
 * folder, no reserved characters, no reserved device names, and a length limit. Validate runs them
 * in that order and returns the first failure's message, so each rejection case also pins down
 * which rule wins. Messages come from the localized resources under the invariant culture.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ValriVio.Core.Adapters;
using ValriVio.Core.Localization;
using ValriVio.Core.Models.Validations.Base;
using ValriVio.Core.ViewModels.Addresses.Documents;
using Xunit;

namespace ValriVio.Tests;

/// <summary>
/// Fixes the culture to invariant so that resource lookups give the same text on any machine; the
/// provider id tests reuse it.
/// </summary>
internal sealed class InvariantLocale : ILocaleAdapter
{
    public CultureInfo CurrentCultureInfo => CultureInfo.InvariantCulture;
}

public class FileNameRulesTests
{
    /// <summary>
    /// With a limit of 20, 20 characters pass and 21 fail.
    /// </summary>
    private const int MaxLength = 20;
    private static readonly LocalizedResources R = new(new InvariantLocale());

    // The rules as AddressDocumentsBrowserViewModel.ValidateDocumentName combines them, in a
    // folder holding "Plan.pdf" and "Notes": the first failing rule's message, or null.
    private static string Validate(string name)
    {
        // The candidate is appended to the existing base names, so the uniqueness rule always sees
        // it once; PLAN still fails because it matches Plan ignoring case, while Plans passes.
        var existing = new[] { "Plan.pdf", "Notes" }.Select(Path.GetFileNameWithoutExtension).Append(name).ToList();
        var rules = new List<IValidationRule<string>>
        {
            new DocumentNameNotEmptyRule(R),
            new DocumentUniqueFileNameRule(existing, R),
            new NtfsReservedCharactersFileNameRule(R),
            new NtfsReservedNamesFileNameRule(R),
            new DocumentFileNameLengthRule(MaxLength, R),
        };
        // Stops at the first rule whose Check fails, so a null name ends at the empty-name rule.
        return rules.FirstOrDefault(rule => !rule.Check(name))?.ValidationMessage;
    }

    [Theory]
    [InlineData("Site plan")]
    [InlineData("Plans")]
    [InlineData("CONSOLE")]
    [InlineData("a.con")]
    [InlineData("12345678901234567890")]
    public void AcceptsValidNames(string name)
    {
        // CONSOLE and a.con show that only a whole device name before the first dot counts.
        Assert.Null(Validate(name));
    }

    [Theory]
    [InlineData(null, "AddressDocumentsPageErrorNameEmpty")]
    [InlineData(" \t ", "AddressDocumentsPageErrorNameEmpty")]
    [InlineData("PLAN", "AddressDocumentsPageErrorNameNotUnique")]
    [InlineData("a\u0001b", "AddressDocumentsPageErrorNameReservedCharacters")]
    [InlineData("con", "AddressDocumentsPageErrorNameReserved")]
    [InlineData("Nul.tar.gz", "AddressDocumentsPageErrorNameReserved")]
    [InlineData("com1  .txt", "AddressDocumentsPageErrorNameReserved")]
    [InlineData("123456789012345678901", "AddressDocumentsPageErrorNameTooLong")]
    public void RejectsWithTheFailingRulesMessage(string name, string messageKey)
    {
        // The message is formatted with the limit, so the too-long text carries 20 and messages
        // without a placeholder stay as they are; Nul.tar.gz and com1  .txt fail because the part
        // before the first dot, with trailing spaces dropped, is a device name in any letter case.
        Assert.Equal(string.Format(R[messageKey], MaxLength), Validate(name));
    }

    [Fact]
    public void RejectsEveryNtfsReservedCharacterAndDeviceName()
    {
        // Each of the nine reserved characters is tried alone between two letters, and each device
        // name is tried as the whole name: CON, PRN, AUX, NUL, COM1 to COM9 and LPT1 to LPT9.
        Assert.All("<>:\"/\\|?*".Select(c => $"a{c}b"), name => Assert.Equal(R["AddressDocumentsPageErrorNameReservedCharacters"], Validate(name)));
        Assert.All(new[] { "CON", "PRN", "AUX", "NUL" }.Concat(Enumerable.Range(1, 9).SelectMany(i => new[] { $"COM{i}", $"LPT{i}" })),
            name => Assert.Equal(R["AddressDocumentsPageErrorNameReserved"], Validate(name)));
    }
}
