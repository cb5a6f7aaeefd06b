using System;
using System.Collections.Generic;

namespace talrinix
{
	// 日時 "YYYY/MM/DD HH:MM:SS" を .idx レコードの日時 8 バイトにするクラス
	public class DATETIMEEX
	{
		private ushort	m_year;
		private byte	m_month;
		private byte	m_date;
		private byte	m_hour;
		private byte	m_minute;
		private byte	m_second;

		public DATETIMEEX(string s)
		{
			this.storefromstring(s);
		}

		/// <summary>
		/// Same rules as THDATE.setdata: an empty or null string, or one with fewer than 3 parts,
		/// leaves all fields at zero; only exactly 6 parts set the time; a part that fails to parse
		/// becomes 0.
		/// </summary>
		public void storefromstring(string s)//"YYYY/MM/DD HH:MM:SS"
		{
			m_month = m_date = m_hour = m_minute = m_second = 0;
			m_year = 0;
			if (s == null || s.Length == 0)
			{
				return;
			}
			string[] st = s.Split(new char[] { '/', ' ', ':' });
			if (st.Length < 3)
			{
				return;
			}

			UInt16.TryParse(st[0], out m_year);
			Byte.TryParse(st[1], out m_month);
			Byte.TryParse(st[2], out m_date);
			if (st.Length != 6)
			{
				return;
			}

			Byte.TryParse(st[3], out m_hour);
			Byte.TryParse(st[4], out m_minute);
			Byte.TryParse(st[5], out m_second);
		}

		/// <summary>
		/// Replaces the contents of dst with the 8 bytes THREADDATA.convdate reads back: the year as a
		/// little-endian word, then month, day, hour, minute, second and one unused 0 byte.
		/// </summary>
		public void tobytelist(List<byte> dst)
		{
			dst.Clear();
			dst.Add((byte)(m_year & 0xff));
			dst.Add((byte)((m_year >> 8) & 0xff));
			dst.Add(m_month);
			dst.Add(m_date);
			dst.Add(m_hour);
			dst.Add(m_minute);
			dst.Add(m_second);
			dst.Add(0);
		}
	}
}
