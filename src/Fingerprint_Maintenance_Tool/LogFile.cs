/*
 * Opens a new log file, first renaming any existing one to the first unused numbered backup name,
 * then writes a header with version, creation time, backup name and current culture. The writer is
 * kept in a static field shared by every instance. CloseLog appends the closing time and closes
 * that writer.
 */
using System;
using System.IO;
using System.Data.SqlClient;
using System.Data.OleDb;

namespace Fingerprint_Maintenance_Tool
{
    class LogFile
    {
        /// <summary>
        /// Static, so the writer opened here is the one all code using this class reads.
        /// </summary>
        public static TextWriter LogFileWriter = null;

        public LogFile()
        {
        }

        public bool OpenLogFile(string filename,string version)
        {
            try
            {
                int Count = 0;
                string BackupFile = "";
                //Rename the existing log file
                if (File.Exists(filename))
                {
                    BackupFile = filename;
                    // For "fmt.log", the loop tries "fmt.log.1.bak", then "fmt.log.2.bak", and so
                    // on until a name is free.
                    while (File.Exists(BackupFile))
                    {
                        Count++;
                        // Drops the last three characters on the assumption that the name ends in
                        // ".log"; with a shorter name Substring throws and the method returns
                        // false.
                        BackupFile = filename.Substring(0, filename.Length - 3) + "log." + Count.ToString() + ".bak";
                    }
                    // The old log is moved aside so the StreamWriter below starts an empty file.
                    File.Move(filename, BackupFile);
                }

                LogFileWriter = new StreamWriter(filename);
                LogFileWriter.WriteLine("Dalrilin Fingerprint Maintenance Utility v." + version);
                LogFileWriter.WriteLine("Created: " + DateTime.Now.ToLongDateString());
                LogFileWriter.WriteLine("         " + DateTime.Now.ToLongTimeString());
                // BackupFile stays empty when no earlier log existed.
                LogFileWriter.WriteLine("Most recent backup: " + BackupFile);

                LogFileWriter.WriteLine();
                LogFileWriter.WriteLine("Current locale: " + System.Threading.Thread.CurrentThread.CurrentCulture.ToString());
                LogFileWriter.WriteLine();
                return true;
            }
            catch
            {
                // Any failure, from the rename or from creating the writer, is reported only as
                // false.
                return false;
            }
        }

        public void CloseLog()
        {
            // Does nothing when OpenLogFile never created a writer.
            if(LogFileWriter != null)
            {
                LogFileWriter.WriteLine("Log closed at: " + DateTime.Now.ToLongTimeString());
                LogFileWriter.Close();
            }
        }
    }
}
