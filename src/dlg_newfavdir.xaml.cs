/*
 * Modal dialog that asks for a new favorites folder name. The constructor binds DLG_NEWFAVDIR_VAL,
 * focuses the name box and blocks in ShowDialog, so the caller reads m_ok and m_name once
 * construction returns. OK, or Enter in the name box, rejects an empty name, passes the name to
 * the parent FAVORITE's searchfolder and sets m_ok; Cancel clears m_ok.
 */
using System.Windows;
using System.Windows.Controls;

namespace talrinix
{
	public partial class DLG_NEWFAVDIR : Window
	{
		public DLG_NEWFAVDIR_VAL	m_val;
		private FAVORITE	m_parent;
		private MainWindow	m_main;

		public DLG_NEWFAVDIR(MainWindow main, FAVORITE parent, DLG_NEWFAVDIR_VAL val)
		{
			this.InitializeComponent();

			this.m_val  = val;
			this.m_parent	= parent;
			this.m_main	= main;
			this.Owner  = main;
			this.Title  = "お気に入り_新規フォルダ作成";
			this.DataContext	= this.m_val;
			this.TBX_DIRNAME.Focus();

			// Because ShowDialog is called inside the constructor, the new expression itself does
			// not return until the dialog is closed.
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
		private void BTN_OK_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			if (this.m_val.m_name == null || this.m_val.m_name.Length == 0) {
				MessageBox.Show("フォルダ名を入力してください", "z1v");
				return;
			}

			this.m_parent.searchfolder(this.m_val.m_name, null);

			this.m_val.m_ok	= true;

			this.closewindow();
		}

		private void BTN_CANCEL_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			this.m_val.m_ok	= false;
			this.closewindow();
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}

		private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Escape closes the dialog without touching m_ok, so m_ok keeps whatever value it
			// already had.
			if (e.Key != System.Windows.Input.Key.Escape) { return; }

			e.Handled	= true; 
			this.closewindow();
		}

		private void TBX_DIRNAME_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Return) {
				// Enter reuses the OK logic, so an empty name still shows the warning and keeps
				// the dialog open.
				this.BTN_OK_Click(sender, null);
				e.Handled	= true;
			}
		}
	}

	public class DLG_NEWFAVDIR_VAL : VMBASE
	{
		string	_name__;

		public string	m_name {
			set {
				this._name__	= value;
				// Raises a change notification through VMBASE, so the bound text box updates when
				// m_name is set in code.
				this.OnPropertyChanged( () => m_name );
			}
			get { return this._name__; }
		}

		public bool	m_ok;
	}
}
