/*
 * Has no fields or behaviour; it declares only a default constructor.
 */
namespace WcfFrimsLibrary.ordersubmit
{
    public class ItemListObject
    {
        public ItemListObject()
        {
        }
    }
}
