/*
 * Keeps the NG URL list, serialized as "ngurllist" elements, and adds or removes entries by their
 * URL.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace talrinix
{
	// NGURL定義データ管理

	public class NGURLDEFINE : VMBASE
	{
		[XmlElement("ngurllist")]
		public LISTEX<NGURLDATA>  m_list = new LISTEX<NGURLDATA>();

		// リストに1データ追加

		public void addlist(string url)
		{
			// Exact, case-sensitive URL match: adding a URL already in the list does nothing, and
			// new entries start enabled.
			if(m_list.FirstOrDefault(t => t.m_url == url) != null){ return; }
			m_list.Add(new NGURLDATA(url, true));
		}

		// リストから1データ削除

		public void dellist(NGURLDATA tgt)
		{
			if(tgt != null)
			{
				m_list.Remove(tgt);
			}
		}

		public void dellist(string url)
		{
			// Removes only the first entry with that URL; when none matches, null is passed on and
			// the other overload ignores it.
			dellist(m_list.FirstOrDefault(t => t.m_url == url));
		}
	}
}
