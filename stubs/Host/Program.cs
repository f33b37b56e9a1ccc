// Stand-in for IIS, which hosts the service: a console program that opens the service with
// WebServiceHost on the web HTTP binding at the base address given on its command line
// (default http://127.0.0.1:8080/) and runs until stopped.
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Threading;
using System.Xml;
using WcfFrimsLibrary;

namespace FrimsHost
{
    public class Program
    {
        public static void Main(string[] args)
        {
            string baseAddress = args.Length > 0 ? args[0] : "http://127.0.0.1:8080/";
            Open(baseAddress);
            Console.WriteLine("FRIMS service on " + baseAddress);
            Thread.Sleep(Timeout.Infinite);
        }

        public static WebServiceHost Open(string baseAddress)
        {
            WebServiceHost host = new WebServiceHost(typeof(FrimsService), new Uri(baseAddress));
            WebHttpBinding binding = new WebHttpBinding();
            binding.MaxReceivedMessageSize = 64 * 1024 * 1024;
            binding.ReaderQuotas.MaxStringContentLength = 64 * 1024 * 1024;
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IFrimsService), binding, "");
            endpoint.Behaviors.Add(new JsonBehavior
            {
                DefaultBodyStyle = WebMessageBodyStyle.WrappedRequest,
                DefaultOutgoingRequestFormat = WebMessageFormat.Json,
                DefaultOutgoingResponseFormat = WebMessageFormat.Json
            });
            host.Open();
            return host;
        }
    }

    /// <summary>
    /// Mono's web HTTP formatter reads only the first parameter of a wrapped JSON body; operations
    /// that take their parameters from one get them all here, by name.
    /// </summary>
    public class JsonBehavior : WebHttpBehavior
    {
        protected override IDispatchMessageFormatter GetRequestDispatchFormatter(OperationDescription operation, ServiceEndpoint endpoint)
        {
            MessagePartDescription[] parts = operation.Messages[0].Body.Parts.ToArray();
            if (operation.Behaviors.Find<WebInvokeAttribute>() == null || parts.Any(p => p.Type == typeof(Stream)))
                return base.GetRequestDispatchFormatter(operation, endpoint);
            return new JsonRequestFormatter(parts);
        }
    }

    public class JsonRequestFormatter : IDispatchMessageFormatter
    {
        private readonly MessagePartDescription[] parts;

        public JsonRequestFormatter(MessagePartDescription[] parts)
        {
            this.parts = parts;
        }

        public void DeserializeRequest(Message message, object[] parameters)
        {
            XmlDictionaryReader reader = message.GetReaderAtBodyContents();
            reader.ReadStartElement("root");
            while (reader.IsStartElement())
            {
                MessagePartDescription part = parts.FirstOrDefault(p => p.Name == reader.LocalName);
                if (part == null)
                    reader.Skip();
                else
                    parameters[part.Index] = reader.ReadElementContentAsString();
            }
        }

        public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
        {
            throw new NotSupportedException();
        }
    }
}
