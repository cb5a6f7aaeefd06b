/*
 * Drives the log search window. The constructor binds the grids and combo boxes to the caller's
 * GREPVAL collections, loads the saved GREPSETTING from XML into those values and restores the
 * window geometry. The exec button, Enter in the search box and Escape all branch on m_searching:
 * when idle they start a search through grepexec, and during a search they ask whether to abort
 * through quesabort. quesabort signals the running search through the m_pause and m_abort flags on
 * the shared GREPVAL. dispresult reports the outcome, and result rows open threads, files or the
 * clipboard through handlers and context menus.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace talrinix
{
	public partial class DLG_GREP : System.Windows.Window
	{

		public MainWindow m_main;
		public GREPVAL m_val;
		public GREPSETTING m_setting;
		/// <summary>
		/// Full path of the setting file. loadsetting sets it in the constructor and savesetting
		/// reuses it on close.
		/// </summary>
		string m_settingfilename;
		const string FILE_GREPSETTING = "grepsetting.xml";

		/// <summary>
		/// Public because CONVERTER_GREPSTARTBUTTON returns these as the button caption and
		/// compares against the start label in ConvertBack.
		/// </summary>
		public const string STR_SEARCHSTART		= "検索開始";
		public const string STR_SEARCHABORT		= "検索中断";

		const string TITLE_NORM					= "所持ログ検索";
		const string TITLE_SEARCH				= "検索中 : 所持ログ検索";

		public DLG_GREP(MainWindow main, GREPVAL val)
		{

			this.InitializeComponent( );

			this.m_main		= main;

			this.m_val		= val;
			// The dialog binds directly to the caller's GREPVAL, so results, error lines and board
			// switches remain in that object after the window closes.
			this.DataContext	= this.m_val;

			/* combobox */
			this.CMB_TYPE.ItemsSource		= tbl_searchtype;

			/* 過去検索combobox */
			this.CMB_SEARCH.ItemsSource	= this.m_val.m_hist;

			/* 検索対象 */
			this.DG_TARGETBOARD.ItemsSource	= this.m_val.m_target;

			/* 結果とエラー */
			this.DG_RESULT.ItemsSource		= this.m_val.m_list;
			this.DG_ERROR.ItemsSource		= this.m_val.m_errorlist;

			/* title */
			this.Title	= TITLE_NORM;

			/* setting */
			this.m_setting	= this.loadsetting( App.m_appdir );

			/* 設定値を反映 */
			val.copyfromsetting( this.m_setting );

			/* window size */
			this.Left		= this.m_setting.m_windowx0;
			// Position and size come straight from the setting loaded above, with no check against
			// the screen bounds.
			this.Top		= this.m_setting.m_windowy0;
			this.Width		= this.m_setting.m_windowxd;
			this.Height		= this.m_setting.m_windowyd;
		}

		///////////////////////////////////////////////////////////////////////////////////////
		// delegate
		///////////////////////////////////////////////////////////////////////////////////////

		private void close()
		{
			this.Close();
		}

		///////////////////////////////////////////////////////////////////////////////////////
		// settings
		///////////////////////////////////////////////////////////////////////////////////////

		private GREPSETTING loadsetting(string basedir)
		{
			FileStream				r;
			System.Xml.Serialization.XmlSerializer	s;
			GREPSETTING				v;

			// Adds a trailing separator when it is missing, so the file name joins onto the
			// directory path cleanly.
			if (!basedir.EndsWith("\\")) { basedir += "\\"; }

			string	f	= basedir + FILE_GREPSETTING;

			// Recorded even when the file does not exist yet, so the first close creates the file
			// at this path.
			this.m_settingfilename	= f;

			// A missing file quietly yields defaults; only an unreadable or malformed file leads
			// to the message box below.
			if (!System.IO.File.Exists(f)) {
				return	new GREPSETTING();
			}

			r	= null;
			s	= null;
			v	= null;
			try {
				s	= new System.Xml.Serialization.XmlSerializer(typeof(GREPSETTING));
				r	= new System.IO.FileStream(f, System.IO.FileMode.Open);
				v	= (GREPSETTING)s.Deserialize(r);
			}
			catch (Exception e) {
				v	= new GREPSETTING();
				MessageBox.Show(string.Format("GREP設定ファイルの読み込みに失敗しました\n新規で作成します({0})\n\n{1}\n{2}", f, e.Message, e.GetType()), "z1v");
			}

			// Cleanup sits after the try/catch, so the stream is released on both the success and
			// the failure path.
			if (r != null) { r.Close(); r = null; }
			if (s != null) { s = null; }

			return	v;
		}

		private bool savesetting()
		{
			// Values edited in the dialog are copied into the setting first, so they are written
			// together with the geometry that the Closing handler has just stored.
			this.m_val.copytosetting( this.m_setting );

			System.Xml.Serialization.XmlSerializer	s	= null;
			FileStream	r	= null;

			bool	b	= false;

			try {
				s	= new System.Xml.Serialization.XmlSerializer(typeof(GREPSETTING));
				// FileMode.Create replaces any existing file. On failure b stays false, and the
				// Closing handler does not look at the result.
				r	= new System.IO.FileStream(this.m_settingfilename, System.IO.FileMode.Create);
				s.Serialize(r, this.m_setting, App.m_xmlns);
				b	= true;
			}
			catch( Exception e ) {
				MessageBox.Show("GREP設定の保存に失敗しました\n\n" + e.Message + "\n" + e.GetType(), "z1v");
				b	= false;
			}

			if (r != null) { r.Close(); r.Dispose(); r = null; }
			if (s != null) { s = null; }

			return	b;
		}

		///////////////////////////////////////////////////////////////////////////////////////
		// GREP実行し最後まで待つ
		///////////////////////////////////////////////////////////////////////////////////////
		private void grepexec()
		{
			// The searching title stays only while exec runs; exec finishes before the normal
			// title is restored.
			this.Title	= TITLE_SEARCH;
			// Selects the second tab of TAB_RESULT before the search begins.
			this.TAB_RESULT.SelectedIndex	= 1;
			this.m_val.exec( this );
			this.Title	= TITLE_NORM;
		}

		private void quesabort()
		{
			// m_pause is raised while the confirmation box is open and lowered afterwards,
			// whatever the answer.
			this.m_val.m_pause	= true;
			if (MessageBox.Show("検索を中断しますか", "z1v", MessageBoxButton.YesNo,
			 MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes) {
				// After a yes, m_abort is set. The 100 ms sleep and doevents then let pending UI
				// work run before the pause flag is cleared.
				this.m_val.m_abort	= true;
				System.Threading.Thread.Sleep( 100 );
				GENERAL.doevents(true);
			}
			this.m_val.m_pause	= false;
		}

		///////////////////////////////////////////////////////////////////////////////////////
		// grep結果表示
		///////////////////////////////////////////////////////////////////////////////////////
		public void dispresult(GREPVAL val)
		{
			// Abort is checked before the result count, so an aborted search with partial results
			// reports only the abort. An empty search that was not aborted shows a message box but
			// adds no log line.
			if (val.m_abort) {
				MessageBox.Show("検索を中断しました", "z1v");
				val.m_errorlist.Add( new DATETIMESTRING("検索を中断しました") );
				return;
			}
			if (val.m_list.Count == 0) {
				MessageBox.Show("検索条件に一致するログはありません", "z1v");
				return;
			}
			// A completed search appends a line to the error list with the match count in
			// parentheses, for example 12 for twelve matches.
			val.m_errorlist.Add( new DATETIMESTRING("検索完了 (" + this.m_val.m_list.Count + "件)") );
		}

		///////////////////////////////////////////////////////////////////////////////////////
		// 右クリックされた行のデータを得る
		///////////////////////////////////////////////////////////////////////////////////////
		private GREPRESULT getgrepresultfromrow(object sender)
		{
			// Returns null unless the sender is a DataGridRow whose DataContext is a GREPRESULT,
			// so the callers only need a null check.
			if(!(sender is DataGridRow)) { return null; }
			DataGridRow dgr	= (DataGridRow)sender;
			if (dgr == null) { return null; }
			if (!(dgr.DataContext is GREPRESULT)) { return null; }
			return	(GREPRESULT)dgr.DataContext;
		}

		private GREPRESULT getgrepresultfrommenu(object sender)
		{
			// Same pattern for context-menu items: the MenuItem's DataContext must be a
			// GREPRESULT, otherwise null is returned.
			if(!(sender is System.Windows.Controls.MenuItem)) { return null; }
			{
				System.Windows.Controls.MenuItem mi	= (System.Windows.Controls.MenuItem)sender;
				if (mi == null) { return null; }
				if (!(mi.DataContext is GREPRESULT)) { return null; }
				return	(GREPRESULT)mi.DataContext;
			}
		}

		///////////////////////////////////////////////////////////////////////////////////////
		// event
		///////////////////////////////////////////////////////////////////////////////////////

		private void DLG_GREP_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			// Scrolls the target list so that a preselected board is visible when the window
			// opens. Nothing happens if no board was preselected.
			if (this.m_val.m_preselect != null) {
				this.DG_TARGETBOARD.ScrollIntoView( this.m_val.m_preselect );
			}
		}

		private void DLG_GREP_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Closing runs for every way of closing the window (button, Escape, title bar), so
			// geometry and search values are saved each time.
			this.m_setting.m_windowx0	= this.Left;
			this.m_setting.m_windowy0	= this.Top;
			this.m_setting.m_windowxd	= this.Width;
			this.m_setting.m_windowyd	= this.Height;
			this.savesetting();
		}

		private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Escape) {
				// Escape closes the window only when idle. During a search it asks about aborting,
				// and the key is left unhandled.
				if (!this.m_val.m_searching) {
					e.Handled	= true;
					this.close();
				}
				else { this.quesabort(); }
			}
		}

		///////////////////////////////////////////////////////////////////////////////////////
		// ui
		///////////////////////////////////////////////////////////////////////////////////////

		private void CMB_SEARCH_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Return) {
				// A blank or whitespace-only search word makes Enter do nothing, and the key is
				// not marked handled.
				if (this.m_val.m_searchword == null || this.m_val.m_searchword.Trim().Length == 0) {
					return;
				}
				e.Handled	= true;
				// 検索中なら中断を問う (BTN_EXEC と同じ)
				if (!this.m_val.m_searching) {
					this.grepexec();
				}
				else {
					this.quesabort();
				}
				return;
			}
		}

		private void DG_GREPRESULT_RequestBringIntoView(object sender, System.Windows.RequestBringIntoViewEventArgs e)
		{
			/* don't lose right position */
			if (e.TargetObject is System.Windows.Controls.DataGridCell) {
				// Cancels the automatic scroll when a cell is brought into view, so the grid keeps
				// its horizontal position.
				e.Handled	= true;
			}
		}

		private void DG_RESULT_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (e.ChangedButton != System.Windows.Input.MouseButton.Left) { return; }	// dbl 1だけだと右クリ反応するので

			// The row is taken from sender, so this handler only finds a result when the event
			// comes from a DataGridRow.
			GREPRESULT	gr	= this.getgrepresultfromrow(sender);
			if (gr == null) { return; }

			App.m_respane.openthread(gr.m_bbsname, gr.m_boardid, gr.m_datno, gr.m_title);
		}

		private void BTN_EXEC_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			if (!this.m_val.m_searching) {
				this.grepexec();
			}
			else {
				this.quesabort();
			}
		}

		private void BTN_TARGETBOARD_REV_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Inverts every board's switch. For example, three boards that are on, off, on become
			// off, on, off.
			foreach (BOARDENABLELIST b in this.m_val.m_target) {
				if (!b.m_sw) {
					b.m_sw	= true;
				}
				else {
					b.m_sw	= false;
				}
			}
		}

		private void BTN_TARGETBOARD_ALL_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			foreach (BOARDENABLELIST b in this.m_val.m_target) {
				b.m_sw = true;
			}
		}

		private void BTN_CLOSE_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			this.close();
		}

		private void contextmenu_grepresult_openthread(object sender, System.Windows.RoutedEventArgs e)
		{
			GREPRESULT rs	= this.getgrepresultfrommenu(sender);
			if (rs == null) { return; }

			App.m_respane.openthread(rs.m_bbsname, rs.m_boardid, rs.m_datno, rs.m_title);
		}

		private void contextmenu_grepresult_explorer(object sender, System.Windows.RoutedEventArgs e)
		{
			GREPRESULT rs	= this.getgrepresultfrommenu(sender);
			if (rs == null) { return; }

			string	file	= rs.getfilename();
			// The log file must exist before any program is launched.
			if (!System.IO.File.Exists(file)) {
				MessageBox.Show("エラー : ログが見つかりません\n(" + file + ")", "z1v");
				return;
			}

			string	f	= this.m_setting.m_filerexec;
			// An empty filer setting falls back to explorer.exe. A configured program path must
			// exist, or a message is shown.
			if (f == null || f.Trim().Length == 0) { f	= "explorer.exe"; }
			else if (!System.IO.File.Exists( f )) {
				MessageBox.Show("エラー : プログラムが見つかりません\n(" + f + ")", "z1v");
				return;
			}

			try {
				// m_filerparam is placed directly before the quoted path with no separator added,
				// so any space it needs must be part of the parameter text.
				System.Diagnostics.Process.Start( f, this.m_setting.m_filerparam + "\"" + file + "\"" );
			}
			catch ( Exception ex) {
				MessageBox.Show("エラーが発生しました\n" + ex.Message, "z1v");
			}
		}

		private void contextmenu_grepresult_gettitle(object sender, System.Windows.RoutedEventArgs e)
		{
			GREPRESULT rs	= this.getgrepresultfrommenu(sender);
			if (rs == null) { return; }
			// Copies the raw title, without the NG-word filtering that the tooltip converter
			// applies.
			GENERAL.setclipboard(rs.m_title);
		}	

		///////////////////////////////////////////////////////////////////////////////////////
		// static
		///////////////////////////////////////////////////////////////////////////////////////

		public static List<INTSTRING> tbl_searchtype	= new List<INTSTRING>() {
			new INTSTRING(GREPVAL.TYPE_TITLE, "タイトルで検索"),
			new INTSTRING(GREPVAL.TYPE_RES, "本文検索"),
		};

	}

	public class CONVERTER_GREPSTARTBUTTON : System.Windows.Data.IValueConverter
	{
		public Object Convert(Object value, Type type, Object Parameter, System.Globalization.CultureInfo culture)
		{
			// Non-bool values and false show the start caption; only true shows the abort caption.
			if (!(value is bool)) { return DLG_GREP.STR_SEARCHSTART; }
			if (!(bool)value) { return DLG_GREP.STR_SEARCHSTART; }
			return DLG_GREP.STR_SEARCHABORT;
		}
	
		// 逆変換です
		public Object ConvertBack(Object value, Type type, Object Parameter, System.Globalization.CultureInfo culture)
		{
			if (!(value is string)) { return false; }
			// Any string other than the start caption converts back to true.
			if ((string)value == DLG_GREP.STR_SEARCHSTART) { return false; }
			return true;
		}
	}

	public class CONVERTER_GREP_RESNO : System.Windows.Data.IValueConverter
	{
		public Object Convert(Object value, Type type, Object Parameter, System.Globalization.CultureInfo culture)
		{
			// Non-int values and numbers of zero or less display as empty. For example, 0 gives an
			// empty cell and 15 gives "15".
			if (!(value is int)) { return ""; }
			if ((int)value <= 0) { return ""; }
			return ((int)value).ToString();
		}

		/* 逆変換です */
		public Object ConvertBack(Object value, Type type, Object Parameter, System.Globalization.CultureInfo culture)
		{
			// Always returns 0; the display only works one way.
			return 0;
		}
	}

	public class CONVERTER_GREP_TITLETOOLTIP : System.Windows.Data.IMultiValueConverter
	{
		public object Convert(object[] value, Type type, object Parameter, System.Globalization.CultureInfo culture)
		{
			// Needs at least four bound values, with the first three being strings (board name,
			// title, board id); otherwise the tooltip is empty.
			if (value == null || value.Length < 4) { return ""; }
			if (!(value[0] is string) || !(value[1] is string) || !(value[2] is string)) { return ""; }

			string	bbsname	= (string)value[0];
			string	title	= (string)value[1];
			string	boardid	= (string)value[2];
			// A missing or non-string fourth value leaves body null, so the tooltip is just the
			// filtered title.
			string	body	= (value[3] == null ? null : (value[3] is string ? (string)value[3] : null));

			/* タイトルのNGワード */
			title	= NGWORD.ngwtitle(title, bbsname, true);
			if (body == null) { return title; }

			/* NGworded body */
			string	nb;
			// The body filtered by NGWORD.ngword comes back through the out parameter nb.
			NGWORD.ngword(body, bbsname, boardid, NGWORD.PLACE_WRITERES, out nb);

			// Title and body are separated by a blank line.
			return	title + "\n\n" + nb;
		}

		/* 逆変換です */
		public object[] ConvertBack(object value, Type[] type, object Parameter, System.Globalization.CultureInfo culture)
		{
			return	(null);
		}
	}

}
