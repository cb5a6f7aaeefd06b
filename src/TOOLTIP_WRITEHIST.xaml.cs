/*
 * Code-behind for a tooltip UserControl defined in XAML; the constructor only calls
 * InitializeComponent to build its content.
 */
using Xceed.Wpf.Toolkit;
using System.Windows;
using System.Windows.Controls;

namespace talrinix {
	//=================================================================================
	// 書き込み履歴のツールチップ
	//=================================================================================
	public partial class TOOLTIP_WRITEHIST : UserControl {
		public TOOLTIP_WRITEHIST() {
			InitializeComponent();
		}
	}
}
