/*
 * Stores document-capture pictures. Each entry point goes through Upload, which checks the input
 * and the caller and fills userObj. The picture is then saved under
 * drive\brimswebservice\server\dc\year\month\day as AssetID_time.jpg, and a DocCapture row is
 * inserted holding that path, type, unit and note. Base64 text is decoded and saved again as JPEG,
 * while a stream is copied byte for byte. A database failure also sets order.Constant.msg and
 * mails a notice through EmailNotice.
 */
using Aspose.Words;
using System;
using System.Data.Odbc;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;

namespace WcfFrimsLibrary.doccapture
{
    public class DocCapturePro
    {
        private BasicUserInfo userObj;

        /// <summary>
        /// The lambda delays the work until Upload has checked the input and set userObj, which
        /// SaveImage and the SQL builder need.
        /// </summary>
        public Result UploadData(string cellno, string type, string unit, string note, string data)
        {
            return Upload(cellno, type, unit, () => UploadDataToDB(type, unit, note, data));
        }

        private string UploadDataToDB(string type, string unit, string note, string data)
        {
          string err = "OK";
          string strFn;
          // The row is written only after the file is saved, so a failed save leaves no row; a
          // failed insert leaves the saved file in place.
          err = SaveImage(data, out strFn);
          if (err == "OK") 
          {
            string sqlString;
            OdbcConnection con = null;
            OdbcCommand cmd = null;
            try
            {
                con = new OdbcConnection(order.Constant.db_con);
                con.Open();
                sqlString = GetInsertImgAsFileSql(type, unit, note, strFn);
                cmd = new OdbcCommand(sqlString, con);
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (Exception ce)
            {
                err = "Error: " + ce.Message;
                order.Constant.msg = ce.Message;
                EmailNotice.Send(userObj.Asset_ID, "Fatal Error(DocCapturePro): " + ce.Message);
            }
            finally
            {
                if (con != null) con.Close();
                if (cmd != null) cmd.Dispose();
            }
          }
          return err;
        }

       

        private string SaveImage(string data, out string fileName)
        {
            string err = "OK";
            // Current UTC time in file-time ticks, giving each save of an asset its own name
            // unless two saves share a tick.
            string strTime = DateTime.Now.ToFileTimeUtc().ToString();
            int year = DateTime.Now.Year;
            int mon = DateTime.Now.Month;
            int day = DateTime.Now.Day;
            string docPath = GetDocumentCapturePath() + "\\" + year.ToString();
            CheckPath(docPath);
            docPath += "\\" + mon.ToString();
            CheckPath(docPath);
            docPath += "\\" + day;
            CheckPath(docPath);
            fileName = docPath + "\\" + userObj.Asset_ID + "_" + strTime + ".jpg";

            try
            {
                var bytes = Convert.FromBase64String(data);
                using (var imageFile = new System.IO.MemoryStream(bytes))
                {
                    using (System.Drawing.Image img = System.Drawing.Image.FromStream(imageFile))
                        img.Save(fileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                };
            }
            catch
            {
                // Any decode or save failure returns Error: without the exception text, and the
                // caller then skips the insert.
                err = "Error: ";
            }

            return err;
        }

        /// <summary>
        /// Picks the first existing drive of E:, F: and C: and makes sure the
        /// brimswebservice\server\dc folders exist there. If anything throws, it returns the text
        /// Error: , which SaveImage then uses as the start of its path.
        /// </summary>
        public string GetDocumentCapturePath()
        {
            string path = String.Empty;
            string drive = "E:";

            string webrootPath = null;
            string serverPath = null;
            string dcPath = null;
            try
            {
                if (!System.IO.Directory.Exists(drive)) drive = "F:";
                if (!System.IO.Directory.Exists(drive)) drive = "C:";
                if (webrootPath == null)
                {
                    webrootPath = drive + "\\brimswebservice";
                    CheckPath(webrootPath);
                }
                if (serverPath == null)
                {
                    serverPath = webrootPath + "\\server";
                    CheckPath(serverPath);
                }
                if (dcPath == null)
                {
                    dcPath = serverPath + "\\dc";
                    CheckPath(dcPath);
                }
                
                path = dcPath;

            }
            catch
            {
                path = "Error: ";
            }
            return path;
        }

        /// <summary>
        /// Creates the folder when missing and ignores any failure; a folder that could not be made
        /// shows up as a failed save.
        /// </summary>
        private void CheckPath(string mPath)
        {
            if (!System.IO.Directory.Exists(mPath))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(mPath);
                }
                catch { }
            }
        }

        /// <summary>
        /// Note is optional and becomes empty when null; note and unit are cut to 99 characters
        /// before quotes are doubled, so a stored value can exceed 99. Type is escaped but not cut.
        /// The saved file path goes in as DC_Url, and DC_Date is UTC time.
        /// </summary>
        private string GetInsertImgAsFileSql(string type, string unit, string note, string strFn)
        {
            string n = note ?? "";
            string u = unit;
            string t = type == null ? null : type.Replace("'", "''");
            if (n.Length > 99) n = n.Substring(0, 99);
            if (u.Length > 99) u = u.Substring(0, 99);

            n = n.Replace("'", "''");
            u = u.Replace("'", "''");

            StringBuilder sql = new StringBuilder(13);
            sql.Append("insert into brims.dbo.DocCapture (Asset_ID, DC_Date, DC_Type, DC_Url, DC_Note, DC_Unit) values ('");
            sql.Append(userObj.Asset_ID);
            sql.Append("', '");
            sql.Append(DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss"));
            sql.Append("', '");
            sql.Append(t);
            sql.Append("', '");
            sql.Append(strFn);
            sql.Append("', '");
            sql.Append(n);
            sql.Append("', '");
            sql.Append(u);
            sql.Append("')");

            return sql.ToString();
        }

        /// <summary>
        /// Stream variant: same checks and row, but the stream's bytes are written to the file
        /// unchanged.
        /// </summary>
        public Result DocCapture(string cellno, string type, string unit, string note, Stream image)
        {
            return Upload(cellno, type, unit, () => UploadDataToDB(type, unit, note, image));
        }

        /// <summary>
        /// Checks the input and the phone's user, then runs the upload that saves the picture and its row.
        /// </summary>
        private Result Upload(string cellno, string type, string unit, Func<string> uploadDataToDB)
        {
            // A failed CheckUser result is returned as is. Otherwise the delegate's text decides
            // the reply: OK gives Title OK, and any other text gives Title Error. An exception
            // thrown by the delegate becomes an error message instead of escaping.
            Result res;
            if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(unit) || string.IsNullOrEmpty(cellno))
            {
                res = new Result();
                res.Title = "Error";
                res.Detail.Add("Input Data contain null or empty.");
                return res;
            }

            Process p = new Process();
            // userObj is stored on the instance and read by the delegate's later steps, so the
            // delegate must run after this line.
            res = p.CheckUser(cellno, out userObj);
            if (res != null)
            {
                return res;
            }
           string err = null;
        	try
            {
                err = uploadDataToDB();
               
            }
            catch (Exception e)
            {
                err = "Upload Device Data Error: " + e.Message;
               
            }
            res = new Result();
          if(err == "OK")
          {
            res.Title = "OK";
            res.Detail.Add(err);
          }
          else
          {
           res.Title = "Error";
            res.Detail.Add(err); 
          }
          
          return res;
        }
        
        private string UploadDataToDB(string type, string unit, string note, Stream data )
        {
          string err = "OK";
          string strFn;
          err = SaveImage(data, out strFn);
          if (err == "OK") 
          {
            string sqlString;
            OdbcConnection con = null;
            OdbcCommand cmd = null;
            try
            {
                con = new OdbcConnection(order.Constant.db_con);
                con.Open();
                sqlString = GetInsertImgAsFileSql(type, unit, note, strFn);
                cmd = new OdbcCommand(sqlString, con);
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (Exception ce)
            {
                err = "Error: " + ce.Message;
                order.Constant.msg = ce.Message;
                EmailNotice.Send(userObj.Asset_ID, "Fatal Error(DocCapturePro): " + ce.Message);
            }
            finally
            {
                if (con != null) con.Close();
                if (cmd != null) cmd.Dispose();
            }
          }
          return err;
        }

 
        /// <summary>
        /// Copies the stream in 1 KB blocks until Read returns 0; the bytes are kept as sent under
        /// a .jpg name whatever their format, and the stream is left open.
        /// </summary>
        private string SaveImage(Stream data,out string fileName)
        {
            string err = "OK";
            string strTime = DateTime.Now.ToFileTimeUtc().ToString();
            int year = DateTime.Now.Year;
            int mon = DateTime.Now.Month;
            int day = DateTime.Now.Day;
            string docPath = GetDocumentCapturePath() + "\\" + year.ToString();
            CheckPath(docPath);
            docPath += "\\" + mon.ToString();
            CheckPath(docPath);
            docPath += "\\" + day;
            CheckPath(docPath);
            fileName = docPath + "\\" + userObj.Asset_ID + "_" + strTime + ".jpg";

            try
            {
		byte[] buffer = new byte[1024];
        int bytesRead = 0;
        
        // File.Create replaces an existing file of the same name.
        using (var outstream = File.Create(fileName))
        {
        while ((bytesRead = data.Read(buffer, 0, buffer.Length)) > 0)
            {
                outstream.Write(buffer, 0, bytesRead);
            }
        }
            }
            catch
            {
                err = "Error: ";
            }

            return err;
        }
      
    }
}
