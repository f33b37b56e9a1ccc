/*
 * Looks up the extra-service item definitions for the customer that owns an asset, found either by
 * asset pin or by phone number. Both public methods return a Result with Title "OK" or "Error". On
 * error, Detail holds one message. On success, it holds one JSON string per row, built by
 * GetExtrSvcItem followed by OrdExtrSvcItem. Checks run in this order: empty input, database
 * error, then no rows.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web.Script.Serialization;

namespace WcfFrimsLibrary.order
{
    /// <summary>
    /// JavaScriptSerializer uses these property names as the JSON keys, so renaming one changes the
    /// output clients receive.
    /// </summary>
    public class OrdExtrSvcItemObject
    {
        public String Oesi_Id { get; set; }
        public String Oesi_Name { get; set; }
        public String Oesi_Type { get; set; }
        public String Oesi_Addday { get; set; }
        public String Oesi_Note { get; set; }
        public String Cust_Id { get; set; }
        public String Oesi_Item { get; set; }

        public String Oesi_Unit { get; set; }

        public String Oesi_Name_Fr { get; set; }
    }

    public class OrdExtrSvcItemProcess
    {
        public Result GetOrdExtraSvcItem(String Pin)
        {
            Result result = new Result();
            if (String.IsNullOrEmpty(Pin))
            {
                result.Title = "Error";
                result.Detail.Add("The Pin is null or empty.");
                return result;
            }

            DataSql ds = new DataSql();
            String sql = ds.GetOrdExtraSvcItemSql(Pin);

            DataProMs dpm = new DataProMs();
            DataTable dt;
            // A non-null return from GetData is treated as a failure, and dt is not examined in
            // that case.
            String err = dpm.GetData(Constant.db_con, sql, out dt);
            if(err != null)
            {
                result.Title = "Error";
                result.Detail.Add("The DB operation error.");
                return result;
            }

            // Getting zero rows is reported as an error, not as an empty "OK" result.
            if (dt == null || dt.Rows.Count == 0)
            {
                result.Title = "Error";
                result.Detail.Add("No Extra Service Item Data for Pin.");
                return result;
            }

            result.Title = "OK";
            
            foreach (DataRow dr in dt.Rows)
            {
                 OrdExtrSvcItemObject obj = GetExtrSvcItem(dr);
                 String str = OrdExtrSvcItem(obj);
                 result.Detail.Add(str);
            }

            return result;
        }

        /// <summary>
        /// TrimEnd strips the padding that fixed-width columns carry, so "Tailgate   " becomes
        /// "Tailgate". A DBNull value becomes "". A missing column name throws.
        /// </summary>
        private OrdExtrSvcItemObject GetExtrSvcItem(DataRow dr)
        {
            OrdExtrSvcItemObject obj = new OrdExtrSvcItemObject();
            obj.Oesi_Id = dr["OESI_ID"].ToString().TrimEnd();
            obj.Oesi_Name = dr["OESI_Name"].ToString().TrimEnd();
            obj.Oesi_Name_Fr = dr["OESI_Name_Fr"].ToString().TrimEnd();
            obj.Oesi_Type = dr["OESI_Type"].ToString().TrimEnd();
            obj.Oesi_Addday = dr["OESI_AddDay"].ToString().TrimEnd();
            obj.Oesi_Note = dr["OESI_Note"].ToString().TrimEnd();
            obj.Cust_Id = dr["Cust_ID"].ToString().TrimEnd();
            obj.Oesi_Item = dr["OESI_Item"].ToString().TrimEnd();
            obj.Oesi_Unit = dr["OESI_Unit"].ToString().TrimEnd();

            return obj;
        }

        private String OrdExtrSvcItem(OrdExtrSvcItemObject obj)
        {
            JavaScriptSerializer sc = new JavaScriptSerializer();
            String json = sc.Serialize(obj);
            return json;
        }

        /// <summary>
        /// Same lookup by phone number.
        /// </summary>
        public Result GetMockupExtrSvcItem(String CellNo)
        {
            Result result = new Result();
            if (String.IsNullOrEmpty(CellNo))
            {
                result.Title = "Error";
                result.Detail.Add("The Cell No is null or empty.");
                return result;
            }

            DataSql ds = new DataSql();
            // Uses the 10/11-digit phone variants built in DataSql. The rest of the flow matches
            // GetOrdExtraSvcItem.
            String sql = ds.GetMockupExtraSvcItemSql(CellNo);

            DataProMs dpm = new DataProMs();
            DataTable dt;
            String err = dpm.GetData(Constant.db_con, sql, out dt);
            if (err != null)
            {
                result.Title = "Error";
                result.Detail.Add("The DB operation error.");
                return result;
            }

            if (dt == null || dt.Rows.Count == 0)
            {
                result.Title = "Error";
                result.Detail.Add("No Extra Service Item Data for Pin.");
                return result;
            }

            result.Title = "OK";

            foreach (DataRow dr in dt.Rows)
            {
                OrdExtrSvcItemObject obj = GetExtrSvcItem(dr);
                String str = OrdExtrSvcItem(obj);
                result.Detail.Add(str);
            }

            return result;
        }


    }
}
