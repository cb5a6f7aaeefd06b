/*
 * Tests SETTINGTXT as held by a BOARDDATA: it parses text line by line into key=value pairs, its
 * typed lookups fall back to the caller's default, and isavailable turns true once analyze has
 * parsed non-empty text.
 */
using talrinix;
using Xunit;

// 書き込みダイアログが使う SETTING.TXT の解析規則
public class SETTINGTXTTEST
{
	[Fact]
	public void settingtxt_analyze_and_defaults()
	{
		var st = new BOARDDATA("2ch.sc", "ニュース", "news", "srv", "http://srv.2ch.sc/news", false).m_settingtxt;
		// 解析前は既定値
		Assert.False(st.isavailable());
		Assert.Equal(30, st.getvalue(SETTINGTXT.BBS_LINE_NUMBER, 30));
		// The input mixes a valid number, a non-numeric value, a line with no "=", and a line with
		// two "=".
		st.analyze("BBS_TITLE=ニュース\nBBS_LINE_NUMBER=16\nBBS_MESSAGE_COUNT=abc\nBBS_NONAME_NAME=名無し\nNOEQUAL\nBBS_MAIL_COUNT=10=5\n");
		Assert.True(st.isavailable());
		Assert.Equal(16, st.getvalue(SETTINGTXT.BBS_LINE_NUMBER, 30));
		// 数値でない値・無いキーは既定値
		Assert.Equal(4096, st.getvalue(SETTINGTXT.BBS_MESSAGE_COUNT, 4096));
		Assert.Equal(64, st.getvalue(SETTINGTXT.BBS_SUBJECT_COUNT, 64));
		// String lookups return the stored text as is.
		Assert.Equal("名無し", st.getstring(SETTINGTXT.BBS_NONAME_NAME, "名無しさん"));
		// "=" の無い行と "=" が 2 つ以上ある行は捨てる
		Assert.Equal("d", st.getstring("NOEQUAL", "d"));
		Assert.Equal(32, st.getvalue(SETTINGTXT.BBS_MAIL_COUNT, 32));
		// 空文字の解析は前の結果を残す
		st.analyze("");
		Assert.Equal(16, st.getvalue(SETTINGTXT.BBS_LINE_NUMBER, 30));
	}
}
