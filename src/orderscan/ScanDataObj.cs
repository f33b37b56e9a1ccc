/*
 * One scanned-order record from the JSON array posted to ScanDataPro. Every field is a string. The
 * whole record is serialized back to JSON and stored as one value, so these property names become
 * the keys of the stored JSON. When an insert fails, Qsaord is echoed as the Id of the error
 * message.
 */
using System;

namespace WcfFrimsLibrary.orderscan
{
    public class ScanDataObj
    {
        public String Qsacpy { get; set; }
        public String QdivNo { get; set; }    //部门ID
        public String Qsacpn { get; set; }
        public String Qsaord { get; set; }    //订单ID AS400 Order ID
        public String Qsaseq { get; set; }    //序列ID
        public String Qpdflg { get; set; }
        public String QproNo { get; set; }    //PRO NO
        public String Qwgt { get; set; }      //重量 Weight
        public String Qpcs { get; set; }      //件数 Pieces
        public String Qskids { get; set; }
        public String Qconname { get; set; }  
        public String Qconcity { get; set; }
        public String Qconprov { get; set; }
        public String Qpaytype { get; set; }
        public String Qscanstamp { get; set; }
        public String Qtrandate { get; set; }   //DateTime Transaction Date
        public String Qtrantime { get; set; }   //DateTime TransactionTime
        public String OrderId { get; set; }
        public String Status { get; set; }
    }
}
