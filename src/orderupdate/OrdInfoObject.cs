/*
 * Identifies an order by department, order number, sequence id and order type, all held as text.
 */
using System;

namespace WcfFrimsLibrary.orderupdate
{
    public class OrdInfoObject
    {
        public String DepartId { get; set; }
        public String Orderno { get; set; }
        public String SeqId { get; set; }
        public String OrderType { get; set; }

        public OrdInfoObject() 
        { 
        }
    }
}
