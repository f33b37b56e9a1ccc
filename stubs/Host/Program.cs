// Stand-in for IIS, which hosts the service: a console program that opens the service with
// WebServiceHost on the web HTTP binding at the base address given on its command line
// (default http://127.0.0.1:8080/) and runs until stopped.
using System;
using System.IO;
using System.Linq;
using System.Net;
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
            if (operation.Behaviors.Find<WebInvokeAttribute>() == null)
                return base.GetRequestDispatchFormatter(operation, endpoint);
            if (parts.Any(p => p.Type == typeof(Stream)))
                return new QueryRequestFormatter(base.GetRequestDispatchFormatter(operation, endpoint), parts);
            return new JsonRequestFormatter(parts);
        }

        protected override void AddServerErrorHandlers(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(new ErrorHandler());
            base.AddServerErrorHandlers(endpoint, endpointDispatcher);
        }
    }

    /// <summary>
    /// Mono's web HTTP formatter reads a query parameter that the request leaves out from the body, and
    /// fails; IIS hands the operation null for it, and so does this.
    /// </summary>
    public class QueryRequestFormatter : IDispatchMessageFormatter
    {
        private readonly IDispatchMessageFormatter inner;
        private readonly MessagePartDescription[] parts;

        public QueryRequestFormatter(IDispatchMessageFormatter inner, MessagePartDescription[] parts)
        {
            this.inner = inner;
            this.parts = parts;
        }

        public void DeserializeRequest(Message message, object[] parameters)
        {
            Uri to = message.Headers.To;
            string[] names = to.Query.TrimStart('?').Split('&').Select(q => q.Split('=')[0]).ToArray();
            MessagePartDescription[] missing = parts.Where(p => p.Type != typeof(Stream) &&
                !names.Contains(p.Name, StringComparer.OrdinalIgnoreCase)).ToArray();
            if (missing.Length > 0)
                message.Headers.To = new Uri(to.AbsoluteUri + (to.Query.Length > 0 ? "&" : "?") + string.Join("&", missing.Select(p => p.Name + "=")));
            inner.DeserializeRequest(message, parameters);
            foreach (MessagePartDescription part in missing)
                parameters[part.Index] = null;
        }

        public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Mono cannot write the fault of a failed request on the web binding, and the host would end;
    /// this answers it as status 500 with the error's message, and the host goes on.
    /// </summary>
    public class ErrorHandler : IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return false;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, null, (object)error.Message);
            HttpResponseMessageProperty property = new HttpResponseMessageProperty();
            property.StatusCode = HttpStatusCode.InternalServerError;
            fault.Properties.Add(HttpResponseMessageProperty.Name, property);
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
