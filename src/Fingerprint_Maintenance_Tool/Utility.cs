using System;
using DCFilter;
using System.Data.OleDb;
using System.Data.SqlClient;

namespace Fingerprint_Maintenance_Tool
{
    public class Utility
    {
        /// <summary>
        /// Strips "..\" and "../" sequences from the string; null is passed back unchanged.
        /// </summary>
        public static string SafeString(string inputStr)
        {
            if (inputStr == null) return inputStr;

            // One pass only, so a sequence rebuilt by the removal stays in the result.
            return inputStr.Replace(@"..\", "").Replace("../", "");
        }
    }
}
