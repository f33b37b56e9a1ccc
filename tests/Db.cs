/*
 * Gives the tests direct ODBC access to two SQL Server databases and builds fresh rows for them.
 * Query and Run target the Brims database, while QueryAt and RunAt take any connection string. All
 * four go through Command, which opens the connection and binds the values as positional string
 * parameters. NewId hands out numbers that no other call in the same run repeats. NewUser uses
 * three of them to insert a linked customer, department and asset, and returns what a test needs
 * to call the service as that asset.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Threading;

namespace WcfFrimsLibrary.Tests
{
    /// <summary>
    /// Rows put into and read back from the stand-in database, with users of their own for each test.
    /// </summary>
    public static class Db
    {
        public const string BRIMS = "Driver={SQL Server};Server=frims-data.example;Database=Brims;UID=sa;PWD=x;";
        public const string TRACK_AND_TRACE = "Driver={SQL Server};Server=frims-data.example;Database=TrackAndTrace;UID=sa;PWD=x;";

        /// <summary>
        /// Seeded once per run from the clock: seconds since year 1, last seven digits, times 100.
        /// For example, a second count ending in 0000123 gives 12300, so the first NewId returns
        /// 12301; runs started in different seconds start 100 apart.
        /// </summary>
        private static long next = DateTime.UtcNow.Ticks / 10000000 % 10000000 * 100;

        public static long NewId()
        {
            // Interlocked keeps the ids distinct when tests run in parallel.
            return Interlocked.Increment(ref next);
        }

        public static DataTable Query(string sql, params object[] values)
        {
            return QueryAt(BRIMS, sql, values);
        }

        public static DataTable QueryAt(string conn, string sql, params object[] values)
        {
            // The connection is opened inside Command; Load reads every row before the reader and
            // connection are disposed.
            using (OdbcConnection con = new OdbcConnection(conn))
            using (OdbcCommand cmd = Command(con, sql, values))
            using (OdbcDataReader reader = cmd.ExecuteReader())
            {
                DataTable dt = new DataTable();
                dt.Load(reader);
                return dt;
            }
        }

        public static void Run(string sql, params object[] values)
        {
            RunAt(BRIMS, sql, values);
        }

        public static void RunAt(string conn, string sql, params object[] values)
        {
            using (OdbcConnection con = new OdbcConnection(conn))
            using (OdbcCommand cmd = Command(con, sql, values))
                cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// A customer with one department and one asset, whose phone has 10 digits.
        /// </summary>
        public static TestUser NewUser(string appName = "FRIMS")
        {
            TestUser user = new TestUser { CustId = NewId(), DeptId = NewId(), AssetId = NewId() };
            // The last eight digits of AssetId, zero-padded, after "55": AssetId 12301 gives
            // "5500012301", always ten digits.
            user.Phone = "55" + (user.AssetId % 100000000).ToString("D8");
            user.Pin = "P" + user.AssetId;
            Run("INSERT INTO Brims.dbo.Customer (Cust_ID, Cust_Name, Cust_Pro_Len) VALUES (?, ?, 8)", user.CustId, "Customer " + user.CustId);
            Run("INSERT INTO Brims.dbo.Department (Dept_ID, Cust_ID) VALUES (?, ?)", user.DeptId, user.CustId);
            Run("INSERT INTO Brims.dbo.Asset (Asset_ID, Dept_ID, Asset_Pin, Asset_BBID, Asset_Phone, Asset_Email, Asset_AppName, Asset_User, Asset_Pswd) " +
                "VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?)", user.AssetId, user.DeptId, user.Pin, "BB" + user.AssetId, user.Phone,
                "driver" + user.AssetId + "@fleet.example", appName, "user" + user.AssetId, "pswd" + user.AssetId);
            return user;
        }

        private static OdbcCommand Command(OdbcConnection con, string sql, object[] values)
        {
            con.Open();
            OdbcCommand cmd = new OdbcCommand(sql, con);
            foreach (object value in values)
                cmd.Parameters.AddWithValue("@p" + cmd.Parameters.Count, Convert.ToString(value));
            return cmd;
        }
    }

    public class TestUser
    {
        public long CustId;
        public long DeptId;
        public long AssetId;
        public string Phone;
        public string Pin;
        /// <summary>
        /// Built the same way as the Asset_Email that NewUser inserts.
        /// </summary>
        public string Email { get { return "driver" + AssetId + "@fleet.example"; } }
    }
}
