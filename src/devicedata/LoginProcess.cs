/*
 * Logs a device in. The user name, password and token arrive encrypted and are decrypted with one
 * key object, then DataProMs.LoginCheck checks them and returns an error text or a table. On a
 * match, the asset's token rows are deleted, the new token is inserted and a history row is
 * written, each statement running only if the previous one succeeded. The reply carries OK in
 * Detail, or Error with one message.
 */
using System;
using System.Text;
using System.Data;

namespace WcfFrimsLibrary.devicedata
{
    public class LoginProcess
    {
        private int TOKEN_LEN = 6;
   
        public Result Login(string user, string pswd, string data)
        {
            Result res;
            if (string.IsNullOrEmpty(user) || 
                string.IsNullOrEmpty(pswd) || 
                string.IsNullOrEmpty(data))
            {
                res = new Result();
                res.Title = "Error";
                res.Detail.Add("Input Data contain null or empty.");
                return res;
            }
            
            Encryption.Keys.Key mKey = new Encryption.Keys.Key();
            string token = mKey.Decryption(256, data);
            string userId = mKey.Decryption(256, user);
            string password = mKey.Decryption(256, pswd);

            DataProMs mDataProObj = new DataProMs();
            DataTable dt;

            string err = mDataProObj.LoginCheck(userId, password, token, out dt);

            if (err != null)
            {
                res = new Result();
                res.Title = "Error";
                res.Detail.Add(err);
                return res;
            }
            
            // A missing or empty table is treated as a refused login.
            if (dt == null || dt.Rows.Count == 0)
            {
                res = new Result();
                res.Title = "Error";
                res.Detail.Add("Permission Denied.");
                return res;
            }

            // The user is in: the device's token replaces the old one and is added to the history.
            string assetId = dt.Rows[0]["Asset_ID"].ToString();
            // Trailing spaces are removed before the pin is stored in the history row.
            string pin = dt.Rows[0]["Asset_Pin"].ToString().TrimEnd();
            // Delete runs before insert so the asset ends with just this login's token row; a
            // failure at any step skips the rest, and earlier steps are not undone.
            err = mDataProObj.SetData(order.Constant.db_con, GetDeleteMngTokenSql(assetId));
            if (err == null)
                err = mDataProObj.SetData(order.Constant.db_con, GetInsertMngTokenSql(assetId, token));
            if (err == null)
                err = mDataProObj.SetData(order.Constant.db_con, GetInsertDevHistSql(assetId, pin, token));

            res = new Result();
            if (err != null)
            {
                res.Title = "Error";
                res.Detail.Add(err);
                return res;
            }
            res.Detail.Add("OK");
            return res;
        }

        /// <summary>
        /// Builds the history insert; LastUpdate is UTC time and Status is the literal 1, quoted
        /// like the other values.
        /// </summary>
        private string GetInsertDevHistSql(string asset_id, string pin, string token)
        {
            StringBuilder sql = new StringBuilder(16);
            sql.Append("insert into Brims.dbo.DevHist (Asset_ID, Pin, Token, LastUpdate, Status) values (");
            sql.Append("'"); sql.Append(asset_id); sql.Append("',");
            sql.Append("'"); sql.Append(pin); sql.Append("',");
            sql.Append("'"); sql.Append(token); sql.Append("',");
            sql.Append("'"); sql.Append(DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss")); sql.Append("',");
            sql.Append("'"); sql.Append(1); sql.Append("')");
            return sql.ToString();
        }

        /// <summary>
        /// Removes every token row of the asset.
        /// </summary>
        private string GetDeleteMngTokenSql(string asset_id)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("delete from Brims.dbo.MngToken where Asset_ID="); sql.Append("'"); sql.Append(asset_id); sql.Append("'");
            return sql.ToString();
        }

        private string GetInsertMngTokenSql(string asset_id, string token)
        {
            StringBuilder sql = new StringBuilder(16);
            sql.Append("insert into Brims.dbo.MngToken (Asset_ID, Token) values (");
            sql.Append("'"); sql.Append(asset_id); sql.Append("',");
            sql.Append("'"); sql.Append(token); sql.Append("')");
            return sql.ToString();
        }
    }
}
