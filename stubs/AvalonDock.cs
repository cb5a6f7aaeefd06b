// Stand-in for Xceed AvalonDock (not served by the package registry): only the members z1v calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Xml;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock.Layout")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.AvalonDock.Controls { internal class NamespaceAnchor { } }

namespace Xceed.Wpf.AvalonDock
{
	using Xceed.Wpf.AvalonDock.Layout;

	// レイアウトの木をそのまま Grid / TabControl にして表示する（ドラッグでの移動やフロートは無し）
	[ContentProperty("Layout")]
	public class DockingManager : ContentControl
	{
		public LayoutRoot Layout { get; set; }

		/// <summary>
		/// The view is built once here from Layout, so a Layout assigned or changed later is not
		/// shown; the library's DockingManager rebuilds its view when the layout changes.
		/// </summary>
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			if (Layout == null || Layout.RootPanel == null) return;
			foreach (var el in Layout.Descendents()) el.m_dm = this;
			Content = Layout.RootPanel.makeview();
			refresh();
		}

		// 表示/非表示・選択を画面に反映する
		internal void refresh()
		{
			if (Layout != null && Layout.RootPanel != null && Layout.RootPanel.m_view != null) Layout.RootPanel.update();
		}
	}
}

namespace Xceed.Wpf.AvalonDock.Layout
{
	public abstract class LayoutElement : FrameworkContentElement
	{
		internal DockingManager m_dm;
		internal FrameworkElement m_view;

		public virtual IEnumerable<LayoutElement> Children { get { yield break; } }
		public IEnumerable<LayoutElement> Descendents()
		{
			foreach (var c in Children) { yield return c; foreach (var d in c.Descendents()) yield return d; }
		}

		internal abstract FrameworkElement makeview();
		// 表示するものがあれば true
		internal virtual bool update() { return true; }
	}

	[ContentProperty("Items")]
	public abstract class LayoutGroup : LayoutElement
	{
		internal DefinitionBase m_def;	// 親 Grid での列/行（表示中のみ）

		public List<LayoutElement> Items { get; } = new List<LayoutElement>();
		public override IEnumerable<LayoutElement> Children { get { return Items; } }
		public GridLength DockWidth { get; set; } = new GridLength(1, GridUnitType.Star);
		public GridLength DockHeight { get; set; } = new GridLength(1, GridUnitType.Star);

		// スプリッタで変わった大きさを取り込む
		internal void keep()
		{
			if (m_def is ColumnDefinition) DockWidth = ((ColumnDefinition)m_def).Width;
			if (m_def is RowDefinition) DockHeight = ((RowDefinition)m_def).Height;
		}
	}

	[ContentProperty("RootPanel")]
	public class LayoutRoot : LayoutElement
	{
		public LayoutPanel RootPanel { get; set; }
		public override IEnumerable<LayoutElement> Children { get { if (RootPanel != null) yield return RootPanel; } }
		internal override FrameworkElement makeview() { return null; }
	}

	public class LayoutPanel : LayoutGroup
	{
		public Orientation Orientation { get; set; }

		internal override FrameworkElement makeview()
		{
			var g = new Grid();
			foreach (LayoutGroup c in Items) g.Children.Add(c.makeview());
			return m_view = g;
		}

		// 見えている子だけに列/行を割り当て、間にスプリッタを置く
		internal override bool update()
		{
			var g = (Grid)m_view;
			bool horz = Orientation == Orientation.Horizontal;
			foreach (var s in g.Children.OfType<GridSplitter>().ToList()) g.Children.Remove(s);
			g.ColumnDefinitions.Clear();
			g.RowDefinitions.Clear();
			int n = 0;
			foreach (LayoutGroup c in Items)
			{
				c.keep();
				c.m_def = null;
				bool v = c.update();
				c.m_view.Visibility = v ? Visibility.Visible : Visibility.Collapsed;
				if (!v) continue;
				if (n++ > 0)
				{
					var sp = new GridSplitter { ResizeBehavior = GridResizeBehavior.PreviousAndNext, Background = SystemColors.ControlBrush,
						HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch };
					if (horz) sp.Width = 4; else sp.Height = 4;
					sp.ResizeDirection = horz ? GridResizeDirection.Columns : GridResizeDirection.Rows;
					g.Children.Add(sp);
					place(g, sp, horz, GridLength.Auto);
				}
				c.m_def = place(g, c.m_view, horz, horz ? c.DockWidth : c.DockHeight);
			}
			return n > 0;
		}

		private static DefinitionBase place(Grid g, UIElement e, bool horz, GridLength len)
		{
			if (horz)
			{
				var cd = new ColumnDefinition { Width = len };
				g.ColumnDefinitions.Add(cd);
				Grid.SetColumn(e, g.ColumnDefinitions.Count - 1);
				return cd;
			}
			var rd = new RowDefinition { Height = len };
			g.RowDefinitions.Add(rd);
			Grid.SetRow(e, g.RowDefinitions.Count - 1);
			return rd;
		}
	}

	public class LayoutAnchorablePane : LayoutGroup
	{
		internal override FrameworkElement makeview()
		{
			var tc = new TabControl();
			foreach (LayoutContent c in Items) tc.Items.Add(c.makeview());
			return m_view = tc;
		}

		// 選択中のタブが隠れたら最初の見えるタブを選ぶ
		internal override bool update()
		{
			LayoutContent first = null;
			bool sel = false;
			foreach (LayoutContent c in Items)
			{
				if (!c.update()) continue;
				if (first == null) first = c;
				sel |= c.IsSelected;
			}
			if (!sel && first != null) first.IsSelected = true;
			return first != null;
		}
	}

	[ContentProperty("Content")]
	public abstract class LayoutContent : LayoutElement
	{
		public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
			"IsSelected", typeof(bool), typeof(LayoutContent), new FrameworkPropertyMetadata(false));

		public object Content { get; set; }
		public string ContentId { get; set; }
		public string Title { get; set; }
		// タブの選択と双方向に結ばれる
		public bool IsSelected
		{
			get { return (bool)GetValue(IsSelectedProperty); }
			set { SetValue(IsSelectedProperty, value); }
		}

		internal override FrameworkElement makeview()
		{
			var t = new TabItem { Header = Title, Content = Content };
			t.SetBinding(TabItem.IsSelectedProperty, new Binding("IsSelected") { Source = this, Mode = BindingMode.TwoWay });
			return m_view = t;
		}
	}

	public class LayoutAnchorable : LayoutContent
	{
		public bool IsHidden { get; internal set; }
		public void Show() { IsHidden = false; if (m_dm != null) m_dm.refresh(); }
		/// <summary>
		/// cancelable is ignored and no Hiding event is raised, whereas in AvalonDock a cancelable
		/// Hide raises Hiding, which a handler can cancel.
		/// </summary>
		public void Hide(bool cancelable = true) { IsHidden = true; if (m_dm != null) m_dm.refresh(); }

		internal override bool update()
		{
			m_view.Visibility = IsHidden ? Visibility.Collapsed : Visibility.Visible;
			if (IsHidden) IsSelected = false;
			return !IsHidden;
		}
	}
}

namespace Xceed.Wpf.AvalonDock.Layout.Serialization
{
	using Xceed.Wpf.AvalonDock.Layout;

	/// <summary>
	/// The library's event args also carry Content and Cancel, so a handler can supply or drop the
	/// content; here only Model exists.
	/// </summary>
	public class LayoutSerializationCallbackEventArgs : EventArgs
	{
		public LayoutContent Model { get; private set; }
		public LayoutSerializationCallbackEventArgs(LayoutContent model) { Model = model; }
	}

	// 形式: <Layout><Panel|Pane DockWidth DockHeight>...<Anchorable ContentId IsHidden IsSelected/>...</Layout>
	// 読込は今ある木へ上書きする（Panel/Pane は出現順、Anchorable は ContentId で対応）
	public class XmlLayoutSerializer
	{
		private readonly DockingManager m_manager;
		private static readonly GridLengthConverter m_conv = new GridLengthConverter();
		public event EventHandler<LayoutSerializationCallbackEventArgs> LayoutSerializationCallback;
		public XmlLayoutSerializer(DockingManager manager) { m_manager = manager; }

		/// <summary>
		/// Writes only this stub's simple format; the library writes its own LayoutRoot-based
		/// schema, so the two kinds of file do not match.
		/// </summary>
		public void Serialize(string filepath)
		{
			var doc = new XmlDocument();
			doc.AppendChild(doc.CreateElement("Layout")).AppendChild(write(doc, m_manager.Layout.RootPanel));
			doc.Save(filepath);
		}

		private static XmlElement write(XmlDocument doc, LayoutElement el)
		{
			XmlElement x;
			var c = el as LayoutContent;
			if (c != null)
			{
				x = doc.CreateElement("Anchorable");
				x.SetAttribute("ContentId", c.ContentId);
				x.SetAttribute("IsHidden", (c is LayoutAnchorable && ((LayoutAnchorable)c).IsHidden).ToString());
				x.SetAttribute("IsSelected", c.IsSelected.ToString());
			}
			else
			{
				var g = (LayoutGroup)el;
				g.keep();
				x = doc.CreateElement(el is LayoutPanel ? "Panel" : "Pane");
				x.SetAttribute("DockWidth", m_conv.ConvertToInvariantString(g.DockWidth));
				x.SetAttribute("DockHeight", m_conv.ConvertToInvariantString(g.DockHeight));
			}
			foreach (var ch in el.Children) x.AppendChild(write(doc, ch));
			return x;
		}

		public void Deserialize(string filepath)
		{
			using (var st = new FileStream(filepath, FileMode.Open, FileAccess.Read)) Deserialize(st);
		}

		/// <summary>
		/// The library builds a new layout and replaces the manager's Layout, raising the callback
		/// for each content while it loads; this stub overwrites the existing tree in place and
		/// raises the callback only after refresh.
		/// </summary>
		public void Deserialize(Stream stream)
		{
			var doc = new XmlDocument();
			doc.Load(stream);
			var all = m_manager.Layout.Descendents().ToList();
			var groups = all.OfType<LayoutGroup>().ToList();
			var gx = doc.SelectNodes("//Panel|//Pane");
			for (int i = 0; i < gx.Count && i < groups.Count; i++)
			{
				var x = (XmlElement)gx[i];
				groups[i].m_def = null;		// 今の大きさは捨てる
				groups[i].DockWidth = (GridLength)m_conv.ConvertFromInvariantString(x.GetAttribute("DockWidth"));
				groups[i].DockHeight = (GridLength)m_conv.ConvertFromInvariantString(x.GetAttribute("DockHeight"));
			}
			var loaded = new List<LayoutContent>();
			foreach (XmlElement x in doc.SelectNodes("//Anchorable"))
			{
				var c = all.OfType<LayoutContent>().FirstOrDefault(p => p.ContentId == x.GetAttribute("ContentId"));
				if (c == null) continue;
				if (c is LayoutAnchorable) ((LayoutAnchorable)c).IsHidden = x.GetAttribute("IsHidden") == bool.TrueString;
				c.IsSelected = x.GetAttribute("IsSelected") == bool.TrueString;
				loaded.Add(c);
			}
			m_manager.refresh();
			foreach (var c in loaded)
			{
				if (LayoutSerializationCallback != null) LayoutSerializationCallback(this, new LayoutSerializationCallbackEventArgs(c));
			}
		}
	}
}
