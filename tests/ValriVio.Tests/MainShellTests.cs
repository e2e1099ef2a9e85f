/*
 * Checks the main page as it opens after a stored sign-in: which section it starts on, switching
 * sections through the menu and toolbars, changing the domain, and hiding remote support.
 * Preferences live in a JSON file in the device data folder, with keys that carry a version and
 * the domain. Tests write that file before Start to set the starting section, and read it
 * afterwards to see what the app stored.
 */
using System.IO;
using System.Text.Json.Nodes;
using ValriVio.Tests.Device;
using Xunit;

namespace ValriVio.Tests
{
    /// <summary>The main page behind a stored sign-in: start, sections, domain change, remote support.</summary>
    public class MainShellTests
    {
        static string PrefsPath(DeviceSession device) => Path.Combine(device.DataFolder, ".local", "share", "shared_prefs", "default.json");

        static JsonNode Prefs(DeviceSession device) => JsonNode.Parse(File.ReadAllText(PrefsPath(device)));

        [Fact]
        public void StoredSignIn_OpensMainPage_OnTheLastOpenedSection()
        {
            using var device = new DeviceSession().SignedInAs("amuster", "MUSTERBAU");
            var prefs = Prefs(device);
            // It is written before Start, so the app reads it while opening.
            prefs["ValriVio.v2.LastOpenedMenuKey.MUSTERBAU"] = 1; // Addresses
            File.WriteAllText(PrefsPath(device), prefs.ToJsonString());

            Assert.Contains("page: MainPage (master/detail) detail: AddressesPage", device.Start());
            Assert.Contains("item \"Addresses\" (highlighted)", device.Send("tap (menu)"));
        }

        [Fact]
        public void MenuAndToolbars_SwitchSections_AndRememberTheLast()
        {
            using var device = new DeviceSession().SignedInAs("amuster", "MUSTERBAU");
            Assert.Contains("detail: ProjectsPage", device.Start());

            device.Send("tap (menu)");
            Assert.Contains("detail: AddressesPage", device.Send("tap Addresses"));
            // Choosing a section stores its key for the domain right away.
            Assert.Equal(1, (int)Prefs(device)["ValriVio.v2.LastOpenedMenuKey.MUSTERBAU"]);

            Assert.Contains("detail: ProjectsPage", device.Send("tap Projects"));
            Assert.Contains("ProjectDetailsPhonePage", device.Send("tap 24001 - Erweiterung"));
            // Tapping Addresses from a project's details page swaps the detail and also moves the
            // menu highlight.
            Assert.Contains("detail: AddressesPage", device.Send("tap Addresses"));
            Assert.Contains("item \"Addresses\" (highlighted)", device.Send("tap (menu)"));

            Assert.Contains("detail: SettingsPage", device.Send("tap Settings"));
            // After Settings is opened, the stored key reads 0.
            Assert.Equal(0, (int)Prefs(device)["ValriVio.v2.LastOpenedMenuKey.MUSTERBAU"]);
        }

        [Fact]
        public void DomainPick_ReloadsFromTheNewDomain_CancelOrFailureKeepsIt()
        {
            using var device = new DeviceSession().SignedInAs("bkeller", "MUSTERBAU");
            device.Start();

            // This user has two domains, offered together with Cancel.
            Assert.Contains("action-sheet \"Choose a domain\" buttons: [MUSTERBAU] [HOLZWERK] [Cancel]", device.Send("tap MUSTERBAU"));
            Assert.Contains("24002 - Neubau Turnhalle", device.Send("answer Cancel"));
            // Cancel keeps both the stored domain and the current project list.
            Assert.Equal("MUSTERBAU", (string)Prefs(device)["ValriVio.v1.SeldenorDomain"]);

            device.Send("network off");
            device.Send("tap MUSTERBAU");
            // With the network off, the switch fails with a toast and the stored domain stays.
            Assert.Contains("toast: \"Cannot change the domain:", device.Send("answer HOLZWERK"));
            Assert.Equal("MUSTERBAU", (string)Prefs(device)["ValriVio.v1.SeldenorDomain"]);

            device.Send("network wifi");
            device.Send("tap MUSTERBAU");
            var screen = device.Send("answer HOLZWERK");
            // Online, the switch reloads the list from the new domain, stores that domain, and
            // also updates the stored user group.
            Assert.Contains("[2] HOLZWERK", screen);
            Assert.Contains("24101 - Elementbau Wohnsiedlung Ried", screen);
            Assert.DoesNotContain("24002", screen);
            Assert.Equal("HOLZWERK", (string)Prefs(device)["ValriVio.v1.SeldenorDomain"]);
            Assert.Equal("LESEN", (string)Prefs(device)["ValriVio.v1.UsergroupMaster"]);
        }

        [Fact]
        public void RemoteSupport_IsHidden_OnSettingsAndLogin()
        {
            using var device = new DeviceSession().SignedInAs("amuster", "MUSTERBAU");
            device.Start();
            device.Send("tap (menu)");
            var screen = device.Send("tap Settings");
            // The newline after (menu) shows that the settings toolbar holds that one item and
            // nothing after it.
            Assert.Contains("toolbar: [1] (menu)\n", screen);

            screen = device.Send("tap Log out");
            Assert.Contains("page: LoginPage", screen);
            // The login page has no toolbar at all, so it has no remote support entry either.
            Assert.DoesNotContain("toolbar:", screen);
            Assert.DoesNotContain("Remote support", screen);
        }
    }
}
