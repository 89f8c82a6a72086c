/*
 * Wraps one OleDb connection held in a static field, so every instance shares it and each
 * successful or failed open replaces it. OpenFingerprintDatabase must run before the other
 * methods, since they attach that connection to their commands. The query and command helpers
 * catch their exceptions, write them to the optional log writer and return null, 0 or "" instead
 * of throwing. GetPageAndHostIndex builds on GetDBList: it looks up the page-type and host rows,
 * inserts whichever is missing and queries again, returning both ids joined by a comma.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using System.IO;
using DCFilter;
using System.Data.SqlClient;

namespace Fingerprint_Maintenance_Tool
{
    public class FingerprintDatabase
    {
        /// <summary>
        /// Null turns logging off; WriteLog checks it before each write.
        /// </summary>
        private TextWriter LogFileWriter = null;

        /// <summary>
        /// Static, so one connection is shared by all instances and replaced by each call to
        /// OpenFingerprintDatabase.
        /// </summary>
        public static OleDbConnection oConn;

        /// <summary>
        /// A null writer is accepted and simply disables logging.
        /// </summary>
        public FingerprintDatabase(TextWriter LogFileWriterParam)
        {
            LogFileWriter = LogFileWriterParam;
        }

        public void WriteLog(string logstring)
        {
            if(LogFileWriter != null)
            {
                LogFileWriter.WriteLine(logstring);
                // Flushing after every line pushes each entry to the underlying stream at once,
                // rather than leaving it buffered.
                LogFileWriter.Flush();
            }
        }

        public bool OpenFingerprintDatabase(string ConnectionString)
        {
            bool results;
            try
            {
                WriteLog("Opening Fingerprint Database");
                // Any earlier connection is closed before it is replaced, so at most one stays
                // open through this field.
                if (oConn != null)
                {
                    oConn.Close();
                    oConn = null;
                }
                // The field is assigned before Open, so when Open throws it still holds the new,
                // unopened connection while the method returns false.
                oConn = new OleDbConnection(ConnectionString);
                oConn.Open();
                results = true;
            }
            catch (Exception ex)
            {
                WriteLog("Exception openeing the fingerprint database: " + ex.ToString());
                results = false;
            }
            return results;
        }

        public bool IsOracleConnection()
        {
            if (oConn == null) return false;
            else
            {
                string ConnStr = oConn.ConnectionString;
                // Provider detection is a lowercase substring match; an empty string counts as
                // neither provider, and "provider = msdaora" with spaces would not match.
                if (ConnStr == "")
                    return false;
                else if (ConnStr.ToLower().Contains("provider=msdaora") || ConnStr.ToLower().Contains("provider=oraoledb.oracle"))
                    return true;
                else
                    return false;
            }
        }

        public bool IsSQLServerConnection()
        {
            if (oConn == null) return false;
            else
            {
                string ConnStr = oConn.ConnectionString;
                if (ConnStr == "")
                    return false;
                else if (ConnStr.ToLower().Contains("provider=sqloledb"))
                    return true;
                else
                    return false;
            }
        }

        public DataSet GetDBList(OleDbCommand paramSQL)
        {
            try
            {
                // The caller's command is rebound to the shared connection, which is already open,
                // so Fill leaves it open.
                paramSQL.Connection = oConn;
                OleDbDataAdapter pAdapter = new OleDbDataAdapter(paramSQL);
                DataSet Ds = new DataSet();
                pAdapter.Fill(Ds);
                return Ds;
            }
            catch (Exception e)
            {
                WriteLog("GetDBList Exception: " + e.ToString());
                WriteLog("Problem Command: " + paramSQL.CommandText);
                // Callers get null on any failure and must check before reading Tables.
                return null;
            }
        }

        public int DeleteFingerprint(string sTemplateID)
        {
            try
            {
                OleDbCommand oCmd = new OleDbCommand();
                OleDbParameter paramTemplateID = new OleDbParameter(":TemplateID", sTemplateID);
                string sSQL = "DELETE FROM Template where tp_TemplateID = :TemplateID";

                WriteLog("TemplateID: " + sTemplateID + ", Command: " + sSQL);
                oCmd.CommandText = sSQL;
                oCmd.Connection = oConn;
                oCmd.Parameters.Add(paramTemplateID);
                // Returns the number of rows deleted, or 0 when the command throws, so the two
                // cases look the same to the caller.
                return oCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                WriteLog("DeleteFingerprint Exception: " + e.ToString());
                return 0;
            }
        }

        public int SendSQL(OleDbCommand paramSQL)
        {
            try
            {
                paramSQL.Connection = oConn;
                // Like DeleteFingerprint, 0 means either no rows were affected or the command
                // failed; the log tells them apart.
                return paramSQL.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                WriteLog("SendSQL Exception: " + e.ToString());
                WriteLog("Command: " + paramSQL.CommandText);
                return 0;
            }
        }

        /// <summary>
        /// Returns "pageId,hostId", for example "12,34". The page lookup repeats until a row is
        /// found, inserting the page type on a pass that finds none. The host lookup stops after
        /// five passes, so an unresolved host yields "12," with an empty host part. Any exception
        /// outside the inner handlers, including a null DataSet from GetDBList, returns "".
        /// </summary>
        public string GetPageAndHostIndex(string PageName, string HostName, string HostID, string TemplateID)
        {
            try
            {
                string nResultPage = "";
                string nResultHost = "";
                OleDbCommand oCmd = new OleDbCommand();

                while ((nResultPage == ""))
                {
                    oCmd.Parameters.Clear();
                    // OleDb binds "?" placeholders by position, so the parameter name given below
                    // does not affect the binding.
                    oCmd.CommandText = "Select pt_PageTypeID from PageType WHERE pt_PageType = ?";
                    oCmd.Parameters.Add(new OleDbParameter("PageName", PageName));

                    WriteLog("PageName: " + PageName + ", Command: " + oCmd.CommandText);

                    DataSet pDs = GetDBList(oCmd);

                    // The parameters are cleared so the host loop can reuse the same command
                    // object.
                    oCmd.Parameters.Clear();
                    DataTable pTab = pDs.Tables[0];
                    // No row means the page type is new: it is inserted here, and the next pass
                    // selects its generated id.
                    if (pTab.Rows.Count == 0)
                    {
                        OleDbCommand oCmd2 = new OleDbCommand();
                        OleDbParameter paramPageType = new OleDbParameter(":PageType", PageName);
                        string sSQL = "INSERT INTO PageType (pt_PageType) VALUES (?)";

                        WriteLog("PageType: " + PageName + ", Command: " + sSQL);
                        oCmd2.Connection = oConn;
                        oCmd2.CommandText = sSQL;
                        oCmd2.Parameters.Add(paramPageType);
                        oCmd2.ExecuteNonQuery();
                        // An insert that throws leaves this loop through the outer catch, so the
                        // method returns "".
                        oCmd2 = null; paramPageType = null;
                    }
                    else
                    {
                        nResultPage = pTab.Rows[0]["pt_PageTypeID"].ToString();
                    } 
                }

                int repeatCount = 0;
                // A found host ends the loop through nResultHost; repeatCount ends it after five
                // passes.
                while ((nResultHost == "") && repeatCount < 5)
                {
                    oCmd.Parameters.Clear();
                    oCmd.CommandText = "Select hs_HostID from Host WHERE hs_RefName = ?";
                    oCmd.Parameters.Add(new OleDbParameter("HostName", HostName));

                    WriteLog("HostName: " + HostName + ", Command: " + oCmd.CommandText);

                    DataSet hDs = GetDBList(oCmd);

                    DataTable hTab = hDs.Tables[0];
                    // When the host is missing it is inserted, and the following pass of the loop
                    // reads the new id. For example, a first pass that inserts is followed by a
                    // second pass that selects.
                    if ((hTab.Rows.Count == 0) )
                    {
                        OleDbCommand oCmd3 = new OleDbCommand();
                        OleDbParameter paramHostName = new OleDbParameter(":HostName", HostName);
                        OleDbParameter paramHostID = new OleDbParameter(":HostID", HostID);
                        string sSQL = "INSERT INTO Host (hs_RefName,hs_RefID) VALUES (?,?)";

                        WriteLog("HostName: " + HostName + ", HostID: " + HostID + ", Command: " + sSQL);
                        oCmd3.Connection = oConn;
                        oCmd3.CommandText = sSQL;
                        oCmd3.Parameters.Add(paramHostName);
                        oCmd3.Parameters.Add(paramHostID);
                        try
                        {
                            // If inserting with HostID fails, the handler below retries with
                            // TemplateID as the reference id.
                            oCmd3.ExecuteNonQuery();
                        }
                        catch
                        {
                            WriteLog("Previous SQL failed so try again and use TemplateID as HostID.");
                            //use TemplateID since HostID may not be unique
                            OleDbCommand oCmd4 = new OleDbCommand();
                            OleDbParameter paramHostName2 = new OleDbParameter(":HostName", HostName);
                            OleDbParameter paramHostID2 = new OleDbParameter(":HostID", TemplateID);
                            sSQL = "INSERT INTO Host (hs_RefName,hs_RefID) VALUES (?,?)";

                            WriteLog("HostName: " + HostName + ", HostID: " + TemplateID + ", Command: " + sSQL);
                            oCmd4.CommandText = sSQL;
                            oCmd4.Connection = oConn;
                            oCmd4.Parameters.Add(paramHostName2);
                            oCmd4.Parameters.Add(paramHostID2);
                            try
                            {
                                oCmd4.ExecuteNonQuery();
                            }
                            catch (Exception e)
                            {
                                WriteLog("GetPageAndHostIndex 'oCmd.ExecuteNonQuery()' Exception: " + e.ToString());
                                // Both inserts failed, so the method gives up at once with ""
                                // rather than trying another pass.
                                return "";
                            }
                            finally
                            {
                                oCmd4 = null; paramHostName2 = null; paramHostID2 = null;
                            }
                        }
                        finally
                        {
                            oCmd3 = null;
                            paramHostName = null;
                            paramHostID = null;
                        }
                    }
                    else
                    {
                        nResultHost = hTab.Rows[0]["hs_HostID"].ToString();
                    }
                    // The counter rises on every pass, whether or not that pass inserted a row.
                    repeatCount++;
                }
                oCmd = null;
                return nResultPage + "," + nResultHost;
            }
            catch(Exception e2)
            {
                WriteLog("GetPageAndHostIndex Exception: " + e2.ToString());
                return "";
            }
        }

    }
}
