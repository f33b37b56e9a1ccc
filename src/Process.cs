/*
 * Entry layer for the service calls: each public method checks its inputs, usually confirms the
 * caller's cell number through CheckUser, and then hands the work to DataPro, DataProMs, ScanCode,
 * the order, inspection and shortmsg helpers, or the decryption classes. Every method except
 * GetBarCode(string) answers with a Result whose Title is "OK" or "Error" and whose Detail holds
 * either the output or the messages. The two check methods follow a different rule and return null
 * on success, which their callers test before doing any work. The class keeps no state, so each
 * call creates its own helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using Encryption;
using Encryption.Keys;
using System.Drawing;
using System.Drawing.Imaging;
using WcfFrimsLibrary.cryption;
using System.Web.Script.Serialization;

namespace WcfFrimsLibrary
{
    /// <summary>
    /// 處理流程
    /// </summary>
    public class Process
    {
        /// <summary>
        /// CheckUserAndProExist
        /// </summary>
        /// <param name="cellno"></param>
        /// <param name="prono"></param>
        /// <returns></returns>
        public Result CheckUserAndProExist(string cellno, string prono, out BasicUserInfo userObj)
        {
            int ProExist = 0;

            DataProMs mDtMs = new DataProMs();
            userObj = null;

            // The data layer reports database errors as a list, the user through userObj and
            // ProExist, where any value above zero is reported as an already submitted Pro#; the
            // checks below run in that order, so a database error hides a missing user and a
            // missing user hides a duplicate Pro#.
            List<string> errorList = mDtMs.CheckUserAndProExist(cellno, prono, out userObj, out ProExist);
            if (errorList.Count > 0)
            {
                Result result = new Result();

                //錯誤：
                result.Title = "Error";
                foreach (string mError in errorList)
                    result.Detail.Add(mError);

                return result;
            }

            if (userObj == null)
            {
                Result result = new Result();
                //錯誤：
                result.Title = "Error";
                //無此權限：無法存分支公司任意派送點上傳設備與平板代號資料
                result.Detail.Add("Permission Denied.");

                return result;
            }

            if (ProExist > 0)
            {
                Result result = new Result();

                //錯誤：
                result.Title = "Error";
                //Pro# 已存在。
                result.Detail.Add("Pro# is submitted.");

                return result;
            }

            // Null, not an OK Result, means every check passed; callers return any non-null Result
            // as is.
            return null;
        }

        /// <summary>
        /// CheckUser
        /// </summary>
        /// <param name="cellno"></param>
        /// <returns></returns>
        public Result CheckUser(string cellno, out BasicUserInfo userObj)
        {
            string mError = null;

            DataProMs mDtMs = new DataProMs();
            userObj = null;

            // GetUserInfo reports a failure as a message and an unknown cell number as a null
            // userObj; both become an Error Result, and null is returned only when a user was
            // found.
            mError = mDtMs.GetUserInfo(cellno, out userObj);
            if (mError != null)
            {
                Result result = new Result();

                //錯誤：
                result.Title = "Error";
                result.Detail.Add(mError);

                return result;
            }

            if (userObj == null)
            {
                Result result = new Result();

                //錯誤：
                result.Title = "Error";
                //無此權限：無法存分支公司任意派送點上傳設備與平板代號資料
                result.Detail.Add("Permission Denied.");

                return result;
            }

            return null;
        }

        /// <summary>
        /// 設備代號
        /// </summary>
        /// <param name="Pin"></param>
        /// <returns></returns>
        public Result GetDeviceInfo(string Pin)
        {
            // Like GetOrdExtrSvcItem and GetDailyLogType below, this runs no input or user check
            // of its own and returns the helper's Result unchanged.
            order.DeviceInfoPro devinfoPro = new order.DeviceInfoPro();
            Result mResult = devinfoPro.GetDeviceInfo(Pin);
            return mResult;
        }

        public Result GetOrdExtrSvcItem(string Pin)
        {
            order.OrdExtrSvcItemProcess svcItemProcess = new order.OrdExtrSvcItemProcess();
            Result mResult = svcItemProcess.GetOrdExtraSvcItem(Pin);
            return mResult;
        }

        public Result GetDailyLogType(string Pin)
        {
            order.DailyLogTypeProcess dailyLogProcess = new order.DailyLogTypeProcess();
            Result mResult = dailyLogProcess.GetDailyLogType(Pin);
            return mResult;
        }

        /// <summary>
        /// UploadDailyLog
        /// </summary>
        /// <param name="cellno"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public Result UploadDailyLog(string cellno, string data)
        {
            Result result = new Result();

            if (string.IsNullOrEmpty(data))
            {
                result.Title = "Error";
                result.Detail.Add("Input Data is null or empty.");

                return result;
            }

            BasicUserInfo userObj;
            // CheckUser returns null on success, so past this test result stays null until
            // GetResult rebuilds it.
            result = CheckUser(cellno, out userObj);
            if (result != null)
            {
                return result;
            }

            string mError = null;
            string outData = "OK";

            try
            {
                //資料處理(格式調整)
                DataPro prodt = new DataPro();
                List<DailyLogObject> infoList = prodt.GetDailyLogData(data);

                DataProMs prods = new DataProMs();
                // When several entries are refused, each new message replaces the previous one, so
                // the reply carries only the last refusal's text.
                foreach (DailyLogObject info in infoList)
                {
                    // A refused entry's error stands; the entries after it are still inserted.
                    mError = prods.InsertDailyLogPro(info) ?? mError;
                }
            }
            catch (Exception ex)
            {
                // An exception from parsing or from an insert ends the loop and replaces any
                // earlier refusal message.
                mError = "Upload Daily Log Error: " + ex.Message;
            }

            // With mError still null the reply is OK with the single detail "OK".
            result = GetResult(mError, outData);

            return result;
        }

        /// <summary>
        /// 掃描記錄簿上傳
        /// </summary>
        /// <param name="cellno"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public Result UploadOrdData(string cellno, string data)
        {
            Result result = new Result();

            if (string.IsNullOrEmpty(data))
            {
                result.Title = "Error";
                result.Detail.Add("Input Data is null or empty.");

                return result;
            }

            BasicUserInfo userObj;
            result = CheckUser(cellno, out userObj);
            if (result != null)
            {
                return result;
            }

            string mError = null;
            string outData = "OK";

            try
            {
                DataPro mDtPro = new DataPro();
                // The whole upload is one record: GetOrdDataObj turns the data into a single
                // OrdDataObject that is saved in one call.
                OrdDataObject mOrd = mDtPro.GetOrdDataObj(data);

                DataProMs prods = new DataProMs();
                mError = prods.SaveOrderPickupScanPro(mOrd);
            }
            catch (Exception ex)
            {
                // A thrown exception, such as one from parsing the data, is reported with this
                // prefix; a refusal returned by the save is reported as is.
                mError = "OrderPickupScan Error: " + ex.Message;
            }

            result = GetResult(mError, outData);

            return result;
        }

        /// <summary>
        /// 條形碼
        /// </summary>
        /// <param name="code"></param>
        /// <param name="type"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public Result GetBarcode(string code, string type, string data)
        {
            Result result = new Result();

            if (string.IsNullOrEmpty(code) || string.IsNullOrEmpty(type) || string.IsNullOrEmpty(data))
            {
                result.Title = "Error";
                result.Detail.Add("Input Data is null or empty.");

                return result;
            }

            BasicUserInfo userObj;
            // The code argument serves as the cell number for the user check, while type and data
            // go on to ScanCode.
            result = CheckUser(code, out userObj);
            if (result != null)
            {
                return result;
            }

            
            ScanCode mScanCode = new ScanCode();
            // ScanCode decodes data from Base64, reads one barcode from the image and returns OK
            // with its text, or Error with a fixed message when decoding or reading fails.
            result = mScanCode.GetBarCode(type, data);

            return result;
        }

        /// <summary>
        /// 條碼相片
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public Result GetCode(Stream stream)
        {
            ScanCode mScanCode = new ScanCode();
            // No user check runs here; GetBarCodeQ returns each accepted code's first eight
            // characters, or one empty entry when none is accepted.
            Result result = mScanCode.GetBarCodeQ(stream);

            return result;
        }

        /// <summary>
        /// Turns a single message into a reply: null or empty means OK with outData as the only
        /// detail, anything else means Error with that message.
        /// </summary>
        public Result GetResult(string mErr, string outData)
        {
            Result result = new Result();

            if (string.IsNullOrEmpty(mErr))
            {
                result.Title = "OK";
                result.Detail.Add(outData);
            }
            else
            {
                result.Title = "Error";
                result.Detail.Add(mErr);
            }

            return result;
        }

        /// <summary>
        /// List form of the same rule: an empty list gives OK with detail "OK", otherwise Error
        /// with one detail per message in list order.
        /// </summary>
        public Result GetResult(List<string> list)
        {
            Result result = new Result();

            if (list.Count == 0)
            {
                result.Title = "OK";
                result.Detail.Add("OK");
            }
            else
            {
                result.Title = "Error";
                foreach (string mError in list)
                    result.Detail.Add(mError);
            }

            return result;
        }

        /// <summary>
        /// UploadImage
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public Result UploadImage(string data)
        {
            Result result = new Result();

            if (string.IsNullOrEmpty(data))
            {
                result.Title = "Error";
                result.Detail.Add("Input Data is null or empty.");

                return result;
            }

            ScanCode mScanCode = new ScanCode();
            // Only emptiness is checked here, with no user check; ScanCode reports a decoding or
            // writing failure as "image data error.".
            result = mScanCode.UploadImage(data);

            return result;
        }

        /// <summary>
        /// SendFile
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public Result SendFile(Stream stream)
        {
            ScanCode scode = new ScanCode();
            // ScanCode reads the stream as an image and saves it as PNG; on success the only
            // detail is the saved file's path.
            Result result = scode.SendFile(stream);

            return result;
        }

        /// <summary>
        /// FrimsApps
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public Result FrimsApps(string app, string para, string data)
        {
            Result result = new Result();

            if (string.IsNullOrEmpty(app) || string.IsNullOrEmpty(para) || string.IsNullOrEmpty(data))
            {
                result.Title = "Error";
                result.Detail.Add("Input Data is null or empty.");

                return result;
            }

            //解key
            Key key = new Key();
            // Each argument is decrypted on its own, with 256 passed for app and data and 128 for
            // para; the decrypted para is turned into an integer that CheckSum tests against the
            // decrypted cell number.
            string cellno = key.Decryption(256, app);
            string seccode = key.Decryption(128, para);
            string pin = key.Decryption(256, data);

            //CheckSum
            bool checksum = Utilities.CheckSum(cellno, Utilities.getInteger(seccode));
            // A failed checksum skips the database entirely and answers "Input Data is wrong
            // format.".
            if (checksum)
            {
                //取得推送清單
                string mError = null;
                DataProMs prods = new DataProMs();
                DataTable mDt;
                // This overload of GetUserInfo returns the rows for the cell number as a table,
                // unlike the BasicUserInfo form used by CheckUser.
                mError = prods.GetUserInfo(cellno, out mDt);
                if (mError != null)
                {
                    result.Title = "Error";
                    result.Detail.Add(mError);
                    return result;
                }
                // An empty or missing table is reported as "Permission Denied.", the same text
                // CheckUser uses for an unknown user.
                if (mDt == null || mDt.Rows.Count == 0)
                {
                    result.Title = "Error";
                    result.Detail.Add("Permission Denied.");
                    return result;
                }

                //將所有資料填入(註冊在Frims的帳號)。
                foreach (DataRow mDr in mDt.Rows)
                {
                    try
                    {
                        // A missing column or a failed update throws into the catch below for that
                        // row only.
                        string mAssetId = mDr["Asset_ID"].ToString();
                        string mAppName = mDr["Asset_AppName"].ToString().TrimEnd();

                        // Only rows whose trimmed Asset_AppName equals "FRIMS" get the new pin;
                        // AndroidApps updates the other rows.
                        if (mAppName == "FRIMS")
                        {
                            prods.UpdateFrimsAppsPin(mAssetId, pin);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing row adds its message and flips Title to Error, but the loop
                        // goes on, so later rows are still updated.
                        result.Title = "Error";
                        result.Detail.Add("Frims Apps Error: " + ex.Message);
                    }
                }

                // Title is still OK only when no row failed, and only then is the "OK" detail
                // added; a table with no FRIMS rows also ends here as OK.
                if (result.Title == "OK")
                    result.Detail.Add("OK");
            }
            else
            {
                result.Title = "Error";
                result.Detail.Add("Input Data is wrong format.");
            }

            return result;
        }

        public Result AndroidApps(string app, string para, string data)
        {
            // Same steps as FrimsApps with the row filter reversed: every row whose trimmed
            // Asset_AppName is not "FRIMS" gets the pin, and row errors carry the "None Frims Apps
            // Error: " prefix.
            Result result = new Result();

            if (string.IsNullOrEmpty(app) || string.IsNullOrEmpty(para) || string.IsNullOrEmpty(data))
            {
                result.Title = "Error";
                result.Detail.Add("Input Data is null or empty.");

                return result;
            }

            //解key
            Key key = new Key();
            string cellno = key.Decryption(256, app);
            string seccode = key.Decryption(128, para);
            string pin = key.Decryption(256, data);

            //CheckSum
            bool checksum = Utilities.CheckSum(cellno, Utilities.getInteger(seccode));
            if (checksum)
            {
                //取得推送清單
                string mError = null;
                DataProMs prods = new DataProMs();
                DataTable mDt;
                mError = prods.GetUserInfo(cellno, out mDt);
                if (mError != null)
                {
                    result.Title = "Error";
                    result.Detail.Add(mError);
                    return result;
                }
                if (mDt == null || mDt.Rows.Count == 0)
                {
                    result.Title = "Error";
                    result.Detail.Add("Permission Denied.");
                    return result;
                }

                //將所有資料填入(不是Frims的帳號)。
                foreach (DataRow mDr in mDt.Rows)
                {
                    try
                    {
                        string mAssetId = mDr["Asset_ID"].ToString();
                        string mAppName = mDr["Asset_AppName"].ToString().TrimEnd();

                        if (mAppName != "FRIMS")
                        {
                            prods.UpdateFrimsAppsPin(mAssetId, pin);
                        }
                    }
                    catch (Exception ex)
                    {
                        result.Title = "Error";
                        result.Detail.Add("None Frims Apps Error: " + ex.Message);
                    }
                }


                if (result.Title == "OK")
                    result.Detail.Add("OK");
            }
            else
            {
                result.Title = "Error";
                result.Detail.Add("Input Data is wrong format.");
            }

            return result;
        }

        /// <summary>
        /// 條碼產生器
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public Stream GetBarCode(string code) {
            ScanCode sc = new ScanCode();
            // ScanCode draws the code as a Code 39 image, which is then written into the stream as
            // TIFF.
            Image img = sc.GetBarCode(code);
            MemoryStream ms = new MemoryStream();
            // The caller owns the returned stream.
            img.Save(ms, ImageFormat.Tiff);
            img.Dispose();
            // Save leaves the position at the end of the data; rewinding lets the reader start at
            // the first byte.
            ms.Position = 0;
            return ms;
        }

        /// <summary>
        /// 測試解密
        /// </summary>
        /// <param name="pswd"></param>
        /// <returns></returns>
        public Result User(string phone, string user, string pswd)
        {
            Result result = new Result();

            if (string.IsNullOrEmpty(phone) || string.IsNullOrEmpty(user) || string.IsNullOrEmpty(pswd))
            {
                result.Title = "Error";
                result.Detail.Add("Input Data is null or empty.");

                return result;
            }

            // The three arguments are decrypted separately, and the plain values, not the inputs,
            // are passed to the lookup.
            JsEncryptHelper js = new JsEncryptHelper("", "");
            string userPhone = js.Decrypt(phone);
            string userId = js.Decrypt(user);
            string password = js.Decrypt(pswd);


            string mError = null;
            DataProMs prods = new DataProMs();
            DataTable mDt;
            // The lookup takes the phone, user id and password together; an error message or an
            // empty table ends the call as Error.
            mError = prods.GetUserInfo(userPhone, userId, password, out mDt);
            if (mError != null)
            {
                result.Title = "Error";
                result.Detail.Add(mError);
                return result;
            }
            if (mDt == null || mDt.Rows.Count == 0)
            {
                result.Title = "Error";
                result.Detail.Add("Permission Denied.");
                return result;
            }

            // Every failing path has returned by now, so Title is always OK here and the reply's
            // one detail is Cust_ID from the first matching row.
            if (result.Title == "OK")
            {
                string mCustId = mDt.Rows[0]["Cust_ID"].ToString();
                result.Detail.Add(mCustId);
            }

            return result;
        }

        /// <summary>
        /// 測試解密
        /// </summary>
        /// <param name="pswd"></param>
        /// <returns></returns>
        public Result GetImageByte(string user, string pswd)
        {
            Result result = new Result();

            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(pswd))
            {
                result.Title = "Error";
                result.Detail.Add("Input Data is null or empty.");

                return result;
            }

            string path = @"C:\work\2019\docs\images\playingcard\PNG\honor_diamond.png";
            FileStream objfilestream = new FileStream(path, FileMode.Open, FileAccess.Read);
            byte[] bytearrayimage = new byte[(int)objfilestream.Length];
            objfilestream.Read(bytearrayimage, 0, bytearrayimage.Length);
            objfilestream.Close();
            // The file's bytes are returned as a single Base64 detail; user and pswd are only
            // checked for emptiness.
            string mImageBase64 = System.Convert.ToBase64String(bytearrayimage);
            if (result.Title == "OK")
                result.Detail.Add(mImageBase64);

            return result;
        }

        /// <summary>
        /// 上傳訂單額外運送項目的數據
        /// </summary>
        /// <param name="cellno">人員手機號碼</param>
        /// <param name="data">上傳JSON資料</param>
        /// <param name="para">1:运费 2 包裝加收 3 設備使用</param>
        /// <returns></returns>
        public Result UploadOrdExtrSvcData(string cellno, string data, string para)
        {
            Result result = new Result();

            // Checks run in the order data, para, then user, and the first failure is the whole
            // reply.
            if (string.IsNullOrEmpty(data))
            {
                result.Title = "Error";
                result.Detail.Add("The Data is null or empty.");

                return result;
            }

            if (string.IsNullOrEmpty(para))
            {
                result.Title = "Error";
                result.Detail.Add("The Para is null or empty.");

                return result;
            }

            BasicUserInfo userObj;
            result = CheckUser(cellno, out userObj);
            if (result != null) 
            {
                return result;
            }

            string mError = null;
            string outData = "OK";

            order.OrdExtrSvcDProcess onlyProcess = new order.OrdExtrSvcDProcess(userObj);

            List<string> errorList = onlyProcess.Upload(data, para);
            // No errors from Upload gives OK with detail "OK" through GetResult, since mError is
            // still null; otherwise the reply lists each error in turn.
            if (errorList.Count == 0)
                result = GetResult(mError, outData);
            else
            {
                //存到FRIMS資料庫的 order processing 的 運送中加價的對應欄位
                onlyProcess.SaveExtrSvcData(data, para);
                result = GetResult(errorList);
            }
                

            return result;
        }

        /// <summary>
        /// 取得額外運送項目的清單。
        /// </summary>
        /// <param name="CellNo">人員手機號碼</param>
        /// <returns></returns>
        public Result GetMockupExtrSvcItem(string CellNo) 
        {
            order.OrdExtrSvcItemProcess svcItemProcess = new order.OrdExtrSvcItemProcess();
            // Delegates with no check of its own and returns the helper's Result unchanged.
            Result mResult = svcItemProcess.GetMockupExtrSvcItem(CellNo);
            return mResult;
        }

        /// <summary>
        /// 取得稽核項目。
        /// </summary>
        /// <param name="cellno"></param>
        /// <returns></returns>
        public Result GetInspectionItem(string cellno)
        {
            // UploadInspectionData and UploadInspHx below likewise pass their arguments straight
            // to InspectionPro and return its Result.
            inspection.InspectionPro insProcess = new inspection.InspectionPro();
            Result mResult = insProcess.GetInspectionItem(cellno);
            return mResult;
        }

        /// <summary>
        /// 上傳當日稽核狀況數據。
        /// </summary>
        /// <param name="cellno"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public Result UploadInspectionData(string cellno, string data)
        {
            inspection.InspectionPro mIns = new inspection.InspectionPro();
            Result mResult = mIns.UploadInspectionData(cellno,data);
            return mResult;
        }

        /// <summary>
        /// 上傳歷史稽核狀況數據。
        /// </summary>
        /// <param name="cellno"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public Result UploadInspHx(string cellno, string data)
        {
            inspection.InspectionPro mIns = new inspection.InspectionPro();
            Result mResult = mIns.UploadInspHx(cellno, data);
            return mResult;
        }

        /// <summary>
        /// 即時短信新增短信記錄，pickup / delivery 方法集合統一進入此入口
        /// </summary>
        public Result AddSmsRecord(string code, string tid, string info, string len)
        {
            // The length arrives as text and is converted with Utilities.getInteger before
            // reaching the shortmsg helper; SendSmsRecord and GetSmsRecord do the same.
            int smsLen = Utilities.getInteger(len);
            shortmsg.SmsCode smsCode = new shortmsg.SmsCode();
            Result result = smsCode.InsertRecord(code, tid, info, smsLen);
            return result;
        }

        /// <summary>
        /// Frims終端接收到該伺服器指令之後，發送短信
        /// </summary>
        /// <param name="code"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public Result SendSmsRecord(string code, string len)
        {
            int smsLen = Utilities.getInteger(len);
            shortmsg.SmsCode smsCode = new shortmsg.SmsCode();
            Result result = smsCode.SendRecord(code, smsLen);
            return result;
        }

        /// <summary>
        /// 接收通訊錄清單，以提供Frims終端記錄通訊錄感應卡卡號
        /// </summary>
        /// <param name="code"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public Result GetSmsRecord(string code, string len)
        {
            int smsLen = Utilities.getInteger(len);
            shortmsg.SmsInfo smsInfo = new shortmsg.SmsInfo();
            Result result = smsInfo.GetRecord(code, smsLen);
            return result;
        }
    }
}
