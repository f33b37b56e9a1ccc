/*
 * One destination stop in a Route_Apply request; each value, coordinates and millisecond times
 * included, is held as a string, and the property names are the JSON keys.
 */
namespace WcfFrimsLibrary.samsara
{
    public class Dispatch_Apply
    {
        public string destination_address { get; set; }
        public string destination_address_id { get; set; }
        public string destination_lat { get; set; }
        public string destination_lng { get; set; }
        public string destination_name { get; set; }
        public string notes { get; set; }
        public string scheduled_arrival_time_ms { get; set; }
        public string scheduled_departure_time_ms { get; set; }
    }
}
