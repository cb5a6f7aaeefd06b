/*
 * Backs the NG word editing dialog by copying each NG word definition into its own list and
 * building a per-board-system list of target boards. One definition at a time is moved between a
 * record and a set of bindable fields. setbindingtarget loads the fields from a record, and
 * storefrombindingtarget writes them back, optionally after a confirmation. convtarget and
 * gettarget translate between the place bitmask and the target flags. Board switches are reset and
 * then set from a record's enabled boards, and the enabled boards are rebuilt from the switches
 * when storing.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;


namespace talrinix
{
	// NGワード定義データ管理

	public class VAL_NGWORDDLG : VMBASE
	{
		public bool						m_ok;

		public bool						m_tgtboardname { get => _tgtboardname__; set { _tgtboardname__ = value; OnPropertyChanged(() => m_tgtboardname); } }
		private bool		_tgtboardname__ = true;
		public bool						m_tgtthreadtitle { get => _tgtthreadtitle__; set { _tgtthreadtitle__ = value; OnPropertyChanged(() => m_tgtthreadtitle); } }
		private bool		_tgtthreadtitle__ = true;
		public bool						m_tgthndateid { get => _tgthndateid__; set { _tgthndateid__ = value; OnPropertyChanged(() => m_tgthndateid); } }
		private bool		_tgthndateid__ = true;
		public bool						m_tgtres { get => _tgtres__; set { _tgtres__ = value; OnPropertyChanged(() => m_tgtres); } }
		private bool		_tgtres__ = true;
		public bool						m_tgtother { get => _tgtother__; set { _tgtother__ = value; OnPropertyChanged(() => m_tgtother); } }
		private bool		_tgtother__ = true;
		public string					m_defname { get => _defname__; set { _defname__ = value; OnPropertyChanged(() => m_defname); } }
		private string		_defname__;
		public string					m_ngwordstr { get => _ngwordstr__; set { _ngwordstr__ = value; OnPropertyChanged(() => m_ngwordstr); } }
		private string		_ngwordstr__ = "";
		public bool						m_ignorecase { get => _ignorecase__; set { _ignorecase__ = value; OnPropertyChanged(() => m_ignorecase); } }
		private bool		_ignorecase__ = true;
		public bool						m_ignorezh { get => _ignorezh__; set { _ignorezh__ = value; OnPropertyChanged(() => m_ignorezh); } }
		private bool		_ignorezh__ = true;
		public bool						m_regexp { get => _regexp__; set { _regexp__ = value; OnPropertyChanged(() => m_regexp); } }
		private bool		_regexp__;
		public int						m_process { get => _process__; set { _process__ = value; OnPropertyChanged(() => m_process); } }
		private int			_process__ = NGWORD.PROCESS_REPLACE;
		public string					m_repword { get => _repword__; set { _repword__ = value; OnPropertyChanged(() => m_repword); } }
		private string		_repword__ = "";
		public LISTEX<BOARDENABLEBASE>	m_tgtboard { get; set; }
		public BOARDENABLEBASE			m_selectedbbs { get => _selectedbbs__; set { _selectedbbs__ = value; OnPropertyChanged(() => m_selectedbbs); } }
		private BOARDENABLEBASE	_selectedbbs__;


		public ObservableCollection<NGWORDDATA>		m_list;							// 対象リスト
		public NGWORDDATA							m_selected { get => _selected__; set { _selected__ = value; OnPropertyChanged(() => m_selected); } }
		private NGWORDDATA			_selected__;



		public NGWORDDEFINE									m_ngwdef;						// ワード対象リスト
		public VAL_NGWORDDLG(NGWORDDEFINE src)
		{
			m_ok = false;
			m_ngwdef = src;
			m_list = new ObservableCollection<NGWORDDATA>();
			// Each definition is copied, so edits made in the dialog do not touch the source list.
			foreach(NGWORDDATA tmp in src.m_list)									// リストをコピー
			{
				m_list.Add(new NGWORDDATA(tmp));
			}
			m_tgtboard = new LISTEX<BOARDENABLEBASE>();								// 板リストコピー
			// Every supported board system gets an entry, enabled at start; the m_tgtboard[0]
			// below needs at least one.
			foreach(SUPPORTBBS bbs in App.m_boardclass.getsupportedbbslist())
			{
				m_tgtboard.Add(new BOARDENABLEBASE(bbs.m_name, bbs, true));
			}
			updateseqno();															// 番号更新
			m_selectedbbs = m_tgtboard[0];
			m_selected = null;
		}

		// 詳細情報のクリア

		public void clear()
		{
			m_defname = "";
			m_tgtboardname = true;
			m_tgtthreadtitle = true;
			m_tgthndateid = true;
			m_tgtres = true;
			// Clearing turns the catch-all target off, although its field starts on at
			// construction.
			m_tgtother = false;
			m_ngwordstr = "";
			m_ignorecase = true;
			m_ignorezh = true;
			m_regexp = false;
			m_process = NGWORD.PROCESS_REPLACE;
			m_repword = "";
			cleartargetboard();
		}

		// バインディング対象にNGワード情報を設定

		public void setbindingtarget(NGWORDDATA ngw)
		{
			m_defname = ngw.m_title;
			m_ngwordstr = ngw.m_ngword;
			m_ignorecase = ngw.m_ignorecase;
			m_ignorezh = ngw.m_ignorezh;
			m_regexp = ngw.m_regexp;
			m_process = ngw.m_process;
			m_repword = ngw.m_repword;
			convtarget(ngw.m_target);
			targetboardtobinding(ngw);
		}

		// バインディング対象から対象NGワード情報に転送

		public bool storefrombindingtarget(NGWORDDATA copyto, bool confirm)
		{
			if(copyto == null){ return true; }
			if(confirm)
			{
				NGWORDDATA tmp = new NGWORDDATA();
				storefrombindingtarget(tmp, false);
				// The per-board flag is bound straight to the record, so it is copied into the
				// temporary one to keep it out of the comparison.
				tmp.m_enabletgtboard = copyto.m_enabletgtboard;	// 板別適用は対象に直接バインドされている
				// When nothing changed, the prompt is skipped. Answering No, which is also the
				// default result, returns false and leaves the record untouched.
				if(copyto.isequal(tmp, false)){ return true; }
				if(System.Windows.MessageBox.Show("編集内容を反映します。よろしいですか", "z1v", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No)
				{
					return false;
				}
			}
			copyto.m_title = m_defname;
			copyto.m_ngword = m_ngwordstr;
			copyto.m_ignorecase = m_ignorecase;
			copyto.m_ignorezh = m_ignorezh;
			copyto.m_regexp = m_regexp;
			copyto.m_process = m_process;
			copyto.m_repword = m_repword;
			copyto.m_target = gettarget();
			targetboardfrombinding(copyto);
			return true;
		}

		// 抽象化されたターゲットからバインディングへ切り出し

		public void convtarget(ushort place)
		{
			if((place & NGWORD.PLACE_BOARDNAME) != 0)
			{
				m_tgtboardname = true;
			}
			else
			{
				m_tgtboardname = false;
			}
			if((place & NGWORD.PLACE_THREADTITLE) != 0)
			{
				m_tgtthreadtitle = true;
			}
			else
			{
				m_tgtthreadtitle = false;
			}
			if((place & NGWORD.PLACE_WRITERES) != 0)
			{
				m_tgtres = true;
			}
			else
			{
				m_tgtres = false;
			}
			// Handle name and ID/time share one flag, which is on if either bit is set. gettarget
			// then sets both bits, so a mask with only PLACE_HANDLENAME comes back with
			// PLACE_IDTIME added.
			ushort dateid = (NGWORD.PLACE_HANDLENAME | NGWORD.PLACE_IDTIME);
			if((place & dateid) != 0)
			{
				m_tgthndateid = true;
			}
			else
			{
				m_tgthndateid = false;
			}
			// The catch-all flag is on only when the mask equals PLACE_ALL exactly, not when it
			// merely contains those bits.
			if(place == NGWORD.PLACE_ALL)
			{
				m_tgtother = true;
			}
			else
			{
				m_tgtother = false;
			}
		}

		// バインディングから対象(ビットマスク)を再構築

		public ushort gettarget()
		{
			ushort place = 0;
			if(m_tgtboardname)
			{
				place |= NGWORD.PLACE_BOARDNAME;
			}
			if(m_tgtthreadtitle)
			{
				place |= NGWORD.PLACE_THREADTITLE;
			}
			if(m_tgthndateid)
			{
				place |= (NGWORD.PLACE_HANDLENAME | NGWORD.PLACE_IDTIME);
			}
			if(m_tgtres)
			{
				place |= NGWORD.PLACE_WRITERES;
			}
			if(m_tgtother)
			{
				place |= NGWORD.PLACE_ALL;
			}
			return place;
		}

		// すべての有効な板対象を削除

		public void cleartargetboard(BOARDENABLEBASE tgtbbs = null, bool sw = false)
		{
			// With no board system given, this recurses into each one; the default sw of false
			// switches every board off.
			if(tgtbbs == null)
			{
				foreach(BOARDENABLEBASE tmp in m_tgtboard)
				{
					cleartargetboard(tmp, sw);
				}
				return;
			}
			foreach(BOARDENABLELIST tmp in tgtbbs.m_list)
			{
				tmp.m_sw = sw;
			}
		}

		// NGワード情報のターゲットをバインディング対象に設定

		public void targetboardtobinding(NGWORDDATA ngw)
		{
			// All switches go off first, so boards from a previously shown record do not stay on.
			foreach(var tmp in m_tgtboard)
			{
				foreach(BOARDENABLELIST board in tmp.m_list)
				{
					board.m_sw = false;
				}
			}
			foreach(BOARDENABLELIST enabled in ngw.m_enableboard)
			{
				var bbsname = enabled.m_bbsname;
				var boardid = enabled.m_boardid;
				// Enabled boards are matched by board-system name and board ID; entries with no
				// match in the current lists are dropped without notice.
				var baselist = m_tgtboard.FirstOrDefault(x => x.m_bbsname == bbsname);
				if(baselist != null)
				{
					var board = baselist.m_list.FirstOrDefault(x => x.m_boardid == boardid);
					if(board != null)
					{
						board.m_sw = true;
					}
				}
			}
		}

		// バインディングから対象パラメータを転送

		public void update(NGWORDDEFINE tgt)
		{
			tgt.m_list.Clear();
			foreach(NGWORDDATA tmp in m_list)
			{
				m_ngwdef.m_list.Add(new NGWORDDATA(tmp));
			}
		}

		// バインディングからNGワード情報のターゲットを転送

		public void targetboardfrombinding(NGWORDDATA copyto)
		{
			// The record's enabled-board list is rebuilt from copies of the switched-on boards
			// before storefromenableboard runs on it.
			copyto.m_enableboard.Clear();
			foreach(var tmp in m_tgtboard)
			{
				foreach(BOARDENABLELIST board in tmp.m_list)
				{
					if(board.m_sw)
					{
						copyto.m_enableboard.Add(new BOARDENABLELIST(board));
					}
				}
			}
			copyto.storefromenableboard();
		}

		// リスト番号の更新

		public void updateseqno()
		{
			for(int i = 0 ; i < m_list.Count ; i++)
			{
				// Numbers are zero-based positions, so the third row gets 2.
				m_list[i].m_no = i;
			}
		}
	}
}
