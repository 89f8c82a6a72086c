/*
 * Builds a fresh fingerprint library per test in its own temporary folder and makes that the
 * current folder. It also gives tests ways to drive the main window against it and to read back
 * what the program left behind. A test writes fingerprints, templates and files, calls Show (or
 * Start for only the startup check), queues dialog answers and clicks buttons. It then inspects
 * the rows, the saved setup DCO and SQL results. Dispose closes the window and deletes the folder.
 * The constructor changes the process-wide current folder and Start sets the static
 * Program.FMTContext, so the assembly attribute turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Fingerprint_Maintenance_Tool;
using Mono.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fingerprint_Maintenance_Tool.Tests
{
    /// <summary>
    /// A fingerprint library of the application APT in a folder of its own, which becomes the
    /// current folder: APT.app (naming Settings.ini), Settings.ini, the setup DCO Setup.xml,
    /// the fingerprint folder fp, the backup folder backup and the database fp.db.
    /// </summary>
    internal sealed class Library : IDisposable
    {
        /// <summary>
        /// Captured before the constructor moves into Dir, so Dispose can return the process to it.
        /// </summary>
        private readonly string previousDirectory = Directory.GetCurrentDirectory();

        public readonly string Dir;
        public string Fingerprints { get { return Path.Combine(Dir, "fp"); } }
        public string Backup { get { return Path.Combine(Dir, "backup"); } }
        public string SetupDCO { get { return Path.Combine(Dir, "Setup.xml"); } }
        public string Database { get { return Path.Combine(Dir, "fp.db"); } }
        public string Connection { get { return "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + Database + ";Password=Secret7"; } }

        public FMTWorker Worker;
        public Form1 Form;

        public Library(string settings = null, string app = null)
        {
            // A new GUID per library keeps the folders of successive tests apart, even when a
            // delete in Dispose fails.
            Dir = Path.Combine(Path.GetTempPath(), "fmt-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Dir, "fp"));
            Directory.CreateDirectory(Path.Combine(Dir, "backup"));
            // The default setup DCO has four field nodes and no Pos variables. Tests that need
            // positions overwrite it before Show.
            File.WriteAllText(SetupDCO, "<S><F type=\"Name\"><V n=\"Type\">Text</V></F><F type=\"Address\" /><F type=\"Date\" /><F type=\"Amount\" /></S>");
            using (SqliteConnection db = Open())
            using (SqliteCommand schema = new SqliteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Fingerprint.sql")), db))
                schema.ExecuteNonQuery();
            // Settings text from the caller replaces the whole file. Otherwise the file points
            // database, fingerprint, backup and setup DCO at this folder and turns FindFPXMLfiles
            // on.
            File.WriteAllText(Path.Combine(Dir, "Settings.ini"), settings ?? string.Format(
                "[Database]\nFingerprintDatabase={0}\n[Paths]\nFingerprintDirectory={1}\nFingerprintBackupDirectory={2}\nSetupDCO={3}\n[FMT]\nFindFPXMLfiles=true\n",
                Connection, Fingerprints, Backup, SetupDCO));
            File.WriteAllText(Path.Combine(Dir, "APT.app"), "dco_APT\\settingsfile=" + Path.Combine(Dir, "Settings.ini") + "\n" + (app ?? ""));
            // This step must come last. The program finds APT.app through the current folder, so
            // it only sees this library after this line.
            Directory.SetCurrentDirectory(Dir);
        }

        /// <summary>The check that the splash runs at the start.</summary>
        public bool Start(string mode = "/INTERFACE")
        {
            // The worker is published as Program.FMTContext before FindProblems runs. Its result
            // is returned as is.
            Worker = new FMTWorker();
            Program.FMTContext = Worker;
            return Worker.FindProblems(mode);
        }

        /// <summary>Starts, then shows the main window as the program does after the splash.</summary>
        public Form1 Show()
        {
            // A failed startup check fails the test at once, instead of opening a window over a
            // broken library.
            Assert.True(Start());
            Form = new Form1("/INTERFACE");
            Form.Show();
            // Lets the window handle its pending messages before the test reads or clicks its
            // controls.
            Application.DoEvents();
            return Form;
        }

        public T Control<T>(string name) where T : Control
        {
            // Searches nested controls too. Single fails the test when the name is missing or used
            // twice.
            return (T)Form.Controls.Find(name, true).Single();
        }

        public ListView List { get { return Control<ListView>("lvDisplay"); } }

        public void Click(string button)
        {
            Control<Button>(button).PerformClick();
            // Handles the messages the click queued, so its effects are in place when Click
            // returns.
            Application.DoEvents();
        }

        /// <summary>Calls a private handler of the main window, for events that no public member raises.</summary>
        public void Raise(string handler, EventArgs args)
        {
            // The handler must take (sender, args); the window itself is passed as sender.
            typeof(Form1).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Form, new object[] { Form, args });
        }

        /// <summary>
        /// Answers the dialogs that the next click opens, in turn: a text for an input box (null
        /// cancels it), else the text of the message box button to press.
        /// </summary>
        public void Answer(params string[] answers)
        {
            // Answer must be called before the click, because a modal dialog blocks the test
            // thread. Every 200 ms the timer looks for a dialog and answers it, running on the UI
            // thread inside the dialog's message loop.
            Queue<string> queue = new Queue<string>(answers);
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (sender, args) =>
            {
                // Any visible form other than the main window counts as the dialog. With none
                // open, the tick does nothing and waits for the next one.
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form != Form && form.Visible);
                if (dialog == null) return;
                if (queue.Count == 0) { timer.Stop(); return; }
                string answer = queue.Dequeue();
                TextBox input = dialog.Controls.OfType<TextBox>().FirstOrDefault();
                // A dialog with a text box counts as an input box. The answer becomes its text and
                // OK is pressed, or Cancel when the answer is null. For example, Answer("a1",
                // "xy") fills two input boxes in turn.
                if (input != null)
                {
                    input.Text = answer ?? "";
                    answer = answer == null ? "Cancel" : "OK";
                }
                // The dialog must have a button whose text equals the answer exactly, such as
                // "Yes", "No" or "OK".
                dialog.Controls.OfType<Button>().First(button => button.Text == answer).PerformClick();
            };
            timer.Start();
        }

        public List<string[]> Rows()
        {
            // Returns each row as the texts of all its subitems, in the list's current order; the
            // first text is the item's own.
            return List.Items.Cast<ListViewItem>().Select(item => item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()).ToList();
        }

        public void Select(params string[] texts)
        {
            // Every item is set, so items not named are deselected. Matching uses the first
            // column's text.
            foreach (ListViewItem item in List.Items)
                item.Selected = texts.Contains(item.Text);
        }

        public string Fingerprint(string name, string pageType, string hostName, string hostId, params string[] fieldPositions)
        {
            string fields = "";
            // fieldPositions alternates field type and position. For example, ("Name", "1,2,3,4")
            // gives one F element with a Position variable. An odd count throws on the last,
            // unpaired entry.
            for (int i = 0; i < fieldPositions.Length; i += 2)
                fields += "<F type=\"" + fieldPositions[i] + "\"><V n=\"Position\">" + fieldPositions[i + 1] + "</V></F>";
            string path = Path.Combine(Fingerprints, name + ".xml");
            // Writes the layout the import reads: a P page node with HostName and HostID
            // variables, followed by the field nodes. Values are inserted as given, with no XML
            // escaping.
            File.WriteAllText(path, "<S><P type=\"" + pageType + "\"><V n=\"HostName\">" + hostName + "</V><V n=\"HostID\">" + hostId + "</V>" + fields + "</P></S>");
            return path;
        }

        /// <summary>The setup DCO file as saved, without its layout.</summary>
        public string Dco()
        {
            System.Xml.XmlDocument dco = new System.Xml.XmlDocument();
            dco.Load(SetupDCO);
            // Taking the root's OuterXml drops the declaration and layout whitespace. Assertions
            // then depend only on elements, attributes and text.
            return dco.DocumentElement.OuterXml;
        }

        public SqliteConnection Open()
        {
            SqliteConnection db = new SqliteConnection("Data Source=" + Database);
            db.Open();
            return db;
        }

        public List<object[]> Sql(string sql)
        {
            List<object[]> rows = new List<object[]>();
            using (SqliteConnection db = Open())
            using (SqliteCommand command = new SqliteCommand(sql, db))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    // Values arrive as SQLite stores them, so integer columns come back as long.
                    // This is why tests compare against 2L and 6L.
                    reader.GetValues(row);
                    rows.Add(row);
                }
            }
            return rows;
        }

        /// <summary>Inserts a host and a template that points at fp\id.tif and fp\id.cco.</summary>
        public void Template(int id, string hostName, string dateAdded = "", int hits = 0, string lastHit = "")
        {
            // The host takes the template's id, and its RefID is R plus that id, so id 3 gives R3.
            // INSERT OR IGNORE lets later calls reuse page type 1 and any host row that already
            // exists.
            Sql(string.Format("INSERT OR IGNORE INTO Host (hs_HostID, hs_RefName, hs_RefID) VALUES ({0}, '{1}', 'R{0}')", id, hostName));
            Sql("INSERT OR IGNORE INTO PageType (pt_PageTypeID, pt_PageType) VALUES (1, 'Invoice')");
            // Paths use a backslash before the file name, the form the tests also expect for
            // imported templates. The text arguments go into the SQL unescaped.
            Sql(string.Format("INSERT INTO Template (tp_TemplateID, tp_ImagePath, tp_CCOPath, tp_HostID, tp_PageType, tp_Status, tp_DateAdded, tp_HitCount, tp_LastHit) VALUES ({0}, '{1}\\{0}.tif', '{1}\\{0}.cco', {0}, 1, 'New', '{2}', {3}, '{4}')",
                id, Fingerprints, dateAdded, hits, lastHit));
        }

        public void Files(string id, params string[] extensions)
        {
            // Each file's content is its own extension. For example, Files("3", ".tif") writes
            // fp\3.tif holding ".tif", so a test can tell which file ended up where.
            foreach (string extension in extensions)
                File.WriteAllText(Path.Combine(Fingerprints, id + extension), extension);
        }

        public void Dispose()
        {
            // Only one of the two is closed: the window when Show ran, otherwise the worker when
            // only Start ran.
            if (Form != null)
            {
                Form.Close();
                Form.Dispose();
            }
            else if (Worker != null)
            {
                Worker.Close();
            }
            // Restores the earlier current folder. An IOException from the delete is ignored, and
            // the temporary folder is left behind.
            Directory.SetCurrentDirectory(previousDirectory);
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
