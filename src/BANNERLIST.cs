/*
 * Holds the banner records for one board in a form XmlSerializer can read and write. adddata
 * stores a new BANNERINFO built from the incoming fields, and clear empties both fields.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace talrinix
{
	// ◆板看板の保持クラス
	public class BANNERLIST : VMBASE
	{
		// 保持している板情報
		[XmlElement( "boardid" )] public string m_boardid;

		// 保持している板看板情報
		[XmlElement( "banner" )] public List<BANNERINFO> m_banners;

		// 初期化
		public BANNERLIST()
		{
			m_banners = new List<BANNERINFO>();
		}

		// 初期化
		public BANNERLIST( string boardid )
		{
			m_boardid = boardid;
			m_banners = new List<BANNERINFO>();
		}
		
		// 看板追加
		public void adddata(BANNERINFO info)
		{
			// A new instance goes into the list, not the caller's object.
			m_banners.Add(new BANNERINFO(info.m_filename, info.m_filesize, info.m_filehash, info.m_filexdyd));
		}

		// クリア処理
		public void clear()
		{
			m_boardid = null;
			m_banners.Clear();
		}
	}
}
