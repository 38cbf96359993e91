/*
 * IUnknown-based COM callback interface for a document menu: the host passes the selected profiles
 * with a menu object to GetMenuItems and SelectionChanged, and a command ID to ExecuteMenuItem,
 * which returns a short.
 */
using System;
using System.Runtime.InteropServices;

namespace Hummingbird.DM.Extensions.Interop.DOCSObjects
{
    [ComImport]
    [TypeIdentifier]
    [Guid("241ED4D0-D840-11D1-8B2B-00609775D351")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOMDocumentMenuSink
    {
        void GetMenuItems([In] [MarshalAs(UnmanagedType.Interface)] IDocProfiles pProfiles, [In] [MarshalAs(UnmanagedType.Interface)] ControlMenu pMenu);
        void SelectionChanged([In] [MarshalAs(UnmanagedType.Interface)] IDocProfiles pProfiles, [In] [MarshalAs(UnmanagedType.Interface)] ControlMenu pMenu);
        short ExecuteMenuItem([In] [MarshalAs(UnmanagedType.Interface)] IDocProfiles pProfiles, [In] [MarshalAs(UnmanagedType.BStr)] string bstrCmdID);
    }
}
