/*
 * One OrderSubmitData row keyed by OD_ID and OSI_ID, with value and numeric time as text.
 */
using System;

namespace WcfFrimsLibrary.orderupdate
{
    public class OrderSubmitObj
    {
        public String OD_ID { get; set; }
        public String OSI_ID { get; set; }
        public String OSD_Value { get; set; }
        public String OSD_UpateTime { get; set; }
    }
}
