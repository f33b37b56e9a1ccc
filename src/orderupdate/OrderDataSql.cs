/*
 * Builds SQL text for the order status and submit uploads against Brims.dbo tables, embedding
 * every value as a quoted literal. Ids and status text go through SqlText, submit values through
 * Escape.Done, and numeric time strings through GetDateString, which yields yyyy-MM-dd HH:mm:ss
 * text or an empty string.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.Odbc;

namespace WcfFrimsLibrary.orderupdate
{
    class OrderDataSql
    {
        private static String SqlText(String value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// The one Status value fills both OD_Status and OD_SubStatus. Each date column is added
        /// only when its text converts, so a missing or non-numeric time leaves the stored date
        /// unchanged.
        /// </summary>
        public String GetUploadStatusSql(OrderStatusObj obj)
        {
            String Arrived = GetDateString(obj.Arrived);
            String Completed = GetDateString(obj.Completed);
            String Departed = GetDateString(obj.Departed);

            StringBuilder sb = new StringBuilder();
            sb.Append("UPDATE Brims.dbo.OrderDetail SET ");
            sb.Append("OD_Status='");
            sb.Append(SqlText(obj.Status));
            sb.Append("', OD_SubStatus='");
            sb.Append(SqlText(obj.Status));
            sb.Append("'");

            if (!String.IsNullOrEmpty(Arrived))
            {
                sb.Append(", OD_Arrived='");
                sb.Append(Arrived);
                sb.Append("'");
            }

            if (!String.IsNullOrEmpty(Completed))
            {
                sb.Append(", OD_Comp_Date='");
                sb.Append(Completed);
                sb.Append("'");
            }

            if (!String.IsNullOrEmpty(Departed))
            {
                sb.Append(", OD_Departed='");
                sb.Append(Departed);
                sb.Append("'");
            }

            sb.Append(" WHERE OD_ID='");
            sb.Append(SqlText(obj.OrderId));
            sb.Append("'");

            String strSql = sb.ToString();
            return strSql;
        }

        /// <summary>
        /// Looks up the OrderSubmitData row keyed by order id and item id; UploadSubmitDb treats
        /// any returned row as existing.
        /// </summary>
        public String GetExistSubmitSql(OrderSubmitObj obj)
        {
            String strSql = "SELECT * FROM Brims.dbo.OrderSubmitData WHERE OD_ID='" + SqlText(obj.OD_ID) +
                "' AND OSI_ID='" + SqlText(obj.OSI_ID) + "'";

            return strSql;
        }

        public String GetUpdateSubmitSql(OrderSubmitObj obj)
        {
            // An empty or unconvertible time is written as '' here rather than left out.
            String UpdateTime = GetDateString(obj.OSD_UpateTime);

            String strSql = "UPDATE Brims.dbo.OrderSubmitData SET " +
                "OSD_Value='" + Escape.Done(obj.OSD_Value) + "', OSD_UpateTime='" + UpdateTime +
                "' WHERE OD_ID='" + SqlText(obj.OD_ID) + "' AND OSI_ID='" + SqlText(obj.OSI_ID) + "'";

            return strSql;
        }

        public String GetInsertSubmitSql(OrderSubmitObj obj)
        {
            String UpdateTime = GetDateString(obj.OSD_UpateTime);

            String strSql = "INSERT INTO Brims.dbo.OrderSubmitData(OD_ID, OSI_ID, OSD_Value, OSD_UpateTime) VALUES (" +
                "'" + SqlText(obj.OD_ID) + "', '" + SqlText(obj.OSI_ID) + "', '" + Escape.Done(obj.OSD_Value) + "', '" + UpdateTime + "')";

            return strSql;
        }

        /// <summary>
        /// Selects OD_Type, OD_Departid, OD_Orderno and OD_SeqId for one order id.
        /// </summary>
        public String GetOrderInfoSql(String orderId)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("select OD_Type, OD_Departid, OD_Orderno, OD_SeqId from Brims.dbo.OrderDetail where OD_ID='");
            sb.Append(SqlText(orderId));
            sb.Append("'");
            return sb.ToString();
        }

        public String GetSaveOrderReadTimeSql(String strSql)
        {
            // Single Quote For SQL Server make it two continuous Single Quote
            String sqlText = strSql.Replace("'", "''");

            // The row is stamped with the current UTC time, and the given statement is stored as
            // text with type '0', not run.
            DateTime dt = DateTime.Now.ToUniversalTime();
            StringBuilder sb = new StringBuilder();
            sb.Append("insert into Brims.dbo.UptoAS400 (UA_TYPE, UA_SQL, UA_DATE) values ('0','");
            sb.Append(sqlText);
            sb.Append("','");
            sb.Append(dt.ToString("yyyy-MM-dd HH:mm:ss"));
            sb.Append("')");
            return sb.ToString();
        }

        /// <summary>
        /// Returns "" for null, empty, non-numeric or out-of-range input because every exception is
        /// swallowed; callers test for empty to decide whether to write a date.
        /// </summary>
        public String GetDateString(String data)
        {
            String StrOut = "";
            if (!String.IsNullOrEmpty(data))
            {
                try
                {
                    StrOut = DateTimeConvert.ConvertJavaMiliSecondToUtcDateTime(Convert.ToInt64(data)).ToString("yyyy-MM-dd HH:mm:ss");
                }
                catch
                {
                }
            }
            return StrOut;
        }
    }
}
