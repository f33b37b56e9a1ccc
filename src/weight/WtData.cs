/*
 * One weight upload as the client sends it in JSON; WtPro deserializes it by field name and stores
 * each field as text.
 */
using System;

namespace WcfFrimsLibrary.weight
{
    public class WtData
    {
        public String prono;
        public String weight;
        public String pcs;
        public String skid;
        public String uuid;
        public String trmNo;
        public String user;
        public String status;
        public String upData;
    }
}
