/*
 * Holds one order's extra-service flags and amounts as strings. OrdExtrSvcProcess maps each
 * property to a fixed item id from 1 to 6.
 */
using System;
using System.Web.Script.Serialization;

namespace WcfFrimsLibrary.order
{
    public class OrdExtrSvcObject
    {
        public String OrderId { get; set; }
        public String Tailgate { get; set; }
        public String Pomp_truck { get; set; }
        public String Private_residence { get; set; }
        public String Inside_pd { get; set; }
        public String Detention_driver { get; set; }
        public String Lumper_charge { get; set; }
    }
}
