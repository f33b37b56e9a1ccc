/*
 * Handles encrypted upload requests: it checks four inputs, decrypts the caller's identity, key
 * and method name, verifies them with Utilities.CheckSum, looks up the user, and dispatches data1
 * to one of three order upload handlers by method name. Every outcome is returned as a Result
 * whose Title is OK or Error and whose Detail holds JSON error strings or "OK". CheckUser stores
 * the user in a field that UploadOrdData reads, so it must run first.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace WcfFrimsLibrary.orderupdate
{
    public class OrderProcess
    {
        /// <summary>
        /// Set by CheckUser during UploadData and read by UploadOrdData; it stays on the instance
        /// between calls.
        /// </summary>
        private BasicUserInfo userObj;
        public Result UploadData(string app, string para, string method, string data1, string data2)
        {
            Result result = new Result();

            // Inputs are checked in order and only the first null or empty one is reported; data2
            // may be empty.
            if (string.IsNullOrEmpty(app))
            {
                result.Title = "Error";
                result.Detail.Add("{\"Key\":\"DATA\",\"Id\":\"0\",\"Msg\":\"App is null or empty.\"}");
            }
            else if (string.IsNullOrEmpty(para))
            {
                result.Title = "Error";
                result.Detail.Add("{\"Key\":\"DATA\",\"Id\":\"0\",\"Msg\":\"Para is null or empty.\"}");
            }
            else if (string.IsNullOrEmpty(method))
            {
                result.Title = "Error";
                result.Detail.Add("{\"Key\":\"DATA\",\"Id\":\"0\",\"Msg\":\"Method is null or empty.\"}");
            }
            else if (string.IsNullOrEmpty(data1))
            {
                result.Title = "Error";
                result.Detail.Add("{\"Key\":\"DATA\",\"Id\":\"0\",\"Msg\":\"Data1 is null or empty.\"}");
            }
            else
            {
                string cellno = "", seccode = "0", mName = "";
                try
                {
                    // Any decryption exception gives the same format error as a failed checksum,
                    // so callers cannot tell the two apart.
                    Encryption.Keys.Key obj = new Encryption.Keys.Key();
                    cellno = obj.Decryption(256, app);
                    seccode = obj.Decryption(128, para);
                    mName = obj.Decryption(256, method);
                }
                catch
                {
                    result.Title = "Error";
                    result.Detail.Add("{\"Key\":\"DATA\",\"Id\":\"0\",\"Msg\":\"Input Data is wrong format.\"}");
                    return result;
                }

                // The decrypted key is turned into an integer and checked against the decrypted
                // identity; a mismatch stops before any database access.
                if (!Utilities.CheckSum(cellno, Utilities.getInteger(seccode)))
                {
                    result.Title = "Error";
                    result.Detail.Add("{\"Key\":\"DATA\",\"Id\":\"0\",\"Msg\":\"Input Data is wrong format.\"}");
                    return result;
                }

                List<string> err_list = CheckUser(cellno, out userObj);

                if (err_list.Count > 0)
                {
                    // err_list is non-empty here, so GetResult always yields Error and the "OK"
                    // argument is not used.
                    result = GetResult(err_list, "OK");
                    return result;
                }

                err_list = UploadOrdData(mName, data1, data2);

                result = GetResult(err_list, "OK");
            }

            return result;
        }

        private List<String> UploadOrdData(string name, string data1, string data2)
        {
            List<String> err_list = new List<String>();

            // Both handler objects are built with the current user before dispatch, whichever
            // method is chosen.
            order.OrdExtrSvcProcess dbExtr = new order.OrdExtrSvcProcess(userObj);
            order.OrderUpdateProcess updateProcess = new order.OrderUpdateProcess(userObj);
            // Method names match exactly and case-sensitively; an unknown name gives one Method
            // error.
            switch (name)
            {
                case "OrdSttSbm":
                    err_list = updateProcess.Upload(data1);
                    break;
                case "OrdSttAll":
                    err_list = updateProcess.UploadAll(data1);
                    break;
                case "OrdExtrSvc":
                    err_list = dbExtr.Upload(data1);
                    break;
                default:
                    err_list.Add("{\"Key\":\"Method\",\"Id\":\"0\",\"Msg\":\"Cannot find suitable method.\"}");
                    break;
            }
            return err_list;
        }

        /// <summary>
        /// A lookup message becomes a DB error, and no message with no user means Permission
        /// Denied; an empty list means userObj is set.
        /// </summary>
        public List<string> CheckUser(string cellno, out BasicUserInfo userObj)
        {
            userObj = null;
            List<string> err_list = new List<string>();
            String msg = null;

            DataProMs dbGet = new DataProMs();
            msg = dbGet.GetUserInfo(cellno, out userObj);

            if (msg != null)
            {
                err_list.Add("{\"Key\":\"DB\",\"Id\":\"0\",\"Msg\":\"" + HttpUtility.JavaScriptStringEncode(msg) + "\"}");
            }
            else
            {
                if (userObj == null)
                {
                    err_list.Add("{\"Key\":\"DB\",\"Id\":\"0\",\"Msg\":\"Permission Denied.\"}");
                }
            }
            return err_list;
        }

        /// <summary>
        /// No errors gives Title OK with outData as the only detail; otherwise Title Error with
        /// every error string in order.
        /// </summary>
        public Result GetResult(List<string> err_list, string outData)
        {
            Result result = new Result();

            if (err_list.Count == 0)
            {
                result.Title = "OK";
                result.Detail.Add(outData);
            }
            else
            {
                result.Title = "Error";
                foreach (string err in err_list)
                    result.Detail.Add(err);
            }
            return result;
        }
    }
}
