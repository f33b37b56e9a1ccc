/*
 * Checks whether an encrypted caller token belongs to a known user. The token is decrypted to a
 * mail address and looked up through DataProMs.GetUserInfo. Every failure sets Title to "Error"
 * and gives one reason in Detail.
 */
using System;
using System.Data;

using Encryption.Keys;

using WcfFrimsLibrary.order;

namespace WcfFrimsLibrary.doccapture
{
    public class CheckPermission
    {
        public Result Check(String data)
        {
            Result reObj = new Result();
            if (String.IsNullOrEmpty(data))
            {
                reObj.Title = "Error";
                reObj.Detail.Add("Permission Denied.");
                return reObj;
            }
            else
            {
                Key key = new Key();
                // The first argument, 256, is passed to Decryption as given. An exception thrown
                // during decryption is not caught here, so it leaves Check.
                String userMail = key.Decryption(256, data);
                String msg = null;
                DataProMs prom = new DataProMs();
                DataTable dtb;
                msg = prom.GetUserInfo(userMail, out dtb);
                // GetUserInfo returns null on success and error text otherwise. That text is
                // passed on to the caller unchanged.
                if (msg != null)
                {
                    reObj.Title = "Error";
                    reObj.Detail.Add(msg);
                    return reObj;
                }
                // The lookup ran but found no row for the mail, so the caller gets the same
                // "Permission Denied." as for an empty token.
                if (dtb == null || dtb.Rows.Count == 0)
                {
                    reObj.Title = "Error";
                    reObj.Detail.Add("Permission Denied.");
                    return reObj;
                }
            }
            // Title stays "OK" from the start of Result; success adds the detail "OK".
            reObj.Detail.Add("OK");
            return reObj;
        }
    }
}
