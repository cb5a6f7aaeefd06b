/*
 * A modal dialog for editing a favorite's comment, bound to a DLG_FAVORITE_COMMENT_VAL that the
 * caller owns and reads once the constructor returns. OK, from the button or from Enter in the
 * text box, sets m_val.m_ok and then closes. Cancel and Escape only close the window, so m_ok
 * keeps whatever value the caller gave it.
 */
using System.Windows;

namespace talrinix
{
	public partial class DLG_FAVORITE_COMMENT : Window
	{
		public DLG_FAVORITE_COMMENT_VAL	m_val;
		private FAVORITE	m_parent;
		private MainWindow	m_main;

		/// <summary>
		/// ShowDialog runs inside the constructor. The text box edits m_val.m_comment directly;
		/// the caller applies it (setcomment) only when m_val.m_ok is true.
		/// </summary>
		public DLG_FAVORITE_COMMENT(MainWindow main, FAVORITE parent, DLG_FAVORITE_COMMENT_VAL val)
		{
			this.InitializeComponent();

			this.m_val	= val;
			this.m_parent	= parent;
			this.m_main	= main;
			this.Owner	= main;
			this.Title	= "お気に入り_コメント編集";
			// The caller's object itself becomes the binding source, so edits land in it as they
			// are typed, even when the dialog is later cancelled.
			this.DataContext	= this.m_val;
			this.TBX_COMMENT.Focus();

			this.ShowDialog();
		}

		///////////////////////////////////////////////////////////////////////////////////////
		// event
		///////////////////////////////////////////////////////////////////////////////////////
		private void BTN_OK_Click(object sender, RoutedEventArgs e)
		{
			this.m_val.m_ok	= true;
			this.Close();
		}

		private void BTN_CANCEL_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key != System.Windows.Input.Key.Escape) { return; }

			e.Handled	= true;
			this.Close();
		}

		private void TBX_COMMENT_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Return) {
				// Null event args are passed here, which BTN_OK_Click never reads.
				this.BTN_OK_Click(sender, null);
				e.Handled	= true;
			}
		}
	}
}
