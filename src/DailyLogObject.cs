using System;

namespace WcfFrimsLibrary
{
    /// <summary>
    ///  Daily Log Object: one entry of the driver's daily log, LogTime in Java epoch milliseconds.
    /// </summary>
    public class DailyLogObject
    {
        public long AssetId;
        public int DltId;
        public Int64 LogTime;
        public string Note;
    }
}
