/*
 * Decodes one 16-byte record read from the device into a date, a start time, an end time, a unit
 * number and a voltage, and renders it as a CSV line. Both constructors go through SetValues,
 * which clears the fields, checks the length and the month and day bytes, then fills each field
 * from fixed offsets. The start and end times also carry a flag for the all-0xFF and all-0x80 byte
 * patterns. ToCsvString(pre) turns these flags into placeholder text, while the parameterless
 * ToCsvString prints the stored times as they are.
 */
namespace OMRON
{
    /// <summary>
    /// 省エネアドバイス対応済計測時間帯集計レコード構造体
    /// </summary>
    public struct SavingTimeLog
    {

        #region === 省エネアドバイス対応済測定時間帯集計 ===

        // 日付
        private System.DateTime m_Date;
        // 開始時間
        private System.DateTime m_STime;
        // 終了時間
        private System.DateTime m_ETime;
        // ユーザー番号
        private int m_UnitNo;
        // 電圧
        private int m_Voltage;
        // 開始時刻強制設定フラグ
        private int m_Sflg;
        // 終了時刻強制設定フラグ
        private int m_Eflg;

        #endregion

        /// <summary>
        /// データセットのコンストラクタ、データを指定した位置から取得
        /// </summary>
        /// <param name="data">
        /// [IN]
        /// 機器から読み込んだデータ
        /// </param>
        /// <param name="idx">
        /// [IN]
        /// データの開始位置、カウンタ0～151
        /// </param>
        public SavingTimeLog(byte[] data, int idx)
            : this()
        {
            // The chained this() sets every field to zero first, which a struct constructor needs
            // before it can call an instance method such as SetValues.
            SetValues(data, idx);
        }


        /// <summary>
        /// データセットのコンストラクタ、データの先頭から
        /// </summary>
        /// <param name="data">
        /// [IN]
        /// 機器から読み込んだデータ
        /// </param>
        public SavingTimeLog(byte[] data)
            : this()
        {
            // Same as the two-argument form, with the record starting at offset 0.
            SetValues(data, 0);
        }

        /// <summary>
        /// 内部構造のクリア
        /// </summary>
        public void Clear()
        {
            // Only the decoded values are reset here; the start and end flags are left as they are
            // and are assigned only in SetValues, once a record passes its checks.
            m_Date = System.DateTime.MinValue;
            m_STime = System.DateTime.MinValue;
            m_ETime = System.DateTime.MinValue;
            m_UnitNo = 0;
            m_Voltage = 0;
        }


        /// <summary>
        /// データの構造化
        /// </summary>
        /// <param name="data">
        /// [IN]
        /// 機器から読み込んだデータ
        /// </param>
        /// <param name="idx">
        /// [IN]
        /// データの開始位置、カウンタ0～151
        /// </param>
        public void SetValues(byte[] data, int idx)
        {
            // Because the fields are cleared first, a record that is too short or has a zero month
            // or day leaves MinValue times and zero numbers rather than values from an earlier
            // call.
            Clear();

            // The record spans 16 bytes from idx. Byte 0 is the year offset, 1 the month, 2 the
            // day, 4 to 6 the start time, 8 to 10 the end time, 12 and 13 the voltage low and high
            // bytes, and 14 the unit number; bytes 3, 7, 11 and 15 are not read.
            byte high;
            byte low;

            // データ長チェック
            if(data.Length >= idx + 16)
            {
                // データ値チェック
                if( data[idx + 1] != 0 &&
                    data[idx + 2] != 0 )
                {
                    // The year byte counts from 2000, so a byte value of 5 becomes year 2005; the
                    // time bytes are reused here for m_Date.
                    object[] args = new object[] {
                                                    (data[idx] + 2000),  // year
                                                    data[idx + 1],  // month
                                                    data[idx + 2],  // day
                                                    data[idx + 4],  // hour
                                                    data[idx + 5],  // minute
                                                    data[idx + 6]   // second
                                                    };
                    // A marker time such as 255:255:255 cannot parse, so the date is then read
                    // without its time; only a bad date falls back to MinValue.
                    if (!System.DateTime.TryParse(string.Format("{0}年{1}月{2}日{3}:{4}:{5}", args), out m_Date) &&
                        !System.DateTime.TryParse(string.Format("{0}年{1}月{2}日", args), out m_Date))
                    {
                        m_Date = System.DateTime.MinValue;
                    }
                    // This string is parsed only when the three start bytes match neither marker
                    // pattern.
                    string startTime = string.Format("{0}:{1}:{2}", data[idx + 4], data[idx + 5],
                        data[idx + 6]);
                    m_Sflg = 0;
                    if (data[idx + 4] == 0xFF && data[idx + 5] == 0xFF && data[idx + 6] == 0xFF)
                    {
                        // All three bytes 0xFF give flag 1; m_STime stays MinValue from Clear, and
                        // ToCsvString(pre) prints dashes.
                        m_Sflg = 1;
                    }
                    else if (data[idx + 4] == 0x80 && data[idx + 5] == 0x80 && data[idx + 6] == 0x80)
                    {
                        // All three bytes 0x80 give flag 2, which ToCsvString(pre) prints as five
                        // spaces.
                        m_Sflg = 2;
                    }
                    else if (!System.DateTime.TryParse(startTime, out m_STime))
                    {
                        // An hour above 23, or a minute or second above 59, fails to parse and
                        // leaves MinValue with flag 0.
                        m_STime = System.DateTime.MinValue;
                    }

                    // The end time follows the same rules at offsets 8 to 10 and sets m_Eflg.
                    string endTime = string.Format("{0}:{1}:{2}", data[idx + 8], data[idx + 9],
                    data[idx + 10]);
                    m_Eflg = 0;
                    if (data[idx + 8] == 0xFF && data[idx + 9] == 0xFF && data[idx + 10] == 0xFF)
                    {
                        m_Eflg = 1;
                    }
                    else if (data[idx + 8] == 0x80 && data[idx + 9] == 0x80 && data[idx + 10] == 0x80)
                    {
                        m_Eflg = 2;
                    }
                    else if (!System.DateTime.TryParse(endTime, out m_ETime))
                    {
                        m_ETime = System.DateTime.MinValue;
                    }
                    // The unit number is a single byte, so it ranges from 0 to 255.
                    m_UnitNo = data[idx + 14];
                    low = data[idx + 12];
                    m_Voltage = low;
                    high = data[idx + 13];
                    // The voltage is a little-endian 16-bit value kept raw, from 0 to 65535. For
                    // example, high 0x04 and low 0xB0 give 4*256+176 = 1200; the CSV methods
                    // divide this by 10 and print 120.
                    m_Voltage = high * 256 + low;
                }
            }
        }

        /// <summary>
        /// 日付
        /// </summary>
        public System.DateTime Date
        {
            get
            {
                return m_Date;
            }
            set
            {
                m_Date = value;
            }
        }


        /// <summary>
        /// 電圧
        /// </summary>
        public int Voltage
        {
            get
            {
                return m_Voltage;
            }
            set
            {
                m_Voltage = value;
            }
        }

        /// <summary>
        /// 開始時刻
        /// </summary>
        public System.DateTime STime
        {
            get
            {
                return m_STime;
            }
            set
            {
                m_STime = value;
            }
        }


        /// <summary>
        /// 終了時刻
        /// </summary>
        public System.DateTime ETime
        {
            get
            {
                return m_ETime;
            }
            set
            {
                m_ETime = value;
            }
        }

        /// <summary>
        /// ユーザーの番号
        /// </summary>
        public int UnitNo
        {
            get
            {
                return m_UnitNo;
            }
            set
            {
                m_UnitNo = value;
            }
        }

        /// <summary>
        /// 省エネアドバイス対応済計測時間帯の集計のCSV形式の文字列を返す
        /// </summary>
        /// <param name="pre">
        /// [IN]
        /// 前データ
        /// </param>
        public string ToCsvString(SavingTimeLog pre)
        {
            string res = null;
            string endTime;
            string startTime;

            // Flag 1 prints dashes, flag 2 prints five spaces, and any other value prints the
            // parsed time, which is 00:00:00 when parsing failed.
            switch (m_Sflg)
            {
                case 1:
                    startTime = "--:--:--";
                    break;
                case 2:
                    startTime = "     ";
                    break;
                default:
                    startTime = string.Format("{0:HH:mm:ss}", m_STime);
                    break;
            }
            switch (m_Eflg)
            {
                case 1:
                    endTime = "--:--:--";
                    break;
                case 2:
                    endTime = "     ";
                    break;
                default:
                    endTime = string.Format("{0:HH:mm:ss}", m_ETime);
                    break;
            }

            // The fields are joined in the order date, start, end, unit number and scaled voltage,
            // with no trailing comma.
            res += string.Format("{0:yyyy/MM/dd}", m_Date);
            res += string.Format(",{0}", startTime);
            res += string.Format(",{0}", endTime);
            res += string.Format(",{0}", m_UnitNo);
            // Dividing by 10 turns 1200 into 120 and 1205 into 120.5; with no format provider, the
            // decimal separator follows the current culture.
            res += string.Format(",{0}", (double)m_Voltage / 10);

            return res;
        }

        /// <summary>
        /// 省エネアドバイス対応済計測時間帯の集計のCSV形式の文字列を返す
        /// </summary>
        public string ToCsvString()
        {
            // 表示時刻の編集
            string stime = string.Format("{0:HH:mm}", m_STime);
            // Unlike the overload taking pre, this ignores the flags, so a marker time prints as
            // 00:00, and seconds are dropped.
            string etime = string.Format("{0:HH:mm}", m_ETime);

            return string.Format("{0:yyyy/MM/dd},{1},{2},{3},{4}",
                                 new object[] { m_Date, stime, etime, m_UnitNo, (double)m_Voltage / 10 });
        }

    }
}
