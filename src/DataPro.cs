using System.Collections.Generic;
using System.Data;
using System.Web.Script.Serialization;

namespace WcfFrimsLibrary
{
    /// <summary>
    /// Reads the phone's JSON into objects and writes tables back as JSON.
    /// </summary>
    public class DataPro
    {
        public List<DailyLogObject> GetDailyLogData(string data)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            List<DailyLogObject> list = serializer.Deserialize<List<DailyLogObject>>(data);
            return list;
        }

        public OrdDataObject GetOrdDataObj(string data)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            OrdDataObject obj = serializer.Deserialize<OrdDataObject>(data);
            return obj;
        }

        /// <summary>
        /// One line for the whole table: a JSON array with one object per row, keyed by column name.
        /// </summary>
        public string GetString(DataTable dt)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            foreach (DataRow dr in dt.Rows)
            {
                Dictionary<string, object> row = new Dictionary<string, object>();
                foreach (DataColumn col in dt.Columns)
                {
                    row[col.ColumnName] = dr.IsNull(col) ? "" : dr[col].ToString().TrimEnd();
                }
                rows.Add(row);
            }

            JavaScriptSerializer serializer = new JavaScriptSerializer();
            return serializer.Serialize(rows);
        }
    }
}
