/*
 * One thread tab's view: a WebBrowser that shows a thread page or an external page and intercepts
 * link clicks. Links starting with RESTAB.STR_ZNTAG, about: or mailto: open a Popup at the mouse,
 * whose UC_POPUP content RESTAB.popup fills. Every other link is handed to RESPANE.onbrowse. Only
 * one popup is tracked in m_popup, and close shuts that popup before disposing the browser.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace talrinix
{
	// レス表示（１タブ分）
	public partial class UC_RESTAB : UserControl
	{
		private RESTAB m_parent;
		private Popup m_popup;

		public UC_RESTAB(RESTAB parent)
		{
			InitializeComponent();

			m_parent = parent;
		}

		public RESTAB getparent()
		{
			return m_parent;
		}

		public void close()
		{
			closepopup(false);
			// After Dispose the browser cannot be used again, so close must be the last call on
			// this tab.
			WEB_RES.Dispose();
		}

		// NavigateToString の後に呼ばれる（二重登録しない）
		public void makeevent()
		{
			// Removing the handler before adding it keeps exactly one registration, however often
			// makeevent runs; a second += would make every navigation call the handler twice.
			WEB_RES.Navigating -= WebBrowser_ResNavigating;
			WEB_RES.Navigating += WebBrowser_ResNavigating;
		}

		// 開いているポップアップを閉じる（引数は使わない）
		public void closepopup(bool b)
		{
			if (m_popup == null)
				return;
			((UC_POPUP)m_popup.Child).close();
			m_popup = null;
		}

		// 縦スクロール位置（読めなければ0）
		public int getscrolly()
		{
			try
			{
				// A script error lands in the catch and yields 0.
				return Convert.ToInt32(WEB_RES.InvokeScript("eval", "document.documentElement.scrollTop || document.body.scrollTop"));
			}
			catch (Exception)
			{
				return 0;
			}
		}

		// 外部ページを開いてタイトルを返す（wait:読み込み完了まで待つ）
		public string readexpage(string url, bool wait)
		{
			try
			{
				WEB_RES.Navigate(url);
			}
			catch (Exception)
			{
				return null;
			}
			if (wait)
			{
				// LoadCompleted まで待つ（来なければ30秒で諦める）
				var frame = new DispatcherFrame();
				var timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(30) };
				LoadCompletedEventHandler done = (s, e) => frame.Continue = false;
				timer.Tick += (s, e) => frame.Continue = false;
				WEB_RES.LoadCompleted += done;
				timer.Start();
				// PushFrame runs a nested message loop, so the page can load and other UI events
				// are handled while this call blocks; LoadCompleted or the timer tick, whichever
				// comes first, ends the loop.
				Dispatcher.PushFrame(frame);
				timer.Stop();
				// Both handlers are removed afterwards, so a later page load does not touch this
				// finished frame.
				WEB_RES.LoadCompleted -= done;
			}
			string title = null;
			try
			{
				title = WEB_RES.InvokeScript("eval", "document.title") as string;
			}
			catch (Exception)
			{
			}
			// The result is null only when Navigate throws; an unreadable or empty title falls
			// back to the URL.
			if (title == null || title.Length == 0)
				title = url;
			return title;
		}

		public bool updateexpage()
		{
			try
			{
				WEB_RES.Refresh();
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		// スレッド内のリンクは遷移させず、ポップアップかブラウズに回す
		private void WebBrowser_ResNavigating(object sender, NavigatingCancelEventArgs e)
		{
			// NavigateToString 自身の遷移は Uri が null
			if (e.Uri == null)
				return;
			// Every navigation that has a Uri is cancelled, so a click never replaces the shown
			// document.
			e.Cancel = true;

			string url = e.Uri.OriginalString;
			if (url.StartsWith(RESTAB.STR_ZNTAG) || url.StartsWith("about:") || url.StartsWith("mailto:"))
			{
				closepopup(false);
				var pp = new Popup();
				pp.PlacementTarget = WEB_RES;
				pp.Placement = PlacementMode.MousePoint;
				// UC_POPUP と同じくカーソルの下に開く（離れると閉じる）
				pp.HorizontalOffset = -12;
				pp.VerticalOffset = -12;
				var uc = new UC_POPUP(m_parent, null, pp);
				pp.Child = uc;
				// When popup returns null the new Popup is dropped unopened, and m_popup stays
				// null because closepopup already cleared it.
				if (m_parent.popup(url, uc) == null)
					return;
				m_popup = pp;
				pp.IsOpen = true;
				return;
			}
			m_parent.m_parent.onbrowse(url, false);
		}
	}
}
