/*
 * Parsed form of one comma-separated order update line, filled by GetOrderUpdateObj. updatetime
 * comes from the millisecond field. departid, orderno, seqid and type stay null when the line is
 * short.
 */
using System;
using System.Collections.Generic;

namespace WcfFrimsLibrary.orderupdate
{
    public class OrderUpdateObj
    {
        public String id;
        public String status;
        public String arrived;
        public String completed;
        public String departed;
        public DateTime updatetime;
        public String departid;
        public String orderno;
        public String seqid;
        public String type;
        /// <summary>
        /// Starts as an empty list, so items can be added without a null check.
        /// </summary>
        public List<SubmitDatas> datas = new List<SubmitDatas>();
        public OrderUpdateObj()
        {
        }
    }
}
