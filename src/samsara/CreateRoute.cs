/*
 * Talks to the fleet dispatch REST service and to the SamsaraInfo table, which records whether a
 * company order has been sent. NewRoute and RestWsPost post a JSON body and return the response
 * text through an out parameter. They return null on success or the WebException message, and
 * other exceptions propagate. GetInfoObject reads one table row through GetInfoData into an
 * InfoObject, and SetInfoFlag marks that company and order as sent. The remaining helpers convert
 * Route_Apply and Route_Prove to and from JSON and load a JSON file into one string.
 */
using System;
using System.Configuration;
using System.Net;
using System.IO;

using System.Data;
using System.Data.Odbc;

using System.Web;
using System.Web.Script.Serialization;

using ZXing;

using System.Text;

namespace WcfFrimsLibrary.samsara
{
    public class CreateRoute
    {
        public string CREATE_ROUTE_URL = "https://api.samsara.com/v1/fleet/dispatch/routes?access_token=YOUR_ACCESS_TOKEN";
        public string ROUTE_URL = "https://api.samsara.com/v1/fleet/drivers/408214/hos_daily_logs?access_token=YOUR_ACCESS_TOKEN";

        public string NewRoute(string jsonContent, out string responseJson)
        {
            string strErr = null;
            responseJson = null;
            
            string token = "YOUR_ACCESS_TOKEN";
            // The token is sent in an access_token request header, not in the query string.
            HttpWebRequest req = WebRequest.Create("https://api.samsara.com/v1/fleet/dispatch/routes") as HttpWebRequest;
            
            req.Method = "POST";
            req.Accept = "application/json";
            req.ContentType = "application/json";
            req.Headers.Add("access_token", token);

            try
            {
                using (StreamWriter streamWriter = new StreamWriter(req.GetRequestStream()))
                {
                    streamWriter.Write(jsonContent);
                    streamWriter.Flush();
                }

                using (HttpWebResponse resp = req.GetResponse() as HttpWebResponse)
                {
                    using (StreamReader streamReader = new StreamReader(resp.GetResponseStream()))
                    {
                        responseJson = streamReader.ReadToEnd();
                    }
                }
            }
            catch (System.Net.WebException we)
            {
                strErr = we.Message;
            }
            return strErr;
        }

        /// <summary>
        /// ContentLength is the UTF-8 byte count, not the character count, matching what the
        /// default UTF-8 StreamWriter writes: a body of 9 characters that includes one "é" is 10
        /// bytes. A null jsonContent throws in GetByteCount before the try, so it is not turned
        /// into a returned message.
        /// </summary>
        public string RestWsPost(string url, string jsonContent, out string responseJson)
        {
            string strErr = null;
            responseJson = null;
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
   
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.ContentLength = Encoding.UTF8.GetByteCount(jsonContent);

            try
            {
                using (StreamWriter streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    streamWriter.Write(jsonContent);
                    streamWriter.Flush();
                }
                using (HttpWebResponse resp = httpWebRequest.GetResponse() as HttpWebResponse)
                {
                    using (StreamReader streamReader = new StreamReader(resp.GetResponseStream()))
                    {
                        responseJson = streamReader.ReadToEnd();
                    }
                }
            }
            catch (System.Net.WebException we)
            {
                // An HTTP error status also surfaces as WebException, so only its message is
                // returned and responseJson stays null.
                strErr = we.Message;
            }
            return strErr;
        }

        /// <summary>
        /// Only the first row is used; when the query fails or finds nothing, mInfo stays null, and
        /// the return value tells the two apart (error message versus null).
        /// </summary>
        public string GetInfoObject(string company, string order, out InfoObject mInfo)
        {
            string strErr = null;
            mInfo = null;
            DataTable dt;
            strErr = GetInfoData(company, order, out dt);
            if (strErr == null)
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    DataRow row = dt.Rows[0];

                    mInfo = new InfoObject();

                    mInfo.ID = row["ID"].ToString();
                    mInfo.Company = row["Company"].ToString();
                    mInfo.Order = row["Order"].ToString();
                    mInfo.Type = row["Type"].ToString();
                    // TrimEnd removes trailing spaces from these five columns only; ID, Company,
                    // Order and Type are copied as read, and a DBNull column becomes an empty
                    // string.
                    mInfo.Contact = row["Contact"].ToString().TrimEnd();
                    mInfo.Samsara_ID = row["Samsara_ID"].ToString().TrimEnd();
                    mInfo.CreateDatetime = row["CreateDatetime"].ToString().TrimEnd();
                    mInfo.UpdateDatetime = row["UpdateDatetime"].ToString().TrimEnd();
                    mInfo.Sent = row["Sent"].ToString().TrimEnd();
                }
            }
            return strErr;
        }

        public string GetInfoData(string company, string order, out DataTable dt)
        {
            string strErr = null;
            dt = null;
            // Values are placed into the SQL text after EscapeSql; Order is bracketed because
            // ORDER is a reserved word in T-SQL.
            string strSQL = "SELECT * FROM Brims.dbo.SamsaraInfo WHERE Company='" + EscapeSql(company) + "' AND [Order]='" + EscapeSql(order) + "'";

            DataProMs mDb = new DataProMs();
            strErr = mDb.GetData(ConfigurationManager.ConnectionStrings["db_server"].ConnectionString, strSQL, out dt);
            return strErr;
        }

        /// <summary>
        /// Sets Sent to 1 on every row matching the company and order; no other InfoObject field is
        /// used.
        /// </summary>
        public string SetInfoFlag(InfoObject mInfo)
        {
            string strErr = null;
            string strSQL = "UPDATE Brims.dbo.SamsaraInfo SET Sent=1 WHERE Company='" + EscapeSql(mInfo.Company) + "' AND [Order]='" + EscapeSql(mInfo.Order) + "'";

            DataProMs mDb = new DataProMs();
            strErr = mDb.SetData(ConfigurationManager.ConnectionStrings["db_server"].ConnectionString, strSQL);
            return strErr;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside its quoted literal: O'Neil becomes
        /// O''Neil. Null stays null, and concatenating null into the SQL gives the empty literal
        /// ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// This helper and the three below map between the route classes and JSON with
        /// JavaScriptSerializer, whose JSON keys are the property names as spelled.
        /// </summary>
        public Route_Apply GetRouteApply(string data)
        {
            JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
            Route_Apply jsonObj = javaScriptSerializer.Deserialize<Route_Apply>(data);
            return jsonObj;
        }
        public string GetRouteProveString(Route_Prove obj)
        {
            JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
            string jsonStr = javaScriptSerializer.Serialize(obj);
            return jsonStr;
        }
        public Route_Prove GetRouteProve(string data)
        {
            JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
            Route_Prove jsonObj = javaScriptSerializer.Deserialize<Route_Prove>(data);
            return jsonObj;
        }
        public string GetRouteApplyString(Route_Apply obj)
        {
            JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
            string jsonStr = javaScriptSerializer.Serialize(obj);
            return jsonStr;
        }

        /// <summary>
        /// Trims each line and joins them with no separator, so the lines '{', '  "a": 1' and '}'
        /// yield '{"a": 1}'. An empty file or any read error returns null, because data starts null
        /// and the exception is swallowed.
        /// </summary>
        public string GetJsonString(String file)
        {
            string data = null;
            try
            {
                string[] txtList = File.ReadAllLines(file);
                foreach (string line in txtList)
                {
                    string mLine = line.Replace(Environment.NewLine, "");
                    string s = mLine.TrimStart().TrimEnd();
                    data += s;
                }
            }
            catch
            { }
            return data;
        }


    }
}
