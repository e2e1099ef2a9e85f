/*
 * Walks the Projects section on a simulated device: the grouped list, its filter and search,
 * refreshing after the backend changes, reselecting the last project, and a project's details with
 * the offline toggle, documents and linked address. Projects come from a projects.xml in the
 * backend folder, which the first test edits between refreshes.
 */
using System.IO;
using System.Linq;
using ValriVio.Tests.Device;
using Xunit;

namespace ValriVio.Tests
{
    /// <summary>The Projects section behind the stored sign-in, as a user runs it.</summary>
    public class ProjectsTests
    {
        [Fact]
        public void ProjectList_GroupsFiltersRefreshesAndReselectsTheLastProject()
        {
            using var device = new DeviceSession().SignedInAs("amuster", "MUSTERBAU");
            device.Start();
            // The list is ready once a known project shows.
            var screen = device.Wait("22031 - Sanierung Brücke Aabach");
            Assert.Contains("group \"DUE\"", screen);
            // Carriage returns are dropped so the expected indent and item index on the next line
            // match whatever line endings are used; an expanded group lists its items directly
            // under it.
            Assert.Contains("group \"Wohnbauten\" expanded\n      [14] item \"23014 - MFH Sonnenhalde, 12 Wohnungen\"", screen.Replace("\r", ""));

            device.Send("tap All projects");
            // Filtering to active main projects leaves two items, and the summary counts items and
            // groups separately.
            screen = device.Send("answer Active main projects");
            Assert.Contains("24001 - Erweiterung Schulhaus Seewil", screen);
            Assert.Contains("(2 items, 4 groups)", screen);
            Assert.DoesNotContain("24002", screen);

            // Typing Riet into element 6 narrows the list to one item.
            screen = device.Send("type 6 Riet");
            Assert.Contains("(1 items, 2 groups)", screen);

            var xml = Path.Combine(device.BackendFolder, "domains", "MUSTERBAU", "projects.xml");
            // Replacing text up to the closing tag's < changes only the name text, and the new
            // name shows after the refresh.
            File.WriteAllText(xml, File.ReadAllText(xml).Replace("Gewerbehalle Riet<", "Gewerbehalle Riet Nord<"));
            device.Send("refresh");
            device.Wait("24005 - Gewerbehalle Riet Nord");

            device.Send("tap 24005");
            device.Wait("ProjectDetailsPhonePage");
            device.Send("tap Addresses");
            device.Wait("detail: AddressesPage");
            // Returning to Projects from another section reopens the project selected last.
            device.Send("tap Projects");
            screen = device.Wait("ProjectDetailsPhonePage");
            Assert.Contains("Label \"24005 - Gewerbehalle Riet Nord\"", screen);
        }

        [Fact]
        public void ProjectDetails_ShowSections_KeepOffline_OpenDocumentsAndAddress()
        {
            using var device = new DeviceSession().SignedInAs("amuster", "MUSTERBAU");
            device.Start();
            device.Wait("24002 - Neubau Turnhalle Seewil");
            device.Send("tap 24002");
            var screen = device.Wait("Label \"Bauherr\"");
            Assert.Contains("Label \"SEEWIL-SCHULE\"", screen);
            // The client label takes taps, which is used below to reach the address.
            Assert.Contains("[8] Label \"Bauherr\" (tap)", screen);
            // The screen escapes newlines in text as \n, hence the doubled backslash.
            Assert.Contains("24001 Erweiterung Schulhaus Seewil\\nProjektname: Schulhaus Seewil", screen);

            // f019 is the offline toggle; f07c and then Documents open the browser titled with the
            // project.
            device.Send("tap icon f019");
            device.Send("tap icon f07c");
            device.Send("tap Documents");
            screen = device.Wait("AddressDocumentsBrowserPage");
            Assert.Contains("title: 24002 - Neubau Turnhalle Seewil", screen);
            device.Wait("item \"Offerte Turnhalle.txt");

            device.Send("back");
            device.Send("tap icon f552");
            device.Send("tap Bauherr");
            screen = device.Wait("AddressDetailsPhonePage");
            Assert.Contains("Label \"Gemeinde Seewil  Bauverwaltung\"", screen);
            // Kept offline: the sync has fetched the project's documents to the device.
            Assert.Contains("Offerte Turnhalle.txt", Directory.EnumerateFiles(device.DataFolder, "*", SearchOption.AllDirectories).Select(Path.GetFileName));
        }
    }
}
