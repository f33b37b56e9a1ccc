/*
 * Runs all database reads and writes over ODBC through one pattern: each public method builds its
 * SQL and hands its values to the private GetData or SetData, which turn any exception into a
 * fixed message. GetCommand opens the connection and binds the values in order, so a statement's ?
 * marks and its values must match in count and order. The user lookups share USER_SQL and finish
 * its WHERE clause themselves. Phone lookups pass through GetPhones so that a number matches
 * whether it is stored with or without its leading 1. UpdateFrimsAppsPin is the one method that
 * lets the exception through instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using WcfFrimsLibrary.order;

namespace WcfFrimsLibrary
{
    /// <summary>
    /// Reads and writes the FRIMS database (Brims) over ODBC. Every method returns null on success
    /// and an error message otherwise; values always go in as ? parameters.
    /// </summary>
    public class DataProMs
    {
        /// <summary>
        /// The caught exception is dropped, so callers can tell failure only by a non-null return
        /// and never learn its cause.
        /// </summary>
        private const string MSG_GET_ERR = "Error for FRIMS Database Get Data Operation.";
        private const string MSG_SET_ERR = "Error for FRIMS Database Set Data Operation.";

        /// <summary>
        /// Ends in "WHERE ", so every use must append a condition. The inner join leaves out assets
        /// whose Dept_ID has no Department row.
        /// </summary>
        private const string USER_SQL = "SELECT A.Asset_ID, A.Asset_Phone, A.Asset_AppName, A.Asset_Pin, B.Cust_ID FROM Brims.dbo.Asset AS A " +
            "JOIN Brims.dbo.Department AS B ON A.Dept_ID=B.Dept_ID WHERE ";

        /// <summary>
        /// The user whose phone is cellno; userObj stays null when no asset has that phone.
        /// </summary>
        public string GetUserInfo(string cellno, out BasicUserInfo userObj)
        {
            userObj = null;
            DataTable dt;
            // GetPhones gives two forms: "0123456789" becomes "0123456789" and "10123456789", so
            // either stored form matches.
            string err = GetData(Constant.db_con, USER_SQL + "(A.Asset_Phone=? OR A.Asset_Phone=?)", out dt, GetPhones(cellno));
            // A null err means GetData filled dt, so dt is not null here. When several assets
            // share the phone, only the first row is taken.
            if (err == null && dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                userObj = new BasicUserInfo();
                userObj.Asset_ID = dr["Asset_ID"].ToString().TrimEnd();
                userObj.Cust_ID = dr["Cust_ID"].ToString().TrimEnd();
                userObj.Asset_Phone = dr["Asset_Phone"].ToString().TrimEnd();
            }
            // No match still returns null, so callers must test userObj to tell "not found" from
            // success.
            return err;
        }

        /// <summary>
        /// Every asset registered under a phone number or an email address.
        /// </summary>
        public string GetUserInfo(string phoneOrMail, out DataTable dt)
        {
            // The same input fills both the phone slots and the email slot. An address that is
            // neither 10 nor 11 characters long leaves both phone forms equal to the input.
            string[] phones = GetPhones(phoneOrMail);
            return GetData(Constant.db_con, USER_SQL + "(A.Asset_Phone=? OR A.Asset_Phone=? OR A.Asset_Email=?)", out dt,
                phones[0], phones[1], phoneOrMail);
        }

        public string GetUserInfo(string phone, string user, string password, out DataTable dt)
        {
            string[] phones = GetPhones(phone);
            return GetData(Constant.db_con, USER_SQL + "(A.Asset_Phone=? OR A.Asset_Phone=?) AND A.Asset_User=? AND A.Asset_Pswd=?", out dt,
                phones[0], phones[1], user, password);
        }

        /// <summary>
        /// The assets that the user and password open; the token is the one the caller records on success.
        /// </summary>
        public string LoginCheck(string user, string password, string token, out DataTable dt)
        {
            return GetData(Constant.db_con, USER_SQL + "A.Asset_User=? AND A.Asset_Pswd=?", out dt, user, password);
        }

        /// <summary>
        /// Looks up the user, then counts the delivery confirmations already saved for the Pro#.
        /// </summary>
        public List<string> CheckUserAndProExist(string cellno, string prono, out BasicUserInfo userObj, out int count)
        {
            // Holds at most one message. An empty list with a null userObj means the phone matched
            // no asset; count then stays 0.
            List<string> errorList = new List<string>();
            count = 0;

            string err = GetUserInfo(cellno, out userObj);
            if (err == null && userObj != null)
            {
                DataTable dt;
                err = GetData(Constant.db_con, "SELECT COUNT(*) FROM Brims.dbo.Mockup WHERE ProNo=?", out dt, prono);
                if (err == null)
                    count = Convert.ToInt32(dt.Rows[0][0]);
            }
            if (err != null)
                errorList.Add(err);

            return errorList;
        }

        public string InsertDailyLogPro(DailyLogObject info)
        {
            // The format keeps whole seconds, so a LogTime of 1500 ms past a second is stored as
            // that second.
            string time = DateTimeConvert.ConvertJavaMiliSecondToUtcDateTime(info.LogTime).ToString("yyyy-MM-dd HH:mm:ss");
            return SetData(Constant.db_con, "INSERT INTO Brims.dbo.DailyLog (Asset_ID, DLT_ID, DL_Time, DL_Note) VALUES (?, ?, ?, ?)",
                info.AssetId.ToString(), info.DltId.ToString(), time, info.Note);
        }

        public string SaveOrderPickupScanPro(OrdDataObject ord)
        {
            string time = DateTimeConvert.ConvertJavaMiliSecondToUtcDateTime(ord.ScanTime).ToString("yyyy-MM-dd HH:mm:ss");
            // The 18 columns, 18 ? marks and 18 values line up by position, so a column added to
            // one list must be added to all three in the same place.
            return SetData(Constant.db_con, "INSERT INTO Brims.dbo.OrderPickupScan (Asset_ID, OD_ID, OrdNo, OrdPcs, OrdWt, OrdSkid, DesTrm, DesTrmRrv, " +
                "DesCity, Shipper, Consignee, Collect, ScanTime, OrdDate, OrdTime, Updated, UpTime, Note) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
                ord.AssetId.ToString(), ord.OrderId.ToString(), ord.OrdNo.ToString(), ord.OrdPcs.ToString(), ord.OrdWt.ToString(),
                ord.OrdSkid.ToString(), ord.DesTrm.ToString(), ord.DesTrmRrv, ord.DesCity, ord.Shipper, ord.Consignee,
                ord.Collect.ToString(), time, ord.OrdDate.ToString(), ord.OrdTime.ToString(), ord.Updated, ord.UpTime, ord.Note);
        }

        /// <summary>
        /// Throws when the PIN is not written: FrimsApps and AndroidApps report a failed row from its exception.
        /// </summary>
        public void UpdateFrimsAppsPin(string assetId, string pin)
        {
            // There is no try/catch here, unlike SetData, so open and execute errors reach the
            // caller as exceptions.
            using (OdbcConnection con = new OdbcConnection(Constant.db_con))
            using (OdbcCommand cmd = GetCommand(con, "UPDATE Brims.dbo.Asset SET Asset_Pin=? WHERE Asset_ID=?", new string[] { pin, assetId }))
            {
                cmd.ExecuteNonQuery();
            }
        }

        public string GetData(string conn, string sql, out DataTable dt)
        {
            // With no values to bind, the caller must build sql complete, with no ? marks.
            return GetData(conn, sql, out dt, new string[0]);
        }

        public string SetData(string conn, string sql)
        {
            return SetData(conn, sql, new string[0]);
        }

        /// <summary>
        /// Runs the insert, then reads the identity it made on the same connection; id is 0 on failure.
        /// </summary>
        public string InsertData(string conn, string sql, out long id)
        {
            // Set first because the out value must be assigned on every path, the catch included.
            id = 0;
            try
            {
                using (OdbcConnection con = new OdbcConnection(conn))
                {
                    con.Open();
                    using (OdbcCommand cmd = new OdbcCommand(sql, con))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    // This runs on the same open connection, because @@IDENTITY is scoped to the
                    // session that did the insert.
                    using (OdbcCommand cmd = new OdbcCommand("SELECT @@IDENTITY", con))
                    {
                        id = Convert.ToInt64(cmd.ExecuteScalar());
                    }
                }
            }
            catch (Exception)
            {
                return MSG_SET_ERR;
            }
            return null;
        }

        private string GetData(string conn, string sql, out DataTable dt, params string[] values)
        {
            // Assigned first so that dt is null when opening or executing fails. A failure inside
            // Load leaves a partial table, but the error message is still returned.
            dt = null;
            try
            {
                using (OdbcConnection con = new OdbcConnection(conn))
                using (OdbcCommand cmd = GetCommand(con, sql, values))
                using (OdbcDataReader reader = cmd.ExecuteReader())
                {
                    dt = new DataTable();
                    dt.Load(reader);
                }
            }
            catch (Exception)
            {
                return MSG_GET_ERR;
            }
            return null;
        }

        private string SetData(string conn, string sql, params string[] values)
        {
            try
            {
                using (OdbcConnection con = new OdbcConnection(conn))
                using (OdbcCommand cmd = GetCommand(con, sql, values))
                {
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
                return MSG_SET_ERR;
            }
            return null;
        }

        private static OdbcCommand GetCommand(OdbcConnection con, string sql, string[] values)
        {
            // The caller's using disposes the connection after the command, which closes it.
            con.Open();
            // Null values are bound as empty strings, so a null Note is stored as "" rather than
            // NULL.
            OdbcCommand cmd = new OdbcCommand(sql, con);
            // ODBC binds by position; the names only count the parameters.
            foreach (string value in values)
                cmd.Parameters.AddWithValue("@p" + cmd.Parameters.Count, value ?? "");
            return cmd;
        }

        /// <summary>
        /// A phone number with and without its leading 1, as DataSql matches it.
        /// </summary>
        private static string[] GetPhones(string cellno)
        {
            string phone0 = cellno ?? "";
            string phone1 = phone0;
            // Only the length is checked. "12345" and null come back as two equal strings, "12345"
            // and "" each.
            if (phone0.Length == 10)
                phone1 = "1" + phone0;
            else if (phone0.Length == 11)
                phone0 = phone0.Substring(1);
            return new string[] { phone0, phone1 };
        }
    }
}
