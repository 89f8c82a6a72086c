/*
 * Tests the summary list view, using a helper that seeds three templates, shows the form and
 * clicks Analyze before each test reads the rows back. A FilteredSummary key in Settings.ini
 * supplies the query that replaces the default one. Clicking a column header sorts the rows by
 * that column's text, and clicking it again reverses the order.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Fingerprint_Maintenance_Tool.Tests
{
    public class SummaryTests
    {
        /// <summary>
        /// An empty FilteredSummary value is the default and leaves the default query in use.
        /// </summary>
        private static Library LibraryWithHits(string filteredSummary = "")
        {
            Library library = new Library();
            File.AppendAllText(Path.Combine(library.Dir, "Settings.ini"), "FilteredSummary=" + filteredSummary + "\n");
            library.Template(1, "Acme", DateTime.Today.AddDays(-60).ToShortDateString(), 42, "12/01/2026");
            library.Template(2, "Globex", "", 7);
            library.Template(3, "Initech", DateTime.Today.AddDays(-10).ToShortDateString(), 1234567);
            library.Show();
            library.Click("btnAnalyze");
            return library;
        }

        [Fact]
        public void ShowSummaryListsTheHitsOfEachTemplate()
        {
            using (Library library = LibraryWithHits())
            {
                string[][] rows = library.Rows().OrderBy(row => row[0]).ToArray();

                // Hit counts are padded with zeros to six digits, so 42 becomes "000042".
                Assert.Equal(new[] { "1", DateTime.Today.AddDays(-60).ToShortDateString(), "000042", "12/01/2026" }, rows[0].Take(4));
                Assert.InRange(float.Parse(rows[0][4], CultureInfo.CurrentCulture), 20.6f, 21.0f);
                Assert.Equal(8, rows[0][4].Length);
                Assert.Equal("Acme", rows[0][5]);
                // A template with no date added shows empty last-hit and fifth columns.
                Assert.Equal(new[] { "2", "", "000007", "", "", "Globex" }, rows[1]);
                // 1234567 shows as "234567", so only the last six digits are kept.
                Assert.Equal("234567", rows[2][2]);
            }
        }

        [Fact]
        public void ShowSummaryRunsTheFilteredSummaryQueryOfSettingsIni()
        {
            // The condition tp_HitCount < 10 keeps only Globex's template, which has 7 hits.
            string query = "Select Template.tp_TemplateID,Template.tp_DateAdded,Template.tp_HitCount,Template.tp_LastHit,Host.hs_RefName FROM Template,Host WHERE host.hs_HostID = Template.tp_HostID AND tp_HitCount < 10";
            using (Library library = LibraryWithHits(query))
            {
                Assert.Equal(new[] { "2" }, library.Rows().Select(row => row[0]));
            }
        }

        [Fact]
        public void AColumnHeaderSortsByItsTextAndASecondClickReverses()
        {
            using (Library library = LibraryWithHits())
            {
                // The padded texts "000007", "000042" and "234567" sort as templates 2, 1, 3, and
                // the second click gives 3, 1, 2.
                library.Raise("lvDisplay_ColumnClick", new ColumnClickEventArgs(2));
                Assert.Equal(new[] { "2", "1", "3" }, library.Rows().Select(row => row[0]));

                library.Raise("lvDisplay_ColumnClick", new ColumnClickEventArgs(2));
                Assert.Equal(new[] { "3", "1", "2" }, library.Rows().Select(row => row[0]));

                // A different column starts ascending again, and Acme, Globex and Initech give 1,
                // 2, 3.
                library.Raise("lvDisplay_ColumnClick", new ColumnClickEventArgs(5));
                Assert.Equal(new[] { "1", "2", "3" }, library.Rows().Select(row => row[0]));
            }
        }
    }
}
