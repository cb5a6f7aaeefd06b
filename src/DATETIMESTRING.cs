/*
 * Holds a date-time string and a message string as properties that raise change notifications.
 * Both constructors HTML-decode the message. One constructor rebuilds the date-time from a
 * supplied "date time" field. The other stamps the current local time.
 */
using System;
using System.Web;

namespace talrinix
{
    /// <summary>
    /// 日時＋文字列を扱うクラス
    /// </summary>
    public class DATETIMESTRING : VMBASE
    {
        /// <summary>
        /// 日時
        /// </summary>
        private string _datetime__;
        /// <summary>
        /// 日時
        /// </summary>
        public string m_datetime
        {
            get { return _datetime__; }
            set
            {
                _datetime__ = value;
                OnPropertyChanged(() => m_datetime);
            }
        }

        /// <summary>
        /// 文字列
        /// </summary>
        private string _string__;
        /// <summary>
        /// 文字列
        /// </summary>
        public string m_string
        {
            get { return _string__; }
            set
            {
                _string__ = value;
                OnPropertyChanged(() => m_string);
            }
        }

        public DATETIMESTRING(string datetime, string mes)
        {
            m_string = HttpUtility.HtmlDecode(mes);

            // datetimeによってm_datetime部を生成
            var cellspl = datetime.Split(' ');
            // Only input with at least one space sets m_datetime. Otherwise it stays null.
            if (cellspl != null && cellspl.Length >= 2)
            {
                // 日付　20/04/10 形式　西暦の場合("20"付け足し)
                if (cellspl[0].Length > 2 && cellspl[0][2] == '/')
                {
                    // A two-digit year gets a "20" prefix. For example, "20/04/10" has '/' at
                    // index 2 and becomes "2020/04/10". "2020/04/10" has '/' at index 4 and is
                    // left as is.
                    cellspl[0] = "20" + cellspl[0];
                }
                // 曜日削り（カレンダー付き２ちゃんねる対応）
                var kakko = cellspl[0].IndexOf("(");
                if (kakko >= 0)
                {
                    // Everything from the first '(' onward is cut, so "2020/04/10(Fri)" becomes
                    // "2020/04/10".
                    cellspl[0] = cellspl[0].Remove(kakko);
                }
                // Only the first two space-separated fields are kept. Any later fields are
                // dropped.
                m_datetime = cellspl[0] + " " + cellspl[1];
            }
        }
        public DATETIMESTRING(string mes)
        {
            m_string = HttpUtility.HtmlDecode(mes);

            // 現在の時刻からm_datetime部を生成
            m_datetime = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
        }
    }
}
