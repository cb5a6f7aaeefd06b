using System;
using System.Collections.Generic;

namespace talrinix
{
	// 日時 "YYYY/MM/DD HH:MM:SS" を .idx レコードの日時 8 バイトにするクラス（解析は THDATE と同じ）
	public class DATETIMEEX
	{
		private THDATE	m_date;

		public DATETIMEEX(string s)
		{
			this.storefromstring(s);
		}

		public void storefromstring(string s)//"YYYY/MM/DD HH:MM:SS"
		{
			m_date.setdata(s);
		}

		/// <summary>
		/// Replaces the contents of dst with the 8 bytes THREADDATA.convdate reads back: the year as a
		/// little-endian word, then month, day, hour, minute, second and one unused 0 byte.
		/// </summary>
		public void tobytelist(List<byte> dst)
		{
			dst.Clear();
			dst.Add((byte)(m_date.m_year & 0xff));
			dst.Add((byte)((m_date.m_year >> 8) & 0xff));
			dst.Add(m_date.m_month);
			dst.Add(m_date.m_date);
			dst.Add(m_date.m_hour);
			dst.Add(m_date.m_minute);
			dst.Add(m_date.m_second);
			dst.Add(0);
		}
	}
}
