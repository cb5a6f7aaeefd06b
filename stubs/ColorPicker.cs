// Stand-in for the Xceed toolkit's ColorPicker (not served by the package registry): only the members z1v calls.
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Xceed.Wpf.Toolkit
{
	// [色見本][名前付きの色の一覧][#AARRGGBB]
	public class ColorPicker : ContentControl
	{
		/// <summary>
		/// Only SelectedColor is provided, with no popup palette, advanced editor or
		/// SelectedColorChanged event as in the toolkit; colors come from a combo of the Colors
		/// properties or from typed text such as #FF112233.
		/// </summary>
		public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
			"SelectedColor", typeof(Color?), typeof(ColorPicker),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
				(d, e) => ((ColorPicker)d).show()));
		public Color? SelectedColor
		{
			get { return (Color?)GetValue(SelectedColorProperty); }
			set { SetValue(SelectedColorProperty, value); }
		}

		private static readonly Color[] m_named = typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static)
			.Select(p => (Color)p.GetValue(null)).ToArray();
		private readonly Border m_swatch = new Border { Width = 18, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1) };
		private readonly ComboBox m_combo = new ComboBox { Width = 34 };
		private readonly TextBox m_text = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };
		private object m_source;	// 変更元のコントロール（そこへは書き戻さない）
		private bool m_showing;

		public ColorPicker()
		{
			foreach (var p in typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static))
			{
				var sp = new StackPanel { Orientation = Orientation.Horizontal };
				sp.Children.Add(new Rectangle { Width = 16, Height = 12, Margin = new Thickness(0, 0, 4, 0), Stroke = Brushes.Gray,
					Fill = new SolidColorBrush((Color)p.GetValue(null)) });
				sp.Children.Add(new TextBlock { Text = p.Name });
				m_combo.Items.Add(sp);
			}
			m_combo.SelectionChanged += (s, e) =>
			{
				if (!m_showing && m_combo.SelectedIndex >= 0) pick(m_combo, m_named[m_combo.SelectedIndex]);
			};
			m_text.TextChanged += (s, e) =>
			{
				if (m_showing) return;
				try { pick(m_text, (Color)ColorConverter.ConvertFromString(m_text.Text)); } catch { }	// 入力途中は無視
			};
			var dp = new DockPanel();
			DockPanel.SetDock(m_swatch, Dock.Left);
			DockPanel.SetDock(m_combo, Dock.Left);
			dp.Children.Add(m_swatch);
			dp.Children.Add(m_combo);
			dp.Children.Add(m_text);
			Content = dp;
		}

		private void pick(object src, Color c)
		{
			m_source = src;
			SelectedColor = c;
			m_source = null;
		}

		private void show()
		{
			m_showing = true;
			Color? c = SelectedColor;
			m_swatch.Background = c.HasValue ? new SolidColorBrush(c.Value) : null;
			if (m_source != m_text) m_text.Text = c.HasValue ? c.Value.ToString() : "";
			if (m_source != m_combo) m_combo.SelectedIndex = c.HasValue ? System.Array.IndexOf(m_named, c.Value) : -1;
			m_showing = false;
		}
	}
}
