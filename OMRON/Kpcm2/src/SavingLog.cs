/*
 * A value type that decodes one 24-byte saving-log record at a given offset. SetValues clears the
 * record, checks the length and builds the date and time only when every part is in range. It then
 * reads three 4-byte amounts through PowerLog.GetValue, so values above Int32.MaxValue become the
 * no-data marker, followed by two 2-byte voltages and a kind byte. ToCsvString writes one line
 * with the time in seconds, the energy in kWh and the voltages in volts.
 */
using System;
using System.Text;

namespace OMRON
{
    /// <summary>
    /// 省エネ（電圧上昇抑制）ログのレコード構造体
    /// </summary>
    /// <remarks>
    /// 24 バイト: [0]西暦下 2 桁 [1]月 [2]日 [3]時, [4]発生回数（累計）, [8]抑制時間(秒) [12]抑制電力量(0.1kWh),
    /// [16]電圧(0.1V, 2 バイト) [18]最大電圧(0.1V, 2 バイト) [20]分 [21]秒 [22]種別。
    /// 発生回数 0xFFFFFFFF はデータなし（Int32.MaxValue）。
    /// </remarks>
    public struct SavingLog
    {
        private DateTime m_Date;
        private int m_Occurrences;
        private int m_Time;
        private int m_Energy;
        private int m_Voltage;
        private int m_MaxVoltage;
        private int m_Kind;

        /// <summary>
        /// データの指定した位置からレコードを取得
        /// </summary>
        public SavingLog(byte[] data, int idx)
            : this()
        {
            SetValues(data, idx);
        }

        /// <summary>
        /// 内部構造のクリア
        /// </summary>
        public void Clear()
        {
            m_Date = DateTime.MinValue;
            m_Occurrences = 0;
            m_Time = 0;
            m_Energy = 0;
            m_Voltage = 0;
            m_MaxVoltage = 0;
            m_Kind = 0;
        }

        /// <summary>
        /// データの構造化。長さが足りないときや日付が不正なときは日付が MinValue のまま。
        /// </summary>
        public void SetValues(byte[] data, int idx)
        {
            Clear();
            // Input that is too short leaves every field cleared and Date at MinValue.
            if (data.Length < idx + 24)
            {
                return;
            }
            // Unlike PowerLog, the year byte is not limited to below 100 here, so the year can run
            // from 2000 to 2255.
            int year = 2000 + data[idx];
            int month = data[idx + 1];
            int day = data[idx + 2];
            // The month is checked before DaysInMonth so that call cannot throw. The hour must be
            // below 24 and the minute and second below 60. If any part fails, Date stays at
            // MinValue while the values are still read.
            if (month >= 1 && month <= 12 && day >= 1 && day <= DateTime.DaysInMonth(year, month)
                && data[idx + 3] < 24 && data[idx + 20] < 60 && data[idx + 21] < 60)
            {
                m_Date = new DateTime(year, month, day, data[idx + 3], data[idx + 20], data[idx + 21]);
            }
            m_Occurrences = PowerLog.GetValue(data, idx + 4);
            m_Time = PowerLog.GetValue(data, idx + 8);
            m_Energy = PowerLog.GetValue(data, idx + 12);
            // The voltages are unsigned 2-byte values in tenths of a volt, 0..65535, and 0xFFFF
            // gets no special handling.
            m_Voltage = BitConverter.ToUInt16(data, idx + 16);
            m_MaxVoltage = BitConverter.ToUInt16(data, idx + 18);
            m_Kind = data[idx + 22];
        }

        public DateTime Date
        {
            get { return m_Date; }
            set { m_Date = value; }
        }

        /// <summary>
        /// 発生回数（累計）
        /// </summary>
        public int Occurrences
        {
            get { return m_Occurrences; }
            set { m_Occurrences = value; }
        }

        /// <summary>
        /// CSV形式の文字列を返す（日付, 時刻, 種別, 抑制時間(秒), 抑制電力量(kWh), 電圧(V), 最大電圧(V)）
        /// </summary>
        public string ToCsvString()
        {
            StringBuilder sb = new StringBuilder();
            // The date and the time come from the same value, written as two columns, followed by
            // the kind byte.
            sb.AppendFormat("{0:yyyy/MM/dd},{0:HH:mm:ss},{1}", m_Date, m_Kind);
            // The suppression time is written as whole seconds, or as "--" for the marker.
            sb.Append(',').Append(m_Time == int.MaxValue ? "--" : m_Time.ToString());
            // Passing 0 as the previous value prints the absolute amount, for example 25 as "2.5"
            // and the marker as "--".
            sb.Append(',').Append(PowerLog.Amount(m_Energy, 0));
            // Example: a stored voltage of 1012 prints as "101.2".
            sb.AppendFormat(",{0:0.0},{1:0.0}", (double)m_Voltage / 10, (double)m_MaxVoltage / 10);
            return sb.ToString();
        }

        /// <summary>
        /// CSV形式の文字列を返す。前レコードと同じ日時のレコードは null。
        /// </summary>
        public string ToCsvString(SavingLog old)
        {
            // A previous record whose date is MinValue never suppresses this record's line.
            if (old.Date != DateTime.MinValue && old.Date == m_Date)
            {
                return null;
            }
            return ToCsvString();
        }
    }
}
