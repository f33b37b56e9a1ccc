/*
 * Parses JSON text with JavaScriptSerializer into OrdExtrSvcObject, or into lists of
 * OrdExtrSvcObject, OrdExtrSvcItemObject or OrdExtrSvcDataObject. Every method catches any
 * exception and returns null instead. A null return therefore covers null input, malformed JSON, a
 * shape that does not fit the target type, and a JSON null literal alike, so callers must check
 * for null.
 */
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace WcfFrimsLibrary.order
{
    public class DataConvert
    {
        public OrdExtrSvcObject GetOrdExtrSvcObject(string data)
        {
            try
            {
                System.Web.Script.Serialization.JavaScriptSerializer serializer = new JavaScriptSerializer();
                OrdExtrSvcObject res = serializer.Deserialize<OrdExtrSvcObject>(data);
                return res;
            }
            catch
            {
                // The exception itself is discarded; the caller only sees null.
                return null;
            }
        }
        public List<OrdExtrSvcObject> GetOrdExtrSvcList(string data)
        {
            try
            {
                System.Web.Script.Serialization.JavaScriptSerializer serializer = new JavaScriptSerializer();
                // An empty JSON array yields an empty list rather than null, so it can be told
                // apart from a failed parse.
                List<OrdExtrSvcObject> res = serializer.Deserialize<List<OrdExtrSvcObject>>(data);
                return res;
            }
            catch
            {
                return null;
            }
        }
        public List<OrdExtrSvcItemObject> GetOrdExtrSvcItemList(string data)
        {
            try
            {
                System.Web.Script.Serialization.JavaScriptSerializer serializer = new JavaScriptSerializer();
                List<OrdExtrSvcItemObject> res = serializer.Deserialize<List<OrdExtrSvcItemObject>>(data);
                return res;
            }
            catch
            {
                return null;
            }
        }
        public List<OrdExtrSvcDataObject> GetOrdExtrSvcDataObjectList(string data)
        {
            try
            {
                System.Web.Script.Serialization.JavaScriptSerializer serializer = new JavaScriptSerializer();
                List<OrdExtrSvcDataObject> res = serializer.Deserialize<List<OrdExtrSvcDataObject>>(data);
                return res;
            }
            catch
            {
                return null;
            }
        }

  } //End
}
