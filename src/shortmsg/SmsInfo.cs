/*
 * Lets a phone fetch the notice that a record ID points to. GetRecord decrypts a three-field code
 * (phone, record ID, digits), checks the digit sum against len, and confirms the phone belongs to
 * a known user. It then reads NoticeType and NoticeInfo from the SmsRecord row that matches the
 * ID, that user's asset ID and the phone. Every outcome of the lookup, error or success, is
 * written back to the row's NoticeStatus through UpdateStatus.
 */
using System;
using System.Configuration;
using System.Data;

namespace WcfFrimsLibrary.shortmsg
{
	public class SmsInfo
	{
		public Result GetRecord(String code, int len)
		{
			Result retObj;
			String err = "OK";
			String aphone;
			String rid;

			err = Decode(code, len, out aphone, out rid);
			if (err != "OK")
			{
				retObj = new Result();
				retObj.Title = "Error";
				retObj.Detail.Add(err);

				return retObj;
			}

			BasicUserInfo userObj;
			retObj = CheckUser(aphone, out userObj);
			if (retObj != null)
				return retObj;

			// The user's Asset_ID is part of the filter, so a record stored under a different
			// asset ID is not found with this phone.
			retObj = GetSmsRecord(rid, userObj.Asset_ID, aphone);

			return retObj;
		}

		private String Decode(String code, int len, out String aphone, out String rid)
		{
			String err = "OK";
			aphone = "0";
			rid = "0";

			Encryption.Keys.Key key = new Encryption.Keys.Key();
			String str = key.Decryption(512, code);
			if (str.IndexOf(",") == -1)
			{
				err = "Error: wrong code";
				return err;
			}
			String[] retAry = str.Split(',');
			if (retAry.Length != 3)
			{
				err = "Error: wrong code";
				return err;
			}

			if (!Utilities.CheckSum(retAry[2], len))
			{
				err = "Error: wrong code";
				return err;
			}

			aphone = retAry[0];
			rid = retAry[1];

			return err;
		}

		private Result CheckUser(String cellno, out BasicUserInfo userObj)
		{
			String err = null;
			DataProMs dbObj = new DataProMs();
			userObj = null;
			err = dbObj.GetUserInfo(cellno, out userObj);
			if (err != null)
			{
				Result result = new Result();
				result.Title = "Error";
				result.Detail.Add(err);
				return result;
			}

			if (userObj == null)
			{
				Result result = new Result();
				result.Title = "Error";
				result.Detail.Add("Permission Denied.");
				return result;
			}

			return null;
		}

		private Result GetSmsRecord(String rid, String aid, String aphone)
		{
			Result retObj = null;

			// All three values must match. SqlText doubles apostrophes so each value stays inside
			// its quoted literal.
			String sql = "SELECT NoticeType, NoticeInfo FROM Brims.dbo.SmsRecord " +
							"WHERE ID='" + SqlText(rid) + "' AND Asset_ID='" + SqlText(aid) + "' AND Asset_Phone='" + SqlText(aphone) + "'";

			String err = null;
			DataTable retData;
			DataProMs dbObj = new DataProMs();
			err = dbObj.GetData(ConfigurationManager.ConnectionStrings["frims_data"].ConnectionString, sql, out retData);
			if (err != null)
			{
				retObj = new Result();
				retObj.Title = "Error";
				retObj.Detail.Add(err);

				UpdateStatus(rid, err);

				return retObj;
			}

			if (retData == null || retData.Rows.Count == 0)
			{
				retObj = new Result();
				retObj.Title = "Error";
				retObj.Detail.Add("Wrong Notice.");

				UpdateStatus(rid, "Wrong Notice.");

				return retObj;
			}

			// Only the first matching row is used; NoticeInfo has trailing spaces trimmed, while
			// NoticeType is taken as stored.
			SmsRecord infoObj = new SmsRecord();
			infoObj.NoticeType = retData.Rows[0]["NoticeType"].ToString();
			infoObj.NoticeInfo = retData.Rows[0]["NoticeInfo"].ToString().TrimEnd();

			System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
			String jsonStr = serializer.Serialize(infoObj);

			retObj = new Result();
			retObj.Detail.Add(jsonStr);

			// The status is marked only after the JSON is built, and the outcome of the update
			// does not change the returned result.
			UpdateStatus(rid, "fetched by phone");

			return retObj;
		}

		/// <summary>
		/// Stores at most 50 characters of info together with the current local time; a
		/// 70-character database error is cut to its first 50. The SetData return value is not
		/// checked.
		/// </summary>
		private void UpdateStatus(String rid, String info)
		{
			String nowStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
			String ninfo = info;
			if (info.Length > 50)
				ninfo = info.Substring(0, 50);

			String sql = "UPDATE Brims.dbo.SmsRecord " +
							"SET NoticeStatus='" + SqlText(ninfo) + "', UpdateDate='" + nowStr + "' " +
							"WHERE ID='" + SqlText(rid) + "'";

			DataProMs dbObj = new DataProMs();
			dbObj.SetData(ConfigurationManager.ConnectionStrings["frims_data"].ConnectionString, sql);
		}

		private static String SqlText(String value)
		{
			return value == null ? "" : value.Replace("'", "''");
		}
	}
}
