/*
 * The view of the thread-list pane: a control that adds itself to a grid and passes tab changes
 * and button clicks to its THREADPANE owner. Button states are not bound to any data; they change
 * only when setbuttonenable runs.
 */
using System.Windows;
using System.Windows.Controls;

namespace talrinix
{
	// スレッド一覧パネル（板ごとのタブ＋ボタン）
	public partial class UC_THREADPANE : UserControl
	{
		private THREADPANE m_parent;

		public UC_THREADPANE(Grid target, THREADPANE parent)
		{
			InitializeComponent();

			m_parent = parent;
			target.Children.Add(this);

			BTN_RELOAD.ToolTip = "スレッド一覧を更新";
			BTN_NEWTHREAD.ToolTip = "この板にスレッドを立てる";
			BTN_FILTER.ToolTip = "スレッドを抽出";
			BTN_ADDFAV.ToolTip = "この板をお気に入りに登録";
		}

		// 選択中のタブの状態でボタンを切り替える（読込中は押せない、抽出結果は抽出のみ）
		public void setbuttonenable()
		{
			var tgt = m_parent.getselected();
			bool ok = tgt != null && tgt.isreadok();
			// For example, a search-result tab that has finished reading gives ok true and board
			// false, so only the filter button is enabled; with no tab, or while a tab is reading,
			// all four buttons are disabled.
			bool board = ok && tgt.issearchresult() == false;

			BTN_RELOAD.IsEnabled = board;
			BTN_NEWTHREAD.IsEnabled = board && !RESWRITE.isbusy();
			BTN_FILTER.IsEnabled = ok;
			BTN_ADDFAV.IsEnabled = board;
		}

		private void TAB_THREAD_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// 一覧(DataGrid)の選択変更もここまで上がってくるので、タブの切り替えだけを扱う
			if (e.OriginalSource != TAB_THREAD)
				return;
			m_parent.settitle(m_parent.getselected());
		}

		private void BTN_RELOAD_Click(object sender, RoutedEventArgs e)
		{
			var tgt = m_parent.getselected();
			// A null tab, meaning none is selected, makes the click a no-op.
			if (tgt != null)
				tgt.reload();
		}

		private void BTN_NEWTHREAD_Click(object sender, RoutedEventArgs e)
		{
			m_parent.newthreadui();
		}

		private void BTN_FILTER_Click(object sender, RoutedEventArgs e)
		{
			m_parent.filter();
		}

		private void BTN_ADDFAV_Click(object sender, RoutedEventArgs e)
		{
			m_parent.addfavoriteboard(null);
		}
	}
}
