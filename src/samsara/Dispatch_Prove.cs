/*
 * A dispatch job as returned by the service inside a Route_Prove. It has the stop fields of
 * Dispatch_Apply plus the ids, job state, timestamps and viewer link filled in by the service, and
 * the documents attached to the job. Property names are the JSON keys.
 */
using System.Collections.Generic;
namespace WcfFrimsLibrary.samsara
{
    public class Dispatch_Prove
    {
        public string id { get; set; }
        public string group_id { get; set; }
        public string driver_id { get; set; }
        public string vehicle_id { get; set; }
        public string arrived_at_ms { get; set; }
        public string completed_at_ms { get; set; }
        public string dispatch_route_id { get; set; }
        public string en_route_at_ms { get; set; }
        public string estimated_arrival_ms { get; set; }
        public string fleet_viewer_url { get; set; }
        public string job_state { get; set; }
        public string skipped_at_ms { get; set; }
        public string destination_address { get; set; }
        public string destination_address_id { get; set; }
        public string destination_lat { get; set; }
        public string destination_lng { get; set; }
        public string destination_name { get; set; }
        public string notes { get; set; }
        public string scheduled_arrival_time_ms { get; set; }
        public string scheduled_departure_time_ms { get; set; }
        public List<Document> documents { get; set; }
    }

    /// <summary>
    /// Keeps only the id of an attached document and of its driver; driverId is the one camelCase
    /// key here.
    /// </summary>
    public class Document
    {
        public string id { get; set; }
        public string driverId { get; set; }
    }

}
