/*
 * A log view control that places itself at the top-left of the given grid and lists the entries
 * held by the value object. It sizes its two columns once on load, scrolls to the newest entry
 * when asked, and hands clearing to its owner.
 */
namespace talrinix
{
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;

using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock;

public partial class UC_LOG : UserControl
	{
	private LOG m_parent;
	private VAL_LOG m_val;

	/// <summary>
	/// Adds itself to the given grid; the list binds to val.m_logdata, so clearing goes
	/// through the parent.
	/// </summary>
	public UC_LOG(Grid target, LOG parent, VAL_LOG val)
		{
		InitializeComponent();

		BTN_CLEAR.Content = "クリア";

		m_parent = parent;
		m_val = val;
		LV_LOG.DataContext = m_val;
		// ItemsSource is the m_logdata collection itself, not a copy, so entries added or removed
		// through the owner show up here.
		LV_LOG.ItemsSource = m_val.m_logdata;
		Canvas.SetLeft(this, 0);
		Canvas.SetTop(this, 0);
		target.Children.Add(this);
		}

	public void scrolltobottom()		// メッセージ追加時に呼ばれる
		{
		// BeginInvoke queues the scroll on the control's dispatcher instead of running it at once,
		// so it can be called from any thread and runs after work already queued there.
		Dispatcher.BeginInvoke(new Action(() => 
		//UIスレッドで実行される内容をタスクとして追加する
			{
			SCR_LOG.ScrollToBottom();
			} 
		));
		}
	public void adjustheader()			// ログの幅が変わったとき呼ばれる
		{
		}
	private void onLoaded(object sender, RoutedEventArgs e)		// ロード完了時（起動時１回のみ）
		{
		// The time column gets the measured width of a sample timestamp in the list's font, and
		// the message column gets the rest of the list's current width.
		double timewidth = GENERAL.gettextwidth("9999/99/99 99:99:99.000", LV_LOG);

		GridView gridview = (GridView)this.LV_LOG.View;
		gridview.Columns[0].Width = timewidth;
		gridview.Columns[1].Width = LV_LOG.ActualWidth - timewidth;
		}

	private void BTN_CLEAR_Click(object sender, RoutedEventArgs e)
		{
		m_parent.clearlog();
		}
	private void LV_LOG_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
		{
		// Marking the wheel event handled stops the list view's own wheel scrolling.
		e.Handled = true;
		}
	}
}
