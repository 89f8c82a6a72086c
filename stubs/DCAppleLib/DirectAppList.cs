// Stand-in for the host's application list (COM class DCAppleLib.DirectAppList): an
// application is the file "<name>.app" in the current folder, one "key=value" line a key.
// A missing file is an application with no keys.
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace DCAppleLib
{
    [Guid("F32F8BBA-35E8-42D3-8317-699B3CB58940")]
    public class DirectAppList
    {
        public void OpenApplication(string name, out IDCAppInfo appInfo)
        {
            appInfo = new DCAppInfo(Path.Combine(Directory.GetCurrentDirectory(), name + ".app"));
        }
    }

    public class DCAppInfo : IDCAppInfo
    {
        private readonly Dictionary<string, string> keys = new Dictionary<string, string>();

        public DCAppInfo(string appFile)
        {
            if (!File.Exists(appFile)) return;
            foreach (string line in File.ReadAllLines(appFile))
            {
                int equals = line.IndexOf('=');
                if (equals > 0)
                    keys[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
        }

        public bool GetKeyValue(string bstrKey, EStorageMode EStorageMode, bool bEncoded, out string pbstrRes)
        {
            if (keys.TryGetValue(bstrKey, out pbstrRes))
                return true;
            pbstrRes = "";
            return false;
        }
    }
}
