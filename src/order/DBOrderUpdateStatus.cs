/*
 * Parses order status update records from text, writes them to the OrderDetail and OrderSubmitData
 * tables over ODBC, and reports problems as a list of JSON error strings. Records arrive either as
 * one text block through UpdateStatus or as an XML fragment of ordst elements through
 * UpdateStatusTogether. Both paths parse every record before opening a connection and stop if any
 * record is malformed. Each record's first line becomes an OrderUpdateObj and each later line
 * becomes one of its SubmitDatas. When all SQL runs without error, the parsed list and the user
 * info given to the constructor go to OrderUpdateAs4.Save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Odbc;
using System.Text.RegularExpressions;
using System.Xml;
using System.Web;

namespace WcfFrimsLibrary.order
{
    public class DBOrderUpdateStatus
    {
        /// <summary>
        /// Supplied at construction and read only when handing the saved list to
        /// OrderUpdateAs4.Save.
        /// </summary>
        private BasicUserInfo userObj;

        public DBOrderUpdateStatus(BasicUserInfo userObj)
        {
            this.userObj = userObj;
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null stays null, which StringBuilder.Append writes as nothing.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Turns each record string into an OrderUpdateObj with its submit lines, appending to the
        /// caller's listObj and err_list. A record is a header line followed by optional lines of
        /// the form osiId,value[,...,tag]. Every bad header or line adds the same generic format
        /// error, so callers only check whether err_list became non-empty.
        /// </summary>
        private void GetOrderUpdateObjList(List<string> listStr, List<OrderUpdateObj> listObj, List<string> err_list)
        {
            foreach (string str in listStr)
            {
                string[] vs;
                // CRLF is tested first so Windows line ends are not split on "\n" alone, which
                // would leave a trailing "\r" on every part.
                int i = str.IndexOf("\r\n");
                int j = str.IndexOf("\n");

                if (i > 0)
                {
                    vs = Regex.Split(str, "\r\n");
                }
                else if (j > 0)
                {
                    vs = Regex.Split(str, "\n");
                }
                else
                {
                    vs = new string[1];
                    vs[0] = str;
                }
                OrderUpdateObj obj;
                // GetOrderUpdateObj returns "OK" exactly when it built obj, so a failed header
                // adds an error and its following lines are skipped.
                string msg = GetOrderUpdateObj(vs[0], out obj);
                if (msg != "OK")
                    err_list.Add("{\"Key\":\"DATA\",\"Id\":\"0\",\"Msg\":\"Order Update Status Data format Error.\"}");
                if (obj != null)
                {
                    listObj.Add(obj);
                    int jj = vs.Length;
                    for (int k = 1; k < jj; k++)
                    {
                        string[] subs = vs[k].Split(',');
                        SubmitDatas subData = new SubmitDatas();
                        // A line with fewer than two fields or a non-numeric id is reported and
                        // skipped, and the rest of the record is still read.
                        if (subs.Length < 2 || !long.TryParse(subs[0], out subData.osiId))
                        {
                            err_list.Add("{\"Key\":\"DATA\",\"Id\":\"0\",\"Msg\":\"Order Update Status Data format Error.\"}");
                            continue;
                        }
                        subData.strValue = subs[1];
                        // With three or more fields the last is the tag and the middle ones are
                        // joined back with commas, since the value may hold commas: "12,a,b,T"
                        // gives osiId 12, value "a,b", tag "T"; "12,a" keeps the tag "" from
                        // SubmitDatas.
                        if (subs.Length > 2)
                        {
                            String value = subs[1];
                            int jMax = subs.Length - 1;
                            for (int j1 = 2; j1 < jMax; j1++)
                            {
                                value += "," + subs[j1];
                            }
                            subData.strValue = value;
                            subData.osiTag = subs[jMax];
                        }
                        obj.datas.Add(subData);
                    }
                }
            }
        }

        /// <summary>
        /// Header layout is
        /// id,status,arrived,completed,departed,updatetime[,departid,orderno,seqid[,type]]. Fewer
        /// than six fields, or a field 5 that is not an integer, returns a message with obj left
        /// null. departid, orderno and seqid are read only with nine or more fields, so extras in a
        /// seven- or eight-field header are ignored; type needs ten or more.
        /// </summary>
        private string GetOrderUpdateObj(string str, out OrderUpdateObj obj)
        {
            obj = null;
            string[] vs = str.Split(',');
            int i = vs.Length;
            if (i < 6)
                return "The order update data structure is not correct!";
            long dataUpdateTime;
            try
            {
                // Convert.ToInt64 throws on non-numeric or out-of-range text; its message is
                // returned, though GetOrderUpdateObjList only compares the result with "OK".
                dataUpdateTime = Convert.ToInt64(vs[5]);
            }
            catch (Exception e)
            {
                return "Error: " + e.Message;
            }

            obj = new OrderUpdateObj();
            obj.id = vs[0];
            obj.status = vs[1];
            obj.arrived = vs[2];
            obj.completed = vs[3];
            obj.departed = vs[4];
            obj.updatetime = DateTimeConvert.ConvertJavaMiliSecondToUtcDateTime(dataUpdateTime);
            if (i >= 9)
            {
                obj.departid = vs[6];
                obj.orderno = vs[7];
                obj.seqid = vs[8];
            }
            if (i > 9)
            {
                obj.type = vs[9];
            }
            return "OK";
        }

        /// <summary>
        /// Uses one connection for all orders. Each order's status update and submit inserts run in
        /// their own try, so a failing order adds an error carrying its id and the loop moves on to
        /// the next order.
        /// </summary>
        private void SaveStatus(List<OrderUpdateObj> listObj, List<string> err_list)
        {
            // Resets the shared static Constant.msg before the save.
            Constant.msg = "OK";
            OdbcCommand cmd = null;

            using (OdbcConnection conn = new OdbcConnection(Constant.db_con))
            {	// 連線資料庫
                try
                {
                    conn.Open();
                }
                catch
                {
                    err_list.Add("{\"Key\":\"DB\",\"Id\":\"0\",\"Msg\":\"FRIMS Database Connection Error.\"}");
                }

                foreach (OrderUpdateObj obj in listObj)
                {
                    try
                    {
                        string strSql = GetUpdateOrderStatusSql(obj);
                        cmd = new OdbcCommand(strSql, conn);
                        // A null statement means no step was flagged; the order's submit lines are
                        // still inserted below.
                        if (strSql != null)
                            cmd.ExecuteNonQuery();
                        cmd.Dispose();
                        // Marked once the status statement has run or been skipped, before any
                        // submit line is written.
                        obj.updated = 1;

                        // Each submit line is its own INSERT; a failure part-way keeps earlier
                        // lines and skips only the rest of this order.
                        foreach (SubmitDatas sd in obj.datas)
                        {
                            string subSql = BatchGetOrderSubmitSql(obj, sd);
                            cmd = new OdbcCommand(subSql, conn);
                            cmd.ExecuteNonQuery();
                            cmd.Dispose();
                        }
                    }
                    catch (Exception e)
                    {
                        err_list.Add("{\"Key\":\"DB\",\"Id\":\"" + HttpUtility.JavaScriptStringEncode(obj.id) + "\",\"Msg\":\"" + HttpUtility.JavaScriptStringEncode(e.Message) + "\"}");
                    }
                    finally
                    {
                        if (cmd != null)
                            cmd.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Builds one or more UPDATE statements joined by ";" for one order, all keyed by OD_ID.
        /// Status 2, 1 and 9 choose the main statement directly; any other status falls to the
        /// flags, where departed outranks completed and completed outranks arrived. Returns null
        /// when no status matches and no flag is "1".
        /// </summary>
        private string GetUpdateOrderStatusSql(OrderUpdateObj obj)
        {
            DateTime dtUpdate = obj.updatetime;
            // OD_SendTime is always one minute after the update time: an update at 10:00:00 gives
            // 10:01:00.
            DateTime dtSend = dtUpdate.AddMinutes(1);

            StringBuilder sb = new StringBuilder();
            sb.Append("update OrderDetail set ");

            if (obj.status == "2")
            {
                sb.Append("OD_Status='2', OD_Ready_At='");
                sb.Append(dtUpdate.ToString("yyyy-MM-dd HH:mm:ss"));
                SetLatterHalfStatusSql(obj, sb, dtUpdate, dtSend);
            }
            else if (obj.status == "1")
            {
                // Status 1 resets OD_Ready_At to the 1900-01-01 value that the follow-up
                // statements treat as empty.
                sb.Append("OD_Status='1', OD_Ready_At='1900-01-01 00:00:00.000");
                SetLatterHalfStatusSql(obj, sb, dtUpdate, dtSend);
            }
            else if (obj.status == "9")
            {

                sb.Append("OD_Status='9', OD_SubStatus='9', OD_Comp_Date='");
                sb.Append(dtUpdate.ToString("yyyy-MM-dd HH:mm:ss"));
                SetLatterHalfStatusSql(obj, sb, dtUpdate, dtSend);

                // These extra statements only fill a date still at 1900-01-01 or NULL, so a time
                // already recorded is kept.
                if (obj.completed == "1")
                {
                    sb.Append(";update OrderDetail set ");
                    sb.Append("OD_Comp_Date='");
                    sb.Append(dtUpdate.ToString("yyyy-MM-dd HH:mm:ss"));
                    sb.Append("' where (OD_Comp_Date='1900-01-01 00:00:00.000' or OD_Comp_Date is NULL) and OD_ID='");
                    sb.Append(SqlText(obj.id));
                    sb.Append("'");
                }
                if (obj.arrived == "1")
                {
                    sb.Append(";update OrderDetail set ");
                    sb.Append("OD_Arrived='");
                    sb.Append(dtUpdate.ToString("yyyy-MM-dd HH:mm:ss"));
                    sb.Append("' where (OD_Arrived='1900-01-01 00:00:00.000' or OD_Arrived is NULL) and OD_ID='");
                    sb.Append(SqlText(obj.id));
                    sb.Append("'");
                }
            }
            else
            {
                // Departed wins over the other flags: status becomes 3, and the completion and
                // arrival dates are only filled if empty.
                if (obj.departed == "1")
                {
                    sb.Append("OD_Status='3', OD_SubStatus='3', OD_Departed='");
                    sb.Append(dtUpdate.ToString("yyyy-MM-dd HH:mm:ss"));
                    SetLatterHalfStatusSql(obj, sb, dtUpdate, dtSend);

                    if (obj.completed == "1")
                    {
                        sb.Append(";update OrderDetail set ");
                        sb.Append("OD_Comp_Date='");
                        sb.Append(dtUpdate.ToString("yyyy-MM-dd HH:mm:ss"));
                        sb.Append("' where (OD_Comp_Date='1900-01-01 00:00:00.000' or OD_Comp_Date is NULL) and OD_ID='");
                        sb.Append(SqlText(obj.id));
                        sb.Append("'");
                    }
                    if (obj.arrived == "1")
                    {
                        sb.Append(";update OrderDetail set ");
                        sb.Append("OD_Arrived='");
                        sb.Append(dtUpdate.ToString("yyyy-MM-dd HH:mm:ss"));
                        sb.Append("' where (OD_Arrived='1900-01-01 00:00:00.000' or OD_Arrived is NULL) and OD_ID='");
                        sb.Append(SqlText(obj.id));
                        sb.Append("'");
                    }
                }
                else
                {
                    // Without departed, completed sets sub-status 2 and leaves OD_Status
                    // unchanged.
                    if (obj.completed == "1")
                    {
                        sb.Append("OD_SubStatus='2', OD_Comp_Date='");
                        sb.Append(dtUpdate.ToString("yyyy-MM-dd HH:mm:ss"));
                        SetLatterHalfStatusSql(obj, sb, dtUpdate, dtSend);

                        if (obj.arrived == "1")
                        {
                            sb.Append(";update OrderDetail set ");
                            sb.Append("OD_Arrived='");
                            sb.Append(dtUpdate.ToString("yyyy-MM-dd HH:mm:ss"));
                            sb.Append("' where (OD_Arrived='1900-01-01 00:00:00.000' or OD_Arrived is NULL) and OD_ID='");
                            sb.Append(SqlText(obj.id));
                            sb.Append("'");
                        }
                    }
                    else
                    {
                        if (obj.arrived == "1")
                        {
                            // Arrival alone sets sub-status 1 and leaves OD_Status unchanged.
                            sb.Append("OD_SubStatus='1', OD_Arrived='");
                            sb.Append(dtUpdate.ToString("yyyy-MM-dd HH:mm:ss"));
                            SetLatterHalfStatusSql(obj, sb, dtUpdate, dtSend);
                        }
                        else
                        {
                            // No step is flagged: the order has nothing to update.
                            return null;
                        }
                    }
                }
            }
            String strSql = sb.ToString();
            return strSql;
        }

        /// <summary>
        /// Closes the quoted value opened by the caller, so every caller's last Append must end
        /// inside an open quote; then writes the update and send times and the WHERE on the
        /// quote-doubled order id.
        /// </summary>
        private void SetLatterHalfStatusSql(OrderUpdateObj obj, StringBuilder sb, DateTime dtUpdate, DateTime dtSend)
        {
            sb.Append("', OD_UpdateTime='");
            sb.Append(dtUpdate.ToString("yyyy-MM-dd HH:mm:ss"));
            sb.Append("', OD_SendTime='");
            sb.Append(dtSend.ToString("yyyy-MM-dd HH:mm:ss"));
            sb.Append("' where OD_ID='");
            sb.Append(SqlText(obj.id));
            sb.Append("'");
        }

        /// <summary>
        /// Builds one INSERT into OrderSubmitData for a submit line. The order id and tag are
        /// quote-doubled, the value goes through Escape.Done, and OSD_UpateTime takes the header
        /// time, so all lines of one record share it.
        /// </summary>
        private string BatchGetOrderSubmitSql(OrderUpdateObj obj, SubmitDatas smData)
        {
            StringBuilder sb = new StringBuilder(10);
            sb.Append("insert into OrderSubmitData (OSI_ID, OD_ID, OSD_Value, OSD_UpateTime, OSI_Tag) values (");
            sb.Append("'");
            // osiId is a long, so its digits need no quote doubling.
            sb.Append(smData.osiId);
            sb.Append("','");
            sb.Append(SqlText(obj.id));
            sb.Append("','");
            sb.Append(Escape.Done(smData.strValue));
            sb.Append("','");
            sb.Append(obj.updatetime.ToString("yyyy-MM-dd HH:mm:ss"));
            sb.Append("','");
            sb.Append(SqlText(smData.osiTag));
            sb.Append("')");
            String strSql = sb.ToString();
            return strSql;
        }

        /// <summary>
        /// Treats data as a single record; an empty returned list means everything was saved.
        /// </summary>
        public List<string> UpdateStatus(string data)
        {
            List<string> err_list = new List<string>();
            SaveStatusProcess(data, err_list);
            return err_list;
        }

        private void SaveStatusProcess(string data, List<string> err_list)
        {
            List<string> listStr = new List<string>();
            listStr.Add(data);
            List<OrderUpdateObj> listObj = new List<OrderUpdateObj>();
            GetOrderUpdateObjList(listStr, listObj, err_list);
            // Parse errors stop here, before any connection opens, so a malformed record writes
            // nothing.
            if (err_list.Count > 0)
                return;

            SaveStatus(listObj, err_list);
            // OrderUpdateAs4.Save runs only when every statement succeeded and the connection
            // opened.
            if (err_list.Count == 0)
            {
                OrderUpdateAs4 s4 = new OrderUpdateAs4();
                s4.Save(listObj, userObj);
            }
        }

        // Together
        public List<string> UpdateStatusTogether(string data)
        {
            List<string> err_list = new List<string>();
            SaveStatusProcessTogether(data, err_list);
            return err_list;
        }

        /// <summary>
        /// Same flow as SaveStatusProcess with an XML step first; an XML load error stops before
        /// record parsing.
        /// </summary>
        private void SaveStatusProcessTogether(string data, List<string> err_list)
        {
            List<string> listStr = new List<string>();

            ParserUpdateStatusTogether(listStr, data, err_list);
            if (err_list.Count > 0)
                return;

            List<OrderUpdateObj> listObj = new List<OrderUpdateObj>();
            GetOrderUpdateObjList(listStr, listObj, err_list);
            if (err_list.Count > 0)
                return;

            SaveStatus(listObj, err_list);
            if (err_list.Count == 0)
            {
                OrderUpdateAs4 s4 = new OrderUpdateAs4();
                s4.Save(listObj, userObj);
            }
        }

        /// <summary>
        /// Wraps data in a frims root so a fragment of several sibling elements loads as one
        /// document. Each ordst element found below it, in document order, contributes its inner
        /// text as one record. Any load error becomes one DB-keyed error with the exception text.
        /// </summary>
        private void ParserUpdateStatusTogether(List<string> listStr, string data, List<string> err_list)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the data are not
                // fetched.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"UTF-8\"?><frims>" + data + "</frims>");
                XmlElement docele = xmlDoc.DocumentElement;
                XmlNodeList nl = docele.GetElementsByTagName("ordst");

                foreach (XmlNode node in nl)
                {
                    string str = node.InnerText;
                    listStr.Add(str);
                }
                return;
            }
            catch (Exception e)
            {
                err_list.Add("{\"Key\":\"DB\",\"Id\":\"0\",\"Msg\":\"" + HttpUtility.JavaScriptStringEncode(e.Message) + "\"}");
            }
        }
    }
}
