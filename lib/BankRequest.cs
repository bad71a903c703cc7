/*
 * Looks up the row for one bank ID in tblBankMaster and returns its user name and password columns
 * as a table. A failed query gives null after its message is logged under PG.
 */
using System.Data;
using FT.GenericBL;

namespace FT.PG.SendRequest
{
    public class BankRequest
    {
        // The bank's web service user name and its password, stored encrypted (see CommonMethods.Decrypting).
        public static DataTable GetBankCredentials(string strBankId)
        {
            int retStatus = 0;
            string strRetMsg = "";
            GenericDBManipulation.DataFetcher objDF = new GenericDBManipulation.DataFetcher(GenericConfigManager.PG_CONN_STRING);
            DataSet ds = objDF.ExecuteDataSet("SELECT sUserName, sPassword FROM tblBankMaster WHERE sBankId = @p0", ref retStatus, ref strRetMsg, strBankId);
            objDF.CloseConnection();
            if (retStatus != 0)
            {
                LogWriter.WriteLog("BankRequest", "GetBankCredentials", strRetMsg, "PG");
                return null;
            }
            // An unknown bank ID gives an empty table, not null.
            return ds.Tables[0];
        }
    }
}
