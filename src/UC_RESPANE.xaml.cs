/*
 * The view half of the response pane: a user control that adds itself to the given grid and
 * forwards tab changes, URL entry and button clicks to its RESPANE owner. The buttons that act on
 * one thread first ask RESPANE.getselected for the current tab and do nothing when it returns
 * null. The write button calls writeres without that check. Button enabled states change only
 * through setbuttonenable.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace talrinix
{
	// レス表示パネル（スレッドごとのタブ＋アドレス欄＋ボタン）
	public partial class UC_RESPANE : UserControl
	{
		private RESPANE m_parent;

		public UC_RESPANE(Grid target, RESPANE parent)
		{
			InitializeComponent();

			m_parent = parent;
			// Constructing the control also places it in the target grid, so the caller does not
			// add it again.
			target.Children.Add(this);

			TXT_URL.ToolTip = "URLを入力してEnterで開きます";
			BTN_RELOAD.ToolTip = "スレッドを再読み込み";
			BTN_DELLOG.ToolTip = "このスレッドのログを削除";
			BTN_WRITE.ToolTip = "このスレッドに書き込む";
			BTN_ADDFAV.ToolTip = "このスレッドをお気に入りに登録";
			BTN_HTML.ToolTip = "このスレッドをHTMLファイルに保存";
		}

		public void setbuttonenable(bool reload, bool dellog, bool write, bool addfav, bool html)
		{
			BTN_RELOAD.IsEnabled = reload;
			BTN_DELLOG.IsEnabled = dellog;
			BTN_WRITE.IsEnabled = write;
			BTN_ADDFAV.IsEnabled = addfav;
			BTN_HTML.IsEnabled = html;
		}

		private void TAB_RES_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// タブの切り替えだけを扱う
			if (e.OriginalSource != TAB_RES)
				return;
			m_parent.changetab(TAB_RES.SelectedItem as TabItem);
		}

		private void TXT_URL_KeyDown(object sender, KeyEventArgs e)		// Enterで開く
		{
			if (e.Key != Key.Enter)
				return;
			// The true flag marks a typed address; UC_RESTAB passes false for a clicked link.
			m_parent.onbrowse(TXT_URL.Text.Trim(), true);
			e.Handled = true;
		}

		private void BTN_RELOAD_Click(object sender, RoutedEventArgs e)
		{
			var rt = m_parent.getselected();
			if (rt != null)
				rt.reload(true);
		}

		private void BTN_DELLOG_Click(object sender, RoutedEventArgs e)
		{
			var rt = m_parent.getselected();
			if (rt != null)
				m_parent.ondeletelog(rt);
		}

		private void BTN_WRITE_Click(object sender, RoutedEventArgs e)
		{
			m_parent.writeres();
		}

		private void BTN_ADDFAV_Click(object sender, RoutedEventArgs e)
		{
			var rt = m_parent.getselected();
			if (rt != null)
				m_parent.addfavoritethread(rt, true);
		}

		private void BTN_HTML_Click(object sender, RoutedEventArgs e)
		{
			var rt = m_parent.getselected();
			if (rt != null)
				rt.htmlfile(null);
		}
	}
}
