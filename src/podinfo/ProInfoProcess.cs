/*
 * Entry points that take a cell number and a data string, check the user, hand the data to a
 * worker and wrap the outcome in a Result. Every public method keeps the same order. An empty data
 * string returns an Error result before any lookup. Process.CheckUser runs next, and a non-null
 * Result from it is returned unchanged. Only then does the work run inside a try. Workers report
 * failure as a message string, which Process.GetResult turns into the returned Result together
 * with the status "OK"; GetProInfo alone builds its Result directly on the normal path.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Web;
using System.Web.Script.Serialization;


namespace WcfFrimsLibrary.podinfo
{
    public class ProInfoProcess
    {
        /// <summary>
        /// Set by CheckUser at the start of each call and read later in that same call; only
        /// UploadMockup passes it on to a worker.
        /// </summary>
        private BasicUserInfo userObj;

        /// <summary>
        /// Returns one Detail line per DataTable that PodProMs.GetPortalData yields for the data
        /// string, each flattened by DataPro.GetString, in list order.
        /// </summary>
        public Result GetProInfo(string cellno, string data)
        {
            Result result = null;

            if (String.IsNullOrEmpty(data))
            {
                result = new Result();
                result.Title = "Error";
                result.Detail.Add("Input Data is null or empty.");
                return result;
            }

            Process mProc = new Process();
            result = mProc.CheckUser(cellno, out userObj);
            if (result != null)
            {
                return result;
            }

            string strErr = null;
            string status = "OK";

            try
            {
                result = new Result();

                List<DataTable> dtList = null;
                PodProMs mDb = new PodProMs();
                strErr = mDb.GetPortalData(data, out dtList);
                // Success needs both an empty message and a non-null list; otherwise Title is
                // Error and the message, even if empty, becomes the single Detail line.
                if (string.IsNullOrEmpty(strErr) && dtList != null)
                {
                   
                    result.Title = "OK";
                    DataPro podPro = new DataPro();
                    foreach (DataTable dt in dtList)
                    {
                        string strLine = podPro.GetString(dt);                       
                        result.Detail.Add(strLine);
                    }
                }
                else
                {
                    result.Title = "Error";
                    result.Detail.Add(strErr);
                }
            }
            catch (Exception ex)
            {
                // Only exceptions thrown in the try reach GetResult; the error branch above sets
                // Title directly.
                strErr = "Upload Daily Log Error: " + ex.Message;
                result = mProc.GetResult(strErr, status);
            }
            return result;
        }

        /// <summary>
        /// The data string must be JSON for a MockupObject; extra is passed untouched to
        /// PodProMs.UploadMockup along with the user found by CheckUser.
        /// </summary>
        public Result UploadMockup(string cellno, string data, string extra)
        {
            Result result = null;

            if (String.IsNullOrEmpty(data))
            {
                result = new Result();
                result.Title = "Error";
                result.Detail.Add("Input Data is null or empty.");
                return result;
            }
            Process mProc = new Process();
            result = mProc.CheckUser(cellno, out userObj);
            if (result != null)
            {
                return result;
            }

            string strErr = null;
            string status = "OK";

            try
            {
                result = new Result();

                JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
                MockupObject jsonObj = javaScriptSerializer.Deserialize<MockupObject>(data);

                
                PodProMs mDb = new PodProMs();
                strErr = mDb.UploadMockup(jsonObj, userObj, extra);               
            }
            catch (Exception ex)
            {
                // Malformed JSON throws inside the try, so the caller receives it as this message
                // rather than as an exception.
                strErr = "Upload Daily Log Error: " + ex.Message;
            }
            // Runs on both paths, so a null strErr from the worker and an error message go through
            // the same conversion.
            result = mProc.GetResult(strErr, status);
            return result;
        }

        /// <summary>
        /// Decodes the data as ExtraDataObj and stores it through ExtraItemProcess, which also
        /// records cellno in the row.
        /// </summary>
        public Result UploadMockupExtrSvcData(string cellno, string data)
        {
            Result result = null;

            if (String.IsNullOrEmpty(data))
            {
                result = new Result();
                result.Title = "Error";
                result.Detail.Add("Input Data is null or empty.");
                return result;
            }
            Process mProc = new Process();
            result = mProc.CheckUser(cellno, out userObj);
            if (result != null)
            {
                return result;
            }

            string strErr = null;
            string status = "OK";

            try
            {
                result = new Result();

                JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
                ExtraDataObj jsonObj = javaScriptSerializer.Deserialize<ExtraDataObj>(data);

                ExtraItemProcess extraProc = new ExtraItemProcess();
                strErr = extraProc.UploadData(cellno, jsonObj);
            }
            catch (Exception ex)
            {
                strErr = "Upload Daily Log Error: " + ex.Message;
            }
            result = mProc.GetResult(strErr, status);
            return result;
        }

        /// <summary>
        /// Passes the raw data string to OrderUpdatePro without decoding it here.
        /// </summary>
        public Result UploadGetOrderData(string cellno, string data)
        {
            Result result = null;

            if (String.IsNullOrEmpty(data))
            {
                result = new Result();
                result.Title = "Error";
                result.Detail.Add("Input Data is null or empty.");
                return result;
            }
            Process mProc = new Process();
            result = mProc.CheckUser(cellno, out userObj);
            if (result != null)
            {
                return result;
            }

            string strErr = null;
            string status = "OK";

            try
            {
                orderupdate.OrderUpdatePro orderPro = new orderupdate.OrderUpdatePro();
                strErr = orderPro.UploadGetOrderData(data);
            }
            catch (Exception ex)
            {
                strErr = "Upload Daily Log Error: " + ex.Message;
            }
            result = mProc.GetResult(strErr, status);
            return result;
        }

        /// <summary>
        /// Same flow as UploadGetOrderData, but the data goes to
        /// OrderUpdatePro.UploadDeleteOrderData.
        /// </summary>
        public Result UploadDeleteOrder(string cellno, string data)
        {
            Result result = null;

            if (String.IsNullOrEmpty(data))
            {
                result = new Result();
                result.Title = "Error";
                result.Detail.Add("Input Data is null or empty.");
                return result;
            }
            Process mProc = new Process();
            result = mProc.CheckUser(cellno, out userObj);
            if (result != null)
            {
                return result;
            }

            string strErr = null;
            string status = "OK";

            try
            {
                orderupdate.OrderUpdatePro orderPro = new orderupdate.OrderUpdatePro();
                strErr = orderPro.UploadDeleteOrderData(data);
            }
            catch (Exception ex)
            {
                strErr = "Upload Daily Log Error: " + ex.Message;
            }
            result = mProc.GetResult(strErr, status);
            return result;
        }
    }
}
