/*
 * Fetches the parameter settings for a cell number and returns them as one JSON array of name and
 * value pairs. DataSql builds the query and DataProMs runs it on the frims connection. From the
 * first returned row, a fixed list of column names is read in order. Each column becomes a ParaObj
 * whose Name is the column name and whose Data is its trimmed text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using WcfFrimsLibrary.order;

namespace WcfFrimsLibrary.para
{
    public class ParaObj
    {
        public string Name { get; set; }
        public string Data { get; set; }
    }

    public class ParaObjProcess
    {     
        /// <summary>
        /// On success Detail holds a single string such as
        /// [{"Name":"PM_GPSSendTime","Data":"..."},...], ordered like the column list; rows after
        /// the first are ignored.
        /// </summary>
        public Result GetParaData(string CellNo)
        {
            Result r = new Result();
            if (string.IsNullOrEmpty(CellNo))
            {
                r.Title = "Error";
                r.Detail.Add("The CellNo is null or empty.");
                return r;
            }

            DataSql sql = new DataSql();
            string q = sql.GetParaObjSql(CellNo);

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
                r.Detail.Add("No Paramater Data for CellNo.");
                return r;
            }

            r.Title = "OK";
            List<ParaObj> pList = GetParaDataList(dt.Rows[0]);
            string pj = GetListJson(pList);
            r.Detail.Add(pj);

            return r;
        }

        private List<ParaObj> GetParaDataList(DataRow dr)
        {
            // Every name here must exist in the query result. A missing column makes the DataRow
            // indexer throw ArgumentException, which GetParaData does not catch. The array order
            // sets the order of the JSON array.
            string[] cols = {"PM_GPSSendTime",
                     "PM_GPSCaptureTime",
                     "PM_Push_Service",
                     "PM_SendDataWithGPS",
                     "PM_History_Ord",
                     "PM_History_Msg",
                     "PM_History_Log",
                     "PM_Pic_Num",
                     "PM_OrdUp_Mth",
                     "PM_OrdScanCube",
                     "PM_OrdScanCubeData"};

            List<ParaObj> rList = new List<ParaObj>();
            foreach (string col in cols)
            {
                ParaObj p = getParaDataObj(dr, col);
                if (p != null) rList.Add(p);
            }

            return rList;
        }
        private ParaObj getParaDataObj(DataRow dr, string name)
        {
            ParaObj r = null;
            if (dr[name] != null)
            {
                r = new ParaObj();
                r.Name = name;
                // A database null comes back as DBNull, whose text is empty, so that setting is
                // sent with an empty Data value.
                r.Data = dr[name].ToString().TrimEnd();
            }

            return r;
        }

        // //////////////////////////////////////////
        //  Json data convert
        // ////////////////////////////////////////// 
        private string GetListJson(List<ParaObj> list)
        {
            System.Web.Script.Serialization.JavaScriptSerializer oSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            return oSerializer.Serialize(list);
        }
    }
}
