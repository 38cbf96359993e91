// Stand-in for the document server's SQL object (class id 69F83C29-7DA5-4F66-B94A-F752BB07E763),
// which this machine lacks. Its database speaks T-SQL, which no engine here runs, so it runs
// nothing: it prints and keeps each statement, and answers error code 0 and no rows unless a
// test's own call has set an error or one row for it to answer with.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Hummingbird.DM.Server.Interop.PCDClient;

namespace stubs
{
    [ComVisible(true)]
    public class SqlObject : PCDSQL
    {
        private delegate IntPtr ClassFactory(ref Guid clsid);

        [DllImport("ole32.dll")]
        private static extern void SetClassFactory(ClassFactory factory);

        private static readonly Guid Clsid = new Guid("69F83C29-7DA5-4F66-B94A-F752BB07E763");

        // Kept in a static field, so the delegate that the native factory calls is never collected.
        private static ClassFactory factory;

        /// <summary>
        /// Every statement executed, in order.
        /// </summary>
        public static readonly List<string> Statements = new List<string>();

        private static int iErrorCode;
        private static string sErrorText = string.Empty;
        private static string[] aColumnNames = new string[0];
        private static object[] aRow;

        private string sDST = string.Empty;

        /// <summary>
        /// Lets COM's class activation create this object for its class id.
        /// </summary>
        public static void Register()
        {
            factory = (ref Guid clsid) => clsid == Clsid ? Marshal.GetIUnknownForObject(new SqlObject()) : IntPtr.Zero;
            SetClassFactory(factory);
        }

        /// <summary>
        /// Forgets the statements and answers error code 0 with no rows again.
        /// </summary>
        public static void Reset()
        {
            Statements.Clear();
            AnswerError(0, string.Empty);
            AnswerRow(new string[0]);
        }

        public static void AnswerError(int iCode, string sText)
        {
            iErrorCode = iCode;
            sErrorText = sText;
        }

        public static void AnswerRow(string[] aNames, params object[] aValues)
        {
            aColumnNames = aNames;
            aRow = aNames.Length > 0 ? aValues : null;
        }

        public void SetDST(string bstrDST)
        {
            sDST = bstrDST;
        }

        public void Execute(string bstrSQL)
        {
            Console.WriteLine(sDST + ": " + bstrSQL);
            Statements.Add(bstrSQL);
        }

        public int GetSQLErrorCode()
        {
            return iErrorCode;
        }

        public string ErrDescription
        {
            get { return sErrorText; }
        }

        public void ReleaseResults()
        {
        }

        public int GetColumnCount()
        {
            return aColumnNames.Length;
        }

        public int GetRowCount()
        {
            return aRow == null ? 0 : 1;
        }

        public object GetColumnName(int iColumn)
        {
            return aColumnNames[iColumn - 1];
        }

        public object GetColumnValue(int iColumn)
        {
            return aRow[iColumn - 1];
        }
    }
}
