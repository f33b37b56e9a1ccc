/*
 * Stores device readings sent as a JSON array. UploadData rejects empty input, then checks the
 * phone number through Process.CheckUser, which also fills userObj. It then parses the array into
 * DataObject items and runs one update-or-insert statement per item over a single ODBC connection.
 * A database error on one item is kept as a message and the loop goes on, and any kept message
 * turns the reply into an error list. CheckUser must set userObj before GetSql runs, because the
 * insert takes its Asset_ID from there.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Data.Odbc;

namespace WcfFrimsLibrary.devicedata
{
    /// <summary>
    /// One element of the JSON array; the serializer fills these public fields by matching property
    /// names.
    /// </summary>
    public class DataObject
    {
        public string Type;
        public string Id;
        public string Data;
    }

    public class DataProcess
    {
        /// <summary>
        /// Set on each call by CheckUser in the public UploadData and read later by GetSql, so the
        /// instance holds the user of its latest call.
        /// </summary>
        private BasicUserInfo userObj;

        public Result UploadData(string cellno, string data)
        {
            Result res;
            if (string.IsNullOrEmpty(data))
            {
                res = new Result();
                res.Title = "Error";
                res.Detail.Add("Input Data is null or empty.");
				return res;
            }

            Process p = new Process();
            res = p.CheckUser(cellno, out userObj);
            if (res != null)
            {
                return res;
            }

            string err = null;
            string outData = "OK";
            try
            {
                // A non-empty list means at least one problem; those messages become the reply and
                // the OK path below is skipped.
                List<string> infList = UploadData(data);
                if (infList.Count > 0)
                {
                    return p.GetResult(infList);
                }
            }
            catch (Exception e)
            {
                err = "Upload Device Data Error: " + e.Message;
            }
            
            // Reached with err null when every item was written, or with the exception text when
            // the inner UploadData itself threw.
            res = p.GetResult(err, outData);
            return res;
        }

        /// <summary>
        /// Returns the problem messages, and the list is empty when every item was written. A
        /// connection failure stops at once with one message. A failing item adds its own message,
        /// so the list can hold one entry per failed item. Malformed JSON or a missing "db"
        /// connection string throws outside the loop and becomes the single format message.
        /// </summary>
        private List<string> UploadData(string data)
        {
            List<string> infList = new List<string>();
            try
            {
                List<DataObject> dataList = GetDataList(data);
                using (OdbcConnection con = new OdbcConnection(ConfigurationManager.ConnectionStrings["db"].ConnectionString))
                {
                    try
                    {
                        con.Open();
                    }
                    catch (Exception exc)
                    {
                        infList.Add("DB Connection Error: " + exc.Message);
                        return infList;
                    }

                    foreach (DataObject obj in dataList)
                    {
                        OdbcCommand cmd = null;
                        OdbcDataReader reader = null;
                        try
                        {
                            string sql = GetSql(obj);
                            cmd = new OdbcCommand(sql, con);
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception e1)
                        {
                            infList.Add("DB Operation Error: " + e1.Message);
                        }
                        finally
                        {
                            if (reader != null) reader.Close();
                            if (cmd != null) cmd.Dispose();
                        }
                    }
                }
            }
            catch
            {
                infList.Add("Upload Device Data Fomat Error.");
            }
            return infList;
        }

        private List<DataObject> GetDataList(string data)
        {
            JavaScriptSerializer jss = new JavaScriptSerializer();
            List<DataObject> dataList = jss.Deserialize<List<DataObject>>(data);
            return dataList;
        }

        private static string Escape(string value)
        {
            // Doubling single quotes keeps a value inside its SQL string literal, e.g. O'Neil
            // becomes O''Neil; null stays null and concatenates as empty text.
            return value == null ? null : value.Replace("'", "''");
        }

        private string GetSql(DataObject obj)
        {
            // Local server time, shared by the update and the insert branch so both store the same
            // text.
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string val = obj.Data;
            // Data is cut to its first 500 characters before quotes are doubled, so the escaped
            // text can be longer than 500; a null Data throws here and is reported as that item's
            // operation error.
            if (val.Length > 500) val = val.Substring(0, 500);
            val = Escape(val);
            string type = Escape(obj.Type);
            string id = Escape(obj.Id);
            // One batch: if a row with this Type and DataId exists, its date and value are
            // updated; otherwise a row is inserted with the caller's Asset_ID. Repeated uploads of
            // the same pair therefore rewrite one row.
            string sql = "IF EXISTS (SELECT * FROM Brims.dbo.DeviceData WHERE Type='" + type + "' AND DataId='"
               + id + "') UPDATE Brims.dbo.DeviceData SET AddDate='" + now + "', DataVal='" + val + "' WHERE Type='" + type + "' AND DataId='" + id
               + "' ELSE INSERT INTO Brims.dbo.DeviceData (Asset_ID,Type,DataId,AddDate,DataVal) VALUES "
               + "('" + userObj.Asset_ID + "', '" + type + "', '" + id + "', '" + now + "', '" + val + "')";
            return sql;
        }
    }
}
