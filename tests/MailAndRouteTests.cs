/*
 * Exercises the library's mail-sending and route calls, then checks their effects from outside the
 * library. Sent mail is checked by reading JSON files from MAIL_DIR: WaitForMail polls that folder
 * until a predicate matches, and Decrypt and Rcpt extract the decrypted body and the envelope
 * recipients for those predicates and asserts. Route calls post to or get from ROUTES_URL, and
 * their JSON replies are read into Route_Prove. Each mail test matches on an id or text of its
 * own, so older files left in the folder are not picked up. Every wait gives up after about ten
 * seconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web.Script.Serialization;
using Encryption.Keys;
using WcfFrimsLibrary.devicedata;
using WcfFrimsLibrary.doccapture;
using WcfFrimsLibrary.samsara;
using Xunit;

namespace WcfFrimsLibrary.Tests
{
    /// <summary>
    /// The calls that send mail or call the route API, read back from the stand-ins.
    /// </summary>
    public class MailAndRouteTests
    {
        private const string MAIL_DIR = "/var/lib/frims-stubs/mail";
        private const string ROUTES_URL = "https://api.samsara.com/v1/fleet/dispatch/routes";

        /// <summary>
        /// One Key instance both builds the encrypted codes passed to the calls and decrypts the
        /// mailed bodies in Decrypt.
        /// </summary>
        private static readonly Key key = new Key();
        /// <summary>
        /// When deserializing into Dictionary&lt;string, object&gt;, JavaScriptSerializer turns
        /// JSON integers into boxed int and arrays into ArrayList. The port asserts and Rcpt depend
        /// on those types.
        /// </summary>
        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer();

        [Fact]
        public void GetFileListNotcieAndGetFileDataNotcieMailThePhone()
        {
            TestUser user = Db.NewUser();
            // Both notice calls run for the same user, so the mail predicate tells the two apart
            // by the mode word that starts the decrypted body.
            foreach (string mode in new[] { "FILE_LIST", "FILE_DATA" })
            {
                // The code is "phone,ORD_IMG,31415" encrypted. The "14" passed next is the digit
                // sum of the last field: 3+1+4+1+5=14.
                string code = key.Encryption(512, user.Phone + "," + FileUploadPro.ORD_IMG + ",31415");
                FileUploadPro pro = new FileUploadPro();
                Result result = mode == "FILE_LIST" ? pro.GetFileListNotcie(code, "14") : pro.GetFileDataNotcie(code, "14");
                Assert.Equal("OK", result.Title);

                // The recipient is the user's phone number at an SMS gateway domain. A body that
                // fails to decrypt becomes "" and so never matches.
                Dictionary<string, object> mail = WaitForMail(m => Rcpt(m).Contains(user.Phone + "@txt.bell.ca") && Decrypt(m).StartsWith(mode));
                Assert.Equal(25, mail["port"]);
                Assert.Contains("admin@fleet.example", Rcpt(mail));
                string[] body = Decrypt(mail).Split(',');
                Assert.Equal(FileUploadPro.ORD_IMG, body[1]);
                // The third field of the mailed code is five characters followed by their GetSum.
                // For example, "12345" must be followed by "15".
                Assert.Equal(Utilities.GetSum(body[2].Substring(0, 5)).ToString(), body[2].Substring(5));
            }

            // "13" is not the sum of 31415, which is 14, so the call is refused before any mail is
            // sent.
            Result wrong = new FileUploadPro().GetFileListNotcie(key.Encryption(512, user.Phone + ",ORD_IMG,31415"), "13");
            Assert.Equal("Error", wrong.Title);
            Assert.Equal("Error: wrong code", wrong.Detail[0]);
        }

        [Fact]
        public void SmsMngSendMailsTheMessageRow()
        {
            long id = Db.NewId();
            // The SQL text gives the message row an empty Phone, a sender address and a server
            // name, and a body that carries the id. The id is what lets the mail be matched.
            Db.Run("INSERT INTO Brims.dbo.ShortMessageMng (ID, Phone, Email, Url, Body) VALUES (?, '', 'dispatch@fleet.example', 'smtp.example', ?)", id, "Load " + id + " is ready");
            Result result = new shortmsg.SmsMngSend().Process("15145550111,4385550112", id.ToString());
            Assert.Equal(new[] { "OK" }, result.Detail);

            // TrimEnd is needed because the mailed body can end with trailing whitespace.
            Dictionary<string, object> mail = WaitForMail(m => ((string)m["body"]).TrimEnd() == "Load " + id + " is ready");
            Assert.Equal("dispatch@fleet.example", mail["from"]);
            Assert.Contains("5145550111@txt.bell.ca", Rcpt(mail));
            Assert.Contains("4385550112@txt.bell.ca", Rcpt(mail));

            // "x" matches no message row. The reply is expected to carry both error lines, in this
            // order.
            result = new shortmsg.SmsMngSend().Process("5145550111", "x");
            Assert.Equal(new[] { "The DB operation error.", "No registered message." }, result.Detail);
        }

        [Fact]
        public void SendEmailGoesThroughStartTls()
        {
            string body = "<b>code " + Db.NewId() + "</b>";
            // SendEmail returns null on success and a non-null error for an address it cannot use,
            // as on the next line.
            Assert.Null(EmailProcess.SendEmail("driver@fleet.example", body));
            Assert.NotNull(EmailProcess.SendEmail("driver at fleet.example", body));
            Dictionary<string, object> mail = WaitForMail(m => ((string)m["body"]).Contains(body));
            // Port 587 with tls true and a login means the mail went out by authenticated STARTTLS
            // submission, unlike the port 25 mail in the first test.
            Assert.Equal(587, mail["port"]);
            Assert.Equal(true, mail["tls"]);
            Assert.Equal("Frims_sms_service@mail.example", mail["login"]);
            Assert.Equal(new[] { "driver@fleet.example" }, Rcpt(mail));
        }

        [Fact]
        public void EmailProcessAndBadProcessNotice()
        {
            string subject = "Route " + Db.NewId();
            string err;
            // Process reports success as true, with err left null.
            Assert.True(new Email().Process(new List<string> { "a@fleet.example" }, new List<string> { "b@fleet.example" }, subject, "body", out err));
            Assert.Null(err);
            Dictionary<string, object> mail = WaitForMail(m => (string)m["subject"] == subject);
            Assert.Equal("a@fleet.example", mail["to"]);
            Assert.Equal("b@fleet.example", mail["cc"]);
            // The envelope carries a third recipient that appears in neither the To nor the Cc
            // header, so it is a hidden copy.
            Assert.Equal(new[] { "a@fleet.example", "b@fleet.example", "admin@company.example" }, Rcpt(mail));

            string proNo = Db.NewId().ToString();
            Email.BadProcessNotice(proNo, "C:\\scan\\" + proNo + ".tif");
            mail = WaitForMail(m => ((string)m["subject"]).Contains("PRO # " + proNo));
            Assert.Contains("itsupport@company.example", Rcpt(mail));
            // The body is expected to be only the "File Path: " line for the given path.
            Assert.Equal("File Path: C:\\scan\\" + proNo + ".tif", ((string)mail["body"]).TrimEnd());
        }

        [Fact]
        public void DocCaptureMailsTheDatabaseError()
        {
            TestUser user = Db.NewUser();
            // DC_Type holds 20 characters; the insert of a longer type fails.
            Result result = new DocCapturePro().DocCapture(user.Phone, new string('T', 30), "T12", "", new MemoryStream(new byte[] { 1, 2, 3 }));
            // The failed insert both returns an Error result and sends a mail. The mail's subject
            // names the user's AssetId, and it goes to a single support recipient.
            Assert.Equal("Error", result.Title);
            Dictionary<string, object> mail = WaitForMail(m => (string)m["subject"] == "FRIMS Wcf Error (AssetId: " + user.AssetId + ")");
            Assert.StartsWith("Fatal Error(DocCapturePro): ", (string)mail["body"]);
            Assert.Equal(new[] { "support@itdesk.example" }, Rcpt(mail));
        }

        [Fact]
        public void NewRouteAssignsIds()
        {
            CreateRoute route = new CreateRoute();
            string response;
            // NewRoute returns null on success and passes the reply JSON out through response.
            Assert.Null(route.NewRoute("{\"name\":\"Route 7\",\"driver_id\":\"408214\",\"dispatch_jobs\":[{\"destination_name\":\"Dock 3\"},{\"destination_name\":\"Dock 4\"}]}", out response));
            Route_Prove prove = route.GetRouteProve(response);
            Assert.Equal("Route 7", prove.name);
            Assert.Equal(2, prove.dispatch_jobs.Count);
            // Each dispatch job gets its own id, and each also carries the id of the route it
            // belongs to.
            Assert.NotEqual(prove.dispatch_jobs[0].id, prove.dispatch_jobs[1].id);
            Assert.Equal("Dock 4", prove.dispatch_jobs[1].destination_name);
            Assert.False(string.IsNullOrEmpty(prove.dispatch_jobs[0].dispatch_route_id));
        }

        [Fact]
        public void PostThenGetQueryReadsTheRouteBack()
        {
            string response;
            // RestWsPost follows the same contract: null on success, with the reply in response.
            Assert.Null(new CreateRoute().RestWsPost(ROUTES_URL, "{\"name\":\"Rest\"}", out response));
            Assert.Equal("Rest", Json.Deserialize<Route_Prove>(response).name);

            Assert.Null(new HttpPro().PostQuery(ROUTES_URL, "{\"name\":\"Post\",\"dispatch_jobs\":[{\"notes\":\"n\"}]}", out response));
            // The new route's id is read from its first job, because the test reads no route-level
            // id.
            string routeId = Json.Deserialize<Route_Prove>(response).dispatch_jobs[0].dispatch_route_id;

            Assert.Null(new HttpPro().GetQuery(ROUTES_URL + "/" + routeId, out response));
            Assert.Equal("Post", Json.Deserialize<Route_Prove>(response).name);
            // An unknown route id makes GetQuery return the WebException message text instead of
            // null.
            Assert.Equal("The remote server returned an error: (404) Not Found.", new HttpPro().GetQuery(ROUTES_URL + "/0", out response));
        }

        [Fact]
        public void HttpProAsyncFillsJsonResponse()
        {
            HttpProAsync post = new HttpProAsync { Url = ROUTES_URL, JsonContent = "{\"name\":\"Async\"}" };
            // PostQuery returns before the reply arrives, and JsonResponse stays null until it
            // does. The loop below polls for up to 100 × 100 ms.
            post.PostQuery();
            for (int i = 0; i < 100 && post.JsonResponse == null; i++)
                Thread.Sleep(100);
            Assert.Equal("Async", Json.Deserialize<Route_Prove>(post.JsonResponse).name);

            // A refused post and a refused connection are logged; the process goes on.
            foreach (string url in new[] { ROUTES_URL + "/none/" + Db.NewId(), "http://127.0.0.1:1/" + Db.NewId() })
            {
                // err is only the ref argument GetLogFileName needs; its value is not checked.
                string err = null, logged = "";
                HttpProAsync refused = new HttpProAsync { Url = url, JsonContent = "{}" };
                refused.PostQuery();
                for (int i = 0; i < 100 && !logged.Contains(url); i++)
                {
                    Thread.Sleep(100);
                    // The log file name is recomputed on every round rather than once before the
                    // loop.
                    string logFile = Log.GetLogFileName(ref err);
                    logged = File.Exists(logFile) ? File.ReadAllText(logFile) : "";
                }
                Assert.Contains("Error - Post Query " + url + " : ", logged);
                // After a failure, JsonResponse is expected to still be null.
                Assert.Null(refused.JsonResponse);
            }
        }

        /// <summary>
        /// This returns "" for a body that cannot be decrypted. Predicates can then test mails that
        /// are not encrypted without throwing.
        /// </summary>
        private static string Decrypt(Dictionary<string, object> mail)
        {
            try
            {
                return key.Decryption(256, ((string)mail["body"]).Trim());
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// The "rcpt" entry lists the envelope recipients, which can include addresses absent from
        /// the To and Cc headers.
        /// </summary>
        private static string[] Rcpt(Dictionary<string, object> mail)
        {
            return ((System.Collections.ArrayList)mail["rcpt"]).Cast<string>().ToArray();
        }

        /// <summary>
        /// Every round rescans all JSON files and returns the first that matches. Up to 100 rounds
        /// of 100 ms run before the TimeoutException.
        /// </summary>
        private static Dictionary<string, object> WaitForMail(Func<Dictionary<string, object>, bool> match)
        {
            for (int i = 0; i < 100; i++)
            {
                foreach (string file in Directory.GetFiles(MAIL_DIR, "*.json"))
                {
                    Dictionary<string, object> mail = Json.Deserialize<Dictionary<string, object>>(File.ReadAllText(file));
                    if (match(mail))
                        return mail;
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("No such mail came.");
        }
    }
}
