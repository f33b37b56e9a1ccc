/*
 * Runs single SQL statements on an open ODBC connection owned by the caller and reports failure as
 * a fixed message instead of throwing; null means success.
 */
using System;
using System.Data;
using System.Data.Odbc;

namespace WcfFrimsLibrary.order
{
    public class DbProcess
    {
        public string UploadDB(OdbcConnection conn, string sql)
        {
            String ret = null;
            OdbcCommand cmd = null;

            // Any exception yields the fixed message and its details are dropped, so callers only
            // learn whether the return is null.
            try
            {
                cmd = new OdbcCommand(sql, conn);
                cmd.ExecuteNonQuery();
            }
            catch
            {
                ret = "Error for FRIMS Database Set Data Operation.";
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();
            }
            return ret;
        }

        /// <summary>
        /// Loads all rows into dt; on failure dt is null or a partly filled table, so check the
        /// return before using it.
        /// </summary>
        public string GetDataFromDB(OdbcConnection conn, string sql, out DataTable dt)
        {
            String ret = null;
            dt = null;

            OdbcCommand cmd = null;
            OdbcDataReader reader = null;	//數據讀取器

            try
            {
                cmd = new OdbcCommand(sql, conn);
                reader = cmd.ExecuteReader();

                dt = new DataTable();
                dt.Load(reader);
            }
            catch
            {
                ret = "Error for FRIMS Database Get Data Operation.";
            }
            finally
            {
                // The reader is closed before its command is disposed.
                if (reader != null)
                    reader.Close();
                if (cmd != null)
                    cmd.Dispose();
            }
            return ret;
        }
    }
}
