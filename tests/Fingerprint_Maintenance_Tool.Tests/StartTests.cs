/*
 * Tests the tool's startup through a disposable Library fixture by showing its form, calling Start
 * with "/SWEEP", clicking Connect and closing the window. Each test builds its own Library inside
 * a using block. The FMT Backup folder under the temp path is shared by every run and holds the
 * log and the SetupDCO backups, so tests compare it before and after instead of expecting it to be
 * empty.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Fingerprint_Maintenance_Tool.Tests
{
    public class StartTests
    {
        /// <summary>
        /// This path does not depend on the Library, so files here can outlive any single test.
        /// </summary>
        private static readonly string FmtBackup = Path.Combine(Path.GetTempPath(), "IBM", "FMT Backup");

        [Fact]
        public void StartShowsTheSettingsOfSettingsIniWithThePasswordMasked()
        {
            using (Library library = new Library())
            {
                Directory.CreateDirectory(FmtBackup);
                // The log text includes library.Dir, which makes it unique to this run, so the
                // assertion on the rotated .bak copy can match this exact log.
                File.WriteAllText(Path.Combine(FmtBackup, "FMT.log"), "earlier log of " + library.Dir);
                // These are the backups that existed before Show, so the new backup can be found
                // by difference afterwards.
                string[] backups = Directory.GetFiles(FmtBackup, "SetupDCO.Backup.*.xml");

                library.Show();

                // The label shows the connection string in lower case with the password replaced
                // by asterisks.
                Assert.Equal("provider=microsoft.ace.oledb.12.0;data source=" + library.Database.ToLower() + ";password=******", library.Control<Label>("lblFingerprintDatabase").Text);
                Assert.Equal(library.Fingerprints, library.Control<Label>("lblFingerprintDirectory").Text);
                Assert.Equal(library.Backup, library.Control<Label>("lblBackupDirectory").Text);
                Assert.Equal(library.SetupDCO, library.Control<Label>("lblSetupDCO").Text);
                Assert.True(library.Control<Button>("btnFindFPXMLFiles").Enabled);
                Assert.True(File.Exists(Path.Combine(FmtBackup, "FMT.log")));
                Assert.Contains(Directory.GetFiles(FmtBackup, "FMT.log.*.bak"), log => File.ReadAllText(log) == "earlier log of " + library.Dir);
                // Single fails if the start produced no new backup or more than one.
                string backup = Directory.GetFiles(FmtBackup, "SetupDCO.Backup.*.xml").Except(backups).Single();
                Assert.Equal(File.ReadAllText(library.SetupDCO), File.ReadAllText(backup));
            }
        }

        [Fact]
        public void StartReadsTheApplicationFileWhenSettingsIniIsEmpty()
        {
            // Settings.ini is empty, and the second argument gives the lines start must fall back
            // to, such as the connection string after "cs=" and relative paths for the fingerprint
            // directory and SetupDCO.
            using (Library library = new Library("", "dco_APT\\fingerprintconn:cs=Data Source=fp.db\nfingerprint=fp\ndco_APT\\setupdco=Setup.xml\n"))
            {
                Assert.True(library.Start("/SWEEP"));

                Assert.Equal("Data Source=fp.db", library.Worker.GetDBConnection());
                Assert.Equal(library.Fingerprints, library.Worker.GetFPDirectory());
                // The backup directory is the "Fingerprint Backup" folder inside the fingerprint
                // directory, and start creates it.
                Assert.Equal(Path.Combine(library.Fingerprints, "Fingerprint Backup"), library.Worker.GetFPBackupDirectory());
                Assert.True(Directory.Exists(library.Worker.GetFPBackupDirectory()));
                Assert.Equal(library.SetupDCO, library.Worker.GetSetupDCOPath());
            }
        }

        /// <summary>
        /// Each case deletes one configured path, and "fp" is the fingerprint directory, which is
        /// why a directory delete is chosen for it.
        /// </summary>
        [Theory]
        [InlineData("Setup.xml")]
        [InlineData("Settings.ini")]
        [InlineData("fp.db")]
        [InlineData("fp")]
        public void StartEndsWhenAConfiguredFileIsMissing(string missing)
        {
            using (Library library = new Library())
            {
                string path = Path.Combine(library.Dir, missing);
                if (Directory.Exists(path)) Directory.Delete(path); else File.Delete(path);

                Assert.False(library.Start("/SWEEP"));
                // A failed start leaves the settings marked as not loaded.
                Assert.False(library.Worker.IsINILoaded());
            }
        }

        [Fact]
        public void ConnectChecksTheConfigurationAgain()
        {
            using (Library library = new Library())
            {
                library.Show();
                string settings = Path.Combine(library.Dir, "Settings.ini");
                // FindFPXMLfiles is changed only after the form is shown, so the disabled Find
                // button proves that Connect reads Settings.ini again.
                File.WriteAllText(settings, File.ReadAllText(settings).Replace("FindFPXMLfiles=true", "FindFPXMLfiles=false"));

                library.Click("btnConnect");

                Assert.False(library.Control<Button>("btnConnect").Enabled);
                Assert.False(library.Control<Button>("btnFindFPXMLFiles").Enabled);
                Assert.Equal(library.SetupDCO, library.Control<Label>("lblSetupDCO").Text);
            }
        }

        [Fact]
        public void ClosingTheWindowUnlocksTheSetupDCOAndClosesTheLog()
        {
            using (Library library = new Library())
            {
                library.Show();
                // The lock file beside SetupDCO exists only while the form is open.
                Assert.True(File.Exists(library.SetupDCO + ".lock"));

                library.Form.Close();
                library.Form = null;

                Assert.False(File.Exists(library.SetupDCO + ".lock"));
                // Closing writes "Method: Close." as the log's last line.
                Assert.Equal("Method: Close.", File.ReadAllLines(Path.Combine(FmtBackup, "FMT.log")).Last());
            }
        }
    }
}
