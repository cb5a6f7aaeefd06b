/*
 * Holds one NG URL entry, an enabled flag and a URL string, both stored as XML attributes and
 * raising a property-change notification when set.
 */
using System.Xml.Serialization;

namespace talrinix
{
	// NGURL情報

	public class NGURLDATA : VMBASE
	{
		[XmlAttribute("enable")]
		public bool m_enable { get => _enable__; set { _enable__ = value; OnPropertyChanged(() => m_enable); } }
		private bool _enable__;
		[XmlAttribute("url")]
		public string m_url { get => _url__; set { _url__ = value; OnPropertyChanged(() => m_url); } }
		private string _url__;

		/// <summary>
		/// XmlSerializer needs this parameterless constructor to create entries while reading.
		/// </summary>
		public NGURLDATA():base()
		{
		}

		public NGURLDATA(string url, bool enable):base()
		{
			m_url = url;
			m_enable = enable;
		}
	}
}
