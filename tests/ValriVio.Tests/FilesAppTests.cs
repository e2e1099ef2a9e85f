/*
 * Plays the system Files app against the app's documents provider through the device's files
 * commands, which list roots and folders, search, fetch thumbnails, and read, write, create,
 * rename and delete documents. An item appears there only after it is switched to offline, so each
 * test first opens an address or project and turns its toggle on. Results are checked in the
 * provider's row output and in the backend folder. Writes reach the backend asynchronously, so
 * Until polls the real clock. Offline writes stay in the device's download cache until wifi
 * returns.
 */
using System;
using System.IO;
using System.Threading;
using SkiaSharp;
using ValriVio.Tests.Device;
using Xunit;

namespace ValriVio.Tests
{
    /// <summary>The system's Files app on the app's DocumentsProvider, behind the stored sign-in.</summary>
    public class FilesAppTests
    {
        /// <summary>Opens an address or project of the list shown as a user does and turns its offline toggle on (the header's download icon).</summary>
        static void MakeOffline(DeviceSession device, string item)
        {
            // Quotes the item so that a name with spaces is one argument; back returns to the list
            // for the next item.
            device.Send("tap \"" + item + "\"");
            device.Send("tap \"icon f019\"");
            device.Send("back");
        }

        static void Until(Func<bool> done)
        {
            // Checks before each sleep, so a condition that already holds returns at once; after
            // about ten seconds of 100 ms polls the test fails.
            for (var end = DateTime.UtcNow.AddSeconds(10); !done(); Thread.Sleep(100))
                Assert.True(DateTime.UtcNow < end, "never happened");
        }

        [Fact]
        public void BrowseAndSearch_OfflineItems_WhileSignedIn()
        {
            using var device = new DeviceSession().SignedInAs("amuster", "MUSTERBAU");
            device.Start();
            Assert.Contains("document_id=\"root:\"", device.Send("files roots"));
            // Nothing is offline yet, so the projects root has no rows.
            Assert.Contains("root:projekte: 0 rows", device.Send("files ls root:projekte"));

            MakeOffline(device, "24001 - Erweiterung Schulhaus Seewil");
            device.Send("tap Addresses");
            MakeOffline(device, "Gemeinde Seewil");
            // Ids join the root and the item number with a backslash.
            Assert.Contains(@"document_id=""root:projekte\24001""", device.Send("files ls root:projekte"));
            Assert.Contains(@"document_id=""root:adressen\1006""", device.Send("files ls root:adressen"));
            Assert.Contains(@"_display_name=""Fassade Süd.jpg""", device.Send(@"files ls root:projekte\24001\Fotos"));
            Assert.Contains(@"root:adressen\1006\Protokoll Bausitzung 1.txt", device.Send("files search root Protokoll"));

            // Asked twice, the second time from the device's image cache.
            foreach (var name in new[] { "thumb1.png", "thumb2.png" })
            {
                // Both requests must give a 160 by 200 bitmap, written to a path outside device
                // storage.
                var thumb = Path.Combine(device.DataFolder, "..", name);
                device.Send($@"files thumb ""root:projekte\24001\Fotos\Fassade Süd.jpg"" ""{thumb}""");
                using var picture = SKBitmap.Decode(thumb);
                Assert.Equal((160, 200), (picture.Width, picture.Height));
            }

            device.Send("tap menu");
            device.Send("tap Settings");
            device.Send("tap \"Log out\"");
            // After logging out, the provider offers no roots at all.
            Assert.Contains("roots: 0 rows", device.Send("files roots"));
        }

        [Fact]
        public void OpenWriteCreateRenameDelete_ReachTheBackend()
        {
            using var device = new DeviceSession().SignedInAs("amuster", "MUSTERBAU");
            device.Start();
            device.Send("tap Addresses");
            MakeOffline(device, "Gemeinde Seewil");
            var folder = Path.Combine(device.BackendFolder, "domains", "MUSTERBAU", "documents", "adressen", "1006");
            var local = Path.Combine(device.DataFolder, "..", "edit.txt");
            const string doc = @"""root:adressen\1006\Protokoll Bausitzung 1.txt""";

            // read copies the document to a local file, and write sends it back as another app
            // would.
            device.Send($"files read {doc} \"{local}\"");
            Assert.StartsWith("Protokoll Bausitzung", File.ReadAllText(local));
            File.WriteAllText(local, "edited in another app");
            device.Send($"files write {doc} \"{local}\"");
            Until(() => File.ReadAllText(Path.Combine(folder, "Protokoll Bausitzung 1.txt")) == "edited in another app");

            // A new document gets a temp: id and appears in the backend under its name only once
            // content is written to that id.
            Assert.Contains(@"created temp:adressen\1006\neu.txt", device.Send(@"files create root:adressen\1006 text/plain neu.txt"));
            device.Send($@"files write temp:adressen\1006\neu.txt ""{local}""");
            Until(() => File.Exists(Path.Combine(folder, "neu.txt")));

            var renamed = device.Send(@"files rename root:adressen\1006\neu.txt alt.txt");
            // Rename and delete report a notification for the parent folder's id, trailing
            // backslash included.
            Assert.Contains(@"notified root:adressen\1006\", renamed);
            Assert.True(File.Exists(Path.Combine(folder, "alt.txt")) && !File.Exists(Path.Combine(folder, "neu.txt")));
            Assert.Contains(@"notified root:adressen\1006\", device.Send(@"files delete root:adressen\1006\alt.txt"));
            Assert.False(File.Exists(Path.Combine(folder, "alt.txt")));

            // Offline, the change is kept on the device and uploaded when the network returns.
            device.Send("network off");
            File.WriteAllText(local, "edited offline");
            device.Send($"files write {doc} \"{local}\"");
            // The offline write lands in the Downloads cache, in a folder named by the
            // backslash-joined remote path, while the backend still holds the earlier text.
            Until(() => File.ReadAllText(Path.Combine(device.DataFolder, "files", "Downloads", @"adressen\1006\", "Protokoll Bausitzung 1.txt")) == "edited offline");
            Assert.Equal("edited in another app", File.ReadAllText(Path.Combine(folder, "Protokoll Bausitzung 1.txt")));
            device.Send("network wifi");
            Until(() => File.ReadAllText(Path.Combine(folder, "Protokoll Bausitzung 1.txt")) == "edited offline");
        }
    }
}
