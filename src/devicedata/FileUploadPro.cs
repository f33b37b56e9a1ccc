/*
 * Saves files uploaded by a device and mails encrypted text notices to phones. Each upload first
 * checks the phone number with Process.CheckUser. It then builds the folder
 * root\type-folder\year\month\day\Asset_ID, creating missing levels as it goes. A list arrives as
 * text; a data file arrives as base64, with order and document images re-encoded as JPEG. The
 * notice methods decrypt a code into phone, type and a check value, verify the phone's user, and
 * mail an encrypted body naming the mode and type to an address built from the phone number.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net.Mail;
using System.Net;
using System.Threading;

namespace WcfFrimsLibrary.devicedata
{
    public class FileUploadPro
    {
        /// <summary>
        /// Firoll - ZIP file
        /// </summary>
        public const string LOG_ZIP = "LOG_ZIP";

        /// <summary>
        /// Order Data - Driver pad Text file 
        /// </summary>
        public const string ORD_DTL = "ORD_DTL";

        /// <summary>
        /// Order Image - Driver pad image file
        /// </summary>
        public const string ORD_IMG = "ORD_IMG";

        /// <summary>
        /// Doc capture Data - Driver pad Text file 
        /// </summary>
        public const string DOC_PAR = "DOC_PAR";

        /// <summary>
        /// Doc capture Image - Driver pad image file
        /// </summary>
        public const string DOC_IMG = "DOC_IMG";

        /// <summary>
        /// Firoll - SMI extra record
        /// </summary>
        public const string EXT_RSL = "EXT_RSL";

        /// <summary>
        /// Firoll - SMI result list file
        /// </summary>
        public const string SMI_RSL = "SMI_RSL";

        /// <summary>
        /// Not matched in GetSubPathName, so this type lands in the unknow folder like any other
        /// unlisted value.
        /// </summary>
        public const string ALL_ALL = "ALL_ALL";

        #region Constant
        /// <summary>
        /// Mode tags that GetMailBody places first in the notice body, telling list notices from
        /// data notices.
        /// </summary>
        private const string FILE_LIST = "FILE_LIST";
        private const string FILE_DATA = "FILE_DATA";

        /// <summary>
        /// Host and account that SendEmail uses, connecting on port 587 with SSL.
        /// </summary>
        private string Url = "smtp.office365.com";
        private string FromEmail = "services@fleet.example";
        /// <summary>
        /// Read from app settings when the instance is created; used as the SMTP credential in
        /// SendEmail.
        /// </summary>
        private string Pswd = ConfigurationManager.AppSettings["FileMailPassword"];
        private string Body = "Test";
        
        /// <summary>
        /// Roots used when an E: drive exists; otherwise the same folders under C: are used, see
        /// GetFileListPath and GetFileDataPath.
        /// </summary>
        private const string FILE_LIST_PATH = @"E:\brimswebservice\server\uploadfilelist";
        private const string FILE_DATA_PATH = @"E:\brimswebservice\server\uploadfiles";
        #endregion

        public Result UploadFileList(string cellno, string type, string data)
        {
            Result res;
            Process p = new Process();
            BasicUserInfo userObj;
            // A non-null result means the phone failed the user check and is returned as is;
            // otherwise userObj holds the asset whose ID names the folder and the file.
            res = p.CheckUser(cellno, out userObj);
            if (res != null)
            {
                return res;
            }
            // A fresh Result with no Title set is the success reply.
            res = new Result();

            try
            {
                string fileName = GetListFileName(userObj, type);
                // The list file name has no time part, so a second upload of the same type on the
                // same day replaces the earlier text.
                File.WriteAllText(fileName, data);
            }
            catch (Exception e)
            {
                res.Title = "Error";
                res.Detail.Add(e.Message);
            }
            return res;
        }

        public Result UploadFileData(string cellno, string type, string fname, string data)
        {
            Result res;           
            Process p = new Process();
            BasicUserInfo userObj;
            res = p.CheckUser(cellno, out userObj);
            if (res != null)
            {
                return res;
            }
            res = new Result();

            try
            {
                string fileName = GetDataFileName(userObj, type, fname);
                // Invalid base64 throws FormatException, which the catch below reports with its
                // message in Detail.
                byte[] filearray = Convert.FromBase64String(data);
                // Image types are decoded and saved again as JPEG whatever format was sent; every
                // other type is written byte for byte.
                if (type == ORD_IMG || type == DOC_IMG)
                {
                    using (var imageFile = new System.IO.MemoryStream(filearray))
                    {
                        using (System.Drawing.Image img = System.Drawing.Image.FromStream(imageFile))
                            img.Save(fileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                    };
                }
                else
                {
                    File.WriteAllBytes(fileName, filearray);
                }
            }
            catch (Exception e)
            {
                res.Title = "Error";
                res.Detail.Add(e.Message);
            }
            return res;
        }

        /// <summary>
        /// For asset A and type ORD_DTL the result is
        /// root\orderdata\year\month\day\A\A_ORD_DTL.txt, with month and day not zero-padded, so
        /// month 3 gives folder 3, not 03.
        /// </summary>
        private string GetListFileName(BasicUserInfo userObj, string type)
        {
            string name = userObj.Asset_ID + "_" + type + ".txt";
            string full = "";

            // An unknown type still gets a folder, unknow, instead of failing.
            string path = GetFileListPath(type);
            CheckPath(path);

			string strTime = DateTime.Now.ToFileTimeUtc().ToString();
			int year = DateTime.Now.Year;
			int mon = DateTime.Now.Month;
			int day = DateTime.Now.Day;
			string fPath = path + "\\" + year.ToString();
			// CheckPath ignores creation failures, so a level that could not be made only surfaces
			// when the write in the caller throws.
			CheckPath(fPath);
			fPath += "\\" + mon.ToString();
			CheckPath(fPath);
			fPath += "\\" + day;
			CheckPath(fPath);
            fPath += "\\"  + userObj.Asset_ID;
            CheckPath(fPath);
			full = CombineInFolder(fPath, name);
            return full;
        }

        /// <summary>
        /// Combines and resolves the path, then requires the result to sit directly in folder,
        /// compared without regard to case. A name such as ..\x.txt, sub\x.txt or a rooted path
        /// resolves elsewhere and throws ArgumentException, which the upload methods report as an
        /// error.
        /// </summary>
        private static string CombineInFolder(string folder, string name)
        {
            string full = Path.GetFullPath(Path.Combine(folder, name));
            // TrimEnd drops a trailing backslash so the text matches what GetDirectoryName returns
            // for the full path.
            string dir = Path.GetFullPath(folder).TrimEnd('\\');
            if (!string.Equals(Path.GetDirectoryName(full), dir, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid file name: " + name);
            }
            return full;
        }

        /// <summary>
        /// Uses the same dated folder layout as list files, but under the data root, and keeps the
        /// sender's file name.
        /// </summary>
        private string GetDataFileName(BasicUserInfo userObj, string type, string fname)
        {
            string full = "";
            string path = GetFileDataPath(type);
            CheckPath(path);

			string strTime = DateTime.Now.ToFileTimeUtc().ToString();
			int year = DateTime.Now.Year;
			int mon = DateTime.Now.Month;
			int day = DateTime.Now.Day;
			string fPath = path + "\\" + year.ToString();
			CheckPath(fPath);
			fPath += "\\" + mon.ToString();
			CheckPath(fPath);
			fPath += "\\" + day;
			CheckPath(fPath);
            fPath += "\\"  + userObj.Asset_ID;
            CheckPath(fPath);
			full = CombineInFolder(fPath, fname);
            
            //change file name and prevent overwrite until the file doesn't exist- start
            string[] arr = fname.Split('.');
            int i = 1;
            while (File.Exists(full)) {
                i++;
                string cLevelName = string.Format("{0}({1}){2}", arr[0], i, Path.GetExtension(full));
                full = CombineInFolder(fPath, cLevelName);
            }
            //change file name and prevent overwrite until the file doesn't exist- end
            
            return full;
        }

        /// <summary>
        /// Creates mPath when it is missing and ignores any failure, so callers never get an
        /// exception from here.
        /// </summary>
        private void CheckPath(string mPath)
        {
            if (!Directory.Exists(mPath))
            {
                try
                {
                    Directory.CreateDirectory(mPath);
                }
                catch { }
            }
        }

        private string GetFileListPath(string type)
        {
            string path = "";
            string subPath = GetSubPathName(type);
            // Uses the E: root when that drive exists, otherwise the same layout on C:.
            if (Directory.Exists(@"E:"))
                path = Path.Combine(FILE_LIST_PATH, subPath);
            else
                path = Path.Combine(@"C:\brimswebservice\server\uploadfilelist", subPath);
            return path;
        }

        private string GetFileDataPath(string type)
        {
            string path = "";
            string subPath = GetSubPathName(type);
            if (Directory.Exists(@"E:"))
                path = Path.Combine(FILE_DATA_PATH, subPath);
            else
                path = Path.Combine(@"C:\brimswebservice\server\uploadfiles", subPath);
            return path;
        }

        /// <summary>
        /// Maps a known type code to its folder name; null and any other value, ALL_ALL included,
        /// fall back to unknow.
        /// </summary>
        private string GetSubPathName(string type)
        {
           string path = "unknow";
           
           if (type == ORD_DTL)
           {
               path = "orderdata";
           }
           else if (type == ORD_IMG)
           {
               path = "orderimage";
           }
           else if (type == DOC_PAR)
           {
               path = "docdata";
           }
           else if (type == DOC_IMG)
           {
               path = "docimage";
           }
           else if (type == EXT_RSL)
           {
               path = "extraservice";
           }
           else if (type == SMI_RSL)
           {
               path = "submitdata";
           }
           else if (type == LOG_ZIP)
           {
               path = "logzip";
           }

            return path;
        }

        /// <summary>
        /// Sends an HTML mail to every address in toList with a fixed blind copy, using the
        /// configured account over SSL. It returns true on success; on any failure it returns false
        /// with the message in mErr. The message is disposed in finally once created.
        /// </summary>
        private bool SendEmail(List<string> toList, string from, string strSubject, string strBody, out string mErr)
        {
            bool res = false;
            mErr = null;
            MailMessage mail = null;
            try
			{
				mail = new MailMessage();
                mail.From = new MailAddress(from);
                
                foreach(string toPhone in toList)
                {
                    mail.To.Add(new MailAddress(toPhone));
                }
                
                mail.Bcc.Add(new MailAddress("admin@fleet.example"));
                mail.Subject = strSubject;
                mail.Body = strBody;
                mail.IsBodyHtml = true;

                using (var smtp = new SmtpClient())
                {
                    smtp.UseDefaultCredentials = false;
                    smtp.Credentials = new NetworkCredential(FromEmail, Pswd);
                    smtp.Port = 587;
                    smtp.Host = Url;
                    smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                    smtp.EnableSsl = true;

                    smtp.Send(mail);
                }
                Thread.Sleep(200);
				res = true;
            }
			catch(Exception e1) 
			{
				mErr = "Error - Send Email from office365 to cell phone : " + e1.Message;
			}
            finally
            {
                if (mail != null)
                {
                    mail.Dispose();
                }
            }
           return res;
        }

        /// <summary>
        /// Plain-text sender used by the notice methods: fixed sender address and SMTP host with
        /// the client's default settings, plus the same blind copy and error reporting as
        /// SendEmail.
        /// </summary>
        private bool SendEmail2(List<string> toList, string from, string strSubject, string strBody, out string mErr)
        {
            bool res = false;
            mErr = null;
            MailMessage mail = null;
            try
            {
                mail = new MailMessage();
                mail.From = new MailAddress("services@fleet.example");

                foreach (string toPhone in toList)
                {
                    mail.To.Add(new MailAddress(toPhone));
                }

                mail.Bcc.Add(new MailAddress("admin@fleet.example"));
                mail.Subject = strSubject;
                mail.Body = strBody;

                using (var smtp = new SmtpClient("smtp.office.example"))
                    smtp.Send(mail);
                Thread.Sleep(200);
                res = true;
            }
            catch (Exception e1)
            {
                mErr = "Error - Send Email from office365 to cell phone : " + e1.Message;
            }
            finally
            {
                if (mail != null)
                {
                    mail.Dispose();
                }
            }
            return res;
        }    



        /// <summary>
        /// Handles a list-file notice by decoding code, checking the decoded phone and mailing an
        /// encrypted FILE_LIST body to that phone. Decode errors and failed user checks return
        /// before any mail is sent; a mail failure comes back as an error Result.
        /// </summary>
        public Result GetFileListNotcie(string code, string len)
        {
            Result res;
            string err = "OK";
            string aphone;
            string type;
            err = Decode(code, len, out aphone, out type);
            if (err != "OK")
            {
                res = new Result();
                res.Title = "Error";
                res.Detail.Add(err);
                return res;
            }

            Process p = new Process();
            BasicUserInfo userObj;
            res = p.CheckUser(aphone, out userObj);
            if (res != null) return res;

            // Decode splits its text into exactly three fields, so aphone holds no comma and the
            // list gets a single address.
            List<string> toList = GetToList(aphone);
            string body = GetMailBody(FILE_LIST, type);
            // The bool result is not read; err, set to null on success, decides the reply.
            SendEmail2(toList, FromEmail, "Notice", body, out err);

            res = new Result();
            if (err != null)
            {
                res.Title = "Error";
                res.Detail.Add(err);
                return res;
            }
            return res;
        }

        /// <summary>
        /// Same flow as GetFileListNotcie, but the body is tagged FILE_DATA.
        /// </summary>
        public Result GetFileDataNotcie(string code, string len)
        {
            Result res;
            string err = "OK";
            string aphone;
            string type;
            err = Decode(code, len, out aphone, out type);
            if (err != "OK")
            {
                res = new Result();
                res.Title = "Error";
                res.Detail.Add(err);
                return res;
            }

            Process p = new Process();
            BasicUserInfo userObj;
            res = p.CheckUser(aphone, out userObj);
            if (res != null) return res;

            List<string> toList = GetToList(aphone);
            string body = GetMailBody(FILE_DATA, type);
            SendEmail2(toList, FromEmail, "Notice", body, out err);

            res = new Result();
            if (err != null)
            {
                res.Title = "Error";
                res.Detail.Add(err);
                return res;
            }
            return res;
        }

        /// <summary>
        /// Decrypts code and expects exactly three comma-separated fields: phone, type, and a value
        /// that Utilities.CheckSum must accept together with len. It returns OK and fills aphone
        /// and type only when every check passes; otherwise aphone stays "0" and type stays empty.
        /// A len that is not an integer makes Int32.Parse throw out of this method.
        /// </summary>
        private string Decode(string code, string len, out string aphone, out string type)
        {
           string err = "OK";
           aphone = "0";
           type = "";
           Encryption.Keys.Key mKey = new Encryption.Keys.Key();
           string str = mKey.Decryption(512, code);
           if (str.IndexOf(",") == -1)
           {
              err = "Error: wrong code";
              return err;
           }
           string[] strArray = str.Split(',');
           if (strArray.Length != 3)
           {
              err = "Error: wrong code";
              return err;
           }

           int i = Int32.Parse(len);
           if (!Utilities.CheckSum(strArray[2], i))
           {
              err = "Error: wrong code";
              return err;
           }

           aphone = strArray[0];
           type = strArray[1];
           return err;
        }

        /// <summary>
        /// For each comma-separated number, keeps only its last ten characters (e.g. 12345678901
        /// becomes 2345678901), then appends a fixed mail domain to form the address.
        /// </summary>
        private List<string> GetToList(string phones)
        {
            List<string> toList = new List<string>();
            string[] phoneList = phones.Split(new char[] { ',' });
            foreach (string phone in phoneList)
            {
                string strphone = phone;
                if (phone.Length > 10)
                {
                    strphone = phone.Substring(phone.Length - 10);
                }
                strphone += "@txt.bell.ca";
                toList.Add(strphone);
            }
            return toList;
        }

        /// <summary>
        /// The plain body is mode,type, then five random digits followed by their sum, e.g.
        /// FILE_LIST,ORD_DTL,3141514 for digits 3,1,4,1,5 with sum 14. It is encrypted before it is
        /// returned.
        /// </summary>
        private string GetMailBody(string mode, string type)
        {
            RandomNumber rNum = new RandomNumber();
            string rNumStr = rNum.GetLessTenNumsWithSum(5);
            string body = mode + "," + type + "," + rNumStr;

            Encryption.Keys.Key mKey = new Encryption.Keys.Key();
            string code = mKey.Encryption(256, body);
            return code;
        }
        
    }
}
