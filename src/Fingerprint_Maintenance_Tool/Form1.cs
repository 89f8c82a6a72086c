/*
 * Button handlers drive all of the maintenance work, and they share one FMTWorker taken from
 * Program.FMTContext. UpdateFMTInfo copies that worker's paths into labels, and every later
 * handler reads those label texts as the fingerprint, backup and SetupDCO locations, so the labels
 * must be filled before any file work runs. The FPXML listing lets selected .xml files be
 * registered in the SetupDCO and moved to the backup directory. The orphan search cross-checks
 * .tif files, Template database rows and SetupDCO "Pos" entries, the summary shows hit statistics
 * per template, and delete and export act on whichever rows are selected. Each listing handler
 * removes and rebuilds lvDisplay's columns, so the meaning of each subitem index depends on which
 * button ran last.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Data.OleDb;
using System.Xml.XPath;
using DCFilter;
using Ini;
using System.Text.RegularExpressions;
using System.Collections;

namespace Fingerprint_Maintenance_Tool
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Estimated pixels per header character. Each column width is the larger of header length
        /// times this value and a fixed minimum: an 8-character header gives 8 * 9 = 72, so a 105
        /// minimum wins, while a 15-character header gives 135.
        /// </summary>
        const int avePixChar = 9;

        /// <summary>
        /// Filled by AddOrphanSetupDCONodesToList with the numeric ids that follow "Pos" in
        /// SetupDCO V names, then read by btnFindOrphans_Click to mark rows absent from the
        /// SetupDCO. It stays null until an orphan search first gets past loading the SetupDCO, and
        /// after that it is cleared and reused.
        /// </summary>
        ArrayList alDCOList = null;
        /// <summary>
        /// The shared worker that every configuration lookup, database registration, SetupDCO edit,
        /// save and log line goes through.
        /// </summary>
        FMTWorker FMTContext = null;
        /// <summary>
        /// A parsed copy of the SetupDCO that CreateFPXMLforExport reads. btnExport_Click and
        /// btnDCOToFPXML_Click set it to null when they finish, so it is only populated while one
        /// of those handlers runs.
        /// </summary>
        XmlDocument setupDCODoc = null;

      /// <summary>
      /// Comparer installed as lvDisplay's ListViewItemSorter. lvDisplay_ColumnClick changes its
      /// column and direction before each sort.
      /// </summary>
      private ListViewColumnSorter lvwColumnSorter = null;

       

        /// <summary>
        /// The mode string is kept only as lblMode's text. Later code compares that text with
        /// "/INTERFACE" and "/SWEEP" and passes it to FMTContext, so changing the label would
        /// change the behaviour.
        /// </summary>
        public Form1(string ModeStr)
        {
       
            InitializeComponent();
            // Every handler dereferences FMTContext, so Program.FMTContext must already exist when
            // the form is constructed.
            FMTContext = Program.FMTContext;
            lblMode.Text = ModeStr;
            // The sorter is attached after InitializeComponent, because lvDisplay does not exist
            // before that call.
            lvwColumnSorter = new ListViewColumnSorter();
            this.lvDisplay.ListViewItemSorter = lvwColumnSorter;

        }


        /// <summary>
        /// While Connect has not yet been clicked (clicking it disables the button), a worker that
        /// reports no loaded INI ends the application before the form is shown.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            if (btnConnect.Enabled)
            {
                if (!FMTContext.IsINILoaded())
                    Application.Exit();
            }
        }

        /// <summary>
        /// The first click runs the add pass over whatever is selected, and it ends by clicking
        /// btnFindFPXMLFiles, which fills lvDisplay with the .xml files in the fingerprint
        /// directory. The loop then selects every listed row, and the second click registers all of
        /// them.
        /// </summary>
        private void RunCommandLineSweep()
        {
            btnAddSelected.PerformClick();

            WriteLog("Running in //Sweep mode");

            // Mirrors btnSelectAll_Click: the list gets focus before every row is marked selected.
            lvDisplay.Focus();
            for (int i = 0; i < lvDisplay.Items.Count; i++)
            {
                lvDisplay.Items[i].Selected = true;
            }
            btnAddSelected.PerformClick();
        }

        /// <summary>
        /// Shown fires once the form is visible, so the path labels are filled from FMTContext even
        /// if Connect is never clicked.
        /// </summary>
        private void Form1_Shown(object sender, EventArgs e)
        {
            UpdateFMTInfo();
            return;
        }

        /// <summary>
        /// Copies the worker's settings into the labels, and every handler later uses those label
        /// texts as paths. It runs on Shown and again after Connect, and it masks any password
        /// before showing the database connection string.
        /// </summary>
        private void UpdateFMTInfo()
        {
            // The FPXML button is enabled only when the worker allows it.
            btnFindFPXMLFiles.Enabled = FMTContext.EnableFindFPXMLfiles();

            lblCurrentDirectory.Text = FMTContext.GetCurrentDirectory();

            lblFingerprintDatabase.Text = FMTContext.GetDBConnection();
            lblFingerprintDatabase.ForeColor = System.Drawing.Color.Blue;

            //Create a list of strings that might contain keywords that identifier a password
            string ConnString = lblFingerprintDatabase.Text;
            // Lower-casing lets the keyword test catch "PWD" and "Password" as well. When a
            // password is masked, the label shows this lower-cased copy; otherwise it keeps the
            // original text set above.
            ConnString = ConnString.ToLower();
            List<string> KeyWordList = new List<string>();
            KeyWordList.Add("pwd");
            KeyWordList.Add("password");
            string strConnectionString = string.Empty;
            // Connection strings are "key=value" pairs joined by ';', so each element holds one
            // setting.
            string[] strConnStrArr = ConnString.Split(';');

            //If the connection string has a keyword that suggests password then do not display the password
            if (ConnString.Contains(KeyWordList[0]) || ConnString.Contains(KeyWordList[1]))
            {
                //Find the keyword element to find the password to switch out
                foreach(string str in strConnStrArr)
                {
                    // For each element that contains a keyword, the text after its first '=' is
                    // replaced everywhere in the string. For example, "provider=x;user
                    // id=sa;pwd=abc" is shown as "provider=x;user id=sa;pwd=******".
                    if ( str.Contains(KeyWordList[0]) || str.Contains(KeyWordList[1]))
                    {
                        //We found the keyword element.  We want to take the part after the = to use in the regex.
                        string[] eleArr = str.Split('=');
                        // Regex.Escape makes characters such as '.', '+' or '(' in the password
                        // match literally instead of acting as pattern syntax.
                        strConnectionString = System.Text.RegularExpressions.Regex.Replace(ConnString, System.Text.RegularExpressions.Regex.Escape(eleArr[1]), "******");
                        lblFingerprintDatabase.Text = strConnectionString;
                    }
                }
            }

            lblFingerprintDirectory.Text = Utility.SafeString(FMTContext.GetFPDirectory());
            lblFingerprintDirectory.ForeColor = System.Drawing.Color.Blue;

            // The backup directory shown here is where btnAddSelected_Click moves processed .xml
            // files.
            lblBackupDirectory.Text = FMTContext.GetFPBackupDirectory();
            lblBackupDirectory.ForeColor = System.Drawing.Color.Blue;

            // lblSetupDCO's text is only used in messages and log lines about saving the SetupDCO.
            lblSetupDCO.Text = FMTContext.GetSetupDCOPath();
            lblSetupDCO.ForeColor = System.Drawing.Color.Blue;
        }


        /// <summary>
        /// The button is relabelled and disabled first, so the connection check runs once and
        /// Form1_Load's INI test no longer applies.
        /// </summary>
        private void btnConnect_Click(object sender, EventArgs e)
        {
            try
            {
                btnConnect.Text = "Connected";
                btnConnect.Enabled = false;

                // A false return from FindProblems ends the application; only a true return goes
                // on to refresh the labels.
                bool bError = FMTContext.FindProblems(lblMode.Text);

                if (!bError)
                {
                    Application.Exit();
                    return;
                }

                UpdateFMTInfo();
            }
            catch (Exception er)
            {
                // Any failure while connecting is logged, shown to the user, and ends the
                // application.
                WriteLog("btnConnect_Click encountered this exception: " + er.ToString());
                MessageBox.Show(Fingerprint_Maintenance_Tool.Properties.Resources.msgApplicationExit);
                Application.Exit();
            }
        }

        /// <summary>
        /// Each selected row is an .xml file name. A numeric name is treated as a local fingerprint
        /// id. Any other name is first registered in the database under a new id, and its .tif,
        /// .cco and .xml are renamed to that id. Every id is then added to the SetupDCO, and its
        /// .xml is moved to the backup directory. After the loop the SetupDCO is saved once and the
        /// list is rebuilt.
        /// </summary>
        private void btnAddSelected_Click(object sender, EventArgs e)
        {
            try
            {
                string sSourceFile = string.Empty;
                string sDestinationFile = string.Empty;

                WriteLog("****************************ADDING SELECTED******************************");
              

                lblStatus.Text = Fingerprint_Maintenance_Tool.Properties.Resources.statusAddingItems;


                // SelectedItems is a live view of the selection, but nothing in the loop changes
                // the selection, so index i stays valid.
                ListView.SelectedListViewItemCollection SelItemCol = this.lvDisplay.SelectedItems;
                //non sequential selection of the listview items
                for (int i = 0; i < SelItemCol.Count; i++)
                {
                    // Drops the last four characters, which are the ".xml" extension, because the
                    // list shows file names. "1042.xml" gives "1042" and "AB1042.xml" gives
                    // "AB1042".
                    string sCurFPId = SelItemCol[i].Text.Substring(0, SelItemCol[i].Text.Length - 4);

                    WriteLog("");
                    WriteLog("");
                    WriteLog("CURRENT FINGERPRINT ID: " + sCurFPId);

                    bool bChangedID = false;
                    //First check if it is a valid fpxml
                    try
                    {
                        // int.Parse is used only as a test. Success means a local numeric id; any
                        // exception (letters, an empty name, or a value too large for int) sends
                        // the item to the import branch.
                        int.Parse(sCurFPId);
                        WriteLog("Local Fingerprint Detected:" + sCurFPId);
                    }
                    catch
                    {
                        // btnExport_Click names exported files with a two-letter prefix, and that
                        // prefix is what is logged here. An id shorter than two characters throws
                        // here instead, and the outer catch then ends the whole pass.
                        WriteLog("Imported Fingerprint Detected: " + sCurFPId.Substring(0, 2));
                        //We want to save the template.  Save it to the database, out in a file in specific spots and then save the SetupDCO.
                        string sNewFingerprintID = FMTContext.AddFPXMLtoDatabase(sCurFPId);
                        WriteLog("Using assigned FingerprintID: " + sNewFingerprintID);
                        // "*" is the failure value from AddFPXMLtoDatabase. This item and every
                        // later one are skipped; the DCO is still saved and the list refreshed.
                        if (sNewFingerprintID == "*")
                        {
                            WriteLog("ERROR:  Unsuccessful in adding the FPXML " + sCurFPId + " to Database");
                            break;   //fail, can't add to the database
                        }

                        //Delete the destination file if it exists, so that we can copy over the file in it's place.
                        if (File.Exists(lblFingerprintDirectory.Text + "//" + sNewFingerprintID + ".tif"))
                        {
                            // File.Move does not overwrite an existing file, so a stale file
                            // already carrying the new id must be deleted before the rename below
                            // can succeed.
                            string sFileToDelete = DCFilter.DCFilter.CleanPathNL(lblFingerprintDirectory.Text + "//" + sNewFingerprintID + ".tif");
                            File.Delete(sFileToDelete);
                            WriteLog("Deleted File: " + sFileToDelete);
                        }
                        
                        //Move the images out of the upload directory and into the fingerprint directory
                        if (File.Exists(lblFingerprintDirectory.Text + "//" + sCurFPId + ".tif"))
                        {
                            // The image is renamed from the imported name to the database-assigned
                            // id, e.g. "AB1042.tif" becomes "57.tif" when AddFPXMLtoDatabase
                            // returned "57".
                            string sSrcFile = DCFilter.DCFilter.CleanPathNL(lblFingerprintDirectory.Text + "//" + sCurFPId + ".tif");
                            string sDestFile = DCFilter.DCFilter.CleanPathNL(lblFingerprintDirectory.Text + "//" + sNewFingerprintID + ".tif");
                            File.Move(sSrcFile, sDestFile);
                            WriteLog("Moved File: " + sSrcFile + " to " + sDestFile);
                        }
                      

                        //Delete the destination file if it exists, so that we can copy over the file in it's place.
                        if (File.Exists(lblFingerprintDirectory.Text + "//" + sNewFingerprintID + ".cco"))
                        {
                            // The .cco gets the same delete-then-rename treatment as the .tif, so
                            // all three files end up under the new id.
                            string sFileToDelete = DCFilter.DCFilter.CleanPathNL(lblFingerprintDirectory.Text + "//" + sNewFingerprintID + ".cco");
                            File.Delete(sFileToDelete);
                            WriteLog("Deleted File: " + sFileToDelete);
                        }
                        if (File.Exists(lblFingerprintDirectory.Text + "//" + sCurFPId + ".cco"))
                        {
                            string sSrcFile = DCFilter.DCFilter.CleanPathNL(lblFingerprintDirectory.Text + "//" + sCurFPId +  ".cco");
                            string sDestFile = DCFilter.DCFilter.CleanPathNL(lblFingerprintDirectory.Text + "//" + sNewFingerprintID + ".cco");
                            File.Move(sSrcFile, sDestFile);
                            WriteLog("Moved File: " + sSrcFile + " to " + sDestFile);
                        }
                      

                        // The .xml is renamed last. The move to the backup directory further down
                        // then looks for it under the new id.
                        if (File.Exists(lblFingerprintDirectory.Text + "//" + sNewFingerprintID + ".xml"))
                        {
                            string sFileToDelete = DCFilter.DCFilter.CleanPathNL(lblFingerprintDirectory.Text + "//" + sNewFingerprintID + ".xml");
                            File.Delete(sFileToDelete);
                            WriteLog("Deleted File: " + sFileToDelete);
                        }
                        if (File.Exists(lblFingerprintDirectory.Text + "//" + sCurFPId + ".xml"))
                        {
                            string sSrcFile = DCFilter.DCFilter.CleanPathNL(lblFingerprintDirectory.Text + "//" + sCurFPId + ".xml");
                            string sDestFile = DCFilter.DCFilter.CleanPathNL(lblFingerprintDirectory.Text + "//" + sNewFingerprintID + ".xml");
                            File.Move(sSrcFile, sDestFile);
                            WriteLog("Moved File: " + sSrcFile + " to " + sDestFile);
                        }
                        // From here on the item is handled by its database id, both in the
                        // SetupDCO and in the file names.
                        sCurFPId = sNewFingerprintID;

                        bChangedID = true;
                    }

                    //Now we should have a valid fpxml so we're going to add it to the DCO
                    FMTContext.AddFPXMLtoSetupDCO(sCurFPId);


                    //Construct the src and dest file paths
                    sSourceFile = lblFingerprintDirectory.Text + "\\" + SelItemCol[i].Text;
                    // After an import, the file under the original row name no longer exists
                    // because it was renamed above, so the source must use the new id.
                    if (bChangedID)
                    {
                        sSourceFile = lblFingerprintDirectory.Text + "\\" + sCurFPId + ".xml";
                    }
                    // Backup name for a local id: "<fingerprint dir>\1042.xml" goes to "<backup
                    // dir>\1042.xml".
                    sDestinationFile = lblBackupDirectory.Text + "\\" + SelItemCol[i].Text;
                    if (bChangedID)
                    {
                        sDestinationFile = lblBackupDirectory.Text + "\\" + sCurFPId + ".xml";
                    }

                    lblStatus.Text = sSourceFile + "------>" + sDestinationFile;

                    int j = 1;
                    // The length is captured once, so each attempt is built from the original base
                    // instead of stacking suffixes: "1042.xml" exists, so "1042.1.xml" is tried,
                    // then "1042.2.xml", and so on until a free name is found.
                    int nDestNameLength = sDestinationFile.Length;
                    // avoid overwrite if the same item was moved before
                    while (File.Exists(sDestinationFile))
                    {
                        sDestinationFile = sDestinationFile.Substring(0, nDestNameLength - 4) + "." + j.ToString() + ".xml";
                        j++;

                    }
                    sSourceFile = DCFilter.DCFilter.CleanPathNL(sSourceFile);
                    sDestinationFile = DCFilter.DCFilter.CleanPathNL(sDestinationFile);

                    // Moving the .xml out of the fingerprint directory is what keeps it off the
                    // rebuilt list, so it is not offered for adding again.
                    File.Move(sSourceFile, sDestinationFile);
                    WriteLog("Moved " + sSourceFile + " to " + sDestinationFile);
                }


                // The SetupDCO is saved once for the whole batch, and this also happens after the
                // loop has stopped at a failed import.
                try
                {
                    lblStatus.Text = Fingerprint_Maintenance_Tool.Properties.Resources.statusSavingDCO;
                    FMTContext.SaveDCOFile();
                }
                catch (Exception err)
                {
                    // A permission failure gets the rights message and any other failure gets the
                    // detail message. Both name the SetupDCO path and are shown only in /INTERFACE
                    // mode; the log line is written in every mode.
                    if (err is UnauthorizedAccessException)
                    {
                        if (lblMode.Text == "/INTERFACE")
                        {
                            MessageBox.Show(String.Format(Fingerprint_Maintenance_Tool.Properties.Resources.msgFileSaveErrorRights, lblSetupDCO.Text, err.ToString()));
                        }
                        WriteLog("ERROR: Insufficient permission to save file " + lblSetupDCO.Text + " Exception: " + err.ToString());
                    }
                    else
                    {
                        if (lblMode.Text == "/INTERFACE")
                        {
                            MessageBox.Show(String.Format(Fingerprint_Maintenance_Tool.Properties.Resources.msgFileSaveErrorDetail, lblSetupDCO.Text, err.ToString()));
                        }

                        WriteLog("ERROR: Could not save file " + lblSetupDCO.Text + " Exception: " + err.ToString());
                    }
                }
                
                WriteLog("**************");
                WriteLog("Saved SetupDCO");
                WriteLog("**************");
                WriteLog("Current Time: " + DateTime.Now.ToLongTimeString());

                // Rebuilds the FPXML list and its columns from the directory, so rows processed
                // above disappear.
                btnFindFPXMLFiles.PerformClick();

                WriteLog("****************************ADDING SELECTED DONE*************************");
            }
            catch (Exception er)
            {
                // An exception raised inside the loop ends the pass here: later items are not
                // processed, the SetupDCO save above is skipped, and files already moved stay
                // where they are.
                WriteLog("btnAddSelected_Click Exception: " + er.ToString());
            }
        }

        /// <summary>
        /// Marks every row currently in lvDisplay as selected, whichever listing produced them.
        /// RunCommandLineSweep repeats the same loop.
        /// </summary>
        private void btnSelectAll_Click(object sender, EventArgs e)
        {
            lvDisplay.Focus();
            for (int i = 0; i < lvDisplay.Items.Count; i++)
            {
                lvDisplay.Items[i].Selected = true;
            }
        }

        /// <summary>
        /// Switches the list to FPXML mode, where only Add is enabled. The columns are file name,
        /// host id, host name and created date, and one row is added for each .xml in the
        /// fingerprint directory.
        /// </summary>
        private void btnFindFPXMLFiles_Click(object sender, EventArgs e)
        {
            try
            {
                btnAddSelected.Enabled = true;
                btnDeleteSelected.Enabled = false;
                btnExport.Enabled = false;

                // remove all columns
                while (lvDisplay.Columns.Count > 0)
                {
                    // Columns are removed before new ones are added, because each listing mode
                    // uses its own column layout.
                    lvDisplay.Columns.RemoveAt(0);
                }

                string sReader;


                // add the header column  with the max length
                int HeaderWidth1 = Math.Max(Fingerprint_Maintenance_Tool.Properties.Resources.infoFilename.Length * avePixChar, 105);
                int HeaderWidth2 = Math.Max(Fingerprint_Maintenance_Tool.Properties.Resources.infoHostID.Length * avePixChar, 90);
                int HeaderWidth3 = Math.Max(Fingerprint_Maintenance_Tool.Properties.Resources.infoHostName.Length * avePixChar, 465);
                int HeaderWidth4 = Math.Max(Fingerprint_Maintenance_Tool.Properties.Resources.infoCreated.Length * avePixChar, 90);

                lvDisplay.Columns.Add(Fingerprint_Maintenance_Tool.Properties.Resources.infoFilename, HeaderWidth1, HorizontalAlignment.Right);
                lvDisplay.Columns.Add(Fingerprint_Maintenance_Tool.Properties.Resources.infoHostID, HeaderWidth2, HorizontalAlignment.Left);
                lvDisplay.Columns.Add(Fingerprint_Maintenance_Tool.Properties.Resources.infoHostName, HeaderWidth3, HorizontalAlignment.Left);
                lvDisplay.Columns.Add(Fingerprint_Maintenance_Tool.Properties.Resources.infoCreated, HeaderWidth4, HorizontalAlignment.Left);

                lvDisplay.Items.Clear();
                string newPath = lblFingerprintDirectory.Text;

                // A path whose second character is a backslash, such as a UNC path, has each
                // backslash doubled before it is opened. A path shorter than two characters makes
                // Substring throw, and the catch below logs it.
                if (newPath.Substring(1, 1) == "\\")
                {
                    newPath = newPath.Replace("\\", "\\\\");
                }
                DirectoryInfo dir = new DirectoryInfo(newPath);
                // Only the top level of the fingerprint directory is scanned.
                FileInfo[] XMLFiles = dir.GetFiles("*.xml");


                foreach (FileInfo file in XMLFiles)
                {
                    ListViewItem lvi;

                    lvi = new ListViewItem();
                    lvi.Text = file.Name;

                    lblStatus.Text = String.Format(Fingerprint_Maintenance_Tool.Properties.Resources.statusReadingFile, lblFingerprintDirectory.Text + "\\" + file.Name);


                    //Load each .xml file into memory so we can use it's parameters
                    XmlDocument fpxmlDoc = new XmlDocument();
                    // Each file is fully parsed. A file that fails to load throws to the catch
                    // below, which stops the listing at that file but keeps the rows added so far.
                    fpxmlDoc.Load(lblFingerprintDirectory.Text + "\\" + file.Name);
                    // V elements are collected at any depth. GetXMLInnerTextbyAttribute then picks
                    // out the one it needs by its first attribute.
                    XmlNodeList FPNode = fpxmlDoc.GetElementsByTagName("V");

                    sReader = GetXMLInnerTextbyAttribute(FPNode, "HostID");
                    lvi.SubItems.Add(sReader);

                    sReader = GetXMLInnerTextbyAttribute(FPNode, "HostName");
                    lvi.SubItems.Add(sReader);

                    // The Created column shows the file's creation date in the current culture's
                    // short date format, not a value read from the XML.
                    lvi.SubItems.Add(file.CreationTime.ToShortDateString());

                    // create the item in the listview
                    lvDisplay.Items.Add(lvi);
                }
                // The completion status is shown only when every file was read without an
                // exception.
                lblStatus.Text = String.Format(Fingerprint_Maintenance_Tool.Properties.Resources.statusReadingFPXMLDone, lblFingerprintDirectory.Text);
            }
            catch (Exception er)
            {
                WriteLog("btnFindFPXMLFiles_Click exception: " + er.ToString());
            }
        }
        
        /// <summary>
        /// Walks the nodes in order and compares each node's first attribute value, whatever that
        /// attribute is called, with the requested name. The first match's inner text is returned,
        /// except that "" or "Missing" becomes "Auto", and no match also gives "Auto". For example,
        /// &lt;V n="HostID"&gt;12&lt;/V&gt; yields "12".
        /// </summary>
        private string GetXMLInnerTextbyAttribute(XmlNodeList nodelist, string attribute)
        {
            for (int i = 0; i < nodelist.Count; i++)
            {
                if (nodelist[i].Attributes[0].Value.ToString() == attribute)
                {
                    string reader = nodelist[i].InnerText;
                    if (reader == "" || reader == "Missing")
                    {
                        reader = "Auto";
                    }

                    return reader;
                }
            }

            return "Auto";
        }

        /// <summary>
        /// Switches the list to orphan mode, where only Delete is enabled. Its columns are id,
        /// TIFF, CCO, FPXML, Database, SetupDCO and host name, and an "X" marks something missing.
        /// Three passes add problem rows (files without database rows, database rows without files,
        /// and SetupDCO ids without database rows), host names are appended, and rows missing from
        /// the SetupDCO are then marked.
        /// </summary>
        private void btnFindOrphans_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;

            try
            {
                btnAddSelected.Enabled = false;
                btnDeleteSelected.Enabled = true;
                btnExport.Enabled = false;

                lblStatus.Text = Fingerprint_Maintenance_Tool.Properties.Resources.statusLocatingOrphans;
                FingerprintDatabase db = new FingerprintDatabase(LogFile.LogFileWriter);
                OleDbCommand sqlSelect = new OleDbCommand();
                
                // Each Template row is joined to its Host row. AddHostNames reads hs_RefName by
                // position, as column 6 of this select list, so the column order matters.
                sqlSelect.CommandText = "Select Template.tp_TemplateID,Template.tp_ImagePath,Template.tp_CCOPath,Template.tp_DateAdded,Template.tp_HitCount,Template.tp_LastHit,Host.hs_RefName FROM Template,Host WHERE host.hs_HostID = Template.tp_HostID";
                DataSet FPList = db.GetDBList(sqlSelect);


                // remove all columns
                while (lvDisplay.Columns.Count > 0)
                {
                    lvDisplay.Columns.RemoveAt(0);
                }

                // add the header column  with the max length
                int HeaderWidth0 = Math.Max(Fingerprint_Maintenance_Tool.Properties.Resources.infoFingerprint.Length * avePixChar, 90);
                int HeaderWidth1 = Math.Max(Fingerprint_Maintenance_Tool.Properties.Resources.infoTIFF.Length * avePixChar, 60);
                int HeaderWidth2 = Math.Max(Fingerprint_Maintenance_Tool.Properties.Resources.infoCCO.Length * avePixChar, 60);
                int HeaderWidth3 = Math.Max(Fingerprint_Maintenance_Tool.Properties.Resources.infoFPXML.Length * avePixChar, 70);
                int HeaderWidth4 = Math.Max(Fingerprint_Maintenance_Tool.Properties.Resources.infoDatabase.Length * avePixChar, 80);
                int HeaderWidth5 = Math.Max(Fingerprint_Maintenance_Tool.Properties.Resources.infoSetupDCO.Length * avePixChar, 80);
                int HeaderWidth6 = Math.Max(Fingerprint_Maintenance_Tool.Properties.Resources.infoHostName.Length * avePixChar, 300);

                lvDisplay.Columns.Add(Fingerprint_Maintenance_Tool.Properties.Resources.infoFingerprint, HeaderWidth0, HorizontalAlignment.Left);
                lvDisplay.Columns.Add(Fingerprint_Maintenance_Tool.Properties.Resources.infoTIFF, HeaderWidth1, HorizontalAlignment.Center);
                lvDisplay.Columns.Add(Fingerprint_Maintenance_Tool.Properties.Resources.infoCCO, HeaderWidth2, HorizontalAlignment.Center);
                lvDisplay.Columns.Add(Fingerprint_Maintenance_Tool.Properties.Resources.infoFPXML, HeaderWidth3, HorizontalAlignment.Center);
                lvDisplay.Columns.Add(Fingerprint_Maintenance_Tool.Properties.Resources.infoDatabase, HeaderWidth4, HorizontalAlignment.Center);
                lvDisplay.Columns.Add(Fingerprint_Maintenance_Tool.Properties.Resources.infoSetupDCO, HeaderWidth5, HorizontalAlignment.Center);
                lvDisplay.Columns.Add(Fingerprint_Maintenance_Tool.Properties.Resources.infoHostName, HeaderWidth6, HorizontalAlignment.Left);


                lvDisplay.Items.Clear();

                WriteLog(" ");
                WriteLog("Checking for orphaned files");
                // The passes must run in this order. Each later pass skips ids that an earlier one
                // already listed, and AddOrphanSetupDCONodesToList also refills alDCOList, which
                // the marking loop below relies on.
                AddOrphanFilesToList(FPList);

                WriteLog("Checking for orphaned database entries");
                AddOrphanDatabaseEntriesToList(FPList);

                WriteLog("Checking for orphaned SetupDCO entries");
                AddOrphanSetupDCONodesToList(FPList);

                WriteLog("Adding HostNames to list");
                AddHostNames(FPList);

                lblStatus.Text = Fingerprint_Maintenance_Tool.Properties.Resources.statusDoneMissing;

                // alDCOList is still null only if no orphan search has yet got past loading the
                // SetupDCO, and in that case the marking step is skipped.
                if (alDCOList != null)
                {
                    if (lvDisplay.Items.Count > 0)
                    {
                        // Walking backwards means removing an item does not shift the indexes
                        // still to be visited.
                        for (int i = lvDisplay.Items.Count - 1; i >= 0; i--)
                        {
                            ListViewItem listItem = lvDisplay.Items[i];
                            // SubItems[5] is the SetupDCO column. Ids are compared as strings, so
                            // "42" matches only a SetupDCO entry named exactly "Pos42".
                            if (!alDCOList.Contains(listItem.Text))
                                listItem.SubItems[5].Text = "X";
                            // Rows with id "555" are dropped from the orphan list;
                            // btnAnalyze_Click also leaves that id out of the summary.
                            if (listItem.Text == "555")
                                lvDisplay.Items.Remove(listItem);
                            listItem = null;
                        }

                    }
                }
            }
            catch (Exception er)
            {
                WriteLog("btnFindOrphans_Click exception: " + er.ToString());
            }

            // The catch does not rethrow, so the normal cursor is restored whether or not the
            // search failed.
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Looks up each listed id in the query result and appends hs_RefName as a new subitem.
        /// Rows without a matching database row get nothing appended.
        /// </summary>
        private void AddHostNames(DataSet FPList)
        {
            ListViewItem lvi = new ListViewItem();
            DataTable dTable = FPList.Tables[0];

            for (int i = 0; i < lvDisplay.Items.Count; i++)
            {
                try
                {
                    // The row text is placed unquoted into a DataTable.Select filter. A
                    // non-numeric id such as an orphan file "AB12" can make the expression fail;
                    // the per-row catch logs that and moves on to the next row.
                    DataRow[] foundRows = dTable.Select("tp_TemplateId = " + lvDisplay.Items[i].Text);

                    lvi = lvDisplay.Items[i];

                    if (foundRows.Length > 0)
                    {
                        string sHostName = foundRows[0][6].ToString();
                        lvi.SubItems.Add(sHostName);
                    }
                }
                catch (Exception er)
                {
                    WriteLog("AddHostNames exception: " + er.ToString());
                }
            }
        }

        private void AddOrphanSetupDCONodesToList(DataSet FPList)
        {
            // add items to list
            try
            {
                // make a set of all SetupDCO nodes
                XmlDocument setupDCODoc = new XmlDocument();
                // The XmlDocument declared just above is a local that hides the setupDCODoc field,
                // so this parse leaves the field that CreateFPXMLforExport reads untouched.
                setupDCODoc.LoadXml(FMTContext.GetDCOAsXML());
                XmlNodeList SetupNode = setupDCODoc.GetElementsByTagName("V");
                ArrayList alFPIDList = new ArrayList();

                WriteLog("Building Template Collection");
                // alDCOList is rebuilt from scratch on every search, so ids removed from the
                // SetupDCO since the last search do not linger.
                if (alDCOList != null)
                    alDCOList.Clear();
                else
                    alDCOList = new ArrayList();

                // see if there are filenames in the SetupDCO that have no corresponding 
                // database entry, add list to temp list
                for (int i = 0; i < SetupNode.Count; i++)
                {
                    // Only the first attribute of each V is examined. Names must be longer than
                    // three characters, start with "Pos" and end in an integer: "Pos1042" yields
                    // "1042", while "Pos" alone or "PosX" is skipped.
                    string reader = SetupNode[i].Attributes[0].Value.ToString();
                    if (reader.Length > 3)
                    {
                        if (reader.Substring(0, 3) == "Pos")
                        {
                            string Pos = reader.Substring(3, reader.Length - 3);
                            int num;

                            if (int.TryParse(Pos, out num))
                            {
                                // The same Pos name can appear under several parent nodes, as
                                // CreateFPXMLforExport shows, but each id is kept only once.
                                if (!alFPIDList.Contains(Pos))
                                {
                                    WriteLog("Adding: " + Pos.ToString());
                                    alFPIDList.Add(Pos);
                                    alDCOList.Add(Pos);
                                }
                            }
                        }//end if Pos is matching
                    }//end if reader.Length is > 3
                }//end node 

                DataTable dTable = FPList.Tables[0];

                // Ids that have a Template row are removed, so alFPIDList ends up holding SetupDCO
                // ids that have no database record.
                for (int i = 0; i < dTable.Rows.Count; i++)
                {
                    // iterate over the values returned for the current reader
                    DataRow row1 = dTable.Rows[i];
                    string templateID = row1["tp_TemplateID"].ToString();

                    if (alFPIDList.Contains(templateID))
                    {
                        alFPIDList.Remove(templateID);
                        
                    }
                }

                WriteLog("Templates not in the database");
                // These ids are logged before the loop below removes any that are already listed.
                foreach (string ID in alFPIDList)
                {
                    WriteLog(ID);
                }

                //See if there's an actual prolem item that's in the setupDCO node, if so add that item's host name
                for (int i = 0; i < lvDisplay.Items.Count; i++)
                {
                    // Rows already listed for a file or database problem get their SetupDCO column
                    // here and are not added a second time. alFPIDList now holds only DCO ids
                    // without a database row.
                    if (alFPIDList.Contains(lvDisplay.Items[i].Text))
                    {
                        lvDisplay.Items[i].SubItems.Add("");
                        alFPIDList.Remove(lvDisplay.Items[i].Text);
                        WriteLog("Removed: " + lvDisplay.Items[i].Text + " because it already showed up as problem item");
                    }
                }

                //reuse the item variable for the rest
                foreach (string ID in alFPIDList)
                {
                    // A new row checks for each of the three files in the fingerprint directory.
                    // Database is "X" because the id has no Template row, and SetupDCO is blank
                    // because the id came from the SetupDCO.
                    ListViewItem item = new ListViewItem();

                    WriteLog("Adding " + ID + " to listview");
                    item.Text = ID;
                    //do we have the tif present, check the position id, make another column

                    if (System.IO.File.Exists(lblFingerprintDirectory.Text + "\\" + ID + ".tif"))
                    {
                        item.SubItems.Add("");
                    }
                    else
                    {
                        item.SubItems.Add("X");
                    }

                    if (System.IO.File.Exists(lblFingerprintDirectory.Text + "\\" + ID + ".cco"))
                    {
                        item.SubItems.Add("");
                    }
                    else
                    {
                        item.SubItems.Add("X");
                    }

                    if (System.IO.File.Exists(lblFingerprintDirectory.Text + "\\" + ID + ".xml"))
                    {
                        item.SubItems.Add("");
                    }
                    else
                    {
                        item.SubItems.Add("X");
                    }

                    item.SubItems.Add("X");
                    item.SubItems.Add("");

                    // The list is searched once more by id, and a row whose id is already present
                    // is not added a second time.
                    bool alreadyAdded = false;
                    for (int i = 0; i < lvDisplay.Items.Count; i++)
                    {
                        ListViewItem lvi = lvDisplay.Items[i];
                        if (lvi.Text == ID)
                        {
                            alreadyAdded = true;
                            break;
                        }
                    }

                    if (!alreadyAdded)
                        lvDisplay.Items.Add(item);

                }
            }
            catch (Exception er)
            {
                WriteLog("Problem when adding Fingerprint to list: " + er.ToString());
            }
        }

        /// <summary>
        /// Checks each Template row's stored image and .cco paths exactly as stored, not against
        /// the fingerprint directory, and lists every row that is missing either file. Rows whose
        /// files both exist are not listed.
        /// </summary>
        private void AddOrphanDatabaseEntriesToList(DataSet FPList)
        {
            try
            {
                // add items to list
                ListViewItem lvi;
                bool bIsTifFile; // true, if fingerprint image is there
                bool bIsCcoFile; // true, if ccoFile image is there
                // see if there are missing files in the database that are suspect, if so, add to listview
                DataTable dTable = FPList.Tables[0];

                for (int i = 0; i < dTable.Rows.Count; i++)
                {
                    // iterate over the values returned for the current reader
                    DataRow row1 = dTable.Rows[i];
                    string sImagePath = row1["tp_ImagePath"].ToString();
                    string sCCOImagePath = row1["tp_CCOPath"].ToString();

                    bIsTifFile = true;
                    bIsCcoFile = true;
                    lblStatus.Text = String.Format(Fingerprint_Maintenance_Tool.Properties.Resources.statusTestingFile, sImagePath);

                    // File.Exists returns false, rather than throwing, for an empty or invalid
                    // path, so a blank tp_ImagePath simply counts as missing.
                    if (!File.Exists(sImagePath))
                    {
                        WriteLog(sImagePath + " does not exist");
                        bIsTifFile = false;
                    }

                    if (!File.Exists(sCCOImagePath))
                    {
                        WriteLog(sCCOImagePath + " does not exist");
                        bIsCcoFile = false;
                    }

                    if ((!bIsTifFile) || (!bIsCcoFile))
                    {

                        lvi = new ListViewItem();
                        lvi.Text = row1["tp_TemplateID"].ToString();
                        if (bIsTifFile)
                        {
                            lvi.SubItems.Add("");
                        }
                        else
                        {
                            lvi.SubItems.Add("X");

                        }

                        if (bIsCcoFile)
                        {
                            lvi.SubItems.Add("");
                        }
                        else
                            lvi.SubItems.Add("X");

                        string sFPXMLPath = "";
                        // The FPXML path is derived from the image path by swapping its last four
                        // characters: "D:\FP\1042.tif" gives "D:\FP\1042.xml". A path of four
                        // characters or fewer leaves "", which File.Exists reports as missing, so
                        // FPXML shows "X".
                        if (sImagePath.Length > 4)
                        {
                            sFPXMLPath = sImagePath.Substring(0, sImagePath.Length - 4) + ".xml";

                        }

                        if (File.Exists(sFPXMLPath))
                        {
                            lvi.SubItems.Add("");
                        }
                        else
                        {
                            lvi.SubItems.Add("X");
                        }
                        // The Database cell is blank because this row does exist in the database.
                        // The SetupDCO cell starts blank and is set to "X" later by
                        // btnFindOrphans_Click if the id is not in alDCOList.
                        lvi.SubItems.Add("");
                        lvi.SubItems.Add("");
                        bool alreadyAdded = false;
                        // The files pass may already have listed this id, when a .tif named after
                        // it sits in the fingerprint directory but its stored image path names a
                        // different location; such an id is not added a second time.
                        for (int j = 0; j < lvDisplay.Items.Count; j++)
                        {
                            ListViewItem item = lvDisplay.Items[j];
                            if (item.Text == row1["tp_TemplateID"].ToString())
                            {
                                alreadyAdded = true;
                                break;
                            }
                        }

                        if (!alreadyAdded)
                            lvDisplay.Items.Add(lvi);
                    }
                }
            }
            catch (Exception er)
            {
                WriteLog("AddOrphanDatabaseEntriesToList exception: " + er.ToString());
            }
        }

        /// <summary>
        /// Lists every .tif in the fingerprint directory that no Template row points to. For each
        /// one it shows whether the matching .cco and .xml exist, and it always marks Database with
        /// "X".
        /// </summary>
        private void AddOrphanFilesToList(DataSet FPList)
        {
            try
            {
                // add items to list
                ListViewItem lvi;

                // first see if there any files in the database path that aren't in the database, if so, add to listview
                string newPath = lblFingerprintDirectory.Text;

                // The same UNC handling as in btnFindFPXMLFiles_Click: a second character of '\'
                // causes every backslash to be doubled before the directory is opened.
                if (newPath.Substring(1, 1) == "\\")
                {
                    newPath = newPath.Replace("\\", "\\\\");
                }
                DirectoryInfo dir = new DirectoryInfo(newPath);
                FileInfo[] TIFFiles = dir.GetFiles("*.tif");


                foreach (FileInfo file in TIFFiles)
                {
                    // For example, label "D:\FP" and file "1042.tif" give "D:\FP\1042.tif", which
                    // must equal a stored tp_ImagePath, ignoring case, for the file to count as
                    // known.
                    string FileToCheck = lblFingerprintDirectory.Text + "\\" + file.Name;
                    lblStatus.Text = String.Format(Fingerprint_Maintenance_Tool.Properties.Resources.statusTestingFile, FileToCheck);

                    bool bInDatabase = false;

                    // Every file is compared against every database row, so the work grows with
                    // the number of files times the number of rows.
                    foreach (DataRow row1 in FPList.Tables[0].Rows)
                    {
                        // Paths are compared whole and case-insensitively. A match means the file
                        // has a database row, which keeps the file off the list.
                        if ((lblFingerprintDirectory.Text.ToUpper() + "\\" + file.Name.ToUpper()) == row1["tp_ImagePath"].ToString().ToUpper())
                        {
                            bInDatabase = true;
                            break;
                        }
                    }
                    if (!bInDatabase)
                    {
                        lvi = new ListViewItem();
                        // The row id is the file name without its ".tif" extension, e.g. "1042".
                        lvi.Text = file.Name.Substring(0, file.Name.Length - 4);
                        WriteLog("   Found orphaned file: " + lvi.Text);

                        lblStatus.Text = String.Format(Fingerprint_Maintenance_Tool.Properties.Resources.statusAdding, lvi.Text);
                        // Update repaints the label immediately; the loop runs on the UI thread,
                        // so the status would otherwise not change until the handler returned.
                        lblStatus.Update();

                        // next see corresponding cco file so you can highlight it or not
                        lvi.SubItems.Add("");
                        if (File.Exists(lblFingerprintDirectory.Text + "\\" + file.Name.Substring(0, file.Name.Length - 4) + ".cco"))
                        {
                            lvi.SubItems.Add("");
                        }
                        else
                        {
                            lvi.SubItems.Add("X");
                        }

                        // next see if the xml file is there
                        if (File.Exists(lblFingerprintDirectory.Text + "\\" + file.Name.Substring(0, file.Name.Length - 4) + ".xml"))
                        {
                            lvi.SubItems.Add("");
                        }
                        else
                        {
                            lvi.SubItems.Add("X");
                        }

                        // Database is "X" because no row matched. SetupDCO starts blank and is set
                        // to "X" later if the id is not in alDCOList.
                        lvi.SubItems.Add("X");
                        lvi.SubItems.Add("");
                        lvDisplay.Items.Add(lvi);

                    } // end bad file search
                }
            }
            catch (Exception er)
            {
                WriteLog("AddOrphanFilesToList exception: " + er.ToString());
            }
        }


        /// <summary>
        /// In /SWEEP mode, the first time this button receives focus the unattended sweep runs and
        /// the application exits; in any other mode focusing the button does nothing.
        /// </summary>
        private void btnFindFPXMLFiles_Enter(object sender, EventArgs e)
        {
            if (lblMode.Text == "/SWEEP")
            {
                RunCommandLineSweep();
                Application.Exit();
            }
        }

        /// <summary>
        /// Every log line in the form goes through the shared worker, so log output ends up
        /// wherever FMTContext writes it.
        /// </summary>
        public void WriteLog(string logstring)
        {
            FMTContext.WriteLog(logstring);
        }

        /// <summary>
        /// The shared worker is closed on every close, including the Application.Exit calls made
        /// elsewhere in the form; nothing here cancels the close.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            FMTContext.Close();
        }

        /// <summary>
        /// Switches the list to summary mode, where Delete and Export are enabled. One row per
        /// template shows date added, total hits, last hit, hits per 30 days and host name. The
        /// query comes from the INI [FMT] FilteredSummary key when that value is longer than eight
        /// characters, and the built-in select is used otherwise.
        /// </summary>
        private void btnAnalyze_Click(object sender, EventArgs e)
        {
            try
            {
                btnAddSelected.Enabled = false;
                btnDeleteSelected.Enabled = true;
                btnExport.Enabled = true;

                FingerprintDatabase db = new FingerprintDatabase(LogFile.LogFileWriter);

                // The INI path comes from the worker, so this reads the same configuration file
                // that FMTContext loaded.
                IniFile iniFile = new IniFile(FMTContext.GetINIPath());

                //  run sql command and save results to docu
                DataSet FPList;
                string strFilteredSummaryKey = iniFile.IniReadValue("FMT", "FilteredSummary");

                OleDbCommand sqlSelect = new OleDbCommand();

                lblStatus.Text = Fingerprint_Maintenance_Tool.Properties.Resources.statusWorkingWait;

                // Values of eight characters or fewer, including an empty string, fall back to the
                // built-in query. A custom query must still return the columns read by name
                // further down, tp_TemplateID, tp_DateAdded, tp_HitCount, tp_LastHit and
                // hs_RefName.
                if (strFilteredSummaryKey.Length > 8)
                {
                    sqlSelect.CommandText = strFilteredSummaryKey;
                    WriteLog("Show Summary is using: " + strFilteredSummaryKey);
                }
                else
                {
                    sqlSelect.CommandText = "Select Template.tp_TemplateID,Template.tp_DateAdded,Template.tp_HitCount,Template.tp_LastHit,Host.hs_RefName FROM Template,Host WHERE host.hs_HostID = Template.tp_HostID";
                    WriteLog("Show Summary is unfiltered");
                }

                // Only a failed query shows the FilteredSummary message, and the handler then
                // returns before any column or row is changed, so the previous list stays on
                // screen.
                try
                {
                    FPList = db.GetDBList(sqlSelect);

                }
                catch (Exception err)
                {
                    WriteLog("There was an error in the [FMT] FilteredSummary key. " + err.ToString());
                    MessageBox.Show(Fingerprint_Maintenance_Tool.Properties.Resources.msgFilteredSummaryKey);
                    return;
                }


                // remove all columns
                while (lvDisplay.Columns.Count > 0)
                {
                    lvDisplay.Columns.RemoveAt(0);
                }

                // add the header column  with the max length
                int HeaderWidth0 = Math.Max(Fingerprint_Maintenance_Tool.Properties.Resources.infoFingerprint.Length * avePixChar, 80);
                int HeaderWidth1 = Math.Max(Fingerprint_Maintenance_Tool.Properties.Resources.infoDateAdded.Length * avePixChar, 100);
                int HeaderWidth2 = Math.Max(Fingerprint_Maintenance_Tool.Properties.Resources.infoTotalHits.Length * avePixChar, 80);
                int HeaderWidth3 = Math.Max(Fingerprint_Maintenance_Tool.Properties.Resources.infoLastHit.Length * avePixChar, 100);
                int HeaderWidth4 = Math.Max(Fingerprint_Maintenance_Tool.Properties.Resources.infoHitsMonth.Length * avePixChar, 80);
                int HeaderWidth5 = Math.Max(Fingerprint_Maintenance_Tool.Properties.Resources.infoHostName.Length * avePixChar, 330);


                lvDisplay.Columns.Add(Fingerprint_Maintenance_Tool.Properties.Resources.infoFingerprint, HeaderWidth0, HorizontalAlignment.Left);
                lvDisplay.Columns.Add(Fingerprint_Maintenance_Tool.Properties.Resources.infoDateAdded, HeaderWidth1, HorizontalAlignment.Center);
                lvDisplay.Columns.Add(Fingerprint_Maintenance_Tool.Properties.Resources.infoTotalHits, HeaderWidth2, HorizontalAlignment.Center);
                lvDisplay.Columns.Add(Fingerprint_Maintenance_Tool.Properties.Resources.infoLastHit, HeaderWidth3, HorizontalAlignment.Center);
                lvDisplay.Columns.Add(Fingerprint_Maintenance_Tool.Properties.Resources.infoHitsMonth, HeaderWidth4, HorizontalAlignment.Center);
                lvDisplay.Columns.Add(Fingerprint_Maintenance_Tool.Properties.Resources.infoHostName, HeaderWidth5, HorizontalAlignment.Left);

                // Lets clear the listview to be ready for new results
                lvDisplay.Items.Clear();



                WriteLog(" ");

                // add items to list
                ListViewItem lvi;

                // iterate over the returned fingerprint records
                DataTable dTable = FPList.Tables[0];
                for (int i = 0; i < dTable.Rows.Count; i++)
                {
                    // iterate over the values returned for the current reader
                    DataRow row1 = dTable.Rows[i];
                    string sFPTemplateID = row1["tp_TemplateID"].ToString();
                    // Template "555" is left out of the summary, as it is left out of the orphan
                    // list.
                    if (sFPTemplateID != "555")
                    {
                        string sFPDateAdded = row1["tp_DateAdded"].ToString();
                        string sFPHitCount = row1["tp_HitCount"].ToString();
                        // Counts are zero-padded so their text lines up: 42 becomes "000042", and
                        // an empty value becomes "000000", which the rate calculation below parses
                        // as zero hits.
                        sFPHitCount = "000000" + sFPHitCount;
                        sFPHitCount = sFPHitCount.Substring(sFPHitCount.Length - 6, 6);

                        // DataRow looks up column names ignoring case when there is no exact
                        // match, so "tp_lastHit" finds the tp_LastHit column.
                        string sFPLastHit = row1["tp_lastHit"].ToString();
                        string sFPDaysSinceAdded = "0";
                        string sFPHostName = row1["hs_RefName"].ToString();

                        lvi = new ListViewItem();
                        // first add the fingerprint number to the list view

                        lvi.Text = sFPTemplateID;

                        // if there is a value for DateAdded, then move it to the listview
                        if (sFPDateAdded.Length > 6)
                        {
                            // Values of six characters or fewer, including the "" produced by a
                            // database null, are treated as no date. Longer values are parsed with
                            // the current culture.
                            DateTime dtFPDateAdded = DateTime.Parse(sFPDateAdded);
                            lvi.SubItems.Add(dtFPDateAdded.ToShortDateString());
                            // Fractional days. It stays "0" when there is no date added, and that
                            // leaves the hits-per-month cell below empty.
                            sFPDaysSinceAdded = (DateTime.Now - dtFPDateAdded).TotalDays.ToString();
                        }
                        else
                        {
                            lvi.SubItems.Add("");
                        }

                        //Now add the FPHitCount to listview
                        lvi.SubItems.Add(sFPHitCount);

                        // if there is a value for LastHit, then move it to the listview
                        if (sFPLastHit.Length > 6)
                        {
                            DateTime dtHitDateAdded = DateTime.Parse(sFPLastHit);
                            lvi.SubItems.Add(dtHitDateAdded.ToShortDateString());
                        }
                        else
                        {
                            lvi.SubItems.Add("");
                        }

                        // Without a date added, the hits-per-month cell is left empty.
                        if (sFPDaysSinceAdded != "0")
                        {
                            // calculate the number of hits per month since added
                            float RatioPerDay = int.Parse(sFPHitCount);
                            // A worked rate: 45 hits over 90 days gives 0.5 per day, times 30
                            // gives 15, formatted as "15.000".
                            RatioPerDay = RatioPerDay / float.Parse(sFPDaysSinceAdded);
                            RatioPerDay = RatioPerDay * 30;    //Determine hits in a 30 day period
                            string sRatioPerDay = RatioPerDay.ToString("0.000");
                            // Short results are left-padded to eight characters: "15.000" becomes
                            // "0015.000". Results already eight characters or longer, from
                            // "1000.000" up, are kept as they are.
                            if (sRatioPerDay.Length < 8)
                            {
                                sRatioPerDay = "0000000000" + sRatioPerDay;
                                sRatioPerDay = sRatioPerDay.Substring(sRatioPerDay.Length - 8, 8);
                            }
                            lvi.SubItems.Add(sRatioPerDay);
                        }
                        else
                        {
                            lvi.SubItems.Add("");
                        }

                        //Now add the host name to listview
                        lvi.SubItems.Add(sFPHostName);


                        // create the item in the listview
                        lvDisplay.Items.Add(lvi);
                    }
                }

                lblStatus.Text = Fingerprint_Maintenance_Tool.Properties.Resources.statusDone;

            }
            catch (Exception er)
            {
                // Any failure, such as a custom query lacking one of the expected columns or an
                // unparseable date, is logged with this text, and the rows added so far remain.
                WriteLog("AddOrphanFilesToList exception: " + er.ToString());
            }
        }


        /// <summary>
        /// Clicking the column already being sorted reverses its direction. Clicking a different
        /// column sorts that column ascending.
        /// </summary>
        private void lvDisplay_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            lblStatus.Text = Fingerprint_Maintenance_Tool.Properties.Resources.statusWorkingWait;

            if (e.Column == lvwColumnSorter.SortColumn)
            {
                // Reverse the current sort direction for this column.
                if (lvwColumnSorter.Order == SortOrder.Ascending)
                {
                    lvwColumnSorter.Order = SortOrder.Descending;
                }
                else
                {
                    lvwColumnSorter.Order = SortOrder.Ascending;
                }
            }
            else
            {
                // Set the column number that is to be sorted; default to ascending.
                lvwColumnSorter.SortColumn = e.Column;
                lvwColumnSorter.Order = SortOrder.Ascending;
            }

            // Perform the sort with these new sort options.
            lvDisplay.Sort();
            lblStatus.Text = Fingerprint_Maintenance_Tool.Properties.Resources.statusDone;

        }

        /// <summary>
        /// Each pass takes the first selected row and removes it at the end, so the loop ends once
        /// the selection is empty. For each id it deletes the .tif, .cco and .xml in the
        /// fingerprint directory, deletes the Template row when the id is a positive integer, and
        /// removes the id from the SetupDCO through the worker.
        /// </summary>
        private void btnDeleteSelected_Click(object sender, EventArgs e)
        {
            
            FingerprintDatabase db = new FingerprintDatabase(LogFile.LogFileWriter);

            int selectedItemsNeedingDelete = lvDisplay.SelectedItems.Count;

            while (lvDisplay.SelectedItems.Count > 0)
            {
                string fPrint = lvDisplay.SelectedItems[0].Text;

                try
                {
                    WriteLog("!!!!! Deleting Fingerprint: " + fPrint);

                    lblStatus.Text = String.Format (Fingerprint_Maintenance_Tool.Properties.Resources.statusDeletingFingerprint, fPrint);
                    // Each of the three files is handled on its own. A missing file is only
                    // logged, and a file that cannot be deleted shows a message without stopping
                    // the other steps.
                    if (File.Exists(lblFingerprintDirectory.Text + "\\" + fPrint + ".tif"))
                    {
                        try
                        {
                            string FileToDelete = DCFilter.DCFilter.CleanPathNL(lblFingerprintDirectory.Text + "\\" + fPrint + ".tif");
                            File.Delete(FileToDelete);
                            WriteLog("Deleted: " + FileToDelete);
                        }
                        catch (Exception err)
                        {
                            if (err is UnauthorizedAccessException)
                            {
                                MessageBox.Show(String.Format(Fingerprint_Maintenance_Tool.Properties.Resources.msgFileDeleteErrorRights, (fPrint + ".tif")));
                                WriteLog("ERROR: Insufficient permission to delete file " + fPrint + ".tif.  Exception: " + err.ToString());
                            }
                            else
                            {
                                MessageBox.Show(String.Format(Fingerprint_Maintenance_Tool.Properties.Resources.msgFileDeleteError, (fPrint + ".tif")));
                                WriteLog("ERROR: Could not delete file " + fPrint + ".tif.  Exception: " + err.ToString());
                            }
                        }
                    }
                    else
                    {
                        WriteLog("Could not find: " + lblFingerprintDirectory.Text + "\\" + fPrint + ".tif");
                    }

                    if (File.Exists(lblFingerprintDirectory.Text + "\\" + fPrint + ".cco"))
                    {
                        try
                        {
                            string FileToDelete = DCFilter.DCFilter.CleanPathNL(lblFingerprintDirectory.Text + "\\" + fPrint + ".cco");
                            File.Delete(FileToDelete);
                            WriteLog("Deleted: " + FileToDelete);
                        }
                        catch (Exception err)
                        {
                            if (err is UnauthorizedAccessException)
                            {
                                MessageBox.Show(String.Format(Fingerprint_Maintenance_Tool.Properties.Resources.msgFileDeleteErrorRights, (fPrint + ".cco")));
                                WriteLog("ERROR: Insufficient permission to delete file " + fPrint + ".cco. Exception:" + err.ToString());
                            }
                            else
                            {
                                MessageBox.Show(String.Format(Fingerprint_Maintenance_Tool.Properties.Resources.msgFileDeleteError, (fPrint + ".cco")));
                                WriteLog("ERROR: Could not delete file " + fPrint + ".cco. Exception:" + err.ToString());
                            }
                        }
                    }
                    else
                    {
                        WriteLog("Could not find: " + lblFingerprintDirectory.Text + "\\" + fPrint + ".cco");
                    }

                    if (File.Exists(lblFingerprintDirectory.Text + "\\" + fPrint + ".xml"))
                    {
                        try
                        {
                            string FileToDelete = DCFilter.DCFilter.CleanPathNL(lblFingerprintDirectory.Text + "\\" + fPrint + ".xml");
                            File.Delete(FileToDelete);
                            WriteLog("Deleted: " + FileToDelete);
                        }
                        catch (Exception err)
                        {
                            if (err is UnauthorizedAccessException)
                            {
                                MessageBox.Show(String.Format(Fingerprint_Maintenance_Tool.Properties.Resources.msgFileDeleteErrorRights, (fPrint + ".xml")));
                                WriteLog("ERROR: Insufficient permission to delete file " + fPrint + ".xml. Exception: " + err.ToString());
                            }
                            else
                            {
                                MessageBox.Show(String.Format(Fingerprint_Maintenance_Tool.Properties.Resources.msgFileDeleteError, (fPrint + ".xml")));
                                WriteLog("ERROR: Could not delete file " + fPrint + ".xml. Exception: " + err.ToString());
                            }
                        }
                    }
                    else
                    {
                        WriteLog("Could not find: " + lblFingerprintDirectory.Text + "\\" + fPrint + ".xml");
                    }

                    int number;
                    // TryParse leaves number at 0 on failure, so a non-numeric id such as "AB12",
                    // or an id of zero or below, skips the database delete and logs that it was
                    // not done.
                    int.TryParse(fPrint, out number);

                    if (number > 0)
                    {
                        OleDbCommand sqlDelete = new OleDbCommand();
                        // The "?" placeholder is filled by position from the single parameter, so
                        // the id is never placed into the SQL text itself.
                        sqlDelete.CommandText = "DELETE FROM Template WHERE tp_TemplateID=?";
                        sqlDelete.Parameters.Add(
                            new System.Data.OleDb.OleDbParameter("TemplateID", fPrint));

                        // Only a SendSQL result of 1 is logged as a successful delete; any other
                        // result is logged as a failure.
                        if (db.SendSQL(sqlDelete) == 1)
                        {
                            WriteLog("Deleted record from database-" + fPrint + ", command: " + sqlDelete.CommandText);
                        }
                        else
                        {
                            WriteLog("Unable to delete record from Database " + fPrint + ", command: " + sqlDelete.CommandText);
                        }
                    }
                    else
                    {
                        WriteLog("Unable to delete record from Database " + fPrint);
                    }


                    // The SetupDCO removal runs for every id, numeric or not, after the file and
                    // database steps.
                    FMTContext.DeleteFingerprintFromDCO(fPrint, lblMode.Text );
                    
                    WriteLog("Current Time: " + DateTime.Now.ToLongTimeString());
                }
                catch (Exception er)
                {
                    MessageBox.Show(String.Format(Fingerprint_Maintenance_Tool.Properties.Resources.msgTemplateDeleteError, fPrint));
                    WriteLog("Error deleting " + fPrint);
                    WriteLog(er.ToString());
                }
                // The row is removed even after a failure. Without this the loop would pick the
                // same first selected row again and never end.
                lvDisplay.SelectedItems[0].Remove();

         
            }
            lblStatus.Text = Fingerprint_Maintenance_Tool.Properties.Resources.statusDone;
        }

        /// <summary>
        /// Asks for a two-letter prefix and copies each selected template's .tif, .cco and .xml
        /// into a "Fingerprint Export" subfolder as prefix + id, e.g. "AB" + "1042" gives
        /// "AB1042.tif". An export file that already exists is copied aside to a numbered name
        /// before being overwritten. A missing .xml is generated from the database and SetupDCO
        /// without changing the SetupDCO.
        /// </summary>
        private void btnExport_Click(object sender, EventArgs e)
        {
            try
            {
                if (lvDisplay.SelectedItems.Count == 0)
                {
                    System.Windows.Forms.MessageBox.Show(Fingerprint_Maintenance_Tool.Properties.Resources.msgSelectFingprints);
                    return;
                }

                //Check to see if this is a supported Fingerprint ID Format, if not, then whoa nelly
                string strExportID = "T";
                // Both prefix characters must be upper-case letters A to Z; the input is
                // upper-cased before the check.
                string strAllowableChar = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

                // The initial "T" forces at least one prompt. An empty answer, which is also what
                // a cancelled InputBox returns, leaves without exporting. A wrong length becomes
                // "33", which fails the letter check, becomes "" and prompts again. So "ab" is
                // accepted as "AB", while "a1" or "abc" asks again.
                while (strExportID.Length != 2)
                {
                    strExportID = Microsoft.VisualBasic.Interaction.InputBox(Fingerprint_Maintenance_Tool.Properties.Resources.msgInputFPPrefix, Fingerprint_Maintenance_Tool.Properties.Resources.titleEnterIDPrefix, "", 400, 200);
                    strExportID = strExportID.ToUpper();

                    if (strExportID == "")
                        return;

                    if (strExportID.Length != 2)
                    {
                        strExportID = "33";
                    }

                    if ((strAllowableChar.IndexOf(strExportID.Substring(0, 1), 0, 26) < 0) || (strAllowableChar.IndexOf(strExportID.Substring(1, 1), 0, 26) < 0))
                    {
                        strExportID = "";
                    }
                }

                // The export folder is created when it does not exist, so the copies below have a
                // place to go.
                string exportDirectory = FMTContext.GetFPDirectory();
                if (!Directory.Exists(exportDirectory + "\\" + "Fingerprint Export"))
                {
                    Directory.CreateDirectory(exportDirectory + "\\" + "Fingerprint Export");
                    WriteLog("");
                    WriteLog("Created: " + exportDirectory + "\\" + "Fingerprint Export");
                }
                lblStatus.Text = Fingerprint_Maintenance_Tool.Properties.Resources.statusExportingWait;

                string fingerprintID;
                string ExportTIFFile;
                string ExportCCOFile;
                string ExportXMLFile;
                string BackupFile;
                // Counts missing .tif and .cco sources across all selected templates. A missing
                // .xml is generated instead, so it is never counted.
                int notFound = 0;
                int j;
                // The SetupDCO is loaded into the setupDCODoc field here because
                // CreateFPXMLforExport reads it from there.
                setupDCODoc = new XmlDocument();
                setupDCODoc.LoadXml(FMTContext.GetDCOAsXML());

                // The selection does not change during export, so indexing SelectedItems stays
                // stable.
                for (int i = 0; i < lvDisplay.SelectedItems.Count; i++)
                {
                    fingerprintID = lvDisplay.SelectedItems[i].Text;
                    fingerprintID = Utility.SafeString(fingerprintID);

                    try
                    {
                        ExportTIFFile = Utility.SafeString(lblFingerprintDirectory.Text + "\\" + "Fingerprint Export\\" + strExportID + fingerprintID + ".tif");
                        ExportCCOFile = Utility.SafeString(lblFingerprintDirectory.Text + "\\" + "Fingerprint Export\\" + strExportID + fingerprintID + ".cco");
                        ExportXMLFile = Utility.SafeString(lblFingerprintDirectory.Text + "\\" + "Fingerprint Export\\" + strExportID + fingerprintID + ".xml");

                        lblStatus.Text = String.Format(Fingerprint_Maintenance_Tool.Properties.Resources.statusExportingFingerprint, fingerprintID);

                        WriteLog("Attempting to export: " + ExportTIFFile);

                        // Make sure we are not overwriting an existing tif and make a backup if needed
                        if (File.Exists(ExportTIFFile))
                        {
                            // Backup names stack on the current candidate: if "AB1042.tif" exists,
                            // "AB1042.1.tif" is tried; if that also exists, the next try is
                            // "AB1042.1.2.tif". The old export is then copied to the first free
                            // name.
                            BackupFile = ExportTIFFile;
                            j = 1;
                            while (File.Exists(BackupFile))
                            {
                                BackupFile = BackupFile.Substring(0, BackupFile.Length - 4) + "." + j.ToString() + BackupFile.Substring(BackupFile.Length - 4, 4);
                                j++;
                            }
                            File.Copy(ExportTIFFile, BackupFile);
                        }

                        if (File.Exists(lblFingerprintDirectory.Text + "\\" + fingerprintID + ".tif"))
                        {
                            // Overwrite is on because any earlier export file has just been copied
                            // aside.
                            File.Copy(lblFingerprintDirectory.Text + "\\" + fingerprintID + ".tif", ExportTIFFile, true);
                            WriteLog("Exported: " + ExportTIFFile);
                        }
                        else
                        {
                            notFound += 1;
                            WriteLog("ERROR: " + lblFingerprintDirectory.Text + "\\" + fingerprintID + ".tif does not exist");
                        }



                        WriteLog("Attempting to export: " + ExportCCOFile);
                        // Make sure we are not overwriting an existing cco and make a backup if needed
                        if (File.Exists(ExportCCOFile))
                        {
                            BackupFile = ExportCCOFile;
                            j = 1;
                            while (File.Exists(BackupFile))
                            {
                                BackupFile = BackupFile.Substring(0, BackupFile.Length - 4) + "." + j.ToString() + BackupFile.Substring(BackupFile.Length - 4, 4);
                                j++;
                            }
                            File.Copy(ExportCCOFile, BackupFile);
                        }

                        if (File.Exists(lblFingerprintDirectory.Text + "\\" + fingerprintID + ".cco"))
                        {
                            File.Copy(lblFingerprintDirectory.Text + "\\" + fingerprintID + ".cco", ExportCCOFile, true);
                            WriteLog("Exported: " + ExportCCOFile);
                        }
                        else
                        {
                            notFound += 1;
                            WriteLog("ERROR: " + lblFingerprintDirectory.Text + "\\" + fingerprintID + ".cco does not exist");
                        }

                        WriteLog("Attempting to export: " + ExportXMLFile);
                        // Make sure we are not overwriting an existing xml and make a backup if needed
                        if (File.Exists(ExportXMLFile))
                        {
                            BackupFile = ExportXMLFile;
                            j = 1;
                            while (File.Exists(BackupFile))
                            {
                                BackupFile = BackupFile.Substring(0, BackupFile.Length - 4) + "." + j.ToString() + BackupFile.Substring(BackupFile.Length - 4, 4);
                                j++;
                            }
                            File.Copy(ExportXMLFile, BackupFile);
                        }

                        if (File.Exists(lblFingerprintDirectory.Text + "\\" + fingerprintID + ".xml"))
                        {
                            File.Copy(lblFingerprintDirectory.Text + "\\" + fingerprintID + ".xml", ExportXMLFile, true);
                            WriteLog("Exported: " + ExportXMLFile);
                        }
                        else
                        {
                            // Passing false builds the .xml without removing the template's
                            // positions from the SetupDCO.
                            CreateFPXMLforExport(fingerprintID, ExportXMLFile, false);
                        }
                    }
                    catch (Exception err)
                    {
                        // A failure affects only the current template. The message names its id,
                        // and the loop goes on to the next selection.
                        if (err is UnauthorizedAccessException)
                        {
                            MessageBox.Show(String.Format(Fingerprint_Maintenance_Tool.Properties.Resources.msgFileSaveErrorRights, fingerprintID, err.ToString()));
                            WriteLog("ERROR: Insufficient permission for template " + fingerprintID + ". Exception: " + err.ToString());
                        }
                        else
                        {
                            MessageBox.Show(String.Format(Fingerprint_Maintenance_Tool.Properties.Resources.msgFileSaveErrorDetail, fingerprintID, err.ToString()));
                            WriteLog("ERROR: for template " + fingerprintID + ". Exception: " + err.ToString());
                        }
                    }
                }
                setupDCODoc = null;

                // A single summary message is shown when any .tif or .cco source was missing; the
                // log lists the individual files.
                if (notFound > 0)
                {
                    MessageBox.Show(Fingerprint_Maintenance_Tool.Properties.Resources.msgExportErrors);
                }

            }
            catch (Exception er)
            {
                // Failures outside the per-template catch, such as creating the export folder or
                // parsing the SetupDCO, end the export here.
                MessageBox.Show(Fingerprint_Maintenance_Tool.Properties.Resources.msgExportErrors);
                WriteLog("Problems were detected during export. " + er.ToString());
            }

            lblStatus.Text = Fingerprint_Maintenance_Tool.Properties.Resources.statusDone;
        }

       
        /// <summary>
        /// Builds an .xml for TemplateID from its database host, its page type and its SetupDCO
        /// "Pos" entries. It reads the SetupDCO from the setupDCODoc field, which the caller must
        /// load first. Rows[0] throws if the template or its host has no database row.
        /// </summary>
        public void CreateFPXMLforExport(string TemplateID, string ExportFPXMLName, bool bDelteDCOPos)
        {
            // Writes an FPXML shaped like <S><P type="page type"><V n="HostName">…</V><V
            // n="HostID">…</V><F type="…"><V n="Position">…</V></F>…</P></S>, with one F for each
            // SetupDCO parent that holds "Pos" + TemplateID. When bDelteDCOPos is true and the
            // file saves, those positions are then removed from the SetupDCO and it is saved.
            FingerprintDatabase db = new FingerprintDatabase(LogFile.LogFileWriter);
            DataSet dsHostIDLookup;
            XmlDocument sDoc = new XmlDocument();

            XmlNode DocNode;
            XmlElement PageParm, VarParm;
            XmlText Text;
            XmlAttribute XMLAttrib;

            string HostID = "0";
            string RefID = "0";
            string HostName = "";

            OleDbCommand sqlHostQuery = new OleDbCommand();
            // The OLE DB "?" placeholder is filled by position from the one parameter added below.
            sqlHostQuery.CommandText = "Select tp_HostID from Template where tp_TemplateID =?";
            sqlHostQuery.Parameters.Add(new System.Data.OleDb.OleDbParameter("TemplateID", TemplateID));

            WriteLog("CreateFPXMLforExport TemplateID: " + TemplateID + ", Command: " + sqlHostQuery.CommandText);

            dsHostIDLookup = db.GetDBList(sqlHostQuery);
            // The first column of the first row is the template's tp_HostID, which is needed for
            // the host lookup that follows.
            HostID = dsHostIDLookup.Tables[0].Rows[0][0].ToString();
            dsHostIDLookup = null;

            OleDbCommand sqlRefIDQuery = new OleDbCommand();
            sqlRefIDQuery.CommandText = "Select hs_RefID, hs_RefName from Host where hs_HostID =?";
            sqlRefIDQuery.Parameters.Add(new System.Data.OleDb.OleDbParameter("sHostID", HostID.ToString()));

            WriteLog("sHostID: " + HostID.ToString() + ", Command: " + sqlRefIDQuery.CommandText);

            dsHostIDLookup = db.GetDBList(sqlRefIDQuery);
            // hs_RefID is written as the "HostID" value and hs_RefName as "HostName". These are
            // the two values GetXMLInnerTextbyAttribute reads back when the FPXML list is built.
            RefID = dsHostIDLookup.Tables[0].Rows[0][0].ToString();
            HostName = dsHostIDLookup.Tables[0].Rows[0][1].ToString();

            dsHostIDLookup.Dispose();
            dsHostIDLookup = null;
            // The XML declaration is appended before the root S element, so it comes first in the
            // saved file.
            DocNode = sDoc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
            sDoc.AppendChild(DocNode);

            // parm elements
            PageParm = sDoc.CreateElement("", "S", "");
            sDoc.AppendChild(PageParm);

            OleDbCommand sqlCmdPageType = new OleDbCommand();
            sqlCmdPageType.CommandText = "Select PageType.pt_PageType from Template,PageType Where (PageType.pt_PageTypeID = Template.tp_PageType) AND Template.tp_TemplateID =?";
            sqlCmdPageType.Parameters.Add(new System.Data.OleDb.OleDbParameter("TemplateID", TemplateID));

            WriteLog("TemplateID: " + TemplateID + ", Command: " + sqlCmdPageType.CommandText);

            DataSet Types = db.GetDBList(sqlCmdPageType);
            DataTable dTable = Types.Tables[0];

            VarParm = sDoc.CreateElement("P");
            XMLAttrib = sDoc.CreateAttribute("type");
            // Rows[0] throws when the template has no PageType match; the exception goes to the
            // caller, and no file is written.
            string sPageType = dTable.Rows[0]["pt_PageType"].ToString();
            XMLAttrib.Value = sPageType;
            XmlNode PageRoot = PageParm.AppendChild(VarParm);
            VarParm.SetAttributeNode(XMLAttrib);

            VarParm = sDoc.CreateElement("V");
            XMLAttrib = sDoc.CreateAttribute("n");
            XMLAttrib.Value = "HostName";
            Text = sDoc.CreateTextNode(HostName);
            VarParm.AppendChild(Text);
            VarParm.SetAttributeNode(XMLAttrib);
            XmlNode varRoot = PageRoot.AppendChild(VarParm);

            VarParm = sDoc.CreateElement("V");
            XMLAttrib = sDoc.CreateAttribute("n");
            XMLAttrib.Value = "HostID";
            Text = sDoc.CreateTextNode(RefID);
            VarParm.AppendChild(Text);
            VarParm.SetAttributeNode(XMLAttrib);
            varRoot = PageRoot.AppendChild(VarParm);


            // Every V in the SetupDCO is scanned, at any depth, in document order.
            XmlNodeList SetupNode = setupDCODoc.GetElementsByTagName("V");

            WriteLog("Found: " + SetupNode.Count.ToString() + " V nodes");

            // Keep track of the F nodes removed
            Dictionary<string, string> dictDeleteVarDCO = new Dictionary<string, string>();


            for (int i = 0; i < SetupNode.Count; i++)
            {
                try
                {
                    string reader = SetupNode[i].Attributes[0].Value.ToString();
                    if (reader.Length > 3)
                    {
                        // Only an exact name matches: for TemplateID "42", "Pos42" matches but
                        // "Pos420" does not.
                        if (reader == "Pos" + TemplateID)
                        {
                            // The key is the parent node's first attribute value. If the same
                            // parent held a second matching V, Add would throw, and the per-node
                            // catch would log it and skip writing that occurrence.
                            dictDeleteVarDCO.Add(SetupNode[i].ParentNode.Attributes[0].Value.ToString(), reader);

                            WriteLog("Saving: Node " + reader + " from " + SetupNode[i].ParentNode.Attributes[0].Value.ToString());
                            VarParm = sDoc.CreateElement("F");
                            XMLAttrib = sDoc.CreateAttribute("type");
                            XMLAttrib.Value = SetupNode[i].ParentNode.Attributes[0].Value.ToString();
                            VarParm.SetAttributeNode(XMLAttrib);
                            varRoot = PageRoot.AppendChild(VarParm);


                            VarParm = sDoc.CreateElement("V");
                            XMLAttrib = sDoc.CreateAttribute("n");
                            XMLAttrib.Value = "Position";
                            // The Position value is copied from the SetupDCO V's inner text
                            // unchanged.
                            Text = sDoc.CreateTextNode(SetupNode[i].InnerText.ToString());
                            VarParm.AppendChild(Text);
                            VarParm.SetAttributeNode(XMLAttrib);
                            varRoot.AppendChild(VarParm);
                        }//end if Pos is matching

                    }//end if reader.Length is > 3
                }
                catch (Exception er)
                {
                    WriteLog("CreateFPXMLforExport Error: " + er.ToString());
                }
            }//end node 

            // remove the file if it already exists
            ExportFPXMLName = DCFilter.DCFilter.CleanPathNL(ExportFPXMLName);
            // Any existing file at the target path is deleted before the new document is saved.
            if (File.Exists(ExportFPXMLName))
            {
                File.Delete(ExportFPXMLName);
            }

            // write to file
            try
            {
                sDoc.Save(ExportFPXMLName);
            }
            catch (Exception err)
            {
                if (err is UnauthorizedAccessException)
                {
                    if (lblMode.Text == "/INTERFACE")
                    {
                        MessageBox.Show(String.Format(Fingerprint_Maintenance_Tool.Properties.Resources.msgFileSaveErrorRights, ExportFPXMLName, err.ToString()));
                    }
                    WriteLog("ERROR: Insufficient permission to save file " + ExportFPXMLName + ". Exception: " + err.ToString());
                }
                else
                {
                    if (lblMode.Text == "/INTERFACE")
                    {
                        MessageBox.Show(String.Format(Fingerprint_Maintenance_Tool.Properties.Resources.msgFileSaveErrorDetail, ExportFPXMLName, err.ToString()));
                    }
                    WriteLog("ERROR: Could not save file " + ExportFPXMLName + ". Exception: " + err.ToString());
                }
                // A failed save returns before the SetupDCO is touched, so positions are kept
                // whenever no file was written.
                return;
            }

            // Now remove the old F nodes with Pos TemplateID if requested
            try
            {
                // Positions are removed from the DCO and saved only when the caller asks for it,
                // and only once the file is written. A failure here is reported.
                if (bDelteDCOPos)
                {
                    foreach (KeyValuePair<string, string> element in dictDeleteVarDCO)
                    {
                        // Remove the F node with current elements key and value (Pos ID and TemplateID)
                        FMTContext.DeleteVariableFromDCO(element.Key, element.Value);
                    }
                    // The SetupDCO is saved after each template's positions are removed, so in
                    // btnDCOToFPXML_Click it is saved once per converted template and once more at
                    // the end.
                    FMTContext.SaveDCOFile();
                }
            }
            catch (Exception err)
            {
                if (lblMode.Text == "/INTERFACE")
                {
                    MessageBox.Show(String.Format(Fingerprint_Maintenance_Tool.Properties.Resources.msgFileSaveErrorDetail, lblSetupDCO.Text, err.ToString()));
                }
                WriteLog("ERROR: Could not save file " + lblSetupDCO.Text + ". Exception: " + err.ToString());
            }
        }
        

        /// <summary>
        /// After a Yes/No confirmation, every Template id without an .xml in the fingerprint
        /// directory gets one built by CreateFPXMLforExport, and its SetupDCO positions are
        /// removed. Ids whose .xml already exists are skipped, and their SetupDCO positions stay
        /// where they are.
        /// </summary>
        private void btnDCOToFPXML_Click(object sender, EventArgs e)
        {
            try
            {
                DialogResult confirmResult = MessageBox.Show(Fingerprint_Maintenance_Tool.Properties.Resources.questionMoveDCOtoFPXML,
                                 Fingerprint_Maintenance_Tool.Properties.Resources.titleDCOtoFPXML,
                                 MessageBoxButtons.YesNo);
                if (DialogResult.No == confirmResult)
                    return;

                WriteLog("");
                WriteLog("****** DCO to FPXML *******");
                lblStatus.Text = Fingerprint_Maintenance_Tool.Properties.Resources.statusMovingDCOtoFPXML;

                //Query the db for the active fp and host in the database
                FingerprintDatabase db = new FingerprintDatabase(LogFile.LogFileWriter);
                OleDbCommand sqlSelect = new OleDbCommand();
                // Only ids are needed; CreateFPXMLforExport runs its own host and page type
                // queries for each template.
                sqlSelect.CommandText = "Select tp_TemplateID FROM Template";
                DataSet FPList = db.GetDBList(sqlSelect);

                //Open the SetupDCO.xml to find the vars
                setupDCODoc = new XmlDocument();
                // Parsed once for the whole run. Removals made through FMTContext do not update
                // this copy, but each template reads only its own Pos entries from it.
                setupDCODoc.LoadXml(FMTContext.GetDCOAsXML());


                string sTemplateID;
                string sFPXMLName;

                for (int i = 0; i < FPList.Tables[0].Rows.Count; i++)
                {
                    sTemplateID = FPList.Tables[0].Rows[i]["tp_TemplateID"].ToString();
                    // Path.Combine is used here instead of the "\\" concatenation used elsewhere,
                    // so a trailing separator on the directory label does not cause a doubled
                    // separator.
                    sFPXMLName = Path.Combine(lblFingerprintDirectory.Text, sTemplateID + ".xml");

                    lblStatus.Text = String.Format(Fingerprint_Maintenance_Tool.Properties.Resources.statusConverting, sTemplateID);

                    WriteLog("Attempting to create: " + sFPXMLName);

                    if (File.Exists(sFPXMLName))
                    {
                        WriteLog("Skipping as file already exists: " + sFPXMLName);
                    }
                    else
                    {
                        try
                        {
                            // A template that fails, for example one with no host or page type
                            // row, is reported and logged, and the loop goes on to the next id.
                            CreateFPXMLforExport(sTemplateID, sFPXMLName, true);
                        }
                        catch (Exception err)
                        {
                            if (lblMode.Text == "/INTERFACE")
                            {
                                MessageBox.Show(String.Format(Fingerprint_Maintenance_Tool.Properties.Resources.msgFileSaveErrorDetail, sFPXMLName, err.ToString()));
                            }
                            WriteLog("ERROR: Could not create " + sFPXMLName + ". Exception: " + err.ToString());
                        }
                    }
                }

                try
                {
                    // A true return from SaveDCOFile is logged; a false return is not.
                    if (FMTContext.SaveDCOFile())
                        WriteLog("DCO has been saved.");
                }
                catch (Exception err)
                {
                    if (err is UnauthorizedAccessException)
                    {
                        if (lblMode.Text == "/INTERFACE")
                        {
                            MessageBox.Show(String.Format(Fingerprint_Maintenance_Tool.Properties.Resources.msgFileSaveErrorRights, lblSetupDCO.Text, err.ToString()));
                        }
                        WriteLog("ERROR: Insufficient permission to save file " + lblSetupDCO.Text + ". Exception: " + err.ToString());
                    }
                    else
                    {
                        if (lblMode.Text == "/INTERFACE")
                        {
                            MessageBox.Show(String.Format(Fingerprint_Maintenance_Tool.Properties.Resources.msgFileSaveErrorDetail, lblSetupDCO.Text, err.ToString()));
                        }
                        WriteLog("ERROR: Could not save file " + lblSetupDCO.Text + ". Exception: " + err.ToString());
                    }
                }
                // The field is cleared and the status reset only when the run reaches this point.
                setupDCODoc = null;
                lblStatus.Text = Fingerprint_Maintenance_Tool.Properties.Resources.statusDone;
            }
            catch
            {
            }
        }
    }
}
