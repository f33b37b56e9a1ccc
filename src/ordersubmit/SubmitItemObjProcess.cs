/*
 * Returns the order-submit items for a Pin. DataSql builds the query, DataProMs runs it against
 * "dbserver", and each row becomes a SubmitItemObj. Rows are grouped into runs of the same
 * OSI_OrderType, and each run is added to Result.Detail as one JSON array.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Data;
using System.Web.Script.Serialization;
using WcfFrimsLibrary.order;

namespace WcfFrimsLibrary.ordersubmit
{
    public class SubmitItemObjProcess
    {
        public Result GetOrdSubmitItem(String Pin)
        {
            Result reObj = new Result();
            if (String.IsNullOrEmpty(Pin))
            {
                reObj.Title = "Error";
                reObj.Detail.Add("The Pin is null or empty.");
                return reObj;
            }
            DataSql sql = new DataSql();
            String str = sql.GetOrdSubmitItemSql(Pin);
            DataProMs prom = new DataProMs();
            DataTable dtb;
            String connStr = ConfigurationManager.ConnectionStrings["dbserver"].ConnectionString;
            // GetData returns null on success. Any other text is replaced by a generic message.
            String rst = prom.GetData(connStr, str, out dtb);
            if (rst != null)
            {
                reObj.Title = "Error";
                reObj.Detail.Add("The DB operation error.");
                return reObj;
            }
            if (dtb == null || dtb.Rows.Count == 0)
            {
                reObj.Title = "Error";
                reObj.Detail.Add("No Order Submit Item Data for Pin.");
                return reObj;
            }
            reObj.Title = "OK";

            String ordType = null;
            // The groups are runs of consecutive rows, not a full group-by. Types A, A, B, A give
            // three groups: [A,A], [B], [A]. The query's row order therefore decides the grouping.
            List<List<SubmitItemObj>> sublist = new List<List<SubmitItemObj>>();
            List<SubmitItemObj> list = new List<SubmitItemObj>();
            foreach (DataRow dr in dtb.Rows)
            {
                SubmitItemObj obj = GetOrdSubmitItem(dr);
                // ordType starts null, so the first row always opens a group, even when its own
                // type is empty.
                if (obj.OSI_OrderType != ordType)
                {
                    ordType = obj.OSI_OrderType;
                    // A new list is needed because the previous one is already inside sublist.
                    // Adding to it would put later items in the earlier group.
                    list = new List<SubmitItemObj>();
                    sublist.Add(list);
                }
                list.Add(obj);
            }
            foreach (List<SubmitItemObj> group in sublist)
            {
                String json = GetListJson(group);
                reObj.Detail.Add(json);
            }
            return reObj;
        }

        /// <summary>
        /// A DBNull column becomes "" through ToString. A column name missing from the result set
        /// throws.
        /// </summary>
        private SubmitItemObj GetOrdSubmitItem(DataRow dr)
        {
            SubmitItemObj obj = new SubmitItemObj();
            obj.OSI_ID = dr["OSI_ID"].ToString().TrimEnd();
            obj.OSI_Tag = dr["OSI_Tag"].ToString().TrimEnd();
            obj.OSI_DisplayName = dr["OSI_DisplayName"].ToString().TrimEnd();
            obj.OSI_OrderType = dr["OSI_OrderType"].ToString().TrimEnd();
            obj.OSI_DisplayValue = dr["OSI_DisplayValue"].ToString().TrimEnd();
            obj.OSI_SeqNo = dr["OSI_SeqNo"].ToString().TrimEnd();
            obj.OSI_Mandatory = dr["OSI_Mandatory"].ToString().TrimEnd();
            obj.OSI_ItemType = dr["OSI_ItemType"].ToString().TrimEnd();
            obj.OSI_ItemList = dr["OSI_ItemList"].ToString().TrimEnd();
            return obj;
        }

        /// <summary>
        /// Each group becomes a JSON array of objects whose keys are the OSI_* property names.
        /// </summary>
        private String GetListJson(List<SubmitItemObj> list)
        {
            JavaScriptSerializer oSerializer = new JavaScriptSerializer();
            return oSerializer.Serialize(list);
        }
    }
}
