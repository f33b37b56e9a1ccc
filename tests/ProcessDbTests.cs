/*
 * Calls the Process service methods with inputs built for a test user and checks each reply's
 * Title and Detail. Where a call writes to the database, the written rows are read back with SQL.
 * A Detail entry that holds JSON is deserialized into the library's objects so single fields can
 * be compared. Most tests also cover a refused input: an unknown pin or phone, malformed JSON, a
 * wrong check sum, or a value longer than its column. Those checks cover both the error text and
 * whether the stored data changed. The shared serializer and PinOf are the only helpers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;
using Encryption.Keys;
using WcfFrimsLibrary.cryption;
using WcfFrimsLibrary.order;
using Xunit;

namespace WcfFrimsLibrary.Tests
{
    /// <summary>
    /// The Process calls that read and write the database.
    /// </summary>
    public class ProcessDbTests
    {
        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer();

        [Fact]
        public void GetDeviceInfo()
        {
            TestUser user = Db.NewUser();
            // GetDeviceInfo looks the user up by pin and returns one JSON object in Detail[0].
            Result result = new Process().GetDeviceInfo(user.Pin);
            Assert.Equal("OK", result.Title);
            DeviceInfoObj info = Json.Deserialize<DeviceInfoObj>(result.Detail[0]);
            Assert.Equal(user.CustId.ToString(), info.cid);
            Assert.Equal("8", info.cprolen);
            Assert.Equal(user.AssetId.ToString(), info.assetid);
            // bbid is expected to be "BB" followed by the asset id.
            Assert.Equal("BB" + user.AssetId, info.bbid);

            result = new Process().GetDeviceInfo("no such pin");
            Assert.Equal("Error", result.Title);
            // An unknown pin gives an Error with this exact message.
            Assert.Equal("Pin is not existing in system.", result.Detail[0]);
        }

        [Fact]
        public void GetOrdExtrSvcItem()
        {
            TestUser user = Db.NewUser();
            Db.Run("INSERT INTO Brims.dbo.OrdExtraServicesItem (OESI_ID, OESI_Name, OESI_Name_Fr, OESI_Type, OESI_AddDay, OESI_Note, Cust_ID, OESI_Item, OESI_Unit) " +
                "VALUES (2, 'Tailgate', 'Hayon', 'F', '0', '', ?, 'TG', 'each')", user.CustId);
            Result result = new Process().GetOrdExtrSvcItem(user.Pin);
            Assert.Equal("OK", result.Title);
            OrdExtrSvcItemObject item = Json.Deserialize<OrdExtrSvcItemObject>(result.Detail[0]);
            Assert.Equal("Tailgate", item.Oesi_Name);
            Assert.Equal("Hayon", item.Oesi_Name_Fr);
            Assert.Equal("each", item.Oesi_Unit);
        }

        [Fact]
        public void GetDailyLogType()
        {
            TestUser user = Db.NewUser();
            Db.Run("INSERT INTO Brims.dbo.DailyLog_Type (DLT_ID, DLT_Name, DLT_Name_Fr, DLT_Status, DLT_Note, Cust_ID) VALUES (3, 'Fuel', 'Carburant', '1', '', ?)", user.CustId);
            Result result = new Process().GetDailyLogType(user.Pin);
            Assert.Equal("OK", result.Title);
            DailyLogTypeObject type = Json.Deserialize<DailyLogTypeObject>(result.Detail[0]);
            Assert.Equal("3", type.Dlt_Id);
            Assert.Equal("Carburant", type.Dlt_Name_Fr);

            // This second user has no DailyLog_Type row inserted, so its pin finds no log types.
            result = new Process().GetDailyLogType(Db.NewUser().Pin);
            Assert.Equal("Error", result.Title);
            Assert.Equal("No Daily Log Type Data for Pin.", result.Detail[0]);
        }

        [Fact]
        public void UploadDailyLog()
        {
            TestUser user = Db.NewUser();
            // LogTime is in milliseconds since the Unix epoch: 1700000000000 ms is 1,700,000,000
            // s.
            string data = "[{\"AssetId\":" + user.AssetId + ",\"DltId\":3,\"LogTime\":1700000000000,\"Note\":\"fuel stop\"}]";
            Result result = new Process().UploadDailyLog(user.Phone, data);
            Assert.Equal("OK", result.Title);
            DataTable dt = Db.Query("SELECT DLT_ID, DL_Time, DL_Note FROM Brims.dbo.DailyLog WHERE Asset_ID=?", user.AssetId);
            Assert.Equal("3", dt.Rows[0]["DLT_ID"].ToString());
            Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20), (DateTime)dt.Rows[0]["DL_Time"]);
            Assert.Equal("fuel stop", dt.Rows[0]["DL_Note"]);

            // A phone that matches no user is refused before any entry is written.
            result = new Process().UploadDailyLog("1999999999", data);
            Assert.Equal("Error", result.Title);
            Assert.Equal("Permission Denied.", result.Detail[0]);

            // An entry that the database refuses makes the reply an error, though a later one is written.
            data = "[{\"AssetId\":" + user.AssetId + ",\"DltId\":4,\"LogTime\":1700000000000,\"Note\":\"" + new string('n', 201) + "\"}," +
                "{\"AssetId\":" + user.AssetId + ",\"DltId\":5,\"LogTime\":1700000000000,\"Note\":\"rest\"}]";
            result = new Process().UploadDailyLog(user.Phone, data);
            Assert.Equal("Error", result.Title);
            // The 201-character note fails, yet the following entry with DltId 5 is still stored.
            // Entries are processed one by one, and one failure does not stop the loop.
            Assert.Equal(1, Db.Query("SELECT DL_Note FROM Brims.dbo.DailyLog WHERE DLT_ID=5 AND Asset_ID=?", user.AssetId).Rows.Count);
        }

        [Fact]
        public void UploadOrdData()
        {
            TestUser user = Db.NewUser();
            long orderId = Db.NewId();
            string data = "{\"AssetId\":" + user.AssetId + ",\"OrderId\":" + orderId + ",\"OrdNo\":7,\"OrdPcs\":3,\"OrdWt\":450,\"Shipper\":\"ACME\"," +
                "\"DesCity\":\"Laval\",\"ScanTime\":1700000000000,\"Note\":\"dock 2\"}";
            // The phone number with its leading 1 finds the same user.
            Result result = new Process().UploadOrdData("1" + user.Phone, data);
            Assert.Equal("OK", result.Title);
            DataTable dt = Db.Query("SELECT OrdPcs, OrdWt, Shipper, DesCity, Note FROM Brims.dbo.OrderPickupScan WHERE OD_ID=?", orderId);
            // The boxed value must be an int to equal 3, so OrdPcs comes back as an int column.
            Assert.Equal(3, dt.Rows[0]["OrdPcs"]);
            Assert.Equal(450, dt.Rows[0]["OrdWt"]);
            Assert.Equal("ACME", dt.Rows[0]["Shipper"]);

            // Invalid JSON gives an error whose text starts with this prefix, followed by the
            // parser's message.
            result = new Process().UploadOrdData(user.Phone, "{not json");
            Assert.Equal("Error", result.Title);
            Assert.StartsWith("OrderPickupScan Error: ", result.Detail[0]);
        }

        [Fact]
        public void FrimsAppsAndAndroidAppsSetThePinOfTheirApps()
        {
            TestUser user = Db.NewUser("FRIMS");
            Key key = new Key();
            // app is the phone encrypted with 256, and para is the phone's GetSum encrypted with
            // 128. The same pair is used for both calls.
            string app = key.Encryption(256, user.Phone);
            string para = key.Encryption(128, Utilities.GetSum(user.Phone).ToString());

            Result result = new Process().AndroidApps(app, para, key.Encryption(256, "4321"));
            Assert.Equal("OK", result.Title);
            // AndroidApps answers OK but leaves the stored pin unchanged, while FrimsApps below
            // writes the new one.
            Assert.Equal(user.Pin, PinOf(user));

            result = new Process().FrimsApps(app, para, key.Encryption(256, "4321"));
            Assert.Equal("OK", result.Title);
            Assert.Equal(new[] { "OK" }, result.Detail);
            Assert.Equal("4321", PinOf(user));

            // A PIN longer than Asset_Pin holds is not written, and the reply says so.
            result = new Process().FrimsApps(app, para, key.Encryption(256, new string('9', 21)));
            Assert.Equal("Error", result.Title);
            Assert.StartsWith("Frims Apps Error: ", result.Detail[0]);
            Assert.Equal("4321", PinOf(user));

            // A device id that is not the digit sum of the phone.
            result = new Process().FrimsApps(app, key.Encryption(128, "1"), key.Encryption(256, "1111"));
            Assert.Equal("Input Data is wrong format.", result.Detail[0]);
            Assert.Equal("4321", PinOf(user));
        }

        [Fact]
        public void UserAnswersTheCustomerOfTheLogin()
        {
            TestUser user = Db.NewUser();
            // The object is discarded. It is constructed only before the public key file is read
            // from the ini path.
            new JsEncryptHelper("", "");
            string publicKey = File.ReadAllText(Path.Combine(Utilities.GetIniPath(), JsEncryptHelper.PUBLIC_KEY_FILE));
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(publicKey);
                // rsa.Encrypt with false uses PKCS#1 v1.5 padding, and the result is sent as
                // Base64. This is the form Process.User is expected to decrypt.
                Func<string, string> encrypt = text => Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(text), false));

                // All three arguments are encrypted. The reply's only Detail entry is the customer
                // id.
                Result result = new Process().User(encrypt(user.Phone), encrypt("user" + user.AssetId), encrypt("pswd" + user.AssetId));
                Assert.Equal("OK", result.Title);
                Assert.Equal(new[] { user.CustId.ToString() }, result.Detail);

                // A wrong password gives Permission Denied rather than an exception.
                result = new Process().User(encrypt(user.Phone), encrypt("user" + user.AssetId), encrypt("wrong"));
                Assert.Equal("Permission Denied.", result.Detail[0]);
            }
        }

        [Fact]
        public void UploadOrdExtrSvcDataSavesEachValueOnce()
        {
            TestUser user = Db.NewUser();
            string orderId = Db.NewId().ToString();
            // Item 1 and item 5 are saved for the order, then item 5 is sent again with a new
            // value.
            Result result = new Process().UploadOrdExtrSvcData(user.Phone, "[{\"id\":\"1\",\"value\":\"1\"},{\"id\":\"5\",\"value\":\"30\"}]", orderId);
            Assert.Equal("OK", result.Title);
            result = new Process().UploadOrdExtrSvcData(user.Phone, "[{\"id\":\"5\",\"value\":\"45\"}]", orderId);
            Assert.Equal("OK", result.Title);

            DataTable dt = Db.Query("SELECT OESI_ID, OESD_Data, Cust_ID FROM Brims.dbo.OrdExtraServicesData WHERE OD_ID=? ORDER BY OESI_ID", orderId);
            // There are still two rows, and item 5 holds "45". A repeat upload replaces the stored
            // value for the same order and item.
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("1", dt.Rows[0]["OESD_Data"]);
            Assert.Equal("45", dt.Rows[1]["OESD_Data"]);
            Assert.Equal(user.CustId, dt.Rows[1]["Cust_ID"]);

            // An object instead of a JSON array is refused with a format error.
            result = new Process().UploadOrdExtrSvcData(user.Phone, "{}", orderId);
            Assert.Equal("Error", result.Title);
            Assert.Contains("Order Extrs Service Data format Error.", result.Detail[0]);
        }

        [Fact]
        public void GetInspectionItem()
        {
            TestUser user = Db.NewUser();
            long itemId = Db.NewId();
            Db.Run("INSERT INTO Brims.dbo.InspectionItem (InspItem_ID, ItemName, IncludeTrailer) VALUES (?, 'Brakes', 'True')", itemId);
            Result result = new Process().GetInspectionItem(user.Phone);
            Assert.Equal("OK", result.Title);
            // The text 'True' stored in IncludeTrailer is returned as the JSON boolean true.
            Assert.Contains("{\"InspItem_ID\":" + itemId + ",\"ItemName\":\"Brakes\",\"IncludeTrailer\":true}", result.Detail);
        }

        [Fact]
        public void UploadInspectionData()
        {
            TestUser user = Db.NewUser();
            string data = "{\"InspPara\":{\"Asset_ID\":\"" + user.AssetId + "\",\"Record_UtcTime\":\"1700000000000\",\"Truck_Plate\":\"AB123\"," +
                "\"Trailer1_Plate\":\"TR9\"},\"InspDataList\":[{\"InspItem_ID\":\"4\",\"Defect_Truck\":\"1\",\"Defect_Trailer1\":\"0\"}]}";
            Result result = new Process().UploadInspectionData(user.Phone, data);
            Assert.Equal("OK", result.Title);
            DataTable dt = Db.Query("SELECT InspItem_ID, Truck_Plate, Trailer1_Plate, Defect_Trailer1, Trailer2_Plate FROM Brims.dbo.InspectionData WHERE Asset_ID=?", user.AssetId);
            // InspItem_ID comes back as a long, although the JSON sent it as the string "4".
            Assert.Equal(4L, dt.Rows[0]["InspItem_ID"]);
            Assert.Equal("TR9", dt.Rows[0]["Trailer1_Plate"]);
            Assert.Equal("0", dt.Rows[0]["Defect_Trailer1"]);
            // Trailer2_Plate is absent from the input, so the column is stored as NULL.
            Assert.Equal(DBNull.Value, dt.Rows[0]["Trailer2_Plate"]);

            // A JSON array where an object with InspPara and InspDataList is expected gives this
            // exact message.
            result = new Process().UploadInspectionData(user.Phone, "[1,2]");
            Assert.Equal("Error", result.Title);
            Assert.Equal("Input Data Fromat Error.", result.Detail[0]);
        }

        [Fact]
        public void UploadInspHx()
        {
            TestUser user = Db.NewUser();
            string data = "{\"InspHxHead\":{\"Asset_ID\":\"" + user.AssetId + "\",\"InspHx_Type\":\"PRE\",\"InspHx_UtcTime\":\"1700000000000\",\"Trailer_No\":\"T1\"}," +
                "\"InspHxDataList\":[{\"InspItem_ID\":\"4\",\"Insp_Status\":\"OK\"},{\"InspItem_ID\":\"5\",\"Insp_Status\":\"NG\",\"Insp_Note\":\"leak\"}]}";
            Result result = new Process().UploadInspHx(user.Phone, data);
            Assert.Equal("OK", result.Title);
            DataTable dt = Db.Query("SELECT InspItem_ID, Insp_Status, Insp_Note, InspHx_LocTime FROM Brims.dbo.InspectionHx WHERE Asset_ID=? ORDER BY InspItem_ID", user.AssetId);
            // One InspectionHx row is stored per entry of InspHxDataList, each with the head's
            // Asset_ID and time.
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("leak", dt.Rows[1]["Insp_Note"]);
            // The UTC millisecond time is stored converted to local time. SpecifyKind is needed
            // because the value read back has an unspecified kind.
            Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20, DateTimeKind.Utc).ToLocalTime(), DateTime.SpecifyKind((DateTime)dt.Rows[0]["InspHx_LocTime"], DateTimeKind.Local));
        }

        [Fact]
        public void AddSmsRecordThenGetSmsRecord()
        {
            TestUser user = Db.NewUser();
            Key key = new Key();
            Result result = new Process().AddSmsRecord(key.Encryption(512, user.Phone + ",2718"), "PICKUP", "Order 77 ready", "18");
            Assert.Equal("OK", result.Title);
            // The reply's Detail[0] is the id of the new SmsRecord row.
            string id = result.Detail[0];
            Assert.Equal("Order 77 ready", Db.Query("SELECT NoticeInfo FROM Brims.dbo.SmsRecord WHERE ID=?", id).Rows[0][0]);

            // The code is "phone,id,55" with the sum 5+5=10.
            result = new Process().GetSmsRecord(key.Encryption(512, user.Phone + "," + id + ",55"), "10");
            Assert.Equal("OK", result.Title);
            Assert.Equal("{\"NoticeType\":\"PICKUP\",\"NoticeInfo\":\"Order 77 ready\"}", result.Detail[0]);
            // Fetching a record also updates its NoticeStatus.
            Assert.Equal("fetched by phone", Db.Query("SELECT NoticeStatus FROM Brims.dbo.SmsRecord WHERE ID=?", id).Rows[0][0]);

            // A sum that does not match the digits.
            result = new Process().AddSmsRecord(key.Encryption(512, user.Phone + ",2718"), "PICKUP", "x", "17");
            Assert.Equal("Error: wrong code", result.Detail[0]);
        }

        [Fact]
        public void CheckUserAndProExist()
        {
            TestUser user = Db.NewUser();
            string proNo = "PRO" + Db.NewId();
            BasicUserInfo userObj;
            // null means the phone is known and the pro number is free, and userObj is then
            // filled.
            Assert.Null(new Process().CheckUserAndProExist(user.Phone, proNo, out userObj));
            Assert.Equal(user.AssetId.ToString(), userObj.Asset_ID);
            Assert.Equal(user.CustId.ToString(), userObj.Cust_ID);

            Db.Run("INSERT INTO Brims.dbo.Mockup (ProNo) VALUES (?)", proNo);
            // Once a Mockup row holds the pro number, the same check reports it as already
            // submitted.
            Assert.Equal("Pro# is submitted.", new Process().CheckUserAndProExist(user.Phone, proNo, out userObj).Detail[0]);
            Assert.Equal("Permission Denied.", new Process().CheckUserAndProExist("1999999999", proNo, out userObj).Detail[0]);
        }

        [Fact]
        public void SendSmsRecordAnswersTheCodeThatGetSmsRecordTakes()
        {
            TestUser user = Db.NewUser();
            Key key = new Key();
            string id = new Process().AddSmsRecord(key.Encryption(512, user.Phone + ",2718"), "DELIVERY", "Order 78 delivered", "18").Detail[0];

            // The "3" is the sum 1+2 of the last field. The reply holds two strings.
            Result result = new Process().SendSmsRecord(key.Encryption(512, user.Phone + "," + id + ",12"), "3");
            Assert.Equal("OK", result.Title);
            Assert.Equal(2, result.Detail.Count);

            // SendSmsRecord's two Detail strings are passed unchanged as GetSmsRecord's code and
            // sum.
            result = new Process().GetSmsRecord(result.Detail[0], result.Detail[1]);
            Assert.Equal("OK", result.Title);
            Assert.Equal("{\"NoticeType\":\"DELIVERY\",\"NoticeInfo\":\"Order 78 delivered\"}", result.Detail[0]);
        }

        [Fact]
        public void GetMockupExtrSvcItemListsTheItemsOfThePhone()
        {
            TestUser user = Db.NewUser();
            Db.Run("INSERT INTO Brims.dbo.OrdExtraServicesItem (OESI_ID, OESI_Name, OESI_Name_Fr, OESI_Type, Cust_ID) VALUES (5, 'Detention', 'Attente', 'A', ?)", user.CustId);
            Result result = new Process().GetMockupExtrSvcItem(user.Phone);
            Assert.Equal("OK", result.Title);
            OrdExtrSvcItemObject item = Json.Deserialize<OrdExtrSvcItemObject>(result.Detail[0]);
            Assert.Equal("5", item.Oesi_Id);
            Assert.Equal("Attente", item.Oesi_Name_Fr);
        }

        [Fact]
        public void GetBarcodeReadsTheCodeOfABase64Picture()
        {
            TestUser user = Db.NewUser();
            // The picture is sent as a Base64 PNG, along with the "png" type name.
            string png = Convert.ToBase64String(TestImages.Png(TestImages.Code(ZXing.BarcodeFormat.CODE_128, "PRO12345")).ToArray());
            Result result = new Process().GetBarcode(user.Phone, "png", png);
            Assert.Equal("OK", result.Title);
            Assert.Equal(new[] { "PRO12345" }, result.Detail);

            result = new Process().GetBarcode(user.Phone, "png", Convert.ToBase64String(new byte[] { 1, 2, 3 }));
            // Three bytes that are not a picture give this message instead of an exception.
            Assert.Equal("Cannot found barcode from image.", result.Detail[0]);
        }

        [Fact]
        public void UploadOrdExtrSvcDataKeepsARefusedUploadAsAFile()
        {
            TestUser user = Db.NewUser();
            string orderId = Db.NewId().ToString();
            // OESD_Data holds 50 characters.
            string data = "[{\"id\":\"6\",\"value\":\"" + new string('9', 60) + "\"}]";
            Result result = new Process().UploadOrdExtrSvcData(user.Phone, data, orderId);
            Assert.Equal("Error", result.Title);
            // The file is searched for recursively under the working directory by its name ending,
            // the asset id and order id joined with "_". Its content is the raw data string.
            string file = Directory.GetFiles(Directory.GetCurrentDirectory(), "*" + user.AssetId + "_" + orderId + ".txt", SearchOption.AllDirectories)[0];
            Assert.Equal(data, File.ReadAllText(file));
        }

        private static string PinOf(TestUser user)
        {
            // The value is converted to a string, so the pin compares as text.
            return Db.Query("SELECT Asset_Pin FROM Brims.dbo.Asset WHERE Asset_ID=?", user.AssetId).Rows[0][0].ToString();
        }
    }
}
