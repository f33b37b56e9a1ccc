/*
 * Stores extra services for a batch of orders. Upload parses the text into OrdExtrSvcObject
 * records and UploadStatusDb runs them over one ODBC connection. Each record's set flags become
 * upsert statements with fixed item ids. Orders are handled independently: a failure in one
 * order's statements is reported and the loop moves on to the next order. The returned list holds
 * only error entries, so an empty list means success.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace WcfFrimsLibrary.order
{
    public class OrdExtrSvcProcess
    {
        /// <summary>
        /// Supplies Cust_ID for every inserted row.
        /// </summary>
        private BasicUserInfo userObj;

        public OrdExtrSvcProcess(BasicUserInfo userObj)
        {
            this.userObj = userObj;
        }

        public List<String> Upload(String data1)
        {
            List<String> reslst = new List<String>();

            DataConvert dc = new DataConvert();
            List<OrdExtrSvcObject> orderList = dc.GetOrdExtrSvcList(data1);
            if (null == orderList || orderList.Count == 0)
            {
                reslst.Add("{\"Key\":\"DATA\",\"Id\":\"0\",\"Msg\":\"Order Extrs Service Data format Error.\"}");
                return reslst;
            }

            reslst = UploadStatusDb(orderList);

            

            return reslst;
        }

        private List<String> UploadStatusDb(List<OrdExtrSvcObject> list)
        {
            List<String> reslst = new List<String>();
            String err = null;
            //请求Sql Server数据库
            using (System.Data.Odbc.OdbcConnection conn = new System.Data.Odbc.OdbcConnection(Constant.db_con))
            {
                try
                {
                    conn.Open();
                }
                catch (Exception e)
                {
                    err = e.Message;
                    // A connection failure aborts the whole batch with a single entry.
                    reslst.Add("{\"Key\":\"DB\",\"Id\":\"0\",\"Msg\":\"FRIMS Database Connection Error.\"}");
                    return reslst;
                }

                foreach (OrdExtrSvcObject obj in list)
                {
                    err = this.InsertExtrSvcPro(conn, obj);
                    if (err != null)
                    {
                        // JavaScriptStringEncode escapes quotes and backslashes in the order id so
                        // the entry stays valid JSON. The err text is inserted as is.
                        reslst.Add("{\"Key\":\"DB\",\"Id\":\"" + HttpUtility.JavaScriptStringEncode(obj.OrderId) + "\",\"Msg\":\"" + err + "\"}");
                        
                    }
                }

                
            }

            return reslst;
        }

        /// <summary>
        /// Within one order, execution stops at the first failing statement. An order with no set
        /// flags produces no statements and returns null.
        /// </summary>
        private String InsertExtrSvcPro(System.Data.Odbc.OdbcConnection conn, OrdExtrSvcObject obj)
        {
            String db_err = null;
            List<String> list = GetInsertExtrSvcSqls(obj);

            DbProcess dp = new DbProcess();
            foreach (String sql in list)
            {
                db_err = dp.UploadDB(conn, sql);
                if (db_err != null)
                {
                    break;
                }
            }
            return db_err;
        }


        private List<String> GetInsertExtrSvcSqls(OrdExtrSvcObject obj)
        {
            List<String> list = new List<String>();
            DataSql ds = new DataSql();

            // All rows for one order share this local timestamp.
            String strDt = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            //OrderId, Tailgate, Pomp_truck, Private_residence, Inside_pd, Detention_driver, Lumper_charge
            if(obj.Tailgate != null && obj.Tailgate == "1")
            {
                String sql = ds.GetInsertExtrSvcSql(obj.OrderId, "1", obj.Tailgate, strDt, userObj.Cust_ID);
                list.Add(sql);
                
            }

            if (obj.Pomp_truck != null && obj.Pomp_truck == "1")
            {
                String sql = ds.GetInsertExtrSvcSql(obj.OrderId, "2", obj.Pomp_truck, strDt, userObj.Cust_ID);
                list.Add(sql);

            }

            if (obj.Private_residence != null && obj.Private_residence == "1")
            {
                String sql = ds.GetInsertExtrSvcSql(obj.OrderId, "3", obj.Private_residence, strDt, userObj.Cust_ID);
                list.Add(sql);
            }

            if (obj.Inside_pd != null && obj.Inside_pd == "1")
            {
                String sql = ds.GetInsertExtrSvcSql(obj.OrderId, "4", obj.Inside_pd, strDt, userObj.Cust_ID);
                list.Add(sql);
            }

            // The last two are stored with their own value. Anything other than null, "" or "0" is
            // kept, so "45" is stored as "45", and so is "0.00".
            if (obj.Detention_driver != null && (obj.Detention_driver != "" && obj.Detention_driver != "0"))
            {
                String sql = ds.GetInsertExtrSvcSql(obj.OrderId, "5", obj.Detention_driver, strDt, userObj.Cust_ID);
                list.Add(sql);
            }

            if (obj.Lumper_charge != null && (obj.Lumper_charge != "" && obj.Lumper_charge != "0"))
            {
                String sql = ds.GetInsertExtrSvcSql(obj.OrderId, "6", obj.Lumper_charge, strDt, userObj.Cust_ID);
                list.Add(sql);
            }

            return list;
        }
    }
}
