/*
 * Declares the HTTP contract that clients call. Every operation is a WebInvoke POST at a path
 * equal to its method name, except GetBarCode, a WebGet that reads code from the query string.
 * Most take only strings, carried by name in a JSON body; GetCode, SendFile and GetZBarCode
 * instead take the whole body as a Stream, and DocCapture takes the body as its image plus four
 * strings from the query.
 */
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace WcfFrimsLibrary
{
    /// <summary>
    /// The service's operations over REST: POST with a JSON body that names the parameters (the
    /// host's default), and the operation's Result back as JSON. An operation that takes a Stream
    /// reads the raw request body and finds its other parameters in the URI.
    /// </summary>
    [ServiceContract]
    public interface IFrimsService
    {
        /// <summary>
        /// Method and parameter names here are the wire names: no attribute renames them, so
        /// changing one breaks clients that still send the old path or JSON member.
        /// </summary>
        [OperationContract, WebInvoke]
        Result GetDeviceInfo(string Pin);

        [OperationContract, WebInvoke]
        Result GetOrdExtrSvcItem(string Pin);

        [OperationContract, WebInvoke]
        Result GetDailyLogType(string Pin);

        [OperationContract, WebInvoke]
        Result UploadDailyLog(string cellno, string data);

        [OperationContract, WebInvoke]
        Result UploadOrdData(string cellno, string data);

        [OperationContract, WebInvoke]
        Result GetBarcode(string code, string type, string data);

        /// <summary>
        /// Bare style with a lone Stream parameter makes WCF pass the request body through
        /// unparsed, whatever its content type.
        /// </summary>
        [OperationContract, WebInvoke(BodyStyle = WebMessageBodyStyle.Bare)]
        Result GetCode(Stream stream);

        [OperationContract, WebInvoke]
        Result UploadImage(string data);

        /// <summary>
        /// No parameter besides the stream exists, so everything the worker needs must come inside
        /// the uploaded body.
        /// </summary>
        [OperationContract, WebInvoke(BodyStyle = WebMessageBodyStyle.Bare)]
        Result SendFile(Stream stream);

        [OperationContract, WebInvoke]
        Result FrimsApps(string app, string para, string data);

        [OperationContract, WebInvoke]
        Result AndroidApps(string app, string para, string data);

        /// <summary>
        /// Differs from GetBarcode above only in letter case; the two are still told apart because
        /// this one answers GET and that one POST. The Stream return is sent as the raw response
        /// body.
        /// </summary>
        [OperationContract, WebGet(UriTemplate = "GetBarCode?code={code}")]
        Stream GetBarCode(string code);

        [OperationContract, WebInvoke]
        Result User(string phone, string user, string pswd);

        [OperationContract, WebInvoke]
        Result GetImageByte(string user, string pswd);

        [OperationContract, WebInvoke]
        Result UploadOrdExtrSvcData(string cellno, string data, string para);

        [OperationContract, WebInvoke]
        Result GetMockupExtrSvcItem(string CellNo);

        [OperationContract, WebInvoke]
        Result GetInspectionItem(string cellno);

        [OperationContract, WebInvoke]
        Result UploadInspectionData(string cellno, string data);

        [OperationContract, WebInvoke]
        Result UploadInspHx(string cellno, string data);

        [OperationContract, WebInvoke]
        Result AddSmsRecord(string code, string tid, string info, string len);

        [OperationContract, WebInvoke]
        Result SendSmsRecord(string code, string len);

        [OperationContract, WebInvoke]
        Result GetSmsRecord(string code, string len);

        [OperationContract, WebInvoke]
        Result UploadDeviceData(string cellno, string data);

        [OperationContract, WebInvoke]
        Result Login(string user, string pswd, string data);

        [OperationContract, WebInvoke]
        Result UploadFileList(string cellno, string type, string data);

        [OperationContract, WebInvoke]
        Result UploadFileData(string cellno, string type, string fname, string data);

        /// <summary>
        /// The misspelt Notcie is the operation name on the wire, here and in GetFileDataNotcie, so
        /// clients must use it as written.
        /// </summary>
        [OperationContract, WebInvoke]
        Result GetFileListNotcie(string code, string len);

        [OperationContract, WebInvoke]
        Result GetFileDataNotcie(string code, string len);

        [OperationContract, WebInvoke]
        Result CheckPermission(string data);

        [OperationContract, WebInvoke]
        Result UploadDocData(string cellno, string type, string unit, string note, string data);

        /// <summary>
        /// The UriTemplate binds cellno, type, unit and note from the query string and leaves the
        /// Stream as the only body parameter, so the image is sent as the raw body, not inside
        /// JSON; a query value the request omits arrives as null.
        /// </summary>
        [OperationContract, WebInvoke(BodyStyle = WebMessageBodyStyle.Bare, UriTemplate = "DocCapture?cellno={cellno}&type={type}&unit={unit}&note={note}")]
        Result DocCapture(string cellno, string type, string unit, string note, Stream image);

        [OperationContract, WebInvoke]
        Result UploadScanData(string app, string para, string data);

        [OperationContract, WebInvoke]
        Result GetOrdSubmitItem(string Pin);

        [OperationContract, WebInvoke]
        Result UploadOrderData(string app, string para, string method, string data1, string data2);

        [OperationContract, WebInvoke]
        Result GetParaData(string CellNo);

        [OperationContract, WebInvoke]
        Result GetProInfo(string cellno, string data);

        [OperationContract, WebInvoke]
        Result UploadMockup(string cellno, string data, string extra);

        [OperationContract, WebInvoke]
        Result UploadMockupExtrSvcData(string cellno, string data);

        [OperationContract, WebInvoke]
        Result UploadGetOrderData(string cellno, string data);

        [OperationContract, WebInvoke]
        Result UploadDeleteOrder(string cellno, string data);

        [OperationContract, WebInvoke]
        Result GetSelectItemData(string data, string para);

        [OperationContract, WebInvoke]
        Result GetSmsMng(string data, string para);

        [OperationContract, WebInvoke]
        Result SendSmsMng(string phones, string para);

        [OperationContract, WebInvoke]
        Result UploadWtData(string cellno, string data);

        /// <summary>
        /// Third raw-body operation beside GetCode and SendFile, with the same Stream handling.
        /// </summary>
        [OperationContract, WebInvoke(BodyStyle = WebMessageBodyStyle.Bare)]
        Result GetZBarCode(Stream stream);
    }
}
