/*
 * COM interop interface extending ICustomTMDco; its one method returns the setup object as a COM
 * interface pointer.
 */
namespace TDCOLib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("69F9D30A-BEA7-4CC5-9A58-75A489B54C64"), TypeIdentifier]
    public interface IDCO : ICustomTMDco
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x22)]
        [return: MarshalAs(UnmanagedType.Interface)]
        DCOSetup SetupObject();
    }
}
