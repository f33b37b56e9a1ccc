/*
 * Sends one HTML email with a fixed subject to a single recipient over SMTP on port 587 with SSL,
 * signing in as the sender with a password read from the SmsMailPassword app setting. It returns
 * null when the send succeeds and the exception message when it fails, so callers test the
 * returned string instead of catching.
 */
using System;
using System.Net;
 
namespace WcfFrimsLibrary
{
 
    public class EmailProcess
    {
        public static string SendEmail(string mToAddress, string mBody)
        {
            string mError = null;
            //define the sender and recipeinets
            System.Net.Mail.MailMessage msg = new System.Net.Mail.MailMessage();
            msg.From = new System.Net.Mail.MailAddress("Frims_sms_service@mail.example", "Frims_sms_service");
            msg.Subject = "Test Mail";
            msg.Body = mBody;
            msg.IsBodyHtml = true;
 
            System.Net.Mail.SmtpClient smtpClient = new System.Net.Mail.SmtpClient();
            smtpClient.UseDefaultCredentials = false;
            smtpClient.Credentials = new System.Net.NetworkCredential("Frims_sms_service@mail.example", System.Configuration.ConfigurationManager.AppSettings["SmsMailPassword"]);
            smtpClient.Port = 587;
            smtpClient.Host = "smtp.office365.com";
            smtpClient.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod. Network;
            smtpClient.EnableSsl = true;
            try
            {
                // Adding the recipient inside the try turns a malformed or empty address into a
                // returned message rather than a thrown exception.
                msg.To.Add(new System.Net.Mail.MailAddress(mToAddress));
                smtpClient.Send(msg);
            }
            catch (Exception ex)
            {
                mError = ex.Message;
            }
            finally
            {
                msg.Dispose();
                smtpClient.Dispose();
            }

            return mError;
        }
    }
}
