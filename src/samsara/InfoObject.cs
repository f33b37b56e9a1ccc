/*
 * One SamsaraInfo row as text, filled by CreateRoute.GetInfoObject; Sent holds the flag column
 * that SetInfoFlag sets to 1.
 */
using System;


namespace WcfFrimsLibrary.samsara
{
    public class InfoObject
    {
        public string ID { get; set; }
        public string Company { get; set; }
        public string Order { get; set; }
        public string Type { get; set; }
        public string Contact { get; set; }
        public string Samsara_ID { get; set; }
        public string CreateDatetime { get; set; }
        public string UpdateDatetime { get; set; }
        public string Sent { get; set; }
    }
}
