/*
 * Looks up the daily log types for a PIN and returns them in a Result whose Title is "OK" or
 * "Error". DataSql builds the query and DataProMs runs it on the frims connection. Each returned
 * row is copied into a DailyLogTypeObject and serialized as its own JSON string in Detail.
 */
using System;
using System.Data;

namespace WcfFrimsLibrary.order
{
    public class DailyLogTypeProcess
    {
        /// <summary>
        /// Checks run in order: empty PIN, database error, then no rows; each failure returns at
        /// once with one message. On success three rows give three separate JSON strings, not one
        /// array.
        /// </summary>
        public Result GetDailyLogType(string Pin)
        {
            Result r = new Result();
            if (string.IsNullOrEmpty(Pin))
            {
                r.Title = "Error";
                r.Detail.Add("The Pin is null or empty.");
                return r;
            }

            DataSql sql = new DataSql();
            string q = sql.GetDailyLogTypeSql(Pin);

            DataProMs dp = new DataProMs();
            DataTable dt;
            // Uses Constant.db_frims directly, so reassigning Constant.db_con does not affect this
            // query.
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
                r.Detail.Add("No Daily Log Type Data for Pin.");
                return r;
            }

            r.Title = "OK";

            foreach (DataRow dr in dt.Rows)
            {
                DailyLogTypeObject pm = GetDailyLogType(dr);
                string js = DailyLogType(pm);
                r.Detail.Add(js);
            }

            return r;
        }

        private DailyLogTypeObject GetDailyLogType(DataRow dr)
        {
            DailyLogTypeObject obj = new DailyLogTypeObject();
            // TrimEnd strips trailing padding from fixed-width columns; a database null becomes an
            // empty string.
            obj.Dlt_Id = dr["DLT_ID"].ToString().TrimEnd();     
            obj.Dlt_Name = dr["DLT_Name"].ToString().TrimEnd();
            obj.Dlt_Name_Fr = dr["DLT_Name_Fr"].ToString().TrimEnd();
            obj.Dlt_Status = dr["DLT_Status"].ToString().TrimEnd();
            obj.Dlt_Note = dr["DLT_Note"].ToString().TrimEnd();
            obj.Cust_Id = dr["Cust_ID"].ToString().TrimEnd();

            return obj;
        }

        private string DailyLogType(DailyLogTypeObject obj)
        {
            System.Web.Script.Serialization.JavaScriptSerializer oSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            string res = oSerializer.Serialize(obj);
            return res;
        }
    }
}
