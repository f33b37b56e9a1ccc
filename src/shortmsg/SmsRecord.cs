/*
 * Notice type and text returned to a phone, serialized to JSON by SmsInfo.
 */
using System;

namespace WcfFrimsLibrary.shortmsg
{
	public class SmsRecord
	{
		public String NoticeType { get; set; }
		public String NoticeInfo { get; set; }
	}
}
