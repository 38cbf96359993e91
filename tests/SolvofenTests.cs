/*
 * Drives the solvofen add-in directly, without a document client, and checks what it did through
 * two outputs: the statements SqlObject recorded and the solvofen.log file found in the per-test
 * TEMP folder. SqlObject keeps its statements and answers in static fields, so each test instance
 * clears them before a test sets its own answers. Registry values written through SetValue are
 * recorded so that Dispose deletes exactly those values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using stubs;
using Xunit;

namespace ixnoren.Tests
{
    /// <summary>
    /// Runs the add-in with the SQL object stand-in registered, a TEMP folder of its own and the
    /// registry values that each test sets; the values are removed afterwards.
    /// </summary>
    public class SolvofenTests : IDisposable
    {
        /// <summary>
        /// Key under HKLM that holds tracelog; 1 turns tracing on, and a non-numeric string makes
        /// the read fail.
        /// </summary>
        private const string Settings = @"Software\Renmelin\solvofen";
        /// <summary>
        /// The value named "%" plus the library name gives the shadow path, and it wins over Drive
        /// when both are set, as the first test shows.
        /// </summary>
        private const string Shadow = @"Software\Hummingbird\PowerDOCS\Core\Plugins\Fusion\Shadow";
        /// <summary>
        /// Its Drive value is used when the library has no Shadow entry; the WoW6432Node copy is
        /// used only when this one is absent.
        /// </summary>
        private const string Drive = @"Software\Hummingbird\PowerDOCS\Core\Plugins\Fusion\DOCSShadowPath";
        private const string WowDrive = @"Software\WoW6432Node\Hummingbird\PowerDOCS\Core\Plugins\Fusion\DOCSShadowPath";

        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each run gets a distinct folder.
        /// </summary>
        private readonly string sTemp = Path.Combine(Path.GetTempPath(), "solvofen-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Each tuple is root, key path and value name; the keys themselves are left in place.
        /// </summary>
        private readonly List<Tuple<RegistryKey, string, string>> setValues = new List<Tuple<RegistryKey, string, string>>();
        private readonly solvofen addIn = new solvofen();
        /// <summary>
        /// "LIB1" must match the "%LIB1" value name that the first test writes.
        /// </summary>
        private readonly DocumentClient app = new DocumentClient("LIB1", "DST1");

        public SolvofenTests()
        {
            Directory.CreateDirectory(sTemp);
            // This is set before any add-in call, so the log is written to sTemp and not to a
            // shared folder.
            Environment.SetEnvironmentVariable("TEMP", sTemp);
            SqlObject.Register();
            // Static state from an earlier test would otherwise leak statements, errors or rows
            // into this one.
            SqlObject.Reset();
        }

        public void Dispose()
        {
            foreach (Tuple<RegistryKey, string, string> value in setValues)
                RemoveValue(value.Item1, value.Item2, value.Item3);
            Directory.Delete(sTemp, true);
        }

        /// <summary>
        /// RegistryKey.SetValue picks the kind from the object, so int 1 is stored as a DWORD and
        /// "yes" as a string.
        /// </summary>
        private void SetValue(RegistryKey root, string sKey, string sName, object value)
        {
            using (RegistryKey key = root.CreateSubKey(sKey))
                key.SetValue(sName, value);
            setValues.Add(Tuple.Create(root, sKey, sName));
        }

        private static void RemoveValue(RegistryKey root, string sKey, string sName)
        {
            using (RegistryKey key = root.OpenSubKey(sKey, true))
                key?.DeleteValue(sName, false);
        }

        private string LogFile()
        {
            return Path.Combine(sTemp, "solvofen.log");
        }

        private string Log()
        {
            // An absent log reads as empty, so DoesNotContain passes when nothing was traced.
            return File.Exists(LogFile()) ? File.ReadAllText(LogFile()) : string.Empty;
        }

        private static string LastStatement()
        {
            // This throws when nothing was executed.
            return SqlObject.Statements[SqlObject.Statements.Count - 1];
        }

        [Fact]
        public void InitRecordsTheLoginRowWithTheLibrarysShadowPath()
        {
            SetValue(Registry.LocalMachine, Settings, "tracelog", 1);
            SetValue(Registry.CurrentUser, Shadow, "%LIB1", @"C:\Shadow\LIB1");
            SetValue(Registry.CurrentUser, Drive, "Drive", @"D:\Drive");
            // The apostrophe tests quoting: the SQL must carry it doubled, as the expected value
            // shows.
            Environment.SetEnvironmentVariable("USERPROFILE", @"C:\Users\o'brien");

            addIn.Init(app);

            string sUser = Regex.Escape((Environment.UserDomainName + "\\" + Environment.UserName).ToUpper());
            string sMachine = Regex.Escape(Environment.MachineName.ToUpper());
            // This captures a yyyy-MM-ddTHH:mm:ss timestamp; the \1 later requires the INSERT to
            // reuse exactly the timestamp written by the UPDATE.
            string sTime = @"\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d";
            string sProfile = Regex.Escape(@"C:\Users\o''brien");
            string sShadow = Regex.Escape(@"C:\Shadow\LIB1");
            // This is an upsert: UPDATE, then INSERT when @@ROWCOUNT is 0. The table is
            // unqualified because no owner row was answered.
            Assert.Matches(@"^\s*UPDATE \[USER_COMPUTERS\] SET \[LOGIN_TIMESTAMP\]='(" + sTime + @")', \[USERPROFILE\]='" + sProfile + @"', \[SHADOW_PATH\]='" + sShadow
                + @"' WHERE \[NETWORK_ALIAS\]='" + sUser + @"' and \[COMPUTER_ID\]='" + sMachine + @"';\s*IF @@ROWCOUNT=0\s*"
                + @"INSERT INTO \[USER_COMPUTERS\] \(\[NETWORK_ALIAS\],\[COMPUTER_ID\],\[LOGIN_TIMESTAMP\], \[USERPROFILE\], \[SHADOW_PATH\]\) VALUES \('"
                + sUser + "','" + sMachine + @"','\1','" + sProfile + "','" + sShadow + @"'\);\s*$", LastStatement());
            Assert.Contains("Init called", Log());
        }

        [Fact]
        public void InitFallsBackToTheDriveValuesInOrderAndQualifiesTheTableByItsOwner()
        {
            SetValue(Registry.CurrentUser, Drive, "Drive", @"D:\Drive");
            SetValue(Registry.CurrentUser, WowDrive, "Drive", @"W:\Wow");
            // Every query now answers this row, so the owner lookup yields "dbo" and the table is
            // prefixed with it.
            SqlObject.AnswerRow(new[] { "name" }, "dbo");

            addIn.Init(app);

            Assert.Contains("UPDATE dbo.[USER_COMPUTERS]", LastStatement());
            Assert.Contains("INSERT INTO dbo.[USER_COMPUTERS]", LastStatement());
            Assert.Contains(@"[SHADOW_PATH]='D:\Drive'", LastStatement());

            // Reset also clears the owner row, so the second Init builds an unqualified table
            // name.
            RemoveValue(Registry.CurrentUser, Drive, "Drive");
            SqlObject.Reset();

            addIn.Init(app);

            Assert.Contains("UPDATE [USER_COMPUTERS]", LastStatement());
            Assert.Contains(@"[SHADOW_PATH]='W:\Wow'", LastStatement());
        }

        [Fact]
        public void InitOnlyLogsASqlErrorAndANonNumericTracelog()
        {
            SetValue(Registry.LocalMachine, Settings, "tracelog", "yes");
            // Every statement now reports error 208; Init must log it and not throw, or the test
            // fails.
            SqlObject.AnswerError(208, "Invalid object name");

            addIn.Init(app);

            Assert.Contains("Cannot read registry key", Log());
            Assert.Contains("Could not execute SQL sentence", Log());
            Assert.Contains("Invalid object name", Log());
            // The bad tracelog leaves tracing off, yet errors are still logged.
            Assert.DoesNotContain("Init called", Log());
        }

        [Fact]
        public void ExecuteSQLTakesCode9AsSuccessAndWrapsOtherErrors()
        {
            // Code 9 counts as success, so no exception is thrown and the statement is still
            // recorded.
            SqlObject.AnswerError(9, "no rows affected");
            addIn.ExecuteSQL("DST1", "DELETE FROM T1");
            Assert.Equal("DELETE FROM T1", LastStatement());

            SqlObject.AnswerError(102, "Incorrect syntax");
            Exception ex = Assert.Throws<Exception>(() => addIn.ExecuteSQL("DST1", "DELETE T1 WHERE"));
            // For any other code, the thrown message carries the SQL and the inner exception
            // carries ErrDescription.
            Assert.Contains("DELETE T1 WHERE", ex.Message);
            Assert.Contains("Incorrect syntax", ex.InnerException.Message);
        }

        [Fact]
        public void ExecuteSelectSQLReadsTheLastColumnOfThatNameInTheFirstRow()
        {
            // "name" matches both "Name" and "NAME", so the match ignores case, and the later
            // column's value wins.
            SqlObject.AnswerRow(new[] { "ID", "Name", "NAME" }, 1, "first", "last");
            Assert.Equal("last", addIn.ExecuteSelectSQL("DST1", "SELECT * FROM T1", "name"));
            Assert.Equal(string.Empty, addIn.ExecuteSelectSQL("DST1", "SELECT * FROM T1", "OWNER"));

            SqlObject.Reset();
            // With no rows answered, the result is empty, as it is for a missing column.
            Assert.Equal(string.Empty, addIn.ExecuteSelectSQL("DST1", "SELECT * FROM T1", "name"));
        }

        [Fact]
        public void TerminateTracesOnlyWhenTracelogIsSet()
        {
            addIn.Init(app);
            addIn.Terminate(app);
            Assert.DoesNotContain("Terminate called", Log());

            SetValue(Registry.LocalMachine, Settings, "tracelog", 1);
            // Init runs again after tracelog is set, so tracing is on before Terminate.
            addIn.Init(app);
            addIn.Terminate(app);
            Assert.Contains("Terminate called", Log());
        }

        [Fact]
        public void MenuSinkTracesAndExecuteMenuItemAnswers2()
        {
            // These three run without Init or tracelog, yet each one traces a line, in call order.
            addIn.GetMenuItems(null, null);
            addIn.SelectionChanged(null, null);
            Assert.Equal(2, addIn.ExecuteMenuItem(null, "CMD1"));

            string[] lines = File.ReadAllLines(LogFile());
            Assert.EndsWith("GetMenuItems called", lines[0]);
            Assert.EndsWith("SelectionChanged called", lines[1]);
            Assert.EndsWith("ExecuteMenuItem called", lines[2]);
        }
    }
}
