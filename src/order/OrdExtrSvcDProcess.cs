/*
 * Stores a list of id/value pairs for one order in OrdExtraServicesData and can also write the raw
 * upload to a dated folder on disk. Upload parses the text with DataConvert, then
 * UploadOrdExtrSvcData opens one ODBC connection. InsertExtrSvcPro runs the statements from
 * GetInsertExtrSvcSqls in list order and stops at the first failure. The returned list holds only
 * error entries, so an empty list means every statement succeeded. SaveExtrSvcData, GetOrdersPath
 * and CheckPath form a separate file path that does not touch the database.
 */
using System;
using System.Collections.Generic;

namespace WcfFrimsLibrary.order
{
    /// <summary>
    /// In GetInsertExtrSvcSqls, id becomes the OESI_ID key and value becomes OESD_Data.
    /// </summary>
    public class OrdExtrSvcDataObject
    {
        public String id { get; set; }
        public String value { get; set; }
    }

    internal class OrdExtrSvcDProcess
    {
        /// <summary>
        /// Supplies Cust_ID for inserted rows and Asset_ID for saved file names.
        /// </summary>
        private BasicUserInfo userObj;

        public OrdExtrSvcDProcess(BasicUserInfo userObj)
        {
            this.userObj = userObj;
        }

        public List<String> Upload(String data, String para)
        {
            List<String> reslst = new List<String>();

            DataConvert dc = new DataConvert();
            List<OrdExtrSvcDataObject> orderList = dc.GetOrdExtrSvcDataObjectList(data);
           
            // When parsing returns null or nothing, the result is a single DATA entry and no
            // database work is done.
            if (null == orderList || orderList.Count == 0)
            {
                reslst.Add("{\"Key\":\"DATA\",\"Id\":\"0\",\"Msg\":\"Order Extrs Service Data format Error.\"}");
                return reslst;
            }

            reslst = UploadOrdExtrSvcData(orderList, para);

            return reslst;
        }

        private List<String> UploadOrdExtrSvcData(List<OrdExtrSvcDataObject> list, String para)
        {
            List<String> reslst = new List<String>();
            String err = null;
            // 用Sql Server数据库导入数据
            using (System.Data.Odbc.OdbcConnection conn = new System.Data.Odbc.OdbcConnection(Constant.db_con))
            {
                try
                {
                    conn.Open();
                }
                catch (Exception e)
                {
                    err = e.Message;
                    // A connection failure is reported with Id 0. The exception text is not
                    // included in the entry.
                    reslst.Add("{\"Key\":\"DB\",\"Id\":\"0\",\"Msg\":\"FRIMS Database Connection Error.\"}");
                    return reslst;
                }
                //此次导入数据
                err = this.InsertExtrSvcPro(conn, list, para);
                // Only the first failing statement's message is reported, keyed by the order id
                // para. Statements that ran before it are not undone here.
                if (err != null)
                {
                    reslst.Add("{\"Key\":\"DB\",\"Id\":\"" + para + "\",\"Msg\":\"" + err + "\"}");
                }
            }

            return reslst;
        }

        private String InsertExtrSvcPro(System.Data.Odbc.OdbcConnection conn, List<OrdExtrSvcDataObject> list, String para)
        {
            String db_err = null;
            List<String> sqls = GetInsertExtrSvcSqls(list, para);

            DbProcess dp = new DbProcess();
            foreach (String sql in sqls)
            {
                // A non-null result from UploadDB is treated as an error, so later pairs are never
                // sent.
                db_err = dp.UploadDB(conn, sql);
                if (db_err != null)
                {
                    break;
                }
            }
            return db_err;
        }

        private List<String> GetInsertExtrSvcSqls(List<OrdExtrSvcDataObject> list, String para)
        {
            List<String> sqls = new List<String>();
            DataSql ds = new DataSql();

            // One local-time timestamp is taken for the whole batch, so every row written in this
            // call gets the same OESD_Date.
            String strDt = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            foreach (OrdExtrSvcDataObject obj in list)
            {
                // para fills the order-id slot and obj.id fills the item-key slot of the upsert.
                String sql = ds.GetInsertExtrSvcSql(para, obj.id, obj.value, strDt, userObj.Cust_ID);
                sqls.Add(sql);
            }

            return sqls;
        }

        /// <summary>
        /// Writes data to &lt;orders&gt;\year\month\day\&lt;Asset_ID&gt;_&lt;para&gt;.txt and
        /// returns "OK", or "Error: " on any failure. Month and day use int.ToString, so March is
        /// "3", not "03". A second save with the same asset and para on the same day overwrites the
        /// file.
        /// </summary>
        public String SaveExtrSvcData(String data, String para)
        {
            String retStr = "OK";

            int year = DateTime.Now.Year;
            int month = DateTime.Now.Month;
            int day = DateTime.Now.Day;

            String mPath = GetOrdersPath();

            mPath = mPath + "\\" + year.ToString();

            // CheckPath ignores creation failures. A folder that could not be made surfaces later
            // as an exception from WriteAllText, which becomes "Error: ".
            CheckPath(mPath);

            mPath = mPath + "\\" + month.ToString();

            CheckPath(mPath);

            mPath = mPath + "\\" + day.ToString();

            CheckPath(mPath);

            String strPath = mPath + "\\" + userObj.Asset_ID + "_" + para + ".txt";

            try
            {
                // A para with "..\" segments that resolve outside the day folder fails this check,
                // so nothing is written.
                if (IsInsideFolder(mPath, strPath))
                    System.IO.File.WriteAllText(strPath, data);
                else
                    retStr = "Error: ";
            }
            catch
            {
                retStr = "Error: ";
            }

            return retStr;
        }

        private static bool IsInsideFolder(String folder, String path)
        {
            // Trailing separators are trimmed and exactly one is added back, so "C:\a\b" does not
            // accept "C:\a\bc\x.txt". A path equal to the folder itself returns false. The
            // comparison ignores case.
            String baseFull = System.IO.Path.GetFullPath(folder).TrimEnd('\\', '/');
            String full = System.IO.Path.GetFullPath(path);
            return full.StartsWith(baseFull + "\\", StringComparison.OrdinalIgnoreCase) || full.StartsWith(baseFull + "/", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Picks the first existing drive in the order E:, F:, C: and makes sure
        /// brimswebservice\server\orders exists under it. It returns that folder, or "Error: " if
        /// an exception escapes.
        /// </summary>
        public String GetOrdersPath()
        {
            String retStr = "OK";

            String drive = "E:";
            String webrootPath = null;
            String serverPath = null;
            String ordPath = null;

            try
            {
                if (!System.IO.Directory.Exists(drive))
                    drive = "F:";

                if (!System.IO.Directory.Exists(drive))
                    drive = "C:";

                if (null == webrootPath)
                {
                    webrootPath = drive + "\\brimswebservice"; //While path = "E:\\brimswebservice";
                    CheckPath(webrootPath);
                }

                if (null == serverPath)
                {
                    serverPath = webrootPath + "\\server";
                    CheckPath(serverPath);
                }

                if (null == ordPath)
                {
                    ordPath = serverPath + "\\orders";
                    CheckPath(ordPath);
                }

                retStr = ordPath;
            }
            catch
            {
                retStr = "Error: ";
            }          

            return retStr;
        }

        /// <summary>
        /// Creates the folder only when it is missing. Errors are swallowed, so callers cannot tell
        /// whether the folder now exists.
        /// </summary>
        private void CheckPath(String mPath)
        {
            if (!System.IO.Directory.Exists(mPath))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(mPath);
                }
                catch
                {

                }
            }
        }


    }
}
