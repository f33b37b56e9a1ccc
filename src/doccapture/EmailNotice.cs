/*
 * Mails a plain-text error notice for an asset to one fixed support address through a fixed SMTP
 * host, with the asset ID in the subject. Any failure while building or sending is swallowed, so
 * callers such as DocCapturePro keep their own error result. The message is disposed in finally
 * once created.
 */
using System.Data.Odbc;
using System.Web.Script.Serialization;
using System.Threading;
using System.Net.Mail;

namespace WcfFrimsLibrary.doccapture
{
    class EmailNotice
    {
        private const string URL = "mail.corp.example";

        private const string FAX = "@rcfax.com";

        private const string FROM = "alerts@logistics.example";

        private const string DISPLAY = "FRIMS Wcf Error";

        public static void Send(string assetId, string strBody)
        {
            MailMessage mail = null;
            try
            {
                mail = new MailMessage();
                mail.From = new MailAddress(FROM, DISPLAY);
                mail.To.Add(new MailAddress("support@itdesk.example"));
                mail.Subject = "FRIMS Wcf Error (AssetId: " + assetId + ")";
                mail.Body = strBody + "\n";
                using (var smtp = new SmtpClient(URL))
                    smtp.Send(mail);
                // Pauses 200 milliseconds after a successful send before returning.
                Thread.Sleep(200);
            }
            catch { }
            finally
            { 
                if(mail != null) mail.Dispose();
            }
        }
    }
}
