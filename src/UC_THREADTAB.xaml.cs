/*
 * One board tab's thread list: a DataGrid of THREADDATA rows whose selection, double-click,
 * tooltip and context-menu events are passed to the owning THREADTAB. Column widths 4 to 9 are
 * read from App.Setting when the control is built. Every mouse-up on a header sends all current
 * widths to the owning pane for saving. Each row's tooltip is chosen at the moment it opens.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace talrinix
{
	// スレッド一覧（１タブ分）
	public partial class UC_THREADTAB : UserControl
	{
		private THREADTAB m_parent;

		public UC_THREADTAB(THREADTAB parent)
		{
			InitializeComponent();

			m_parent = parent;
			// App.Setting must already be set, and the grid needs at least ten columns or
			// Columns[9] throws; columns 0 to 3 keep their XAML widths.
			GRID_LIST.Columns[4].Width = App.Setting.m_thlistheadercount;
			GRID_LIST.Columns[5].Width = App.Setting.m_thlistheadernew;
			GRID_LIST.Columns[6].Width = App.Setting.m_thlistheaderlogged;
			GRID_LIST.Columns[7].Width = App.Setting.m_thlistheaderread;
			GRID_LIST.Columns[8].Width = App.Setting.m_thlistheaderwrite;
			GRID_LIST.Columns[9].Width = App.Setting.m_thlistheaderdatno;
		}

		public THREADTAB getparent()
		{
			return m_parent;
		}

		// 選択中のスレッド（なければnull）
		public THREADDATA getselected()
		{
			return GRID_LIST.SelectedItem as THREADDATA;
		}

		public void close()
		{
			// Clearing ItemsSource detaches the grid from the thread list when the tab closes.
			GRID_LIST.ItemsSource = null;
		}

		private void GRID_LIST_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// When the selection is cleared this passes null.
			m_parent.onselectionchanged(getselected());
		}

		private void GRID_LIST_MouseDoubleClick(object sender, MouseButtonEventArgs e)		// ダブルクリックでスレッドを開く
		{
			if (e.ChangedButton != MouseButton.Left)
				return;
			// The sender is the row, so a double-click outside any row does not reach this
			// handler.
			var data = ((DataGridRow)sender).DataContext as THREADDATA;
			if (data == null)
				return;
			m_parent.openres(data);
		}

		private void GRID_LIST_HeaderMouseUp(object sender, MouseButtonEventArgs e)		// 列幅の保存
		{
			var header = new List<double>();
			foreach (var col in GRID_LIST.Columns)
				header.Add(col.ActualWidth);
			m_parent.m_parent.saveheaderwidth(header, this);
		}

		private void GRID_LIST_RowLoaded(object sender, RoutedEventArgs e)
		{
			// 仮のツールチップ。中身は開くときに決める
			((DataGridRow)sender).ToolTip = new TOOLTIP_THREAD_NOLOG();
		}

		private void GRID_LIST_ToolTipOpening(object sender, ToolTipEventArgs e)
		{
			var row = (DataGridRow)sender;
			var data = row.DataContext as THREADDATA;
			if (data == null)
				return;
			// ログがあれば取得・書込日時、なければスレッド番号
			if (data.islogged())
				row.ToolTip = new TOOLTIP_THREAD_LOGGED() { DataContext = data };
			else
				row.ToolTip = new TOOLTIP_THREAD_NOLOG() { DataContext = data };
		}

		private void contextmenu_onignore(object sender, RoutedEventArgs e)		// スレッドを無視
		{
			var data = ((MenuItem)sender).DataContext as THREADDATA;
			if (data == null)
				return;
			// Only the dat number is passed, so the owner identifies the thread by that number
			// alone.
			m_parent.setignorethread(data.m_datno);
		}

		private void contextmenu_onremovelog(object sender, RoutedEventArgs e)		// ログ削除
		{
			var data = ((MenuItem)sender).DataContext as THREADDATA;
			if (data == null)
				return;
			m_parent.removelog(data.m_datno);
		}
	}
}
