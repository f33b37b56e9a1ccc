/*
 * Deserializes JSON text into order status and order submit objects, single or as lists, with
 * JavaScriptSerializer. Every method turns any exception into a null return, so callers treat null
 * as bad input.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Script.Serialization;

namespace WcfFrimsLibrary.orderupdate
{
    public class OrderDataEx
    {
        public OrderStatusObj GetOrderStatusObj(string data)
        {
            try
            {
                JavaScriptSerializer json = new JavaScriptSerializer();
                // Properties are filled from JSON members of the same name; a new serializer is
                // made on each call, so no state is shared.
                OrderStatusObj obj = json.Deserialize<OrderStatusObj>(data);

                return obj;
            }
            catch
            {
                return null;
            }
        }

        public List<OrderStatusObj> GetOrderStatusList(string data)
        {
            try
            {
                JavaScriptSerializer json = new JavaScriptSerializer();
                // A JSON null literal also returns null and is reported by callers like malformed
                // text.
                List<OrderStatusObj> list = json.Deserialize<List<OrderStatusObj>>(data);

                return list;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Same pattern for a single submit record; any exception gives null.
        /// </summary>
        public OrderSubmitObj GetOrderSubmitObj(string data)
        {
            try
            {
                JavaScriptSerializer json = new JavaScriptSerializer();
                OrderSubmitObj obj = json.Deserialize<OrderSubmitObj>(data);

                return obj;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// List form used by the submit uploads; null on any failure.
        /// </summary>
        public List<OrderSubmitObj> GetOrderSubmitList(string data)
        {
            try
            {
                JavaScriptSerializer json = new JavaScriptSerializer();
                List<OrderSubmitObj> list = json.Deserialize<List<OrderSubmitObj>>(data);

                return list;
            }
            catch
            {
                return null;
            }
        }
    }
}
