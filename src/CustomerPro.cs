namespace WcfFrimsLibrary
{
    /// <summary>
    /// Customer processing; its callers only create it.
    /// </summary>
    public class CustomerPro
    {
    }
}
