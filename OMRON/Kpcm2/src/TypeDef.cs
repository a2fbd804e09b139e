/*
 * Builds the combo-box choice lists for the settings screens and defines the small data holders
 * those screens work with. All lists are static arrays filled once, when ItemLists is first used.
 * Most take localized text from the shared ResMng.Resource. The numeric lists are generated by
 * CreateNumItems from a start, an end, a step and a resource format string. D2Unit extends
 * DataUnit and adds three things: a data-save selection, an optional image stream and a SettingD2
 * instance. Its constructor and Dispose work together with the DataUnit cleanup path.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;

namespace OMRON
{
    #region リストアイテム定義クラス

    /// <summary>
    /// Static arrays that hold the entries of each settings combo box. C# runs the initializers in
    /// the order they appear, on first access to the class. Each resource lookup runs only once, so
    /// later culture changes do not refresh these lists. Anything that indexes them relies on the
    /// item counts given in their summaries, such as 4 for LCD1Items and 19 for WirelessItems.
    /// </summary>
    public class ItemLists
    {
        /// <summary>
        /// LCDモード 表示項目(表示切り替えモード) [Item数 = 4]
        /// 
        /// default値で使用
        /// </summary>
        public static string[] LCD1Items = 
        { 
            ResMng.Resource.GetString("CMN_D2_SetLcd_Item1_CmbItem1"), 
			ResMng.Resource.GetString("CMN_D2_SetLcd_Item1_CmbItem2"),
			ResMng.Resource.GetString("CMN_D2_SetLcd_Item1_CmbItem3"), 
			ResMng.Resource.GetString("CMN_D2_SetLcd_Item1_CmbItem4")
        };

        /// <summary>
        /// LCDモード 表示項目(連続) [Item数 = 2]
        /// 
        /// default値で使用
        /// </summary>
        public static string[] LCD2Items = 
        { 
            ResMng.Resource.GetString("CMN_D2_SetLcd_Item2_CmbItem1"), 
            ResMng.Resource.GetString("CMN_D2_SetLcd_Item2_CmbItem2")
        };

        /// <summary>
        /// LCDモード 表示項目(非表示) [Item数 = 4]
        /// 
        /// default値で使用
        /// </summary>
        public static string[] LCD3Items = 
        {
            ResMng.Resource.GetString("CMN_D2_SetLcd_Item3_CmbItem1"), 
			ResMng.Resource.GetString("CMN_D2_SetLcd_Item3_CmbItem2"), 
			ResMng.Resource.GetString("CMN_D2_SetLcd_Item3_CmbItem3"), 
            ResMng.Resource.GetString("CMN_D2_SetLcd_Item3_CmbItem4")
        };
        /// <summary>
        /// 基準線
        /// 
        /// D2仕様(2～50)で使用
        /// </summary>
        public static string[] Graph1Items = 
            CreateNumItems(2, 50, 2, ResMng.Resource.GetString("CMN_D2_SetGraph_Item1_CmbItemFmt"));

        /// <summary>
        /// 基準線
        /// 
        /// D2TH仕様(10～1000)で使用
        /// </summary>
        public static string[] Graph2Items = 
            CreateNumItems(10, 1000, 10, ResMng.Resource.GetString("CMN_D2_SetGraph_Item1_CmbItemFmt"));

        /// <summary>
        /// 基準線
        /// 
        /// D2EA,D2EAP仕様(100～9000)で使用
        /// </summary>
        public static string[] Graph3Items = 
            CreateNumItems(100, 9000, 100, ResMng.Resource.GetString("CMN_D2_SetGraph_Item1_CmbItemFmt"));

        /// <summary>
        /// 電力モード 次回継続項目 [Item数 = 3]
        /// 
        /// default値で使用
        /// </summary>
        public static string[] PwrSave1Items = 
        { 
            ResMng.Resource.GetString("CMN_D2_SetPSave_Item1_CmbItem1"), 
            ResMng.Resource.GetString("CMN_D2_SetPSave_Item1_CmbItem2"),
            ResMng.Resource.GetString("CMN_D2_SetPSave_Item1_CmbItem3")
        };

        /// <summary>
        /// ブザー設定 ブザー状態 [Item数 = 2]
        /// 
        /// default値で使用
        /// </summary>
        public static string[] Buzzer1Items = 
        { 
			ResMng.Resource.GetString("CMN_D2_SetBuzzer_Item1_CmbItem1"), 
			ResMng.Resource.GetString("CMN_D2_SetBuzzer_Item1_CmbItem2")
        };

        /// <summary>
        /// バックライトの状態 [Item数 = 3]
        /// 
        /// default値で使用
        /// </summary>
        public static string[] Disp1Items = 
        { 
			ResMng.Resource.GetString("CMN_D2_SetDisp_Item1_CmbItem1"), 
			ResMng.Resource.GetString("CMN_D2_SetDisp_Item1_CmbItem2"), 
			ResMng.Resource.GetString("CMN_D2_SetDisp_Item1_CmbItem3")
        };

        /// <summary>
        /// 操作ボタン [Item数 = 2]
        /// 
        /// default値で使用
        /// </summary>
        public static string[] Disp2Items = 
        { 
			ResMng.Resource.GetString("CMN_D2_SetDisp_Item2_CmbItem1"), 
			ResMng.Resource.GetString("CMN_D2_SetDisp_Item2_CmbItem2")
        };
        /// <summary>
        /// D2動作タイミング [Item数 = 2]
        /// 
        /// default値で使用
        /// </summary>
        public static string[] Event1Items = 
        { 
			ResMng.Resource.GetString("CMN_D2_SetEvent_Item1_CmbItem1"), 
			ResMng.Resource.GetString("CMN_D2_SetEvent_Item1_CmbItem2")
        };
        /// <summary>
        /// D2アラートボタンNo1～2 [Item数 = 6]
        /// 
        /// default値で使用
        /// </summary>
        public static string[] Event2Items = 
        { 
			ResMng.Resource.GetString("CMN_D2_SetEvent_Item2_CmbItem1"), 
			ResMng.Resource.GetString("CMN_D2_SetEvent_Item2_CmbItem2"),
			ResMng.Resource.GetString("CMN_D2_SetEvent_Item2_CmbItem3"),
			ResMng.Resource.GetString("CMN_D2_SetEvent_Item2_CmbItem4"),
			ResMng.Resource.GetString("CMN_D2_SetEvent_Item2_CmbItem5"),
			ResMng.Resource.GetString("CMN_D2_SetEvent_Item2_CmbItem6")
        };
        /// <summary>
        /// free show1 [Item数 = 2]
        /// 
        /// default値で使用
        /// </summary>
        public static string[] CtrlDisp1Items = 
        { 
			ResMng.Resource.GetString("CMN_D2_SetCtrlDisp_Item1_CmbItem1"), 
			ResMng.Resource.GetString("CMN_D2_SetCtrlDisp_Item1_CmbItem2")
        };
        /// <summary>
        /// free show2 [Item数 = 2]
        /// 
        /// default値で使用
        /// </summary>
        public static string[] CtrlDisp2Items = 
        { 
			ResMng.Resource.GetString("CMN_D2_SetCtrlDisp_Item2_CmbItem1"), 
			ResMng.Resource.GetString("CMN_D2_SetCtrlDisp_Item2_CmbItem2")
        };

        /// <summary>
        /// 時間選択時間帯  [Item数 = 4]
        /// 
        /// default値で使用
        /// </summary>
        public static string[] TimeZoneName = 
        { 
			ResMng.Resource.GetString("CMN_D2_SetTZone_Item1"), 
			ResMng.Resource.GetString("CMN_D2_SetTZone_Item2"), 
			ResMng.Resource.GetString("CMN_D2_SetTZone_Item3"),
			ResMng.Resource.GetString("CMN_D2_SetTZone_Item4")
        };

        /// <summary>
        /// 表示器接続の設定  [Item数 = 3]
        /// 
        /// default値で使用
        /// </summary>
        public static string[] DispConnectItems = 
        { 
			ResMng.Resource.GetString("MNT_M2_SetDisp_ConnectItem1"), 
			ResMng.Resource.GetString("MNT_M2_SetDisp_ConnectItem2"), 
			ResMng.Resource.GetString("MNT_M2_SetDisp_ConnectItem3")
        };
        /// <summary>
        /// 子機アドレス  [Item数 = 19]
        /// 
        /// default値で使用
        /// </summary>
        public static string[] WirelessItems = 
        { 
            "A", "B", "C", "D", "E", 
            "F", "G", "H", "I", "J", 
            "K", "L", "M", "N", "O", 
            "P", "Q", "R", "S"
        };

        /// <summary>
        /// 数値を作成する
        /// </summary>
        /// <param name="st">開始</param>
        /// <param name="ed">終了</param>
        /// <param name="step">ｽﾃｯﾌﾟ</param>
        /// <param name="format">書式</param>
        /// <returns>数値リスト</returns>
        public static string[] CreateNumItems(int st, int ed, int step, string format)
        {
            // maxlen tracks the longest formatted entry, but the method returns only the array.
            int maxlen = 0;

            // The item count is (ed - st) / step + 1, using integer division. For Graph1Items, (50
            // - 2) / 2 + 1 = 25 items. Graph2Items gets 100 items and Graph3Items gets 90. When
            // the range is not a whole number of steps, the last value falls short of ed: st=1,
            // ed=10, step=4 gives 3 items (1, 5, 9). A step of 0 throws DivideByZeroException. A
            // count below zero makes array creation throw OverflowException.
            string[] ret = new string[(ed - st) / step + 1];

            // i indexes the array while cnt carries the value. Both advance together, so the loop
            // stops after exactly ret.Length values: st, st+step, and so on.
            for (int i = 0, cnt = st; i < ret.Length; i++, cnt += step)
            {
                // Each value is inserted into the resource format string at placeholder {0}. If
                // the resource lookup returned null, string.Format throws ArgumentNullException.
                ret[i] = string.Format(format, cnt);
                if (ret[i].Length > maxlen)
                {
                    maxlen = ret[i].Length;
                }
            }
            return ret;
        }
    }
    #endregion

    #region クラス定義

    /// <summary>
    /// ノード情報クラス
    /// </summary>
    public class NodeData
    {
        /// <summary>
        /// 接続可能District
        /// </summary>
        private Int32 m_Connect;

        /// <summary>
        /// ユニット番号
        /// </summary>
        private Int32 m_UnitNo;

        /// <summary>
        /// コンストラクタ(1)
        /// </summary>
        public NodeData(Int32 connect, Int32 unitno)
        {
            // Stores both values as given, without range checks.
            m_Connect = connect;
            m_UnitNo = unitno;
        }

        /// <summary>
        /// コンストラクタ(2)
        /// </summary>
        public NodeData()
        {
            // The parameterless form leaves both Connect and UnitNo at 0. Callers that count on a
            // real unit number must set it afterwards.
            m_Connect = 0;
            m_UnitNo = 0;
        }

        /// <summary>
        /// Connect プロパティ
        /// </summary>
        public Int32 Connect
        {
            get { return m_Connect; }
            set { m_Connect = value; }
        }

        /// <summary>
        /// UnitNo プロパティ
        /// </summary>
        public Int32 UnitNo
        {
            get { return m_UnitNo; }
            set { m_UnitNo = value; }
        }
    }

    /// <summary>
    /// RGB定義
    /// </summary>
    public struct IntRGB
    {
        /// <summary>
        /// 構造体定義
        /// </summary>
        /// <param name="r">R</param>
        /// <param name="g">G</param>
        /// <param name="b">B</param>
        public IntRGB(int r, int g, int b)
        {
            // The struct only stores the three channels, with no range limits. default(IntRGB)
            // gives 0, 0, 0.
            R = r; G = g; B = b;
        }

        /// <summary>
        /// R
        /// </summary>
        public int R;

        /// <summary>
        /// G
        /// </summary>
        public int G;

        /// <summary>
        /// B
        /// </summary>
        public int B;
    }

    /// <summary>
    /// 管理基本クラスD2用
    /// 
    /// D2管理クラス
    /// </summary>
    public class D2Unit : DataUnit
    {
        /// <summary>
        /// データ保存形式
        /// </summary>
        private DataSaveType m_DataSave;

        /// <summary>
        /// LCD状態変化時の画像
        /// </summary>
        private MemoryStream m_ChangeImageStream;
        /// <summary>
        /// 設定情報
        /// </summary>
        private SettingD2 m_SettingD2;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public D2Unit()
            : base()
        {
            // Success stays false unless every assignment completes. If one throws, the finally
            // block disposes the partly built object before the exception continues to the caller.
            Boolean Success = false;
            try
            {
                // The default combines three DataSaveType values with bitwise OR. The DataSave
                // setter can replace the whole value.
                m_DataSave = DataSaveType.ErrorLog | DataSaveType.PowerLog | DataSaveType.PowerSaveLog;
                // The image stream starts out absent, so readers of ChangeImageStream must allow
                // for null.
                m_ChangeImageStream = null;
                // Every new unit begins with its own default SettingD2. The Setting setter swaps
                // the reference and does not copy.
                m_SettingD2 = new SettingD2();
                Success = true;
            }
            finally
            {
                // Runs only when construction fails. The DataUnit dispose path then runs before
                // the object is ever returned.
                if (Success == false)
                    this.Dispose();
            }
        }

        /// <summary>
        /// Success == falseのとき、FxCopが警告しないように、空メソッドを追加
        /// </summary>
        private void empty()
        {
        }

        /// <summary>
        /// DataSave プロパティ
        /// </summary>
        public DataSaveType DataSave
        {
            get { return m_DataSave; }
            set
            {
                m_DataSave = value;
            }
        }

        /// <summary>
        /// 変化時画像 プロパティ
        /// </summary>
        public MemoryStream ChangeImageStream
        {
            get { return m_ChangeImageStream; }
            // Stores the caller's stream reference itself, and Dispose here does not close it.
            set { m_ChangeImageStream = value; }
        }
        

        /// <summary>
        /// Setting プロパティ
        /// </summary>
        public SettingD2 Setting
        {
            get { return m_SettingD2; }
            // Replaces the settings object as a whole, and null is accepted.
            set { m_SettingD2 = value; }
        }
        
        /// <summary>
        /// デストラクタ
        /// </summary>
        /// <param name="a_fDisposing">Dispose()から呼ばれた場合 true</param>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool a_fDisposing)
        {
            // The flag tells whether the call came from Dispose() (true) or from the finalizer
            // (false). Only the true path is allowed to touch other managed objects.
            if (a_fDisposing) //Dispose()から呼ばれた場合
            {
                try
                {
                }
                finally
                {
                    // Being placed in finally, the base cleanup runs even if code added to the try
                    // block throws.
                    base.Dispose(true);
                }
            }
            else //fDisposing==false デストラクタから呼ばれた場合
            {
                // On the finalizer path the flag is passed on as false, so DataUnit can limit
                // itself to the cleanup that is allowed there.
                base.Dispose(false);
            }
        }
    }
    #endregion
}
