/*
 * Holds fixed message texts and the ODBC connection strings read from the application
 * configuration. The readonly strings are loaded by the static initializer on the first access to
 * a static field. db_con and db2_con are plain static fields that start as copies of db_frims and
 * db2_2 and can be reassigned.
 */
using System.Configuration;

namespace WcfFrimsLibrary.order
{
    /// <summary>
    /// Shared messages and the ODBC connection strings of the settings. db_con and db2_con select which configured
    /// strings are used as the current connections.
    /// </summary>
    public class Constant
    {
        public const string MSG_OK = "OK";
        public const string MSG_ERR = "Error: ";
        public const string MSG_IMG_SAVE_ERR = "Image File cannot uploaded.";
        public const string MSG_ADMIN_DATA_NO_CORRECT = "You don't have the authority to open this function!";
        public const string MSG_LOGIN_DATA_NO_CORRECT = "The login data is not correct!";
        public const string MSG_DATA_FORMAT_NO_CORRECT = "The data format is not correct!";
        public const string MSG_INVALID_PIN = "Invalid PIN for the frims system!";
        public const string MSG_INVALID_DATA = "Invalid Updated Data for the frims system!";

        public const string MSG_TOKEN_NO_CORRECT = "The Token is not correct!";
        public const string MSG_USER_PSWD_NO_EXIST = "The user is not existing.";
        public const string MSG_TOKEN_NO_EXIST = "The token is not existing.";
        public const string MSG_LOCATION_NO_CORRECT = "The location data is not correct!";
        public const string MSG_MSG_NO_CORRECT = "The message data structure is not correct!";
        public const string MSG_ORDER_NO_CORRECT = "The order update data structure is not correct!";

        /// <summary>
        /// If a name is missing from the configuration, the indexer returns null and reading
        /// ConnectionString throws, so the first static field access fails with a
        /// TypeInitializationException.
        /// </summary>
        public static readonly string db1 = ConfigurationManager.ConnectionStrings["db1"].ConnectionString;
        public static readonly string db3 = ConfigurationManager.ConnectionStrings["db3"].ConnectionString;

        public static readonly string db_frims = ConfigurationManager.ConnectionStrings["db_frims"].ConnectionString;
        public static readonly string db2_1 = ConfigurationManager.ConnectionStrings["db2_1"].ConnectionString;
        public static readonly string db2_2 = ConfigurationManager.ConnectionStrings["db2_2"].ConnectionString;

        public static string msg = null;
        /// <summary>
        /// Static initializers run in declaration order, so these two must stay below the fields
        /// they copy; if moved above them, they would start as null.
        /// </summary>
        public static string db_con = db_frims;   //frims connection
        public static string db2_con = db2_2; //AS400
    }
}
