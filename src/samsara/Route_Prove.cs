/*
 * The route as returned by the service, with the same fields as Route_Apply except that its jobs
 * are Dispatch_Prove entries carrying job state and documents. CreateRoute.GetRouteProve and
 * GetRouteProveString convert it to and from JSON.
 */
using System.Collections.Generic;

namespace WcfFrimsLibrary.samsara
{
    public class Route_Prove
    {
        public List<Dispatch_Prove> dispatch_jobs { get; set; }
        public string driver_id { get; set; }
        public string name { get; set; }
        public string notes { get; set; }
        public string scheduled_end_ms { get; set; }
        public string scheduled_meters { get; set; }
        public string scheduled_start_ms { get; set; }
        public string start_location_address { get; set; }
        public string start_location_address_id { get; set; }
        public string start_location_lat { get; set; }
        public string start_location_lng { get; set; }
        public string start_location_name { get; set; }
        public string trailer_id { get; set; }
        public string vehicle_id { get; set; }
    }
}
