/*
 * Sends plain-text notices through the SMTP host in the URL constant, with a fixed sender address
 * and display name. Process mails a caller-chosen subject and body to the given to and cc lists
 * and reports the outcome as a bool, with the error in mErr. BadProcessNotice mails a fixed
 * support address about a corrupted captured image for a PRO number and only logs failures. Both
 * add the same blind copy, append a newline to the body, pause 200 ms after sending, log through
 * Log.WriteLog and dispose the message in finally.
 */
using System;
using System.Net.Mail;

using System.Text.RegularExpressions;
using System.Net.Security;
using System.Collections.Generic;
using System.Threading;

namespace WcfFrimsLibrary.samsara
{
    #region EMAIL CLASS

   

    public class Email
    {

        const string URL = "smtp.company.example";
        const string FAX = "@rcfax.com";
        const string FROM = "notice@company.example";
        const string DISPLAY = "COMPANY NOTICE";

        /// <summary>
        /// Returns true only once Send completes; a malformed address or a null list throws before
        /// Send and, like an SMTP failure, is caught, logged and reported in mErr.
        /// </summary>
        public bool Process(List<string> toList, List<string> ccList, string strSubject, string strBody, out string mErr)
        {
            bool bRet = false;
            mErr = null;
            MailMessage message = null;
            try
            {
                message = new MailMessage();
                message.From = new MailAddress(FROM, DISPLAY);
                Log.WriteLog("Email Address List:");
                foreach (string email in toList)
                {
                    message.To.Add(new MailAddress(email));
                    Log.WriteLog(email);
                }
                foreach (string email in ccList)
                {
                    message.CC.Add(new MailAddress(email));
                }
                message.Bcc.Add(new MailAddress("admin@company.example"));
                message.Subject = strSubject;
                message.Body = strBody + "\n";

                using (SmtpClient smtpClient = new SmtpClient(URL))
                    smtpClient.Send(message);
                Thread.Sleep(200);
                Log.WriteLog("Sending Eamil is OK.");
                bRet = true;
            }
            catch (System.Exception ex)
            {
                mErr = "Error - Send Email with Attach File : " + ex.Message;
                Log.WriteLog("Sending Eamil is NG.");
                Log.WriteLog(mErr);
            }
            finally
            {
                if (message != null)
                    message.Dispose();
            }
            return bRet;
        }

        /// <summary>
        /// Static and returns nothing, so a failed send is visible only in the log.
        /// </summary>
        public static void BadProcessNotice(string proNo, string srcFile)
        {
            string toEmail = "itsupport@company.example";
            string strSubject = "Image Capture Error (PRO # " + proNo + ") - File corrupted.";
            string strBody = "File Path: " + srcFile;
            MailMessage message = null;
            try
            {
                message = new MailMessage();
                message.From = new MailAddress(FROM, DISPLAY);
                Log.WriteLog("Email Address List:");

                message.To.Add(new MailAddress(toEmail));
                Log.WriteLog(toEmail);

                message.Bcc.Add(new MailAddress("admin@company.example"));
                message.Subject = strSubject;
                message.Body = strBody + "\n";

                using (SmtpClient smtpClient = new SmtpClient(URL))
                    smtpClient.Send(message);
                Thread.Sleep(200);

                Log.WriteLog("Eamil is sent to itsupport@company.example.");
            }
            catch (System.Exception ex)
            {
                Log.WriteLog("Error - Send Email to IT : " + ex.Message);
            }
            finally
            {
                if (message != null)
                    message.Dispose();
            }
        }


    }
    #endregion

}
