/*
 * Holds an order id and its data string as settable text properties.
 */
using System.Data.Odbc;

namespace WcfFrimsLibrary.order
{
    class OrdExtrSvcUploadData
    {
        public string ordid { get; set; }
        public string data { get; set; }
    }
}
