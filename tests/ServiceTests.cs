/*
 * Opens the service host on a free local port and calls three of its operations over HTTP. These
 * are a JSON post answered with a JSON Result, a raw PNG post that saves a file, and a GET that
 * returns a barcode picture. The host is closed in finally, even when an assert fails.
 */
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.ServiceModel.Web;
using System.Text;
using System.Web.Script.Serialization;
using Xunit;
using ZXing;

namespace WcfFrimsLibrary.Tests
{
    /// <summary>
    /// The service as its host opens it, called over HTTP.
    /// </summary>
    public class ServiceTests
    {
        [Fact]
        public void HostServesJsonRawAndImageOperations()
        {
            // Binding to port 0 lets the system pick a free port. The listener is stopped again
            // before the host takes that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string baseAddress = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();

            TestUser user = Db.NewUser();
            WebServiceHost host = FrimsHost.Program.Open(baseAddress);
            try
            {
                using (HttpClient http = new HttpClient())
                {
                    JavaScriptSerializer json = new JavaScriptSerializer();
                    StringContent body = new StringContent("{\"Pin\":\"" + user.Pin + "\"}", Encoding.UTF8, "application/json");
                    // Blocking on .Result keeps the test synchronous. The reply body is a
                    // serialized Result.
                    Result result = json.Deserialize<Result>(http.PostAsync(baseAddress + "GetDeviceInfo", body).Result.Content.ReadAsStringAsync().Result);
                    Assert.Equal("OK", result.Title);
                    Assert.Contains("\"assetid\":\"" + user.AssetId + "\"", result.Detail[0]);

                    ByteArrayContent png = new ByteArrayContent(TestImages.Png(TestImages.Code(BarcodeFormat.CODE_128, "12345678")).ToArray());
                    png.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("image/png");
                    result = json.Deserialize<Result>(http.PostAsync(baseAddress + "SendFile", png).Result.Content.ReadAsStringAsync().Result);
                    Assert.Equal("OK", result.Title);
                    // SendFile replies with the path of the saved file, which the test deletes
                    // afterwards.
                    Assert.True(File.Exists(result.Detail[0]));
                    File.Delete(result.Detail[0]);

                    // The returned image decodes to the requested code followed by "-".
                    using (Stream image = http.GetStreamAsync(baseAddress + "GetBarCode?code=12345678").Result)
                    using (Bitmap bitmap = new Bitmap(image))
                        Assert.Equal("12345678-", TestImages.Decode(bitmap));
                }
            }
            finally
            {
                host.Close();
            }
        }
    }
}
