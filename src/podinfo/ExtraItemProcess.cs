/*
 * Stores a PRO number's extra-service items as one JSON text in the MockupExtraData table. It
 * inserts a row the first time and updates that row afterwards. The public UploadData opens an
 * ODBC connection from the db_server connection string and checks whether a row exists for the PRO
 * number. It then passes mode 1 (update) or 0 (insert) to the private overload, which asks
 * SetOdbcCommand to build the matching statement and runs it on the same open connection. Each
 * step reports failure as an exception message string, and a null return means the write went
 * through.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Web;
using System.Web.Script.Serialization;

namespace WcfFrimsLibrary.podinfo
{
    /// <summary>
    /// One extra item as sent by the client; it is never stored alone, only inside the JSON text of
    /// its parent's ExtraData list.
    /// </summary>
    public class ExtraItemDataObj
    { 
        public string Id { get; set; }
        public string Data { get; set; }
    }

    /// <summary>
    /// Decoded from the request JSON in ProInfoProcess.UploadMockupExtrSvcData; ProNo selects the
    /// table row and the whole ExtraData list is serialized into one column.
    /// </summary>
    public class ExtraDataObj
    {
        public string ProNo { get; set; }
        public List<ExtraItemDataObj> ExtraData { get; set; }
    }


    class ExtraItemProcess
    {

        public string UploadData(string cellno, ExtraDataObj obj)
        {
            string strErr = null;
            // The connection stays open for both the existence check and the write, and the using
            // block closes it on every return path, including the early return when Open fails.
            using (OdbcConnection conn = new OdbcConnection(ConfigurationManager.ConnectionStrings["db_server"].ConnectionString))
            {
                try
                {
                    conn.Open();
                }
                catch (Exception ex)
                {
                    strErr = ex.Message;
                    return strErr;
                }

                OdbcCommand cmd = null;
                OdbcDataReader reader = null;
                try
                {
                    cmd = new OdbcCommand(("SELECT * FROM Brims.dbo.MockupExtraData WHERE ProNo=?"), conn);
                    cmd.Parameters.Add("@ProNo", OdbcType.VarChar, 16).Value = obj.ProNo;

                    reader = cmd.ExecuteReader();
                    DataTable dt = new DataTable();
                    dt.Load(reader);
                    // Any matching row, even more than one, selects the update path; zero rows
                    // selects insert.
                    if (dt.Rows != null && dt.Rows.Count > 0)
                    {
                        strErr = UploadData(cellno, 1, conn, obj);
                    }
                    else
                    {
                        strErr = UploadData(cellno, 0, conn, obj);
                    }
                }
                catch (Exception ex)
                {
                    strErr = ex.Message;
                }
                finally
                {
                    if (reader != null)
                        reader.Close();
                    if (cmd != null)
                        cmd.Dispose();
                }
            }
            return strErr;
        }

        /// <summary>
        /// Returns null when the statement runs and the exception message when it throws; the
        /// command is disposed either way.
        /// </summary>
        private string UploadData(string cellno, int mode, OdbcConnection conn, ExtraDataObj obj)
        {
            string strErr = null;

            OdbcCommand cmd = SetOdbcCommand(cellno, mode, conn, obj);
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                strErr = ex.Message;
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();
            }
            return strErr;
        }

        /// <summary>
        /// Parameters bind to the '?' markers by position, not by the names given to Add, so the
        /// Add calls must follow the marker order of each statement. Both branches stamp the same
        /// local DateTime as eight digits year-month-day and six digits of 24-hour time, so 2:05:09
        /// PM becomes 140509.
        /// </summary>
        private OdbcCommand SetOdbcCommand(string cellno, int mode, OdbcConnection conn, ExtraDataObj obj)
        {
            OdbcCommand cmd = null;
            DateTime dateTime = DateTime.Now;

            JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
            string jsonStr = javaScriptSerializer.Serialize(obj.ExtraData);

            if (mode == 0)
            {
                cmd = new OdbcCommand(("INSERT INTO Brims.dbo.MockupExtraData (ProNo,CellNo,ExtraData,AddDate,AddTime) VALUES (?,?,?,?,?)"), conn);
                cmd.Parameters.Add("@ProNo", OdbcType.NVarChar, 16).Value = obj.ProNo;
                cmd.Parameters.Add("@CellNo", OdbcType.NVarChar, 16).Value = cellno;
                cmd.Parameters.Add("@ExtraData", OdbcType.NVarChar, 200).Value = jsonStr;
                cmd.Parameters.Add("@AddDate", OdbcType.NVarChar, 8).Value = dateTime.ToString("yyyyMMdd");
                cmd.Parameters.Add("@AddTime", OdbcType.NVarChar, 6).Value = dateTime.ToString("HHmmss");
            }
            else
            {
                cmd = new OdbcCommand(("UPDATE Brims.dbo.MockupExtraData SET CellNo=?,ExtraData=?,AddDate=?,AddTime=? WHERE ProNo=?"), conn);
                cmd.Parameters.Add("@CellNo", OdbcType.NVarChar, 16).Value = cellno;
                cmd.Parameters.Add("@ExtraData", OdbcType.NVarChar, 200).Value = jsonStr;
                cmd.Parameters.Add("@AddDate", OdbcType.NVarChar, 8).Value = dateTime.ToString("yyyyMMdd");
                cmd.Parameters.Add("@AddTime", OdbcType.NVarChar, 6).Value = dateTime.ToString("HHmmss");
                cmd.Parameters.Add("@ProNo", OdbcType.NVarChar, 16).Value = obj.ProNo;
            }
            return cmd;
        }

    }
}
