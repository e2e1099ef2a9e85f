/*
 * Drives the app's address screens end to end through DeviceSession. Each test calls Open, which
 * builds a fresh session, stores a signed-in user's preferences, starts the device and opens the
 * Addresses list, and optionally one address. The test then sends input lines and checks the
 * printed screens, the recorded intents, the device's log and its SQLite store. No state is shared
 * between tests: every session is disposed by its using block, which also deletes its folders.
 */
using System.IO;
using SQLite;
using ValriVio.Tests.Device;
using Xunit;

namespace ValriVio.Tests
{
    /// <summary>The address jobs, run behind the stored sign-in as a user runs them.</summary>
    public class AddressesTests
    {
        /// <summary>
        /// Company is the address most tests open, and Loaded is the screen text that Open waits
        /// for once an address's details are shown.
        /// </summary>
        const string Company = "Muster Bau AG", Loaded = "Label \"Address\"";

        /// <summary>
        /// With address null, the device stays on the list. With documents false, the stored flag
        /// is flipped before Start so the app reads it at launch.
        /// </summary>
        static DeviceSession Open(string address, string options = "", bool documents = true)
        {
            var device = new DeviceSession().SignedInAs("amuster", "MUSTERBAU");
            var prefs = device.DataFolder + "/.local/share/shared_prefs/default.json";
            // The Replace matches the compact JSON that SignedInAs writes
            // ("ValriVio.v1.IsDocumentsAllowedKey":true). If that text changes, the Replace
            // silently does nothing and the flag stays true.
            if (!documents)
                File.WriteAllText(prefs, File.ReadAllText(prefs).Replace("DocumentsAllowedKey\":true", "DocumentsAllowedKey\":false"));
            device.Start(options);
            device.Send("tap Addresses");
            // The list counts as loaded once this contact's name appears.
            device.Wait("Weber Jonas");
            if (address != null)
            {
                device.Send("tap " + address);
                device.Wait(Loaded);
            }
            return device;
        }

        [Fact]
        public void List_GroupsSortsReloadsSwitchesModesFiltersCollapses()
        {
            using var device = Open(null);
            // The test starts from the seeded data: 26 items in 13 groups, with the first name
            // ordering within a surname ("Frei Marco" before "Frei Thomas").
            Assert.Contains("List (26 items, 13 groups)", device.Screen);
            Assert.DoesNotContain("Alte Bauunternehmung", device.Screen);
            Assert.Matches("\"Frei Marco\"\\n.*\"Frei Thomas\"", device.Screen);

            // A new contact person and a nameless one in the backend; pull to refresh.
            var file = device.BackendFolder + "/domains/MUSTERBAU/tables/qadress.aqbez.json";
            // Two rows are put at the front of the backend table's rows array by plain text
            // replacement, so the file must contain exactly "\"rows\": [".
            File.WriteAllText(file, File.ReadAllText(file).Replace("\"rows\": [", "\"rows\": [{\"RECID\":20,\"ADRNR\":1001,\"VORNAME\":\"Zora\",\"NAME\":\"Zeller\",\"INAKTIV\":false},{\"RECID\":21,\"ADRNR\":1001,\"NAME\":\"\",\"INAKTIV\":false},"));
            device.Send("refresh");
            // The assertion expects one more item and one more group (27 and 14), so the row with
            // an empty NAME must not show up as an item.
            Assert.Contains("List (27 items, 14 groups)", device.Wait("Zeller Zora"));

            device.Send("tap All contacts");
            // Answering "Staff" to the prompt opened by "All contacts" narrows the list to 4 items
            // in 4 groups.
            Assert.Contains("List (4 items, 4 groups)", device.Send("answer Staff"));
            Assert.Contains("(1 items, 1 groups)", device.Send("type 6 kel"));
            // Tapping the "K" header once collapses the group, leaving no items after it; tapping
            // it again shows "Keller Ben" again.
            Assert.Contains("group \"K\" collapsed\n--- end", device.Send("tap K"));
            Assert.Contains("item \"Keller Ben\"", device.Send("tap K"));
            // A filter that matches nothing prints no group count and no rows.
            Assert.Contains("List (0 items)\n--- end", device.Send("type 6 zzz"));
        }

        [Fact]
        public void Details_ShowSectionsMapAndLicensedDocumentsTab()
        {
            // The first session expects the sections, the picture, and a static map URL with the
            // address joined by encoded commas; it also expects the icon f07c to open the
            // documents.
            using (var device = Open(Company))
            {
                foreach (var text in new[] { "cachedImagePicture\" \"(stream)", "+41 44 820 11 00", "Rahmenvertrag 2024", "Frau Anna Muster", "24001 Erweiterung",
                    "https://maps.googleapis.com/maps/api/staticmap?center=Industriestrasse 12%2C Postfach 220%2C 8600 Dübendorf&zoom=16&size=328x160" })
                    Assert.Contains(text, device.Screen);
                device.Send("tap icon f07c");
                device.Wait("Offerte 2024-031.pdf");
            }

            // With documents disallowed, the same address shows no f07c icon.
            using (var device = Open(Company, documents: false))
                Assert.DoesNotContain("icon f07c", device.Screen);
        }

        [Fact]
        public void DetailValues_StartDialMailViewAndGeoIntents()
        {
            using var device = Open(Company);
            foreach (var value in new[] { "+41 44 820 11 00", "info@musterbau.example", "www.musterbau.example", "Industriestrasse 12" })
                device.Send("tap " + value);
            var intents = device.Send("intents");
            foreach (var intent in new[] { "DIAL tel:+41 44 820 11 00", "EMAIL=info@musterbau.example", "VIEW http://www.musterbau.example", "VIEW geo:0,0?q=Industriestrasse%2012%2C%20Postfach%20220%2C%208600%20D%C3%BCbendorf" })
                Assert.Contains(intent, intents);
        }

        [Fact]
        public void RelatedRecords_ReloadPaneAndListSelection_ProjectOpensProjects()
        {
            // The width option sets the device to 800 dp. Each tap on a related record is then
            // checked by which list item the next screen marks as selected.
            using var device = Open(Company, "--width-dp 800");
            device.Send("tap Frau Anna Muster");
            Assert.Contains("item \"Muster Anna\" (selected)", device.Wait("Label \"Muster Anna \""));
            device.Send("tap Industriestrasse 12, 8600");
            Assert.Contains("item \"Muster Bau AG  Generalunternehmung\" (selected)", device.Wait(Loaded));
            device.Send("tap 24001 Erweiterung");
            Assert.Contains("item \"24001 - Erweiterung Schulhaus Seewil\" (selected)", device.Wait("detail: ProjectsPage"));
        }

        [Fact]
        public void OfflineToggle_StoresFlagAndSyncs_DetailsAndDocumentsOpenOffline()
        {
            using var device = Open("Gemeinde Seewil");
            device.Send("tap icon f019");
            var log = File.ReadAllText(device.DataFolder + "/logcat.txt");
            // Only the log after the sync page last closed is checked, so its final state must be
            // a full bar and "1 / 1".
            Assert.Contains("ProgressBar 100%\n  Label \"1 / 1\"", log[log.LastIndexOf("closed: OfflineCacheSyncPage")..]);
            // The sync must leave exactly one live cache setting for this address's model id.
            using (var db = new SQLiteConnection(device.DataFolder + "/files/localstore.sqlite"))
                Assert.Equal(1, db.ExecuteScalar<int>("select count(*) from api_cache_settings_v1 where MODEL_ID = ? and MODEL_IS_REMOVED = 0", "6"));

            device.Send("back");
            // With the network off, the details and the document list must still load from what
            // the sync stored.
            device.Send("network off");
            device.Send("tap Gemeinde Seewil");
            device.Wait(Loaded);
            device.Send("tap icon f07c");
            device.Wait("Protokoll Bausitzung 1.txt");
            device.Send("tap Protokoll Bausitzung 1.txt");
            Assert.Contains("VIEW content://ch.seldenor.valrivioapp.documents/document/root%3Aadressen%5C1006%5CProtokoll%20", device.Send("intents"));
        }
    }
}
