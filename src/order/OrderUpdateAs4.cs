/*
 * Turns order status updates into statements for the FRIMS.QORDS and FRIMS.QORDSMISC tables and
 * queues them as text in Brims.dbo.UptoAS400 instead of running them against those tables. Save
 * stores the list and user in fields and starts a thread that calls SaveData, so the caller
 * returns before anything is queued. SaveData loads the department's submit-item tags, then
 * handles each updated order: it queues the status statement from GetUpdateOrderStatusSqlForAS400
 * and, for completed orders with data, a QORDSMISC insert. Values are escaped inside each
 * generated statement, and the whole statement is escaped again when SaveString wraps it in the
 * UA_SQL literal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Odbc;
using System.Data.SqlClient;

namespace WcfFrimsLibrary.order
{
    public class OrderUpdateAs4
    {
        /// <summary>
        /// These fields are set by Save and read by DoSave when the thread runs, not when Save is
        /// called.
        /// </summary>
        List<OrderUpdateObj> orderList;
        BasicUserInfo userObj;

        public void Save(List<OrderUpdateObj> orderList, BasicUserInfo userObj)
        {
            this.orderList = orderList;
            this.userObj = userObj;

            // A new Thread is a foreground thread by default, so the process stays alive until the
            // save finishes.
            System.Threading.Thread t = new System.Threading.Thread(DoSave);
            t.Start();
        }

        private void DoSave()
        {
            SaveData(orderList);
        }

        public void SaveData(List<OrderUpdateObj> listObj)
        {
            OdbcConnection conn = null;
            OdbcCommand cmd = null;
            try
            {
                conn = new OdbcConnection(Constant.db_con);
                conn.Open();

                // Tags are loaded only for the first order's department and used for every order
                // in the list. An empty list throws here, and the catch below logs the exception.
                List<OrderSubmitItemObj> osiList = GetOrderSubmitItems(conn, listObj[0].departid);

                foreach (OrderUpdateObj obj in listObj)
                {
                    String cid = userObj.Cust_ID;
                    // Orders not flagged with updated == 1 are skipped entirely.
                    if (obj.updated == 1)
                    {
                        String updateStr = GetUpdateOrderStatusSqlForAS400(obj);
                        // A null return means no status flag was set, so nothing is queued.
                        if (updateStr != null)
                            SaveString(conn, cid, updateStr);

                       
                        // The misc insert needs both completion and at least one data item,
                        // because GetUpdateOrderSmiSqlForAS400 reads datas[0] without checking.
                        if (obj.completed == "1")
                        {
                            if(obj.datas.Count > 0)
                            {
                                String updateSmi = GetUpdateOrderSmiSqlForAS400(cid, osiList, obj);
                                // SaveString logs its own failures and returns, so the loop goes
                                // on to the next order.
                                SaveString(conn, cid, updateSmi);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure stops the rest of the batch; the message goes to the log and to
                // Constant.msg, which all requests share.
                Constant.msg = e.Message;
                Log.WriteLog("Error - Queue Order Update: " + e.Message);
            }
            finally
            {
                if (conn != null) conn.Close();
                if (cmd != null) cmd.Dispose();
            }
        }

        /// <summary>
        /// Queues each string with UA_TYPE '1' over one connection. A failing statement is skipped
        /// and the rest still run. It returns "OK" unless opening the connection or the loop itself
        /// throws.
        /// </summary>
        private String SaveOrderUpdateInBrims(List<String> list)
        {
            Constant.msg = "OK";
            OdbcConnection conn = null;
            OdbcCommand cmd = null;
            try
            {
                conn = new OdbcConnection(Constant.db_con);
                conn.Open();

                foreach(String str in list)
                {
                    try
                    {
                        String sqlStr = GetSaveOrderUpdateSql(str);
                        cmd = new OdbcCommand(sqlStr, conn);
                        cmd.ExecuteNonQuery();
                        cmd.Dispose();
                        cmd = null;
                    }
                    catch (Exception)
                    {
                        // A per-statement failure is swallowed, so Constant.msg stays "OK".
                        if (cmd != null) cmd.Dispose();
                    }
                }    
            }
            catch (Exception e)
            {
                Constant.msg = e.Message;
            }
            finally
            {
                if (conn != null) conn.Close();
                if (cmd != null) cmd.Dispose();
            }

            return Constant.msg;
        }

        private String GetSaveOrderUpdateSql(String strSql)
        {
            // Quotes are doubled so the statement fits in one literal. For example, QDIV#='A' is
            // stored as QDIV#=''A''.
            String sqlText = strSql.Replace("'", "''");
            DateTime dtC = DateTime.Now.ToUniversalTime();
            StringBuilder sb = new StringBuilder();
            sb.Append("insert into Brims.dbo.UptoAS400 (UA_TYPE, UA_SQL, UA_DATE) values ('1','");
            sb.Append(sqlText);
            sb.Append("','");
            sb.Append(dtC.ToString("yyyy-MM-dd HH:mm:ss"));
            sb.Append("')");
            return sb.ToString();
        }

        /// <summary>
        /// Builds one or more ';'-separated UPDATE statements for a single order row. Status "2"
        /// sets QDSPDT/QDSPTM. Status "1" resets four columns to 0. Status "9" sets QTYPE='R' and
        /// the QCOM columns. Any other status chooses columns from the departed, completed and
        /// arrived flags. Dates are written as yyyyMMdd and times as HHmm from updatetime, so 14:05
        /// becomes '1405'.
        /// </summary>
        private String GetUpdateOrderStatusSqlForAS400(OrderUpdateObj obj)
        {
            DateTime dt = obj.updatetime;

            StringBuilder sb = new StringBuilder();
            sb.Append("update FRIMS.QORDS set ");

            if (obj.status == "2")
            {
                sb.Append("QDSPDT='");
                sb.Append(dt.ToString("yyyyMMdd"));
                sb.Append("', QDSPTM='");
                sb.Append(dt.ToString("HHmm"));
                SetLatterHalfStatus(obj, sb);
                // The "time='0'" guard means only a row with no time recorded yet is changed, so a
                // repeated upload does not overwrite the first timestamp.
                sb.Append(" and QDSPTM='0'");
            } 
            else
            {
                // Status "1" has no guard and always clears the four columns.
                if (obj.status == "1")
                {
                    sb.Append("QSAADT='");
                    sb.Append(0);
                    sb.Append("', QSAATM='");
                    sb.Append(0);
                    sb.Append("', QDSPDT='");
                    sb.Append(0);
                    sb.Append("', QDSPTM='");
                    sb.Append(0);
                    SetLatterHalfStatus(obj, sb);
                } else if (obj.status == "9")
                {
                    sb.Append("QTYPE='R', ");
                    sb.Append("QCOMDT='");
                    sb.Append(dt.ToString("yyyyMMdd"));
                    sb.Append("', QCOMTM='");
                    sb.Append(dt.ToString("HHmm"));
                    SetLatterHalfStatus(obj, sb);
                    sb.Append(" and QCOMTM='0'");
                    // Arrival and departure updates are appended after the completion update, and
                    // all of them use the same timestamp.
                    if (obj.arrived == "1")
                    {
                        sb.Append(";update FRIMS.QORDS set ");
                        sb.Append("QARVDT='");
                        sb.Append(dt.ToString("yyyyMMdd"));
                        sb.Append("', QARVTM='");
                        sb.Append(dt.ToString("HHmm"));
                        SetLatterHalfStatus(obj, sb);
                        sb.Append(" and QARVTM='0'");
                    }
                    if (obj.departed == "1")
                    {
                        sb.Append(";update FRIMS.QORDS set ");
                        sb.Append("QDEPDT='");
                        sb.Append(dt.ToString("yyyyMMdd"));
                        sb.Append("', QDEPTM='");
                        sb.Append(dt.ToString("HHmm"));
                        SetLatterHalfStatus(obj, sb);
                        sb.Append(" and QDEPTM='0'");
                    }
                }
                else
                {
                    // When departed is set, it leads, and completion and arrival follow as extra
                    // statements.
                    if (obj.departed == "1")
                    {
                        sb.Append("QDEPDT='");
                        sb.Append(dt.ToString("yyyyMMdd"));
                        sb.Append("', QDEPTM='");
                        sb.Append(dt.ToString("HHmm"));
                        SetLatterHalfStatus(obj, sb);
                        sb.Append(" and QDEPTM='0'");
                        if (obj.completed == "1")
                        {
                            sb.Append(";update FRIMS.QORDS set ");
                            sb.Append("QCOMDT='");
                            sb.Append(dt.ToString("yyyyMMdd"));
                            sb.Append("', QCOMTM='");
                            sb.Append(dt.ToString("HHmm"));
                            SetLatterHalfStatus(obj, sb);
                            sb.Append(" and QCOMTM='0'");
                        }
                        if (obj.arrived == "1")
                        {
                            sb.Append(";update FRIMS.QORDS set ");
                            sb.Append("QARVDT='");
                            sb.Append(dt.ToString("yyyyMMdd"));
                            sb.Append("', QARVTM='");
                            sb.Append(dt.ToString("HHmm"));
                            SetLatterHalfStatus(obj, sb);
                            sb.Append(" and QARVTM='0'");
                        }
                    }
                    else
                    {
                        // Completion without departure, with an optional arrival statement.
                        if (obj.completed == "1")
                        {
                            sb.Append("QCOMDT='");
                            sb.Append(dt.ToString("yyyyMMdd"));
                            sb.Append("', QCOMTM='");
                            sb.Append(dt.ToString("HHmm"));
                            SetLatterHalfStatus(obj, sb);
                            sb.Append(" and QCOMTM='0'");
                            if (obj.arrived == "1")
                            {
                                sb.Append(";update FRIMS.QORDS set ");
                                sb.Append("QARVDT='");
                                sb.Append(dt.ToString("yyyyMMdd"));
                                sb.Append("', QARVTM='");
                                sb.Append(dt.ToString("HHmm"));
                                SetLatterHalfStatus(obj, sb);
                                sb.Append(" and QARVTM='0'");
                            }
                        }
                        else
                        {
                            // If no flag is set, there is nothing to update and null is returned.
                            if (obj.arrived == "1")
                            {
                                sb.Append("QARVDT='");
                                sb.Append(dt.ToString("yyyyMMdd"));
                                sb.Append("', QARVTM='");
                                sb.Append(dt.ToString("HHmm"));
                                SetLatterHalfStatus(obj, sb);
                                sb.Append(" and QARVTM='0'");
                            } 
                            else
                            {
                                return null;
                            }
                        }
                    }
                }
            }
            
            
            return sb.ToString();
        }

        /// <summary>
        /// Closes the value literal the caller left open, then adds the four-key WHERE clause.
        /// After "QDSPTM='1405", it appends "' where QDIV#='…'" and so on. Callers must stop right
        /// after a value with its quote still open.
        /// </summary>
        private void SetLatterHalfStatus(OrderUpdateObj obj, StringBuilder sb)
        {
            sb.Append("' where QDIV#='");
            sb.Append(Esc(obj.departid));
            sb.Append("' and QSAORD='");
            sb.Append(Esc(obj.orderno));
            sb.Append("' and QSASEQ='");
            sb.Append(Esc(obj.seqid));
            sb.Append("' and QPDFLG='");
            sb.Append(Esc(obj.type));
            sb.Append("'");
        }

        /// <summary>
        /// Joins the data items as "tag,value" pairs separated by "~". A blank osiTag is resolved
        /// through osiList by osiId. For example, items {tag "", id 12, value "ABC"} and {tag
        /// "SEAL", value "9"}, with 12 mapped to "PO", give "PO,ABC~SEAL,9". datas must be
        /// non-empty.
        /// </summary>
        private String GetUpdateOrderSmiSqlForAS400(String cid, List<OrderSubmitItemObj> osiList, OrderUpdateObj obj)
        {
            StringBuilder sb = new StringBuilder();
            if(String.IsNullOrEmpty(obj.datas[0].osiTag))
                sb.Append(GetTagById(osiList, obj.datas[0].osiId));
            else
                sb.Append(obj.datas[0].osiTag);
            sb.Append(",");
            sb.Append(obj.datas[0].strValue);

            int count = obj.datas.Count;
            for (int i = 1; i < count; i ++)
            {
                sb.Append("~");
                if (String.IsNullOrEmpty(obj.datas[i].osiTag))
                    sb.Append(GetTagById(osiList, obj.datas[i].osiId));
                else
                    sb.Append(obj.datas[i].osiTag);
                sb.Append(",");
                sb.Append(obj.datas[i].strValue);
            }

            String misc = sb.ToString();

            DateTime dtC = obj.updatetime;

            StringBuilder sb2 = new StringBuilder();
            sb2.Append("INSERT INTO FRIMS.QORDSMISC (QSACPY,QSAORD, QSASEQ, QTLDIV, QPDFLG, QMISC, QTIMES) VALUES (");
            sb2.Append("'");
            sb2.Append(Esc(cid));
            sb2.Append("','");
            sb2.Append(Esc(obj.orderno));
            sb2.Append("','");
            sb2.Append(Esc(obj.seqid));
            sb2.Append("','");
            sb2.Append(Esc(obj.departid));
            sb2.Append("','");
            sb2.Append(Esc(obj.type));
            sb2.Append("','");
            sb2.Append(Esc(misc));
            sb2.Append("','");
            // QTIMES comes from the order's own updatetime, unlike UA_DATE, which is the current
            // UTC time.
            sb2.Append(dtC.ToString("yyyyMMddHHmm"));
            sb2.Append("')");
            return sb2.ToString();
        }

        /// <summary>
        /// A failed insert is logged, and the rest of the batch still gets queued.
        /// </summary>
        public void SaveString(OdbcConnection conn, String cid, String str)
        {
            OdbcCommand cmd = null;
            try
            {
                // This uses the two-argument overload, which stores cid in UA_TYPE instead of the
                // fixed '1'.
                String sqlStr = GetSaveOrderUpdateSql(cid, str);
                cmd = new OdbcCommand(sqlStr, conn);
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                cmd = null;
            }
            catch (Exception e)
            {
                Log.WriteLog("Error - Queue Order Update: " + e.Message);
                if (cmd != null) cmd.Dispose();
            }
        }

        private String GetSaveOrderUpdateSql(String cid, String strSql)
        {
            String sqlText = strSql.Replace("'", "''");
            // UA_DATE is the current time in UTC, formatted yyyy-MM-dd HH:mm:ss.
            DateTime dtC = DateTime.Now.ToUniversalTime();
            StringBuilder sb = new StringBuilder();
            sb.Append("insert into Brims.dbo.UptoAS400 (UA_TYPE, UA_SQL, UA_DATE) values ('" + Esc(cid) + "','");
            sb.Append(sqlText);
            sb.Append("','");
            sb.Append(dtC.ToString("yyyy-MM-dd HH:mm:ss"));
            sb.Append("')");
            return sb.ToString();
        }

        public List<OrderSubmitItemObj> GetOrderSubmitItems(OdbcConnection conn, String departid)
        {
            List<OrderSubmitItemObj> list = new List<OrderSubmitItemObj>();
            // The error returned by GetData is ignored, so a failed query gives an empty list and
            // every tag then falls back to its id text.
            String sql = "SELECT OSI_ID, OSI_Tag FROM Brims.dbo.OrderSubmitItem WHERE Dept_ID='" + Esc(departid) + "'";
            DataTable dt = null;
            GetData(conn, sql, out dt);
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // A non-numeric OSI_ID throws FormatException. Inside SaveData, that aborts
                    // the whole batch.
                    long osiId = Convert.ToInt64(dr["OSI_ID"].ToString());
                    String tag = dr["OSI_Tag"].ToString().TrimEnd();
                    OrderSubmitItemObj osiObj = new OrderSubmitItemObj();
                    osiObj.osiId = osiId;
                    osiObj.osiTag = tag;
                    list.Add(osiObj);
                }
            }
            return list;
        }

        /// <summary>
        /// Returns the tag of the first item whose id matches. With no match, it returns the id as
        /// text, so 12 gives "12".
        /// </summary>
        private String GetTagById(List<OrderSubmitItemObj> osiList, long id)
        {
            String tag = id + "";
            foreach (OrderSubmitItemObj obj in osiList)
            {
                if (id == obj.osiId)
                {
                    tag = obj.osiTag;
                    break;
                }
            }
            return tag;
        }

        private String GetData(OdbcConnection conn, String sql, out DataTable dt)
        {
            String err = null;
            dt = null;
            OdbcCommand cmd = null;
            OdbcDataReader dr = null;
            try
            {
                cmd = new OdbcCommand(sql, conn);
                dr = cmd.ExecuteReader();
                // If ExecuteReader throws, dt stays null. If Load throws, dt is a partly filled
                // table alongside the error string.
                dt = new DataTable();
                dt.Load(dr);
            }
            catch (Exception)
            {
                err = "Error for FRIMS Database Get Data Operation.";
            }
            finally
            {
                if (dr != null) dr.Close();
                if (cmd != null) cmd.Dispose();
            }

            return err;
        }

        private static String Esc(object value)
        {
            // Convert.ToString turns null into "", unlike DataSql.Esc, which keeps null.
            // Non-string values are formatted first and then have their quotes doubled.
            return Convert.ToString(value).Replace("'", "''");
        }
    }
}
