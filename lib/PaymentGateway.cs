/*
 * Reads payment gateway settings and keeps per-user OTAC records in tblOTACDetails. Each
 * AllBankResponse method runs one statement through Execute. Execute opens and closes a fresh
 * DataFetcher per call and turns any database failure into an exception, so callers get either a
 * result or a throw.
 */
using System;
using System.Configuration;
using System.Data;
using FT.GenericBL;

namespace FT.PaymentGateway
{
    public class PGConfigManager
    {
        public static readonly string PG_OTAC_DISCLAIMER = Setting("PG_OTAC_DISCLAIMER");
        /// <summary>
        /// Missing keys read as empty strings, so the string settings are never null. An empty
        /// OTAC_FAILUREATTEMPTS fails to parse, and that FormatException makes first use of
        /// PGConfigManager fail.
        /// </summary>
        public static readonly int OTAC_FAILUREATTEMPTS = Convert.ToInt32(Setting("OTAC_FAILUREATTEMPTS"));
        public static readonly string PG_PROXY_IP = Setting("PG_PROXY_IP");
        public static readonly string PG_PROXY_PORT = Setting("PG_PROXY_PORT");
        public static readonly string PG_PROXY_USERNAME = Setting("PG_PROXY_USERNAME");
        public static readonly string PG_PROXY_PWD = Setting("PG_PROXY_PWD");

        private static string Setting(string strKey)
        {
            return ConfigurationManager.AppSettings[strKey] ?? string.Empty;
        }
    }

    // The OTAC details of a signed-in user: one row per (user, group) while an OTAC is outstanding.
    public class AllBankResponse
    {
        public DataTable GetOTACDetails(string strUserId, string strGroupId)
        {
            // IsValidHold is the constant 1 on any returned row; no outstanding OTAC gives an
            // empty table rather than null.
            return Execute("SELECT 1 AS IsValidHold, nFailureAttempts, sTxnRefNo FROM tblOTACDetails WHERE sUserID = @p0 AND sGroupId = @p1", strUserId, strGroupId).Tables[0];
        }

        public bool AddUpdateOTACDetails(string strUserId, string strGroupId, int nFailureAttempts, string strTxnRefNo)
        {
            // Values fill the table's columns in their declared order. When the key already
            // exists, the attempt count and reference are overwritten. The method returns true or
            // throws.
            Execute("INSERT INTO tblOTACDetails VALUES (@p0, @p1, @p2, @p3) ON DUPLICATE KEY UPDATE nFailureAttempts = @p2, sTxnRefNo = @p3", strUserId, strGroupId, nFailureAttempts, strTxnRefNo);
            return true;
        }

        public bool DeleteOTACDetails(string strUserId, string strGroupId)
        {
            Execute("DELETE FROM tblOTACDetails WHERE sUserID = @p0 AND sGroupId = @p1", strUserId, strGroupId);
            return true;
        }

        private DataSet Execute(string strSQL, params object[] values)
        {
            int retStatus = 0;
            string strRetMsg = "";
            GenericDBManipulation.DataFetcher objDF = new GenericDBManipulation.DataFetcher(GenericConfigManager.PG_CONN_STRING);
            DataSet ds = objDF.ExecuteDataSet(strSQL, ref retStatus, ref strRetMsg, values);
            objDF.CloseConnection();
            if (retStatus != 0)
            {
                // The connection is already closed before this throw, so a failed statement leaves
                // nothing open.
                throw new Exception(strRetMsg);
            }
            return ds;
        }
    }
}
