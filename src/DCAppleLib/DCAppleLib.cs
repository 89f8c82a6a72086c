/*
 * Declares COM interop types: a storage-mode enum and an interface whose one method looks up a
 * string value by key, returning success as a bool.
 */
namespace DCAppleLib
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security;

    [TypeIdentifier("4bff2c70-7822-43d9-9703-39fd43a890bd", "DCAppleLib.EStorageMode")]
    public enum EStorageMode
    {
        /// <summary>
        /// With no explicit values the members are numbered in order from 0, so storeDefault is 0
        /// and storeXML is 5.
        /// </summary>
        storeDefault,
        storeRemove,
        storeText,
        storeCDATA,
        storeAsFSPath,
        storeXML
    }

    [ComImport, TypeIdentifier, Guid("66EFE87C-B962-439E-BB3D-093AD0EFCE9F")]
    public interface IDCAppInfo
    {
        /// <summary>
        /// The result comes back through the out BSTR; the bool return carries success.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(6)]
        bool GetKeyValue([In, MarshalAs(UnmanagedType.BStr)] string bstrKey, [In] EStorageMode EStorageMode, [In] bool bEncoded, [Out, MarshalAs(UnmanagedType.BStr)] out string pbstrRes);
    }
}
