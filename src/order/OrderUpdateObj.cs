/*
 * Holds one parsed order update: header fields as text, the update time as a DateTime, a save flag
 * and the submit lines.
 */
using System;
using System.Collections.Generic;

namespace WcfFrimsLibrary.order
{
    public class OrderUpdateObj
    {
        public string id;
        public string status;
        public string arrived;
        public string completed;
        public string departed;
        public DateTime updatetime;
        public string departid;
        public string orderno;
        public string seqid;

        public string type;

        /// <summary>
        /// Set to 1 by SaveStatus once the order's status statement has run or been skipped.
        /// </summary>
        public int updated = 0;

        public List<SubmitDatas> datas = new List<SubmitDatas>();
    }
}
