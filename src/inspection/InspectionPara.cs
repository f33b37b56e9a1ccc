using System;

namespace WcfFrimsLibrary.inspection
{
    /// <summary>
    /// Values shared by every row of an inspection upload and copied into each inserted row.
    /// Record_UtcTime and Record_DateTime are stored as received. Empty trailer plates drop their
    /// columns from the insert.
    /// </summary>
    public class InspectionPara
    {
        public String Asset_ID { get; set; }
        public String Record_UtcTime { get; set; }
        public String Record_DateTime { get; set; }
        public String Location { get; set; }
        public String Loc_Lat { get; set; }
        public String Loc_Long { get; set; }
        public String Truck_Maker { get; set; }
        public String Truck_Plate { get; set; }
        public String Trailer1_Plate { get; set; }
        public String Trailer2_Plate { get; set; }
        public String Odometer_Read { get; set; }

        public InspectionPara() 
        {
        }
    }
}
