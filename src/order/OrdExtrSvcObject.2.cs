using System.Data.Odbc;

namespace WcfFrimsLibrary.order
{
    public class OrdExtrSvcObject
    {
        public string OrderId { get; set; }
        public string Tailgate { get; set; }
        public string Pomp_truck { get; set; }
        public string Private_residence { get; set; }
        public string Inside_pd { get; set; }
        public string Detention_driver { get; set; }
        public string Lumper_charge { get; set; }
    }
}
