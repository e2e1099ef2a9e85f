/*
 * Exercises one address's documents browser on a simulated device: browsing, download, new folders
 * and documents, uploads, renames, deletes and drag-and-drop. xUnit builds a fresh instance for
 * each test, so the constructor signs in and opens the list every time, and Dispose ends the
 * session. Helpers wrap the device's text commands, map a name to the backend folder where uploads
 * land, and copy a sample image outside device storage for picking. Offline cases turn the network
 * off, expect an offline notice, and check that the backend changes only once wifi is back.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using ValriVio.Tests.Device;
using Xunit;

namespace ValriVio.Tests;

/// <summary>Documents browser jobs on Muster Bau AG's documents, behind the stored sign-in.</summary>
public sealed class DocumentsBrowserTests : IDisposable
{
    /// <summary>
    /// One session per test instance, signed in before Start; the constructor and Dispose own its
    /// lifetime.
    /// </summary>
    readonly DeviceSession d = new DeviceSession().SignedInAs("amuster", "MUSTERBAU");

    public DocumentsBrowserTests()
    {
        // A failing step disposes the session here, because xUnit never calls Dispose on an
        // instance whose constructor threw.
        try { d.Start(); Step("tap Addresses", "Muster Bau AG"); Step("tap Muster Bau AG", "icon f07c"); Step("tap icon f07c", "Werkvertrag.docx"); }
        catch { d.Dispose(); throw; }
    }

    public void Dispose() => d.Dispose();

    string Step(string line, string shown) { d.Send(line); return d.Wait(shown); }

    /// <summary>
    /// Opens the add menu and picks an entry, returning the screen that follows, such as a name
    /// prompt.
    /// </summary>
    string Add(string choice) { d.Send("tap icon f055"); return d.Send("answer " + choice); }

    /// <summary>
    /// Row actions sit behind a swipe on that row.
    /// </summary>
    string Menu(string row, string action) { d.Send("swipe " + row); return d.Send("tap " + action); }

    string Tree(string name) => Path.Combine(d.BackendFolder, "domains/MUSTERBAU/documents/adressen/1001", name);

    bool Has(string name) => File.Exists(Tree(name));

    // Lets the app run until a change the screen does not show.
    void Until(Func<bool> done) { for (var i = 0; i < 50 && !done(); i++) d.Send("sleep 200"); Assert.True(done()); }

    // An image of this machine, outside the device's storage.
    string Sample(string name) { var p = Path.Combine(d.DataFolder, "..", name); File.Copy(Tree("Baustelle Seewil.jpg"), p); return p; }

    [Fact]
    public void Browse()
    {
        // Goes into a subfolder, back up through the breadcrumb, then home; a file written
        // straight to the backend only appears after a refresh.
        Step("tap Korrespondenz", "2024 | Changed on:");
        Step("tap 2024", "Brief Gemeinde.txt");
        Step("tap / Korrespondenz", "item \"2024");
        Step("tap icon f015", "Notizen.txt");
        File.WriteAllText(Tree("Neu.txt"), "x");
        Step("refresh", "Neu.txt");
        // In this view, images are shown from a cache under the device's data folder, not from the
        // backend.
        Assert.Contains("Image \"cachedImage\" \"" + d.DataFolder, Step("tap icon f0c9", "/Baustelle Seewil.jpg\""));
    }

    [Fact]
    public void Download()
    {
        Menu("Notizen.txt", "Download");
        // The download ends in a view intent on the media store, and the copy in the device's
        // Download folder must equal the backend file.
        Until(() => d.Send("intents").Contains("VIEW content://media/"));
        Assert.Equal(File.ReadAllText(Tree("Notizen.txt")), File.ReadAllText(Path.Combine(d.DataFolder, "storage/Download/Notizen.txt")));
    }

    [Fact]
    public void NewFolder()
    {
        Add("New folder");
        // Each invalid name shows its rule's message and OK goes back to the prompt; Notizen
        // clashes with Notizen.txt because names are compared without extension, and 253
        // characters is one over the limit.
        foreach (var (name, rule) in new[] { ("", "not be empty"), ("a?b", "not contain"), ("CON", "reserved"), (new string('x', 253), "longer than 252"), ("Notizen", "already exists") })
        {
            Assert.Contains(rule, d.Send("answer-text \"" + name + "\""));
            d.Send("answer OK");
        }
        Assert.Contains("icon f07b | Neu 1", Step("answer-text Neu 1", "item \"Neu 1"));
    }

    [Fact]
    public void Upload()
    {
        Add("Take a photo");
        // The name prompt is prefilled with the picked file's base name, and the typed name keeps
        // the original extension.
        Step("pick " + Sample("IMG_1.jpg"), "input=\"IMG_1\"");
        Step("answer-text Fassade", "Fassade.jpg");
        Assert.True(Has("Fassade.jpg"));
        // Offline, the upload stays on the device and reaches the backend only after wifi returns.
        d.Send("network off");
        Add("Upload a file");
        Step("pick " + Sample("b.txt"), "input=\"b\"");
        Step("answer-text Bericht", "Document saved offline");
        Assert.False(Has("Bericht.txt"));
        Step("network wifi", "icon f15c | Bericht.txt");
        Assert.True(Has("Bericht.txt"));
    }

    [Fact]
    public void BatchRename()
    {
        Add("Upload several images");
        Step("pick " + Sample("a.jpg") + "|" + Sample("b.jpg") + "|" + Sample("c.jpg"), "Name the images");
        d.Send("type a Dach");
        // The regex takes the bracketed index on the line after the b entry, that is, the control
        // listed under it; tapping it keeps b.jpg out of the upload, while a goes up as Dach.jpg.
        d.Send("tap " + Regex.Match(d.Screen, "\"b\".*\\n\\s*\\[(\\d+)\\]").Groups[1].Value);
        Step("tap Upload", "item \"c.jpg");
        Assert.True(Has("Dach.jpg") && !Has("b.jpg"));
    }

    [Fact]
    public void NewDocument()
    {
        // The first request finds no app for the document and offers the store; the second is
        // cancelled there and still goes on to the name prompt.
        Assert.Contains("You need Microsoft Word", Add("New Word document"));
        d.Send("answer Open Google Play");
        Add("New Word document");
        d.Send("answer Cancel");
        Step("answer-text Protokoll", "item \"Protokoll.docx");
        // Both intents must be recorded: the store page from the first request and the view of the
        // new file.
        Until(() => d.Send("intents") is var i && i.Contains("market://details?id=com.microsoft.office.word") && i.Contains("Protokoll.docx type=application/vnd.openxml"));
        using var docx = ZipFile.OpenRead(Tree("Protokoll.docx"));
        // The created file is a real package, a zip that holds the main document part.
        Assert.NotNull(docx.GetEntry("word/document.xml"));
    }

    [Fact]
    public void Rename()
    {
        Assert.Contains("input=\"Notizen\"", Menu("Notizen.txt", "Rename"));
        // Werkvertrag clashes with Werkvertrag.docx even though the extensions differ.
        Assert.Contains("already exists", d.Send("answer-text Werkvertrag"));
        d.Send("answer OK");
        Step("answer-text Notizen 2", "Notizen 2.txt");
        Assert.True(Has("Notizen 2.txt") && !Has("Notizen.txt"));
        // An offline rename is queued and applied on the backend once wifi returns.
        d.Send("network off");
        Menu("Notizen 2.txt", "Rename");
        Step("answer-text Alt", "Renamed offline");
        Step("network wifi", "icon f15c | Alt.txt");
        Assert.True(Has("Alt.txt"));
    }

    [Fact]
    public void Delete()
    {
        Assert.Contains("really want to delete", Menu("Notizen.txt", "Delete"));
        d.Send("answer Delete");
        // Deletion reaches the backend asynchronously, so the test polls.
        Until(() => !Has("Notizen.txt"));
        // A document added offline and uploaded since is deleted on the server as well.
        d.Send("network off");
        Add("Upload a file");
        Step("pick " + Sample("b.txt"), "input=\"b\"");
        Step("answer-text Bericht", "Document saved offline");
        d.Send("network wifi");
        Until(() => Has("Bericht.txt"));
        d.Send("network off");
        // Each offline delete is confirmed on screen before the next one; both reach the backend
        // only after reconnecting.
        foreach (var name in new[] { "Werkvertrag.docx", "Bericht.txt" })
        {
            Menu(name, "Delete");
            Step("answer Delete", "Deleted offline");
        }
        d.Send("network wifi");
        Until(() => !Has("Werkvertrag.docx") && !Has("Bericht.txt"));
    }

    [Fact]
    public void Drop()
    {
        Step("tap Pläne", "Grundriss EG.pdf");
        // Two files dropped onto a row of the Pläne folder are named one after the other, in the
        // order given, and land in that folder.
        Step("drop \"Grundriss EG.pdf\" " + Sample("s.txt") + "|" + Sample("p.jpg"), "input=\"s\"");
        Step("answer-text Skizze", "input=\"p\"");
        Step("answer-text Plan", "Plan.jpg");
        Assert.True(Has("Pläne/Skizze.txt") && Has("Pläne/Plan.jpg"));
    }
}
