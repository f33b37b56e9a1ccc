/*
 * Reads an order id, an update time and submit items from a list of XML nodes, and defines
 * SubmitDatas, the item type that is also filled from text lines elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace WcfFrimsLibrary.order
{
    public class SubmitDataObj
    {
        public long ordId;
        public DateTime dtUpdate;
        public List<SubmitDatas> datas = new List<SubmitDatas>();

        /// <summary>
        /// Matches each node by name: ordid sets the order id, date sets the time, and each osiid
        /// adds an item whose value comes from a value attribute; other names are ignored. The
        /// first parse exception stops the loop and returns "Error: " plus its message, keeping
        /// whatever was set before it.
        /// </summary>
        public string ParserXml(XmlNodeList nl)
        {
            string ret = "OK";
            try
            {
                foreach (XmlNode node in nl)
                {
                    // subitem
                    if ("ordid" == node.Name)
                    {
                        ordId = long.Parse(node.InnerText);
                    }
                    else if ("date" == node.Name)
                    {
                        long dataUpdateTime = long.Parse(node.InnerText);
                        dtUpdate = DateTimeConvert.ConvertJavaMiliSecondToUtcDateTime(dataUpdateTime);
                    }
                    else if ("osiid" == node.Name)
                    {
                        SubmitDatas subData = new SubmitDatas();
                        subData.osiId = long.Parse(node.InnerText);
                        // An osiid without a value attribute keeps strValue null.
                        int j = node.Attributes.Count;
                        for (int k = 0; k < j; k++)
                        {
                            XmlNode subNode = node.Attributes.Item(k);
                            if ("value" == subNode.Name)
                            {
                                subData.strValue = subNode.InnerText;
                            }
                        }
                        datas.Add(subData);
                    }
                }
            }
            catch (Exception e)
            {
                ret = "Error: " + e.Message;
            }
            return ret;
        }
    }

    public class SubmitDatas
    {
        public long osiId;
        public string strValue;
        /// <summary>
        /// Defaults to empty so an item without a tag still writes '' as OSI_Tag.
        /// </summary>
        public string osiTag = "";
    }
}
