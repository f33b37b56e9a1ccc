/*
 * Synchronous HTTP helpers: GetQuery issues a GET, and PostQuery posts a JSON body, each returning
 * the response text through an out parameter. A null return means success. A WebException,
 * including one raised for an error status code, becomes the returned message and leaves the out
 * value null.
 */
using System.Net;
using System.IO;
using System.Text;

namespace WcfFrimsLibrary.samsara
{
    public class HttpPro
    {
        public string GetQuery(string url, out string responseData)
        {
            string strErr = null;
            responseData = null;

            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);

            try
            {
                using (HttpWebResponse resp = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    using (StreamReader streamReader = new StreamReader(resp.GetResponseStream()))
                    {
                        responseData = streamReader.ReadToEnd();
                    }
                }
            }
            catch (System.Net.WebException we)
            {
                strErr = we.Message;
            }
            return strErr;
        }

        public string PostQuery(string url, string jsonContent, out string responseData)
        {
            string strErr = null;
            responseData = null;

            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);

            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "application/json";
            // The UTF-8 byte count equals what the default UTF-8 StreamWriter writes, even with
            // multi-byte characters; a null jsonContent throws here, outside the try.
            httpWebRequest.ContentLength = Encoding.UTF8.GetByteCount(jsonContent);

            try
            {
                using (StreamWriter streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    streamWriter.Write(jsonContent);
                    streamWriter.Flush();
                }
                using (HttpWebResponse resp = httpWebRequest.GetResponse() as HttpWebResponse)
                {
                    using (StreamReader streamReader = new StreamReader(resp.GetResponseStream()))
                    {
                        responseData = streamReader.ReadToEnd();
                    }
                }
            }
            catch (System.Net.WebException we)
            {
                strErr = we.Message;
            }
            return strErr;
        }
    }
}
