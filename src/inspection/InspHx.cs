/*
 * Inspection history upload: one shared header plus the per-item results, deserialized from JSON.
 */
using System.Collections.Generic;

namespace WcfFrimsLibrary.inspection
{
    public class InspHx
    {
        public InspHxHead InspHxHead { get; set; }
        public List<InspHxData> InspHxDataList { get; set; }

        public InspHx() 
        {
        }
    }
}
