/*
 * Modal dialog for adding an ID color entry. It edits the caller's IDCOLORDATA directly and blocks
 * in ShowDialog inside the constructor, owned by the settings dialog. OK accepts only a count from
 * 2 to 1999 that is not already in the parent's m_idcolorlist. Cancel and Escape set m_ok to
 * false.
 */
using System.Linq;
using System.Windows;

namespace talrinix
{
	public partial class DLG_NEWIDCOLOR : System.Windows.Window
	{

		public IDCOLORDATA			m_val { get; set; }

		private MainWindow			m_main;
		private DLG_SETTING			m_parent;
		private DLG_SETTING_VAL		m_parentval;

		public DLG_NEWIDCOLOR(MainWindow main, DLG_SETTING parent, DLG_SETTING_VAL dlgval, IDCOLORDATA val)
		{
			this.InitializeComponent();

			this.m_main		= main;
			this.m_parent	= parent;
			this.m_parentval	= dlgval;
			this.m_val	= val;
			// Owned by the settings dialog rather than the main window, so it stays above that
			// dialog.
			this.Owner	= parent;

			this.DataContext	= this.m_val;

			this.ShowDialog();
		}

		///////////////////////////////////////////////////////////////////////////////////////
		// delegate
		///////////////////////////////////////////////////////////////////////////////////////

		private void closewindow()
		{
			base.Close();
		}

		///////////////////////////////////////////////////////////////////////////////////////
		// event
		///////////////////////////////////////////////////////////////////////////////////////

		private void BTN_CANCEL_Click(object sender, RoutedEventArgs e)
		{
			this.m_val.m_ok	= false;
			this.closewindow();
		}

		private void BTN_OK_Click(object sender, RoutedEventArgs e)
		{
			if (this.m_val.m_count < 2 || this.m_val.m_count > 1999) {
				MessageBox.Show("回数は2から1999の間の数値を入れてください", "z1v");
				return;
			}
			// Duplicates are detected by count alone. For example, entering 5 is refused when the
			// list already holds an entry with count 5.
			if (this.m_parentval.m_idcolorlist.FirstOrDefault(t => t.m_count == this.m_val.m_count) != null) {
				MessageBox.Show("その回数は登録済みです", "z1v");
				return;
			}

			this.m_val.m_ok	= true;
			this.closewindow();
		}

		private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key != System.Windows.Input.Key.Escape) { return; }
			this.m_val.m_ok	= false;
			this.closewindow();
		}

	}
}
