namespace OMRON
{
    /// <summary>
    /// Panel numbers 0 to 8 are the items of the nine-item menu and 9 to 11 are the M2 items; each
    /// value is passed as the target panel for its menu entry.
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
    /// Values are passed as display numbers in ChangeDisp notifications and compared with DispNo,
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
        ConnectSelect = 24
    };
    public enum ENotifyCommand
    {
        ConnectStart = 0,
        ConnectUnit = 1,
        DisconnectUnit = 2,
    };
    /// <summary>
    /// MAX is one past the last zone index, so it equals the row count, 4.
    /// </summary>
    public enum enumTimeZoneRows
    {
        MAX = 4,
        TimeZoneD = 3,
        TimeZoneC = 2,
        TimeZoneB = 1,
        TimeZoneA = 0,
    }
}
