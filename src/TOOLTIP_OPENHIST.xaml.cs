using Xceed.Wpf.Toolkit;
using System.Windows;
using System.Windows.Controls;

namespace talrinix {
	//=================================================================================
	// 現行スレタブのツールチップ
	//=================================================================================
	public partial class TOOLTIP_OPENHIST : UserControl {
		public TOOLTIP_OPENHIST() {
			this.InitializeComponent();
		}
	}
}
