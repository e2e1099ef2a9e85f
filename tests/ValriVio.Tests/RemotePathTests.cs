/*
 * Tests how remote document paths are built. A company's document root comes from its ADRNR, a
 * project's from its ProjectDocPath, and a folder's path from that root plus the names on the
 * stack of opened folders. FakeService is a DispatchProxy that implements IAddressDocumentsService
 * and records the first argument of every call it receives as a path string. The test then checks
 * that the service calls and SeldenorPath.GetRemotePath all build the same path for the same
 * stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ValriVio.Core.Models.API.Addresses;
using ValriVio.Core.Models.API.Addresses.Documents;
using ValriVio.Core.Models.API.Addresses.Projects;
using ValriVio.Core.Models.Storage;
using ValriVio.Core.Services.Addresses.Documents;
using ValriVio.Core.ViewModels.Addresses.Documents;
using Xunit;

namespace ValriVio.Tests;

public class RemotePathTests
{
    // Hand-written fake of the documents service: records the path each call gets.
    public class FakeService : DispatchProxy
    {
        /// <summary>
        /// Holds the recorded paths in call order; the test also appends its own GetRemotePath
        /// results to this list.
        /// </summary>
        public readonly List<string> Paths = new();
        public IAddressDocumentsService Service => (IAddressDocumentsService)(object)this;

        /// <summary>
        /// DispatchProxy.Create returns an object that implements the interface and whose runtime
        /// type is FakeService; the casts through object let the test use it as either.
        /// </summary>
        public static FakeService Create() => (FakeService)(object)Create<IAddressDocumentsService, FakeService>();

        protected override object Invoke(MethodInfo method, object[] args)
        {
            Paths.Add((string)args[0]);
            // Any result the caller might await is null; the test never awaits these calls and
            // looks only at the recorded paths.
            return null;
        }
    }

    private static AddressDocumentViewModel Folder(string name)
    {
        // The path assertion below relies on the entry's Name being the DisplayName given here.
        var entry = new AddressDocumentViewModel(null, new InvariantLocale());
        entry.Prepare(AddressDocumentViewModel.InData.Directory(new AddressDocumentModel { DisplayName = name }));
        return entry;
    }

    [Fact]
    public void DocumentRootsOfCompanyAndProject()
    {
        Assert.Equal(@"adressen\123\", new QAddressDbfModel { ADRNR = 123 }.CreateDocumentsContainer().PathPrefix);
        Assert.Equal(@"projekte\P-7\", new ProjectModel { ProjectDocPath = @"projekte\P-7\" }.CreateDocumentsContainer().PathPrefix);
    }

    // Browser, sync and cache search must reach a folder by the same path (it is the cache key).
    [Fact]
    public void EveryCallerBuildsTheSameFolderPathFromTheOpenedStack()
    {
        var container = new QAddressDbfModel { ADRNR = 123 }.CreateDocumentsContainer();
        var fake = FakeService.Create();
        var opened = new List<AddressDocumentViewModel> { Folder("Plans"), Folder("2024") };

        // Each pass adds four paths: three through the service and one built directly. A null
        // stack and an empty stack must both resolve to the root.
        foreach (var stack in new[] { null, new List<AddressDocumentViewModel>(), opened })
        {
            fake.Service.GetAddressDocumentsAsync(container, stack);
            fake.Service.CreateNewDirectoryAsync(container, "New", stack);
            fake.Service.CreateNewDocumentAsync(container, null, "a.txt", stack);
            fake.Paths.Add(SeldenorPath.GetRemotePath(container, stack?.Select(e => e.Name).ToList()));
        }

        // Two root-only stacks times four paths give 8 root entries; the opened stack adds 4
        // entries ending in "Plans\2024\".
        Assert.Equal(Enumerable.Repeat(@"adressen\123\", 8).Concat(Enumerable.Repeat(@"adressen\123\Plans\2024\", 4)), fake.Paths);
    }

    [Theory]
    [InlineData(@"adressen\123\Plans\a.pdf", @"adressen\123\Plans\")]
    [InlineData(@"adressen\123\Plans\", @"adressen\123\")]
    [InlineData(@"adressen\", "")]
    [InlineData("a.pdf", "")]
    [InlineData("", "")]
    public void ParentDirectory(string path, string parent)
    {
        // A trailing backslash marks a folder. A file's parent is its folder, a folder's parent is
        // the folder above it, and a top-level folder, a bare file name or an empty string all
        // give the empty string.
        Assert.Equal(parent, SeldenorPath.GetParentDirectoryRemotePath(path));
    }

    // A new item's path, and a rename (as replayed from the offline queue).
    [Fact]
    public void NewAndRenamedPaths()
    {
        // A backslash is inserted only when the directory does not already end with one.
        Assert.Equal(@"adressen\123\a.pdf", SeldenorPath.GetRemotePath(@"adressen\123", "a.pdf"));
        Assert.Equal(@"adressen\123\a.pdf", SeldenorPath.GetRemotePath(@"adressen\123\", "a.pdf"));
        var offline = new OfflineDocumentItemModel { RemotePath = @"adressen\123\old.txt", NewDisplayName = "new.txt" };
        // The rename keeps the directory and replaces only the last segment.
        Assert.Equal(@"adressen\123\new.txt", offline.GetRemotePathRenamed());
        offline.NewDisplayName = null;
        // Without a new name this throws ArgumentException instead of returning the old path.
        Assert.Throws<ArgumentException>(() => offline.GetRemotePathRenamed());
    }
}
