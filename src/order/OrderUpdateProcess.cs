/*
 * Passes raw order-update text and the current user to a new DBOrderUpdateStatus for each call.
 * Upload uses UpdateStatus, UploadAll uses UpdateStatusTogether, and the list each returns is
 * passed back unchanged.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace WcfFrimsLibrary.order
{
    public class OrderUpdateProcess
    {
        /// <summary>
        /// This is the only state, and it is handed to each DBOrderUpdateStatus.
        /// </summary>
        private BasicUserInfo userObj;

        public OrderUpdateProcess(BasicUserInfo userObj)
        {
            this.userObj = userObj;
        }

        public List<String> Upload(String data1)
        {
            DBOrderUpdateStatus dbs = new DBOrderUpdateStatus(userObj);
            List<String> list = dbs.UpdateStatus(data1);

            return list;
        }

        /// <summary>
        /// Same as Upload, but sends the whole data through UpdateStatusTogether.
        /// </summary>
        public List<String> UploadAll(String data1)
        {
            DBOrderUpdateStatus dbs = new DBOrderUpdateStatus(userObj);
            List<String> list = dbs.UpdateStatusTogether(data1);

            return list;
        }


    }
}
