/*
 * Two services over ShortMessageMng rows. SmsMngPro returns the phone, email and body of one row
 * as JSON, after the same decrypted user lookup the selection list service uses. SmsMngSend turns
 * a comma-separated phone list into mail addresses at a fixed carrier domain. It then loads the
 * SMTP host, sender and body from the row named by para and sends one message to all of them. Its
 * three fields start with fixed defaults that GetMessageInfo overwrites, so the lookup must
 * succeed before SendEmail runs.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Encryption.Keys;
using System.Net.Mail;

namespace WcfFrimsLibrary.shortmsg
{
	// Call GetSmsMng
	public class SmsMngObj
	{
		public String Phone;
		public String Email;
		public String Body;
	}

	public class SmsMngPro
	{
		/// <summary>
		/// Decrypts data and requires at least one row from GetUserInfo before it reads the message
		/// row; any other outcome returns an Error result.
		/// </summary>
		public Result GetSmsMng(String data, String para)
		{
			Result retObj = new Result();
			if (String.IsNullOrEmpty(data) || String.IsNullOrEmpty(para))
			{
				retObj.Title = "Error";
				retObj.Detail.Add("Input Data is null or empty.");
			}
			else
			{
				Key key = new Key();
				String str = key.Decryption(256, data);

				String err = null;
				DataProMs dbObj = new DataProMs();
				DataTable retData;
				err = dbObj.GetUserInfo(str, out retData);
				if (err != null)
				{
					retObj.Title = "Error";
					retObj.Detail.Add(err);
					return retObj;
				}

				if (retData == null || retData.Rows.Count == 0)
				{
					retObj.Title = "Error";
					retObj.Detail.Add("Permission Denied.");
					return retObj;
				}
				retObj = GetSmsMng(para);
			}
			return retObj;
		}

		private Result GetSmsMng(String para)
		{
			Result retObj = new Result();

			long paraId;
			// Only a parsed Int64 is appended to the query, so para cannot add SQL text.
			if (!Int64.TryParse(para, out paraId))
			{
				retObj.Title = "Error";
				retObj.Detail.Add("No Select Data for paramerter.");
				return retObj;
			}

			String sql = "SELECT Phone, Email, Body FROM Brims.dbo.ShortMessageMng WHERE ID=" + paraId;

			String err = null;
			DataProMs dbObj = new DataProMs();
			DataTable retData;
			err = dbObj.GetData(ConfigurationManager.ConnectionStrings["frims_data"].ConnectionString, sql, out retData);
			if (err != null)
			{
				retObj.Title = "Error";
				retObj.Detail.Add("The DB operation error.");
				return retObj;
			}

			if (retData == null || retData.Rows.Count == 0)
			{
				retObj.Title = "Error";
				retObj.Detail.Add("No Select Data for paramerter.");
				return retObj;
			}

			retObj.Title = "OK";
			foreach (System.Data.DataRow dr in retData.Rows)
			{
				SmsMngObj obj = GetSmsMng(dr);
				String jsonStr = getJsonData(obj);

				retObj.Detail.Add(jsonStr);
			}

			return retObj;
		}

		private SmsMngObj GetSmsMng(System.Data.DataRow dr)
		{
			SmsMngObj obj = new SmsMngObj();
			obj.Phone = dr["Phone"].ToString().TrimEnd();
			obj.Email = dr["Email"].ToString().TrimEnd();
			obj.Body = dr["Body"].ToString().TrimEnd();

			return obj;
		}

		private String getJsonData(SmsMngObj obj)
		{
			System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
			String jsonStr = serializer.Serialize(obj);

			return jsonStr;
		}
	}



	public class SmsMngSend
	{
		/// <summary>
		/// Per-instance state holding the SMTP host, sender and body, replaced by the row's values
		/// once GetMessageInfo finds the message.
		/// </summary>
		private String Url = "smtp.example";
		private String FromEmail = "notice@mail.example";
		private String Body = "Test";

		public Result Process(String phones, String para)
		{
			Result retObj = new Result();
			// phones must be non-null; the address list is built before the message lookup.
			List<String> toList = GetToList(phones);

			String err = GetMessageInfo(para);
			if (err != null)
			{
				retObj.Title = "Error";
				retObj.Detail.Add("The DB operation error.");
				retObj.Detail.Add(err);
				return retObj;
			}

			// Failure is judged by err rather than by the returned flag; the subject is always
			// Message.
			bool sendSuccess = SendEmail(toList, FromEmail, "Message", Body, out err);
			if (err != null)
			{
				retObj.Title = "Error";
				retObj.Detail.Add("The Send Email error.");
				retObj.Detail.Add(err);
				return retObj;
			}

			retObj.Detail.Add("OK");
			return retObj;
		}

		/// <summary>
		/// Keeps the last 10 characters of each entry and appends the carrier domain, so
		/// 11234567890 becomes 1234567890 at that domain. An empty entry, as in "a,,b", gives an
		/// address with no local part, and SendEmail then fails.
		/// </summary>
		private List<String> GetToList(String phones)
		{
			List<String> lst = new List<String>();
			String[] aryPhone = phones.Split(',');

			foreach (String cell in aryPhone)
			{
				String address = cell;
				if (cell.Length > 10)
				{
					address = cell.Substring(cell.Length - 10);
				}
				address += "@txt.bell.ca";
				lst.Add(address);
			}

			return lst;
		}

		private String GetMessageInfo(String para)
		{
			String err = null;

			long paraId;
			if (!Int64.TryParse(para, out paraId))
			{
				err = "No registered message.";
				return err;
			}

			String sql = "SELECT Url, Email, Body FROM Brims.dbo.ShortMessageMng WHERE ID=" + paraId;
			
			DataProMs dbObj = new DataProMs();
            DataTable retData;
			err = dbObj.GetData(ConfigurationManager.ConnectionStrings["frims_data"].ConnectionString, sql, out retData);
			if (err != null)
			{
                return err;
			}

			// With no row the fields stay unchanged and an error is returned, which stops Process
			// before anything is sent.
			if (retData == null || retData.Rows.Count == 0)
			{
				err = "No registered message.";
			}
            else
            {
                Url = retData.Rows[0]["Url"].ToString().TrimEnd();
                FromEmail = retData.Rows[0]["Email"].ToString().TrimEnd();
                Body = retData.Rows[0]["Body"].ToString().TrimEnd();
            }

			return err;
		}

		private bool SendEmail(List<String> toList, String from, string strSubject, string strBody, out String mErr)
		{
			bool blSuccess = false;
			mErr = null;
			MailMessage mailmsg = null;

			try
			{
				mailmsg = new MailMessage();
				mailmsg.From = new MailAddress(from);

				foreach (String to in toList)
				{
					mailmsg.To.Add(new MailAddress(to));
				}

				// A fixed blind-copy recipient is added to every message.
				mailmsg.Bcc.Add(new MailAddress("notice@mail.example"));

				mailmsg.Subject = strSubject;
				mailmsg.Body = strBody;

				using (SmtpClient smtpClient = new SmtpClient(Url))
					smtpClient.Send(mailmsg);

				// Waits 200 ms after the send before reporting success.
				System.Threading.Thread.Sleep(200);

				blSuccess = true;
			}
			catch (Exception e)
			{
				mErr = "Error - Send Email with Attach File : " + e.Message;
			}
			finally
			{
				// The message is disposed on both paths; the SmtpClient is disposed by its using
				// block.
				if (mailmsg != null)
					mailmsg.Dispose();
			}

            return blSuccess;
		}
	}
}
