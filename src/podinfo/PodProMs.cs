/*
 * Reads proof-of-delivery data and writes Mockup records over ODBC. GetPortalData calls a stored
 * procedure on the trackandtrace connection and collects each result set into a list of tables.
 * UploadMockup looks for the ProNo in Brims.dbo.Mockup on the db_frims connection, then inserts or
 * updates that row over the same open connection. Both report failure as an exception message
 * string and return null on success.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Data.Odbc;
using System.Data;
using WcfFrimsLibrary.para;

namespace WcfFrimsLibrary.podinfo
{
    public class PodProMs
    {
        /// <summary>
        /// Read when each instance is constructed, so a missing trackandtrace entry makes the
        /// constructor throw.
        /// </summary>
        private string connstrp = ConfigurationManager.ConnectionStrings["trackandtrace"].ConnectionString;

        public string GetData(string prono, out List<DataTable> list)
        {
            string result = null;
            list = new List<DataTable>();

            return result;
        }

        /// <summary>
        /// On success this returns null with one DataTable per result set, in order. If the
        /// connection cannot open, it returns the message with an empty list. If it fails mid-read,
        /// it returns the message with the tables read so far.
        /// </summary>
        public string GetPortalData(string prono, out List<DataTable> list)
        {
            string result = null;
            list = new List<DataTable>();

            using (OdbcConnection conn = new OdbcConnection(connstrp))
            {
                OdbcCommand cmd = null;
                OdbcDataReader dr = null;

                try { conn.Open(); }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return result;
                }

                try
                {
                    // ODBC call escape syntax. Parameters are bound by position, so the single ?
                    // takes the value and the name @probill is not used for matching.
                    cmd = new OdbcCommand("{call PodInfoPro(?)}", conn);

                    cmd.Parameters.Add("@probill", OdbcType.VarChar, 15).Value = prono;

                    dr = cmd.ExecuteReader();

                    // Load reads the current result set and moves on to the next one, closing the
                    // reader after the last, so each turn reads one set.
                    while (!dr.IsClosed)
                    {
                        DataTable dt_1 = new DataTable();
                        dt_1.Load(dr);
                        list.Add(dt_1);
                    }

                }
                catch (Exception ex) { result = ex.Message; }
                finally
                {
                    // Runs after an exception too, so the reader and command are released before
                    // the using block disposes the connection.
                    if (dr != null) dr.Close();
                    if (cmd != null) cmd.Dispose();
                }

            }

            return result;
        }
        /// <summary>
        /// Chooses between insert and update by whether a Mockup row already has obj.ProNo: any
        /// match gives mode 1 (UPDATE), none gives mode 0 (INSERT). The connection string is read
        /// from configuration on each call, not taken from Constant.
        /// </summary>
        public string UploadMockup(MockupObject obj, BasicUserInfo userObj, string extra)
        {
            string result = null;
            string connstr = ConfigurationManager.ConnectionStrings["db_frims"].ConnectionString;
            using (OdbcConnection conn = new OdbcConnection(connstr))
            {
                OdbcCommand cmd = null;
                OdbcDataReader dr = null;

                try { conn.Open(); }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return result;
                }

                try
                {
                    cmd = new OdbcCommand("SELECT * FROM Brims.dbo.Mockup WHERE ProNo=?", conn);
                    cmd.Parameters.Add("@ProNo", OdbcType.VarChar, 16).Value = obj.ProNo;
                    dr = cmd.ExecuteReader();
                    DataTable dt = new DataTable();
                    // Load reads all rows and closes the reader, which frees the same connection
                    // for the INSERT or UPDATE that follows.
                    dt.Load(dr);

                    if (dt.Rows != null && dt.Rows.Count > 0)
                    {
                        result = UploadMockup(1, conn, obj, userObj, extra);
                    }
                    else
                    {
                        result = UploadMockup(0, conn, obj, userObj, extra);
                    }
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                }
                finally
                {
                    if (dr != null) dr.Close();
                    if (cmd != null) cmd.Dispose();
                }
            }

            return result;
        }
        /// <summary>
        /// Runs the prepared write and returns null or the exception message. The connection stays
        /// open and belongs to the caller, and the affected row count is not examined.
        /// </summary>
        private string UploadMockup(int mode, OdbcConnection conn, MockupObject obj, BasicUserInfo userObj, string extra)
        {
            string result = null;
            // Built outside the try, so an exception here, such as one from a null userObj,
            // reaches the public UploadMockup, whose catch turns it into the returned message.
            OdbcCommand cmd = SetOdbcCommand(mode, conn, obj, userObj, extra);

            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                result = ex.Message;
            }
            finally
            {
                if (cmd != null) cmd.Dispose();
            }

            return result;
        }
        /// <summary>
        /// Mode 0 builds an INSERT; any other mode builds an UPDATE keyed on ProNo. Values are
        /// bound by position, so each Add must follow the order of the ? markers: ProNo is first
        /// for the INSERT but last for the UPDATE.
        /// </summary>
        private OdbcCommand SetOdbcCommand(int mode, OdbcConnection conn, MockupObject obj, 
                                            BasicUserInfo userObj, string extra)
        {
            OdbcCommand cmd = null;
            // Read once so AddDate and AddTime come from the same instant and cannot fall on
            // either side of midnight; a time of 2:05:09 PM gives AddTime "140509", and AddDate is
            // the eight digits yyyyMMdd.
            DateTime dt = System.DateTime.Now;
            string exData = extra;
            // A null extra is replaced so the ExtraData parameter always gets a string.
            if (exData == null) exData = "";
            if (mode == 0)
            {
                cmd = new OdbcCommand("INSERT INTO Brims.dbo.Mockup (ProNo,Exception,Notes,Receiver,AddDate,AddTime,SignPath,CId,CellNo,ExtraData,ArriveTime,DepartTime) " +
                                            "VALUES (?,?,?,?,?,?,?,?,?,?,?,?)", conn);

                cmd.Parameters.Add("@ProNo", OdbcType.NVarChar, 16).Value = obj.ProNo;
                cmd.Parameters.Add("@Exception", OdbcType.NVarChar, 10).Value = obj.Exception;
                cmd.Parameters.Add("@Notes", OdbcType.NVarChar, 200).Value = obj.Note;
                cmd.Parameters.Add("@Receiver", OdbcType.NVarChar, 30).Value = obj.Receiver;
                cmd.Parameters.Add("@AddDate", OdbcType.NVarChar, 8).Value = dt.ToString("yyyyMMdd");
                cmd.Parameters.Add("@AddTime", OdbcType.NVarChar, 6).Value = dt.ToString("HHmmss");
                cmd.Parameters.Add("@SignPath", OdbcType.NVarChar, 150).Value = obj.SignPath;
                cmd.Parameters.Add("@CId", OdbcType.NVarChar, 16).Value = userObj.Cust_ID;
                cmd.Parameters.Add("@CellNo", OdbcType.NVarChar, 16).Value = userObj.Asset_Phone;
                cmd.Parameters.Add("@ExtraData", OdbcType.NVarChar, 300).Value = exData;
                cmd.Parameters.Add("@ArriveTime", OdbcType.NVarChar, 6).Value = obj.ArriveTime;
                cmd.Parameters.Add("@DepartTime", OdbcType.NVarChar, 6).Value = obj.DepartTime;


            }
            else
            {
                cmd = new OdbcCommand("UPDATE Brims.dbo.Mockup SET Exception=?,Notes=?,Receiver=?,AddDate=?,AddTime=?,SignPath=?,CId=?,CellNo=?,ExtraData=?,ArriveTime=?,DepartTime=? WHERE ProNo=?", conn);

                cmd.Parameters.Add("@Exception", OdbcType.NVarChar, 10).Value = obj.Exception;
                cmd.Parameters.Add("@Notes", OdbcType.NVarChar, 200).Value = obj.Note;
                cmd.Parameters.Add("@Receiver", OdbcType.NVarChar, 30).Value = obj.Receiver;
                cmd.Parameters.Add("@AddDate", OdbcType.NVarChar, 8).Value = dt.ToString("yyyyMMdd");
                cmd.Parameters.Add("@AddTime", OdbcType.NVarChar, 6).Value = dt.ToString("HHmmss");
                cmd.Parameters.Add("@SignPath", OdbcType.NVarChar, 150).Value = obj.SignPath;
                cmd.Parameters.Add("@CId", OdbcType.NVarChar, 16).Value = userObj.Cust_ID;
                cmd.Parameters.Add("@CellNo", OdbcType.NVarChar, 16).Value = userObj.Asset_Phone;
                cmd.Parameters.Add("@ExtraData", OdbcType.NVarChar, 300).Value = exData;
                cmd.Parameters.Add("@ArriveTime", OdbcType.NVarChar, 6).Value = obj.ArriveTime;
                cmd.Parameters.Add("@DepartTime", OdbcType.NVarChar, 6).Value = obj.DepartTime;
                // Added last because it fills the WHERE marker at the end of the UPDATE text.
                cmd.Parameters.Add("@ProNo", OdbcType.NVarChar, 16).Value = obj.ProNo;
            }

            return cmd;
        }

    }
}
