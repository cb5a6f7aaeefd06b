/*
 * Popup content for anchor text that can open nested popups, a chain in which each level holds at
 * most one child. Hovering a link asks the owning tab for a range and opens a child popup filled
 * with its text. Closing a level closes its whole subtree first. When the pointer leaves a popup
 * that has no child, the parent closes it, or it closes itself at the top level. Clicking a link
 * opens the address in the browser only when it is a valid URL.
 */
namespace talrinix
{
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

public partial class UC_POPUP : UserControl
	{
	private RESTAB m_parent;
	private UC_POPUP m_parentpopup;
	private Popup m_owner;
	/// <summary>
	/// m_childpopup and m_childuc are set and cleared together; a non-null m_childuc means a child
	/// is open.
	/// </summary>
	private Popup m_childpopup;
	private UC_POPUP m_childuc;

	public UC_POPUP(RESTAB parent, UC_POPUP parentpopup, Popup owner)
		{
		InitializeComponent();
		Background = Brushes.AliceBlue;
		TB_POPUP.Text = "";

		m_parent = parent;
		m_parentpopup = parentpopup;
		m_owner = owner;

		this.MouseLeave += onmouseleavepopup;
		}
	public void close()
		{
		// Closing recurses through children first; with a chain A, B, C, calling A.close() closes
		// C, then B, then A.
		if (m_childuc != null)
			{
			m_childpopup.IsOpen = false;
			m_childuc.close();
			m_childuc = null;
			m_childpopup = null;
			}
		m_owner.IsOpen = false;
		}
	public Hyperlink addchildhyperlink(string anchor)
		{
		Hyperlink link = new Hyperlink() { Inlines = { anchor }, Tag = anchor };
		link.Click += popup_onclick;
		link.MouseEnter += popup_onmouseenteranchor;
		return link;
		}

	private string popup_getanchor(object sender)
		{
		if (!(sender is Hyperlink))
			return null;
		Hyperlink link = (Hyperlink)sender;
		if (!(link.Tag is string))
			return null;
		// Removes ASCII and full-width anchor marks and one leading comma; for example ">>12"
		// becomes "12" and ",34" becomes "34".
		string addr = ((string)link.Tag).Replace(">", "");
		addr = addr.Replace("＞", "");
		addr = addr.Replace("》", "");
		addr = addr.Replace("≫", "");
		if (addr.StartsWith(","))
			addr = addr.Substring(1);
		return addr;
		}
	private void closechildpopup()
		{
		if (m_childuc == null)
			return;
		m_childpopup.IsOpen = false;
		m_childuc.close();
		m_childuc = null;
		m_childpopup = null;
		}

	private void onmouseleavepopup(object sender, System.Windows.Input.MouseEventArgs e)
		{
		// Moving the pointer into the open child raises MouseLeave here, so a popup with a child
		// stays open.
		if (m_childuc != null)
			return;
		// A nested popup closes through its parent, so the parent's child fields are cleared as
		// well.
		if (m_parentpopup != null)
			m_parentpopup.closechildpopup();
		else
			close();
		}

	private void popup_onmouseenteranchor(object sender, MouseEventArgs e)
		{
		if (!App.Setting.m_popuphierarchy)
			return;
		string addr = popup_getanchor(sender);
		if (addr == null)
			return;
		List<int> range = new List<int>();
		// If the owner gives no range for the address, nothing changes and any open child stays
		// open.
		if (m_parent.getpopuprange(addr, range, true) == false)
			return;

		// A child still open from another anchor is closed before it is replaced.
		closechildpopup();
		m_childpopup = new Popup();
		m_childpopup.PlacementTarget = TB_POPUP;
		m_childpopup.Placement = PlacementMode.MousePoint;
		// The -12 offsets place the child so the pointer already lies inside it.
		m_childpopup.HorizontalOffset = -12;
		m_childpopup.VerticalOffset = -12;

		m_childpopup.Child = new UC_POPUP(m_parent, this, m_childpopup);
		m_childuc = (UC_POPUP)m_childpopup.Child;
		// The child's text is filled in before it opens.
		m_parent.popup_maketext(range, m_childuc, true);
		m_childpopup.IsOpen = true;
		e.Handled = true;
		}

	private void popup_onclick(object sender, RoutedEventArgs e)		// オーナーに委譲してブラウザ起動
		{
		string addr = popup_getanchor(sender);
		if (addr == null)
			return;
		if (!ASSIST.isvalidurl(addr))
			return;
		App.m_respane.onbrowse(addr, false);
		}
	}
}
