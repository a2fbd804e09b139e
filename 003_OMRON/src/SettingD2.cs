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
        byte[]   m_GetData = null;

        public SettingD2() {
            // D2機能設定
            m_Lcds      = new int[] { 1, 1, 0 };
            m_Displays  = new int[] { 1, 0, 0, 0, 1, 1 };
            m_Buzzer    = 1;
            m_PowerSaves = new int[]{ 0, 400 };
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
        public int get_Lcds( int idx ) {
            // Only the upper bound is asserted, and only in debug builds. A negative index, or a
            // bad index in a release build, throws the array's IndexOutOfRangeException.
            Debug.Assert( m_Lcds.Length > idx );
            return m_Lcds[idx];
        }
        public void set_Lcds( int idx, int value ) {
            Debug.Assert( m_Lcds.Length > idx );
            m_Lcds[idx] = value;
        }

        // 表示系統
        public int get_Displays( int idx ) {
            Debug.Assert( m_Displays.Length > idx );
            return m_Displays[idx];
        }
        public void set_Displays( int idx, int value ) {
            Debug.Assert( m_Displays.Length > idx );
            m_Displays[idx] = value;
        }
        
        public int Buzzer {
            get {
                return m_Buzzer;
            }
            set {
                m_Buzzer = value;
            }
        }

        public int get_PowerSaves( int idx ) {
            Debug.Assert( m_PowerSaves.Length > idx );
            return m_PowerSaves[idx];
        }
        public void set_PowerSaves( int idx, int value ) {
            Debug.Assert( m_PowerSaves.Length > idx );
            m_PowerSaves[idx] = value;
        }

        public int get_Units( int idx ) {
            Debug.Assert( m_Units.Length > idx );
            return m_Units[idx];
        }
        public void set_Units( int idx, int value ) {
            Debug.Assert( m_Units.Length > idx );
            m_Units[idx] = value;
        }


        // グラフ最大・最小値・警報動作設定
        public int get_Graphs( int idx ) {
            Debug.Assert( m_Graphs.Length > idx );
            return m_Graphs[idx];
        }
        public void set_Graphs( int idx, int value ) {
            Debug.Assert( m_Graphs.Length > idx );
            m_Graphs[idx] = value;
        }

        // 温度判定値
        [IndexerName( "TimeZones" )]
        public int this[int idx] {
            get {
                Debug.Assert( m_TimeZones.Length > idx );
                return m_TimeZones[idx];
            }
            set {
                Debug.Assert( m_TimeZones.Length > idx );
                m_TimeZones[idx] = value;
            }
        }

        // メソッド
        protected virtual void Dispose( [MarshalAs(UnmanagedType.U1)] bool disposing ) {
        }
        public void Dispose() {
            Dispose( true );
            GC.SuppressFinalize( this );
        }
    }
}
