/*
 * Implements each operation of IFrimsService by creating a new worker object for that one call and
 * returning its Result, or Stream, unchanged. The class has no fields, so it keeps nothing between
 * requests. GetDeviceInfo through GetSmsRecord all go to Process, and the later operations go to
 * classes in the devicedata, doccapture, orderscan, ordersubmit, orderupdate, para, podinfo,
 * selectitem, shortmsg and weight namespaces, or to zbarcode. Arguments pass on exactly as
 * received, so any checking of them is left to those workers.
 */
using System.IO;

namespace WcfFrimsLibrary
{
    /// <summary>
    /// The service: each operation hands its call to the class that does its work.
    /// </summary>
    public class FrimsService : IFrimsService
    {
        /// <summary>
        /// A fresh Process per call means two requests never share a worker instance through this
        /// class; only state a worker keeps in static members could carry over.
        /// </summary>
        public Result GetDeviceInfo(string Pin)
        {
            return new Process().GetDeviceInfo(Pin);
        }

        public Result GetOrdExtrSvcItem(string Pin)
        {
            return new Process().GetOrdExtrSvcItem(Pin);
        }

        public Result GetDailyLogType(string Pin)
        {
            return new Process().GetDailyLogType(Pin);
        }

        public Result UploadDailyLog(string cellno, string data)
        {
            return new Process().UploadDailyLog(cellno, data);
        }

        public Result UploadOrdData(string cellno, string data)
        {
            return new Process().UploadOrdData(cellno, data);
        }

        /// <summary>
        /// A different operation from GetBarCode further down, despite the near-identical name:
        /// this one takes code, type and data in the JSON body and answers with a Result, while
        /// GetBarCode is a GET that returns a raw Stream.
        /// </summary>
        public Result GetBarcode(string code, string type, string data)
        {
            return new Process().GetBarcode(code, type, data);
        }

        /// <summary>
        /// stream is the whole request body, since the contract marks this operation Bare; it
        /// reaches Process unread, so reading it is left to GetCode there.
        /// </summary>
        public Result GetCode(Stream stream)
        {
            return new Process().GetCode(stream);
        }

        public Result UploadImage(string data)
        {
            return new Process().UploadImage(data);
        }

        /// <summary>
        /// Same raw-body handling as GetCode: the uploaded bytes arrive only through this stream,
        /// with no name or other value beside it.
        /// </summary>
        public Result SendFile(Stream stream)
        {
            return new Process().SendFile(stream);
        }

        public Result FrimsApps(string app, string para, string data)
        {
            return new Process().FrimsApps(app, para, data);
        }

        public Result AndroidApps(string app, string para, string data)
        {
            return new Process().AndroidApps(app, para, data);
        }

        /// <summary>
        /// The returned Stream becomes the HTTP response body as it is; WCF closes it after the
        /// reply has been written, so it has to still be open when the worker returns it.
        /// </summary>
        public Stream GetBarCode(string code)
        {
            return new Process().GetBarCode(code);
        }

        public Result User(string phone, string user, string pswd)
        {
            return new Process().User(phone, user, pswd);
        }

        public Result GetImageByte(string user, string pswd)
        {
            return new Process().GetImageByte(user, pswd);
        }

        public Result UploadOrdExtrSvcData(string cellno, string data, string para)
        {
            return new Process().UploadOrdExtrSvcData(cellno, data, para);
        }

        public Result GetMockupExtrSvcItem(string CellNo)
        {
            return new Process().GetMockupExtrSvcItem(CellNo);
        }

        public Result GetInspectionItem(string cellno)
        {
            return new Process().GetInspectionItem(cellno);
        }

        public Result UploadInspectionData(string cellno, string data)
        {
            return new Process().UploadInspectionData(cellno, data);
        }

        public Result UploadInspHx(string cellno, string data)
        {
            return new Process().UploadInspHx(cellno, data);
        }

        public Result AddSmsRecord(string code, string tid, string info, string len)
        {
            return new Process().AddSmsRecord(code, tid, info, len);
        }

        public Result SendSmsRecord(string code, string len)
        {
            return new Process().SendSmsRecord(code, len);
        }

        public Result GetSmsRecord(string code, string len)
        {
            return new Process().GetSmsRecord(code, len);
        }

        /// <summary>
        /// From here on the operations bypass Process: devicedata serves this one and the next
        /// five, each through a fresh DataProcess, LoginProcess or FileUploadPro.
        /// </summary>
        public Result UploadDeviceData(string cellno, string data)
        {
            return new devicedata.DataProcess().UploadData(cellno, data);
        }

        public Result Login(string user, string pswd, string data)
        {
            return new devicedata.LoginProcess().Login(user, pswd, data);
        }

        public Result UploadFileList(string cellno, string type, string data)
        {
            return new devicedata.FileUploadPro().UploadFileList(cellno, type, data);
        }

        public Result UploadFileData(string cellno, string type, string fname, string data)
        {
            return new devicedata.FileUploadPro().UploadFileData(cellno, type, fname, data);
        }

        /// <summary>
        /// Notcie is part of the operation name that clients call, here and in the interface, so
        /// both must be renamed together along with every client.
        /// </summary>
        public Result GetFileListNotcie(string code, string len)
        {
            return new devicedata.FileUploadPro().GetFileListNotcie(code, len);
        }

        public Result GetFileDataNotcie(string code, string len)
        {
            return new devicedata.FileUploadPro().GetFileDataNotcie(code, len);
        }

        public Result CheckPermission(string data)
        {
            return new doccapture.CheckPermission().Check(data);
        }

        /// <summary>
        /// UploadDocData and DocCapture share DocCapturePro: the first takes its data as a JSON
        /// string, the second takes the image as the raw request body and the four other values
        /// from the query string.
        /// </summary>
        public Result UploadDocData(string cellno, string type, string unit, string note, string data)
        {
            return new doccapture.DocCapturePro().UploadData(cellno, type, unit, note, data);
        }

        public Result DocCapture(string cellno, string type, string unit, string note, Stream image)
        {
            return new doccapture.DocCapturePro().DocCapture(cellno, type, unit, note, image);
        }

        public Result UploadScanData(string app, string para, string data)
        {
            return new orderscan.ScanDataPro().UploadData(app, para, data);
        }

        public Result GetOrdSubmitItem(string Pin)
        {
            return new ordersubmit.SubmitItemObjProcess().GetOrdSubmitItem(Pin);
        }

        public Result UploadOrderData(string app, string para, string method, string data1, string data2)
        {
            return new orderupdate.OrderProcess().UploadData(app, para, method, data1, data2);
        }

        public Result GetParaData(string CellNo)
        {
            return new para.ParaObjProcess().GetParaData(CellNo);
        }

        /// <summary>
        /// podinfo.ProInfoProcess serves this and the next four operations, each call on its own
        /// instance.
        /// </summary>
        public Result GetProInfo(string cellno, string data)
        {
            return new podinfo.ProInfoProcess().GetProInfo(cellno, data);
        }

        public Result UploadMockup(string cellno, string data, string extra)
        {
            return new podinfo.ProInfoProcess().UploadMockup(cellno, data, extra);
        }

        public Result UploadMockupExtrSvcData(string cellno, string data)
        {
            return new podinfo.ProInfoProcess().UploadMockupExtrSvcData(cellno, data);
        }

        public Result UploadGetOrderData(string cellno, string data)
        {
            return new podinfo.ProInfoProcess().UploadGetOrderData(cellno, data);
        }

        public Result UploadDeleteOrder(string cellno, string data)
        {
            return new podinfo.ProInfoProcess().UploadDeleteOrder(cellno, data);
        }

        public Result GetSelectItemData(string data, string para)
        {
            return new selectitem.SelectItemPro().GetSelectItemData(data, para);
        }

        public Result GetSmsMng(string data, string para)
        {
            return new shortmsg.SmsMngPro().GetSmsMng(data, para);
        }

        /// <summary>
        /// Process here is a method of SmsMngSend, not the Process class that serves the earlier
        /// operations.
        /// </summary>
        public Result SendSmsMng(string phones, string para)
        {
            return new shortmsg.SmsMngSend().Process(phones, para);
        }

        public Result UploadWtData(string cellno, string data)
        {
            return new weight.WtPro().UploadWtData(cellno, data);
        }

        /// <summary>
        /// As with GetCode, the stream is the raw request body; here it goes to
        /// zbarcode.GetBarCode, whose Result is returned as is.
        /// </summary>
        public Result GetZBarCode(Stream stream)
        {
            return new zbarcode().GetBarCode(stream);
        }
    }
}
