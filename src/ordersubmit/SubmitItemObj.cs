/*
 * One order-submit form item built from a database row. Each value is the column text with
 * trailing spaces removed. OSI_OrderType decides which JSON group the item is placed in.
 */
using System;

namespace WcfFrimsLibrary.ordersubmit
{
    public class SubmitItemObj
    {
        public String OSI_ID { get; set; }
        public String OSI_Tag { get; set; }
        public String OSI_DisplayName { get; set; }
        public String OSI_OrderType { get; set; }
        public String OSI_DisplayValue { get; set; }
        public String OSI_SeqNo { get; set; }
        public String OSI_Mandatory { get; set; }
        public String OSI_ItemType { get; set; }
        public String OSI_ItemList { get; set; }

        public SubmitItemObj()
        {
        }
    }
}
