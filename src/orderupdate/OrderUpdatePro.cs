/*
 * Parses comma-separated order update lines and records the times orders were fetched or deleted.
 * GetOrderUpdateObj turns one line into an OrderUpdateObj. UploadGetOrderData and
 * UploadDeleteOrderData take a comma-separated list of numeric order ids and insert one row per id
 * over one ODBC connection from "dbserver". Every row from one call carries the same UTC time.
 * Both return null on success or the text of the last error.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Data.Odbc;
using System.Web.Script.Serialization;

using WcfFrimsLibrary.order;

namespace WcfFrimsLibrary.orderupdate
{
    class OrderUpdatePro
    {
        /// <summary>
        /// Field layout:
        /// id,status,arrived,completed,departed,millis[,departid,orderno,seqid[,type]]. Returns
        /// null on success or error text; on failure obj stays null. Example:
        /// "17,D,1,1,0,1700000000000" has six fields, so the four optional members stay null.
        /// </summary>
        public String GetOrderUpdateObj(String str, out OrderUpdateObj obj)
        {
            obj = null;
            // Fields are split on every comma and not trimmed, so a value cannot itself contain a
            // comma.
            String[] datas = str.Split(',');
            int count = datas.Length;
            if (count < 6)
                return "The order update data structure is not correct!";
            long lng;
            try
            {
                // A non-numeric or out-of-range sixth field throws here, and the exception text is
                // returned.
                lng = Convert.ToInt64(datas[5]);
            }
            catch (Exception exc)
            {
                return "Error: " + exc.Message;
            }
            obj = new OrderUpdateObj();
            obj.id = datas[0];
            obj.status = datas[1];
            obj.arrived = datas[2];
            obj.completed = datas[3];
            obj.departed = datas[4];
            obj.updatetime = DateTimeConvert.ConvertJavaMiliSecondToUtcDateTime(lng);
            // With seven or eight fields the extras are ignored, and departid, orderno and seqid
            // stay null.
            if (count >= 9)
            {
                obj.departid = datas[6];
                obj.orderno = datas[7];
                obj.seqid = datas[8];
            }
            // Only the tenth field is read as type; any fields after it are ignored.
            if (count > 9)
            {
                obj.type = datas[9];
            }
            return null;
        }

        /// <summary>
        /// A non-numeric id throws outside the per-row try and lands in the outer catch, which ends
        /// the loop. For "12,x,14", 12 is inserted, x stops the loop and 14 is never tried. An
        /// empty string fails the same way on its single empty id.
        /// </summary>
        public String UploadGetOrderData(String data)
        {
            String reStr = null;
            try
            {
                String connStr = ConfigurationManager.ConnectionStrings["dbserver"].ConnectionString;
                using (OdbcConnection conn = new OdbcConnection(connStr))
                {
                    try
                    {
                        conn.Open();
                        // Taken once before the loop, so every row from this call has the same
                        // time.
                        DateTime utc = DateTime.Now.ToUniversalTime();
                        String[] strs = data.Split(',');
                        foreach (String ord in strs)
                        {
                            long lngOrd = Convert.ToInt64(ord);
                            String str = GetOrdGetSQL(lngOrd, utc);
                            OdbcCommand cmd = null;
                            // A failing insert does not stop the other ids; its message is returned.
                            try
                            {
                                cmd = new OdbcCommand(str, conn);
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception exc)
                            {
                                // Each failure overwrites reStr, so only the last message is
                                // returned.
                                reStr = exc.Message;
                            }
                            finally
                            {
                                if (cmd != null) cmd.Dispose();
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        reStr = exc.Message;
                    }
                }
            }
            catch (Exception exc)
            {
                reStr = exc.Message;
            }
            return reStr;
        }

        /// <summary>
        /// The id and the time are written into the SQL text as quoted literals. With no column
        /// list, the two values must follow the table's column order. Id 42 gives INSERT INTO
        /// Brims.dbo.OrderGetTime VALUES ('42', 'yyyy-MM-dd HH:mm:ss').
        /// </summary>
        private String GetOrdGetSQL(long lng_id, DateTime dt_get)
        {
            StringBuilder str = new StringBuilder();
            str.Append("INSERT INTO Brims.dbo.OrderGetTime VALUES ('");
            str.Append(lng_id);
            str.Append("', '");
            str.Append(dt_get.ToString("yyyy-MM-dd HH:mm:ss"));
            str.Append("')");
            return str.ToString();
        }

        /// <summary>
        /// Same flow as UploadGetOrderData, but it writes to the delete-time table; the same rules
        /// on bad ids and failed inserts apply.
        /// </summary>
        public String UploadDeleteOrderData(String data)
        {
            String reStr = null;
            try
            {
                String connStr = ConfigurationManager.ConnectionStrings["dbserver"].ConnectionString;
                using (OdbcConnection conn = new OdbcConnection(connStr))
                {
                    try
                    {
                        conn.Open();
                        DateTime utc = DateTime.Now.ToUniversalTime();
                        String[] strs = data.Split(',');
                        foreach (String ord in strs)
                        {
                            long lngOrd = Convert.ToInt64(ord);
                            String str = GetDeleteOrderSQL(lngOrd, utc);
                            OdbcCommand cmd = null;
                            try
                            {
                                cmd = new OdbcCommand(str, conn);
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception exc)
                            {
                                reStr = exc.Message;
                            }
                            finally
                            {
                                if (cmd != null) cmd.Dispose();
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        reStr = exc.Message;
                    }
                }
            }
            catch (Exception exc)
            {
                reStr = exc.Message;
            }
            return reStr;
        }

        /// <summary>
        /// Unlike the get-time insert, this one names its columns, OD_ID and OD_Del_Time.
        /// </summary>
        private String GetDeleteOrderSQL(long lng_id, DateTime dt_get)
        {
            StringBuilder str = new StringBuilder();
            str.Append("INSERT INTO Brims.dbo.OrderDeleteTime (OD_ID, OD_Del_Time) VALUES ('");
            str.Append(lng_id);
            str.Append("', '");
            str.Append(dt_get.ToString("yyyy-MM-dd HH:mm:ss"));
            str.Append("')");
            return str.ToString();
        }
    }
}
