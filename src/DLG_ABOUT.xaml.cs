using System.Windows;

namespace talrinix
{
	public partial class DLG_ABOUT : Window
	{
		/// <summary>
		/// Shows the program name and version as MainWindow.startapp puts them in main.Title.
		/// ShowDialog runs inside the constructor.
		/// </summary>
		public DLG_ABOUT(MainWindow main)
		{
			this.InitializeComponent();

			this.Owner	= main;
			this.TXT_VERSION.Text	= main.Title;

			this.ShowDialog();
		}

		private void BTN_OK_Click(object sender, RoutedEventArgs e)
		{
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
