/*
 * Tests exporting fingerprint files and moving field positions from the setup DCO into
 * per-template fingerprint XML. LibraryWithTemplates builds two templates and runs the analysis
 * before any test clicks. Template 3 has an image, a CCO file and Pos3 positions but no XML.
 * Template 4 already has its XML and a Pos4 position. Each test then queues its dialog answers
 * with Answer and clicks a button. It then checks the files written and the setup DCO as saved.
 */
using System.IO;
using Xunit;

namespace Fingerprint_Maintenance_Tool.Tests
{
    public class ExportTests
    {
        /// <summary>
        /// The XML expected for template 3. The page type and host come from its database rows;
        /// Library.Template gives host id 3 the RefID R3. Each Pos3 variable becomes a field with
        /// its value as Position, in the DCO's field order.
        /// </summary>
        private const string BuiltXml = "<S><P type=\"Invoice\"><V n=\"HostName\">Acme</V><V n=\"HostID\">R3</V><F type=\"Name\"><V n=\"Position\">1,2,3,4</V></F><F type=\"Date\"><V n=\"Position\">5,6,7,8</V></F></P></S>";

        private static Library LibraryWithTemplates()
        {
            Library library = new Library();
            library.Template(3, "Acme");
            library.Files("3", ".tif", ".cco");
            library.Template(4, "Globex");
            library.Fingerprint("4", "Invoice", "Globex", "R4", "Name", "9,9,9,9");
            // Pos3 holds template 3's positions and Pos4 holds template 4's. Only template 3 lacks
            // a fingerprint XML, so it is the one these tests expect to be built.
            File.WriteAllText(library.SetupDCO, "<S><F type=\"Name\"><V n=\"Pos3\">1,2,3,4</V><V n=\"Pos4\">9,9,9,9</V></F><F type=\"Date\"><V n=\"Pos3\">5,6,7,8</V></F></S>");
            library.Show();
            library.Click("btnAnalyze");
            return library;
        }

        private static string Xml(string path)
        {
            System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
            xml.Load(path);
            return xml.DocumentElement.OuterXml;
        }

        [Fact]
        public void ExportCopiesTheFilesUnderThePrefixAndBuildsAMissingXml()
        {
            using (Library library = LibraryWithTemplates())
            {
                string export = Path.Combine(library.Fingerprints, "Fingerprint Export");
                // The first export runs with no row selected. Its dialog is answered with OK, and
                // it must not create the export folder.
                library.Answer("OK");
                library.Click("btnExport");
                Assert.False(Directory.Exists(export));

                Directory.CreateDirectory(export);
                // An older file already sits under the target name. The test checks that export
                // keeps it, as XY3.1.tif, rather than overwriting it.
                File.WriteAllText(Path.Combine(export, "XY3.tif"), "earlier");
                library.Select("3");
                // Two input boxes are answered in turn. The exported files come out under the
                // prefix XY, so the typed xy is upper-cased.
                library.Answer("a1", "xy");
                library.Click("btnExport");

                Assert.Equal(".tif", File.ReadAllText(Path.Combine(export, "XY3.tif")));
                Assert.Equal("earlier", File.ReadAllText(Path.Combine(export, "XY3.1.tif")));
                Assert.Equal(".cco", File.ReadAllText(Path.Combine(export, "XY3.cco")));
                // Template 3 had no XML, so the export also builds one. It matches what the DCO
                // move writes.
                Assert.Equal(BuiltXml, Xml(Path.Combine(export, "XY3.xml")));
                // Exporting leaves the Pos3 positions in the setup DCO; only the DCO move takes
                // them out.
                Assert.Contains("Pos3", library.Dco());
            }
        }

        [Fact]
        public void DCOToFPXMLWritesTheMissingXmlAndMovesItsPositionsOutOfTheSetupDCO()
        {
            using (Library library = LibraryWithTemplates())
            {
                // Answering No to the confirmation must write nothing.
                library.Answer("No");
                library.Click("btnDCOToFPXML");
                Assert.False(File.Exists(Path.Combine(library.Fingerprints, "3.xml")));

                library.Answer("Yes");
                library.Click("btnDCOToFPXML");

                Assert.Equal(BuiltXml, Xml(Path.Combine(library.Fingerprints, "3.xml")));
                // Pos3 is removed from each field. Pos4 stays, because its template already had an
                // XML. The Date field is left as an empty element.
                Assert.Equal("<S><F type=\"Name\"><V n=\"Pos4\">9,9,9,9</V></F><F type=\"Date\"></F></S>", library.Dco());
            }
        }

        [Fact]
        public void DCOToFPXMLKeepsThePositionsOfAnXmlThatCannotBeWrittenAndGoesOnPastATemplateWithoutAHost()
        {
            using (Library library = new Library())
            {
                library.Template(3, "Acme");
                library.Template(5, "Globex");
                // Deleting host 5 leaves template 5 without a host, so no XML can be built for it.
                // The move must still go on to template 6.
                library.Sql("DELETE FROM Host WHERE hs_HostID = 5");
                library.Template(6, "Initech");
                // A folder named 3.xml makes writing template 3's XML fail.
                Directory.CreateDirectory(Path.Combine(library.Fingerprints, "3.xml"));
                File.WriteAllText(library.SetupDCO, "<S><F type=\"Name\"><V n=\"Pos3\">1,2,3,4</V><V n=\"Pos6\">6,6,6,6</V></F></S>");
                library.Show();

                // The first answer confirms the move. Each OK then dismisses one of the two
                // messages that follow.
                library.Answer("Yes", "OK", "OK");
                library.Click("btnDCOToFPXML");

                // Pos3 stays because its XML could not be written. Pos6 is removed once 6.xml
                // exists.
                Assert.Equal("<S><F type=\"Name\"><V n=\"Pos3\">1,2,3,4</V></F></S>", library.Dco());
                Assert.True(File.Exists(Path.Combine(library.Fingerprints, "6.xml")));
            }
        }
    }
}
