using Xceed.Wpf.Toolkit;
using System.Windows;
using System.Windows.Controls;

namespace talrinix {
	//=================================================================================
	// スレ一覧０のツールチップ
	//=================================================================================
	public partial class TOOLTIP_THREAD0 : UserControl {
		public TOOLTIP_THREAD0() {
			InitializeComponent();
		}
	}
}
