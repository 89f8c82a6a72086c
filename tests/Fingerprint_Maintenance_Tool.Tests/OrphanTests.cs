/*
 * Tests the search for and deletion of orphans. LibraryWithOrphans sets up four cases: a stray 99
 * with an image and an XML but no template, and template 5 without its CCO. It adds a complete
 * template 6 with a Pos6 position, and a Pos77 position with no template or files. Both tests
 * start after Find Orphans has filled the list.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Fingerprint_Maintenance_Tool.Tests
{
    public class OrphanTests
    {
        /// <summary>A stray 99.tif, template 5 without its .cco, and position 77 without a template.</summary>
        private static Library LibraryWithOrphans()
        {
            Library library = new Library();
            library.Files("99", ".tif", ".xml");
            library.Template(5, "Initech");
            library.Files("5", ".tif");
            library.Template(6, "Acme");
            library.Files("6", ".tif", ".cco");
            File.WriteAllText(library.SetupDCO, "<S><F type=\"Name\"><V n=\"Pos6\">1,1,1,1</V></F><F type=\"Amount\"><V n=\"Pos77\">2,2,2,2</V></F></S>");
            library.Show();
            library.Click("btnFindOrphans");
            return library;
        }

        [Fact]
        public void FindOrphansMarksWhatEachOrphanLacks()
        {
            using (Library library = LibraryWithOrphans())
            {
                string[][] rows = library.Rows().OrderBy(row => row[0]).ToArray();

                // Each row is the id followed by marks, with X where something is lacking. A
                // template's host name comes last. Template 6 lacks nothing, so it is not listed.
                Assert.Equal(new[] { "5", "", "X", "X", "", "X", "Initech" }, rows[0]);
                Assert.Equal(new[] { "77", "X", "X", "X", "X", "" }, rows[1]);
                Assert.Equal(new[] { "99", "", "X", "", "X", "X" }, rows[2]);
                Assert.Equal(3, rows.Length);
            }
        }

        [Fact]
        public void DeleteSelectedRemovesTheFilesTheTemplateAndThePositions()
        {
            using (Library library = LibraryWithOrphans())
            {
                // A template orphan and a position-only orphan are deleted in one click.
                library.Select("5", "77");

                library.Click("btnDeleteSelected");

                Assert.Equal(new[] { "99" }, library.Rows().Select(row => row[0]));
                Assert.False(File.Exists(Path.Combine(library.Fingerprints, "5.tif")));
                // Template 5's row is gone, and template 6 remains the only one.
                Assert.Equal(new object[] { 6L }, library.Sql("SELECT tp_TemplateID FROM Template").Single());
                // Pos77 is removed, leaving the Amount field as an empty element, and Pos6 is
                // untouched.
                Assert.Equal("<S><F type=\"Name\"><V n=\"Pos6\">1,1,1,1</V></F><F type=\"Amount\"></F></S>", library.Dco());
            }
        }
    }
}
