/*
 * COM library interface; only Name is read, to form the per-library registry value name looked up
 * for the shadow path.
 */
using System;
using System.Runtime.InteropServices;

namespace Hummingbird.DM.Extensions.Interop.DOCSObjects
{
    [ComImport]
    [Guid("1CF0DE78-8CAE-11D1-82A2-0060083F9B01")]
    [TypeIdentifier]
    public interface ILibrary : IOMErrInfo
    {

        string Name
        {
            [DispId(6)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }
}
