/*
 * Holds the shared data access, configuration and logging helpers. DataFetcher wraps one
 * MySqlConnection. Each call opens it on demand, rewrites EXEC statements, binds positional values
 * and fills a DataSet. Failure is reported through retStatus and strRetMsg instead of an
 * exception, and the caller closes the connection afterwards. Settings are read once, when their
 * class is first used. LogWriter appends timestamped lines to per-module files, and ErrorLog
 * routes exceptions to the Error file.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using MySqlConnector;

namespace FT.GenericBL
{
    public class GenericDBManipulation
    {
        public class DataFetcher
        {
            private MySqlConnection objConnection;

            public DataFetcher(string strConnString)
            {
                this.objConnection = new MySqlConnection(strConnString);
            }

            /// <summary>
            /// On success it returns the filled DataSet with retStatus 0 and leaves strRetMsg
            /// untouched. On failure it returns null with retStatus -1 and the exception's message.
            /// Opening the connection happens inside the try, so connection errors are reported the
            /// same way.
            /// </summary>
            public DataSet ExecuteDataSet(string strSQL, ref int retStatus, ref string strRetMsg, params object[] values)
            {
                DataSet ds = new DataSet();
                try
                {
                    new MySqlDataAdapter(CreateCommand(strSQL, values)).Fill(ds);
                    retStatus = 0;
                    return ds;
                }
                catch (Exception ex)
                {
                    retStatus = -1;
                    strRetMsg = ex.Message;
                    return null;
                }
            }

            // The first column of the first row, or null.
            public object ExecuteScalar(string strSQL, ref int retStatus, ref string strRetMsg, params object[] values)
            {
                DataSet ds = ExecuteDataSet(strSQL, ref retStatus, ref strRetMsg, values);
                // A failed query and a query with no rows both give null, so only retStatus tells
                // them apart.
                return ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 ? ds.Tables[0].Rows[0][0] : null;
            }

            public void CloseConnection()
            {
                this.objConnection.Close();
            }

            // The database is MariaDB: SQL Server's "EXEC name args" runs as "CALL name(args)". Values bind to @p0, @p1, ...
            private MySqlCommand CreateCommand(string strSQL, object[] values)
            {
                // The connection stays open after a command, so later calls on the same
                // DataFetcher reuse it until CloseConnection.
                if (this.objConnection.State != ConnectionState.Open)
                {
                    this.objConnection.Open();
                }
                // Example: "EXEC sp_Name @p0, @p1" becomes "CALL sp_Name(@p0, @p1)", and a bare
                // "EXEC sp_Name" becomes "CALL sp_Name()". Singleline lets the arguments span
                // lines, and any other statement passes through unchanged.
                strSQL = Regex.Replace(strSQL, @"^\s*EXEC\s+(\w+)\s*(.*)$", "CALL $1($2)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                MySqlCommand cmd = new MySqlCommand(strSQL, this.objConnection);
                // The i-th value binds to @p{i}, so placeholders must be numbered in the order the
                // values are passed.
                for (int i = 0; i < values.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                }
                return cmd;
            }
        }
    }

    public class GenericConfigManager
    {
        /// <summary>
        /// Both are read on first use of the class. A missing PG_CONN_STRING entry makes that throw
        /// a TypeInitializationException, while a missing EXCEPTION_STACKTRACE_STATUS reads as
        /// false.
        /// </summary>
        public static readonly string PG_CONN_STRING = ConfigurationManager.ConnectionStrings["PG_CONN_STRING"].ConnectionString;
        public static readonly bool EXCEPTION_STACKTRACE_STATUS = Convert.ToBoolean(ConfigurationManager.AppSettings["EXCEPTION_STACKTRACE_STATUS"]);
    }

    public class MsgManager
    {
        public static string GetMsgCodeValue(string strMsgCode)
        {
            // Returns null when strMsgCode is not an appSettings key.
            return ConfigurationManager.AppSettings[strMsgCode];
        }
    }

    public class LogWriter
    {
        private static readonly object objLock = new object();

        // One file a module and day in the site's App_Data folder.
        public static void WriteLog(string strPageName, string strMethodName, string strMessage, string strModule = "PG")
        {
            string strFolder = Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data");
            // Serializes appends within this process so two requests never write the same file at
            // once.
            lock (objLock)
            {
                Directory.CreateDirectory(strFolder);
                File.AppendAllText(Path.Combine(strFolder, strModule + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log"),
                    DateTime.Now.ToString("HH:mm:ss") + " " + strPageName + " " + strMethodName + ": " + strMessage + Environment.NewLine);
            }
        }
    }

    public class ErrorLog
    {
        public static void WriteLog(string strPageName, string strMethodName, bool isStackTraceStatus, Exception ex)
        {
            // With isStackTraceStatus true it logs the whole ex.ToString(), including stack trace
            // and inner exceptions; otherwise it logs only the message.
            LogWriter.WriteLog(strPageName, strMethodName, isStackTraceStatus ? ex.ToString() : ex.Message, "Error");
        }
    }
}
