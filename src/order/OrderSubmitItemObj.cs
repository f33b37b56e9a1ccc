/*
 * Holds a numeric id and a tag, defaulting to zero and an empty string.
 */
namespace WcfFrimsLibrary.order
{
    public class OrderSubmitItemObj
    {
        public long osiId = 0;
        public string osiTag = "";
     
    }
}
