/*
 * Code-behind for the board list pane: a DataGrid of BOARDDATA rows, a combo to switch between
 * supported BBSes, a display-mode combo and a search box with up and down buttons. The constructor
 * binds the combos to lists in the shared BOARDLIST_VAL, makes that object the DataContext, loads
 * three status icons into static fields and adds itself to the given grid. Opening a board,
 * searching and rolling back subject.txt are handed to the BOARDLIST parent, while each SUPPORTBBS
 * keeps its own scroll offset and selected row so switching BBS restores the view. The value
 * converters at the end turn row flags and icon codes into font weights, brushes and the shared
 * icons.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

//---------------------------------------------------------------------
// F1 BBSを選択した際の掲示板一覧処理


namespace talrinix
{
	public partial class UC_BOARDLIST : UserControl
	{
		/// <summary>
		/// Owner window; used only when constructing the grep dialog.
		/// </summary>
		private MainWindow m_main;				// 親へのポインタ
		/// <summary>
		/// Receives the actions this view triggers: openboard, search and backsubjecttxt.
		/// </summary>
		private BOARDLIST m_parent;				// 親へのポインタ
		/// <summary>
		/// Shared view state; it becomes the DataContext and supplies the search history, the BBS
		/// list and the currently selected BBS.
		/// </summary>
		public BOARDLIST_VAL m_val;				// ビューに関係する各種データ

		/// <summary>
		/// Static so the converters below can reach them without an instance; every constructor
		/// call replaces all three, so they hold the icons of the last control built.
		/// </summary>
		public static IMAGESOURCEEX m_loggedicon;// 取得済ログの状態アイコン
		public static IMAGESOURCEEX m_blankicon;// 未取得ログの状態アイコン（空白）
		public static IMAGESOURCEEX m_foldericon;// 板用リストのアイコン（フォルダアイコン）

		/// <summary>
		/// Stays null until DG_BOARDLIST_Loaded finds the grid's inner ScrollViewer; both selection
		/// handlers do nothing while it is null, so position memory is off until then.
		/// </summary>
		private ScrollViewer m_scroll;			// テーブルのスクロールビューアー

		// 右クリックメニューのタグ
		public const string MENU_BOARDLIST_LOGBACK = "MENU_BOARDLIST_LOGBACK";
		/// <summary>
		/// These strings are compared with each MenuItem's Tag in DG_BOARDLIST_ContextMenuOpening,
		/// so the Tag values in the markup must match them exactly or the item keeps its default
		/// state.
		/// </summary>
		public const string MENU_BOARDLIST_BANNER = "MENU_BOARDLIST_BANNER";
		public const string MENU_BOARDLIST_LOGDIR = "MENU_BOARDLIST_LOGDIR";
		public const string MENU_BOARDLIST_OPEN = "MENU_BOARDLIST_OPEN";
		public const string MENU_BOARDLIST_ADDFAV = "MENU_BOARDLIST_ADDFAV";
		public const string MENU_BOARDLIST_GREP = "MENU_BOARDLIST_GREP";
		public const string MENU_BOARDLIST_5CH = "MENU_BOARDLIST_5CH";

		//.............................................................................
		// 表示内容の対象切替リスト。
		// 表示モードを増やす時はサイズに注意すること
		//.............................................................................
		public static List<INTSTRING> m_boarddispmodelist = new List<INTSTRING>()
		{
			new INTSTRING(BOARDLIST.BOARDDISPMODE_ID, "板名＋板ＩＤ"), 
			new INTSTRING(BOARDLIST.BOARDDISPMODE_SERVER, "板名＋サーバー名"), 
		};

		//.............................................................................
		// コンストラクタ
		//.............................................................................
		public UC_BOARDLIST( MainWindow main, Grid target, BOARDLIST parent, BOARDLIST_VAL val )
		{
			// Must run first, because the named controls used below do not exist until the markup
			// is loaded.
			this.InitializeComponent();

			m_main = main;
			m_parent = parent;
			m_val = val;

			CMB_BOARDSEARCH.ItemsSource = m_val.m_boardhist;		// 検索ログを登録
			CMB_BOARD.ItemsSource = val.m_supportbbs;					// サポートBBSリストを設定
			// The display-mode list is static, so every instance shows the same entries.
			CMB_DISPMODE.ItemsSource = m_boarddispmodelist;
			this.DataContext = m_val;	// after the lists, so the bound selections are found among the items

			// オプションメニュー処理
			GENERAL.adjustmenu( MENU_OPTION );
			MENU_IMG.Source = App.m_menuicon.getsource();

			// 板状態のアイコンソースを作る
			string resdir = App.Setting.m_resdir;
			// Each icon is given a path under the configured resource directory and a second
			// relative path under res.
			m_loggedicon = new IMAGESOURCEEX( resdir+"board_logged.png",	"res\\board_logged.png" );
			m_blankicon =	new IMAGESOURCEEX( resdir+"board_blank.png",	"res\\board_blank.png" );
			m_foldericon =	new IMAGESOURCEEX( resdir+"board_folder.png",	"res\\board_folder.png" );

			// Pins the control at the origin and adds it to the caller's grid, so the caller does
			// not add it again.
			Canvas.SetLeft( this, 0 );
			Canvas.SetTop( this, 0 );
			target.Children.Add( this );

			// ツールチップの設定
			CMB_BOARD.ToolTip =  "対象掲示板の切り替え";
			CMB_DISPMODE.ToolTip =  "板一覧の表示内容を切り替えます";
			CMB_BOARDSEARCH.ToolTip =  "板一覧より検索する文字を入力します\n(検索対象は右のサブメニューより選択します)";
			BTN_SEARCHUP.ToolTip = "現在の選択アイテムから上方検索";
			BTN_SEARCHDW.ToolTip = "現在の選択アイテムから下方検索";
			MENU_OPTION.ToolTip = "検索オプションの設定";
		}

		//.............................................................................
		// グリッドがロードされた際の処理（ScrollViewerを取り出す）
		//.............................................................................
		private void DG_BOARDLIST_Loaded( object sender, RoutedEventArgs e )
		{
			// A DataGrid's template normally starts with a Border whose child is the ScrollViewer;
			// if the template differs, the checks below bail out and m_scroll stays null.
			object o = VisualTreeHelper.GetChild( DG_BOARDLIST, 0 );
			if(( o == null )||( !( o is Border )))
			{
				return;
			}
			Border bd = (Border)o;
			if( !( bd.Child is ScrollViewer ))
			{
				return;
			}
			m_scroll = (ScrollViewer)bd.Child;
		}

		//.............................................................................
		// 掲示板コンボの変更処理
		//.............................................................................
		private void CMB_BOARD_SelectionChanged( object sender, SelectionChangedEventArgs e )
		{
			// Before the grid is loaded there is no scroll position to save or restore.
			if( m_scroll == null )
			{
				return;
			}

			double offset;
			// Saving runs before restoring, so a switch from BBS A to B stores A's current offset
			// on A before B's values are applied.
			if(( e.RemovedItems != null)&&( e.RemovedItems.Count > 0 )&&( e.RemovedItems[0] is SUPPORTBBS ))
			{
				offset = m_scroll.VerticalOffset;
				SUPPORTBBS tgt = (SUPPORTBBS)e.RemovedItems[0];
				tgt.m_scrollpos = offset;
			}

			// The incoming BBS gets back its stored row first, then its stored vertical offset is
			// scrolled to.
			if(( e.AddedItems != null )&&( e.AddedItems.Count > 0 )&&( e.AddedItems[0] is SUPPORTBBS ))
			{
				SUPPORTBBS tgt = (SUPPORTBBS)e.AddedItems[0];
				offset = tgt.m_scrollpos;
				DG_BOARDLIST.SelectedIndex = tgt.m_selindex;
				m_scroll.ScrollToVerticalOffset( offset );
			}
		}

		//.............................................................................
		// 板が選択された際の処理
		//.............................................................................
		private void DG_BOARDLIST_MouseDoubleClick( object sender, MouseButtonEventArgs e )
		{
			// Only left double-clicks open a board; sender is a DataGridRow, so this handler is
			// attached per row rather than to the grid.
			if( e.ChangedButton != MouseButton.Left )
			{
				return;
			}
			if( !( sender is DataGridRow ))
			{
				return;
			}
			DataGridRow row = (DataGridRow)sender;
			if( !( row.DataContext is BOARDDATA ))
			{
				return;
			}
			BOARDDATA data = (BOARDDATA)row.DataContext;
			if( data.m_bold == true )
			{
				// カテゴリーの場合は何もしない
				return;
			}
			m_parent.openboard( data );							// リスト切替
		}

		//.............................................................................
		// 板の選択が変更された際の処理（選択位置を記憶する）
		//.............................................................................
		private void DG_BOARDLIST_SelectionChanged( object sender, SelectionChangedEventArgs e )
		{
			// Records the row index into the selected BBS so CMB_BOARD_SelectionChanged can
			// restore it when the user returns to that BBS.
			if( m_scroll == null )
			{
				return;
			}
			if( !( sender is DataGrid ))
			{
				return;
			}
			DataGrid grid = (DataGrid)sender;
			if( !( grid.DataContext is BOARDLIST_VAL ))
			{
				return;
			}
			BOARDLIST_VAL val = (BOARDLIST_VAL)grid.DataContext;
			if( val == null )
			{
				return;
			}
			// An index of -1 means nothing is selected; it is ignored so a saved index is not
			// overwritten.
			if( grid.SelectedIndex < 0 )
			{
				return;
			}
			val.m_selectedbbs.m_selindex = grid.SelectedIndex;
		}

		//.............................................................................
		// コンテキストメニューを開く直前の処理
		//.............................................................................
		private void DG_BOARDLIST_ContextMenuOpening( object sender, ContextMenuEventArgs e )
		{
			// コンテキストメニューを表示可能にするかどうか
			bool result = false;
			// result stays false unless the row is a non-category board, in which case the tagged
			// items are updated and the menu is allowed to open.
			if( sender is DataGridRow )
			{
				DataGridRow row = (DataGridRow)sender;
				if( row.DataContext is BOARDDATA )
				{
					BOARDDATA data = (BOARDDATA)row.DataContext;
					// カテゴリーの場合は何もしない
					if( !data.iscategory())
					{
						// Rollback and opening the list both depend on a backed-up subject.txt;
						// the file name is appended directly to the directory string returned
						// here.
						string backfile = ASSIST.getboardbackupdir( data.getbbsname(), data.getboardid(), false ) + "subject.txt";
						bool logexist;
						if( File.Exists( backfile ) == true )
						{
							logexist = true;
						}
						else
						{
							logexist = false;
						}
						// Items that are not MenuItem, such as separators, are skipped; a null or
						// unknown Tag matches no case and leaves the item unchanged, while a
						// non-string Tag would make the cast throw.
						foreach( Object obj in row.ContextMenu.Items )
						{
							if( !( obj is MenuItem ))
							{
								continue;
							}
							MenuItem item = (MenuItem)obj;
							switch( (string)item.Tag )
							{
							case MENU_BOARDLIST_LOGBACK:
								// 更新情報を１つ戻す
								item.IsEnabled = logexist;
								break;
							case MENU_BOARDLIST_BANNER:
								// 広告抑止
								if( data.m_ignorebanner == true )
								{
									item.IsChecked = true;
								}
								else
								{
									item.IsChecked = false;
								}
								break;
							case MENU_BOARDLIST_LOGDIR:
								// ログの保存先を開く
								if( Directory.Exists( ASSIST.getboardlogdir( data.getbbsname(), data.getboardid(), false )) == true )
								{
									item.IsEnabled = true;
								}
								else
								{
									item.IsEnabled = false;
								}
								break;
							case MENU_BOARDLIST_OPEN:
								// 一覧を開く
								item.IsEnabled = logexist;
								break;
							case MENU_BOARDLIST_ADDFAV:
								{
									string bbsname = data.getbbsname();
									string boardid = data.getboardid();
									// Disabled when the favorites pane already has this board, so
									// the menu offers it only for unregistered boards.
									if( App.m_favpane.isregisteredboard( bbsname, boardid, null, true ) != null )
									{
										item.IsEnabled = false;
									}
									else
									{
										item.IsEnabled = true;
									}
								}
								break;
							case MENU_BOARDLIST_GREP:
								// Grep needs both the log directory on disk and the row's
								// m_logexist flag; either one missing disables it.
								if( !Directory.Exists( ASSIST.getboardlogdir( data.getbbsname(), data.getboardid(), false ) ))
								{
									item.IsEnabled = false;
								}
								else if( data.m_logexist == true )
								{
									item.IsEnabled = true;
								}
								else
								{
									item.IsEnabled = false;
								}
								break;
							case MENU_BOARDLIST_5CH:
								// Checks the BBS chosen in CMB_BOARD, not the row; the item is
								// enabled only for "2ch.sc" boards that get5chserverurl can
								// resolve to a URL.
								if( m_val.m_selectedbbs.getbbsname() != "2ch.sc" )
								{
									// そもそも2chじゃない
									item.IsEnabled = false;
								}
								else if( App.m_boardclass.get5chserverurl( data.getboardid(), true ) == null )
								{
									// bbsmenu.txt の中に該当する板DATがない
									item.IsEnabled = false;
								}
								else
								{
									item.IsEnabled = true;
								}
								break;
							}
						}
						result = true;
					}
				}
			}

			if( result == false )
			{
				e.Handled = true;		// メニュー表示をしない
			}
		}

		//.............................................................................
		// 引数の板IDで一つ前の subject.txtの情報をセットする
		//.............................................................................
		private void DG_BOARDLIST_backsubjecttxt( object sender, RoutedEventArgs e )
		{
			if( !( sender is MenuItem ))
			{
				return;
			}
			MenuItem item = (MenuItem)sender;
			if( !( item.DataContext is BOARDDATA ))
			{
				return;
			}
			BOARDDATA data = (BOARDDATA)item.DataContext;

			// 警告を出す
			MessageBoxResult ans = MessageBox.Show( "["+data.getboardname(true)+"]の更新情報を１つ戻しますか",	// 本文
													"z1v",														// キャプション
													MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No );
			// The dialog defaults to No, and only a Yes answer reaches the rollback.
			if( ans == MessageBoxResult.No )
			{
				return;
			}
			// The argument order here is board ID then BBS name, the reverse of the
			// getboardbackupdir and getboardlogdir calls.
			m_parent.backsubjecttxt( data.getboardid(), data.getbbsname() );
		}

		//.............................................................................
		// 広告抑止チェックを変更した際の処理
		//.............................................................................
		private void contextmenu_checkbanner( object sender, RoutedEventArgs e )
		{
			if( !( sender is MenuItem ))
			{
				return;
			}
			MenuItem item = (MenuItem)sender;
			if( !( item.DataContext is BOARDDATA ))
			{
				return;
			}
			BOARDDATA tgt = (BOARDDATA)item.DataContext;

			// 値を決める
			bool value;
			if( item.IsChecked == true )
			{
				value = true;
			}
			else
			{
				value = false;
			}

			// 現在選択されている自分＋同IDにそのまま設定
			foreach( BOARDDATA data in m_val.m_selectedbbs.m_boardlist )
			{
				if( data.m_boardid == tgt.m_boardid )
				{
					data.m_ignorebanner = value;
				}
			}
		}

		//.............................................................................
		// 右クリックメニュー「ログの保存先を開く」があった時の処理
		//.............................................................................
		private void MENU_LOGDIR_Click( object sender, RoutedEventArgs e )
		{
			if( !( sender is MenuItem ))
			{
				return;
			}

			MenuItem item = (MenuItem)sender;
			if( !( item.DataContext is BOARDDATA ))
			{
				return;
			}
			BOARDDATA tgt = (BOARDDATA)item.DataContext;
			// Passes the log directory path straight to Process.Start; the menu enabled this item
			// only if that directory existed when it opened.
			Process.Start( ASSIST.getboardlogdir( tgt.getbbsname(), tgt.getboardid(), false ));
		}

		//.............................................................................
		// 右クリックメニュー「一覧を開く」があった時の処理
		//.............................................................................
		private void contextmenu_onopenboard( object sender, RoutedEventArgs e )
		{
			if( !( sender is MenuItem ))
			{
				return;
			}

			MenuItem item = (MenuItem)sender;
			if( !( item.DataContext is BOARDDATA ))
			{
				return;
			}
			BOARDDATA tgt = (BOARDDATA)item.DataContext;
			// Same action as a double-click on the row; the menu enables it only when a backed-up
			// subject.txt exists.
			m_parent.openboard( tgt );
		}

		//.............................................................................
		// 右クリックメニュー「お気に入りに登録」があった時の処理
		//.............................................................................
		private void contextmenu_addfav( object sender, RoutedEventArgs e )
		{
			if( !( sender is MenuItem ))
			{
				return;
			}

			MenuItem item = (MenuItem)sender;
			if( !( item.DataContext is BOARDDATA ))
			{
				return;
			}
			BOARDDATA tgt = (BOARDDATA)item.DataContext;
			string bbsname = tgt.getbbsname();
			string boardid = tgt.getboardid();
			string boardname = tgt.getboardname(false);
			// Hands the BBS name, board ID and getboardname(false) to the favorites pane; the menu
			// disabled this item if the board was already registered.
			App.m_favpane.addfavoriteboard( bbsname, boardid, boardname, null, false, true );
		}

		//.............................................................................
		// 右クリックメニュー「この板ログをgrep」があった時の処理
		//.............................................................................
		private void contextmenu_ongrepboard( object sender, RoutedEventArgs e )
		{
			if( !( sender is MenuItem ))
			{
				return;
			}

			MenuItem item = (MenuItem)sender;
			if( !( item.DataContext is BOARDDATA ))
			{
				return;
			}
			BOARDDATA tgt = (BOARDDATA)item.DataContext;

			// Opens the grep dialog modally, scoped to this board's BBS name and ID, with the main
			// window passed in.
			GREPVAL v = new GREPVAL( tgt.getbbsname(), tgt.getboardid() );
			DLG_GREP dlg = new DLG_GREP( m_main, v );
			dlg.ShowDialog();
		}

		//.............................................................................
		// 右クリックメニュー「５ｃｈのサーバに行く」があった時の処理
		//.............................................................................
		private void contextmenu_onopen5ch( object sender, RoutedEventArgs e )
		{
			if( !( sender is MenuItem ))
			{
				return;
			}

			MenuItem item = (MenuItem)sender;
			if( !( item.DataContext is BOARDDATA ))
			{
				return;
			}
			string boardid = ((BOARDDATA)item.DataContext).getboardid();
			// The URL lookup here passes false as its second argument, unlike the true used when
			// deciding whether to enable the item.
			ASSIST.openextbrowser( App.m_boardclass.get5chserverurl( boardid, false ));
		}

		//.............................................................................
		// tgtの表示位置にスクロールする
		//.............................................................................
		public void selectitem( BOARDDATA tgt )
		{
			// Setting the selection alone does not bring the row into view, so ScrollIntoView
			// follows to make it visible.
			DG_BOARDLIST.SelectedItem = tgt;
			DG_BOARDLIST.ScrollIntoView( tgt );
		}

		//.............................................................................
		// 現在選択しているアイテムを返す
		//.............................................................................
		public BOARDDATA getselected()
		{
			// Returns null when no row is selected; the searches below then receive a null start.
			return (BOARDDATA)DG_BOARDLIST.SelectedItem;
		}

		//.............................................................................
		// 上方検索ボタンを押した際の処理
		//.............................................................................
		private void BTN_SEARCHUP_Click( object sender, RoutedEventArgs e )
		{
			BOARDDATA start = getselected();							// スタート地点の取得
			// The third argument gives the direction: true for this up button, false for the down
			// button.
			m_parent.search( CMB_BOARDSEARCH.Text, start, true, true );
		}

		//.............................................................................
		// 下方検索ボタンを押した際の処理
		//.............................................................................
		private void BTN_SEARCHDW_Click( object sender, RoutedEventArgs e )
		{
			BOARDDATA start = getselected();							// スタート地点の取得
			m_parent.search( CMB_BOARDSEARCH.Text, start, false, true );
		}

		//.............................................................................
		// 検索コンボでリターンが入力されたならば、検索を発生させる
		//.............................................................................
		private void CMB_BOARDSEARCH_KeyDown( object sender, KeyEventArgs e )
		{
			if( e.Key != Key.Return )
			{
				return;
			}

			BOARDDATA start = getselected();							// スタート地点の取得
			// The direction comes from GENERAL.isshift(): true searches like the up button, false
			// like the down button.
			m_parent.search( CMB_BOARDSEARCH.Text, start, GENERAL.isshift(), true );
		}
	}

	//-------------------------------------------------------------------------------------
	// コンバータ
	// 値がtrueならばフォントを太くする
	//-------------------------------------------------------------------------------------
	public class CONVERTER_UC_BOARDLIST_BOLD : System.Windows.Data.IValueConverter
	{
		public Object Convert( Object value, Type type, Object Parameter, System.Globalization.CultureInfo culture )
		{
			// Expects a bool; true maps to Bold, false to Normal, and a null or non-bool value
			// makes the unboxing cast throw.
			if( (bool)value == true )
			{
				return FontWeights.Bold;
			}
			return FontWeights.Normal;
		}
		/// <summary>
		/// Returns the value unchanged, as every converter in this file does.
		/// </summary>
		public Object ConvertBack( Object value, Type type, Object Parameter, System.Globalization.CultureInfo culture )
		{
			return value;
		}
	}

	//-------------------------------------------------------------------------------------
	// コンバータ
	// 未取得＝空白／取得済み＝ログ存在アイコン
	//-------------------------------------------------------------------------------------
	public class CONVERTER_UC_BOARDLIST_LOGEXIST : System.Windows.Data.IValueConverter
	{
		public Object Convert( Object value, Type type, Object Parameter, System.Globalization.CultureInfo culture )
		{
			// Relies on the static icons set in the UC_BOARDLIST constructor, so at least one
			// control must have been built before this binding is evaluated.
			if( (bool)value == true )
			{
				return UC_BOARDLIST.m_loggedicon.getsource();
			}
			return UC_BOARDLIST.m_blankicon.getsource();
		}
		public Object ConvertBack( Object value, Type type, Object Parameter, System.Globalization.CultureInfo culture )
		{
			return value;
		}
	}

	//-------------------------------------------------------------------------------------
	// コンバータ
	// リストのIDがカテゴリならば、フォルダアイコン／IDならば空白
	//-------------------------------------------------------------------------------------
	public class CONVERTER_UC_BOARDLIST_FOLDERICON : System.Windows.Data.IValueConverter
	{
		public Object Convert( Object value, Type type, Object Parameter, System.Globalization.CultureInfo culture )
		{
			// Only nullness decides the result: null gives the blank icon and any list gives the
			// folder icon, but a value of another type fails this cast before the null check.
			ObservableCollection<BOARDDATA> list = (ObservableCollection<BOARDDATA>)value;
			if( value == null )
			{
				// カテゴリーではない
				return UC_BOARDLIST.m_blankicon.getsource();
			}
			return UC_BOARDLIST.m_foldericon.getsource();
		}
		public Object ConvertBack( Object value, Type type, Object Parameter, System.Globalization.CultureInfo culture )
		{
			return value;
		}
	}

	//-------------------------------------------------------------------------------------
	// コンバータ
	// 現在選択されているかどうかを判定し、背景色を変換する
	//-------------------------------------------------------------------------------------
	public class CONVERTER_UC_BOARDLIST_BGCOLOR : System.Windows.Data.IValueConverter
	{
		public Object Convert( Object value, Type type, Object Parameter, System.Globalization.CultureInfo culture )
		{
			// Null or non-bool values count as not selected, so unlike the bold converter this one
			// never throws on bad input.
			if( !( value is bool ))
			{
				// 選択されていない
				return Brushes.Transparent;
			}
			if(( bool)value == true )
			{
				// 選択されている
				return Brushes.LightYellow;
			}
			return Brushes.Transparent;
		}
		public Object ConvertBack( Object value, Type type, Object Parameter, System.Globalization.CultureInfo culture )
		{
			return value;
		}
	}

	//-------------------------------------------------------------------------------------
	// コンバータ
	// 未取得＝空白／ログ存在＝チェック／フォルダ＝フォルダアイコン
	//-------------------------------------------------------------------------------------
	public class CONVERTER_UC_BOARDLIST_CONVICON : System.Windows.Data.IValueConverter
	{
		public Object Convert( Object value, Type type, Object Parameter, System.Globalization.CultureInfo culture )
		{
			WriteableBitmap convicon = null;

			// Null and non-int values fall back to the blank icon, as do unknown codes in the
			// switch; for example ICON_FOLDER yields the folder icon.
			if( !( value is int ))
			{
				return UC_BOARDLIST.m_blankicon.getsource();
			}

			switch((int)value)
			{
				case BOARDDATA.ICON_BLANK:
					convicon = UC_BOARDLIST.m_blankicon.getsource();
					break;
				case BOARDDATA.ICON_LOGGED:
					convicon = UC_BOARDLIST.m_loggedicon.getsource();
					break;
				case BOARDDATA.ICON_FOLDER:
					convicon = UC_BOARDLIST.m_foldericon.getsource();
					break;
				default:
					convicon = UC_BOARDLIST.m_blankicon.getsource();
					break;
			}
			return convicon;
		}
		public Object ConvertBack( Object value, Type type, Object Parameter, System.Globalization.CultureInfo culture )
		{
			return value;
		}
	}
}
