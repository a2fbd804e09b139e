/*
 * Holds the D2 settings as defaulted int arrays plus one int buzzer value, and exposes single
 * elements through get/set pairs and whole arrays through properties. GetData and SetData convert
 * between these values and a byte buffer of Kpcm2ComD2.SettingSize bytes. Both methods walk the
 * same field order from Fields and use IsWide to decide which elements take two bytes, so the two
 * stay in step. SetData also keeps a copy of the buffer it read, and GetData starts from that copy
 * so bytes past the fields are returned unchanged.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Diagnostics;

// D2機能設定情報用クラス定義
namespace OMRON
{
    /// <summary>
    /// D2 function settings held in fixed-length int arrays. Their sizes are set in the constructor
    /// and are never resized.
    /// </summary>
    public class SettingD2 : IDisposable
    {
        // LCD・表示系統・ブザー等
        int[]    m_Lcds;
        int[]    m_Displays;
        int      m_Buzzer;
        int[]    m_PowerSaves;
        int[]    m_Units;
        int[]    m_Graphs;
        int[]    m_TimeZones;
        /// <summary>
        /// Null until the first successful SetData, then a full copy of the buffer that SetData
        /// read.
        /// </summary>
        byte[]   m_GetData = null;

        public SettingD2() {
            // D2機能設定
            m_Lcds      = new int[] { 1, 1, 0 };
            m_Displays  = new int[] { 1, 0, 0, 0, 1, 1 };
            m_Buzzer    = 1;
            // The second value, 400, does not fit in a byte, so IsWide marks that element as two
            // bytes.
            m_PowerSaves = new int[]{ 0, 400 };
            // Both unit values exceed 255, and each is stored as two bytes.
            m_Units     = new int[]{ 3145, 227 };
            m_Graphs    = new int[]{ 5, 3, 8 };

            // 24 entries, each 0 to 3 in the defaults. The indexer below is published to other
            // languages under the name TimeZones instead of Item.
            m_TimeZones = new int[]
            {
                3, 3, 3, 3, 3, 3, 3,
                0, 0, 0, 1, 1, 1, 1,
                1, 1, 1, 2, 2, 2, 2,
                2, 2, 3
            };
        }

        // プロパティ
        // LCD
        public int GetLcds( int idx ) {
            // Only the upper bound is asserted, and only in debug builds. A negative index, or a
            // bad index in a release build, throws the array's IndexOutOfRangeException.
            Debug.Assert( m_Lcds.Length > idx );
            return m_Lcds[idx];
        }
        public void SetLcds( int idx, int value ) {
            Debug.Assert( m_Lcds.Length > idx );
            m_Lcds[idx] = value;
        }

        // 表示系統
        public int GetDisplays( int idx ) {
            Debug.Assert( m_Displays.Length > idx );
            return m_Displays[idx];
        }
        public void SetDisplays( int idx, int value ) {
            Debug.Assert( m_Displays.Length > idx );
            m_Displays[idx] = value;
        }
        
        /// <summary>
        /// Kept as a plain int, so Fields wraps it in a one-element array to walk it with the other
        /// fields.
        /// </summary>
        public int Buzzer {
            get {
                return m_Buzzer;
            }
            set {
                m_Buzzer = value;
            }
        }

        public int GetPowerSaves( int idx ) {
            Debug.Assert( m_PowerSaves.Length > idx );
            return m_PowerSaves[idx];
        }
        public void SetPowerSaves( int idx, int value ) {
            Debug.Assert( m_PowerSaves.Length > idx );
            m_PowerSaves[idx] = value;
        }

        public int GetUnits( int idx ) {
            Debug.Assert( m_Units.Length > idx );
            return m_Units[idx];
        }
        public void SetUnits( int idx, int value ) {
            Debug.Assert( m_Units.Length > idx );
            m_Units[idx] = value;
        }


        // グラフ最大・最小値・警報動作設定
        public int GetGraphs( int idx ) {
            Debug.Assert( m_Graphs.Length > idx );
            return m_Graphs[idx];
        }
        public void SetGraphs( int idx, int value ) {
            Debug.Assert( m_Graphs.Length > idx );
            m_Graphs[idx] = value;
        }

        // 温度判定値
        public int this[int idx] {
            get {
                // The 24 hourly entries take indexes 0 to 23.
                Debug.Assert( m_TimeZones.Length > idx );
                return m_TimeZones[idx];
            }
            set {
                Debug.Assert( m_TimeZones.Length > idx );
                m_TimeZones[idx] = value;
            }
        }

        // 配列としての参照
        public int[] Lcds { get { return m_Lcds; } }
        /// <summary>
        /// These getters return the live arrays, so writes through them change the settings and the
        /// output of GetData.
        /// </summary>
        public int[] Displays { get { return m_Displays; } }
        public int[] PowerSaves { get { return m_PowerSaves; } }
        public int[] Units { get { return m_Units; } }
        public int[] Graphs { get { return m_Graphs; } }
        public int[] TimeZones { get { return m_TimeZones; } }

        //*************************************************
        // 設定データ（80 バイト）の作成
        //
        // 各項目を宣言順に 1 バイト、255 を超える値を取る項目は 2 バイト（リトルエンディアン）で並べる：
        // LCD(3) 表示系統(6) ブザー(1) 電力モード(1) 電力値(2) 単位(2×2) グラフ(3) 時間帯(24)。
        // 項目のない 44 バイト目以降は最後に読んだデータのまま返す。
        //*************************************************
        public byte[] GetData() {
            byte[] data = new byte[Kpcm2ComD2.SettingSize];
            // Before any SetData, the bytes after the fields stay zero.
            if ( m_GetData != null ) {
                Array.Copy( m_GetData, data, Math.Min( m_GetData.Length, data.Length ) );
            }
            int pos = 0;
            foreach ( int[] field in Fields() ) {
                for ( int i = 0; i < field.Length; i++ ) {
                    // The cast keeps only the low 8 bits. For 400 (0x190) this writes 0x90, then
                    // the wide branch writes 0x01.
                    data[pos++] = (byte)field[i];
                    if ( IsWide( field, i ) ) {
                        data[pos++] = (byte)( field[i] >> 8 );
                    }
                }
            }
            return data;
        }

        //*************************************************
        // 設定データ（80 バイト）の取込み
        //
        //戻値：bool(TRUE:正常 FALSE:長さ不足)
        //*************************************************
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetData( byte[] data ) {
            // On false nothing has been assigned yet, so the current settings stay as they were.
            if ( data == null || data.Length < Kpcm2ComD2.SettingSize ) {
                return false;
            }
            // The copy keeps any bytes past SettingSize, and GetData copies back at most
            // SettingSize of them.
            m_GetData = (byte[])data.Clone();
            int pos = 0;
            int[] buzzer = new int[1];
            foreach ( int[] field in Fields( buzzer ) ) {
                for ( int i = 0; i < field.Length; i++ ) {
                    bool wide = IsWide( field, i );
                    // The low byte comes first and the high byte is ORed in, so 0x49 then 0x0C
                    // reads as 3145.
                    field[i] = data[pos++];
                    if ( wide ) {
                        field[i] |= data[pos++] << 8;
                    }
                }
            }
            // Values were parsed into the temporary array, so they are copied back to the field
            // here.
            m_Buzzer = buzzer[0];
            return true;
        }

        // 並び順の項目（ブザーは 1 要素の配列として扱う）
        private int[][] Fields( int[] buzzer ) {
            // This order fixes the byte layout, so reordering it changes GetData and SetData
            // alike.
            return new int[][] { m_Lcds, m_Displays, buzzer, m_PowerSaves, m_Units, m_Graphs, m_TimeZones };
        }
        private int[][] Fields() {
            // A fresh array holds a copy of m_Buzzer. Writes into it do not reach the field, which
            // is why SetData passes its own array instead.
            return Fields( new int[] { m_Buzzer } );
        }

        // 2 バイトの項目：電力値（電力モードの次）と単位
        private bool IsWide( int[] field, int idx ) {
            // This compares array identity, not contents. It works because the field arrays are
            // never replaced.
            return ( field == m_PowerSaves && idx == 1 ) || field == m_Units;
        }

        // メソッド
        protected virtual void Dispose( [MarshalAs(UnmanagedType.U1)] bool disposing ) {
        }
        /// <summary>
        /// Dispose(true) releases nothing here.
        /// </summary>
        public void Dispose() {
            Dispose( true );
            GC.SuppressFinalize( this );
        }
    }
}
