/*
 * Plain field holder for one uploaded scan record, returned by DataPro.GetOrdDataObj and passed
 * whole to DataProMs.SaveOrderPickupScanPro from Process.UploadOrdData; it has no behaviour of its
 * own.
 */
using System;

namespace WcfFrimsLibrary
{
    /// <summary>
    ///  Ord Data Object
    /// </summary>
    public class OrdDataObject
    {
        public long AssetId;
        public long OrderId;
        public int OrdNo;
        public int OrdPcs;
        public int OrdWt;
        public int OrdSkid;
        public int DesTrm;
        public string DesTrmRrv;
        public string DesCity;
        public string Shipper;
        public string Consignee;
        public int Collect;
        public Int64 ScanTime;
        public int OrdDate;
        public int OrdTime;
        public string Updated;
        public string UpTime;
        public string Note;
    }
}
