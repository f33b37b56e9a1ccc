/*
 * Holds one submitted order update parsed from XML child nodes: ordid, date as milliseconds
 * converted to UTC, and one SubmitDatas per osiid node with its value attribute. ParserXml returns
 * "OK" or "ERROR: " followed by the exception message.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Data.Odbc;

namespace WcfFrimsLibrary.orderupdate
{
    public class SubmitDataObj
    {
        public long ordId;
        public DateTime dtUpdate;
        public List<SubmitDatas> datas = new List<SubmitDatas>();

        /// <summary>
        /// Unknown node names are ignored. A repeated ordid or date overwrites the earlier value,
        /// while every osiid node adds an item. Parsing stops at the first bad number, but values
        /// and items read before it stay set.
        /// </summary>
        public String ParserXml(XmlNodeList nl)
        {
            String re = "OK";
            try
            {
                foreach (XmlNode node in nl)
                {
                    if ("ordid" == node.Name)
                    {
                        ordId = long.Parse(node.InnerText);
                    }
                    else if ("date" == node.Name)
                    {
                        long lng = long.Parse(node.InnerText);
                        dtUpdate = DateTimeConvert.ConvertJavaMiliSecondToUtcDateTime(lng);
                    }
                    else if ("osiid" == node.Name)
                    {
                        SubmitDatas obj = new SubmitDatas();
                        obj.osiId = long.Parse(node.InnerText);
                        // Only an attribute named value is used. An osiid node without one adds an
                        // item whose strValue is null.
                        for (int i1 = 0, i2 = node.Attributes.Count; i1 < i2; i1++)
                        {
                            XmlNode nodeAtt = node.Attributes.Item(i1);
                            if ("value" == nodeAtt.Name)
                            {
                                obj.strValue = nodeAtt.InnerText;
                            }
                        }
                        datas.Add(obj);
                    }
                }
            }
            catch (Exception exc)
            {
                re = "ERROR: " + exc.Message;
            }
            return re;
        }
    }

    /// <summary>
    /// Pairs a form item id with its submitted text value.
    /// </summary>
    public class SubmitDatas
    {
        public long osiId;
        public String strValue;
        public SubmitDatas()
        {
        }
    }
}
