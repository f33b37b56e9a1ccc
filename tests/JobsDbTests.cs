/*
 * Integration tests that call the service classes against the Brims and TrackAndTrace databases
 * and then read the tables back through Db to check what was written. Most tests make their own
 * user with Db.NewUser and keys with Db.NewId, so rows left by other tests don't match their
 * queries. Inputs that a service takes encrypted are encrypted with the shared key first. App,
 * Para and UploadOrder build the encrypted arguments of the scan and order update calls.
 * Statements queued for the AS400 appear later from a background thread, so those tests poll
 * through WaitForQueue instead of reading once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using Encryption.Keys;
using WcfFrimsLibrary.devicedata;
using WcfFrimsLibrary.doccapture;
using WcfFrimsLibrary.samsara;
using Xunit;
using ZXing;

namespace WcfFrimsLibrary.Tests
{
    /// <summary>
    /// The calls outside Process that read and write the database.
    /// </summary>
    public class JobsDbTests
    {
        /// <summary>
        /// One key for every test; Encryption is called with 256 or 128, as each call under test
        /// expects.
        /// </summary>
        private static readonly Key key = new Key();

        [Fact]
        public void UploadFileListAndUploadFileData()
        {
            TestUser user = Db.NewUser();
            // The list is written as plain text to a file named after the asset, somewhere under
            // the working directory, where FindFile looks it up by name.
            Result result = new FileUploadPro().UploadFileList(user.Phone, FileUploadPro.ORD_DTL, "a.txt,b.txt");
            Assert.Equal("OK", result.Title);
            Assert.Equal("a.txt,b.txt", File.ReadAllText(FindFile(user.AssetId + "_ORD_DTL.txt")));

            string name = "log" + user.AssetId + ".zip";
            byte[] bytes = Utilities.Zip("log lines");
            Assert.Equal("OK", new FileUploadPro().UploadFileData(user.Phone, FileUploadPro.LOG_ZIP, name, Convert.ToBase64String(bytes)).Title);
            Assert.Equal("OK", new FileUploadPro().UploadFileData(user.Phone, FileUploadPro.LOG_ZIP, name, Convert.ToBase64String(bytes)).Title);
            Assert.Equal(bytes, File.ReadAllBytes(FindFile(name)));
            // The second upload of the same name does not overwrite the first.
            Assert.Equal(bytes, File.ReadAllBytes(FindFile("log" + user.AssetId + "(2).zip")));

            // A name that climbs out of the upload folder is refused with Error.
            result = new FileUploadPro().UploadFileData(user.Phone, FileUploadPro.LOG_ZIP, "../" + name, Convert.ToBase64String(bytes));
            Assert.Equal("Error", result.Title);
        }

        [Fact]
        public void CheckPermissionByMail()
        {
            TestUser user = Db.NewUser();
            // The email that NewUser stored for the asset, sent encrypted, is accepted.
            Result result = new CheckPermission().Check(key.Encryption(256, user.Email));
            Assert.Equal(new[] { "OK" }, result.Detail);

            result = new CheckPermission().Check(key.Encryption(256, "nobody@fleet.example"));
            Assert.Equal("Error", result.Title);
            Assert.Equal(new[] { "Permission Denied." }, result.Detail);

            // An empty string, not encrypted at all, is denied in the same way as an unknown
            // email.
            result = new CheckPermission().Check("");
            Assert.Equal(new[] { "Permission Denied." }, result.Detail);
        }

        [Fact]
        public void DocCaptureSavesTheImageAndItsRow()
        {
            TestUser user = Db.NewUser();
            byte[] image = TestImages.Png(TestImages.Code(BarcodeFormat.CODE_128, "12345678")).ToArray();
            // The note holds an apostrophe, so the check below shows that it is stored unchanged.
            Result result = new DocCapturePro().DocCapture(user.Phone, "BOL", "T12", "it's signed", new MemoryStream(image));
            Assert.Equal("OK", result.Title);
            DataTable dt = Db.Query("SELECT DC_Type, DC_Unit, DC_Note, DC_Url FROM Brims.dbo.DocCapture WHERE Asset_ID=?", user.AssetId);
            Assert.Equal("T12", dt.Rows[0]["DC_Unit"]);
            Assert.Equal("it's signed", dt.Rows[0]["DC_Note"]);
            // DC_Url is the full path of the saved picture, and its bytes must equal the uploaded
            // stream.
            Assert.Equal(image, File.ReadAllBytes(dt.Rows[0]["DC_Url"].ToString()));

            // The note may be left out.
            result = new DocCapturePro().DocCapture(user.Phone, "POD", "T12", null, new MemoryStream(image));
            Assert.Equal("OK", result.Title);
            Assert.Equal("", Db.Query("SELECT DC_Note FROM Brims.dbo.DocCapture WHERE Asset_ID=? AND DC_Type='POD'", user.AssetId).Rows[0][0]);

            // An empty unit is rejected with the message below.
            result = new DocCapturePro().DocCapture(user.Phone, "BOL", "", "", new MemoryStream(image));
            Assert.Equal("Input Data contain null or empty.", result.Detail[0]);
        }

        [Fact]
        public void ScanDataProQueuesEachScan()
        {
            TestUser user = Db.NewUser();
            // Two scans as a JSON array; the second one has no Qpcs.
            string data = "[{\"Qsaord\":\"A1\",\"QproNo\":\"12345678\",\"Qpcs\":\"2\"},{\"Qsaord\":\"A2\",\"QproNo\":\"87654321\"}]";
            Result result = new orderscan.ScanDataPro().UploadData(App(user), Para(user), data);
            Assert.Equal("OK", result.Title);
            // Each scan becomes its own queue row, keyed by the customer id in UA_TYPE.
            DataTable dt = Db.Query("SELECT UA_Data FROM Brims.dbo.UptoScanOrdAS400 WHERE UA_TYPE=? ORDER BY UA_Data", user.CustId);
            Assert.Equal(2, dt.Rows.Count);
            Assert.Contains("\"QproNo\":\"12345678\"", dt.Rows[0][0].ToString());

            // Para must be the phone's checksum, so an encrypted "0" is reported as a format
            // error.
            result = new orderscan.ScanDataPro().UploadData(App(user), key.Encryption(128, "0"), data);
            Assert.Contains("Input Data is wrong format.", result.Detail[0]);
        }

        [Fact]
        public void GetOrdSubmitItemGroupsByOrderType()
        {
            TestUser user = Db.NewUser();
            // Three items of the user's department: ids 1 and 2 of type P, and id 3 of type D.
            foreach (string row in new[] { "1,'P',1", "2,'P',2", "3,'D',1" })
                Db.Run("INSERT INTO Brims.dbo.OrderSubmitItem (OSI_ID, OSI_OrderType, OSI_SeqNo, Dept_ID, OSI_Tag) VALUES (" + row + ", ?, 'TAG')", user.DeptId);
            Result result = new ordersubmit.SubmitItemObjProcess().GetOrdSubmitItem(user.Pin);
            Assert.Equal("OK", result.Title);
            // Two details, one per order type: the D group comes first, and the second holds the P
            // items, including id 2.
            Assert.Equal(2, result.Detail.Count);
            Assert.StartsWith("[{\"OSI_ID\":\"3\"", result.Detail[0]);
            Assert.Contains("\"OSI_ID\":\"2\"", result.Detail[1]);

            // A fresh user's department has no items.
            result = new ordersubmit.SubmitItemObjProcess().GetOrdSubmitItem(Db.NewUser().Pin);
            Assert.Equal("No Order Submit Item Data for Pin.", result.Detail[0]);
        }

        [Fact]
        public void OrderProcessOrdSttSbm()
        {
            TestUser user = Db.NewUser();
            long orderId = NewOrder();
            // Item 7 has the tag SIG. The second data line submits the value Smith for it, and the
            // queued QMISC below joins the two as SIG,Smith.
            Db.Run("INSERT INTO Brims.dbo.OrderSubmitItem (OSI_ID, Dept_ID, OSI_Tag) VALUES (7, 10, 'SIG')");
            // Completed and arrived at 2023-11-14 22:13:20 UTC, with one submitted value.
            string data = orderId + ",0,1,1,0,1700000000000,10,ORD1,1,D\n7,Smith";
            Result result = UploadOrder(user, "OrdSttSbm", data);
            Assert.Equal("OK", result.Title);

            DataRow order = Db.Query("SELECT OD_SubStatus, OD_Comp_Date, OD_Arrived FROM Brims.dbo.OrderDetail WHERE OD_ID=?", orderId).Rows[0];
            // OD_SubStatus goes from the '1' that NewOrder set to '2'.
            Assert.Equal("2", order["OD_SubStatus"]);
            Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20), order["OD_Comp_Date"]);
            Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20), order["OD_Arrived"]);
            Assert.Equal("Smith", Db.Query("SELECT OSD_Value FROM Brims.dbo.OrderSubmitData WHERE OD_ID=?", orderId).Rows[0][0]);

            // At least two statements must reach UptoAS400: the QORDS update with the completion
            // date and time, and the QORDSMISC insert.
            List<string> queued = WaitForQueue(user, 2);
            Assert.Contains(queued, sql => sql.StartsWith("update FRIMS.QORDS set QCOMDT='20231114', QCOMTM='2213'"));
            // QSACPY is the customer id, and QTIMES is the same moment as the completion time,
            // written as yyyyMMddHHmm.
            Assert.Contains("INSERT INTO FRIMS.QORDSMISC (QSACPY,QSAORD, QSASEQ, QTLDIV, QPDFLG, QMISC, QTIMES) VALUES ('" + user.CustId +
                "','ORD1','1','10','D','SIG,Smith','202311142213')", queued);

            // The method name is decrypted and looked up, and an unknown name is reported.
            result = UploadOrder(user, "NoSuchMethod", data);
            Assert.Contains("Cannot find suitable method.", result.Detail[0]);

            // A trailing newline is enough to fail the format check.
            result = UploadOrder(user, "OrdSttSbm", data + "\n");
            Assert.Contains("Order Update Status Data format Error.", result.Detail[0]);
        }

        [Fact]
        public void OrderProcessOrdSttAll()
        {
            TestUser user = Db.NewUser();
            long first = NewOrder(), second = NewOrder();
            // Two records, each wrapped in <ordst>, with the same fields as the OrdSttSbm line.
            // The first is expected to set status 2 and the second status 3.
            string data = "<ordst>" + first + ",2,0,0,0,1700000000000,10,ORD1,1,P</ordst><ordst>" + second + ",0,0,0,1,1700000060000,10,ORD2,1,P</ordst>";
            Result result = UploadOrder(user, "OrdSttAll", data);
            Assert.Equal("OK", result.Title);
            Assert.Equal("2", Db.Query("SELECT OD_Status FROM Brims.dbo.OrderDetail WHERE OD_ID=?", first).Rows[0][0]);
            Assert.Equal("3", Db.Query("SELECT OD_Status FROM Brims.dbo.OrderDetail WHERE OD_ID=?", second).Rows[0][0]);
            // One queued AS400 statement per record.
            Assert.Equal(2, WaitForQueue(user, 2).Count);

            // An opening tag with no record and no closing tag gives Error.
            result = UploadOrder(user, "OrdSttAll", "<ordst>");
            Assert.Equal("Error", result.Title);
        }

        [Fact]
        public void OrderProcessOrdExtrSvc()
        {
            TestUser user = Db.NewUser();
            // An id with no OrderDetail row; the extra services are stored under it anyway.
            string orderId = Db.NewId().ToString();
            Result result = UploadOrder(user, "OrdExtrSvc", "[{\"OrderId\":\"" + orderId + "\",\"Tailgate\":\"1\",\"Pomp_truck\":\"0\",\"Lumper_charge\":\"25\"}]");
            Assert.Equal("OK", result.Title);
            DataTable dt = Db.Query("SELECT OESI_ID, OESD_Data FROM Brims.dbo.OrdExtraServicesData WHERE OD_ID=? ORDER BY OESI_ID", orderId);
            // Rows come out as item:value. Tailgate is item 1 and Lumper_charge item 6, while
            // Pomp_truck, sent as 0, leaves no row.
            Assert.Equal(new[] { "1:1", "6:25" }, dt.Rows.Cast<DataRow>().Select(r => r[0] + ":" + r[1]).ToArray());
        }

        [Fact]
        public void GetParaData()
        {
            TestUser user = Db.NewUser();
            // Two parameter columns set for the user's department.
            Db.Run("INSERT INTO Brims.dbo.Parameter (Dept_ID, PM_GPSSendTime, PM_Pic_Num) VALUES (?, '60', '4')", user.DeptId);
            Result result = new para.ParaObjProcess().GetParaData(user.Phone);
            Assert.Equal("OK", result.Title);
            // The answer is one JSON array of Name/Data pairs, with the GPS send time first.
            Assert.StartsWith("[{\"Name\":\"PM_GPSSendTime\",\"Data\":\"60\"}", result.Detail[0]);
            Assert.Contains("{\"Name\":\"PM_Pic_Num\",\"Data\":\"4\"}", result.Detail[0]);

            // A user whose department has no Parameter row gets this message.
            result = new para.ParaObjProcess().GetParaData(Db.NewUser().Phone);
            Assert.Equal("No Paramater Data for CellNo.", result.Detail[0]);
        }

        [Fact]
        public void UploadMockupInsertsThenUpdates()
        {
            TestUser user = Db.NewUser();
            string proNo = "M" + Db.NewId();
            podinfo.ProInfoProcess pro = new podinfo.ProInfoProcess();
            // The C# literal yields the JSON value "C:\\sign\\1.png", that is the path
            // C:\sign\1.png; ExtraData is "x" this time.
            Assert.Equal("OK", pro.UploadMockup(user.Phone, "{\"ProNo\":\"" + proNo + "\",\"Receiver\":\"Lee\",\"SignPath\":\"C:\\\\sign\\\\1.png\"}", "x").Title);
            // The same ProNo again, with escaped quotes in Receiver and a null third argument. The
            // one row is updated rather than a second one added.
            Assert.Equal("OK", pro.UploadMockup(user.Phone, "{\"ProNo\":\"" + proNo + "\",\"Receiver\":\"Kim \\\"K\\\"\",\"ArriveTime\":\"101500\"}", null).Title);
            DataTable dt = Db.Query("SELECT Receiver, CId, CellNo, ExtraData, ArriveTime FROM Brims.dbo.Mockup WHERE ProNo=?", proNo);
            Assert.Equal(1, dt.Rows.Count);
            Assert.Equal("Kim \"K\"", dt.Rows[0]["Receiver"]);
            Assert.Equal(user.CustId.ToString(), dt.Rows[0]["CId"]);
            Assert.Equal(user.Phone, dt.Rows[0]["CellNo"]);
            // ExtraData went from "x" to empty because the second call passed null.
            Assert.Equal("", dt.Rows[0]["ExtraData"]);
        }

        [Fact]
        public void UploadMockupExtrSvcData()
        {
            TestUser user = Db.NewUser();
            string proNo = "E" + Db.NewId();
            Result result = new podinfo.ProInfoProcess().UploadMockupExtrSvcData(user.Phone, "{\"ProNo\":\"" + proNo + "\",\"ExtraData\":[{\"Id\":\"5\",\"Data\":\"3\\\"0\"}]}");
            Assert.Equal("OK", result.Title);
            // ExtraData is stored as the JSON text of the array, with the escaped quote still
            // escaped.
            Assert.Equal("[{\"Id\":\"5\",\"Data\":\"3\\\"0\"}]", Db.Query("SELECT ExtraData FROM Brims.dbo.MockupExtraData WHERE ProNo=?", proNo).Rows[0][0]);
        }

        [Fact]
        public void UploadGetOrderDataAndUploadDeleteOrder()
        {
            TestUser user = Db.NewUser();
            long first = Db.NewId(), second = Db.NewId();
            podinfo.ProInfoProcess pro = new podinfo.ProInfoProcess();
            // Comma-separated ids give one OrderGetTime row each.
            Assert.Equal("OK", pro.UploadGetOrderData(user.Phone, first + "," + second).Title);
            Assert.Equal(2, Db.Query("SELECT * FROM Brims.dbo.OrderGetTime WHERE OD_ID IN (?, ?)", first, second).Rows.Count);
            Assert.Equal("OK", pro.UploadDeleteOrder(user.Phone, second.ToString()).Title);
            // Only the deleted id gets an OrderDeleteTime row.
            Assert.Equal(1, Db.Query("SELECT * FROM Brims.dbo.OrderDeleteTime WHERE OD_ID IN (?, ?)", first, second).Rows.Count);
        }

        [Fact]
        public void GetSelectItemData()
        {
            TestUser user = Db.NewUser();
            long listId = Db.NewId();
            Db.Run("INSERT INTO Brims.dbo.SelectItemMng (List_Id, Data_Nm, Name_En, Name_Fr) VALUES (?, 'DMG', 'Damaged', 'Endommagé')", listId);
            // The phone goes in encrypted and the list id in plain text.
            Result result = new selectitem.SelectItemPro().GetSelectItemData(key.Encryption(256, user.Phone), listId.ToString());
            Assert.Equal("OK", result.Title);
            Assert.Equal(new[] { "{\"DataName\":\"DMG\",\"NameEn\":\"Damaged\",\"NameFr\":\"Endommagé\"}" }, result.Detail);

            // Every NewUser phone begins with 55, so 1999999999 matches no asset.
            result = new selectitem.SelectItemPro().GetSelectItemData(key.Encryption(256, "1999999999"), listId.ToString());
            Assert.Equal("Permission Denied.", result.Detail[0]);
        }

        [Fact]
        public void GetSmsMng()
        {
            TestUser user = Db.NewUser();
            long id = Db.NewId();
            Db.Run("INSERT INTO Brims.dbo.ShortMessageMng (ID, Phone, Email, Url, Body) VALUES (?, '5145550000', 'dispatch@fleet.example', 'smtp.example', 'Call dispatch')", id);
            // The caller is identified by the encrypted email, and the SMS row is found by its id.
            Result result = new shortmsg.SmsMngPro().GetSmsMng(key.Encryption(256, user.Email), id.ToString());
            Assert.Equal("OK", result.Title);
            // Url is stored but is not part of the answer.
            Assert.Equal("{\"Phone\":\"5145550000\",\"Email\":\"dispatch@fleet.example\",\"Body\":\"Call dispatch\"}", result.Detail[0]);
        }

        [Fact]
        public void UploadWtData()
        {
            TestUser user = Db.NewUser();
            string uuid = Guid.NewGuid().ToString();
            // Weight data as JSON, keyed by a fresh uuid that becomes WT_Guid.
            Result result = new weight.WtPro().UploadWtData(user.Phone, "{\"prono\":\"12345678\",\"weight\":\"820\",\"pcs\":\"3\",\"uuid\":\"" + uuid + "\"}");
            Assert.Equal("OK", result.Title);
            DataRow row = Db.Query("SELECT Cust_ID, WT_Phone, WT_Wgt, WT_Skid FROM Brims.dbo.WtData WHERE WT_Guid=?", uuid).Rows[0];
            // The customer is found from the phone.
            Assert.Equal(user.CustId, row["Cust_ID"]);
            Assert.Equal("820", row["WT_Wgt"]);
            // pcs is sent, but WT_Skid stays empty.
            Assert.Equal("", row["WT_Skid"]);
        }

        [Fact]
        public void GetInfoObjectThenSetInfoFlag()
        {
            // No user is needed here: the row is found by company and order.
            string order = "O" + Db.NewId();
            // order is a reserved word in SQL, hence the quoted column name.
            Db.Run("INSERT INTO Brims.dbo.SamsaraInfo (Company, \"order\", Type, Contact, Samsara_ID) VALUES ('ACME', ?, 'D', 'Lee', 'S-1')", order);
            CreateRoute route = new CreateRoute();
            InfoObject info;
            // The test expects null from GetInfoObject and from SetInfoFlag, with info filled from
            // the row and Sent starting at "0".
            Assert.Null(route.GetInfoObject("ACME", order, out info));
            Assert.Equal("S-1", info.Samsara_ID);
            Assert.Equal("0", info.Sent);
            Assert.Null(route.SetInfoFlag(info));
            // Reading the row again shows that SetInfoFlag wrote "1" to it.
            route.GetInfoObject("ACME", order, out info);
            Assert.Equal("1", info.Sent);
        }

        [Fact]
        public void GetProInfoAnswersThePodRows()
        {
            TestUser user = Db.NewUser();
            string proBill = "B" + Db.NewId();
            // This row goes to the TrackAndTrace database, not to Brims.
            Db.RunAt(Db.TRACK_AND_TRACE, "INSERT INTO dbo.PodInfo (Probill, Receiver, DeliveredAt, SignPath) VALUES (?, 'Lee', '2024-03-03 14:05:00', 'sign.png')", proBill);
            Result result = new podinfo.ProInfoProcess().GetProInfo(user.Phone, proBill);
            Assert.Equal("OK", result.Title);
            // One detail, holding the POD row as JSON with lower-case keys.
            Assert.Single(result.Detail);
            Assert.Contains("\"probill\":\"" + proBill + "\"", result.Detail[0]);
            Assert.Contains("\"receiver\":\"Lee\"", result.Detail[0]);

            result = new podinfo.ProInfoProcess().GetProInfo(user.Phone, "none");
            // An unknown probill answers an empty JSON array.
            Assert.Equal(new[] { "[]" }, result.Detail);
        }

        [Fact]
        public void UploadDeviceDataSavesOrAnswersTheRefusal()
        {
            TestUser user = Db.NewUser();
            string dataId = "D" + Db.NewId();
            Result result = new DataProcess().UploadData(user.Phone, "[{\"Type\":\"GPS\",\"Id\":\"" + dataId + "\",\"Data\":\"45.5,-73.6\"}]");
            Assert.Equal("OK", result.Title);
            // A second upload with the same DataId is accepted, and the stored value read back is
            // the second one.
            result = new DataProcess().UploadData(user.Phone, "[{\"Type\":\"GPS\",\"Id\":\"" + dataId + "\",\"Data\":\"45.6,-73.7\"}]");
            Assert.Equal("OK", result.Title);
            Assert.Equal("45.6,-73.7", Db.Query("SELECT DataVal FROM Brims.dbo.DeviceData WHERE DataId=?", dataId).Rows[0][0]);

            // Type holds 20 characters.
            result = new DataProcess().UploadData(user.Phone, "[{\"Type\":\"" + new string('G', 30) + "\",\"Id\":\"1\",\"Data\":\"x\"}]");
            Assert.Equal("Error", result.Title);
            // The database error comes back in Detail behind this prefix, not as an exception.
            Assert.StartsWith("DB Operation Error: ", result.Detail[0]);
        }

        [Fact]
        public void LoginRecordsTheToken()
        {
            TestUser user = Db.NewUser();
            // An old token already on file for the asset.
            Db.Run("INSERT INTO Brims.dbo.MngToken (Asset_ID, Token) VALUES (?, 'old')", user.AssetId);
            // User name, password and device token are all encrypted; the first two match the
            // Asset_User and Asset_Pswd that NewUser inserted.
            Result result = new LoginProcess().Login(key.Encryption(256, "user" + user.AssetId), key.Encryption(256, "pswd" + user.AssetId), key.Encryption(256, "tok42"));
            Assert.Equal("OK", result.Title);
            Assert.Equal(new[] { "OK" }, result.Detail);
            DataTable tokens = Db.Query("SELECT Token FROM Brims.dbo.MngToken WHERE Asset_ID=?", user.AssetId);
            // Only the new token remains: the login replaced 'old' rather than adding a second
            // row.
            Assert.Equal(new[] { "tok42" }, tokens.Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToArray());
            // The login also leaves a DevHist row with the asset's pin and the token.
            DataRow hist = Db.Query("SELECT Pin, Token, Status FROM Brims.dbo.DevHist WHERE Asset_ID=?", user.AssetId).Rows[0];
            Assert.Equal(user.Pin, hist["Pin"]);
            Assert.Equal("tok42", hist["Token"]);

            // A wrong password is denied.
            result = new LoginProcess().Login(key.Encryption(256, "user" + user.AssetId), key.Encryption(256, "wrong"), key.Encryption(256, "tok43"));
            Assert.Equal("Error", result.Title);
            Assert.Equal("Permission Denied.", result.Detail[0]);
        }

        [Fact]
        public void UploadDocDataSavesTheImageAndItsRow()
        {
            TestUser user = Db.NewUser();
            string data = Convert.ToBase64String(TestImages.Png(TestImages.Code(BarcodeFormat.CODE_128, "12345678")).ToArray());
            // UploadData takes the picture as base64 instead of a stream, and an empty note is
            // accepted.
            Assert.Equal(new[] { "OK" }, new DocCapturePro().UploadData(user.Phone, "BOL", "T12", "", data).Detail);
            Assert.Equal(new[] { "OK" }, new DocCapturePro().UploadData(user.Phone, "POD", "T12", "signed", data).Detail);
            DataTable dt = Db.Query("SELECT DC_Url FROM Brims.dbo.DocCapture WHERE Asset_ID=?", user.AssetId);
            Assert.Equal(2, dt.Rows.Count);
            // Pictures are filed under today's year\month\day. The numbers are joined as ints and
            // so are not zero-padded: month 3 and day 7 end the folder with \3\7\.
            string folder = string.Join("\\", new DocCapturePro().GetDocumentCapturePath(), DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day) + "\\";
            foreach (DataRow row in dt.Rows)
            {
                Assert.StartsWith(folder, row["DC_Url"].ToString());
                // Each saved file must still decode to the same Code 128 value.
                using (System.Drawing.Bitmap saved = new System.Drawing.Bitmap(row["DC_Url"].ToString()))
                    Assert.Equal("12345678", TestImages.Decode(saved));
            }

            // The row count before the denied call, to show that the call adds nothing.
            int rows = Db.Query("SELECT DC_Url FROM Brims.dbo.DocCapture").Rows.Count;
            Result result = new DocCapturePro().UploadData("1999999999", "BOL", "T12", "", data);
            Assert.Equal(new[] { "Permission Denied." }, result.Detail);
            Assert.Equal(rows, Db.Query("SELECT DC_Url FROM Brims.dbo.DocCapture").Rows.Count);

            // Text that is not base64 gives Error.
            result = new DocCapturePro().UploadData(user.Phone, "BOL", "T12", "", "not base64");
            Assert.Equal("Error", result.Title);
        }

        private static string App(TestUser user)
        {
            // The phone encrypted, used as the app argument of the scan and order calls.
            return key.Encryption(256, user.Phone);
        }

        private static string Para(TestUser user)
        {
            // The checksum that GetSum computes from the phone, encrypted; the scan test shows
            // that a wrong value is refused.
            return key.Encryption(128, Utilities.GetSum(user.Phone).ToString());
        }

        private static Result UploadOrder(TestUser user, string method, string data)
        {
            // The method name is encrypted too, and the last argument is left empty.
            return new orderupdate.OrderProcess().UploadData(App(user), Para(user), key.Encryption(256, method), data, "");
        }

        private static long NewOrder()
        {
            // An OrderDetail row with status and substatus both '1', for the status updates to
            // change.
            long orderId = Db.NewId();
            Db.Run("INSERT INTO Brims.dbo.OrderDetail (OD_ID, OD_Status, OD_SubStatus) VALUES (?, '1', '1')", orderId);
            return orderId;
        }

        /// <summary>
        /// The AS400 statements are queued on a background thread.
        /// </summary>
        private static List<string> WaitForQueue(TestUser user, int count)
        {
            List<string> queued = new List<string>();
            // Polls every 100 ms, at most 100 times (about 10 seconds), until count rows for the
            // customer appear. On timeout it returns what it has, and the caller's assertion then
            // fails.
            for (int i = 0; i < 100 && queued.Count < count; i++)
            {
                Thread.Sleep(100);
                queued = Db.Query("SELECT UA_SQL FROM Brims.dbo.UptoAS400 WHERE UA_TYPE=?", user.CustId).Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToList();
            }
            return queued;
        }

        private static string FindFile(string name)
        {
            // Searches the whole working directory tree. Single throws unless exactly one file has
            // the name, so every name used includes the asset id.
            return Directory.GetFiles(Directory.GetCurrentDirectory(), name, SearchOption.AllDirectories).Single();
        }
    }
}
