/*
 * Carries one daily log type row as strings so it can be serialized to a JSON object.
 */
namespace WcfFrimsLibrary.order
{
    public class DailyLogTypeObject
    {
        public string Dlt_Id { get; set; }
        public string Dlt_Name { get; set; }
     
        public string Dlt_Status { get; set; }
        public string Dlt_Note { get; set; }
        public string Cust_Id { get; set; }
        public string Dlt_Name_Fr { get; set; }

    }
}
