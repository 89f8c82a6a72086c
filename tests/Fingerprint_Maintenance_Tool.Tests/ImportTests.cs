/*
 * Tests the import side: listing fingerprint XML files, selecting rows, adding them to the setup
 * DCO and database, and the /sweep mode that imports without a window. A file named by a number
 * puts its positions under that number. A file named otherwise is given the next free template id,
 * and its image and CCO are renamed to match. Each test builds its own Library, so the files,
 * database rows and setup DCO start fresh.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Fingerprint_Maintenance_Tool.Tests
{
    public class ImportTests
    {
        [Fact]
        public void FindFPXMLFilesListsEachFileWithItsHost()
        {
            using (Library library = new Library())
            {
                library.Fingerprint("12", "Invoice", "Acme", "1001", "Name", "1,2,3,4");
                // This file's host is expected to show as Auto in both host columns.
                library.Fingerprint("AB7", "Invoice", "Missing", "", "Name", "1,2,3,4");
                library.Show();

                library.Click("btnFindFPXMLFiles");

                // The rows are sorted here so the assertions do not depend on the list's display
                // order.
                string[][] rows = library.Rows().OrderBy(row => row[0]).ToArray();
                Assert.Equal(2, rows.Length);
                Assert.Equal(new[] { "12.xml", "1001", "Acme" }, rows[0].Take(3));
                Assert.Equal(new[] { "AB7.xml", "Auto", "Auto" }, rows[1].Take(3));
                // The fourth column is the file's creation date, in the short date format of the
                // current culture.
                Assert.Equal(File.GetCreationTime(Path.Combine(library.Fingerprints, "12.xml")).ToShortDateString(), rows[0][3]);
            }
        }

        [Fact]
        public void FindFPXMLFilesIsDisabledBySettingsIni()
        {
            using (Library library = new Library())
            {
                // Rewrites the generated Settings.ini with FindFPXMLfiles=False before Show, so
                // the startup check reads the off value.
                File.WriteAllText(Path.Combine(library.Dir, "Settings.ini"), File.ReadAllText(Path.Combine(library.Dir, "Settings.ini")).Replace("FindFPXMLfiles=true", "FindFPXMLfiles=False"));
                library.Show();

                Assert.False(library.Control<Button>("btnFindFPXMLFiles").Enabled);
            }
        }

        [Fact]
        public void SelectAllSelectsEveryRow()
        {
            using (Library library = new Library())
            {
                library.Fingerprint("12", "Invoice", "Acme", "1001");
                library.Fingerprint("13", "Invoice", "Acme", "1001");
                library.Show();
                library.Click("btnFindFPXMLFiles");

                library.Click("btnSelectAll");

                Assert.Equal(2, library.List.SelectedItems.Count);
            }
        }

        [Fact]
        public void AddSelectedPutsANumericFileIntoTheSetupDCOAndKeepsAnExistingPosition()
        {
            using (Library library = new Library())
            {
                File.WriteAllText(library.SetupDCO, "<S><F type=\"Name\"><V n=\"Pos12\">9,9,9,9</V></F><F type=\"Date\" /><F type=\"Amount\" /></S>");
                library.Fingerprint("12", "Invoice", "Acme", "1001", "Name", "1,2,3,4", "Date", "0,0,0,0", "Amount", "5,6,7,8");
                // An earlier backup named 12.xml already exists. The file moved to the backup
                // folder must therefore land as 12.1.xml.
                File.WriteAllText(Path.Combine(library.Backup, "12.xml"), "earlier");
                library.Show();
                library.Click("btnFindFPXMLFiles");
                library.Select("12.xml");

                library.Click("btnAddSelected");

                // The existing Pos12 for Name keeps 9,9,9,9 over the file's 1,2,3,4. The file's
                // 0,0,0,0 adds nothing to Date. Only Amount gains Pos12.
                Assert.Equal("<S><F type=\"Name\"><V n=\"Pos12\">9,9,9,9</V></F><F type=\"Date\" /><F type=\"Amount\"><V n=\"Pos12\">5,6,7,8</V></F></S>", library.Dco());
                Assert.False(File.Exists(Path.Combine(library.Fingerprints, "12.xml")));
                Assert.True(File.Exists(Path.Combine(library.Backup, "12.1.xml")));
                Assert.Empty(library.Rows());
            }
        }

        [Fact]
        public void AddSelectedImportsAnotherLibrarysFileUnderANewId()
        {
            using (Library library = new Library())
            {
                // Template 1 already exists, so the imported file is expected to become template
                // 2.
                library.Template(1, "Acme");
                library.Fingerprint("AB7", "Receipt", "Globex", "2002", "Address", "1,2,3,4");
                library.Files("AB7", ".tif", ".cco");
                library.Show();
                library.Click("btnFindFPXMLFiles");
                library.Select("AB7.xml");

                library.Click("btnAddSelected");

                object[] template = library.Sql("SELECT tp_TemplateID, tp_CCOPath, tp_ImagePath, tp_Status, hs_RefName, hs_RefID, pt_PageType FROM Template, Host, PageType WHERE hs_HostID = tp_HostID AND pt_PageTypeID = tp_PageType AND tp_TemplateID <> 1").Single();
                // The new template takes its host and page type from the file, with status New and
                // paths to the renamed files. SQLite returns the id as a long.
                Assert.Equal(new object[] { 2L, library.Fingerprints + "\\2.cco", library.Fingerprints + "\\2.tif", "New", "Globex", "2002", "Receipt" }, template);
                // Only the renamed .tif and .cco stay in the fingerprint folder. The XML has left
                // it for the backup folder as 2.xml.
                Assert.Equal(new[] { "2.cco", "2.tif" }, Directory.GetFiles(library.Fingerprints).Select(Path.GetFileName).OrderBy(name => name));
                Assert.True(File.Exists(Path.Combine(library.Backup, "2.xml")));
                Assert.Contains("<F type=\"Address\"><V n=\"Pos2\">1,2,3,4</V></F>", library.Dco());
            }
        }

        [Fact]
        public void AddSelectedSavesTheSetupDCOOfTheFilesAddedBeforeTheDatabaseRefusesOne()
        {
            using (Library library = new Library())
            {
                // This trigger makes every insert into Template fail, so any file that needs a new
                // template is refused.
                library.Sql("CREATE TRIGGER Refuse BEFORE INSERT ON Template BEGIN SELECT RAISE(ABORT, 'refused'); END");
                library.Fingerprint("12", "Invoice", "Acme", "1001", "Name", "1,2,3,4");
                library.Fingerprint("AB7", "Receipt", "Globex", "2002", "Date", "5,6,7,8");
                library.Show();
                library.Click("btnFindFPXMLFiles");
                // Sorts the list by file name through the private column-click handler. Select All
                // then adds 12.xml before AB7.xml is refused.
                library.Raise("lvDisplay_ColumnClick", new ColumnClickEventArgs(0));
                library.Click("btnSelectAll");

                library.Click("btnAddSelected");

                // Pos12 reached the saved setup DCO even though the later insert failed. The
                // refused file stays listed.
                Assert.Contains("<V n=\"Pos12\">1,2,3,4</V>", library.Dco());
                Assert.Equal(new[] { "AB7.xml" }, library.Rows().Select(row => row[0]));
            }
        }

        [Fact]
        public void SweepImportsEveryFileWithoutAWindowAndExits()
        {
            using (Library library = new Library())
            {
                library.Fingerprint("12", "Invoice", "Acme", "1001", "Name", "1,2,3,4");
                library.Fingerprint("AB7", "Receipt", "Globex", "2002", "Date", "5,6,7,8");
                library.Files("AB7", ".tif", ".cco");

                // Runs the built program in its own mono process with /sweep. The library folder
                // is the working folder, so the program finds APT.app there.
                ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + typeof(Form1).Assembly.Location + "\" /sweep");
                start.WorkingDirectory = library.Dir;
                start.UseShellExecute = false;
                // Fails the test if the sweep process has not exited within 60 seconds.
                using (Process sweep = Process.Start(start))
                    Assert.True(sweep.WaitForExit(60000));

                // Every XML leaves the fingerprint folder. 12 keeps its number, while AB7 becomes
                // template 1, the only row in Template.
                Assert.Empty(Directory.GetFiles(library.Fingerprints, "*.xml"));
                Assert.Contains("<V n=\"Pos12\">1,2,3,4</V>", library.Dco());
                Assert.Contains("<V n=\"Pos1\">5,6,7,8</V>", library.Dco());
                Assert.Single(library.Sql("SELECT * FROM Template"));
            }
        }
    }
}
