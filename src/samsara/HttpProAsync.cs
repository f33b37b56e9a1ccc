/*
 * Posts JsonContent to Url without blocking, through a chain of callbacks. PostQuery starts
 * fetching the request stream; GetRequestStreamCallback writes the UTF-8 body and starts the
 * response; GetResponseStreamCallback reads the response text into JsonResponse. Url and
 * JsonContent must be set before PostQuery, which returns before this chain runs, so JsonResponse
 * is not yet assigned when PostQuery returns. Failures in either callback are only logged with the
 * URL, and JsonResponse then keeps its earlier value.
 */
using System;
using System.Net;
using System.IO;
using System.Text;

namespace WcfFrimsLibrary.samsara
{
    public class HttpProAsync
    {
        public string Url { get; set; }
        public string JsonContent { get; set; }
        public string JsonResponse { get; set; }

        public void PostQuery()
        {
            // A null or malformed Url throws here on the caller's thread, unlike failures after
            // this point, which are only logged.
            HttpWebRequest request = WebRequest.Create(Url) as HttpWebRequest;
            request.ContentType = "application/json";
            request.Method = "POST";
            request.BeginGetRequestStream(new AsyncCallback(GetRequestStreamCallback), request);
        }

        private void GetRequestStreamCallback(IAsyncResult callbackResult)
        {
            // The request is carried as the async state, so each callback works on the request
            // that started it.
            HttpWebRequest myWebRequest = (HttpWebRequest)callbackResult.AsyncState;
            try
            {
                // End the Asynchronous request.
                using (Stream postStream = myWebRequest.EndGetRequestStream(callbackResult))
                {
                    byte[] content = Encoding.UTF8.GetBytes(JsonContent);
                    // Add the post data to the web request
                    postStream.Write(content, 0, content.Length);
                    postStream.Flush();
                }
                // Start the asynchronous request to get the response
                myWebRequest.BeginGetResponse(new AsyncCallback(GetResponseStreamCallback), myWebRequest);
            }
            catch (Exception ex)
            {
                Log.WriteLog("Error - Post Query " + Url + " : " + ex.Message);
            }
        }
        private void GetResponseStreamCallback(IAsyncResult callbackResult)
        {
            try
            {
                HttpWebRequest myWebRequest = (HttpWebRequest)callbackResult.AsyncState;
                using (HttpWebResponse response = (HttpWebResponse)myWebRequest.EndGetResponse(callbackResult))
                {
                    string result = string.Empty;

                    // Closing the response closes its stream, which the reader reads.
                    Stream responseStream = response.GetResponseStream();
                    StreamReader streamReader = new StreamReader(responseStream);
                    result = streamReader.ReadToEnd();

                    responseStream.Flush();
                    JsonResponse = result;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("Error - Post Query " + Url + " : " + ex.Message);
            }

        }

    }
}
