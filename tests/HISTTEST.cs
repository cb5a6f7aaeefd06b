/*
 * Tests three history lists: STRINGLIST.adddic used for address history,
 * THREADHIST_BASE.addsearchhist for search words, and the isdup and searchnewerhist lookups over
 * read threads, which match on bbs, board and dat number.
 */
using System;
using talrinix;
using Xunit;

// 履歴リストの規則（アドレス履歴・既読スレの検索履歴・重複判定）
public class HISTTEST
{
	[Fact]
	public void stringlist_adddic_top_nodup_and_dup()
	{
		var s = new STRINGLIST();
		// RESPANE のアドレス履歴と同じ (top, 重複なし)
		Assert.False(s.adddic("a", true, false));
		Assert.False(s.adddic("b", true, false));
		Assert.True(s.adddic("a", true, false));
		Assert.Equal(new string[] { "a", "b" }, s.m_dic);
		s.adddic("c", false, false);
		Assert.Equal(new string[] { "a", "b", "c" }, s.m_dic);
		// 重複を許すと同じ文字列が残る
		Assert.True(s.adddic("a", false, true));
		Assert.Equal(new string[] { "a", "b", "c", "a" }, s.m_dic);
	}

	[Fact]
	public void threadhist_searchhist_front_nodup_trim()
	{
		// 上限 0 は無制限
		var h = new THREADHIST_BASE();
		// Each new word goes to the front, so three adds read newest first.
		h.addsearchhist("a");
		h.addsearchhist("b");
		h.addsearchhist("c");
		Assert.Equal(new string[] { "c", "b", "a" }, h.m_hist);
		// 既にある語は先頭へ移る
		h.addsearchhist("a");
		Assert.Equal(new string[] { "a", "c", "b" }, h.m_hist);
		// 上限を超えた古い語は捨てる
		h.m_searchhistmax = 2;
		// With a limit of 2, adding d to [a, c, b] keeps only d and a.
		h.addsearchhist("d");
		Assert.Equal(new string[] { "d", "a" }, h.m_hist);
	}

	[Fact]
	public void threadhist_duplicate_is_same_bbs_board_datno()
	{
		var now = DateTime.Now;
		var h = new THREADHIST_BASE();
		// b, c and d each differ from a in exactly one of dat number, board or bbs, while e
		// differs only in title, which isdup ignores.
		var a = new THREADHIST_DATA(now, "2ch.sc", "news", 100, "t", false, false);
		var b = new THREADHIST_DATA(now, "2ch.sc", "news", 101, "t", false, false);
		var c = new THREADHIST_DATA(now, "2ch.sc", "live", 100, "t", false, false);
		var d = new THREADHIST_DATA(now, "open2ch", "news", 100, "t", false, false);
		var e = new THREADHIST_DATA(now, "2ch.sc", "news", 100, "t2", false, false);
		foreach (var x in new THREADHIST_DATA[] { a, b, c, d, e })
			h.m_list.Add(x);
		// a and e match each other, so each is a duplicate.
		Assert.True(h.isdup(a));
		Assert.True(h.isdup(e));
		// 自分自身は重複に数えない
		Assert.False(h.isdup(b));
		Assert.False(h.isdup(c));
		Assert.False(h.isdup(d));
		// 新しい方（リストの前）が返る
		Assert.Same(a, h.searchnewerhist("2ch.sc", "news", 100));
		Assert.Same(d, h.searchnewerhist("open2ch", "news", 100));
		// No entry has dat number 102, so the lookup gives null.
		Assert.Null(h.searchnewerhist("2ch.sc", "news", 102));
	}
}
