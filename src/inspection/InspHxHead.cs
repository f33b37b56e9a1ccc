/*
 * Header shared by every item row of a history upload. InspHx_UtcTime is converted through getLong
 * and ConvertJavaMiliSecondToLocalDateTime for the local-time column.
 */
using System;

namespace WcfFrimsLibrary.inspection
{
    public class InspHxHead
    {
        public String Asset_ID { get; set; }   
        public String InspHx_Type { get; set; }   
        public String InspHx_UtcTime { get; set; }   
        public String Loc_Lat { get; set; }   
        public String Loc_Long { get; set; }   
        public String Trailer_No { get; set; } 

        public InspHxHead() 
        {
        }
    }
}
