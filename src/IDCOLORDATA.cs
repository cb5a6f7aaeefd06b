/*
 * Holds a serializable count, color string and bold flag, and raises a change notification through
 * VMBASE's OnPropertyChanged whenever one of them is set. XmlSerializer reads and writes the three
 * values as the XML attributes count, color and bold. The copy constructor and copyto both assign
 * through the property setters, so the receiving object notifies as well.
 */
using System.Xml.Serialization;

namespace talrinix
{
    public class IDCOLORDATA : VMBASE
    {
        /// <summary>
        /// Excluded from XML, so its value is neither saved nor restored, and setting it raises no
        /// notification.
        /// </summary>
        [XmlIgnore]
        public bool m_ok;

        int _count__;
        [XmlAttribute("count")]
        public int m_count {
            get { return _count__; }
            set {
                _count__ = value;
                OnPropertyChanged(() => m_count);
            }
        }

        /// <summary>
        /// The value stays "#000000" when the parameterless constructor runs and the XML has no
        /// color attribute.
        /// </summary>
        string _color__ = "#000000";
        [XmlAttribute("color")]
        public string m_color {
            get { return _color__; }
            set {
                _color__ = value;
                OnPropertyChanged(() => m_color);
            }
        }

        bool _isbold__;
        [XmlAttribute("bold")]
        public bool m_isbold {
            get { return _isbold__; }
            set {
                _isbold__ = value;
                OnPropertyChanged(() => m_isbold);
            }
        }

        public IDCOLORDATA()
        {
        }

        public IDCOLORDATA(int count, string color, bool isbold)
        {
            m_count = count;
            m_color = color;
            m_isbold = isbold;
        }

        public IDCOLORDATA(IDCOLORDATA copyfrom)
        {
            copyfrom.copyto(this);
        }

        /// <summary>
        /// Copies only count, color and bold, leaving m_ok on the target as it was, and assigns
        /// through the target's setters so the target raises its own notifications.
        /// </summary>
        public void copyto(IDCOLORDATA tgt)
        {
            tgt.m_count = m_count;
            tgt.m_color = m_color;
            tgt.m_isbold = m_isbold;
        }

    }
}
