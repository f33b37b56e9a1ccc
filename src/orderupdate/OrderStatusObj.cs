/*
 * Carries one order's status as JSON-bound strings; GetUploadStatusSql reads OrderId, Status and
 * the three date fields, whose numbers GetDateString converts.
 */
using System;

namespace WcfFrimsLibrary.orderupdate
{
    public class OrderStatusObj
    {
        public String OrderId { get; set; }
        public String Arrived { get; set; }
        public String Completed { get; set; }
        public String Departed { get; set; }
        public String Status { get; set; }
        public String UpdateTime { get; set; }
        public String DepartId { get; set; }
        public String OrderNo { get; set; }
        public String SeqId { get; set; }
        public String Type { get; set; }
    }
}
