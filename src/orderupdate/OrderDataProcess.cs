/*
 * Uploads order status and submit records sent as JSON arrays to the database named by the
 * db_server_order connection string, returning JSON error strings where an empty list means
 * success. UploadStatus and UploadSubmit handle one kind each, and UploadStatusSubmit parses both
 * arrays before writing anything. Status rows become UPDATEs on OrderDetail; submit rows are
 * upserted into OrderSubmitData through a lookup followed by UPDATE or INSERT. All SQL text comes
 * from OrderDataSql.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;

namespace WcfFrimsLibrary.orderupdate
{
    class OrderDataProcess
    {
        public List<String> UploadStatus(string data1, string data2)
        {
            List<String> err_list = new List<String>();

            OrderDataEx odeObj = new OrderDataEx();
            List<OrderStatusObj> list = odeObj.GetOrderStatusList(data1);

            // A null list, from bad JSON or a null literal, gives one format error and no database
            // work.
            if (list == null)
            {
                err_list.Add("{\"Key\":\"DATA\",\"Id\":\"0\",\"Msg\":\"Order Status Data format Error.\"}");
                return err_list;
            }

            err_list = UploadStatusDb(list);
            return err_list;
        }

        public List<String> UploadSubmit(string data1, string data2)
        {
            List<String> err_list = new List<String>();

            OrderDataEx odeObj = new OrderDataEx();
            List<OrderSubmitObj> list = odeObj.GetOrderSubmitList(data1);

            if (list == null)
            {
                err_list.Add("{\"Key\":\"DATA\",\"Id\":\"0\",\"Msg\":\"Order Submit Data format Error.\"}");
                return err_list;
            }

            err_list = UploadSubmitDb(list);
            return err_list;
        }

        public List<String> UploadStatusSubmit(string data1, string data2)
        {
            List<String> err_list = new List<String>();

            OrderDataEx odeObj = new OrderDataEx();
            List<OrderStatusObj> listState = odeObj.GetOrderStatusList(data1);

            if (listState == null)
            {
                err_list.Add("{\"Key\":\"DATA\",\"Id\":\"0\",\"Msg\":\"Order Status Data format Error.\"}");
                return err_list;
            }

            // Both arrays are checked before any write, so a malformed submit array leaves the
            // status rows unwritten too.
            List<OrderSubmitObj> listSubmit = odeObj.GetOrderSubmitList(data2);

            if (listSubmit == null)
            {
                err_list.Add("{\"Key\":\"DATA\",\"Id\":\"0\",\"Msg\":\"Order Submit Data format Error.\"}");
                return err_list;
            }

            err_list = UploadStatusDb(listState);
            // Submit rows are written only when every status update succeeded; each stage opens
            // its own connection.
            if (err_list.Count > 0)
                return err_list;

            err_list = UploadSubmitDb(listSubmit);
            return err_list;
        }

        private List<String> UploadStatusDb(List<OrderStatusObj> list)
        {
            List<String> err_list = new List<String>();
            String err_info = null;

            // The named entry must exist: a missing name gives null and reading ConnectionString
            // then throws, outside any catch here.
            String dbCon = ConfigurationManager.ConnectionStrings["db_server_order"].ConnectionString;
            using (OdbcConnection conn = new OdbcConnection(dbCon))
            {	// 連線資料庫
                try
                {
                    // An open failure returns at once with one generic error; the exception text
                    // is not reported.
                    conn.Open();
                }
                catch (Exception e)
                {
                    err_info = e.Message;
                    err_list.Add("{\"Key\":\"DB\",\"Id\":\"0\",\"Msg\":\"FRIMS Database Connection Error.\"}");
                    return err_list;
                }

                OrderDataSql sqlObj = new OrderDataSql();
                // Every row is attempted and a failed UPDATE records an error with that row's
                // OrderId, so earlier rows stay written. An UPDATE matching no order raises no
                // exception and counts as success.
                foreach (OrderStatusObj obj in list)
                {
                    String strSql = sqlObj.GetUploadStatusSql(obj);
                    err_info = UploadDB(conn, strSql);

                    if (err_info != null)
                    {
                        err_list.Add("{\"Key\":\"DB\",\"Id\":\"" + obj.OrderId + "\",\"Msg\":\"" + err_info + "\"}");
                    }
                }
            }
            return err_list;
        }

        private List<String> UploadSubmitDb(List<OrderSubmitObj> list)
        {
            List<String> err_list = new List<String>();
            String err_info = null;

            String dbCon = ConfigurationManager.ConnectionStrings["db_server_order"].ConnectionString;
            using (OdbcConnection conn = new OdbcConnection(dbCon))
            {	// 連線資料庫
                try
                {
                    conn.Open();
                }
                catch (Exception e)
                {
                    err_info = e.Message;
                    err_list.Add("{\"Key\":\"DB\",\"Id\":\"0\",\"Msg\":\"FRIMS Database Connection Error.\"}");
                    return err_list;
                }

                OrderDataSql sqlObj = new OrderDataSql();
                // Unlike the status loop, the first lookup or write failure stops the loop, so
                // later rows are not tried while earlier ones stay written.
                foreach (OrderSubmitObj obj in list)
                {
                    DataTable dt;

                    err_info = GetDataFromDB(conn, sqlObj.GetExistSubmitSql(obj), out dt);
                    if (err_info != null)
                    {
                        err_list.Add("{\"Key\":\"DB\",\"Id\":\"" + obj.OD_ID + "\",\"Msg\":\"" + err_info + "\"}");
                        break;
                    }

                    // Any existing row with the same OD_ID and OSI_ID means UPDATE; none means
                    // INSERT.
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        err_info = UploadDB(conn, sqlObj.GetUpdateSubmitSql(obj));
                    }
                    else
                    {
                        err_info = UploadDB(conn, sqlObj.GetInsertSubmitSql(obj));
                    }

                    if (err_info != null)
                    {
                        err_list.Add("{\"Key\":\"DB\",\"Id\":\"" + obj.OD_ID + "\",\"Msg\":\"" + err_info + "\"}");
                        break;
                    }
                }
            }
            return err_list;
        }

        /// <summary>
        /// Returns null on success or a fixed message on any exception, disposing the command
        /// either way.
        /// </summary>
        private String UploadDB(OdbcConnection conn, String sql)
        {
            String ret = null;
            OdbcCommand cmd = null;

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
        /// Loads the whole result into dt; on failure it returns a fixed message and dt is null or
        /// partly loaded.
        /// </summary>
        private String GetDataFromDB(OdbcConnection conn, String sql, out DataTable dt)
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
                if (reader != null)
                    reader.Close();
                if (cmd != null)
                    cmd.Dispose();
            }
            return ret;
        }
    }
}
