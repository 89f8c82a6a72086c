/*
 * Loads and checks the fingerprint configuration, then edits the setup DCO and the fingerprint
 * database. FindProblems resolves the settings INI path and the database connection string, then
 * the fingerprint folder, the backup folder and the setup DCO path, and stores them in fields. It
 * locks and backs up the setup DCO through ObtainDCOLock, which creates Batch, so FindProblems
 * must succeed before any method that uses Batch or fingerprintDir. AddFPXMLtoSetupDCO copies
 * field positions from a fingerprint XML into "Pos<name>" variables on field nodes, and
 * AddFPXMLtoDatabase inserts a matching Template row. DeleteFingerprintFromDCO and
 * DeleteVariableFromDCO remove variables, SaveDCOFile writes the setup back to disk, and Close
 * releases the lock and the shared log writer.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Xml;
using DCAppleLib;
using TDCOLib;
using Ini;

namespace Fingerprint_Maintenance_Tool
{
    using System.Windows.Forms;

    class FMTWorker
    {
        /// <summary>
        /// Node type passed to every NumOfNodes, GetNode and GetNodeByName call in this class, so
        /// all variable edits act only on nodes of this one type.
        /// </summary>
        private const int FieldNodeType = 3;

        /// <summary>
        /// Set by FindProblems from the application key "dco_&lt;AppName&gt;\settingsfile", or to
        /// Settings.ini in the executable's folder when that key gives nothing.
        /// </summary>
        private string sSettingsINI;

        /// <summary>
        /// Becomes true only at the end of the fully successful path of FindProblems.
        /// </summary>
        private bool settingsIniLoaded = false;

        /// <summary>
        /// Read from [Database] OracleFP. A value of 1 makes AddFPXMLtoDatabase use the to_date
        /// insert. It stays 0 when the key is missing, and int.TryParse sets it to 0 when the text
        /// is not an integer.
        /// </summary>
        private int OracleFP = 0;

        private string currentDirectory = "";
        /// <summary>
        /// Subfolder of the user's temp path that holds FMT.log and the numbered
        /// SetupDCO.Backup.N.xml copies.
        /// </summary>
        private string backupDirectory = "";
        private string fpConnection = "";
        /// <summary>
        /// Full path of the folder that holds "&lt;id&gt;.xml" fingerprint files and, after a
        /// database insert, the "&lt;TemplateID&gt;.cco" and ".tif" paths.
        /// </summary>
        private string fingerprintDir = "";
        private string fingerprintBackupDir = "";
        /// <summary>
        /// Full path of the setup DCO. FindProblems locks this file, copies it to the backup
        /// folder, and SaveDCOFile writes back to it.
        /// </summary>
        private string DCOFilePath = "";

        /// <summary>
        /// Created only by ObtainDCOLock and set back to null by Close. Every method that calls
        /// Batch.SetupObject() depends on FindProblems having reached the lock step.
        /// </summary>
        private IDCO Batch = null;
        private bool Locked = false;
        /// <summary>
        /// True unless [FMT] FindFPXMLfiles reads "false" in any letter case, so a missing key
        /// turns it on.
        /// </summary>
        private bool FindFPXMLfiles = false;

        public bool IsINILoaded()
        {
            return settingsIniLoaded;
        }

        public string GetCurrentDirectory()
        {
            return currentDirectory;
        }

        public string GetDBConnection()
        {
            return fpConnection;
        }

        public string GetFPDirectory()
        {
            return fingerprintDir;
        }

        public string GetFPBackupDirectory()
        {
            return fingerprintBackupDir;
        }

        public string GetSetupDCOPath()
        {
            return DCOFilePath;
        }

        public string GetINIPath()
        {
            return sSettingsINI;
        }

        public string GetDCOAsXML()
        {
            return Batch.SetupObject().XML;
        }

        /// <summary>
        /// Only reports the flag read by FindProblems; it does not change it.
        /// </summary>
        public bool EnableFindFPXMLfiles()
        {
            return FindFPXMLfiles;
        }

        /// <summary>
        /// Creates a new DCO COM object each time it is called, then repeats ReadLock on DCOPath
        /// until the lock succeeds or the user picks Cancel in the retry dialog. The dialog appears
        /// in every run mode. Returns the final value of Locked, which is false only after Cancel.
        /// </summary>
        private bool ObtainDCOLock(string DCOPath)
        {
            Guid setupDCOGuid = new Guid("F24A4DFB-F3E8-41E8-A7B9-F4CFC9487EDB");

            Batch = (TDCOLib.DCO)Activator.CreateInstance(Marshal.GetTypeFromCLSID(setupDCOGuid));

            bool keepTrying = true;
            // Retry goes around the loop again, so the loop ends only on a successful lock or on
            // Cancel.
            while (keepTrying)
            {
                WriteLog("Attempting to obtain a DCO Lock");
                Locked = Batch.SetupObject().ReadLock(DCOPath);
                if (Locked)
                {
                    keepTrying = false;
                    WriteLog("DCO Lock was successful.");
                }
                else
                {
                    WriteLog("DCO lock could not be aquired.  File: " + DCOPath);
                    string msg = string.Format(Fingerprint_Maintenance_Tool.Properties.Resources.msgDCOLocked, DCOPath);
                    DialogResult result = MessageBox.Show(msg, Fingerprint_Maintenance_Tool.Properties.Resources.ApplicationName, MessageBoxButtons.RetryCancel);
                    if (result == DialogResult.Cancel)
                    {
                        WriteLog("User cancelled load.");
                        keepTrying = false;
                    }
                }
            }
            return Locked;
        }

        /// <summary>
        /// Returns true only when every step succeeds: settings file, database connection,
        /// fingerprint folder, backup folder, setup DCO file, DCO lock and DCO backup. Each failure
        /// is logged. In "/INTERFACE" mode a message box is also shown, then the method returns
        /// false. Any exception is caught at the end and always reported in a message box, whatever
        /// the run mode.
        /// </summary>
        public bool FindProblems(string FMTRunMode)
        {
            // Set to true once the log file is open. After that point an exception shows only the
            // generic exit message instead of the full exception text.
            bool AppExit = false;

            try
            {
                // Resource strings are looked up by CurrentUICulture, so copying the formatting
                // culture makes the messages below match it.
                Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
                // CodeBase is a URI, so its local path gives the folder of the exe, for example
                // "C:\App\bin".
                currentDirectory = System.IO.Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);

                Guid g;
                DirectAppList dcAppList;
                g = new System.Guid("F32F8BBA-35E8-42D3-8317-699B3CB58940");
                dcAppList = (DirectAppList)Activator.CreateInstance(Marshal.GetTypeFromCLSID(g));
                IDCAppInfo dcAppInfo;

                string AppName = "";

                // The application name is the name of the folder above the executable's folder.
                // With "C:\App\bin" it is "App". When the executable sits one level deeper, as in
                // "C:\App\bin\Debug", the parent is "bin", and the literal name "APT" is used
                // instead.
                AppName = Directory.GetParent(currentDirectory).Name;
                if (AppName == "bin" || AppName == "x86")
                    AppName = "APT";
                WriteLog("Application Name = " + AppName);

                // dcAppInfo serves every GetKeyValue lookup below and is released on most exit
                // paths.
                dcAppList.OpenApplication(AppName, out dcAppInfo);

                sSettingsINI = "";

                LogFile logFile;
                // A failed lookup of the settings key is only logged, so the fallback to
                // Settings.ini beside the executable still applies.
                try
                {
                    WriteLog("Folder dco_ApplicationName =dco_" + AppName);
                    WriteLog("StorageMode: " + EStorageMode.storeAsFSPath.ToString());
                    dcAppInfo.GetKeyValue("dco_" + AppName + "\\settingsfile", EStorageMode.storeAsFSPath, false, out sSettingsINI);
                    WriteLog("Settings ini file path: " + sSettingsINI);
                }
                catch (Exception e)
                {
                    WriteLog("Exception : " + e.Message.ToString());
                    WriteLog("Exception :Settings file path: " + sSettingsINI);
                }

                if (string.IsNullOrEmpty(sSettingsINI))
                {
                    sSettingsINI = currentDirectory + "\\Settings.ini";
                    WriteLog("SettingsINI is null so Settings ini file path set to : " + sSettingsINI);
                }

                WriteLog("Confirm Settings file path: " + sSettingsINI);

                // Earlier WriteLog calls reach a file only if LogFile.LogFileWriter was already
                // set. OpenLogFile is reached only when the settings file exists.
                logFile = new LogFile();

                if (File.Exists(sSettingsINI))
                {
                    WriteLog("Settings.ini file exists: " + sSettingsINI);

                    // Created when missing. All backups and the log go here, not next to the setup
                    // DCO.
                    backupDirectory = Path.Combine(Path.GetTempPath(), @"IBM\FMT Backup");
                    if (!Directory.Exists(backupDirectory))
                    {
                        Directory.CreateDirectory(backupDirectory);
                        WriteLog("CreateDirectory FMT backup at : " + backupDirectory);
                    }

                    WriteLog("FMT Backup directory exists at path = " + backupDirectory);

                    FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                    logFile.OpenLogFile(backupDirectory + "\\FMT.log", myFileVersionInfo.FileVersion.ToString());

                    WriteLog("SetupDCO Backup Direcory: " + backupDirectory);
                    WriteLog("FMT Run Mode: " + FMTRunMode);
                    WriteLog("Settings file found: " + sSettingsINI);
                    WriteLog("");
                    WriteLog(Assembly.GetExecutingAssembly().Location);
                    WriteLog("AssemblyVersion: " + Assembly.GetExecutingAssembly().GetName().Version.ToString());
                    WriteLog("AssemblyFileVersion: " + myFileVersionInfo.FileVersion.ToString());
                    WriteLog("");

                    AppExit = true;

                    string iniValue = "";

                    IniFile oSettingsIni = new IniFile(sSettingsINI);

                    //initialize database
                    try { iniValue = oSettingsIni.IniReadValue("Database", "FingerprintDatabase"); }
                    catch (Exception) { }

                    // The INI value is first tried as an application key. If the key yields
                    // nothing, the INI text itself is used as the connection string. The same
                    // key-then-literal rule applies below to the fingerprint folder, the backup
                    // folder and the setup DCO path.
                    if (!string.IsNullOrEmpty(iniValue))
                    {
                        dcAppInfo.GetKeyValue(iniValue, EStorageMode.storeDefault, false, out fpConnection);
                        if (string.IsNullOrEmpty(fpConnection))
                            fpConnection = iniValue;
                    }
                    else
                    {   
                        WriteLog("No value in settings.ini so use default values");
                        WriteLog("Folder dco_ApplicationName =dco_" + AppName);
                        WriteLog("StorageMode: " + EStorageMode.storeAsFSPath.ToString());
                        // With no INI entry, the connection string comes from the application key
                        // "dco_<AppName>\fingerprintconn:cs".
                        dcAppInfo.GetKeyValue("dco_" + AppName + "\\fingerprintconn:cs", EStorageMode.storeDefault, false, out fpConnection);
                    }

                    if (!string.IsNullOrEmpty(fpConnection))
                    {
                        // This instance is local and is not kept, so here it only tests that the
                        // connection string opens. AddFPXMLtoDatabase builds its own instance.
                        FingerprintDatabase myFingerprintDatabase = new FingerprintDatabase(LogFile.LogFileWriter);

                        if (myFingerprintDatabase.OpenFingerprintDatabase(fpConnection))
                        {
                            WriteLog("Database opened successfully");

                            //initialize fingerprint directory
                            iniValue = oSettingsIni.IniReadValue("Paths", "FingerprintDirectory");

                            if (!string.IsNullOrEmpty(iniValue))
                            {
                                // When the INI names no folder, the application key "fingerprint"
                                // is used instead.
                                dcAppInfo.GetKeyValue(iniValue, EStorageMode.storeAsFSPath, false, out fingerprintDir);
                                if (string.IsNullOrEmpty(fingerprintDir))
                                    fingerprintDir = iniValue;
                            }
                            else
                            {
                                dcAppInfo.GetKeyValue("fingerprint", EStorageMode.storeAsFSPath, false, out fingerprintDir);
                            }

                            // GetFullPath resolves a relative value against the process's current
                            // directory.
                            if (!string.IsNullOrEmpty(fingerprintDir))
                                fingerprintDir = Path.GetFullPath(fingerprintDir);

                            // A missing fingerprint folder stops loading before the setup DCO is
                            // locked.
                            if (Directory.Exists(fingerprintDir))
                            {
                                WriteLog("Fingerprint Directory: " + fingerprintDir);
                            }
                            else
                            {
                                WriteLog("ERROR: Unable to find directory listed as FingerprintDirectory in the [Paths] section of Settings.ini or in the application file.");
                                if (FMTRunMode == "/INTERFACE")
                                {
                                    string msg = Fingerprint_Maintenance_Tool.Properties.Resources.msgFPDirectory;
                                    MessageBox.Show(msg);
                                }
                                return false;
                            }

                            iniValue = oSettingsIni.IniReadValue("Paths", "FingerprintBackupDirectory");

                            if (!string.IsNullOrEmpty(iniValue))
                            {
                                dcAppInfo.GetKeyValue(iniValue, EStorageMode.storeAsFSPath, false, out fingerprintBackupDir);
                                if (string.IsNullOrEmpty(fingerprintBackupDir))
                                    fingerprintBackupDir = iniValue;
                            }

                            // An INI value is normalised. With no value the default is
                            // "<fingerprintDir>\Fingerprint Backup", so "D:\FP" gives
                            // "D:\FP\Fingerprint Backup".
                            if (!string.IsNullOrEmpty(fingerprintBackupDir))
                                fingerprintBackupDir = Path.GetFullPath(fingerprintBackupDir);
                            else
                            {
                                fingerprintBackupDir = Path.Combine(fingerprintDir, @"Fingerprint Backup");
                                WriteLog("Backup Directory not found in settings.ini or the application file.  Setting backup folder to " + fingerprintBackupDir);
                                if (FMTRunMode == "/INTERFACE")
                                {
                                    MessageBox.Show(string.Format(Fingerprint_Maintenance_Tool.Properties.Resources.msgBackupDir, fingerprintBackupDir));
                                }
                            }

                            // A missing backup folder is created rather than treated as an error.
                            if (Directory.Exists(fingerprintBackupDir))
                            {
                                WriteLog("Fingerprint Backup Directory: " + fingerprintBackupDir);
                            }
                            else
                            {
                                Directory.CreateDirectory(fingerprintBackupDir);
                                WriteLog("Created Fingerprint Backup Directory: " + fingerprintBackupDir);
                                if (FMTRunMode == "/INTERFACE")
                                {
                                    string msg = string.Format(Fingerprint_Maintenance_Tool.Properties.Resources.msgFPDirectoryCreate, fingerprintBackupDir);
                                    MessageBox.Show(msg);
                                }
                            }

                            iniValue = oSettingsIni.IniReadValue("Paths", "SetupDCO");

                            if (!string.IsNullOrEmpty(iniValue))
                            {
                                dcAppInfo.GetKeyValue(iniValue, EStorageMode.storeAsFSPath, false, out DCOFilePath);
                                if (string.IsNullOrEmpty(DCOFilePath))
                                    DCOFilePath = iniValue;
                            }
                            else
                            {
                                // Errors from the default "dco_<AppName>\setupdco" lookup are
                                // swallowed. An empty DCOFilePath then fails the File.Exists check
                                // below.
                                try
                                {
                                    WriteLog("SetupDCO path has no value so use default");
                                    WriteLog("Folder dco_ApplicationName =dco_" + AppName);
                                    WriteLog("StorageMode: " + EStorageMode.storeAsFSPath.ToString());
                                    dcAppInfo.GetKeyValue("dco_" + AppName + "\\setupdco", EStorageMode.storeAsFSPath, false, out DCOFilePath);
                                    WriteLog("SetupDCO path =" + DCOFilePath);
                                }
                                catch
                                {
                                    //ignore error
                                }

                            }

                            if (!string.IsNullOrEmpty(DCOFilePath))
                                DCOFilePath = Path.GetFullPath(DCOFilePath);

                            WriteLog("SetupDCO path set to =" + DCOFilePath);

                            if (File.Exists(DCOFilePath))
                            {
                                // The value stored back in DCOFilePath, and used by the lock, the
                                // backup and SaveDCOFile, is the result of Utility.SafeString.
                                DCOFilePath = Utility.SafeString(DCOFilePath);
                                WriteLog("File exists. Current SetupDCO: " + DCOFilePath);

                                // If the user cancels the lock retry dialog, loading stops here.
                                bool lockAquired = ObtainDCOLock(DCOFilePath);
                                if (!lockAquired)
                                {
                                    return false;
                                }

                                // Picks the first unused backup number, so with .1 and .2 present
                                // the copy goes to SetupDCO.Backup.3.xml. Earlier backups are
                                // never overwritten, and File.Copy without overwrite would fail on
                                // an existing target.
                                string sBackupDCO = backupDirectory + "\\SetupDCO.Backup.1.xml";
                                int iBackupDCONum = 1;

                                while (File.Exists(sBackupDCO))
                                {
                                    iBackupDCONum++;
                                    sBackupDCO = backupDirectory + "\\SetupDCO.Backup." + iBackupDCONum.ToString() + ".xml";
                                }

                                try
                                {
                                    File.Copy(DCOFilePath, sBackupDCO);
                                }
                                catch
                                {
                                    WriteLog("Unable to make copy of SetupDCO.  Please make sure that the file is not locked and that you have rights to create a file in " + backupDirectory);
                                    if (FMTRunMode == "/INTERFACE")
                                    {
                                        MessageBox.Show(string.Format(Fingerprint_Maintenance_Tool.Properties.Resources.msgDCOBackup, backupDirectory));
                                    }
                                    return false;
                                }

                                // IniReadValue returns "" rather than null when the key is
                                // missing, so ToLower is safe and a missing key sets the flag to
                                // true.
                                iniValue = oSettingsIni.IniReadValue("FMT", "FindFPXMLfiles");

                                if (iniValue.ToLower() == "false")
                                {
                                    WriteLog("FindFPXMLfiles = false");
                                    FindFPXMLfiles = false;
                                }
                                else
                                {
                                    WriteLog("FindFPXMLfiles = true");
                                    FindFPXMLfiles = true;
                                }


                                iniValue = oSettingsIni.IniReadValue("Database", "OracleFP");

                                // A non-numeric value leaves OracleFP at 0 because TryParse writes
                                // 0 on failure.
                                if (!string.IsNullOrEmpty(iniValue))
                                    int.TryParse(iniValue, out OracleFP);

                                settingsIniLoaded = true;
                                WriteLog("settingsIniLoaded = true");

                                // The COM objects are released explicitly so their references end
                                // before the method returns, not at garbage collection.
                                if (dcAppInfo != null)
                                {
                                    Marshal.ReleaseComObject(dcAppInfo);
                                    dcAppInfo = null;
                                }

                                if (dcAppList != null)
                                {
                                    Marshal.ReleaseComObject(dcAppList);
                                    dcAppList = null;
                                }

                                return true;
                            }
                            else
                            {
                                WriteLog("File does not exists. Current SetupDCO path: " + DCOFilePath);
                                WriteLog("Unable to find file listed as SetupDCO in the [Paths] section of Settings.ini or in the application file.");
                                if (FMTRunMode == "/INTERFACE")
                                {
                                    MessageBox.Show(string.Format(Fingerprint_Maintenance_Tool.Properties.Resources.msgDCOFile));
                                }
                                return false;
                            }
                        }
                        else
                        {
                            if (dcAppInfo != null)
                            {
                                Marshal.ReleaseComObject(dcAppInfo);
                                dcAppInfo = null;
                            }

                            if (dcAppList != null)
                            {
                                Marshal.ReleaseComObject(dcAppList);
                                dcAppList = null;
                            }

                            WriteLog("Unable to connect to the database. Check setting for FingerprintDatabase under the [Database] section in Settings.ini");
                            if (FMTRunMode == "/INTERFACE")
                            {
                                MessageBox.Show(Fingerprint_Maintenance_Tool.Properties.Resources.msgFPDBErr);
                            }
                            return false;
                        }
                    }
                    else
                    {
                        if (dcAppInfo != null)
                        {
                            Marshal.ReleaseComObject(dcAppInfo);
                            dcAppInfo = null;
                        }

                        if (dcAppList != null)
                        {
                            Marshal.ReleaseComObject(dcAppList);
                            dcAppList = null;
                        }

                        WriteLog("Unable to find FingerprintDatabase entry under the [Database] section of settings.ini.");
                        if (FMTRunMode == "/INTERFACE")
                        {
                            MessageBox.Show(Fingerprint_Maintenance_Tool.Properties.Resources.msgFPDBEntry);
                        }
                        return false;
                    }
                }
                else
                {
                    if (dcAppInfo != null)
                    {
                        Marshal.ReleaseComObject(dcAppInfo);
                        dcAppInfo = null;
                    }

                    if (dcAppList != null)
                    {
                        Marshal.ReleaseComObject(dcAppList);
                        dcAppList = null;
                    }

                    WriteLog("Folder dco_ApplicationName =dco_" + AppName);
                    WriteLog("Settings.ini file does not exists: " + sSettingsINI);
                    WriteLog("ERROR: This application requires a Settings.ini file in the same directory as the application resides, or in the location specified in the application file variable named 'settingsfile'.");
                    if (FMTRunMode == "/INTERFACE")
                    {
                        MessageBox.Show(Fingerprint_Maintenance_Tool.Properties.Resources.msgMissingINI);
                    }
                    return false;
                }

            }
            catch (Exception e)
            {
                WriteLog(e.ToString());
                WriteLog("Settings.ini file path: " + sSettingsINI);
                WriteLog("setupDCO file path: " + DCOFilePath);
                // Once the log is open the full exception is in FMT.log, so the user sees only the
                // exit message. Before that, the exception text goes into the message.
                if (AppExit)
                {
                    MessageBox.Show(Fingerprint_Maintenance_Tool.Properties.Resources.msgApplicationExit);
                }
                else
                {
                    string msg = string.Format(Fingerprint_Maintenance_Tool.Properties.Resources.msgConfigException, e.ToString());
                    MessageBox.Show(msg);
                }

                return false;
            }
        }

        /// <summary>
        /// Loads "&lt;fingerprintDir&gt;\&lt;FingerprintName&gt;.xml" and, for each F element,
        /// finds the first field node whose name equals the element's first attribute. If the
        /// element's first child has text other than "" or "0,0,0,0", a variable
        /// "Pos&lt;FingerprintName&gt;" holding that text is added to the node. Changes stay in
        /// memory until SaveDCOFile is called. Cost grows with F elements times field nodes.
        /// </summary>
        public void AddFPXMLtoSetupDCO(string FingerprintName)
        {
            WriteLog("Method: AddFPXMLtoSetupDCO.");

            XmlDocument fpxmlDoc = new XmlDocument();

            string xmlpath = fingerprintDir + "\\" + FingerprintName + ".xml";
            WriteLog("Loading: " + xmlpath);

            fpxmlDoc.Load(xmlpath);
            XmlNodeList fxmlfields = fpxmlDoc.GetElementsByTagName("F");

            TDCOLib.DCOSetup setup = Batch.SetupObject();
            TDCOLib.DCOSetupNode node = null;

            for (int i = 0; i < fxmlfields.Count; i++)
            {
                for (int j = 0; j < setup.NumOfNodes(FieldNodeType); j++)
                {
                    node = setup.GetNode(FieldNodeType, j);

                    string nodeName = node.Name.ToString();
                    // The F element's name is taken from its first attribute, so attribute order
                    // in the fingerprint XML matters.
                    string fxmlvalue = fxmlfields[i].Attributes[0].Value.ToString();

                    if (nodeName == fxmlvalue)
                    {
                        WriteLog("Attempting to write to: " + fxmlvalue);

                        if (fxmlfields[i].FirstChild.InnerText != "" && fxmlfields[i].FirstChild.InnerText != "0,0,0,0")
                        {
                            string varName = "Pos" + FingerprintName;
                            // An empty value counts as absent, so an existing non-empty Pos
                            // variable is never overwritten; it is only logged.
                            string varValue = node[varName];

                            if (varValue.Length == 0)
                            {
                                node.AddVariable(varName, fxmlfields[i].FirstChild.InnerText);
                            }
                            else
                            {
                                WriteLog("Node Pos" + FingerprintName + " already existed.  Value: " + fxmlfields[i].FirstChild.InnerText);
                            }
                        }
                        else
                        {
                            WriteLog("Node in FPXML was empty, or contained 0,0,0,0");
                        }

                        // Setting j to the node count ends the inner loop, so only the first field
                        // node with a matching name gets the variable.
                        j = setup.NumOfNodes(FieldNodeType);  //force us to exit the loop.
                    }
                }
            }
        }

        /// <summary>
        /// Does the same job as AddFPXMLtoSetupDCO on a raw XmlDocument. An F element matches a
        /// node in fields with the same first attribute whose parent element is named "S". If no
        /// child of that node already has first attribute "Pos&lt;FingerprintName&gt;", a new V
        /// element with attribute n="Pos&lt;FingerprintName&gt;" and the position text is appended.
        /// </summary>
        private void AddFPXMLtoSetupDCOORIGINAL(XmlDocument SetupDCO, XmlNodeList fields, string FingerprintName)
        {
            WriteLog("Method: AddFPXMLtoSetupDCOORIGINAL.");

            XmlDocument fpxmlDoc = new XmlDocument();

            string xmlpath = fingerprintDir + "\\" + FingerprintName + ".xml";
            WriteLog("Loading: " + xmlpath);

            fpxmlDoc.Load(xmlpath);
            XmlNodeList fxmlfields = fpxmlDoc.GetElementsByTagName("F");

            for (int i = 0; i < fxmlfields.Count; i++)
            {
                for (int j = 0; j < fields.Count; j++)
                {
                    if (fields[j].Attributes[0].Value.ToString() == fxmlfields[i].Attributes[0].Value.ToString() && fields[j].ParentNode.Name.ToString() == "S")
                    {
                        WriteLog("Attempting to write to: " + fxmlfields[i].Attributes[0].Value.ToString());

                        if (fxmlfields[i].FirstChild.InnerText != "" && fxmlfields[i].FirstChild.InnerText != "0,0,0,0")
                        {

                            XmlNodeList sdcofields = fields[j].ChildNodes;
                            bool AddNode = true;
                            // Scans every child without stopping, so each existing duplicate is
                            // logged.
                            for (int k = 0; k < sdcofields.Count; k++)
                            {
                                if (sdcofields[k].Attributes[0].Value.ToString() == "Pos" + FingerprintName)
                                {
                                    AddNode = false;
                                    WriteLog("Node Pos" + FingerprintName + " already existed.  Value: " + sdcofields[k].InnerText);
                                }
                            }

                            if (AddNode)
                            {
                                XmlNode newnode = SetupDCO.CreateElement("", "V", "");

                                XmlAttribute newatt = SetupDCO.CreateAttribute("n");
                                newatt.Value = "Pos" + FingerprintName;

                                WriteLog("   Adding: Pos" + FingerprintName);

                                newnode.Attributes.Append(newatt);
                                newnode = fields[j].AppendChild(newnode);



                                newnode.InnerText = fxmlfields[i].FirstChild.InnerText;

                                WriteLog("   Value: " + fxmlfields[i].FirstChild.InnerText);

                            }
                        }
                        else
                        {
                            WriteLog("Node in FPXML was empty, or contained 0,0,0,0");
                        }

                        // Ends the inner loop after the first matching field.
                        j = fields.Count;  //force us to exit the loop.
                    }
                }
            }
        }

        /// <summary>
        /// Reads the page type from the first attribute of the first P element, and HostName and
        /// HostID from V elements; each stays " " when absent, and later matches overwrite earlier
        /// ones. It inserts a Template row with tp_CCOPath set to FingerprintID, reads back the new
        /// tp_TemplateID by that path, then rewrites tp_CCOPath and tp_ImagePath to
        /// "&lt;dir&gt;\&lt;id&gt;.cco" and ".tif". Returns the new id, or "*" when either SendSQL
        /// call does not report exactly 1.
        /// </summary>
        public string AddFPXMLtoDatabase(string FingerprintID)
        {
            WriteLog("Method: AddFPXMLtoDatabase.");

            FingerprintDatabase myFingerprintDatabase = new FingerprintDatabase(LogFile.LogFileWriter);


            XmlDocument fpxmlDoc = new XmlDocument();

            string xmlpath = fingerprintDir + "\\" + FingerprintID + ".xml";
            WriteLog("Loading: " + xmlpath);

            fpxmlDoc.Load(xmlpath);
            XmlNodeList fxmlheader = fpxmlDoc.GetElementsByTagName("P");
            string fpxmlPageType = fxmlheader[0].Attributes[0].Value;

            XmlNodeList fxmlfields = fpxmlDoc.GetElementsByTagName("V");
            string fpxmlHostName = " ";
            string fpxmlHostID = " ";

            for (int i = 0; i < fxmlfields.Count; i++)
            {
                if (fxmlfields[i].Attributes[0].Value == "HostName")
                {
                    fpxmlHostName = fxmlfields[i].InnerText;
                }

                if ((fxmlfields[i].Attributes[0].Value == "HostID"))
                {
                    fpxmlHostID = fxmlfields[i].InnerText;
                }
            }

            // The result is a comma-separated pair. For "5,12", index 0 ("5") goes into
            // tp_PageType and index 1 ("12") into tp_HostID.
            string getindexes = myFingerprintDatabase.GetPageAndHostIndex(fpxmlPageType, fpxmlHostName, fpxmlHostID, FingerprintID);

            string[] theindexes = getindexes.Split(',');

            OleDbCommand myCommand = new OleDbCommand();

            string sDateFormatted;


            // The Oracle form converts the text with to_date. SQL Server gets a sortable
            // "yyyy-MM-ddTHH:mm:ss" string, and other providers get the current culture's short
            // date.
            if ((OracleFP == 1) || (myFingerprintDatabase.IsOracleConnection()))
            {
                myCommand.CommandText = "Insert INTO Template (tp_CCOPath,tp_HostID,tp_Status,tp_DateAdded,tp_PageType) Values (?, ?,'New', to_date(?,'MM/DD/YYYY'), ?)";

                // Month, day and year are joined with "/" with no zero padding.
                sDateFormatted = System.DateTime.Now.Month.ToString() + "/" + System.DateTime.Now.Day.ToString() + "/" + System.DateTime.Now.Year.ToString();
            }
            else
            {
                myCommand.CommandText = "Insert INTO Template (tp_CCOPath,tp_HostID,tp_Status,tp_DateAdded,tp_PageType) Values (?, ?,'New', ?, ?)";

                if (myFingerprintDatabase.IsSQLServerConnection())
                    sDateFormatted = System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                else
                    sDateFormatted = System.DateTime.Now.ToShortDateString();

            }

            // OleDb parameters are positional, so their names are ignored. The order must match
            // the placeholders: path, host id, date, page type.
            myCommand.Parameters.Add(new OleDbParameter("FingerprintID", FingerprintID));
            myCommand.Parameters.Add(new OleDbParameter("indexes1", theindexes[1]));
            myCommand.Parameters.Add(new OleDbParameter("FormattedDateStamp", sDateFormatted));
            myCommand.Parameters.Add(new OleDbParameter("indexes0", theindexes[0]));

            WriteLog("FingerprintID: " + FingerprintID + ", indexes1:" + theindexes[1] + ", FormattedDateStamp:" + sDateFormatted + ", indexes0: " + theindexes[0]);
            if (myFingerprintDatabase.SendSQL(myCommand) != 1)
            {
                WriteLog("ERROR: SQL was not executed: " + myCommand.CommandText);
                return "*";
            }
            else
            {
                WriteLog("SQL Executed Properly: " + myCommand.CommandText);
            }

            // A new command keeps the insert's four parameters from being sent with this query.
            myCommand = new OleDbCommand();

            // The row is found by the temporary tp_CCOPath equal to FingerprintID. If several rows
            // share that value, the first row returned supplies the id.
            myCommand.CommandText = "SELECT tp_TemplateID FROM Template Where tp_CCOPath =?";

            myCommand.Parameters.Add(new OleDbParameter("FingerprintID", FingerprintID));
            WriteLog("FingerprintID: " + FingerprintID);

            WriteLog("Executing SQL: " + myCommand.CommandText);

            DataSet myDataSet = myFingerprintDatabase.GetDBList(myCommand);

            DataTable myTable = myDataSet.Tables[0];

            string theNewtpTemplateID = myTable.Rows[0]["tp_TemplateID"].ToString();

            myCommand = new OleDbCommand();

            string theccoFile = fingerprintDir + "\\" + theNewtpTemplateID + ".cco";
            string thetifFile = fingerprintDir + "\\" + theNewtpTemplateID + ".tif";

            // Replaces the temporary FingerprintID in tp_CCOPath with the real .cco path named
            // after the new template id.
            myCommand.CommandText = "UPDATE Template SET tp_CCOPath = ?, tp_ImagePath = ? WHERE tp_TemplateID = ?";
            myCommand.Parameters.Add(new OleDbParameter("ccoFile", theccoFile));
            myCommand.Parameters.Add(new OleDbParameter("tifFile", thetifFile));
            myCommand.Parameters.Add(new OleDbParameter("NewTemplateID", theNewtpTemplateID));

            WriteLog("ccoFile: " + theccoFile + ", tifFile: " + thetifFile + ", NewTemplateID: " + theNewtpTemplateID);

            if (myFingerprintDatabase.SendSQL(myCommand) != 1)
            {
                WriteLog("ERROR: SQL was not executed: " + myCommand.CommandText);
                return "*";
            }
            else
            {
                WriteLog("SQL Executed Properly: " + myCommand.CommandText);
            }

            return theNewtpTemplateID;
        }

        /// <summary>
        /// Writes the in-memory setup, including all pending Pos variable edits, to DCOFilePath. On
        /// failure the message is logged and shown in a dialog in every run mode. Returns the
        /// WriteSetup result.
        /// </summary>
        public bool SaveDCOFile()
        {
            WriteLog("Method: SaveDCOFile.");

            bool saveSucess = false;
            saveSucess = Batch.SetupObject().WriteSetup(DCOFilePath);

            if (saveSucess)
            {
                WriteLog("Successfully saved the Setup DCO.");
            }
            else
            {
                string msg = string.Format(Fingerprint_Maintenance_Tool.Properties.Resources.msgDCOSaveError, DCOFilePath);
                WriteLog(msg);
                System.Windows.Forms.MessageBox.Show(msg, Fingerprint_Maintenance_Tool.Properties.Resources.ApplicationName, MessageBoxButtons.OK);
            }

            return saveSucess;
        }

        /// <summary>
        /// Batch is cleared even when unlocking fails, so no later method can use the setup.
        /// Closing and clearing the shared log writer makes later WriteLog calls do nothing.
        /// </summary>
        public void Close()
        {
            WriteLog("Method: Close.");

            if (Batch != null)
            {
                bool unlockSuccess = Batch.SetupObject().UnlockIt();
                if (!unlockSuccess)
                {
                    WriteLog("Could not unlock DCO.");
                }
                Batch = null;
            }

            if (LogFile.LogFileWriter != null)
            {
                LogFile.LogFileWriter.Close();
                LogFile.LogFileWriter = null;
            }
        }

        /// <summary>
        /// Removes "Pos&lt;TemplateID&gt;" from every field node, with no early exit, because more
        /// than one node may hold it, then saves the setup. An UnauthorizedAccessException gets the
        /// rights message and any other exception the detailed message; each is shown in
        /// "/INTERFACE" mode and logged otherwise. A save that returns false is reported by
        /// SaveDCOFile, not here.
        /// </summary>
        public void DeleteFingerprintFromDCO(string TemplateID, string FMTRunMode)
        {
            try
            {
                TDCOLib.DCOSetup setup = Batch.SetupObject();
                TDCOLib.DCOSetupNode node = null;

                for (int j = 0; j < setup.NumOfNodes(FieldNodeType); j++)
                {
                    node = setup.GetNode(FieldNodeType, j);
                    bool deleted = node.DeleteVariableByName("Pos" + TemplateID);
                    if (deleted)
                    {
                        WriteLog("Deleted Pos" + TemplateID + " from " + node.Name.ToString());
                    }
                }

                SaveDCOFile();
            }
            catch (Exception e)
            {
                if (e is System.UnauthorizedAccessException)
                {
                    string msg = string.Format(Fingerprint_Maintenance_Tool.Properties.Resources.msgFileSaveErrorRights, DCOFilePath, e.ToString());
                    if (FMTRunMode == "/INTERFACE")
                    {
                        MessageBox.Show(msg);
                    }
                    else
                    {
                        WriteLog(msg);
                    }
                }
                else
                {
                    string msg = string.Format(Fingerprint_Maintenance_Tool.Properties.Resources.msgFileSaveErrorDetail, DCOFilePath, e.ToString());
                    if (FMTRunMode == "/INTERFACE")
                    {
                        MessageBox.Show(msg);
                    }
                    else
                    {
                        WriteLog(msg);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the variable named value from the field node named key. Nothing is saved, so the
        /// caller must call SaveDCOFile. A missing node is skipped silently, a failed delete is
        /// logged, and exceptions are logged, not rethrown.
        /// </summary>
        public void DeleteVariableFromDCO(string key, string value)
        {
            try
            {
                bool keyDeleted = false;
                DCOSetup setup = Batch.SetupObject();

                DCOSetupNode node = null;
                node = setup.GetNodeByName(FieldNodeType, key);

                if (node != null)
                {
                    keyDeleted = node.DeleteVariableByName(value);
                    if (!keyDeleted)
                    {
                        WriteLog("Could not delete: " + key + " : " + value);
                    }
                }
            }
            catch (Exception e)
            {
                string msg = "Could not delete Key: " + key + " Value: " + value + ". Exception: " + e.ToString();
                WriteLog(msg);
            }
        }


        /// <summary>
        /// Each line is flushed at once, so the log holds every message up to an abrupt exit.
        /// Messages are dropped while LogFile.LogFileWriter is null.
        /// </summary>
        public void WriteLog(string logstring)
        {
            if (LogFile.LogFileWriter != null)
            {
                LogFile.LogFileWriter.WriteLine(logstring);
                LogFile.LogFileWriter.Flush();
            }
        }
    }
}
