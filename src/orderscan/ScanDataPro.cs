/*
 * Accepts scanned-order uploads. app and para are decrypted and checked against each other with
 * Utilities.CheckSum. The decrypted app identifies the user through OrderProcess.CheckUser. The
 * data JSON array is stored one record per row in UptoScanOrdAS400. Every message is a small JSON
 * object with Key, Id and Msg, and OrderProcess.GetResult turns the message list into the returned
 * Result.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;
using System.Data.Odbc;
using System.Web;

namespace WcfFrimsLibrary.orderscan
{
    public class ScanDataPro
    {
        /// <summary>
        /// Set by CheckUser in UploadData and read for Cust_ID when saving. The save must therefore
        /// follow a successful check on the same instance.
        /// </summary>
        private BasicUserInfo userObj;
        public Result UploadData(String app, String para, String data)
        {
            Result reObj = new Result();
            orderupdate.OrderProcess pro = new orderupdate.OrderProcess();
            // Only the first missing input is reported; the other checks are skipped.
            if (String.IsNullOrEmpty(app))
            {
                reObj.Title = "Error";
                reObj.Detail.Add("{\"Key\":\"DATA\",\"Id\":\"0\",\"Msg\":\"App is null or empty.\"}");
            }
            else if (String.IsNullOrEmpty(para))
            {
                reObj.Title = "Error";
                reObj.Detail.Add("{\"Key\":\"DATA\",\"Id\":\"0\",\"Msg\":\"Para is null or empty.\"}");
            }
            else if (String.IsNullOrEmpty(data))
            {
                reObj.Title = "Error";
                reObj.Detail.Add("{\"Key\":\"DATA\",\"Id\":\"0\",\"Msg\":\"Data is null or empty.\"}");
            }
            else
            {
                String appDecStr = "";
                String paraDecStr = "0";
                try
                {
                    Encryption.Keys.Key key = new Encryption.Keys.Key();
                    // The first argument is 256 for app and 128 for para. An exception from either
                    // call gives the same format error.
                    appDecStr = key.Decryption(256, app);
                    paraDecStr = key.Decryption(128, para);
                }
                catch
                {
                    reObj.Title = "Error";
                    reObj.Detail.Add("{\"Key\":\"DATA\",\"Id\":\"0\",\"Msg\":\"Input Data is wrong format.\"}");
                    return reObj;
                }
                // para's decrypted text is turned into an integer and checked against the
                // decrypted app. A mismatch returns the same message as a decryption failure, so
                // the caller cannot tell which step failed.
                if (!Utilities.CheckSum(appDecStr, Utilities.getInteger(paraDecStr)))
                {
                    reObj.Title = "Error";
                    reObj.Detail.Add("{\"Key\":\"DATA\",\"Id\":\"0\",\"Msg\":\"Input Data is wrong format.\"}");
                    return reObj;
                }
                // A non-empty list means the user was rejected. Nothing is parsed or stored in
                // that case.
                List<String> chkList = pro.CheckUser(appDecStr, out this.userObj);
                if (chkList.Count > 0)
                {
                    reObj = pro.GetResult(chkList, "OK");
                    return reObj;
                }

                // A data string that is not a valid JSON array comes back as a format error.
                List<String> msgs = UploadScanData(data);
                // An empty msgs list, meaning every record was stored, is also passed to GetResult
                // with "OK".
                reObj = pro.GetResult(msgs, "OK");
            }
            return reObj;
        }

        /// <summary>
        /// This overload serializes one record. The String overload below deserializes a whole
        /// array; the two share a name and differ only by parameter type.
        /// </summary>
        public String GetScanData(ScanDataObj obj)
        {
            JavaScriptSerializer json = new JavaScriptSerializer();
            String str = json.Serialize(obj);
            return str;
        }

        /// <summary>
        /// Deserializes a single record. Any exception propagates to the caller.
        /// </summary>
        public ScanDataObj GetScanDataObj(String data)
        {
            JavaScriptSerializer json = new JavaScriptSerializer();
            ScanDataObj obj = json.Deserialize<ScanDataObj>(data);
            return obj;
        }

        /// <summary>
        /// Expects a JSON array of records. A parse exception propagates and is caught by
        /// UploadScanData.
        /// </summary>
        public List<ScanDataObj> GetScanData(String data)
        {
            JavaScriptSerializer json = new JavaScriptSerializer();
            List<ScanDataObj> obj = json.Deserialize<List<ScanDataObj>>(data);
            return obj;
        }

        private List<String> UploadScanData(String data)
        {
            List<ScanDataObj> objs;
            try
            {
                objs = GetScanData(data);
            }
            catch
            {
                return new List<String> { "{\"Key\":\"DATA\",\"Id\":\"0\",\"Msg\":\"Input Data is wrong format.\"}" };
            }
            List<String> msgs = SaveOrderUpdateInBrims(objs);
            return msgs;
        }

        /// <summary>
        /// Uses one connection for all records. A connection failure returns a single DB message at
        /// once. After that, each failing record adds a message with Id set to its Qsaord, and the
        /// remaining records are still tried.
        /// </summary>
        private List<String> SaveOrderUpdateInBrims(List<ScanDataObj> list)
        {
            List<String> reOrd = new List<String>();
            String msg = null;
            String connStr = ConfigurationManager.ConnectionStrings["dbserver"].ConnectionString;
            using (OdbcConnection conn = new OdbcConnection(connStr))
            {
                try
                {
                    conn.Open();
                }
                catch (Exception exc)
                {
                    msg = exc.Message;
                    reOrd.Add("{\"Key\":\"DB\",\"Id\":\"0\",\"Msg\":\"FRIMS Database Connection Error.\"}");
                    return reOrd;
                }

                CustomerPro cpro = new CustomerPro();
                // The customer id is stored in the UA_TYPE column of every row inserted by this
                // call.
                String cid = this.userObj.Cust_ID;
                foreach (ScanDataObj obj in list)
                {
                    OdbcCommand cmd = null;
                    try
                    {
                        cmd = new OdbcCommand();
                        cmd.Connection = conn;
                        // Each record is serialized back to JSON and stored whole in UA_Data.
                        cmd.CommandText = GetSaveScanDataSql(cid, GetScanData(obj), cmd.Parameters);
                        cmd.ExecuteNonQuery();
                        cmd.Dispose();
                    }
                    catch (Exception exc)
                    {
                        // JavaScriptStringEncode escapes quotes and backslashes in the order id
                        // and the message. A message containing a double quote comes out as \", so
                        // the entry stays valid JSON.
                        reOrd.Add("{\"Key\":\"DB\",\"Id\":\"" + HttpUtility.JavaScriptStringEncode(obj.Qsaord) + "\",\"Msg\":\"" + HttpUtility.JavaScriptStringEncode(exc.Message) + "\"}");
                    }
                    finally
                    {
                        if (cmd != null)
                            cmd.Dispose();
                    }
                }
            }
            return reOrd;
        }

        /// <summary>
        /// The three parameters are bound by position to the three ? markers, so the order of the
        /// AddWithValue calls must match the column list. A null cid or data is stored as "".
        /// </summary>
        private String GetSaveScanDataSql(String cid, String data, OdbcParameterCollection pars)
        {
            // The timestamp is taken per record, so rows in one upload can differ by a second.
            DateTime utc = DateTime.Now.ToUniversalTime();
            String sql = "insert into Brims.dbo.UptoScanOrdAS400 (UA_TYPE, UA_Data, UA_DATE) values (?, ?, ?)";
            pars.AddWithValue("@UA_TYPE", cid ?? "");
            pars.AddWithValue("@UA_Data", data ?? "");
            pars.AddWithValue("@UA_DATE", utc.ToString("yyyy-MM-dd HH:mm:ss"));
            return sql;
        }
    }
}
