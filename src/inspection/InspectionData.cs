/*
 * Defect and repair values for one inspection item on the truck and up to two trailers. Empty
 * trailer values are left out of the insert's column list.
 */
using System;

namespace WcfFrimsLibrary.inspection
{
    public class InspectionData
    {
        public String InspItem_ID { get; set; }
        public String Defect_Truck { get; set; }
        public String Repair_Truck { get; set; }
        public String Defect_Trailer1 { get; set; }
        public String Repair_Trailer1 { get; set; }
        public String Defect_Trailer2 { get; set; }
        public String Repair_Trailer2 { get; set; }

        public InspectionData() 
        {
        }
    }
}
