/*
 * COM interface for the host application object; it supplies the primary library and the DST
 * string that the event handler hands to each SQL helper call.
 */
using System;
using System.Runtime.InteropServices;

namespace Hummingbird.DM.Extensions.Interop.DOCSObjects
{
    [ComImport]
    [Guid("1CF0DE76-8CAE-11D1-82A2-0060083F9B01")]
    [TypeIdentifier]
    public interface IApplication : IOMErrInfo
    {
        ILibrary PrimaryLibrary
        {
            [DispId(5)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        string DST
        {
            [DispId(6)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }
}
