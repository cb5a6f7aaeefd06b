/*
 * Code-behind for a tooltip UserControl whose layout lives in XAML; its constructor just calls
 * InitializeComponent to build it.
 */
using Xceed.Wpf.Toolkit;
using System.Windows;
using System.Windows.Controls;

namespace talrinix {
	//=================================================================================
	// スレ一覧のツールチップ（ログなし: スレ番号を含む）
	//=================================================================================
	public partial class TOOLTIP_THREAD_NOLOG : UserControl {
		public TOOLTIP_THREAD_NOLOG() {
			InitializeComponent();
		}
	}
}
