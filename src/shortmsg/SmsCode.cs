/*
 * Handles encrypted notice codes exchanged with a phone. Each code decrypts to comma-separated
 * fields ending in a digit string, and that string's digit sum must equal the len the caller sends
 * with it. InsertRecord takes a two-field code (phone, digits), checks that the phone belongs to a
 * known user, and stores a new SmsRecord row. SendRecord takes a three-field code (phone, record
 * ID, digits) and returns a fresh three-field code plus its digit sum. That is the same format
 * SmsInfo.GetRecord decodes.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Text;
using WcfFrimsLibrary.devicedata;
using Encryption;

namespace WcfFrimsLibrary.shortmsg
{
	public class SmsCode
	{
		public Result InsertRecord(String code, String tid, String info, int len)
		{
			Result retObj = null;
			String err = "OK";
			String aphone;

			// Decode leaves aphone at "0" and returns a message other than OK when the code is
			// malformed or its checksum fails.
			err = Decode(code, len, out aphone);
			if (err != "OK")
			{
				retObj = new Result();
				retObj.Title = "Error";
				retObj.Detail.Add(err);

				return retObj;
			}

			BasicUserInfo userObj;
			// CheckUser returns null when the phone maps to a user, so any non-null value is the
			// error to send back.
			retObj = CheckUser(aphone, out userObj);
			if (retObj != null)
				return retObj;

			retObj = InsertRecord(aphone, userObj.Asset_ID, tid, info);

			return retObj;
		}

		public Result SendRecord(String code, int len)
		{
			Result retObj;
			String err = "OK";
			String aphone;
			String aid;

			err = Decode(code, len, out aphone, out aid);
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

			int sum;
			// The new code keeps the same phone and record ID with five new characters; the
			// returned sum is what the client must send as len when it uses the code.
			String outCode = GetSendCode(aphone, aid, out sum);
			if (err != "OK")
			{
				retObj = new Result();
				retObj.Title = "Error";
				retObj.Detail.Add(err);

				return retObj;
			}

			retObj = new Result();
			retObj.Detail.Add(outCode);
			retObj.Detail.Add(sum.ToString());

			return retObj;
		}

		private String Decode(String code, int len, out String aphone)
		{
			String err = "OK";
			aphone = "0";

			Encryption.Keys.Key key = new Encryption.Keys.Key();
			String str = key.Decryption(512, code);
			// A decrypted string with no comma cannot hold the two fields. Exactly two parts are
			// required, so a phone value that itself contains a comma is refused too.
			if (str.IndexOf(",") == -1)
			{
				err = "Error: wrong code";
				return err;
			}
			String[] retAry = str.Split(',');
			if (retAry.Length != 2)
			{
				err = "Error: wrong code";
				return err;
			}

			// Example: a trailing field of "4052" passes only with len 11.
			if (!Utilities.CheckSum(retAry[1], len))
			{
				err = "Error: wrong code";
				return err;
			}

			aphone = retAry[0];

			return err;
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

		private String GetSendCode(String aphone, String rid, out int sum)
		{
			String outStr = "";

			RandomNumber num = new RandomNumber();
			// GetSum ignores non-digits, so sum is the total of the digits in code; 30127 gives
			// 13.
			String code = num.GetLessTenNumsString(5);
			sum = Utilities.GetSum(code);

			StringBuilder sb = new StringBuilder(5);
			sb.Append(aphone);
			sb.Append(",");
			sb.Append(rid);
			sb.Append(",");
			sb.Append(code);
			String instr = sb.ToString();
			
			Encryption.Keys.Key key = new Encryption.Keys.Key();
			outStr = key.Encryption(512, instr);
			return outStr;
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

		private Result InsertRecord(String aphone, String aid, String tid, String info)
		{
			Result retObj = null;

			String nowStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

			// Each string value goes through SqlText, which doubles any apostrophe so it stays
			// inside its quoted literal. NoticeCnt starts at 0 and AddDate uses server local time.
			String sql = "INSERT INTO Brims.dbo.SmsRecord " +
							"(Asset_ID, Asset_Phone, NoticeCnt, NoticeType, NoticeInfo, AddDate) VALUES " +
							"('" + SqlText(aid) + "', '" + SqlText(aphone) + "', '" + 0.ToString() + "', '" + SqlText(tid) + "', '" + SqlText(info) + "', '" + nowStr + "')";

			String err = null;
			DataProMs dbMs = new DataProMs();
			long val;
			err = dbMs.InsertData(ConfigurationManager.ConnectionStrings["frims_data"].ConnectionString, sql, out val);
			if (err != null)
			{
				retObj = new Result();
				retObj.Title = "Error";
				retObj.Detail.Add(err);
				return retObj;
			}
			// A value of 0 from InsertData is treated as no row inserted; any other value is
			// returned as the only detail.
			if (val == 0)
			{
				retObj = new Result();
				retObj.Title = "Error";
				retObj.Detail.Add("Cannot Insert Data into DB.");
				return retObj;
			}

			String outStr = val.ToString() ?? "";

			retObj = new Result();
			retObj.Detail.Add(outStr);

			return retObj;
		}

		private static String SqlText(String value)
		{
			return value == null ? "" : value.Replace("'", "''");
		}
	}
}
