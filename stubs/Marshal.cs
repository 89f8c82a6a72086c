// Stand-in for the COM class activation of System.Runtime.InteropServices.Marshal, which
// Mono does not offer: a type of this name compiled into the exe wins over mscorlib's.
// GetTypeFromCLSID gives the class of this program whose [Guid] is the CLSID; the classes
// it gives are managed objects, so ReleaseComObject has nothing to release.
using System.Reflection;

namespace System.Runtime.InteropServices
{
    internal static class Marshal
    {
        public static Type GetTypeFromCLSID(Guid clsid)
        {
            foreach (Type type in Assembly.GetExecutingAssembly().GetTypes())
            {
                if (type.IsClass && type.IsDefined(typeof(GuidAttribute), false) && type.GUID == clsid)
                    return type;
            }
            throw new COMException("Class not registered: " + clsid.ToString("B"));
        }

        public static int ReleaseComObject(object o)
        {
            return 0;
        }
    }
}
