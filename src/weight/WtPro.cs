/*
 * Stores weight readings uploaded from a phone. UploadWtData checks the phone through
 * Process.CheckUser, which also fills the userObj field. It then deserializes the JSON into WtData
 * and inserts one WtData row through a parameterized ODBC command. Because the two steps share
 * userObj, SaveWtDataOnFrims relies on CheckUser having run first on the same instance. Failures
 * are logged with the SQL and the raw JSON and reduced to one error string, which
 * Process.GetResult turns into the reply.
 */
using System;
using System.Configuration;
using System.Data.Odbc;
using System.Web.Script.Serialization;

namespace WcfFrimsLibrary.weight
{
	public class WtPro
	{
		private BasicUserInfo userObj;

        public Result UploadWtData(String cellno, String data)
		{
            Result retObj;
            if (String.IsNullOrEmpty(cellno) || String.IsNullOrEmpty(data))
            {
                retObj = new Result();
                retObj.Title = "Error";
                retObj.Detail.Add("Input Data is null or empty.");
            }
            else
            {
                Process process = new Process();
                // A non-null Result from CheckUser is an error and is returned as is.
                retObj = process.CheckUser(cellno, out userObj);
                if (retObj != null)
                {
                    return retObj;
                }

                String err = null;
                String outData = "OK";
                try
                {
                    retObj = new Result();
                    JavaScriptSerializer deserializer = new JavaScriptSerializer();
                    // Malformed JSON throws here and is caught below, so it becomes an error
                    // result rather than an exception.
                    WtData obj = deserializer.Deserialize<WtData>(data);
                    err = SaveWtDataOnFrims(cellno, obj, data);
                }
                catch (Exception e)
                {
                    err = "Upload Weight Data Error: " + e.Message;
                }

                retObj = process.GetResult(err, outData);
            }
			return retObj;
		}

        private String SaveWtDataOnFrims(String cellno, WtData obj, String data)
        {
            String err = null;
            DateTime today = DateTime.Now;
            String adate = today.ToString("yyyyMMdd");
            String atime = today.ToString("HHmmss");
            // Date and time are stored as separate yyyyMMdd and HHmmss strings taken from server
            // local time.
            String sql = "INSERT INTO Brims.dbo.WtData " +
                            "(Cust_ID, WT_Phone, WT_Guid, WT_ProNo, WT_Pcs, WT_Skid, WT_Wgt, WT_Terminal, WT_User, WT_Status, WT_AddDate, WT_AddTime) VALUES " +
                            "(?,?,?,?,?,?,?,?,?,?,?,?)";

            using (OdbcConnection dbCon = new OdbcConnection(ConfigurationManager.ConnectionStrings["frims_data"].ConnectionString))
            {
                try
                {
                    // A failed open returns at once with a fixed message; the using block still
                    // disposes the connection.
                    dbCon.Open();
                }
                catch (Exception e)
                {
                    Log.WriteLog("Error: " + e.Message);
                    Log.WriteLog(sql);
                    Log.WriteLog(data);
                    return "FRIMS Database Connection Error.";
                }

                OdbcCommand odbcComm = null;
                try
                {
                    // ODBC binds ? placeholders by position and ignores the parameter names, so
                    // the AddWithValue calls must stay in the INSERT's column order. JSON fields
                    // that are missing arrive as null and are stored as empty strings.
                    odbcComm = new OdbcCommand(sql, dbCon);
                    odbcComm.Parameters.AddWithValue("@Cust_ID", Convert.ToString(userObj.Cust_ID) ?? "");
                    odbcComm.Parameters.AddWithValue("@WT_Phone", cellno ?? "");
                    odbcComm.Parameters.AddWithValue("@WT_Guid", obj.uuid ?? "");
                    odbcComm.Parameters.AddWithValue("@WT_ProNo", obj.prono ?? "");
                    odbcComm.Parameters.AddWithValue("@WT_Pcs", obj.pcs ?? "");
                    odbcComm.Parameters.AddWithValue("@WT_Skid", obj.skid ?? "");
                    odbcComm.Parameters.AddWithValue("@WT_Wgt", obj.weight ?? "");
                    odbcComm.Parameters.AddWithValue("@WT_Terminal", obj.trmNo ?? "");
                    odbcComm.Parameters.AddWithValue("@WT_User", obj.user ?? "");
                    odbcComm.Parameters.AddWithValue("@WT_Status", obj.status ?? "");
                    odbcComm.Parameters.AddWithValue("@WT_AddDate", adate);
                    odbcComm.Parameters.AddWithValue("@WT_AddTime", atime);
                    odbcComm.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Log.WriteLog("Error: " + e.Message);
                    Log.WriteLog(sql);
                    Log.WriteLog(data);
                    err = "Error for FRIMS Database Set Data Operation.";
                }
                finally
                {
                    if (odbcComm != null)
                        odbcComm.Dispose();
                }
            }

            return err;
        }
	}
}
