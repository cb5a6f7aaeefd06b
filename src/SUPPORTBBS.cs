/*
 * Defines the board-list model. SUPPORTBBS describes one supported BBS with its menu URL, log
 * folder, cookie and list of boards. BOARDDATA is a board or category node in that list, with
 * tree, display and read state and its own SETTINGTXT. SUBJECTANALYZE holds one thread entry of a
 * subject list. SUPPORTBBS finds boards by id or name and builds banner-enable lists from them,
 * and BOARDDATA feeds the tree view through change notifications, deriving its icon, display text
 * and tooltip on each read.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Xml.Serialization;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Controls;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Layout.Serialization;
using Xceed.Wpf.Toolkit;



namespace talrinix

{
	// BBS プロパティ
	// メニュー板から取得する板一覧に持たせるプロパティ定義
	public class SUPPORTBBS : VMBASE
	{
		public const string FNAME_RCOOKIE = "cookie";				// 板単位でのcookie

		// BBS識別子
		public const string ID_2CHSC = "2ch.sc";
		public const string ID_OPEN2CH = "open2ch";
		public const string ID_5CHNET = "5ch.net";

		// 基本情報
		public string m_name { get; set; }                      // 名前
		public LISTEX<BOARDDATA> m_boardlist { get; set; }      // 板リスト

		// 2ch関連
		// メニュー板
		public string m_bbsmenuurl = "";					// URL
		public string m_bbslistfname = "";					// 読み込んだ板一覧を保存するファイル名
		public string m_bbsmenuid = "";						// 板一覧ファイルを解析するのに使う文字列
		public string m_urlid = "";							// スレ取得に使う

		// スレ実保存先
		public string m_logdir = "";                        // 実保存スレの格納先ディレクトリ名

		public double m_scrollpos;							// 板一覧表示に於いて、次回以降の表示開始位置

		public string m_cookie = "";

		public int m_selindex = -1;      // 選択インデックス

		// 初期化
		public SUPPORTBBS(string name, string url, string fname, string id, string urlid, string logdir)
		{
			// logdir must not be null. It becomes backslash-separated with a trailing backslash,
			// so abc/def becomes abc\def\ and file names can be appended directly.
			logdir = logdir.Replace('/', '\\');
			if( !logdir.EndsWith("\\") ) logdir += "\\";

			// パラメタをメンバーに設定
			m_name = name;
			m_bbsmenuurl = url;
			m_bbslistfname = fname;
			m_bbsmenuid = id;
			m_urlid = urlid;
			m_logdir = logdir;

			// 空リストを作る
			m_boardlist = new LISTEX<BOARDDATA>();
		}

		// 名前返却
		public string getbbsname() { return this.m_name; }

		// 板IDで板情報を返す
		public BOARDDATA getboardbyid( string boardid )
		{
			// Returns the first match, or null when no board has that id.
			return m_boardlist.FirstOrDefault( x => x.m_boardid == boardid );
		}

		// 板名で板情報を返す
		public BOARDDATA getboardbyname( string boardname )
		{
			return m_boardlist.FirstOrDefault( x => x.m_boardname == boardname );
		}

		// バナー有効板リストを作る
		public void createenablebase(LISTEX<BOARDENABLELIST> tgt, bool append, bool checkdup)
		{
			// With append false, tgt is emptied first. With append true, earlier entries stay.
			if( !append ) tgt.Clear();

			// BOARDDATAからリスト作成
			foreach (var febd in m_boardlist)
			{
				// カテゴリーは除外
				if (febd.iscategory()) continue;

				// 重複チェック
				if( checkdup )
				{
					// An existing entry with febd's board id and BBS name causes febd to be
					// skipped.
					if( tgt.FirstOrDefault( t => t.m_boardid == febd.m_boardid && t.m_bbsname == febd.m_bbsname ) != null ) continue;
				}

				// Only the top-level m_boardlist is walked, so child nodes are never added.
				tgt.Add( new BOARDENABLELIST( febd.m_boardid, febd.m_boardname, this.m_name ) );
			}
		}

		// cookie返却
		public string getcookie( bool isreadfromfile )
		{
			// The file is read only while the in-memory cookie is null or blank. Once a cookie is
			// loaded, later calls return it without touching the disk.
			if( m_cookie == null || m_cookie.Trim().Length == 0 )
			{
				// cookieファイル名
				string fname = ASSIST.getlogroot() + m_logdir + FNAME_RCOOKIE;

				// ファイル存在チェック
				if( File.Exists( fname ) )
				{
					// 読み込み
					try
					{
						// If reading fails, m_cookie keeps its earlier blank value, and that value
						// is returned.
						m_cookie = File.ReadAllText( fname, App.m_encoding );
					}
					catch (System.Exception ex)
					{
						System.Windows.MessageBox.Show( "SUPPORTBBS::getcookie()\ncookie定義ファイルの読み込みに失敗しました\n(" + m_logdir + "cookie)\n\n" + ex.Message, "z1v" );
					}
				}
			}

			// 返却
			return m_cookie;
		}

		// 板単位cookieファイルを出力
		public int writecookiefile()
		{
			// Returns 0 when nothing is written or the write succeeds, and -1 only when the write
			// throws.
			int	hr = 0;

			// 内容ないもんは出力せぇへんよ
			if( m_cookie == null || m_cookie.Trim().Length == 0 ) return 0;

			// logフォルダに出力
			string logdir = ASSIST.getlogroot() + m_logdir;
			// A missing log folder is not created; the call then returns 0 without writing.
			if( Directory.Exists( logdir ) )
			{
				try
				{
					File.WriteAllText( logdir + FNAME_RCOOKIE, m_cookie, App.m_encoding );
				}
				catch (System.Exception ex)
				{
					hr = -1;
					System.Windows.MessageBox.Show( "SUPPORTBBS::getcookie()\ncooie定義ファイルの出力に失敗しました\n\n" + ex.Message, "z1v" );
				}
			}

			// 返却
			return hr;
		}
	}



	// 板リストに動的に追加する各板情報を保持するクラス
	public class BOARDDATA : VMBASE
	{
		// 板1つに対する情報を保持するためのクラス
		public string m_bbsname { get; set; }           // 自分が属するbbs名
		public string m_boardname { get; set; }         // 板名
		public string m_servername { get; set; }        // サーバー名
		public string m_boardid { get; set; }			// 板ID
		public string m_url { get; set; }               // URL
		private double _alpha__;
		/// <summary>
		/// Assigns and notifies only on a real change.
		/// </summary>
		public double m_alpha { get { return _alpha__; } set { if (value != _alpha__) { _alpha__ = value; OnPropertyChanged(() => m_alpha); } } }     // 板一覧に対するアルファブレンド値

		// プロパティ
		private bool _logexist;						// ログ有無
		/// <summary>
		/// m_icon depends on m_logexist, so both are announced.
		/// </summary>
		public bool m_logexist { get {return _logexist;} set { _logexist = value; OnPropertyChanged( () => this.m_logexist ); OnPropertyChanged( () => this.m_icon ); } }					// ログ有無
		private bool _expand;						// 子保持ノードの展開状態
		public bool m_expand { get { return _expand; } set { _expand = value; OnPropertyChanged(() => this.m_expand); } } // 子保持ノードの展開状態
		private bool _select;
		public bool m_select { get { return _select; } set { if (value != _select) { _select = value; OnPropertyChanged(() => m_select); } } }	// 板一覧に対する選択状態

		// 親子関係
		public BOARDDATA m_parent { get; set; }          // 親クラスへ
		private LISTEX<BOARDDATA> _child;
		public LISTEX<BOARDDATA> m_child { get { return _child; } set { _child = value; OnPropertyChanged( () => this.m_child ); } } // 子クラス保持用

		// 表示制御
		private bool _ignorebanner__;
		public bool m_ignorebanner { get { return _ignorebanner__; } set { _ignorebanner__ = value; OnPropertyChanged(() => this.m_ignorebanner); } }			// true=板看板を表示しない（モード：外部で変更）
		private bool _bold;
		public bool m_bold { get { return _bold; } set { _bold = value; OnPropertyChanged(() => this.m_bold); } }                  // true=太字
		/// <summary>
		/// Any node with a child list shows ICON_FOLDER, even an empty one. Otherwise it shows
		/// ICON_LOGGED when logs exist and ICON_BLANK when they do not. The setter discards values.
		/// </summary>
		public int m_icon { get { if(this.m_child != null) return ICON_FOLDER; if(this.m_logexist) return ICON_LOGGED; return ICON_BLANK; } set {} }	// アイコン
		/// <summary>
		/// Shows the board id when the board class reports BOARDDISPMODE_ID, otherwise the server
		/// name. updatedispmode re-announces it after a mode change.
		/// </summary>
		public string m_boarddisp { get { if( App.m_boardclass != null && App.m_boardclass.getboarddispmode() == BOARDLIST.BOARDDISPMODE_ID ) return m_boardid; return m_servername; } set {} }   // 板一覧に表示するもの
		public string m_tooltip { get
			{
				// No tooltip when tooltips are off in settings or for category nodes. Otherwise
				// the name and the server pass through the NG word filters.
				if( !App.Setting.m_boardtooltip ) return null;
				if( m_bold ) return null;
				return "" +
					"板名 : " + this.getboardname( true ) + "\n" +
					"板ID : " + this.getboardid() + "\n" +
					"所属サーバー : " + this.getservername( true ) + "\n" +
					"\n" +
					this.geturl();
			} set {} }		// ツールチップに貼る文字列

		// 読み込み制御
		public bool m_reading { get; set; }				// トリガー：読み込み中かどうか
		public bool m_readquit { get; set; }			// トリガー：即時離脱かどうか
		public Task m_readtask { get; set; }			// タスクインスタンス

		// スレッドリストの保持
		public THREADTAB m_threadtab { get; set; }				// スレッドリスト作成時のタブクラス

		// 必要数情報
		public const int ICON_BLANK = 0;							// 子板無しで、未読み込み
		public const int ICON_FOLDER = 1;							// 子板保持ノード
		public const int ICON_LOGGED = 2;							// 子板無しで、読み込み済み
		public List<SUBJECTANALYZE> m_lastsubject { get; set; }		// 前回読み込み時のスレリスト情報
		public int m_newthread { get; set; }						// 前回読み込み時からの、新規スレ数
		public int m_updatedthread { get; set; }					// 前回読み込み時からの、更新スレ数

		// SETTING.TXTの読み込み
		public SETTINGTXT m_settingtxt { get; set; }

		// 初期化
		public BOARDDATA( string bbsname, string boardname, string boardid, string servername, string url, bool logexist )
		{
			// URLの無いやつもあるから、末尾でちぇくいれね
			if( url != null && !url.EndsWith( "/" ) ) url += "/";

			m_bbsname = bbsname;
			m_boardname = boardname;
			m_boardid = boardid;
			m_servername = servername;
			m_url = url;
			m_expand = false;
			m_logexist = logexist;
			m_bold = false;
			m_alpha = 1.0;
			m_ignorebanner = false;
			m_reading = false;				// 非読み込み中
			m_readtask = null;				// 未設定
			m_threadtab = null;				// 未設定
			m_lastsubject = new List<SUBJECTANALYZE>();
			// The SETTINGTXT constructor reads m_boardid, so it is created after the fields are
			// set.
			m_settingtxt = new SETTINGTXT( this );
		}

		// コピー作成 ------------------------------------------
		public BOARDDATA( BOARDDATA cf )
		{
			// Identity, display and tree fields are copied, while read state, the subject list and
			// SETTINGTXT start fresh. m_parent is the same object as the source's, and children
			// are copied recursively through this constructor.
			m_bbsname = cf.m_bbsname;
			m_boardname = cf.m_boardname;
			m_servername = cf.m_servername;
			m_boardid = cf.m_boardid;
			m_url = cf.m_url;
			m_alpha = cf.m_alpha;
			m_logexist = cf.m_logexist;
			m_expand = cf.m_expand;
			m_select = cf.m_select;
			m_parent = cf.m_parent;
			m_child = null;
			m_ignorebanner = cf.m_ignorebanner;
			m_bold = cf.m_bold;
			m_reading = false;
			m_readtask = null;
			m_threadtab = null;
			m_lastsubject = new List<SUBJECTANALYZE>();
			m_settingtxt = new SETTINGTXT( this );
			if( cf.m_child != null )
			{
				m_child = new LISTEX<BOARDDATA>();
				foreach (var x in cf.m_child)
				{
					m_child.Add( new BOARDDATA( x ) );
				}
			}
		}

		// カレントに子を作る
		public BOARDDATA addchild( string boardname, string boardid, string servername, string url, bool logexist )
		{
			// m_child must already exist. The new child takes this node's BBS name and is returned
			// from the end of the list.
			m_child.Add( new BOARDDATA( m_bbsname, boardname, boardid, servername, url, logexist ) );
			return m_child[ m_child.Count - 1 ];
		}

		// 子を持っているかどうかを返す
		public bool isparent()
		{
			if( m_child == null ) return true;		// 一応板一覧から取ってきた板は全部無条件に親持ち

			// 子リストを持っていても、カウント0なら子無しと判定
			return (m_child.Count > 0);
		}

		// 太字かどうかを返す（カテゴリです、みたいなやつ）
		public bool iscategory() { return m_bold; }

		// カレント板情報の展開状態を設定し、TreeViewを更新する
		// in  : TreeView  - 所属TreeView
		//     : expand    - true=展開 / false=折りたたみ
		// ret : bool      - true=OK / false=子持ち板情報ではない
		public bool setexpand(System.Windows.Controls.TreeView tv, bool expand)
		{
			// 子持ち板情報ではない
			if (!this.isparent()) return false;

			// 値を更新してやればよい
			m_expand = expand;
			// 画面リフレッシュ
			tv.UpdateLayout();

			// Reached by every node except one whose child list is empty, since isparent counts a
			// node with no child list as a parent.
			return true;
		}


		// ★SETTING.TXTファイルを読み込む
		// in  : forceread    - 強制読み込みするならtrue（すでに持っていても再取得）
		// ret : SETTINGTXT   - 無効情報はnull
		public SETTINGTXT readsettingtxt( bool forceread, bool errmes )
		{
			// read returns true at once when data is already parsed and forceread is false. A
			// false result is returned as null.
			if( !m_settingtxt.read( m_boardid, m_bbsname, forceread, errmes ) ) return null;
			return m_settingtxt;
		}

		// 保持している設定用ファイルを取得する
		// ret : SETTINGTXT   - 無効情報はnull
		public SETTINGTXT getsettingtxt()
		{
			// Never fetches; returns null until a read has parsed non-empty text.
			if( !m_settingtxt.isavailable() ) return null;
			return m_settingtxt;
		}

		// ★引数板のバナーを格納しているフォルダ名を返す
		public string getbannerdir() { return ASSIST.getbannerdir( m_bbsname, m_boardid ); }

		// 板看板を表示しない判定結果を返す
		public bool isignorebanner() { return m_ignorebanner; }

		// 板情報返却
		public string getbbsname() { return this.m_bbsname; }															// 自分が属するBBS名
		public string getboardid() { return m_boardid; }																// 板ID
		/// <summary>
		/// With ngw true, the stored name passes through NGWORD's filter for this BBS.
		/// </summary>
		public string getboardname( bool ngw ) { return ngw ? NGWORD.ngwboardname( m_bbsname, m_boardname ) : m_boardname; }		// 板名
		public string getservername( bool ngw ) { return ngw ? NGWORD.ngwservername( m_bbsname, m_servername ) : m_servername; }	// サーバー名
		public string geturl() { return m_url; }																		// URL

		// ★表示モードに対する表示文字列を更新させる（ボタン押下時）
		public void updatedispmode() { this.OnPropertyChanged( () => m_boarddisp ); }

		public bool isexistlog()
		{
			return m_logexist;
		}
	}



	// 解析データ：スレッドサブジェクトファイル解析
	public class SUBJECTANALYZE
	{
		public ulong m_datno;				// DATファイル名
		/// <summary>
		/// As a ushort, it holds counts only up to 65535.
		/// </summary>
		public ushort m_resmax;				// レスの数
		public string m_title;				// スレタイ情報

		// 追加初期化
		public SUBJECTANALYZE( ulong datno, ushort resmax )
		{
			// This constructor leaves m_title null.
			m_datno = datno;
			m_resmax = resmax;
		}

		// 追加
		public SUBJECTANALYZE(ulong datno, ushort resmax, string title)
		{
			m_datno = datno;
			m_resmax = resmax;
			m_title = title;
		}
	}
}
