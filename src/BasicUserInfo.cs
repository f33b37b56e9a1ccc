namespace WcfFrimsLibrary
{
    /// <summary>
    /// The device user found by phone number: its asset, its customer and the phone on file.
    /// </summary>
    public class BasicUserInfo
    {
        public string Asset_ID { get; set; }
        public string Cust_ID { get; set; }
        public string Asset_Phone { get; set; }
    }
}
