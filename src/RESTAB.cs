/*
 * Represents one thread tab, or a tab showing an external page, and owns everything shown in it.
 * readthread fetches the dat text through ASSIST.readhtml, and createhtml splits each line into a
 * RESDATA, applies NG-word filtering, groups IDs and BEs, links anchors and URLs, inverts the
 * anchor links into back-references and renders one HTML string into the tab's browser control.
 * makethreadinfofiles then saves the thread's state to a .inf file in the board log folder and to
 * a short "scroll,resmax,title" .thinfo file. The popup methods read m_reslist and m_resmax, so
 * they reflect the last completed read. The URL constructor leaves the board and res lists null,
 * and reload, makethreadinfofiles, removelog and getboardname check m_url first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.IO;
using Microsoft.VisualBasic;

namespace talrinix
{
	/// <summary>
	/// 1スレッドに関する動作と資料を保存するクラス.
	/// </summary>
	public class RESTAB
	{
		/// <summary>板名.</summary>
		public string	m_bbsname;
		/// <summary>板ID.</summary>
		public string	m_boardid;
		/// <summary>スレッド番号(dat番号).</summary>
		public ulong	m_datno;
		/// <summary>サーバー名.</summary>
		private string	m_server;
		/// <summary>title.</summary>
		private string	m_title;
		/// <summary>SBによる板情報のクラス.</summary>
		private BOARDDATA m_board;
		/// <summary>親ペイン.</summary>
		public RESPANE			m_parent;
		/// <summary>レスリスト.</summary>
		public List<RESDATA>	m_reslist;
		/// <summary>UC.</summary>
		private UC_RESTAB	m_ucrestab;
		/// <summary>変換されたHtml文字列.</summary>
		public string		m_formedhtml;
		/// <summary>datサイズ.</summary>
		public int			m_datsize;
		/// <summary>取得日時.</summary>
		private string		m_readtime;
		/// <summary>書き込み日時.</summary>
		private string		m_sendtime;
		/// <summary>レスの数.</summary>
		public int			m_resmax;
		/// <summary>scroll位置.</summary>
		private int			m_scrollpos;
		/// <summary>過去ログにdatがあるかどうか.</summary>
		private bool		m_localdat;
		/// <summary>生きたスレにあるかどうか.</summary>
		private bool		m_livedat;
		/// <summary>出現したid.</summary>
		private List<POSTEDID>	m_postid;
		/// <summary>出現したbe.</summary>
		private List<POSTEDID>	m_postbe;
		/// <summary>Idの出現ポジション.</summary>
		private List<int>		m_idpos;
		/// <summary>Beの出現ポジション.</summary>
		private List<int>		m_bepos;
		/// <summary>読込中かどうか.</summary>
		private bool		m_reading;
		/// <summary>デッドログから除く動作が行われたことを示す.</summary>
		private bool		m_removed;
		/// <summary>外部リンクを示す場合はリンク先が格納される.</summary>
		public string			m_url;
		/// <summary>メインウィンドウ.</summary>
		private MainWindow		m_main;
		/// <summary>2chnetアイコン.</summary>
		private bool			m_2chicon;
		/// <summary>エラー文字列.</summary>
		public string			m_lastexceptionmes;
		/// <summary>エラータイプ.</summary>
		public Type				m_lastexceptiontype;

		/// <summary>
		/// Page prefix for the rendered thread; createhtml appends a FONT and DL opening after it,
		/// and STR_HTMLFOOTER closes the DL, FONT, BODY and HTML tags in that order.
		/// </summary>
		public const string STR_HTMLHEADER = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 3.2 Final//EN\">\r\n<HTML><HEAD><META HTTP-EQUIV=\"Content-Type\" CONTENT=\"text/html; charset=utf-8\"></HEAD><BODY BGCOLOR=\"#FFFFFF\">";
		public const string STR_HTMLFOOTER = "</DL></FONT></BODY></HTML>";
		/// <summary>
		/// Prefix of a javascript be() link that can appear in a dat date/ID field; getid splits on
		/// it and turns the text after it into a BE value.
		/// </summary>
		public const string STR_2CHNETBE = "<a href=\"javascript:be(";
		public const string STR_ZNTAG = "zonu://";
		/// <summary>
		/// make1res writes these prefixes as hrefs for res numbers, IDs and BEs, and popup
		/// recognises a navigated link by checking that the text starts with one of them; ID and BE
		/// links are followed by the value, '?', and the res number.
		/// </summary>
		public const string STR_RESNO = "zonu://res/?no=";
		public const string STR_IDANCHOR = "zonu://id/?id=";
		public const string STR_BEANCHOR = "zonu://be/?id=";
		/// <summary>
		/// The .thinfo file is kept under the thread-info folder, while the .inf file sits beside
		/// the .dat in the board log folder.
		/// </summary>
		private const string EXT_THINFO = ".thinfo";
		public const string EXT_INF = ".inf";

		
		/// <summary>
		/// 個別のスレッド情報.
		/// </summary>
		public class THINFO
		{
			/// <summary>表示位置.</summary>
			public int		thiScrollpos = 0;
			/// <summary>レス登録数.</summary>
			public int		thiResmax = 0;
			/// <summary>スレタイトル.</summary>
			public string	thiTitle = "";
		}
		
		/// <summary>
		/// .infファイルの情報.
		/// </summary>
		public class INFINFO
		{
			/// <summary>
			/// Snapshot of the values makeinf writes; the parameterless constructor lets callers
			/// without a RESTAB fill one by hand for the static makeinf.
			/// </summary>
			public string	m_url;
			public string	m_bbsname;
			public string	m_boardurl;
			public string	m_boardid;
			public ulong	m_datno;
			public string	m_title;
			public int		m_datsize;
			public string	m_readtime;
			public string	m_sendtime;
			public int		m_scrollpos;
			public int		m_resmax;
			public bool		m_livedat;
			public bool		m_removed;
			/// <summary>
			/// makeinf stores its failure message and exception type here, on this object and not
			/// on the RESTAB it was built from.
			/// </summary>
			public string	m_lastexceptionmes;
			public Type		m_lastexceptiontype;
			
			/// <summary>
			/// コンストラクタ.
			/// </summary>
			public INFINFO()
			{
			}
			
			/// <summary>
			/// コンストラクタ.
			/// </summary>
			public INFINFO(RESTAB tgt)
			{
				m_bbsname = tgt.m_bbsname;
				m_boardid = tgt.m_boardid;
				m_datno = tgt.m_datno;
				m_title = tgt.m_title;
				m_datsize = tgt.m_datsize;
				m_readtime = tgt.m_readtime;
				m_sendtime = tgt.m_sendtime;
				m_scrollpos = tgt.m_scrollpos;
				m_resmax = tgt.m_resmax;
				m_livedat = tgt.m_livedat;
				m_removed = tgt.m_removed;
				// The board URL is read from m_board, so this constructor needs a tab created with
				// a board; makethreadinfofiles returns before reaching here for external-page
				// tabs.
				m_boardurl = tgt.m_board.m_url;
				// The dat URL from the board class is what makeinf writes as the Url= line.
				m_url = App.m_boardclass.geturl(m_boardid, m_bbsname, m_datno);
			}
			
			/// <summary>
			/// send-timeを設定.
			/// </summary>
			public void setsendtime(DateTime datetime)
			{
				// Same zero-padded 24-hour format that readthread uses for m_readtime, so both
				// LAST_LOAD and LAST_SENT values read alike in the .inf file.
				m_sendtime = datetime.ToString("yyyy/MM/dd HH:mm:ss");
			}
		}

		// -----------------------------------------------------
		// public

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public RESTAB(string bbsname, string boardid, ulong datno, RESPANE parent, MainWindow main)
		{
			m_parent = parent;
			m_bbsname = bbsname;
			m_boardid = boardid;
			m_datno = datno;
			m_board = App.m_boardclass.getboarddatabyid(boardid, bbsname);	//nullでも作る
			m_server = m_board.m_servername;
			m_reslist = new List<RESDATA>();
			m_postid = new List<POSTEDID>();
			m_idpos = new List<int>();
			m_postbe = new List<POSTEDID>();
			m_bepos = new List<int>();
			m_reading = false;
			m_removed = false;
			m_url = null;
			m_main = main;
			
			// Must run before any HTML is built, because make1res chooses between icons and
			// checkboxes from m_2chicon.
			check2chicon();
			
			// The control is created last because it receives this instance; createhtml later
			// navigates it, so reading needs this tab to be open.
			m_ucrestab = new UC_RESTAB(this);
			parent.addtab(m_ucrestab, -1, true);
		}
		
		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public RESTAB(string url, RESPANE parent, MainWindow main)
		{
			// External-link tab: a non-empty m_url makes isextpage true, and reload sends such a
			// tab to updateexpage instead of reopening a thread.
			m_parent = parent;
			m_bbsname = null;
			m_boardid = null;
			m_board = null;
			m_server = null;
			m_reslist = null;
			m_postid = null;
			m_postbe = null;
			m_bepos = null;
			m_reading = false;
			m_removed = false;
			m_url = url;
			m_main = main;
			
			m_ucrestab = new UC_RESTAB(this);
			parent.addtab(m_ucrestab, -1, true);
		}
		
		/// <summary>
		/// スレッド情報を生成する.板情報生成後、つまりinfの生成に必要な情報が揃った時に呼ぶ.
		/// </summary>
		public void makethreadinfofiles(bool atopen)
		{
			// External pages and threads marked removed from the dead-log list write no info
			// files.
			if(m_url != null && m_url.Length > 0) return;
			if(m_removed) return;
			
			// The scroll position is taken from the control just before saving, so both the .inf
			// TOP value and the .thinfo first field record where the user currently is.
			m_scrollpos = m_ucrestab.getscrolly();
			makeinf(new INFINFO(this));
			// atopen is passed through so that, when a tab opens, an existing .thinfo keeps its
			// stored position instead of being overwritten.
			makethinfo(atopen);
		}
		
		/// <summary>
		/// タブが削除されたとき.
		/// </summary>
		public void close()
		{
			m_reading = false;
			// Clearing m_ucrestab turns later closepopup calls into no-ops for this tab.
			if(m_ucrestab != null) m_ucrestab.close();
			m_ucrestab = null;
		}
		
		/// <summary>
		/// ポップアップ動作を終わる.マウスストロークの時に使う
		/// </summary>
		public void closepopup()
		{
			if(m_ucrestab != null) m_ucrestab.closepopup(false);
		}
		
		/// <summary>
		/// 板名を返す.板情報がnullの場合は2ch.scとなる.
		/// </summary>
		public string getbbsname(bool ngw)
		{
			// A blank or whitespace bbs name is replaced in the field itself, so every later
			// method of this tab also sees the default name.
			if(m_bbsname == null || m_bbsname.Trim().Length == 0) m_bbsname = "2ch.sc";
			
			string	bbs = m_bbsname;
			// With ngw set, the name is passed through NGWORD's bbs-name filter before being
			// returned.
			if(ngw) bbs = NGWORD.ngwbbsname(bbs);
			return bbs;
		}
		
		/// <summary>
		/// 板IDを返す.
		/// </summary>
		public string getboardid()
		{
			return m_boardid;
		}
		
		/// <summary>
		/// datNoを返す.
		/// </summary>
		public ulong getdatno()
		{
			return m_datno;
		}
		
		/// <summary>
		/// title.
		/// </summary>
		public string gettitle(bool ngw)
		{
			// A null title comes back as null and a blank one unchanged, without NG processing.
			if(m_title == null || m_title.Trim().Length == 0) return m_title;
			
			string	ttl = m_title;
			string	bbs = m_bbsname;
			
			// With ngw the NGWORD title filter handles the text; otherwise only titles containing
			// '&' are HTML-decoded, so an entity such as &amp; shows as a plain ampersand.
			if(ngw) ttl = NGWORD.ngwtitle(ttl, bbs, true);
			else if(ttl.IndexOf("&") >= 0) ttl = ASSIST.htmldecode(ttl);
			
			return ttl;
		}
		
		/// <summary>
		/// 板情報を返す.
		/// </summary>
		public BOARDDATA getboardclass()
		{
			return m_board;
		}
		
		/// <summary>
		/// 板名を返す.
		/// </summary>
		public string getboardname(bool ngw)
		{
			// External pages have no board, so an empty name is returned before m_board is
			// touched.
			if(m_url != null && m_url.Length > 0) return "";
			
			if(!ngw) return m_board.m_boardname;
			
			string			brdnameo = m_board.m_boardname;
			string			bbsnameo = m_board.m_bbsname;
			return NGWORD.ngwboardname(bbsnameo, brdnameo);
		}
		
		/// <summary>
		/// URL.
		/// 外部リンクの場合はリンク先を返す.
		/// </summary>
		public string getdisplayedurl()
		{
			string			url;
			
			// Builds the browsable read.cgi URL from the server name, board id and dat number; for
			// board "abc" and dat 123 the path ends in test/read.cgi/abc/123. Any other bbs name
			// uses https and the other domain.
			if(m_bbsname == "2ch.sc")
			{
				url = "http://";
				url += App.m_boardclass.getservernamebyid(m_boardid, m_bbsname, true) + ".2ch.sc/";
				url += "test/read.cgi/";
				url += m_boardid + "/";
				url += m_datno.ToString();
			}
			else
			{
				url = "https://";
				url += App.m_boardclass.getservernamebyid(m_boardid, m_bbsname, true) + ".open2ch.net/";
				url += "test/read.cgi/";
				url += m_boardid + "/";
				url += m_datno.ToString();
			}
			return url;
		}
		
		/// <summary>
		/// getUrl.
		/// </summary>
		public string getdaturl()
		{
			// The fetch URL; readthread downloads from it and the .inf Url= line records it.
			return App.m_boardclass.geturl(m_boardid, m_bbsname, m_datno);
		}
		
		/// <summary>
		/// 過去ログのフルパスを作成.
		/// </summary>
		public string getdatfilefullpath()
		{
			// Local dat path is the board log folder plus the dat number and ".dat"; readthread
			// checks whether it exists before downloading.
			return ASSIST.getboardlogdir(m_bbsname, m_boardid, false) + m_datno.ToString() + ".dat";
		}
		
		/// <summary>
		/// レス情報を返す.
		/// </summary>
		public void getresinfo(out string boardid, out ulong datno, out string title)
		{
			boardid = getboardid();
			datno = getdatno();
			title = gettitle(false);
		}
		
		/// <summary>
		/// ライブスレかどうか.
		/// </summary>
		public bool isthreadalive()
		{
			return m_livedat;
		}
		
		/// <summary>
		/// 過去dat落ちスレかどうか.
		/// </summary>
		public bool isthreadlogged()
		{
			return m_localdat;
		}
		
		/// <summary>
		/// スレッドの再読み込み.
		/// </summary>
		public void reload(bool select)
		{
			if(isextpage())
			{
				// External pages reload through the control and skip the thread path.
				updateexpage();
				return;
			}
			// Threads are reloaded by asking the parent pane to open the same bbs, board, dat
			// number and title again.
			m_parent.openthread(m_bbsname, m_boardid, m_datno, m_title);
		}
		
		/// <summary>
		/// スレッドの更新読み込み.
		/// </summary>
		/// <returns>0.正常 -1.読み込めなかった.</returns>
		public int updatethread(bool select)
		{
			int			ret;
			
			// On a failed read the info files are left as they were and the error code goes back
			// to the caller.
			ret = readthread();
			if(ret < 0) return ret;
			
			// false means an existing .thinfo is rewritten when its text has changed.
			makethreadinfofiles(false);
			
			if(select) m_parent.selecttab(m_ucrestab);
			return 0;
		}
		
		/// <summary>
		/// readThreadで読込中かどうかのフラグを読む.
		/// </summary>
		public bool isreading()
		{
			return m_reading;
		}
		
		/// <summary>
		/// readThreadで読込中かどうかのフラグを設定する.
		/// </summary>
		public void setreading(bool sw)
		{
			m_reading = sw;
		}
		
		/// <summary>
		/// ユーザーコントロールのクラスを返す.
		/// </summary>
		public UC_RESTAB getui()
		{
			return m_ucrestab;
		}
		
		/// <summary>
		/// deadログ一覧から削除する動作.
		/// </summary>
		public bool removelog()
		{
			// External pages and already removed threads count as done and return true.
			if(m_url != null && m_url.Length > 0) return true;
			if(m_removed) return true;
			
			// The board class sets the removal marker; m_localdat is cleared whatever that call
			// returns, so isthreadlogged reports false afterwards.
			bool		ret = App.m_boardclass.setremovemarker(m_bbsname, m_boardid, m_datno, true);
			m_localdat = false;
			
			return ret;
		}
		
		/// <summary>
		/// m_removedのフラグを操作する.
		/// </summary>
		public void setremoveflag(bool sw)
		{
			m_removed = sw;
		}
		
		/// <summary>
		/// 外部リンクかどうか.
		/// </summary>
		public bool isextpage()
		{
			if(m_url != null && m_url.Length > 0) return true;
			return false;
		}
		
		/// <summary>
		/// 臨時：2chネトラーアイコンの有無をチェック.
		/// </summary>
		private void check2chicon()
		{
			// Icons are used only when both image files exist in the resource folder; if either is
			// missing make1res falls back to a checkbox for each res.
			m_2chicon = false;
			string fname = App.Setting.m_resdir + "res_2ch.png";
			if(!File.Exists(fname)) return;
			fname = App.Setting.m_resdir + "res_5ch.png";
			if(!File.Exists(fname)) return;
			
			m_2chicon = true;
		}
		
		/// <summary>
		/// スレッド情報ファイルを生成.
		/// </summary>
		public static bool makeinf(INFINFO tgt)
		{
			// Only live threads not marked removed get an .inf file; the skipped cases still
			// return true.
			if(!tgt.m_livedat) return true;
			if(tgt.m_removed) return true;
			
			StreamWriter sw = null;
			bool ret = false;
			string fname = getinffilename(tgt.m_bbsname, tgt.m_boardid, tgt.m_datno);
			
			try
			{
				// Opens with append false, so the file is rewritten in App.m_encoding on each
				// save.
				sw = new StreamWriter(fname, false, App.m_encoding);
				
				// Key=value lines; only Size, Url, Title, READ (the res count), BOARDURL, TOP (the
				// scroll position) and the two times vary, and the others are written as
				// constants.
				sw.WriteLine("DateTime=");
				sw.WriteLine("Size=" + tgt.m_datsize);
				sw.WriteLine("Url=" + tgt.m_url);
				sw.WriteLine("Title=" + tgt.m_title);
				sw.WriteLine("BOLD=0");
				sw.WriteLine("REVERSE=0");
				sw.WriteLine("Color=clWindowText");
				sw.WriteLine("ABONE=0");
				sw.WriteLine("INVISIBLE=0");
				sw.WriteLine("READ=" + tgt.m_resmax);
				sw.WriteLine("BBSTYPE=0");
				sw.WriteLine("BOARDURL=" + tgt.m_boardurl);
				sw.WriteLine("TOP=" + tgt.m_scrollpos);
				sw.WriteLine("READALL=0");
				sw.WriteLine("PRIORITY=0");
				sw.WriteLine("READ_POS=0");
				sw.WriteLine("UPDCHECK=0");
				// LAST_LOAD and LAST_SENT are written only when a time is known, so a thread never
				// read or posted to has no such lines.
				if(tgt.m_readtime != null) sw.WriteLine("LAST_LOAD=" + tgt.m_readtime);
				if(tgt.m_sendtime != null) sw.WriteLine("LAST_SENT=" + tgt.m_sendtime);
				ret = true;
			}
			catch(Exception e)
			{
				// A failure is recorded on the passed object and shown in a message box naming the
				// board and dat file, and the method returns false.
				tgt.m_lastexceptionmes = e.Message;
				tgt.m_lastexceptiontype = e.GetType();
				MessageBox.Show(".infの書き込みに失敗しました\n(" + tgt.m_boardid + "/" + tgt.m_datno.ToString() + ".dat\n\n"
					+ e.Message + "\n" + e.GetType(), "z1v");
				ret = false;
			}
			
			// The writer is closed after both the success and the failure path, so a write that
			// fails after the file was opened still releases it.
			if(sw != null) sw.Close();
			return ret;
		}
		
		/// <summary>
		/// ファイル名をフルパスで作成して返す.
		/// </summary>
		public static string getinffilename(string bbsname, string boardid, ulong datno)
		{
			// Same folder as the .dat, so dat 123 gives a name ending in 123.inf next to 123.dat.
			return ASSIST.getboardlogdir(bbsname, boardid, false) + datno.ToString() + EXT_INF;
		}
		
		// -----------------------------------------------------
		// private

		/// <summary>
		/// スレッド別情報を書き出す.
		/// </summary>
		private bool makethinfo(bool atopen)
		{
			if(m_removed) return true;
			
			bool			ret;
			string			fname, old, txt;
			EXCEPTIONINFO	ei = new EXCEPTIONINFO();
			
			// A folder failure copies the message and type from EXCEPTIONINFO into this tab's
			// error fields and skips the write.
			ret = createthinfodir(m_bbsname, m_boardid, ei);
			if(ret == false)
			{
				m_lastexceptionmes = ei.m_message;
				m_lastexceptiontype = ei.m_type;
				return false;
			}
			
			// Title goes last so its commas survive: analyzethinfo splits into at most three
			// parts, so scroll 240, 512 res and title "A,B" give "240,512,A,B", which reads back
			// intact.
			txt = m_scrollpos.ToString() + "," + m_resmax.ToString() + "," + m_title;
			
			fname = getthreadinfofilename(m_bbsname, m_boardid, m_datno);
			if(File.Exists(fname))
			{
				// When the tab is opening, an existing file is kept as it is.
				if(atopen) return true;
				
				old = null;
				try
				{
					// If the old file cannot be read, old stays null and differs from txt, so the
					// file is rewritten.
					old = File.ReadAllText(fname);
				}
				catch(Exception e)
				{
					m_lastexceptionmes = e.Message;
					m_lastexceptiontype = e.GetType();
					old = null;
				}
				
				// Identical content is not written again.
				if(old == txt) return true;
			}
			
			ret = true;
			try
			{
				File.WriteAllText(fname, txt);
			}
			catch(Exception e)
			{
				m_lastexceptionmes = e.Message;
				m_lastexceptiontype = e.GetType();
				MessageBox.Show("スレッド情報の保存に失敗しました\n(" + fname + ")\n\n"
					+ e.Message + "\n" + e.GetType(), "z1v");
				ret = false;
			}
			return ret;
		}
		
		/// <summary>
		/// スレッド別情報を読み込む.
		/// </summary>
		public static int analyzethinfo(string bbsname, string boardid, ulong datno, THINFO inf)
		{
			// Returns 0 when no file exists and leaves inf untouched, -1 after a read error (a
			// message box is shown), and otherwise the parsed scroll position.
			string	fname = getthreadinfofilename(bbsname, boardid, datno);
			if(!File.Exists(fname)) return 0;
			
			string	text;
			int		ret;
			bool	rdok = true;
			
			text = "";
			ret = -1;
			try
			{
				text = File.ReadAllText(fname);
			}
			catch(Exception e)
			{
				rdok = false;
				MessageBox.Show("スレッド情報の取得に失敗しました\n(" + fname + ")\n\n"
					+ e.Message + "\n" + e.GetType(), "z1v");
			}
			if(rdok) ret = analyzethinfo(text, inf);
			return ret;
		}
		
		/// <summary>
		/// スレッド情報を解析.
		/// </summary>
		public static int analyzethinfo(string text, THINFO inf)
		{
			// Defaults are set first, so a short or malformed text leaves zeros and an empty title
			// in inf.
			if(inf != null)
			{
				inf.thiScrollpos = 0;
				inf.thiResmax = 0;
				inf.thiTitle = "";
			}
			
			// At most three parts, so commas inside the title stay in the third part.
			string[] opts = text.Split(new char[]{','}, 3);	// タイトルの ',' は切らない
			
			int scrollpos;
			// A non-numeric or negative field becomes 0: "abc,5,T" gives scroll 0, res count 5,
			// title "T".
			if(!int.TryParse(opts[0], out scrollpos)) scrollpos = 0;
			if(scrollpos < 0) scrollpos = 0;
			
			int resmax = 0;
			// With no second field resmax stays 0; the title is copied only when a third part
			// exists.
			if(opts.Length > 1 && !int.TryParse(opts[1], out resmax)) resmax = 0;
			if(resmax < 0) resmax = 0;
			
			if(inf != null)
			{
				inf.thiScrollpos = scrollpos;
				inf.thiResmax = resmax;
				if(opts.Length > 2) inf.thiTitle = opts[2];
			}
			
			// Only the scroll position is returned; the res count and title reach the caller
			// through inf.
			return scrollpos;
		}
		
		/// <summary>
		/// 情報保存ファイル名を生成.
		/// </summary>
		public static string getthreadinfofilename(string bbsname, string boardid, ulong datno)
		{
			// The .thinfo folder comes from ASSIST.getthreadinfodir, separate from the board log
			// folder used for .dat and .inf.
			return ASSIST.getthreadinfodir(bbsname, boardid) + datno.ToString() + EXT_THINFO;
		}
		
		/// <summary>
		/// スレッド情報を生成することなく直接作成する.
		/// </summary>
		public static bool makethinfodirect(string bbsname, string boardid, ulong datno, int resmax, string title)
		{
			// Writes a .thinfo with scroll position 0 without a RESTAB; an existing file is left
			// alone and counts as success.
			string	fname = getthreadinfofilename(bbsname, boardid, datno);
			
			if(File.Exists(fname)) return true;
			
			bool			ret;
			
			ret = createthinfodir(bbsname, boardid, null);
			if(ret == false)
			{
				return false;
			}
			
			string	text;
			// Same "scroll,resmax,title" layout that analyzethinfo parses.
			text = "0," + resmax.ToString() + "," + title;
			
			try
			{
				File.WriteAllText(fname, text, App.m_encoding);
			}
			catch(Exception e)
			{
				ret = false;
				string mes = string.Format("スレッド情報生成(直接生成)に失敗しました\n({0})\n\n{1}\n{2}", fname, e.Message, e.GetType());
				MessageBox.Show(mes, "z1v");
			}
			return ret;
		}
		
		/// <summary>
		/// 情報保存用フォルダを生成.
		/// </summary>
		public static bool createthinfodir(string bbsname, string boardid, EXCEPTIONINFO ei)
		{
			// Calls ASSIST.getthreadinfodir for the folder, discards what it returns, and reports
			// true.
			ASSIST.getthreadinfodir(bbsname, boardid);
			return true;
		}
	
		/// <summary>
		/// レスを読み込む.
		/// </summary>
		/// <returns>0.正常 -1.読み込めなかった.</returns>
		public int readthread()
		{
			// The reading flag stays set for the whole read; both return paths clear it.
			setreading(true);
			
			// Previous results are cleared so a reload rebuilds the list, the size and the res
			// count from the new text.
			m_reslist.Clear();
			m_datsize = 0;
			m_resmax = 0;
			
			// Reading a thread clears its removal marker in the board class; setremoveflag(false)
			// below clears the local flag to match.
			App.m_boardclass.clearremovemarker(m_boardid, m_datno, m_bbsname);
			
			string			url = getdaturl();
			string			infofname;
			string			datpath = getdatfilefullpath();
			
			// m_localdat records whether a local dat existed before this download.
			m_localdat = File.Exists(datpath);
			m_livedat = false;
			
			string		datstr;
			INFANALYZE	info = new INFANALYZE();
			
			infofname = getinffilename(m_bbsname, m_boardid, m_datno);
			// When the .inf parses, its last-get and last-written times seed the fields, so a
			// download that reports failure still keeps the stored read time.
			if(App.m_boardclass.analyzeinf(infofname, info))
			{
				m_readtime = info.m_threaddata.m_lastget;
				m_sendtime = info.m_threaddata.m_lastwritten;
			}
			
			WEBINFO		wi = new WEBINFO("z1v");
			wi.m_bbsname = m_bbsname;
			wi.m_boardid = m_boardid;
			wi.m_datno = m_datno;
			// The downloaded or local text comes back in wi.m_text, and wi.m_urlexist decides
			// m_livedat.
			bool read = ASSIST.readhtml(url, datpath, true, false, wi, true);
			datstr = wi.m_text;
			m_livedat = wi.m_urlexist;
			
			setremoveflag(false);
			
			// The read time is updated only when readhtml returns true.
			if(read) m_readtime = wi.m_lastread.ToString("yyyy/MM/dd HH:mm:ss");
			
			// A negative result from createhtml clears the reading flag and returns -1 before the
			// thread panes or logged counts are touched.
			if(createhtml(datstr) < 0)
			{
				setreading(false);
				return -1;
			}
			
			//同じスレを開いているスレパネ分の情報を書換える
			List<THREADTAB> rclist = new List<THREADTAB>();
			// Collects the thread-list tabs showing this board; only when the thread is live does
			// each matching THREADDATA get the new read time and res count and have its new-res
			// count reset.
			App.m_threadpane.isopenedbyboardid(m_bbsname, m_boardid, rclist, true);
			if(rclist.Count > 0 && m_livedat)
			{
				foreach(var tclass in rclist)
				{
					var tdlist = tclass.m_threadlist;
					if(tdlist.Count == 0) continue;
					
					THREADDATA tdat = null;
					for(int k = 0; k < tdlist.Count; ++k)
					{
						if(tdlist[k].m_datno == m_datno)
						{
							tdat = tdlist[k];
							break;
						}
					}
					
					if(tdat == null) continue;
					
					tdat.m_lastget = m_readtime;
					// Both counts are stored as ushort, so a res count above 65535 would wrap.
					tdat.m_resmax = (ushort)m_resmax;
					tdat.m_logged = (ushort)m_resmax;
					tdat.m_newres = 0;
					
					// A dropped thread keeps its status; any other status is reset to none.
					if(tdat.m_status != THREADDATA.THATTR_DROPPED) tdat.m_status = THREADDATA.THATTR_NONE;
				}
				
				var selected = App.m_threadpane.getselected();
				// The thread pane's buttons are refreshed only when its selected tab shows this
				// same board.
				if(selected != null && selected.getboardid() == m_boardid && selected.getbbsname() == m_bbsname) App.m_threadpane.updateuibutton(false);
			}
			
			App.m_boardclass.updatelogged(m_boardid, m_bbsname, true);
			setreading(false);
			
			return 0;
		}
		
		/// <summary>
		/// 取得した2chdatからhtmlを生成.
		/// </summary>
		private int createhtml(string datstr)
		{
			RESDATA			resdata;
			StringReader	srdr = new StringReader(datstr);
			
			// The ID and BE tables are rebuilt for each read; the position lists start with a
			// single 0.
			m_postid.Clear();
			m_postbe.Clear();
			m_idpos.Clear();
			m_bepos.Clear();
			m_idpos.Add(0);
			m_bepos.Add(0);
			
			int				resno = 1;
			string			onedat;
			string[]		resarray;
			// Each dat line has the form name<>mail<>date-and-ID<>body<>title; lines with fewer
			// than four fields are skipped and do not use up a res number.
			while(srdr.Peek() > -1)
			{
				onedat = srdr.ReadLine();
				resarray = onedat.Split(new string[]{"<>"}, StringSplitOptions.None);
				if(resarray.Length < 4) continue;
				
				// Only the first valid line carries the title, and it must have exactly five
				// fields; otherwise the title is cleared and a message is shown.
				if(resno == 1)
				{
					if(resarray.Length != 5)
					{
						m_title = "";
						MessageBox.Show("RESTAB::createhtml()\nスレタイが存在しません", "z1v");
					}
					else
					{
						m_title = resarray[4];
					}
				}
				
				// The RESDATA keeps the raw line, which htmlfile later parses again for export.
				m_reslist.Add(new RESDATA(onedat));
				resdata = m_reslist[m_reslist.Count-1];
				
				// getid fills the date, ID, BE and the from-net flag on resdata; its return value
				// is not needed here.
				getid(resarray[2], resdata);

				if(resdata.m_id != null && resdata.m_id.Length>0)
				{
					// Res numbers are grouped by ID, so an ID seen at res 3 and 7 becomes one
					// POSTEDID holding [3, 7]; make1res colours IDs by that count and popup lists
					// the other res.
					var foundid = m_postid.Find(dst => dst.m_id == resdata.m_id);
					if(foundid != null) foundid.m_resno.Add(resno);
					else m_postid.Add(new POSTEDID(resdata.m_id, resno));
				}
				if(resdata.m_be != null && resdata.m_be.Length > 0)
				{
					var foundbe = m_postbe.Find(dst => dst.m_id == resdata.m_be);
					if(foundbe != null) foundbe.m_resno.Add(resno);
					else m_postbe.Add(new POSTEDID(resdata.m_be, resno));
				}

				// Each res starts visible and opaque; the NG checks below can only hide it or make
				// it transparent, never undo an earlier hit.
				resdata.m_disp = true;
				resdata.m_transparent = false;
				
				string		name = resarray[0];		/* 名前 */
				string		mail = resarray[1];		/* メール */
				string		res = resarray[3];		/* レス本体 */
				string		day = resdata.m_datetime;
				string		id = resdata.m_id;
				string		be = resdata.m_be;
				
				NGWORDDATA	ngw;
				
				// Each of the six fields is checked in turn, and NGWORD writes its output for the
				// field back into resdata; any hit calls createhtml_setskip.
				ngw = NGWORD.ngword(name, m_bbsname, m_boardid, NGWORD.PLACE_HANDLENAME, out resdata.m_hn);
				if(ngw != null) createhtml_setskip(ngw, resdata);
				
				ngw = NGWORD.ngword(mail, m_bbsname, m_boardid, NGWORD.PLACE_MAIL, out resdata.m_mail);
				if(ngw != null) createhtml_setskip(ngw, resdata);
				
				// The date, the ID and the BE are all checked under the ID/time place.
				ngw = NGWORD.ngword(day, m_bbsname, m_boardid, NGWORD.PLACE_IDTIME, out resdata.m_datetime);
				if(ngw != null) createhtml_setskip(ngw, resdata);
				
				ngw = NGWORD.ngword(id, m_bbsname, m_boardid, NGWORD.PLACE_IDTIME, out resdata.m_id);
				if(ngw != null) createhtml_setskip(ngw, resdata);
				
				ngw = NGWORD.ngword(be, m_bbsname, m_boardid, NGWORD.PLACE_IDTIME, out resdata.m_be);
				if(ngw != null) createhtml_setskip(ngw, resdata);
				
				// The body is checked under the write-res place, and its output becomes m_res,
				// which htmllink converts next.
				ngw = NGWORD.ngword(resarray[3], m_bbsname, m_boardid, NGWORD.PLACE_WRITERES, out resdata.m_res);
				if(ngw != null) createhtml_setskip(ngw, resdata);
				
				resno++;
			}
			// m_resmax must be set before the link pass, because analyzeanchor and getpopuprange
			// reject anchor numbers above it.
			m_resmax = m_reslist.Count;
			
			resno = 1;
			// A limit of 0 or less keeps every anchor target.
			int	a_max = (int)App.Setting.m_anchortomax;		//anchor To 最大取得数 2016/09/30
			bool mainloop_error = false;
			foreach(var restemp in m_reslist)
			{
				try
				{
					// htmllink returns the linked body and fills m_anchorto with the res numbers
					// this res points to.
					restemp.m_res = htmllink(resno, restemp, restemp.m_res);
					// With a limit of 10 and 15 targets, type 0 keeps the first 10 and type 1
					// clears all of them; any other type leaves the list unchanged.
					if(a_max > 0 && restemp.m_anchorto.Count > a_max)
					{
						switch(App.Setting.m_anchortomaxtype)
						{
						case 0:
							restemp.m_anchorto.RemoveRange(a_max, restemp.m_anchorto.Count - a_max);
							break;
						case 1:
							restemp.m_anchorto.Clear();
							break;
						}
					}
				}
				catch(Exception e)
				{
					// A failing res leaves its body unlinked; Yes goes on with the next res, while
					// No stops the pass so later res also stay unlinked.
					if(MessageBox.Show("リンク解析中にエラーが発生しました\n解析を続行しますか？\n\n" + e.Message,
						"z1v", MessageBoxButton.YesNo, MessageBoxImage.Hand, MessageBoxResult.Yes) == MessageBoxResult.No)
					{
						mainloop_error = true;
						MessageBox.Show("リンク解析を中止します", "z1v");
					}
				}
				if(mainloop_error) break;
				
				resno++;
				// Sleep(0) every 50 res yields the thread during long threads.
				if(resno%50 == 0) System.Threading.Thread.Sleep(0);
			}
			
			// Inverts the links: if res 5 points to res 2, res 2's m_anchorfrom gets 5. Targets
			// outside 1..count are ignored, and m_anchorto is emptied afterwards.
			resno = 1;
			foreach(var restemp in m_reslist)
			{
				foreach(var toresno in restemp.m_anchorto)
				{
					if(toresno <= 0 || toresno > m_reslist.Count) continue;
					m_reslist[toresno-1].m_anchorfrom.Add(resno);
				}
				restemp.m_anchorto.Clear();
				
				resno++;
			}
			
			// Hidden res are left out, but numbering still counts them, so NO anchors and res
			// links keep their numbers.
			m_formedhtml = RESTAB.STR_HTMLHEADER;
			m_formedhtml += "<FONT FACE=\"" + App.Setting.m_fontface + "\"><DL>\r\n";
			
			resno = 1;
			foreach(var restemp in m_reslist)
			{
				if(restemp.m_disp) m_formedhtml += make1res(resno, restemp);
				resno++;
			}
			m_formedhtml += RESTAB.STR_HTMLFOOTER;
			
			// The finished page is loaded into the tab's browser control, then makeevent is called
			// on the control.
			m_ucrestab.WEB_RES.NavigateToString(m_formedhtml);
			m_ucrestab.makeevent();
			
			return 0;
		}
		
		/// <summary>
		/// NGWordの後ろに続く処理を判断する.
		/// </summary>
		private void createhtml_setskip(NGWORDDATA ngw, RESDATA resdata)
		{
			// Transparent makes make1res draw the body in white; remove leaves the res out of the
			// page and out of popups. Other process values change nothing.
			switch(ngw.m_process)
			{
			case NGWORD.PROCESS_TRANSPARENT:
				resdata.m_transparent = true;
				break;
			case NGWORD.PROCESS_REMOVE:
				resdata.m_disp = false;
				break;
			}
		}
		
		/// <summary>
		/// IDとBEを取得して、レスから抜く.
		/// </summary>
		private string getid(string res, RESDATA resdat)
		{
			// All parsed fields are reset so values from a reused RESDATA cannot remain.
			resdat.m_id = null;
			resdat.m_be = null;
			resdat.m_from2chnet = false;
			resdat.m_datetime = null;

			int id, be, a_href, net;
			int pos;
			string temp;
			string[] spl;
			string rtn = res;

			id = res.IndexOf("ID:");
			be = res.IndexOf("BE:");
			a_href = res.IndexOf(RESTAB.STR_2CHNETBE);
			net = res.IndexOf(".net");

			// With no marker at all, the whole field is the date.
			if(id < 0 && be < 0 && a_href < 0 && net < 0)
			{
				resdat.m_datetime = res;
			}
			else if(id < 0 && be < 0 && a_href < 0)
			{
				resdat.m_from2chnet = true;
				resdat.m_datetime = res;
			}
			else
			{
				// Pieces after the date are taken in the fixed order ID, BE, be-link, one for each
				// marker found; "X ID:abc BE:12" gives date "X ", ID "abc " and BE "12".
				spl = res.Split(new string[]{"ID:", "BE:", RESTAB.STR_2CHNETBE}, StringSplitOptions.None);
				resdat.m_datetime = spl[0];
				rtn = spl[0];
				pos = 1;

				if(id >= 0)
				{
					if(spl[pos].IndexOf(".net") >= 0) resdat.m_from2chnet = true;
					resdat.m_id = spl[pos];	//上で弾く為にここではtrimしない
					pos++;
				}
				if(be >= 0)
				{
					// A ".net" inside the ID or BE piece also flags the res as from the net.
					if(spl[pos].IndexOf(".net") >= 0) resdat.m_from2chnet = true;
					resdat.m_be = spl[pos];
					pos++;
				}
				if(a_href >= 0)
				{
					// A be-link piece such as 123);">?456</a> becomes the BE value "123-456".
					temp = spl[pos].Replace(");\">?", "-");
					temp = temp.Replace("</a>", "");
					resdat.m_be = temp;
					pos++;
				}
			}

			// Only the date part is returned.
			return rtn;
		}
		
		/// <summary>
		/// レス本文のURLとアンカーをリンクに変換する.
		/// </summary>
		private string htmllink(int resno, RESDATA resdata, string org)
		{
			int			i = 0, p;
			string		neword = "";
			string		tempurl, urlstr;
			string		tempanchor;
			string		anchorstr;
			char		wk;
			StringComparison	ignorecase;
			bool		flag;
			bool		atagopen = false;

			ignorecase = StringComparison.CurrentCultureIgnoreCase;
			
			// Characters that can start a tag, an entity, a URL or an anchor; any other character
			// is copied straight to the output.
			string		srchchar = "<&hHｈＨtTｔＴfF＞》≫";
			
			while(i < org.Length)
			{
				if(srchchar.IndexOf(org[i]) < 0)
				{
					neword += org[i];
					++i;
				}
				else if(org[i] == '<')
				{
					//<a href arg</a> --> <a href>
					if(org.IndexOf("<a href", i, ignorecase) == i)
					{
						// An existing a tag is copied whole through its </a>, and its href is
						// scanned for anchors into this thread; a comma right after it continues
						// as an anchor list. With no </a>, atagopen stays set and a closing tag is
						// added at the end.
						atagopen = true;
						p = org.IndexOf("</a>", i, ignorecase);
						if(p >= 0)
						{
							p += "</a>".Length;
							tempanchor = org.Substring(i, p-i);
							neword += tempanchor;
							makeanchortofromatag(resno, tempanchor, resdata);
							atagopen = false;
							
							i = p;
							if(org.Length > i && org[i] == ',') analyzeanchor(resno, org, ref i, ref neword, ",", resdata);
							
							continue;
						}
					}
					
					//<script と <img はタグとして扱わない
					if(org.IndexOf("<script ", i, ignorecase) == i)
					{
						// For script and img tags the '<' is escaped, so the tag shows as text;
						// the loop below then copies the rest up to '>'.
						neword += "&lt;";
						++i;
					}
					if(org.IndexOf("<img ", i, ignorecase) == i)
					{
						neword += "&lt;";
						++i;
					}
					
					// Any other tag is copied verbatim through its first '>', or through the end
					// of the text if there is none.
					while(i < org.Length)
					{
						neword += org[i];
						if(org[i] != '>') ++i;
						else
						{
							++i;
							break;
						}
					}
				}
				else if(org.IndexOf("ftp", i, ignorecase) == i)
				{
					for(p = 0; p < "ftp".Length; ++p)
					{
						neword += org[i + p];
					}
					i += "ftp".Length;
				}
				else
				{
					wk = org[i];
					//URLには全角は入らないはずだが、しお板は全角で"h"入ってる…
					if(wk == 'h' || wk == 'H' || wk == 't' || wk == 'T' || wk == 'ｈ' || wk == 'Ｈ')
					{
						tempurl = urlstr = "";
						tempurl = "http://";
						if(org.IndexOf(tempurl, i, ignorecase) == i)
						{
							urlstr = "http://";
						}
						else
						{
							tempurl = "ttp://";
							if(org.IndexOf(tempurl, i, ignorecase) == i)
							{
								urlstr = "http://";
							}
							else
							{
								tempurl = "tp://";
								if(org.IndexOf(tempurl, i, ignorecase) == i)
								{
									urlstr = "http://";
								}
								else
								{
									tempurl = "https://";
									if(org.IndexOf(tempurl, i, ignorecase) == i)
									{
										urlstr = "https://";
									}
									else
									{
										tempurl = "ttps://";
										if(org.IndexOf(tempurl, i, ignorecase) == i)
										{
											urlstr = "https://";
										}
										else
										{
											tempurl = "tps://";
											if(org.IndexOf(tempurl, i, ignorecase) == i)
											{
												urlstr = "https://";
											}
											else
											{
												p = "https://".Length;
												if(org.Length >= i + p)
												{
													tempanchor = org.Substring(i, p);
													tempanchor = Strings.StrConv(tempanchor, VbStrConv.Narrow, 0);
													if(tempanchor == "https://")
													{
														tempurl = org.Substring(i, p);
														urlstr = "https://";
													}
													else
													{
														p = "http://".Length;
														tempanchor = org.Substring(i, p);
														tempanchor = Strings.StrConv(tempanchor, VbStrConv.Narrow, 0);
														if(tempanchor == "http://")
														{
															tempurl = org.Substring(i, p);
															urlstr = "http://";
														}
														else
														{
															tempurl = "";
														}
													}
												}
												else
												{
													tempurl = "";
												}
											}
										}
									}
								}
							}
						}
						// The href uses the narrowed URL from geturlstr, while the link text keeps
						// the original characters.
						if(urlstr.Length > 0)
						{
							neword += "<a href=\"" + urlstr;
							i += tempurl.Length;
							geturlstr(org, ref i, out tempanchor, out urlstr, true);
							neword += tempanchor + "\">";
							neword += tempurl + urlstr;
							neword += "</a>";
							continue;
						}
					}
					
					// Markers are tested longest first, so "&gt;&gt;" and "&gt;." are not taken as
					// a single "&gt;".
					flag = true;
					anchorstr = "";
					
					//&gt;&gt;
					if(org.IndexOf("&gt;&gt;", i) == i)
					{
						anchorstr = "&gt;&gt;";
					}
					//&gt;.
					else if(org.IndexOf("&gt;.", i) == i)
					{
						anchorstr = "&gt;.";
					}
					//&gt;
					else if(org.IndexOf("&gt;", i) == i)
					{
						anchorstr = "&gt;";
					}
					//[＞＞]
					else if(org.IndexOf("＞＞", i) == i)
					{
						anchorstr = "＞＞";
					}
					//｢＞」
					else if(org[i] == '＞')
					{
						anchorstr = "＞";
					}
					//｢》]
					else if(org[i] == '》')
					{
						anchorstr = "》";
					}
					//｢≫]
					else if(org[i] == '≫')
					{
						anchorstr = "≫";
					}
					else flag = false;
					
					// Not an anchor start, for example an 'h' without a scheme, so the character
					// is copied and scanning moves on.
					if(!flag)
					{
						neword += org[i];
						++i;
					}
					else
					{
						analyzeanchor(resno, org, ref i, ref neword, anchorstr, resdata);
					}
				}
			}
			
			if(atagopen) neword += "</a>";
			return neword;
		}
		
		private void makeanchortofromatag(int resno, string text, RESDATA res)
		{
			// Finds this thread's dat number in the tag, then takes the text after the next '/' up
			// to the closing quote: for dat 123456, ".../123456/5-7"" yields "5-7", which adds 5,
			// 6 and 7 to m_anchorto without duplicates.
			int i = text.IndexOf(m_datno.ToString());
			if(i < 0) return;
			
			i = text.IndexOf('/', i);
			if(i < 0) return;
			i++;
			
			if(i >= text.Length) return;
			int p = text.IndexOf('"', i);
			if(p < 0) return;
			
			string range = text.Substring(i, p-i);
			if(range.Length == 0) return;
			
			List<int> negiri = new List<int>();
			// rangeonly parses the text directly as a range; getpopuprange caps it by m_resmax and
			// the anchor limit.
			getpopuprange(range, negiri, true);
			foreach(var tt in negiri)
			{
				if(res.m_anchorto.IndexOf(tt) < 0) res.m_anchorto.Add(tt);
			}
		}

		/// <summary>
		/// 1レス分のhtmlを生成する.
		/// </summary>
		private string make1res(int resno, RESDATA resdata)
		{
			string		html;
			string		name = resdata.m_hn;
			string		mail = resdata.m_mail;
			string		day = resdata.m_datetime;
			string		id = resdata.m_id;
			string		be = resdata.m_be;
			string		res = resdata.m_res;
			
			// NO and ID named anchors give each res a jump target.
			html = "<A NAME=\"NO" + resno.ToString() + "\"></A><A NAME=\"ID" + resno.ToString() + "\"></A><DT>";
			// With icons, each res shows one of the two images by its from-net flag; otherwise a
			// checkbox is shown, checked for res not from the net.
			if(m_2chicon)
			{
				html += "<IMG WIDTH=\"16\" SRC=\"";
				if(!resdata.m_from2chnet) html += App.Setting.m_resdir + "res_2ch.png";
				else html += App.Setting.m_resdir + "res_5ch.png";
				html += "\">";
			}
			else
			{
				html += "<INPUT TYPE=\"checkbox\" NAME=\"CHK" + resno.ToString() + "\"";
				if(!resdata.m_from2chnet) html += " checked";
				html += ">";
			}
			html += " ";
			
			// The res number is bold when at least one other res links to it.
			if(resdata.m_anchorfrom.Count > 0) html += "<B><A HREF=\"" + RESTAB.STR_RESNO + resno.ToString() + "\">" + resno.ToString() + "</A></B>";
			else html += "<A HREF=\"" + RESTAB.STR_RESNO + resno.ToString() + "\">" + resno.ToString() + "</A>";
			
			html += "　名前：<font color=\"forestgreen\"><B>";
			// With a mail value the name becomes a mailto link whose subject is the name;
			// popup_mailto later reads anchor numbers from that subject.
			if(mail != null && mail.Length > 0) html += "<A HREF=\"mailto:" + mail + "?subject=" + name + "\">" + name + "</A>";
			else html += name;
			html += "</B></FONT>";
			html += "　投稿日：" + day;
			
			if(id != null && id.Length > 0)
			{
				// The res number after '?' lets popup leave the clicked res out of the list of
				// same-ID posts.
				html += " <A HREF=\"" + RESTAB.STR_IDANCHOR + id + "?" + resno.ToString() + "\">ID</A>:";
				if(!App.Setting.m_idcolorenable)
				{
					html += id;
				}
				else
				{
					// IDs seen fewer than two times stay plain. Otherwise the list is walked in
					// order, taking each entry's colour and stopping at a -1 entry or at the first
					// count above the number of posts; with entries 2 then 5 and an ID seen 3
					// times, the second entry's colour is used.
					POSTEDID postid = m_postid.FirstOrDefault(t => t.m_id == id);
					if(postid == null || postid.m_resno.Count < 2)
					{
						html += id;
					}
					else
					{
						bool		bold = false;
						string		color = "#000000";
						foreach(var idcolor in App.Setting.m_idcolorlist.m_list)
						{
							color = idcolor.m_color;
							bold = idcolor.m_isbold;
							if(idcolor.m_count == -1) break;
							if(postid.m_resno.Count < idcolor.m_count) break;
						}
						html += "<FONT COLOR=\"" + color + "\">";
						if(bold) html += "<B>" + id + "</B></FONT>";
						else html += id + "</FONT>";
					}
				}
			}
			if(be != null && be.Length > 0)
			{
				html += " <A HREF=\"" + RESTAB.STR_BEANCHOR + be + "?" + resno.ToString() + "\">BE</A>:" + be;
			}
			html += "</DT>\r\n";
			
			// Transparent res get white text on the white page background.
			if(resdata.m_transparent) html += "<DD><FONT COLOR=\"#FFFFFF\">";
			else html += "<DD><FONT COLOR=\"#000000\">";
			html += res + "<BR><BR></FONT></DD>\r\n";
			
			return html;
		}

		/// <summary>
		/// "&gt;"を解析する.
		/// </summary>
		private void analyzeanchor(int resno, string text, ref int pos, ref string formed, string anchorstr, RESDATA resdata)
		{
			int			p, r;
			int			num;
			string		tempanchor;
			
			// The marker is kept in the output text, and pos moves past it.
			tempanchor = anchorstr;
			pos += anchorstr.Length;

			p = r = -1;

			while(true)
			{
				//半角・全角スペースは飛ばす
				while(pos < text.Length)
				{
					if(text[pos] != ' ' && text[pos] != '　') break;
					tempanchor += text[pos];
					++pos;
				}
				// If the text ends after the marker and spaces, they are output as plain text.
				if(pos >= text.Length)
				{
					formed += tempanchor;
					return;
				}
				//text[pos] != 数字
				if(GENERAL.isnumber(text[pos], false, true) < 0)
				{
					formed += tempanchor;
					formed += text[pos];
					++pos;
					return;
				}
				
				// Digits accumulate into p, so ">>12" gives 12.
				p = 0;
				while(pos < text.Length)
				{
					num = GENERAL.isnumber(text[pos], false, true);
					if(num < 0) break;
					
					p *= 10;
					p += num;
					tempanchor += text[pos];
					
					++pos;
				}
				// A number above the res count is left as plain text with no link.
				if(p > m_resmax)
				{
					formed += tempanchor;
					return;
				}
				
				if(pos >= text.Length || text[pos] != '-')
				{
					// A single target links to the read.cgi path for this board and dat;
					// getpopuprange reads the part after that prefix when the link is hovered.
					formed += "<a href=\"/test/read.cgi/" + m_boardid + "/" + m_datno.ToString() + "/" + p.ToString();
					formed += "\">" + tempanchor + "</a>";
					if(resdata.m_anchorto.IndexOf(p) < 0) resdata.m_anchorto.Add(p);
				}
				else if(text[pos] == '-')//始点-終点
				{
					// A range needs a second number; ">>3-" leaves r at 0, so p > r and it stays
					// plain text.
					tempanchor += text[pos];
					++pos;
					
					//１つ目の数値が終わったら「-」になってるはず
					r = 0;
					while(pos < text.Length)
					{
						num = GENERAL.isnumber(text[pos], false, true);
						if(num < 0) break;
							
						r *= 10;
						r += num;
						tempanchor += text[pos];
						++pos;
					}
					if(p > r)
					{
						formed += tempanchor;
						return;
					}
					// A span wider than the anchor limit stays plain text; a limit of 0 or less
					// allows any span.
					if(App.Setting.m_anchormax > 0 && (r-p) > App.Setting.m_anchormax)
					{
						formed += tempanchor;
						return;
					}
						
					formed += "<a href=\"/test/read.cgi/" + m_boardid + "/" + m_datno.ToString() + "/" + p.ToString();
					formed += "-" + r.ToString();
					formed += "\">" + tempanchor + "</a>";
					
					// Every number from p through r becomes a target, without duplicates.
					for(; p <= r; ++p)
					{
						if(resdata.m_anchorto.IndexOf(p) < 0) resdata.m_anchorto.Add(p);
					}
				}
				//次が「,」だったら続けて解析
				if(pos < text.Length && text[pos] == ',')
				{
					// After a comma the loop parses the next number, so ">>1,3-4" gives one link
					// for 1 and one for 3-4.
					tempanchor = "";
					tempanchor += text[pos];
					++pos;
					continue;
				}
				break;
			}
		}

		/// <summary>
		/// URLを取得する.
		/// </summary>
		/// <param name="zenok">trueの場合は全角文字もURL文字として取得する.</param>
		private void geturlstr(string text, ref int pos, out string url, out string urlstr, bool zenok)
		{
			// Reads characters while GENERAL.isurlchar accepts them; with zenok each one is
			// narrowed first. url gets the narrowed characters and urlstr the originals, and pos
			// ends on the first character that is not part of the URL.
			char		urlchar = ' ';
			url = urlstr = "";
			
			while(pos < text.Length)
			{
				if(zenok) urlchar = Strings.StrConv("" + text[pos], VbStrConv.Narrow, 0)[0];
				else urlchar = text[pos];
				
				if(GENERAL.isurlchar(urlchar) == false) break;
				
				url += urlchar;
				urlstr += text[pos];
				++pos;
			}
		}

		/// <summary>
		/// 他のサイトにリンクされている場合の処理.
		/// </summary>
		public string readexpage(string url)
		{
			// Only http, https and ftp links are opened; anything else shows a message and returns
			// null.
			bool urlok = true;
			if(!url.StartsWith("http://") && !url.StartsWith("https://") && !url.StartsWith("ftp://")) urlok = false;
			if(!urlok)
			{
				MessageBox.Show("このリンクを開くことはできません\n" + url, "z1v");
				return null;
			}
			
			// Titles longer than 189 characters are cut to 189 and get "..." appended.
			string title = m_ucrestab.readexpage(url, true);
			if(title != null && title.Length > 189)
			{
				title = title.Remove(189);
				title += "...";
			}
			
			// Setting m_url makes isextpage true from now on.
			m_title = title;
			m_url = url;
			
			return title;
		}

		/// <summary>
		/// リロードを行う.
		/// </summary>
		public bool updateexpage()
		{
			return m_ucrestab.updateexpage();
		}
		
		/// <summary>
		/// HTMLファイルを出力(いったんwebbrowserで読み込む必要があります).
		/// </summary>
		public bool htmlfile(string filename)
		{
			// With no file name, a save dialog opens with the title as the default name;
			// cancelling returns false.
			if(filename == null || filename.Length == 0)
			{
				filename = m_title + ".html";
				var dialog = new System.Windows.Forms.SaveFileDialog();
				dialog.AddExtension = true;
				dialog.CheckFileExists = false;
				dialog.CheckPathExists = false;
				dialog.CreatePrompt = false;
				dialog.DefaultExt = ".html";
				dialog.FileName = filename;
				dialog.Filter = "HTML Document(*.html)|*.html|全てのファイル(*.*)|*.*";
				dialog.FilterIndex = 0;
				dialog.InitialDirectory = App.Setting.m_logdir;
				dialog.OverwritePrompt = true;
				dialog.ShowHelp = false;
				dialog.Title = "保存ファイル名の入力";
				if(dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
				{
					dialog = null;
					return false;
				}
				
				filename = dialog.FileName;
				dialog = null;
			}
			if(filename == null || filename.Length == 0) return false;
			
			string[] 		spl;
			bool	retflag;
			string			errmes;
			string			htmdat = "";
			
			// Built separately from m_formedhtml; the index line links every 100 res, so 250 res
			// give "1-", "101-" and "201-".
			htmdat += "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 3.2 Final//EN\">\r\n";
			htmdat += "<HTML><HEAD>\r\n";
			htmdat += "  <META HTTP-EQUIV=\"Content-Type\" CONTENT=\"text/html; charset=utf-8\">\r\n";
			htmdat += "  <TITLE>" + m_title + "</TITLE>\r\n";
			htmdat += "</HEAD>\r\n";
			htmdat += "<BODY BGCOLOR=\"#EFEFEF\" TEXT=black link=blue alink=red vlink=\"#660099\">\r\n";
			htmdat += "  ";
			for(int i = 0; i < m_resmax; i += 100) htmdat += "<A HREF=\"#NO" + (i+1).ToString() + "\">" + (i+1).ToString() + "-</A> ";
			htmdat += "\r\n";
			htmdat += "  <BR><BR>\r\n";
			htmdat += "  <FONT SIZE=+1 color=red>" + m_title + "</FONT>\r\n";
			htmdat += "  <DL>\r\n";
			
			for(int i = 1; i <= m_resmax; i++)
			{
				// A fresh RESDATA from the raw line is used, so the export contains unfiltered,
				// unlinked bodies and includes res hidden by NG words.
				RESDATA	restemp = new RESDATA(m_reslist[i-1].m_orgdata);	// 開いているタブのデータは書き換えない
				spl = restemp.m_orgdata.Split(new string[]{"<>"}, StringSplitOptions.None);
				if(spl.Length < 4) continue;
				
				restemp.m_hn = spl[0];
				restemp.m_mail = spl[1];
				restemp.m_res = spl[3];
				
				if(i == 1 && spl.Length == 5) restemp.m_title = spl[4];
				
				// getid splits the date, ID and BE for the header line.
				getid(spl[2], restemp);
				
				htmdat += "    <DT><A NAME=\"NO" + i.ToString() + "\">" + i.ToString() + "</A>";
				htmdat += "　名前：<FONT COLOR=forestgreen><B>";
				if(restemp.m_mail == null || restemp.m_mail.Length == 0) htmdat += restemp.m_hn;
				else htmdat += "<A HREF=\"mailto:" + restemp.m_mail + "?subject=" + restemp.m_hn + "\">" + restemp.m_hn + "</A>";
				htmdat += "</B></FONT>";
				htmdat += "　" + restemp.m_datetime;
				if(restemp.m_id != null && restemp.m_id.Length > 0) htmdat += "ID:" + restemp.m_id + " ";
				if(restemp.m_be != null && restemp.m_be.Length > 0) htmdat += "BE:" + restemp.m_be;
				htmdat += "</DT>";
				htmdat += "<DD><FONT COLOR=black>";
				htmdat += restemp.m_res;
				htmdat += "<BR><BR></FONT></DD>\r\n";
			}
			
			htmdat += "  </DL>\r\n";
			htmdat += "  <HR>\r\n";
			htmdat += "<!-- z1v internal exporter -->\r\n";
			htmdat += "</BODY></HTML>";
			
			retflag = true;
			errmes = null;
			try
			{
				File.WriteAllText(filename, htmdat);
			}
			catch(Exception e)
			{
				retflag = false;
				errmes = string.Format("htmlの出力に失敗しました\n\n{0}\n{1}", e.Message, e.GetType());
			}
			
			// A message box reports the outcome on success and on failure.
			if(errmes == null) errmes = "出力しました";
			MessageBox.Show(errmes, "z1v");
			
			return retflag;
		}

		/// <summary>
		/// ポップアップの処理.
		/// WebBrowser_ResNavigatingからコールされる.
		/// </summary>
		public string popup(string text, UC_POPUP popupclass)
		{
			int				i;
			List<int>		negi = new List<int>();

			//mailto
			if(text.IndexOf("mailto") == 0)
			{
				// Mail links, res-number links and other anchors are shown only when res popups
				// are enabled.
				if(!App.Setting.m_respopup) return null;
				return popup_mailto(text, popupclass);
			}
			
			//レスへのリンク
			if(text.IndexOf(RESTAB.STR_RESNO) == 0)
			{
				if(!App.Setting.m_respopup) return null;
				
				// A res-number link pops up the res that point to it; it returns null for an
				// unparseable number, a number out of range, or no back-links.
				if(int.TryParse(text.Substring(RESTAB.STR_RESNO.Length), out i) == false) return null;
				if(i < 1 || i > m_reslist.Count) return null;
				if(m_reslist[i-1].m_anchorfrom.Count == 0) return null;
				foreach(var t in m_reslist[i-1].m_anchorfrom)
				{
					negi.Add(t);
				}
				popup_maketext(negi, popupclass, true);
				return text;
			}
			
			//IDリンク
			if(text.IndexOf(RESTAB.STR_IDANCHOR) == 0)
			{
				// The text after the ID prefix is split on '?' into the ID and the clicked res
				// number; the other res with that ID are listed, and null is returned if there are
				// none. An unknown ID falls through to the general anchor handling below.
				if(!App.Setting.m_idpopup) return null;
				
				POSTEDID postid = null;
				int myno = -1;
				string idstr = text.Substring(RESTAB.STR_IDANCHOR.Length);
				if(idstr != null && idstr.Length > 0)
				{
					string[] spl =idstr.Split('?');
					postid = m_postid.Where(t => t.m_id == spl[0]).FirstOrDefault();
					if(spl.Length > 1 && !int.TryParse(spl[1], out myno)) myno = -1;
				}
				
				if(postid != null)
				{
					foreach(var tt in postid.m_resno)
					{
						if(tt != myno) negi.Add(tt);
					}
					if(negi.Count == 0) return null;
					
					popup_maketext(negi, popupclass, true);
					return text;
				}
			}

			//その他のレスアンカー
			if(!App.Setting.m_respopup) return null;
			
			// General anchors must be "about:" links into this thread; a successful lookup returns
			// "ok".
			if(text == null || text.Length == 0) return null;
			if(getpopuprange(text, negi, false) == false) return null;
			
			popup_maketext(negi, popupclass, true);
			return "ok";
		}
		
		/// <summary>
		/// ポップアップの処理(mailto).
		/// </summary>
		private string popup_mailto(string text, UC_POPUP popupclass)
		{
			// The popup shows the address, then treats the subject as a res range:
			// "mailto:a?subject=2,4" adds res 2 and 4 after a blank line. The subject is cut at
			// the first '<'.
			popupclass.TB_POPUP.Text = "";
			if(text == null || text.Length == 0) return null;
			
			string[] spl = text.Split('?');
			popupclass.TB_POPUP.Inlines.Add(spl[0].Substring("mailto:".Length));
			if(spl.Length < 2 || spl[1].Length == 0) return text;
			
			List<int>	negi = new List<int>();
			// A fixed number of characters, the length of "Subject=", is skipped whatever the case
			// of the key.
			string		title = spl[1].Substring("Subject=".Length);
			
			int find = title.IndexOf("<");
			if(find >= 0) title = title.Remove(find);
			
			getpopuprange(title, negi, true);
			if(negi.Count == 0) return text;
			
			popupclass.TB_POPUP.Inlines.Add("\n\n");
			popup_maketext(negi, popupclass, false);
			
			return text;
		}

		/// <summary>
		/// ポップアップの処理.
		/// </summary>
		public void popup_maketext(List<int> range, UC_POPUP popupclass, bool clear)
		{
			string		formed;
			
			var TB_POPUP = popupclass.TB_POPUP;
			
			string		htmlname;
			string		htmltime;
			string		htmlid;
			string		htmlbe;
			string		htmlres;
			string		hypertext;
			StringComparison	hypercmp = StringComparison.CurrentCultureIgnoreCase;
			bool		first = true;
			
			// Entries in range are used as 1-based indexes into m_reslist; res hidden by NG words
			// are skipped.
			if(clear) TB_POPUP.Text = "";
			if(range == null || range.Count == 0) return;
			
			int linecount = 0;
			// Separator newlines, header lines and body newlines all count toward the line limit,
			// and output stops once it is reached; a limit of 0 or less means unlimited.
			int maxlines = App.Setting.m_popupmaxlines;

			foreach(var negi in range)
			{
				if(!m_reslist[negi-1].m_disp) continue;
				if(!first)
				{
					TB_POPUP.Inlines.Add("\n");
					linecount++; if(maxlines > 0 && linecount >= maxlines ) return;
				}
				first = false;
				
				htmlname = m_reslist[negi-1].m_hn;
				htmltime = m_reslist[negi-1].m_datetime;
				htmlid = m_reslist[negi-1].m_id;
				htmlbe = m_reslist[negi-1].m_be;
				htmlres = m_reslist[negi-1].m_res;
				
				// Quote and angle-bracket entities in the name are decoded for plain-text display.
				htmlname = htmlname.Replace("&quot;", "\"").Replace("&lt;", "<").Replace("&gt;", ">");
				
				TB_POPUP.Inlines.Add(new Run(negi.ToString() + " "){Foreground = Brushes.ForestGreen, FontWeight = FontWeights.Bold});
				TB_POPUP.Inlines.Add(new Run("名前：" + htmlname + " "){Foreground = Brushes.ForestGreen, FontWeight = FontWeights.Bold});
				TB_POPUP.Inlines.Add(new Run("投稿日：" + htmltime){Foreground = Brushes.ForestGreen, FontWeight = FontWeights.Bold});
				
				if(htmlid != null && htmlid.Length > 0)
				{
					TB_POPUP.Inlines.Add(new Run(" ID:" + htmlid){Foreground = Brushes.ForestGreen, FontWeight = FontWeights.Bold});
				}
				if(htmlbe != null && htmlbe.Length > 0)
				{
					TB_POPUP.Inlines.Add(new Run(" BE:" + htmlbe){Foreground = Brushes.ForestGreen, FontWeight = FontWeights.Bold});
				}
				TB_POPUP.Inlines.Add("\n"); linecount++; if(maxlines > 0 && linecount >= maxlines ) return;
				
				formed = htmlres;
				// The body's <br> tags become newlines and a few entities are decoded; &copy; is
				// turned into its numeric character reference text.
				formed = formed.Replace("<br>", "\n");
				formed = formed.Replace("&amp;", "&");
				formed = formed.Replace("&quot;", "\"");
				formed = formed.Replace("&nbsp;", " ");
				formed = formed.Replace("&copy;", "&#xA9;");
				
				// The body is cut at the newline where the line count reaches the limit.
				if(maxlines > 0)
				{
					for(int myloop = 0; myloop < formed.Length; ++myloop)
					{
						if(formed[myloop] == '\n')
						{
							linecount++;
							if(linecount >= maxlines)
							{
								formed = formed.Remove(myloop);
								break;
							}
						}
					}
				}
				
				int p = 0, r;
				
				// Walks the body: text between tags is added with &gt; and &lt; decoded;
				// non-anchor tags are skipped through their '>'; a '<' with no matching '>' or
				// </a> is added literally; each a tag's inner text becomes a hyperlink from
				// addchildhyperlink.
				while(true)
				{
					if(p >= formed.Length) break;
					
					r = formed.IndexOf("<", p);
					if(r < 0)
					{
						hypertext = formed.Substring(p);
						hypertext = hypertext.Replace("&gt;", ">");
						hypertext = hypertext.Replace("&lt;", "<");
						TB_POPUP.Inlines.Add(hypertext);
						p = formed.Length;
						break;
					}
					if(r > p)
					{
						hypertext = formed.Substring(p, r-p);
						hypertext = hypertext.Replace("&gt;", ">");
						hypertext = hypertext.Replace("&lt;", "<");
						TB_POPUP.Inlines.Add(hypertext);
						p = r;
					}
					
					//<a href=>の<a href以外をスキップ
					if(formed.IndexOf("<a href", p, hypercmp) != p)
					{
						r = formed.IndexOf(">", p+1);
						if(r >= 0) p = r + 1;
						else
						{
							TB_POPUP.Inlines.Add("<");
							p++;
						}
						continue;
					}
					
					//<a href リンク文字列 />
					r = formed.IndexOf(">", p+1);
					if(r >= 0) p = r+1;
					else
					{
						TB_POPUP.Inlines.Add("<");
						p++;
						continue;
					}
					r = formed.IndexOf("</a>", p, hypercmp);
					if(r < 0)
					{
						TB_POPUP.Inlines.Add("<");
						p++;
						continue;
					}
					hypertext = formed.Substring(p, r-p);
					hypertext = hypertext.Replace("&gt;", ">");
					hypertext = hypertext.Replace("&lt;", "<");
					TB_POPUP.Inlines.Add(popupclass.addchildhyperlink(hypertext));
					
					p = r + "</a>".Length;
				}
			}
		}
		
		/// <summary>
		/// ポップアップするレスナンバー範囲を取得する.
		/// "about:"から始まるスレッド内アンカーの場合はスレ内アンカー_{board}/{datno}/以降を見る.
		/// </summary>
		public bool getpopuprange(string text, List<int> range, bool rangeonly)
		{
			// With rangeonly the text itself is the range; otherwise it must start with "about:"
			// and contain board/dat/ for this thread, so for board "b" and dat 123
			// "about:/test/read.cgi/b/123/5-7" gives "5-7".
			if(text == null || text.Length == 0) return false;
			
			int				s, e;
			string			threadprefix, tempanchor;
			string[] 		ns;
			string[]		anchorrng;
			int				a_start;
			
			//スレ内アンカー
			if(rangeonly)
			{
				tempanchor = text;
			}
			else
			{
				if(text.IndexOf("about:") != 0) return false;
				
				threadprefix = m_boardid + "/" + m_datno.ToString() + "/";
				a_start = text.IndexOf(threadprefix);
				if(a_start < 0) return false;
				
				tempanchor = text.Substring(a_start + threadprefix.Length);
				if(tempanchor == null || tempanchor.Length == 0) return false;
			}
		
			// The starting count is kept so that success can mean at least one new number was
			// added.
			int rngcnt = range.Count;
			// Full-width digits and separators are narrowed to half-width before splitting.
			tempanchor = Microsoft.VisualBasic.Strings.StrConv(tempanchor, VbStrConv.Narrow, 0);
			ns = tempanchor.Split(new char[]{','});
			if(ns.Length == 0) return false;
			
			foreach(var anchor in ns)
			{
				// Parsing stops once more numbers than the anchor limit have been collected.
				if(App.Setting.m_anchormax > 0 && range.Count > App.Setting.m_anchormax) break;
				 
				if(anchor == null || anchor.Length == 0) continue;
				anchorrng = anchor.Split(new char[]{'-'});
				if(anchorrng.Length == 0) continue;
				
				// An unparseable or out-of-range start ends the whole parse, keeping numbers
				// already added.
				if((int.TryParse(anchorrng[0], out s)==false) || s<1 || s>m_resmax){ break; }
				e = s;
				
				// The end comes from the last '-' piece when it is within the res count and not
				// below the start; otherwise the anchor is a single number.
				if(anchorrng.Length > 1 && int.TryParse(anchorrng[anchorrng.Length-1], out a_start) && a_start <= m_resmax && a_start >= s)
				{
					e = a_start;
				}
				
				// A wide span is capped: with a limit of 10 and 200 res, "5-100" gives 5 through
				// 15.
				if(App.Setting.m_anchormax > 0 && (e - s) > App.Setting.m_anchormax)
				{
					e = s + App.Setting.m_anchormax;
					if(e > m_resmax) e = m_resmax;
				}
				
				for(; s <= e; ++s)
				{
					if(range.IndexOf(s) < 0) range.Add(s);
				}
			}
			
			// Returns false when no new number was added, for example when every anchor was a
			// duplicate.
			if(range.Count == rngcnt) return false;
			
			return true;
		}
	}
}
