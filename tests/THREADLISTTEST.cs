/*
 * Tests values derived on THREADDATA (the new-reply count, log status and sort keys) and
 * SUPPORTBBS.createenablebase, which fills a shared board list either by appending to it or by
 * rebuilding it.
 */
using talrinix;
using Xunit;

// スレッド一覧・板リストの規則
public class THREADLISTTEST
{
	[Fact]
	public void storenewres_against_last_subject()
	{
		var t = new THREADDATA();
		t.m_datno = 100;
		t.m_resmax = 120;
		// 板が無ければ全部新着
		t.storenewres();
		Assert.Equal(120, t.m_newres);
		t.m_board = new BOARDDATA("2ch.sc", "ニュース", "news", "srv", "http://srv.2ch.sc/news", false);
		t.m_board.m_lastsubject = null;
		t.m_newres = 0;
		// A board whose m_lastsubject is null is treated the same as having no board.
		t.storenewres();
		Assert.Equal(120, t.m_newres);
		// 前回の subject に無いスレも全部新着
		t.m_board.m_lastsubject = new System.Collections.Generic.List<SUBJECTANALYZE>();
		// The previous subject holds only dat 101, so dat 100 is not found and all replies count
		// as new.
		t.m_board.m_lastsubject.Add(new SUBJECTANALYZE(101, 5));
		t.m_newres = 0;
		t.storenewres();
		Assert.Equal(120, t.m_newres);
		// 前回の数との差
		t.m_board.m_lastsubject.Add(new SUBJECTANALYZE(100, 100));
		// 120 current replies minus the 100 recorded for dat 100 gives 20.
		t.storenewres();
		Assert.Equal(20, t.m_newres);
	}

	[Fact]
	public void status_and_log_sort_keys()
	{
		var t = new THREADDATA();
		// A fresh THREADDATA has no log and a logged sort key of 99; setting m_logged to 10 makes
		// it logged with key 0.
		Assert.Equal(THREADDATA.THLOG_NOLOG, t.m_logstatus);
		Assert.Equal(99, t.m_loggedsort);
		t.m_logged = 10;
		Assert.Equal(THREADDATA.THLOG_LOGGED, t.m_logstatus);
		Assert.Equal(0, t.m_loggedsort);
		// 日時なし（convdate の空文字）は書き込み無し
		t.m_lastwritten = "";
		Assert.Equal(THREADDATA.THLOG_LOGGED, t.m_logstatus);
		// A real timestamp in m_lastwritten raises the status to written.
		t.m_lastwritten = "2010/03/05 07:08:09";
		Assert.Equal(THREADDATA.THLOG_WRITTEN, t.m_logstatus);
		Assert.Equal(2, t.m_statussort);
		// Dropped changes both keys: logged sort 1, status sort 10; new thread gives status 0,
		// added replies 1, and an unknown status such as 7 gives 99.
		t.m_status = THREADDATA.THATTR_DROPPED;
		Assert.Equal(1, t.m_loggedsort);
		Assert.Equal(10, t.m_statussort);
		t.m_status = THREADDATA.THATTR_NEWTHREAD;
		Assert.Equal(0, t.m_statussort);
		t.m_status = THREADDATA.THATTR_ADDRES;
		Assert.Equal(1, t.m_statussort);
		t.m_status = 7;
		Assert.Equal(99, t.m_statussort);
	}

	[Fact]
	public void createenablebase_skips_categories_and_duplicates()
	{
		var sc = new SUPPORTBBS(SUPPORTBBS.ID_2CHSC, "", "", "", "", "2ch");
		// The bold entry acts as a category and is left out of the list.
		var cat = new BOARDDATA(SUPPORTBBS.ID_2CHSC, "ニュース系", "cat", "", null, false);
		cat.m_bold = true;
		sc.m_boardlist.Add(cat);
		sc.m_boardlist.Add(new BOARDDATA(SUPPORTBBS.ID_2CHSC, "ニュース", "news", "srv", "http://srv/news", false));
		sc.m_boardlist.Add(new BOARDDATA(SUPPORTBBS.ID_2CHSC, "実況", "live", "srv", "http://srv/live", false));
		var o2 = new SUPPORTBBS(SUPPORTBBS.ID_OPEN2CH, "", "", "", "", "open2ch");
		o2.m_boardlist.Add(new BOARDDATA(SUPPORTBBS.ID_OPEN2CH, "ニュース", "news", "srv", "http://srv/news", false));

		var l = new LISTEX<BOARDENABLELIST>();
		// The later arguments choose appending and duplicate skipping, where a duplicate means the
		// same board ID together with the same bbs name.
		sc.createenablebase(l, false, true);
		Assert.Equal(new string[] { "news/2ch.sc", "live/2ch.sc" }, ids(l));
		// 同じ板IDでも掲示板が違えば別の板
		o2.createenablebase(l, true, true);
		Assert.Equal(new string[] { "news/2ch.sc", "live/2ch.sc", "news/open2ch" }, ids(l));
		// Appending the same boards again with duplicate skipping adds nothing; without it, both
		// boards are added once more, so the count goes from 3 to 5.
		sc.createenablebase(l, true, true);
		Assert.Equal(3, l.Count);
		sc.createenablebase(l, true, false);
		Assert.Equal(5, l.Count);
		// 追加でなければ作り直す
		sc.createenablebase(l, false, true);
		Assert.Equal(new string[] { "news/2ch.sc", "live/2ch.sc" }, ids(l));
	}

	/// <summary>
	/// Flattens the list into board ID/bbs name strings so a whole list can be checked in one
	/// assert.
	/// </summary>
	static string[] ids(LISTEX<BOARDENABLELIST> l)
	{
		var r = new string[l.Count];
		for (int i = 0; i < l.Count; i++)
			r[i] = l[i].m_boardid + "/" + l[i].m_bbsname;
		return r;
	}
}
