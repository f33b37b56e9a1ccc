/*
 * Holds one mockup upload decoded from JSON by ProInfoProcess.UploadMockup; the constructor makes
 * the two time fields empty, so JSON that omits them leaves "" rather than null.
 */
using System;
using System.Data.Odbc;
using System.Data.SqlClient;

namespace WcfFrimsLibrary.podinfo
{
    public class MockupObject
    {
        public string ProNo { get; set; }
        public string Exception { get; set; }
        public string Note { get; set; }
        public string Receiver { get; set; }
        public string SignPath { get; set; }
        public string ArriveTime { get; set; }
        public string DepartTime { get; set; }

        public MockupObject ()
        {
            ArriveTime = "";
            DepartTime = "";
        }
    }

}
