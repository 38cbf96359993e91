using System;
using System.Runtime.InteropServices;

namespace Hummingbird.DM.Server.Interop.PCDClient
{
    [ComImport]
    [TypeIdentifier]
    [Guid("0BEF42B9-BDC7-4FFF-B0D3-438E7C1196C5")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface PCDSQL
    {
        /// <summary>
        /// Connection string of the library whose database the statements run on.
        /// </summary>
        void SetDST([In] [MarshalAs(UnmanagedType.BStr)] string bstrDST);
        void Execute([In] [MarshalAs(UnmanagedType.BStr)] string bstrSQL);
        /// <summary>
        /// 0 after a statement that ran; any other code is an error, described by ErrDescription.
        /// </summary>
        int GetSQLErrorCode();
        string ErrDescription
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        void ReleaseResults();
        int GetColumnCount();
        int GetRowCount();
        /// <summary>
        /// Column indexes are 1-based.
        /// </summary>
        object GetColumnName(int iColumn);
        object GetColumnValue(int iColumn);
    }
}
