/*
 * Looks up the customer and asset linked to a PIN and returns them as one JSON string in a Result.
 * DataSql builds the query and DataProMs runs it on the frims connection; only the first row is
 * used. DeviceInfoObj keeps its five values in public fields, so JavaScriptSerializer writes them
 * under the names cid, cname, cprolen, assetid and bbid.
 */
using System;
using System.Data;

namespace WcfFrimsLibrary.order
{
    public class DeviceInfoObj
    {
        public string cid;
        public string cname;
        public string cprolen;
        public string assetid;
        public string bbid;

    }

    public class DeviceInfoPro
    {

        /// <summary>
        /// Failures return Title "Error" with one message: empty PIN, database error, or no row for
        /// the PIN. On success Detail holds exactly one JSON string.
        /// </summary>
        public Result GetDeviceInfo(string Pin)
        {
            Result r = new Result();
            if (string.IsNullOrEmpty(Pin))
            {
                r.Title = "Error";
                r.Detail.Add("The Pin is null or empty.");
                return r;
            }

            DataSql sql = new DataSql();
            string q = sql.GetDeviceInfoSql(Pin);

            DataProMs dp = new DataProMs();
            DataTable dt;
            string err = dp.GetData(Constant.db_frims, q, out dt);

            if (err != null)
            {
                r.Title = "Error";
                r.Detail.Add("The DB operation error.");
                return r;
            }

            if (dt == null || dt.Rows.Count == 0)
            {
                r.Title = "Error";
                r.Detail.Add("Pin is not existing in system.");
                return r;
            }

            DeviceInfoObj di = GetObj(dt);
            string dij = GetDeviceInfo(di);

            r.Title = "OK";
            r.Detail.Add(dij);

            return r;
        }

        private DeviceInfoObj GetObj(DataTable dt)
        {
            DeviceInfoObj obj = new DeviceInfoObj();
            // Rows after the first are ignored; the caller has already checked that at least one
            // row exists, so index 0 is valid.
            DataRow dr = dt.Rows[0];
            obj.cid = dr["Cust_ID"].ToString().TrimEnd();
            obj.cname = dr["Cust_Name"].ToString().TrimEnd();
            obj.cprolen = dr["Cust_Pro_Len"].ToString().TrimEnd();
            obj.assetid = dr["Asset_ID"].ToString().TrimEnd();
            obj.bbid = dr["Asset_BBID"].ToString().TrimEnd();
            return obj;
        }

        private string GetDeviceInfo(DeviceInfoObj obj)
        {
            System.Web.Script.Serialization.JavaScriptSerializer oSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            string res = oSerializer.Serialize(obj);
            return res;
        }
    }
}
