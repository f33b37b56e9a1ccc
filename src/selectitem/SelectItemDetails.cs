/*
 * Returns the entries of one selection list as JSON strings to a permitted caller.
 * GetSelectItemData decrypts the data argument, looks it up through DataProMs.GetUserInfo, and
 * refuses the request unless a row comes back. Only then does GetSelectItem query SelectItemMng by
 * the numeric list ID in para. Each row is mapped to a SelectItemObj with trailing spaces trimmed
 * and serialized on its own, so the Result holds one JSON object per row.
 */
using System;
using System.Configuration;
using System.Data;
using Encryption.Keys;

namespace WcfFrimsLibrary.selectitem
{
	/// <summary>
	/// One selection entry as sent to clients; the field names become the JSON keys.
	/// </summary>
	public class SelectItemObj
	{
		public String DataName;
		public String NameEn;
		public String NameFr;
	}

	public class SelectItemPro
	{
		public Result GetSelectItemData(String data, String para)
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
				retObj = GetSelectItem(para);
			}
			return retObj;
		}

		private Result GetSelectItem(String para)
		{
			Result retObj = new Result();

            long paraId;
            // Only a value that parses as Int64 reaches the query, so the text appended to the SQL
            // is the number itself.
            if (!Int64.TryParse(para, out paraId))
            {
                retObj.Title = "Error";
                retObj.Detail.Add("No Select Data for paramerter.");
                return retObj;
            }

            String sql = "SELECT Data_Nm, Name_En,Name_Fr FROM Brims.dbo.SelectItemMng WHERE List_Id=" + paraId;

            String err = null;
            DataProMs dbObj = new DataProMs();
            DataTable retData;
            err = dbObj.GetData(ConfigurationManager.ConnectionStrings["frims_data"].ConnectionString, sql, out retData);
            if (err != null)
            {
                // The database error text is replaced by a generic message here, while
                // GetSelectItemData passes the user-lookup error through unchanged.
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
                SelectItemObj obj = GetSelectItem(dr);
                String jsonStr = getJsonData(obj);

                retObj.Detail.Add(jsonStr);
            }

			return retObj;
		}

		private SelectItemObj GetSelectItem(System.Data.DataRow dr)
		{
			SelectItemObj obj = new SelectItemObj();
			obj.DataName = dr["Data_Nm"].ToString().TrimEnd();
			obj.NameEn = dr["Name_En"].ToString().TrimEnd();
			obj.NameFr = dr["Name_Fr"].ToString().TrimEnd();

			return obj;
		}

		private String getJsonData(SelectItemObj obj)
		{
			System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
			String jsonStr = serializer.Serialize(obj);

			return jsonStr;
		}

	}
}
