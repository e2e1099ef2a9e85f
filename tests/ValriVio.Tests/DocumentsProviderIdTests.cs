/*
 * Checks the parser behind the app's documents provider, which reads document ids made of a prefix
 * such as root: or temp: followed by a backslash-separated path. The tests cover classifying an
 * id, classifying its parent, stripping and adding prefixes, and telling whether one id lies under
 * another. The parser is built with the invariant locale defined next to the file name tests.
 */
using ValriVio.Core.Services.Addresses.Documents;
using Xunit;

namespace ValriVio.Tests;

public class DocumentsProviderIdTests
{
    private readonly DocumentsProviderParser _parser = new(new InvariantLocale());

    [Theory]
    [InlineData("root:", DocumentsProviderItemType.Root)]
    [InlineData("root:adressen", DocumentsProviderItemType.AddressesRoot)]
    [InlineData(@"root:adressen\", DocumentsProviderItemType.AddressesRoot)]
    [InlineData("root:projekte", DocumentsProviderItemType.ProjectsRoot)]
    [InlineData(@"root:adressen\123\a.pdf", DocumentsProviderItemType.Address)]
    [InlineData(@"root:projekte\P-7", DocumentsProviderItemType.Project)]
    [InlineData(@"temp:adressen\123\new.txt", DocumentsProviderItemType.Temp)]
    [InlineData(@"root:adressenX\1", DocumentsProviderItemType.Unknown)]
    public void DocumentType(string docId, DocumentsProviderItemType type)
    {
        // A trailing backslash still names the addresses root; adressenX is Unknown because the
        // segment must match whole, not as a prefix.
        Assert.Equal(type, _parser.GetDocumentType(docId));
    }

    // As the provider's IncludeDocument finds where to look a row up.
    [Theory]
    [InlineData(@"root:adressen\123", DocumentsProviderItemType.AddressesRoot)]
    [InlineData(@"root:projekte\P-7", DocumentsProviderItemType.ProjectsRoot)]
    [InlineData(@"root:adressen\123\Plans\a.pdf", DocumentsProviderItemType.Address)]
    [InlineData(@"root:projekte\P-7\a.pdf", DocumentsProviderItemType.Project)]
    public void ParentType(string docId, DocumentsProviderItemType type)
    {
        // Strips the prefix, takes the parent path and classifies that: root:adressen\123 becomes
        // adressen\123, whose parent adressen is the addresses root, while a file under Plans has
        // an address as its parent type.
        Assert.Equal(type, _parser.GetParentDocumentType(SeldenorPath.GetParentDirectoryRemotePath(_parser.GetDocIdNoRoots(docId))));
    }

    [Fact]
    public void IdsWithoutRoots()
    {
        var path = @"adressen\123\Plans\a.pdf";
        // The permanent and temporary forms both strip back to the same path, and only the
        // temporary form reports itself as temporary.
        Assert.Equal(path, _parser.GetDocIdNoRoots(_parser.CreateDocumentId(path)));
        Assert.Equal(path, _parser.GetDocIdNoRoots(_parser.CreateTemporaryDocId(path)));
        Assert.True(_parser.IsTemporaryDocument(_parser.CreateTemporaryDocId(path)));
        Assert.False(_parser.IsTemporaryDocument(_parser.CreateDocumentId(path)));
    }

    [Theory]
    [InlineData(@"root:adressen\12", @"root:adressen\12\Plans\a.pdf", true)]
    [InlineData("", @"root:adressen\12", false)]
    public void ChildDocuments(string parentId, string docId, bool child)
    {
        // An empty parent id is never a parent, not even of a top-level address id.
        Assert.Equal(child, _parser.IsChildDocument(parentId, docId));
    }
}
