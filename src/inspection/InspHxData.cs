/*
 * One item's result in a history upload. Every value is stored as the text it arrives with.
 */
using System;

namespace WcfFrimsLibrary.inspection
{
    public class InspHxData
    {
        public String InspItem_ID {get;set;}             
        public String Insp_Status {get;set;}             
        public String Insp_Note{get;set;} 

        public InspHxData() 
        {
        }
    }
}
