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

            // Repeated until nothing changes, so a sequence rebuilt by a removal is removed too.
            string previousStr;
            do
            {
                previousStr = inputStr;
                inputStr = inputStr.Replace(@"..\", "").Replace("../", "");
            } while (inputStr != previousStr);
            return inputStr;
        }
    }
}
