/*
 * Declares the numbering shared by the pages and panels: panel and display numbers, and the
 * indexes into the D-2 and M2 setting tables. SetNo and ECommConnect take their values from
 * EPanelNo and EDispConnect, so a value cast to int compares equal across the paired enums.
 * SettingPage uses EPanelNo, EDispNo, EPwc and ECommConnect to build its menu and to check M2 unit
 * numbers.
 */
namespace OMRON
{
    /// <summary>
    /// Values 0 to 8 are the D-2 menu entries and 9 to 11 the M2 entries, in the order SettingPage
    /// lists them.
    /// </summary>
    public enum EPanelNo
    {
        SettingLiquidCrystal = 0,
        SettingBuzzer = 1,
        SettingDisplay = 2,
        SettingEvent = 3,
        SettingGraphScale = 4,
        SettingPowerSaving = 5,
        SettingUnitConversion = 6,
        SettingTimeZone = 7,
        SettingControlDisplay = 8,
        SettingPowerCon = 9,
        SettingDisplayUnit = 10,
        SettingCh = 11,
    };
    /// <summary>
    /// Values are passed as display numbers in DisplayChange notifications and compared with DispNo,
    /// so renumbering changes which page answers IsDisplay.
    /// </summary>
    public enum EDispNo
    {
        UserMenu = 0,
        MainteMenu = 1,
        DataSave = 2,
        DataSaveFileSelect = 3,
        DataSaveConfirm = 4,
        DataSaveProgress = 5,
        ChangeImageBack = 6,
        ChangeImagePreview = 7,
        ChangeImageProgress = 8,
        SettingMenu = 9,
        SettingConfirm = 10,
        SettingProgress = 11,
        Help = 12,
        BackupSelect = 13,
        BackupConfirm = 14,
        BackupProgress = 15,
        RestoreSelect = 16,
        RestoreConfirm = 17,
        RestoreProgress = 18,
        UpdateSelect = 19,
        UpdateConfirm = 20,
        UpdateProgress = 21,
        InitializeSelect = 22,
        InitializeConfirm = 23,
        ConnectSelect = 24,
        // バージョン情報（画面はなく、メニューがバージョン情報フォームを開く）
        VersionInfo = 25
    };
    public enum ENotifyCommand
    {
        ConnectStart = 0,
        ConnectUnit = 1,
        DisconnectUnit = 2,
    };
    /// <summary>
    /// Rows A to D take indexes 0 to 3. MAX is 4, the row count, and equals ETimeZone.Num.
    /// </summary>
    public enum enumTimeZoneRows
    {
        MAX = 4,
        TimeZoneD = 3,
        TimeZoneC = 2,
        TimeZoneB = 1,
        TimeZoneA = 0,
    }
    /// <summary>
    /// GridPanel の画面番号（EPanelNo の値）
    /// </summary>
    public enum SetNo
    {
        /// <summary>
        /// Each value is equal to its EPanelNo, so a SetNo cast to int matches the panel number
        /// stored in a MenuInfo.
        /// </summary>
        D2_SetLcd = EPanelNo.SettingLiquidCrystal,
        D2_SetBuzzer = EPanelNo.SettingBuzzer,
        D2_SetDisp = EPanelNo.SettingDisplay,
        D2_SetEvent = EPanelNo.SettingEvent,
        D2_SetGraph = EPanelNo.SettingGraphScale,
        D2_SetPSave = EPanelNo.SettingPowerSaving,
        D2_SetUnit = EPanelNo.SettingUnitConversion,
        D2_SetCtrlRelay = EPanelNo.SettingTimeZone,
        D2_SetCtrlDisp = EPanelNo.SettingControlDisplay,
        M2_SetPwr = EPanelNo.SettingPowerCon,
        M2_SetDisp = EPanelNo.SettingDisplayUnit,
        M2_SetChnnel = EPanelNo.SettingCh,
    }
    /// <summary>
    /// SettingD2 の表示系統（Displays）の添字
    /// </summary>
    public enum EDisplay
    {
        ControlLed1 = 0,
        ControlLed2 = 1,
        /// <summary>
        /// Num is 2, the count of the two ControlLed entries; the indexes after it continue at 3.
        /// </summary>
        Num = 2,
        OpenMode = 3,
        Event1 = 4,
        Event2 = 5,
    }
    /// <summary>
    /// SettingD2 のグラフ設定（Graphs）の番号（1 から）
    /// </summary>
    public enum EGraph
    {
        BaseTime = 1,
        DemandHand = 2,
        GraphMode = 3,
    }
    /// <summary>
    /// SettingD2 の省エネ設定（PowerSaves）の添字
    /// </summary>
    public enum EPowerSave
    {
        Mode = 0,
        BasePower = 1,
    }
    /// <summary>
    /// SettingD2 の単位設定（Units）の添字
    /// </summary>
    public enum EUnit
    {
        PS = 0,
        UUM = 1,
    }
    /// <summary>
    /// 契約時間帯の数と時間（スロット）の数
    /// </summary>
    public enum ETimeZone
    {
        Num = 4,
        SlotNum = 24,
    }
    /// <summary>
    /// M2 の電力接続の数
    /// </summary>
    public enum EPwc
    {
        /// <summary>
        /// Bounds the power-connection loop in IsValidSettingM2 to indexes 0 to 4.
        /// </summary>
        Num = 5,
    }
    /// <summary>
    /// M2 の表示器接続（DispConnectItems の順）
    /// </summary>
    public enum EDispConnect
    {
        None = 0,
        D2 = 1,
        AlarmPanel = 2,
    }
    /// <summary>
    /// M2 の表示器接続の種類（ユニット番号の重複チェック用）
    /// </summary>
    public enum ECommConnect
    {
        /// <summary>
        /// Connect values 1 (D2) and 2 (AlarmPanel) are told apart by these names; 0 (None) matches
        /// neither.
        /// </summary>
        emCommConnect_COMMON_MAH = EDispConnect.D2,
        emCommConnect_COMMON_CONT_MAH = EDispConnect.AlarmPanel,
    }
    /// <summary>
    /// バックアップ・リストア・更新の項目（Kpcm2Data の添字：0 設定値、1 データ、2 GUI）
    /// </summary>
    public enum EBackup
    {
        SelValue = 0,
        Data = 1,
    }
    public enum EResotre
    {
        SelValue = 0,
        Data = 1,
    }
    /// <summary>
    /// Unlike EBackup and EResotre, which stop at 1, this enum adds index 2 for the GUI item.
    /// </summary>
    public enum EUpdate
    {
        SelValue = 0,
        Data = 1,
        ImagePath = 2,
    }
}
