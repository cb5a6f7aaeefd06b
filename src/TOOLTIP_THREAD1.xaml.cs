using Xceed.Wpf.Toolkit;
using System.Windows;
using System.Windows.Controls;

namespace talrinix {
	//=================================================================================
	// スレ一覧１のツールチップ（スレ番号を含む）
	//=================================================================================
	public partial class TOOLTIP_THREAD1 : UserControl {
		public TOOLTIP_THREAD1() {
			InitializeComponent();
		}
	}
}
