/*
 * Inspection upload payload: one shared parameter set plus the item rows inserted with it.
 */
using System.Collections.Generic;

namespace WcfFrimsLibrary.inspection
{
    public class InspectionInfo
    {
        public InspectionPara InspPara { get; set; }
        public List<InspectionData> InspDataList { get; set; }

        public InspectionInfo() 
        {
        }
    }
}
