/*
 * Holds the state of the board search window as change-notifying properties for binding: search
 * history, font size, search-target flags and board display mode. The constructor loads every
 * value from App.Setting, and close writes every value back. Edits therefore reach the settings
 * only when close is called. The history is copied in both directions, so the window edits its own
 * ObservableCollection until then.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace talrinix
{
	public class BOARDLIST_VAL : VMBASE
	{
		public string m_search;						// 最後に入力した検索文字列

		// 設定条件
		public double m_fontsize { get { return _fontsize__; } set { _fontsize__ = value; OnPropertyChanged( () => m_fontsize ); } }												// フォントサイズ
		public ObservableCollection<string> m_boardhist { get; set; }		// 検索キーワード

		// 選択中BBS
		public LISTEX<SUPPORTBBS> m_supportbbs { get; set; }				// 対応BBS一覧
		public SUPPORTBBS m_selectedbbs { get { return _selectedbbs__; } set { _selectedbbs__ = value; OnPropertyChanged( () => m_selectedbbs ); } }	// カレントのBBS

		double _fontsize__;
		SUPPORTBBS _selectedbbs__;
		bool _searchregular__;
		bool _searchname__;
		bool _searchid__;
		bool _searchserver__;
		int _boarddispmode__;
		public bool m_searchregular { get { return _searchregular__; } set { _searchregular__ = value; OnPropertyChanged( () => m_searchregular ); } }				// 検索対象に正規表現を対象とする
		public bool m_searchname { get { return _searchname__; } set { _searchname__ = value; OnPropertyChanged( () => m_searchname ); } }				// 検索対象に板名を対象とする

		public bool m_searchid { get { return _searchid__; } set { _searchid__ = value; OnPropertyChanged( () => m_searchid ); } }				// 検索対象に板IDを対象とする
		public bool m_searchserver { get { return _searchserver__; } set { _searchserver__ = value; OnPropertyChanged( () => m_searchserver ); } }				// 検索対象にサーバー名を対象とする
		/// <summary>
		/// Only a real change does anything: it asks App.m_boardclass, when that is not null, to
		/// refresh each board's display text, then notifies. Assigning the current value does
		/// nothing.
		/// </summary>
		public int m_boarddispmode { get { return _boarddispmode__;} set { if (_boarddispmode__ != value) { _boarddispmode__ = value; if (App.m_boardclass != null) App.m_boardclass.updatedispmode(); OnPropertyChanged( () => m_boarddispmode ); } } }			// 板名;板ID

		public BOARDLIST_VAL()
		{
			// 設定クラスの検索履歴をコピーする
			m_boardhist = new ObservableCollection<string>( App.Setting.m_boardhist.m_dic );

			// 作成
			m_supportbbs = new LISTEX<SUPPORTBBS>();

			// 表示条件は前回の状態をそのまま反映する
			m_fontsize = App.Setting.m_boardfontsize;					// 検索画面フォントサイズ
			m_searchregular = App.Setting.m_boardsearchregular;			// 検索ウィンドウ正規表現
			m_searchname = App.Setting.m_boardsearchname;				// 検索ウィンドウ板名を対象にする
			m_searchid = App.Setting.m_boardsearchid;					// 検索ウィンドウ板IDを対象にする
			m_searchserver = App.Setting.m_boardsearchserver;			// 検索ウィンドウサーバー名を対象にする
			// Because this assigns through the property, a saved mode other than the initial 0
			// already triggers updatedispmode during construction.
			m_boarddispmode = App.Setting.m_boarddispmode;				// 板名、板ID表示
		}

		// 検索履歴を設定クラスに掛け合って保存する
		public void close()
		{
			// 保存
			App.Setting.m_boardhist.m_dic.Clear();
			// The stored history is cleared and refilled in the window's order, so entries deleted
			// or reordered in the window replace the saved list.
			foreach( var x in m_boardhist )
			{
				App.Setting.m_boardhist.m_dic.Add( x );
			}
			
			// 表示条件
			App.Setting.m_boardfontsize = m_fontsize;						// 検索ウィンドウフォント
			App.Setting.m_boardsearchregular = m_searchregular;			// 検索ウィンドウ正規表現
			App.Setting.m_boardsearchname = m_searchname;					// 検索ウィンドウ板名を対象にする
			App.Setting.m_boardsearchid = m_searchid;						// 検索ウィンドウ板IDを対象にする
			App.Setting.m_boardsearchserver = m_searchserver;				// 検索ウィンドウサーバー名を対象にする
			App.Setting.m_boarddispmode = m_boarddispmode;					// 板名;板IDデフォルト
		}
	}
}
