/*
 * Settings dialog model: copyfromsetting pulls values from App.Setting into bindable properties,
 * the dialog edits them, and copytosetting writes them back. The write-back happens only when m_ok
 * is true, but the dialog position is stored either way. Each property setter raises
 * OnPropertyChanged, so controls bound to it refresh when copyfromsetting fills it. Banner
 * switches are built per supported board system and written back to the matching BOARDDATA
 * objects. ID colour entries are split on the sign of their count and rejoined on save. A
 * converter shows counts as text and caps large or negative ones with a fixed label.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace talrinix
{
	/// <summary>
	/// Works as a pair of calls: copyfromsetting before the dialog is shown, and copytosetting
	/// after it closes with m_ok already decided.
	/// </summary>
	public class DLG_SETTING_VAL : VMBASE
	{
		private string _logdir__;
		/// <summary>
		/// Every property in this class follows the same pattern: the setter stores into its
		/// private field and then notifies through OnPropertyChanged; the getter only returns the
		/// field.
		/// </summary>
		public string m_logdir
		{
			set
			{
				this._logdir__ = value;
				OnPropertyChanged(() => this.m_logdir);
			}
			get
			{
				return this._logdir__;
			}
		}

		private string _tmpdir__;
		public string m_tmpdir
		{
			set
			{
				this._tmpdir__ = value;
				OnPropertyChanged(() => this.m_tmpdir);
			}
			get
			{
				return this._tmpdir__;
			}
		}

		private string _settingdir__;
		public string m_settingdir
		{
			set
			{
				this._settingdir__ = value;
				OnPropertyChanged(() => this.m_settingdir);
			}
			get
			{
				return this._settingdir__;
			}
		}

		private string _boardurl__;
		public string m_boardurl
		{
			set
			{
				this._boardurl__ = value;
				OnPropertyChanged(() => this.m_boardurl);
			}
			get
			{
				return this._boardurl__;
			}
		}

		/// <summary>
		/// Starts as true, so tooltips read as enabled until copyfromsetting overwrites the value.
		/// </summary>
		private bool _boardtooltip__ = true;
		public bool m_boardtooltip
		{
			set
			{
				this._boardtooltip__ = value;
				OnPropertyChanged(() => this.m_boardtooltip);
			}
			get
			{
				return this._boardtooltip__;
			}
		}

		private bool _useextbrowser__;
		public bool m_useextbrowser
		{
			set
			{
				this._useextbrowser__ = value;
				OnPropertyChanged(() => this.m_useextbrowser);
			}
			get
			{
				return this._useextbrowser__;
			}
		}
		private string _extbrowserpath__;
		public string m_extbrowserpath
		{
			set
			{
				this._extbrowserpath__ = value;
				OnPropertyChanged(() => this.m_extbrowserpath);
			}
			get
			{
				return this._extbrowserpath__;
			}
		}
		private bool _exthtmlenable__;
		public bool m_exthtmlenable
		{
			set
			{
				this._exthtmlenable__ = value;
				OnPropertyChanged(() => this.m_exthtmlenable);
			}
			get
			{
				return this._exthtmlenable__;
			}
		}
		private string _exthtml__;
		public string m_exthtml
		{
			set
			{
				this._exthtml__ = value;
				OnPropertyChanged(() => this.m_exthtml);
			}
			get
			{
				return this._exthtml__;
			}
		}


		private bool _idcolorenable__;
		public bool m_idcolorenable
		{
			set
			{
				this._idcolorenable__ = value;
				OnPropertyChanged(() => this.m_idcolorenable);
			}
			get
			{
				return this._idcolorenable__;
			}
		}

		private bool _respopupenable__;
		public bool m_respopupenable
		{
			set
			{
				this._respopupenable__ = value;
				OnPropertyChanged(() => this.m_respopupenable);
			}
			get
			{
				return this._respopupenable__;
			}
		}
		private bool _idpopupenable__;
		public bool m_idpopupenable
		{
			set
			{
				this._idpopupenable__ = value;
				OnPropertyChanged(() => this.m_idpopupenable);
			}
			get
			{
				return this._idpopupenable__;
			}
		}
		private bool _popuphierarchyenable__;
		public bool m_popuphierarchyenable
		{
			set
			{
				this._popuphierarchyenable__ = value;
				OnPropertyChanged(() => this.m_popuphierarchyenable);
			}
			get
			{
				return this._popuphierarchyenable__;
			}
		}

		private int _popupresmax__;
		/// <summary>
		/// Loaded from and saved to App.Setting.m_anchormax, not a setting named like this
		/// property.
		/// </summary>
		public int m_popupresmax
		{
			set
			{
				this._popupresmax__ = value;
				OnPropertyChanged(() => this.m_popupresmax);
			}
			get
			{
				return this._popupresmax__;
			}
		}
		private int _popupmaxlines__;
		public int m_popupmaxlines
		{
			set
			{
				this._popupmaxlines__ = value;
				OnPropertyChanged(() => this.m_popupmaxlines);
			}
			get
			{
				return this._popupmaxlines__;
			}
		}
		private int _writehistlen__;
		/// <summary>
		/// Mirrors App.Setting.m_writehistprevmax.
		/// </summary>
		public int m_writehistlen
		{
			set
			{
				this._writehistlen__ = value;
				OnPropertyChanged(() => this.m_writehistlen);
			}
			get
			{
				return this._writehistlen__;
			}
		}
		/// <summary>
		/// Holds SETTING.DELMODE_DEL (delete) or SETTING.DELMODE_TRASH (move to the recycle bin).
		/// </summary>
		private int _dellogmode__;
		public int m_dellogmode
		{
			set
			{
				this._dellogmode__ = value;
				OnPropertyChanged(() => this.m_dellogmode);
			}
			get
			{
				return this._dellogmode__;
			}
		}
		private uint _anchortomax__;
		/// <summary>
		/// Unsigned, unlike the other numeric settings here, because it copies
		/// App.Setting.m_anchortomax directly.
		/// </summary>
		public uint m_anchortomax
		{
			set
			{
				this._anchortomax__ = value;
				OnPropertyChanged(() => this.m_anchortomax);
			}
			get
			{
				return this._anchortomax__;
			}
		}
		private int _anchortomaxtype__;
		/// <summary>
		/// Read and written next to m_anchortomax; the two values travel together.
		/// </summary>
		public int m_anchortomaxtype
		{
			set
			{
				this._anchortomaxtype__ = value;
				OnPropertyChanged(() => this.m_anchortomaxtype);
			}
			get
			{
				return this._anchortomaxtype__;
			}
		}


		private bool _useproxyr__;
		public bool m_useproxyr
		{
			set
			{
				this._useproxyr__ = value;
				OnPropertyChanged(() => this.m_useproxyr);
			}
			get
			{
				return this._useproxyr__;
			}
		}
		private string _proxyurlr__;
		public string m_proxyurlr
		{
			set
			{
				this._proxyurlr__ = value;
				OnPropertyChanged(() => this.m_proxyurlr);
			}
			get
			{
				return this._proxyurlr__;
			}
		}
		private bool _useproxyw__;
		public bool m_useproxyw
		{
			set
			{
				this._useproxyw__ = value;
				OnPropertyChanged(() => this.m_useproxyw);
			}
			get
			{
				return this._useproxyw__;
			}
		}
		private string _proxyurlw__;
		public string m_proxyurlw
		{
			set
			{
				this._proxyurlw__ = value;
				OnPropertyChanged(() => this.m_proxyurlw);
			}
			get
			{
				return this._proxyurlw__;
			}
		}


		private string _boardurlo2__;
		/// <summary>
		/// Its backing field _enableopen2ch__ is declared further down; field order has no effect
		/// on behaviour.
		/// </summary>
		public bool m_enableopen2ch
		{
			set
			{
				this._enableopen2ch__ = value;
				OnPropertyChanged(() => this.m_enableopen2ch);
			}
			get
			{
				return this._enableopen2ch__;
			}
		}
		public string m_boardurlo2
		{
			set
			{
				this._boardurlo2__ = value;
				OnPropertyChanged(() => this.m_boardurlo2);
			}
			get
			{
				return this._boardurlo2__;
			}
		}
		private bool _enableopen2ch__;
		private string _bbsmenu5ch__;
		public string m_bbsmenu5ch
		{
			set
			{
				this._bbsmenu5ch__ = value;
				OnPropertyChanged(() => this.m_bbsmenu5ch);
			}
			get
			{
				return this._bbsmenu5ch__;
			}
		}

		/// <summary>
		/// Defaults to true until copyfromsetting runs.
		/// </summary>
		private bool _storewriteerror__ = true;
		public bool m_storewriteerror
		{
			set
			{
				this._storewriteerror__ = value;
				OnPropertyChanged(() => this.m_storewriteerror);
			}
			get
			{
				return this._storewriteerror__;
			}
		}

		/// <summary>
		/// Holds only the ID colour entries whose count is zero or more; loadidcolor keeps the
		/// negative-count entry in m_idcolormax instead.
		/// </summary>
		public LISTEX<IDCOLORDATA> m_idcolorlist = new LISTEX<IDCOLORDATA>();
		/// <summary>
		/// Auto-property without change notification; it stays null until loadidcolor meets an
		/// entry with a negative count.
		/// </summary>
		public IDCOLORDATA m_idcolormax { set; get; }

		/// <summary>
		/// One entry per supported board system, rebuilt by loadignorebanner.
		/// </summary>
		public LISTEX<BOARDENABLEBASE> m_ignorebannerlist = new LISTEX<BOARDENABLEBASE>();
		private BOARDENABLEBASE _bannerlistselected__;
		public BOARDENABLEBASE m_bannerlistselected
		{
			set
			{
				this._bannerlistselected__ = value;
				OnPropertyChanged(() => this.m_bannerlistselected);
			}
			get
			{
				return this._bannerlistselected__;
			}
		}

		/// <summary>
		/// A field rather than a property, so copyfromsetting can assign X, Y, Width and Height of
		/// the Int32Rect struct in place; on a property that would not compile.
		/// </summary>
		public System.Windows.Int32Rect m_pos = new System.Windows.Int32Rect(0, 0, 300, 300);	// ダイアログボックスの位置
		/// <summary>
		/// copytosetting saves everything except the dialog position only when this is true.
		/// </summary>
		public bool m_ok;	// trueならＯＫ

		//====================================================================================
		//	設定データをコピー
		//====================================================================================
		public void copyfromsetting()
		{
			// ログ（スレ）の保存先
			m_logdir = App.Setting.m_logdir;
			// テンポラリの保存先
			m_tmpdir = App.Setting.m_tmpdir;
			// 設定ファイル保存先
			m_settingdir = App.Setting.m_settingdir;
			// 掲示板リストの取得先
			m_boardurl = App.Setting.m_boardlisturl;

			// open2ch.net用の取得先
			m_enableopen2ch = App.Setting.m_enableopen2ch;
			m_boardurlo2 = App.Setting.m_boardlisturlo2;

			// 5ch.net bbsmenu.html
			m_bbsmenu5ch = App.Setting.m_bbsmenu5ch;

			// 板一覧ツールチップ
			m_boardtooltip = App.Setting.m_boardtooltip;

			// 外部ブラウザ利用
			m_useextbrowser = App.Setting.m_useextbrowser;
			m_extbrowserpath = App.Setting.m_extbrowserpath;

			m_idcolorenable = App.Setting.m_idcolorenable;

			// レスポップアップを有効
			m_respopupenable = App.Setting.m_respopup;
			// IDポップアップを有効
			m_idpopupenable = App.Setting.m_idpopup;
			// 階層ポップアップ
			m_popuphierarchyenable = App.Setting.m_popuphierarchy;
			// アンカーポップアップの最大ポップアップ数
			m_popupresmax = App.Setting.m_anchormax;
			// 一つのポップアップの格納できる最大レス数
			m_popupmaxlines = App.Setting.m_popupmaxlines;

			// 書き込み履歴プレビューの最大文字数
			m_writehistlen = App.Setting.m_writehistprevmax;
			// ログの削除方法（削除する、ごみ箱に移動する）
			m_dellogmode = App.Setting.m_dellogmode;
			// 被アンカーの最大取得数と超過時の扱い
			m_anchortomax = App.Setting.m_anchortomax;
			m_anchortomaxtype = App.Setting.m_anchortomaxtype;
			// リード時のプロキシ利用
			m_useproxyr = App.Setting.m_useproxyr;
			m_proxyurlr = App.Setting.m_proxyurlr;
			// 書き込み時のプロキシ利用
			m_useproxyw = App.Setting.m_useproxyw;
			m_proxyurlw = App.Setting.m_proxyurlw;
			// 書き込みエラーをログへ保存する
			m_storewriteerror = App.Setting.m_storewriteerror;

			// ダイアログボックスの位置
			m_pos.X = App.Setting.m_optiondialogpos.X;
			m_pos.Y = App.Setting.m_optiondialogpos.Y;
			m_pos.Width = App.Setting.m_optiondialogpos.Width;
			m_pos.Height = App.Setting.m_optiondialogpos.Height;
			// A stored size of zero or less falls back to 300. For example, a saved 0x0 rectangle
			// opens as 300x300, while X and Y are kept as stored.
			if (m_pos.Width <= 0) m_pos.Width = 300;
			if (m_pos.Height <= 0) m_pos.Height = 300;

			// Both loaders clear their lists first, so calling copyfromsetting again does not
			// duplicate entries.
			loadignorebanner();
			loadidcolor();
		}

		//====================================================================================
		//	データを設定ファイルデータへコピー
		//====================================================================================
		public void copytosetting()
		{
			// On cancel nothing in this block runs, but the position code below still runs, so the
			// dialog's last placement is remembered either way.
			if (m_ok)
			{
				// ＯＫ押したときのみ保存する
				// ログ（スレ）の保存先
				App.Setting.m_logdir = m_logdir;
				// テンポラリの保存先
				App.Setting.m_tmpdir = m_tmpdir;
				// 設定ファイル保存先
				App.Setting.m_settingdir = m_settingdir;
				// 掲示板リストの取得先
				App.Setting.m_boardlisturl = m_boardurl;
				// open2ch.net用の取得先
				App.Setting.m_enableopen2ch = m_enableopen2ch;
				App.Setting.m_boardlisturlo2 = m_boardurlo2;
				// 5ch.net bbsmenu.html
				App.Setting.m_bbsmenu5ch = m_bbsmenu5ch;
				// 板一覧ツールチップ
				App.Setting.m_boardtooltip = m_boardtooltip;
				// 外部ブラウザ利用
				App.Setting.m_useextbrowser = m_useextbrowser;
				App.Setting.m_extbrowserpath = m_extbrowserpath;

				App.Setting.m_idcolorenable = m_idcolorenable;

				// レスポップアップを有効
				App.Setting.m_respopup = m_respopupenable;
				// IDポップアップを有効
				App.Setting.m_idpopup = m_idpopupenable;
				// 階層ポップアップ
				App.Setting.m_popuphierarchy = m_popuphierarchyenable;
				// アンカーポップアップの最大ポップアップ数
				App.Setting.m_anchormax = m_popupresmax;
				// 一つのポップアップの格納できる最大レス数
				App.Setting.m_popupmaxlines = m_popupmaxlines;

				// 書き込み履歴プレビューの最大文字数
				App.Setting.m_writehistprevmax = m_writehistlen;
				// ログの削除方法（削除する、ごみ箱に移動する）
				App.Setting.m_dellogmode = m_dellogmode;
				// 被アンカーの最大取得数と超過時の扱い
				App.Setting.m_anchortomax = m_anchortomax;
				App.Setting.m_anchortomaxtype = m_anchortomaxtype;
				// リード時のプロキシ利用
				App.Setting.m_useproxyr = m_useproxyr;
				App.Setting.m_proxyurlr = m_proxyurlr;
				// 書き込み時のプロキシ利用
				App.Setting.m_useproxyw = m_useproxyw;
				App.Setting.m_proxyurlw = m_proxyurlw;
				// 書き込みエラーをログへ保存する
				App.Setting.m_storewriteerror = m_storewriteerror;

				// These write straight into the BOARDDATA objects and App.Setting.m_idcolorlist,
				// not into scalar settings.
				saveignorebanner();
				saveidcolor();
			}

			// ダイアログボックスの位置
			App.Setting.m_optiondialogpos.X = m_pos.X;
			App.Setting.m_optiondialogpos.Y = m_pos.Y;
			App.Setting.m_optiondialogpos.Width = m_pos.Width;
			App.Setting.m_optiondialogpos.Height = m_pos.Height;

		}

		//====================================================================================
		//	バナー非表示をロード
		//====================================================================================
		public void loadignorebanner()
		{
			// Starts from an empty list so repeated loads do not stack entries.
			m_ignorebannerlist.Clear();
			// Adds one BOARDENABLEBASE per supported board system, then sets each entry in its
			// m_list from the board with the same id.
			foreach (SUPPORTBBS b in App.m_boardclass.getsupportedbbslist())
			{
				// 掲示板に含まれるバナーをリストへ
				m_ignorebannerlist.Add(new BOARDENABLEBASE(b.m_name, b, true));
				// スイッチ状態をセット
				foreach (BOARDENABLELIST c in m_ignorebannerlist[m_ignorebannerlist.Count - 1].m_list)
				{
					// If no board has this id, the switch keeps whatever value it had when the
					// entry was created.
					BOARDDATA bd = b.getboardbyid(c.m_boardid);
					if (bd != null)
						c.m_sw = bd.m_ignorebanner;
				}
			}
			// Preselects the first board system so the dialog opens showing one; the selection is
			// null when there are none.
			if (m_ignorebannerlist.Count == 0)
				m_bannerlistselected = null;
			else
				m_bannerlistselected = m_ignorebannerlist[0];
		}
		//====================================================================================
		//	バナー非表示をセーブ
		//====================================================================================
		public void saveignorebanner()
		{
			foreach (BOARDENABLEBASE a in m_ignorebannerlist)
			{
				// Boards are found again by name. If a board system no longer resolves, its
				// switches are dropped without saving.
				SUPPORTBBS bbs = App.m_boardclass.getsupportbbsbyname(a.m_bbsname);
				if (bbs != null)
				{
					foreach (BOARDENABLELIST c in a.m_list)
					{
						// Board ids that no longer exist are skipped.
						BOARDDATA bd = bbs.getboardbyid(c.m_boardid);
						if (bd != null)
							bd.m_ignorebanner = c.m_sw;
					}
				}
			}
		}

		/// <summary>
		/// Splits the saved list by sign of m_count. For example, counts 0, 5, -1 give
		/// m_idcolorlist entries 0 and 5, and the -1 entry becomes m_idcolormax. With several
		/// negative counts, the last one wins.
		/// </summary>
		public void loadidcolor()
		{
			m_idcolorlist.Clear();
			foreach (var a in App.Setting.m_idcolorlist.m_list)
			{
				if (a.m_count >= 0)
				{ 
					// Wraps each saved entry in a new IDCOLORDATA rather than adding the settings
					// object itself.
					m_idcolorlist.Add(new IDCOLORDATA(a));
				}
				else
				{
					m_idcolormax = new IDCOLORDATA(a);
				}
			}
		}
		/// <summary>
		/// Rebuilds the saved list in dialog order and always appends m_idcolormax at the end. So
		/// the negative-count entry ends up last, wherever it sat before loading.
		/// </summary>
		public void saveidcolor()
		{
			App.Setting.m_idcolorlist.m_list.Clear();
			foreach (var a in m_idcolorlist)
			{
				App.Setting.m_idcolorlist.m_list.Add(new IDCOLORDATA(a));
			}
			App.Setting.m_idcolorlist.m_list.Add(new IDCOLORDATA(m_idcolormax));
		}
	}


	/// <summary>
	/// Formats an int count for display; any other value passes through unchanged.
	/// </summary>
	public class CONVERTER_IDCOLOR_COUNT : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
		{
			if (value is int == false) return value;
			// Values below 0 or above 2000 show a fixed label. For example, 150 shows "150", while
			// -1 or 2001 show the label.
			if ((int)value < 0 || (int)value > 2000) return "それ以上";
			return value.ToString();
		}

		/// <summary>
		/// Returns null for any input, so nothing flows back from the displayed text into the
		/// source value.
		/// </summary>
		public object ConvertBack(object value, Type type, object Parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}
	}
}
