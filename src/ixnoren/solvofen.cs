/*
 * Records the current user, machine, user profile folder and shadow path in a USER_COMPUTERS table
 * when the host calls Init, updating the row for that user and machine or inserting one. Init
 * first reads a trace flag from the registry, then finds the table owner through SQL Server
 * catalog tables and, failing that, ALL_OBJECTS, and builds an owner-qualified upsert. Each query
 * uses a fresh PCDSQL COM object bound to the application's DST and released afterwards. Menu
 * callbacks and Terminate only write trace lines to a log file in TEMP.
 */
using System;
using System.IO;

using Hummingbird.DM.Server.Interop.PCDClient;
using Hummingbird.DM.Extensions.Interop.DOCSObjects;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace ixnoren
{
    public class solvofen : IOMEventHandler, IOMDocumentMenuSink
    {
        /// <summary>
        /// Gates trace logging; it is true until Init reads the registry, so callbacks arriving
        /// before Init still log.
        /// </summary>
        private bool bTrace = true;

        public void Init(IApplication pApp)
        {                
            try
            {
                // A missing value gives the default 0 and a missing key gives null, coalesced to
                // 0; any number above zero, e.g. 1, turns tracing on.
                bTrace = Convert.ToInt32(Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Renmelin\solvofen", "tracelog", 0) ?? 0) > 0;
            }
            catch(Exception ex)
            {                
                // A non-numeric value or a failed registry read lands here and disables tracing.
                WriteInLog("Cannot read registry key HKEY_LOCAL_MACHINE\\Software\\Renmelin\\solvofen\\tracelog");
                bTrace = false;
            }

            if (bTrace)
                WriteInLog("Init called");

            // Declared outside the try so the catch below can log the statement that failed.
            string sSQL = "";
            try
            {
                // Empty when no owner is found, in which case the table name is used unqualified.
                string sOwner = GetTableOwner(pApp.DST, "USER_COMPUTERS");
                // The upper-cased DOMAIN\USER and machine name together identify the row to
                // update.
                string sUserName = Environment.UserDomainName.ToUpper() + "\\" + Environment.UserName.ToUpper();
                string sMachine = Environment.MachineName.ToUpper();
		string sUserProfile = Environment.GetEnvironmentVariable("USERPROFILE") ?? string.Empty;
                // The first non-empty result wins: a per-library value named '%' plus the primary
                // library name, then the shared Drive value, then the Drive value under
                // WoW6432Node.
                string sShadowPath =   GetRegistryKey(@"HKEY_CURRENT_USER\Software\Hummingbird\PowerDOCS\Core\Plugins\Fusion\Shadow", "%" + pApp.PrimaryLibrary.Name);
                if (string.IsNullOrEmpty(sShadowPath))
                    sShadowPath = GetRegistryKey(@"HKEY_CURRENT_USER\Software\Hummingbird\PowerDOCS\Core\Plugins\Fusion\DOCSShadowPath", "Drive");

                if (string.IsNullOrEmpty(sShadowPath))
                    sShadowPath = GetRegistryKey(@"HKEY_CURRENT_USER\Software\WoW6432Node\Hummingbird\PowerDOCS\Core\Plugins\Fusion\DOCSShadowPath", "Drive");

                // {3} is the owner plus a dot or nothing, and {0} is local time in sortable form
                // (yyyy-MM-ddTHH:mm:ss); the INSERT runs only when the UPDATE touched no row,
                // giving one row per user and machine.
                sSQL = String.Format(@"
                                          UPDATE {3}[USER_COMPUTERS] SET [LOGIN_TIMESTAMP]='{0}', [USERPROFILE]='{4}', [SHADOW_PATH]='{5}' WHERE [NETWORK_ALIAS]='{1}' and [COMPUTER_ID]='{2}';
                                          IF @@ROWCOUNT=0 
                                             INSERT INTO {3}[USER_COMPUTERS] ([NETWORK_ALIAS],[COMPUTER_ID],[LOGIN_TIMESTAMP], [USERPROFILE], [SHADOW_PATH]) VALUES ('{1}','{2}','{0}','{4}','{5}');",
                                      DateTime.Now.ToString("s"),EscapeSQL(sUserName),EscapeSQL(sMachine),sOwner == string.Empty ? "" : sOwner + ".", EscapeSQL(sUserProfile), EscapeSQL(sShadowPath));
                if(bTrace)
                    WriteInLog(sSQL);

                // Failures surface here as exceptions and are logged by the catch below rather
                // than reaching the host.
                ExecuteSQL(pApp.DST, sSQL );

            }
            catch(Exception ex)
            {
                WriteInLog("Could not execute SQL sentence - " + sSQL + " - " + ex.ToString());
            }
        }

        private string EscapeSQL(string sValue)
        {
            // Doubles single quotes so a value stays inside its quoted literal, e.g. it's becomes
            // it''s; null becomes empty.
            return (sValue ?? string.Empty).Replace("'", "''");
        }

        private string GetRegistryKey(string sKey, string sValue)
        {
            try
            {
                // Returns empty when the value is missing (the default) or the key is missing
                // (null); a non-string value makes the cast throw, which is logged.
                return (string)Registry.GetValue(sKey, sValue, string.Empty) ?? string.Empty;
            }
            catch(Exception ex)
            {
                WriteInLog("Could not read key '" + sKey + "' value '" + sValue + "' - " + ex.ToString());
            }

            return string.Empty;
        }

        public void Terminate(IApplication pApp)
        {
            if (bTrace)
                WriteInLog("Terminate called");
        }

        public short ExecuteMenuItem(IDocProfiles pProfiles,
            string bstrCmdID)
        {
            if (bTrace)
                WriteInLog("ExecuteMenuItem called");

            // Fixed result for every command ID; no command is acted on.
            return 2; 
        }

        /// <summary>
        /// Adds no items to the menu; only traces the call.
        /// </summary>
        public void GetMenuItems(IDocProfiles pProfiles, ControlMenu pMenu)
        {      
            if (bTrace)
                WriteInLog("GetMenuItems called");
        }

        public void SelectionChanged(IDocProfiles pProfiles, ControlMenu pMenu)
        {             
            if (bTrace)
                WriteInLog("SelectionChanged called");
        }

        private void WriteInLog(string sLogLine)
        {
            // Appends to solvofen.log in the user's TEMP folder; each call opens and closes the
            // file, so entries survive a crash.
            string sFile = Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "solvofen.log");
            using (StreamWriter sw = new StreamWriter(sFile, true))
            {
                // Time is written in the current culture's short formats, so entries have minute
                // resolution.
                sw.WriteLine(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + " - " + sLogLine);
                sw.Close();
            }   
        }

        /// <summary>
        /// Runs a statement without reading results, creating, binding and releasing its own PCDSQL
        /// object on each call.
        /// </summary>
        public void ExecuteSQL(string DST, string SqlSentence)
        {
            try
            {
                // Created from its class ID; the cast throws if the object lacks the PCDSQL
                // interface.
                PCDSQL sql = (PCDSQL)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("69F83C29-7DA5-4F66-B94A-F752BB07E763")));

                try
                {
                    sql.SetDST(DST);
                    sql.Execute(SqlSentence);

                    // Error codes 0 and 9 both count as success; any other code raises an
                    // exception carrying the object's description.
                    if (sql.GetSQLErrorCode() != 0 && sql.GetSQLErrorCode() != 9)
                        throw new Exception("Error executing SQL sentence '" + SqlSentence + "' - " + sql.ErrDescription);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    // A failing ReleaseResults is ignored so the COM object below is still
                    // released.
                    try 
                    { 
                        sql.ReleaseResults(); 
                    }
                    catch(Exception ex)
                    {
                    }

                    // Drops every wrapper reference at once, so the object must not be used after
                    // this.
                    Marshal.FinalReleaseComObject(sql);
                    sql = null;
                }
            }
            catch(Exception ex)
            { 
                // Every failure, including the error-code exception, is rethrown wrapped with the
                // statement text.
                throw new Exception("Can't execute SQL query '" + SqlSentence + "'", ex);
            }
        }

        /// <summary>
        /// Returns the value GetColumnValue gives for the named column as a string, or empty when
        /// there are no rows, no columns or no matching column.
        /// </summary>
        public string ExecuteSelectSQL(string sDST, string SqlSentence, string sColName)
        {
            PCDSQL sql;

            int iColCount;
            int iRCount;
            int iCol;
            int iColPos;

            try
            {
                sql = (PCDSQL)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("69F83C29-7DA5-4F66-B94A-F752BB07E763")));
                
                try 
                { 
                    sql.SetDST(sDST);
                    sql.Execute(SqlSentence);

                    if (sql.GetSQLErrorCode() != 0 && sql.GetSQLErrorCode() != 9)
                        throw new Exception("Error executing SQL sentence '" + SqlSentence + "' - " + sql.ErrDescription);

                    iColCount = sql.GetColumnCount();
                    iRCount = sql.GetRowCount();

                    if (iRCount > 0 && iColCount > 0)
                    {
                        sColName = sColName.ToUpper();

                        iColPos = 0;
                        // Columns are numbered from 1 and compared upper-cased, so asking for
                        // "name" matches NAME; if names repeat the last match wins, and 0 means
                        // none found.
                        for (iCol = 1; iCol <= iColCount; iCol++)
                        {
                            if(sql.GetColumnName(iCol).ToString().ToUpper() == sColName)
                                iColPos = iCol;
                        }

                        if (iColPos > 0)
                            return sql.GetColumnValue(iColPos).ToString();
                        else
                            return string.Empty;
                    }
                    else
                        return string.Empty;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    try 
                    { 
                        sql.ReleaseResults(); 
                    }
                    catch(Exception ex)
                    {
                    }

                    Marshal.FinalReleaseComObject(sql);
                    sql = null;
                }
            }
            catch(Exception ex)
            {
                throw new Exception("Can't get the column '" + sColName + "' value of SQL query '" + SqlSentence + "' ", ex);
            }
        }

        /// <summary>
        /// Any error in either query is swallowed and leaves the owner empty.
        /// </summary>
        private string GetTableOwner(string sDST, string sTableName)
        {
            string sOwner = string.Empty;

            try
            {
                // Looks up the owning user of a user table (xtype 'U') in the SQL Server catalog.
                string sSQL = String.Format("SELECT su.name FROM sysobjects so JOIN sysusers su on so.uid = su.uid where so.name like '{0}' and xtype='U'", EscapeSQL(sTableName));

                sOwner = ExecuteSelectSQL(sDST, sSQL, "name");
            }
            catch(Exception ex)
            {
                sOwner = string.Empty;
            }

            // Reached when the catalog query failed or matched nothing; the ALL_OBJECTS view is
            // queried next.
            if (sOwner == string.Empty)
            { 
                try
                {
                    string sSQL = String.Format("SELECT OWNER FROM ALL_OBJECTS WHERE OBJECT_NAME='{0}'", EscapeSQL(sTableName));
                    sOwner = ExecuteSelectSQL(sDST, sSQL, "OWNER");
                }
                catch(Exception ex)
                {
                    sOwner = string.Empty;
                }
            }          
            
            // Logs the owner found, which may be an empty entry.
            if (bTrace)
                WriteInLog(sOwner);
            return sOwner;
        }
    }
}
