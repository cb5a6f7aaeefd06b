/*
 * A thread history list control that binds a data grid to the history object's m_list and a search
 * box to its m_hist, and sends opening and searching to its owner. Entries open on a left
 * double-click or from a row's context menu. Searches run from the up and down buttons or from
 * Enter and F3, where holding Shift searches upward. The other menu entries delete, mark or open
 * the board of an entry through the history object and the thread pane. Stored column widths are
 * applied on the first Loaded event, and widths are only read back after that has happened.
 */
namespace talrinix
{
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

public partial class UC_OPENHIST : UserControl
	{
	private OPENHIST m_parent;
	private THREADHIST_BASE m_val;
	/// <summary>
	/// True until the first Loaded event has applied the stored column widths; it gates both
	/// applying and saving them.
	/// </summary>
	private bool m_atfirst = true;

	public UC_OPENHIST(OPENHIST parent, Grid target, THREADHIST_BASE val)
		{
		InitializeComponent();

		m_parent = parent;
		m_val = val;
		DataContext = val;
		DG_OPENHIST.ItemsSource = val.m_list;
		CMB_SEARCH.ItemsSource = val.m_hist;
		target.Children.Add(this);

		MENU_IMG.Source = App.m_menuicon.getsource();

		CMB_SEARCH.ToolTip = "検索語句を入力します\n(検索対象は右のサブメニューより選択します)";
		BTN_SEARCHUP.ToolTip = "現在の選択アイテムから上方検索";
		BTN_SEARCHDW.ToolTip = "現在の選択アイテムから下方検索";
		MENU_OPTION.ToolTip = "検索オプションの設定";
		CHK_NODUP.ToolTip = "読み込んだスレッドが登録済みの場合\n該当のスレッドを履歴から消去し先頭に登録します";
		}

	public int getselectedindex()
		{
		return DG_OPENHIST.SelectedIndex;
		}

	public void selectindex(int index)
		{
		// An index past the end is ignored; a negative one clears the selection, with nothing to scroll to.
		if (index >= DG_OPENHIST.Items.Count)
			return;

		DG_OPENHIST.SelectedIndex = index;
		if (DG_OPENHIST.SelectedItem != null)
			DG_OPENHIST.ScrollIntoView(DG_OPENHIST.SelectedItem);
		}
	public bool updateheaderxd()
		{
		// 一度も表示されていない一覧の幅は既定値のままなので保存しない
		if (m_atfirst)
			return false;
		return m_val.updateheaderxd(DG_OPENHIST.Columns);
		}

	private void DG_OPENHIST_MouseDoubleClick(object sender, MouseButtonEventArgs e)		// ダブルクリックでスレッド読み込み
		{
		if (e.ChangedButton != MouseButton.Left)	// 左ボタンのみ
			return;
		if ((sender is DataGridRow) == false)		// カーソルがDataGridRow上にあるか
			return;
		// A row's DataContext can be something other than a history entry, so it is type-checked
		// before opening.
		DataGridRow item = (DataGridRow)sender;
		if ((item.DataContext is THREADHIST_DATA) == false)	// データがあるか
			return;

		THREADHIST_DATA data = (THREADHIST_DATA)item.DataContext;
		m_parent.openlog(data);
		}
	private void DG_OPENHIST_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)		// これ入れないとスクロールが狂う
		{
		// Cancelling bring-into-view for single cells stops the grid from scrolling to a cell when
		// it is clicked or focused; selectindex still scrolls whole rows into view.
		if (e.TargetObject is DataGridCell)
			e.Handled = true;
		}

	private void BTN_SEARCHUP_Click(object sender, RoutedEventArgs e)
		{
		// m_regular is read at each click, so a change to the search options applies to the next
		// search.
		m_parent.search(CMB_SEARCH.Text, true, m_val.m_regular);
		}
	private void BTN_SEARCHDW_Click(object sender, RoutedEventArgs e)
		{
		m_parent.search(CMB_SEARCH.Text, false, m_val.m_regular);
		}
	private void UserControl_KeyDown(object sender, KeyEventArgs e)
		{
		bool search = false;
		// Enter and F3 search the same way; with Shift held the second argument is true, which
		// matches the up button, so Shift+F3 searches upward.
		if (e.Key == Key.Return)
			search = true;
		else if (e.Key == Key.F3)
			search = true;
		if (search)
			m_parent.search(CMB_SEARCH.Text, GENERAL.isshift(), m_val.m_regular);
		// Ctrl+F is checked on its own, so it works whether or not a search ran for this key.
		if (e.Key == Key.F && GENERAL.isctrl())
			CMB_SEARCH.Focus();
		}

	private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
		// Loaded can fire more than once, when the control leaves and rejoins the visual tree; the
		// guard applies the stored widths only once, so widths changed since then are kept.
		if (!m_atfirst)
			return;
		m_val.setheaderxd(DG_OPENHIST.Columns);
		m_atfirst = false;
		}

	private void CHK_NODUP_Click(object sender, RoutedEventArgs e)
		{
		// The change is flagged here to have the history saved.
		m_val.m_modified = true;
		}
	private void DG_OPENHIST_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
		if (!(sender is DataGridRow))
			return;
		DataGridRow item = (DataGridRow)sender;
		if (item == null)
			return;
		if (!(item.DataContext is THREADHIST_DATA))
			return;

		THREADHIST_DATA threadhist = (THREADHIST_DATA)item.DataContext;
		// Each row has its own menu (x:Shared="False"), so the duplicate entry is enabled or
		// disabled each time it opens.
		bool isdup = m_val.isdup(threadhist);

		// Only the item whose Tag equals THREADHIST.MENU_DELDUP0 is changed; every other item
		// keeps its state.
		foreach (object obj in item.ContextMenu.Items)
			{
			if (obj is MenuItem)
				{
				MenuItem menuitem = (MenuItem)obj;
				if ((string)menuitem.Tag == THREADHIST.MENU_DELDUP0)
					{
					if (isdup == false)	// 重複ログがなければ重複削除メニューＯＦＦ
						menuitem.IsEnabled = false;
					else
						menuitem.IsEnabled = true;
					}
				}
			}
		}

	private void contextmenu_ondeletehist(object sender, RoutedEventArgs e)			// 削除
		{
		if (!(sender is MenuItem))
			return;
		MenuItem item = (MenuItem)sender;
		if (item == null)
			return;
		if (!(item.DataContext is THREADHIST_DATA))
			return;

		THREADHIST_DATA threadhist = (THREADHIST_DATA)item.DataContext;
		// Shift reverses the second argument: a plain click passes true and Shift+click passes
		// false.
		m_val.deletehist(threadhist, GENERAL.isshift() == false);
		}
	private void contextmenu_onopenhist(object sender, RoutedEventArgs e)			// 開く
		{
		if (!(sender is MenuItem))
			return;
		MenuItem item = (MenuItem)sender;
		if (item == null)
			return;
		if (!(item.DataContext is THREADHIST_DATA))
			return;

		THREADHIST_DATA threadhist = (THREADHIST_DATA)item.DataContext;
		m_parent.openlog(threadhist);
		}
	private void contextmenu_ondupdeletet(object sender, RoutedEventArgs e)			// 以降を削除
		{
		if (!(sender is MenuItem))
			return;
		MenuItem item = (MenuItem)sender;
		if (item == null)
			return;
		if (!(item.DataContext is THREADHIST_DATA))
			return;

		THREADHIST_DATA threadhist = (THREADHIST_DATA)item.DataContext;
		// Passes the clicked entry with true, whereas the handler that deletes the other entries
		// passes the newest matching entry.
		m_val.deleteduphist(threadhist, true);
		}
	private void contextmenu_ondupdeleten(object sender, RoutedEventArgs e)			// 他を削除
		{
		if (!(sender is MenuItem))
			return;
		MenuItem item = (MenuItem)sender;
		if (item == null)
			return;
		if (!(item.DataContext is THREADHIST_DATA))
			return;

		THREADHIST_DATA threadhist = (THREADHIST_DATA)item.DataContext;

		// The newest entry for the same board and thread number is kept and the others removed.
		THREADHIST_DATA newerthread = m_val.searchnewerhist(threadhist.m_bbsname, threadhist.m_boardid, threadhist.m_datno);
		// If no matching entry is found, the history is left unchanged.
		if (newerthread != null)
			m_val.deleteduphist(newerthread, true);
		}

	private void contextmenu_onmarkhist(object sender, RoutedEventArgs e)			// マーク
		{
		if (!(sender is MenuItem))
			return;
		MenuItem item = (MenuItem)sender;
		if (item == null)
			return;
		if (!(item.DataContext is THREADHIST_DATA))
			return;

		THREADHIST_DATA threadhist = (THREADHIST_DATA)item.DataContext;
		m_val.colordialog(threadhist);
		}
	private void contextmenu_onopenboard(object sender, RoutedEventArgs e)			// 板ブック
		{
		if (!(sender is MenuItem))
			return;
		MenuItem item = (MenuItem)sender;
		if (item == null)
			return;
		if (!(item.DataContext is THREADHIST_DATA))
			return;

		THREADHIST_DATA threadhist = (THREADHIST_DATA)item.DataContext;
		// Only the entry's bulletin board name and board id are passed; its thread number is not.
		App.m_threadpane.openboard(threadhist.m_bbsname, threadhist.m_boardid);
		}

	private void DG_OPENHIST_RowLoaded(object sender, RoutedEventArgs e)
		{
		if (!(sender is DataGridRow))
			return;

		DataGridRow row = (DataGridRow)sender;
		// Entries with m_iswritehist set get the write-history tooltip; every other row, including
		// rows without a history entry, gets the open-history tooltip.
		if (row.DataContext is THREADHIST_DATA && ((THREADHIST_DATA)row.DataContext).m_iswritehist)
			row.ToolTip = new TOOLTIP_WRITEHIST();
		else
			row.ToolTip = new TOOLTIP_OPENHIST();
		}
	}
}
