/*
 * xUnit tests for date handling: how THDATE parses a "YYYY/MM/DD HH:MM:SS" string, that the eight
 * bytes from DATETIMEEX read back through THREADDATA.convdate, and how DATETIMESTRING normalises a
 * grep result's date and text.
 */
using System.Collections.Generic;
using talrinix;
using Xunit;

// .inf → .idx の日時の規則（THDATE / DATETIMEEX と THREADDATA.convdate）
public class DATETEST
{
	[Fact]
	public void thdate_setdata_full_dateonly_empty()
	{
		var d = new THDATE();
		d.setdata("2010/03/05 07:08:09");
		Assert.Equal(new int[] { 2010, 3, 5, 7, 8, 9 }, new int[] { d.m_year, d.m_month, d.m_date, d.m_hour, d.m_minute, d.m_second });
		// 日付だけ・秒の無い時刻なら時刻は 0 に戻る
		foreach (var s in new string[] { "2011/12/31", "2011/12/31 10:20" })
		{
			d.setdata(s);
			Assert.Equal(new int[] { 2011, 12, 31, 0, 0, 0 }, new int[] { d.m_year, d.m_month, d.m_date, d.m_hour, d.m_minute, d.m_second });
		}
		// 3 つに分かれない文字列・空・null は全部 0
		foreach (var s in new string[] { "2010/03", "", null })
		{
			// A full date is stored first, so the test proves that bad input clears the earlier
			// fields rather than leaving fresh defaults untouched.
			d.setdata("2010/03/05 07:08:09");
			d.setdata(s);
			Assert.Equal(new int[] { 0, 0, 0, 0, 0, 0 }, new int[] { d.m_year, d.m_month, d.m_date, d.m_hour, d.m_minute, d.m_second });
		}
	}

	[Fact]
	public void datetimeex_bytes_read_back_by_threaddata()
	{
		var raw = new List<byte>();
		var th = new THREADDATA();
		// BOARDLIST の .idx 更新と同じく、1 つの DATETIMEEX と 1 つのリストを使い回す
		var ddt = new DATETIMEEX("2010/03/05 07:08:09");
		ddt.tobytelist(raw);
		Assert.Equal(8, raw.Count);
		Assert.Equal("2010/03/05 07:08:09", th.convdate(raw.ToArray()));
		// 同じリストに 2 回目を書くと置き換わる
		ddt.storefromstring("1999/12/31 23:59:58");
		ddt.tobytelist(raw);
		// Still 8 rather than 16, which shows that tobytelist clears the list before writing.
		Assert.Equal(8, raw.Count);
		Assert.Equal("1999/12/31 23:59:58", th.convdate(raw.ToArray()));
		// 空は全部 0 のバイトになり、読み戻すと「日時なし」の空文字
		ddt.storefromstring("");
		ddt.tobytelist(raw);
		Assert.Equal(new byte[8], raw.ToArray());
		Assert.Equal("", th.convdate(raw.ToArray()));
	}

	[Fact]
	public void grep_post_date_is_normalised()
	{
		// grep の結果欄: 2 桁の年に "20" を付け、曜日を削り、ID 以降は捨てる。本文は HTML デコード
		var d = new DATETIMESTRING("20/04/10(金) 12:34:56.78 ID:abc", "a &amp; b");
		// "20/04/10(金)" becomes "2020/04/10"; the fraction .78 is kept while the weekday and
		// everything from ID onward are removed.
		Assert.Equal("2020/04/10 12:34:56.78", d.m_datetime);
		Assert.Equal("a & b", d.m_string);
		Assert.Equal("2020/04/10 12:34:56", new DATETIMESTRING("2020/04/10(金) 12:34:56", "x").m_datetime);
		// 空白のない日時欄（あぼーん等）は日時なし
		Assert.Null(new DATETIMESTRING("あぼーん", "x").m_datetime);
	}
}
