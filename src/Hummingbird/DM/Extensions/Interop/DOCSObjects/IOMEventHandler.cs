/*
 * IUnknown-based COM callback interface whose Init and Terminate each receive the host application
 * object; the implementing class does its database work in Init.
 */
using System;
using System.Runtime.InteropServices;

namespace Hummingbird.DM.Extensions.Interop.DOCSObjects
{
    [ComImport]
    [TypeIdentifier]
    [Guid("36954E50-D81E-11D1-8B2B-00609775D351")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOMEventHandler
    {
        void Init([In] [MarshalAs(UnmanagedType.Interface)] IApplication pApp);
        void Terminate([In] [MarshalAs(UnmanagedType.Interface)] IApplication pApp);
    } 
}
