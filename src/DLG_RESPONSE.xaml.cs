using System.Windows;

namespace talrinix
{
	public partial class DLG_RESPONSE : Window
	{
		public DLG_RESPONSE_VAL	m_val;
		private MainWindow	m_main;

		/// <summary>
		/// Two modes, chosen by m_val.m_isrecaptcha. Plain: shows the server's HTML (m_response)
		/// after a post that matched no success string. reCAPTCHA/認証: opens m_url, and OK sets
		/// m_ok and reads the page's cookie into m_cookie, which RESWRITE.recaptcha saves and sends
		/// on the retried post. ShowDialog runs inside the constructor.
		/// </summary>
		public DLG_RESPONSE(MainWindow main, DLG_RESPONSE_VAL val)
		{
			this.InitializeComponent();

			this.m_val	= val;
			this.m_main	= main;
			this.Owner	= main;
			this.DataContext	= this.m_val;

			this.ShowDialog();
		}

		///////////////////////////////////////////////////////////////////////////////////////
		// event
		///////////////////////////////////////////////////////////////////////////////////////
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			if (this.m_val.m_isrecaptcha) {
				this.WEB_RESPONSE.Navigate(this.m_val.m_url);
			} else if (this.m_val.m_response != null && this.m_val.m_response.Length > 0) {
				// bbs.cgiの応答はShift_JISを宣言しているので、その符号で渡す
				this.WEB_RESPONSE.NavigateToStream(new System.IO.MemoryStream(App.m_encoding.GetBytes(this.m_val.m_response)));
			}
		}

		private void BTN_OK_Click(object sender, RoutedEventArgs e)
		{
			if (this.m_val.m_isrecaptcha) {
				try {
					string cookie = this.WEB_RESPONSE.InvokeScript("eval", "document.cookie") as string;
					// document.cookie joins cookies with "; ", while the caller hands the stored
					// string to CookieContainer.SetCookies, which splits cookies on ",".
					if (cookie != null) {
						this.m_val.m_cookie	= cookie.Replace("; ", ",");
					}
				} catch (System.Exception ex) {
					MessageBox.Show("cookieの取得に失敗しました\n\n" + ex.Message, "z1v");
				}
			}
			this.m_val.m_ok	= true;
			this.Close();
		}

		private void BTN_CANCEL_Click(object sender, RoutedEventArgs e)
		{
			this.m_val.m_ok	= false;
			this.Close();
		}

		private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key != System.Windows.Input.Key.Escape) { return; }

			e.Handled	= true;
			this.Close();
		}
	}
}
