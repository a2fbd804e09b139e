/*
 * A value type that decodes one power record from a byte array at a given offset. SetValues clears
 * the record, checks the length for its kind and builds the date only if the bytes form a valid
 * one. It then reads the amounts through GetValue, which turns anything above Int32.MaxValue into
 * the no-data marker. The ToCsvString overloads write a record as one CSV line, either as absolute
 * values or as differences from a previous record. Short or invalid input leaves Date at MinValue,
 * and the callers use that to skip records.
 */
using System;
using System.Text;

namespace OMRON
{
    /// <summary>
    /// 発電・消費・売電・買電の記録（日・月・年）のレコード構造体
    /// </summary>
    /// <remarks>
    /// 日レコード 20 バイト: [0]西暦下 2 桁 [1]月 [2]日 [3]未使用, [4]発電量 [8]消費量 [12]売電量 [16]買電量（累計値）
    /// 月・年レコード 32 バイト: 日付 4 バイト, [4]発電量 [8]～[20]時間帯 A～D の消費量 [24]売電量 [28]買電量
    /// 値はすべて 0.1kWh 単位のリトルエンディアン 4 バイト。0xFFFFFFFF はデータなし（Int32.MaxValue）。
    /// </remarks>
    public struct PowerLog
    {
        /// <summary>
        /// レコードの種類
        /// </summary>
        public enum EPowerLogType
        {
            Day = 0,
            Month = 1,
            Year = 2,
        }

        /// <summary>
        /// This field is set only by the constructors, and SetValues reads the record layout from
        /// it.
        /// </summary>
        private EPowerLogType m_Type;
        private DateTime m_Date;
        private int m_Generation;
        /// <summary>
        /// After Clear the array always has four slots, so indexes 0..3 work for every kind, but
        /// Day records fill only slot 0. A default-constructed struct holds null here until Clear
        /// runs.
        /// </summary>
        private int[] m_Consumption;
        private int m_Sold;
        private int m_Bought;

        /// <summary>
        /// 空のレコード
        /// </summary>
        private PowerLog(EPowerLogType type)
            : this()
        {
            m_Type = type;
            Clear();
        }

        /// <summary>
        /// データの指定した位置からレコードを取得
        /// </summary>
        public PowerLog(EPowerLogType type, byte[] data, int idx)
            : this(type)
        {
            SetValues(data, idx);
        }

        /// <summary>
        /// 内部構造のクリア
        /// </summary>
        public void Clear()
        {
            m_Date = DateTime.MinValue;
            m_Generation = 0;
            m_Consumption = new int[4];
            m_Sold = 0;
            m_Bought = 0;
        }

        /// <summary>
        /// データの構造化。長さが足りないときや日付が不正なときは日付が MinValue のまま。
        /// </summary>
        public void SetValues(byte[] data, int idx)
        {
            Clear();
            // Day records are 20 bytes long, and Month and Year records are 32.
            int len = (m_Type == EPowerLogType.Day) ? 20 : 32;
            if (data.Length < idx + len)
            {
                return;
            }
            // The year byte is an offset from 2000; values of 100 and above are rejected below.
            int year = 2000 + data[idx];
            // Year records take neither their month nor their day from the data, and Month records
            // do not take their day, so these parts are fixed at 1.
            int month = (m_Type == EPowerLogType.Year) ? 1 : data[idx + 1];
            int day = (m_Type == EPowerLogType.Day) ? data[idx + 2] : 1;
            // The month is range-checked before DaysInMonth runs, so a bad month never reaches
            // that call. Month 13, day 0 or day 31 in a 30-day month all leave Date at MinValue.
            if (data[idx] < 100 && month >= 1 && month <= 12 && day >= 1 && day <= DateTime.DaysInMonth(year, month))
            {
                m_Date = new DateTime(year, month, day);
            }
            // The amounts are read even when the date was rejected.
            m_Generation = GetValue(data, idx + 4);
            if (m_Type == EPowerLogType.Day)
            {
                m_Consumption[0] = GetValue(data, idx + 8);
                m_Sold = GetValue(data, idx + 12);
                m_Bought = GetValue(data, idx + 16);
            }
            else
            {
                for (int i = 0; i < 4; i++)
                {
                    m_Consumption[i] = GetValue(data, idx + 8 + i * 4);
                }
                m_Sold = GetValue(data, idx + 24);
                m_Bought = GetValue(data, idx + 28);
            }
        }

        /// <summary>
        /// リトルエンディアン 4 バイトの値。最上位ビットが立つ値（0xFFFFFFFF 等）はデータなし。
        /// </summary>
        internal static int GetValue(byte[] data, int idx)
        {
            uint v = BitConverter.ToUInt32(data, idx);
            // Example: bytes FF FF FF FF give 4294967295, which becomes int.MaxValue; bytes 0A 00
            // 00 00 give 10, which is 1.0 kWh.
            return (v > int.MaxValue) ? int.MaxValue : (int)v;
        }

        public EPowerLogType Type
        {
            get { return m_Type; }
        }

        public DateTime Date
        {
            get { return m_Date; }
            set { m_Date = value; }
        }

        /// <summary>
        /// 発電量
        /// </summary>
        public int Generation
        {
            get { return m_Generation; }
            set { m_Generation = value; }
        }

        /// <summary>
        /// 消費量（日は 0 のみ、月・年は時間帯 A～D）
        /// </summary>
        public int this[int idx]
        {
            // Any index outside 0..3 throws IndexOutOfRangeException.
            get { return m_Consumption[idx]; }
            set { m_Consumption[idx] = value; }
        }

        /// <summary>
        /// 売電量
        /// </summary>
        public int Sold
        {
            get { return m_Sold; }
            set { m_Sold = value; }
        }

        /// <summary>
        /// 買電量
        /// </summary>
        public int Bought
        {
            get { return m_Bought; }
            set { m_Bought = value; }
        }

        /// <summary>
        /// 取得した種類のCSV形式の文字列を返す
        /// </summary>
        public string ToCsvString()
        {
            return ToCsvString(m_Type);
        }

        /// <summary>
        /// CSV形式の文字列を返す（日付, 発電量, 消費量（日は 1 列、月・年は 4 列）, 売電量, 買電量）
        /// </summary>
        public string ToCsvString(EPowerLogType type)
        {
            // The comparison record is all zeros with a MinValue date, so the line holds absolute
            // values and is never suppressed.
            PowerLog zero = new PowerLog(type);
            return ToCsvString(type, zero);
        }

        /// <summary>
        /// 前レコードとの差をCSV形式の文字列で返す（日レコードは累計値のため）。
        /// 前レコードと同じ日付のレコードは null。
        /// </summary>
        public string ToCsvString(EPowerLogType type, PowerLog old)
        {
            // Only a previous record with a real date equal to this record's date suppresses the
            // line.
            if (old.Date != DateTime.MinValue && old.Date == m_Date)
            {
                return null;
            }
            // The format is chosen by the kind's numeric value: a full date for Day, year and
            // month for Month, and the year alone for Year.
            string[] formats = { "{0:yyyy/MM/dd}", "{0:yyyy/MM}", "{0:yyyy}" };
            StringBuilder sb = new StringBuilder(string.Format(formats[(int)type], m_Date));
            sb.Append(',').Append(Amount(m_Generation, old.m_Generation));
            // Day lines have one consumption column and Month and Year lines have four, so lines
            // of different kinds differ in column count.
            int n = (type == EPowerLogType.Day) ? 1 : 4;
            for (int i = 0; i < n; i++)
            {
                sb.Append(',').Append(Amount(m_Consumption[i], old.m_Consumption[i]));
            }
            sb.Append(',').Append(Amount(m_Sold, old.m_Sold));
            sb.Append(',').Append(Amount(m_Bought, old.m_Bought));
            return sb.ToString();
        }

        /// <summary>
        /// 0.1kWh 単位の値を kWh で表す。データなしは "--"。
        /// </summary>
        internal static string Amount(int value, int old)
        {
            // A current no-data value prints "--" whatever the previous value was.
            if (value == int.MaxValue)
            {
                return "--";
            }
            if (old == int.MaxValue)
            {
                // A previous no-data value counts as 0, so the current value prints in full.
                old = 0;
            }
            // Example: value 1234 and old 1200 give 34 / 10, which prints "3.4"; value 15 with old
            // 0 prints "1.5".
            return ((double)(value - old) / 10).ToString("0.0");
        }
    }
}
