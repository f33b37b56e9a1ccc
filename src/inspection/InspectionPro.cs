/*
 * Serves inspection requests for a user identified by cell number. It lists the checklist items as
 * JSON strings and stores uploaded inspection records and inspection history rows. Each public
 * method first calls Process.CheckUser, which returns a non-null Result when the user is rejected.
 * Each upload deserializes its JSON with JavaScriptSerializer, opens one ODBC connection from the
 * "dbserver" connection string, and inserts one row per list entry with positional parameters. A
 * failing row adds a message but does not stop the rows after it; rows already inserted stay.
 * Collected messages become the returned Result through Process.GetResult.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Data.Odbc;
using System.Data;
using System.Web.Script.Serialization;

using WcfFrimsLibrary.order;

namespace WcfFrimsLibrary.inspection
{
    public class InspectionPro
    {
        /// <summary>
        /// Filled by Process.CheckUser as an out value at the start of each public call.
        /// </summary>
        private BasicUserInfo userObj;
        public Result GetInspectionItem(string cellno)
        {
            Process process = new Process();
            // A null result means the user passed the check. Anything else is the rejection and is
            // returned as it is.
            Result result = process.CheckUser(cellno, out this.userObj);
            if (result != null)
            {
                return result;
            }
            result = new Result();
            String str = "SELECT * FROM Brims.dbo.InspectionItem";
            DataProMs prom = new DataProMs();
            DataTable dtb;
            // GetData returns null on success. Its error text is replaced here by a generic
            // message, so the detail is not shown to the caller.
            String rst = prom.GetData(ConfigurationManager.ConnectionStrings["dbserver"].ConnectionString, str, out dtb);
            if (rst != null)
            {
                result.Title = "Error";
                result.Detail.Add("The DB operation error.");
                return result;
            }
            if (dtb == null || dtb.Rows.Count == 0)
            {
                result.Title = "Error";
                result.Detail.Add("No Inspection Item Data.");
                return result;
            }
            result.Title = "OK"; 
            // Each row becomes one JSON string in Detail, e.g.
            // {"InspItem_ID":3,"ItemName":"Brakes","IncludeTrailer":true}.
            foreach (DataRow dr in dtb.Rows)
            {
                InspectionItem obj = GetInspectionItem(dr);
                String objStr = GetDataString(obj);
                result.Detail.Add(objStr);
            }
            return result;
        }

        /// <summary>
        /// InspItem_ID must parse as a 64-bit integer, and IncludeTrailer must read as "True" or
        /// "False" in any case. A DBNull in either column becomes "" and makes the parse throw, and
        /// nothing here catches it.
        /// </summary>
        private InspectionItem GetInspectionItem(DataRow dr)
        {
            InspectionItem obj = new InspectionItem();
            obj.InspItem_ID = Int64.Parse(dr["InspItem_ID"].ToString());
            // TrimEnd removes trailing spaces stored with the name.
            obj.ItemName = dr["ItemName"].ToString().TrimEnd();
            obj.IncludeTrailer = Boolean.Parse(dr["IncludeTrailer"].ToString());
            return obj;
        }

        /// <summary>
        /// The JSON property names are the InspectionItem property names.
        /// </summary>
        private String GetDataString(InspectionItem obj)
        {
            JavaScriptSerializer json = new JavaScriptSerializer();
            String str = json.Serialize(obj);
            return str;
        }

        /// <summary>
        /// Returns the list of per-row errors if any occurred. Otherwise it returns "OK", or the error
        /// that stopped the upload.
        /// </summary>
        public Result UploadInspectionData(String cellno, String data)
        {
            Result reObj;
            if (String.IsNullOrEmpty(data))
            {
                reObj = new Result();
                reObj.Title = "Error";
                reObj.Detail.Add("Input Inspection Data is null or empty.");
                return reObj;
            }
            Process process = new Process();
            // The user is checked only after the empty-data check, so an empty payload is rejected
            // before any user lookup.
            reObj = process.CheckUser(cellno, out this.userObj);
            if (reObj != null)
            {
                return reObj;
            }
            reObj = new Result();
            String err = null;
            String outData = "OK";
            try
            {
                // UploadData reports its own failures as messages. A non-empty list is returned
                // through GetResult instead of the single-error form below.
                List<String> msgChkList = UploadData(data);
                if (msgChkList.Count > 0)
                {
                    reObj = process.GetResult(msgChkList);
                    return reObj;
                }
            }
            catch (Exception exc)
            {
                err = "Upload Inspection Data Error: " + exc.Message;
            }
            // Reached when every row succeeded or when UploadData threw. err stays null in the
            // first case and holds the exception text in the second.
            reObj = process.GetResult(err, outData);
            return reObj;
        }

        /// <summary>
        /// Returns error messages; an empty list means every row was inserted. A null InspDataList
        /// makes the foreach throw, and the outer catch turns that into the generic format message.
        /// A null InspPara makes each row fail on its own.
        /// </summary>
        private List<String> UploadData(String data)
        {
            List<String> re = new List<string>();
            InspectionInfo objInfo = GetUploadInspectionData(data);
            // Null here means the JSON could not be deserialized.
            if (objInfo == null)
            {
                re.Add("Input Data Fromat Error.");
                return re;
            }
            try
            {
                String connStr = ConfigurationManager.ConnectionStrings["dbserver"].ConnectionString;
                // One connection serves all rows and is closed when the using block ends,
                // including on the early return.
                using (OdbcConnection conn = new OdbcConnection(connStr))
                {
                    try
                    {
                        conn.Open();
                    }
                    catch (Exception exc)
                    {
                        re.Add("DB Connection Error: " + exc.Message);
                        // Nothing was inserted, so this one message is the whole result.
                        return re;
                    }
                    foreach (InspectionData obj in objInfo.InspDataList)
                    {
                        OdbcCommand cmd = null; OdbcDataReader dr = null;
                        try
                        {
                            // Each row gets a new command, so GetSql appends to an empty parameter
                            // list. Reusing a command would keep the previous row's parameters and
                            // shift every position.
                            cmd = new OdbcCommand();
                            cmd.Connection = conn;
                            cmd.CommandText = GetSql(objInfo.InspPara, obj, cmd.Parameters);
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception er)
                        {
                            // Only this row is lost. The loop goes on, and rows already written
                            // are not undone.
                            re.Add("DB Operation Error: " + er.Message);
                        }
                        finally
                        {
                            if (dr != null) dr.Close();
                            if (cmd != null) cmd.Dispose();
                        }
                    }
                }
            }
            catch
            {
                re.Add("Upload Device Data Fomat Error.");
            }
            return re;
        }

        /// <summary>
        /// Any deserialization exception is swallowed and null is returned, which the caller
        /// reports as a format error. Valid JSON with missing members still yields an object whose
        /// missing properties are null.
        /// </summary>
        private InspectionInfo GetUploadInspectionData(String data)
        {
            InspectionInfo obj = null;
            try
            {
                JavaScriptSerializer json = new JavaScriptSerializer();
                obj = json.Deserialize<InspectionInfo>(data);
            }
            catch (Exception)
            {
            }
            return obj;
        }

        /// <summary>
        /// Twelve columns are always present. Each optional trailer column is added only when its
        /// value is non-empty. Placeholders and parameters are added in the same order as the
        /// column names, because ODBC binds ? markers by position. Example: with only
        /// Trailer1_Plate and Defect_Trailer1 set, the statement gets 14 columns, 14 markers and 14
        /// parameters.
        /// </summary>
        private String GetSql(InspectionPara para, InspectionData obj, OdbcParameterCollection pars)
        {
            String str = "INSERT INTO Brims.dbo.InspectionData (InspItem_ID,Asset_ID,Record_UtcTime,Record_DateTime,Location,Loc_Lat,Loc_Long,Truck_Maker," +
                "Truck_Plate,Odometer_Read,Defect_Truck,Repair_Truck"; 
            // The order of these optional columns must match the order of the optional value
            // blocks below, or values land in the wrong columns.
            if (!String.IsNullOrEmpty(para.Trailer1_Plate)) str += ",Trailer1_Plate";
            if (!String.IsNullOrEmpty(para.Trailer2_Plate)) str += ",Trailer2_Plate";
            if (!String.IsNullOrEmpty(obj.Defect_Trailer1)) str += ",Defect_Trailer1";
            if (!String.IsNullOrEmpty(obj.Repair_Trailer1)) str += ",Repair_Trailer1";
            if (!String.IsNullOrEmpty(obj.Defect_Trailer2)) str += ",Defect_Trailer2";
            if (!String.IsNullOrEmpty(obj.Repair_Trailer2)) str += ",Repair_Trailer2";

            // Twelve markers, one for each fixed column above.
            str += ") VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?";
            AddParam(pars, obj.InspItem_ID);
            AddParam(pars, para.Asset_ID);
            AddParam(pars, para.Record_UtcTime);
            AddParam(pars, para.Record_DateTime);
            AddParam(pars, para.Location);
            AddParam(pars, para.Loc_Lat);
            AddParam(pars, para.Loc_Long);
            AddParam(pars, para.Truck_Maker);
            AddParam(pars, para.Truck_Plate);
            AddParam(pars, para.Odometer_Read);
            AddParam(pars, obj.Defect_Truck);
            AddParam(pars, obj.Repair_Truck);
            if (!String.IsNullOrEmpty(para.Trailer1_Plate)) { str += ", ?"; AddParam(pars, para.Trailer1_Plate); }
            if (!String.IsNullOrEmpty(para.Trailer2_Plate)) { str += ", ?"; AddParam(pars, para.Trailer2_Plate); }
            if (!String.IsNullOrEmpty(obj.Defect_Trailer1)) { str += ", ?"; AddParam(pars, obj.Defect_Trailer1); }
            if (!String.IsNullOrEmpty(obj.Repair_Trailer1)) { str += ", ?"; AddParam(pars, obj.Repair_Trailer1); }
            if (!String.IsNullOrEmpty(obj.Defect_Trailer2)) { str += ", ?"; AddParam(pars, obj.Defect_Trailer2); }
            if (!String.IsNullOrEmpty(obj.Repair_Trailer2)) { str += ", ?"; AddParam(pars, obj.Repair_Trailer2); }
            str += ")";
            return str;
        }

        private static void AddParam(OdbcParameterCollection pars, String value)
        {
            pars.AddWithValue("@p" + pars.Count, value ?? "");
        }

        public Result UploadInspHx(String cellno, String data)
        {
            Result reObj;
            if (String.IsNullOrEmpty(data))
            {
                reObj = new Result();
                reObj.Title = "Error";
                reObj.Detail.Add("Input Inspection History Data is null or empty.");
                return reObj;
            }
            Process process = new Process();
            // Same order as the inspection upload: the payload is checked first, then the user.
            reObj = process.CheckUser(cellno, out this.userObj);
            if (reObj != null)
            {
                return reObj;
            }
            reObj = new Result();
            String err = null;
            String outData = "OK";
            try
            {
                // A non-empty list holds per-row or setup errors and is returned directly.
                List<String> msgChkList = UploadHxData(data);
                if (msgChkList.Count > 0)
                {
                    reObj = process.GetResult(msgChkList);
                    return reObj;
                }
            }
            catch (Exception exc)
            {
                err = "Upload Inspection Data Error: " + exc.Message;
            }
            reObj = process.GetResult(err, outData);
            return reObj;
        }

        /// <summary>
        /// Same flow as UploadData for history rows. A null InspHxDataList ends in the outer
        /// catch's format message. A null InspHxHead makes each row fail with a DB Operation Error.
        /// </summary>
        private List<String> UploadHxData(String data)
        {
            List<String> re = new List<string>();
            InspHx obj = GetUploadInspHxData(data);
            if (obj == null)
            {
                re.Add("Input Data Fromat Error.");
                return re;
            }
            try
            {
                String connStr = ConfigurationManager.ConnectionStrings["dbserver"].ConnectionString;
                using (OdbcConnection conn = new OdbcConnection(connStr))
                {
                    try
                    {
                        conn.Open();
                    }
                    catch (Exception exc)
                    {
                        re.Add("DB Connection Error: " + exc.Message);
                        return re;
                    }
                    foreach (InspHxData itemData in obj.InspHxDataList)
                    {
                        // As in UploadData, a new command per row keeps each parameter list
                        // starting at @p0.
                        OdbcCommand cmd = null; OdbcDataReader dr = null;
                        try
                        {
                            cmd = new OdbcCommand();
                            cmd.Connection = conn;
                            cmd.CommandText = GetSql(obj.InspHxHead, itemData, cmd.Parameters);
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception er)
                        {
                            re.Add("DB Operation Error: " + er.Message);
                        }
                        finally
                        {
                            if (dr != null) dr.Close();
                            if (cmd != null) cmd.Dispose();
                        }
                    }
                }
            }
            catch
            {
                re.Add("Upload Device Data Fomat Error.");
            }
            return re;
        }

        /// <summary>
        /// Returns null on any deserialization error, which UploadHxData reports as a format error.
        /// </summary>
        private InspHx GetUploadInspHxData(String data)
        {
            InspHx obj = null;
            try
            {
                JavaScriptSerializer json = new JavaScriptSerializer();
                obj = json.Deserialize<InspHx>(data);
            }
            catch (Exception)
            {
            }
            return obj;
        }

        /// <summary>
        /// Always ten columns and ten positional parameters. The local time is derived from
        /// InspHx_UtcTime and formatted as yyyy-MM-dd HH:mm:ss, while InspHx_UtcTime itself is
        /// stored unchanged. The conversion is repeated for every item row of the same header.
        /// </summary>
        private String GetSql(InspHxHead inspHxHead, InspHxData inspHxData, OdbcParameterCollection pars)
        {
            DateTime ldt = DateTimeConvert.ConvertJavaMiliSecondToLocalDateTime(Utilities.getLong(inspHxHead.InspHx_UtcTime));
            String record_time = ldt.ToString("yyyy-MM-dd HH:mm:ss");
            String str = "INSERT INTO Brims.dbo.InspectionHx (InspItem_ID,Asset_ID,InspHx_Type,InspHx_UtcTime,InspHx_LocTime,Loc_Lat," +
                "Loc_Long,Trailer_No,Insp_Status,Insp_Note) VALUES (";
            str += "?, ?, ?, ?, ?, ?, ?, ?, ?, ?";
            AddParam(pars, inspHxData.InspItem_ID);
            AddParam(pars, inspHxHead.Asset_ID);
            AddParam(pars, inspHxHead.InspHx_Type);
            AddParam(pars, inspHxHead.InspHx_UtcTime);
            AddParam(pars, record_time);
            AddParam(pars, inspHxHead.Loc_Lat);
            AddParam(pars, inspHxHead.Loc_Long);
            AddParam(pars, inspHxHead.Trailer_No);
            AddParam(pars, inspHxData.Insp_Status);
            AddParam(pars, inspHxData.Insp_Note);
            str += ")";
            return str;
        }
    }
}
