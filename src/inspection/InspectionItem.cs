/*
 * One checklist item read from the InspectionItem table and sent to clients as a JSON string.
 */
using System;

namespace WcfFrimsLibrary.inspection
{
    public class InspectionItem
    {
        public long InspItem_ID { get; set; }
        public String ItemName { get; set; }
        public bool IncludeTrailer { get; set; }

        public InspectionItem() 
        {
        }
    }
}
