/*
 * Drives one wizard page that serves seven screens: choosing the data save folder, plus a select
 * and a confirm screen for each of backup, restore and update. It does this by switching on DispNo
 * and reusing three rows, each made of a check box, a caption label, a file-name label and a
 * change button. Show picks the M2 or D2 DataUnit from Kpcm2.SelectUnit, fills default paths from
 * the unit's BackupDir, UpdateDir or SaveDataDir, and lets ChangeDisplay set texts, positions,
 * widths and visibility before loading the controls from the unit. The change buttons open file or
 * folder dialogs and write the chosen path both to the label and straight back into the unit. Next
 * on a select screen runs CheckSelectData, then SaveData, then moves to the matching confirm
 * screen inside this page. Moves to the progress screens, the menu and the data save screen are
 * requested from the host through OnNotify.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows.Forms;
using ExCtrls;
using System.IO;

namespace OMRON
{
    public partial class FileSelectPage : WizardControl
    {
        /// <summary>
        /// 画面Noの基準値（画面NoはEDispNoの値そのもの）
        /// </summary>
        private const Int32 BASE_NO = 0;

        /// <summary>
        /// データ保存画面のコメント下端位置
        /// </summary>
        private const Int32 HEIGHT2_OFS_Y = 140;

        /// <summary>
        /// ファイル名表示幅(選択画面)
        /// </summary>
        private const Int32 MSG_BOX_LONG = 350;

        /// <summary>
        /// ファイル名表示幅(確認画面)
        /// </summary>
        private const Int32 MSG_BOX_LONG_LONG = 426;

        /// <summary>
        /// パス長の上限
        /// </summary>
        private const Int32 MAX_PATH_LENGTH = 260;

        /// <summary>
        /// バックアップ・復元・更新対象のインデックス
        /// </summary>
        private const Int32 INDEX_DATA = 0;
        /// <summary>
        /// Rows map to array slots. Row 1 (chkItem1, lblNameItem1) reads and writes index
        /// INDEX_DATA, row 2 index INDEX_SETTING, and row 3 index INDEX_FIRM, which only the
        /// Updates array uses. Backups and Restores are only ever touched at indexes 0 and 1.
        /// </summary>
        private const Int32 INDEX_SETTING = 1;
        private const Int32 INDEX_FIRM = 2;

        /// <summary>
        /// データ保存対象のインデックス
        /// </summary>
        private const Int32 SAVE_OPERATION = 0;
        /// <summary>
        /// SAVE_OPERATION, SAVE_STATISTICS and SAVE_YEARS are filled together when the PowerLog
        /// flag is set. SAVE_SAVELOG and SAVE_ERRORLOG each follow their own flag in SaveData.
        /// </summary>
        private const Int32 SAVE_STATISTICS = 1;
        private const Int32 SAVE_YEARS = 2;
        private const Int32 SAVE_SAVELOG = 3;
        private const Int32 SAVE_ERRORLOG = 4;

        /// <summary>
        /// KP_BackUpRestore.exe 内の Kpcm2 クラスのアドレスを取得する
        /// </summary>
        private Kpcm2Data Kpcm2 { get { return Data as Kpcm2Data; } }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FileSelectPage()
        {
            // Builds the controls with their designer layout only; per-screen texts, visibility
            // and label widths are applied later by ChangeDisplay, which Show calls on every
            // entry.
            InitializeComponent();
        }

        /// <summary>
        /// 指定された画面Noをこのページで表示するかを返す
        /// </summary>
        public override Boolean IsDisplay(Int32 no)
        {
            // Screen numbers are the EDispNo values themselves (BASE_NO is 0); every switch in
            // this class subtracts the same base.
            switch (no - BASE_NO)
            {
                // These are the screen numbers this page claims. MainteMenu is not among them,
                // although several switches below carry an empty branch for it.
                case (int)EDispNo.DataSaveFileSelect:                             //  2010/04/19
                case (int)EDispNo.BackupSelect:                         //  2010/04/25
                case (int)EDispNo.BackupConfirm:
                case (int)EDispNo.RestoreSelect:
                case (int)EDispNo.RestoreConfirm:
                case (int)EDispNo.UpdateSelect:
                case (int)EDispNo.UpdateConfirm:
                    return true;
            }
            // Any screen number not listed above, MainteMenu included, is left to another page.
            return false;
        }

        /// <summary>
        /// 画面表示
        /// </summary>
        /// <param name="no"></param>
        public override void Show(Int32 no)
        {
            // base.Show runs first, then ChangeDisplay sets DispNo and decides visibility. The two
            // switches below fill the data afterwards, so the controls are loaded once the layout
            // for the screen is settled.
            base.Show(no);
            ChangeDisplay(no);

            // The current save type is reset on every entry to this page, whichever of its screens
            // is shown.
            Kpcm2.CurExecSaveType = DataSaveType.None;             // 2010/05/10

            DataUnit unit;
            String fnameBackupData;
            String fnameBackupSetting;
            // Any unit type other than M2 falls to the D2 branch, the same split the SelectUnit
            // property makes. The two default backup names are resource format strings that get
            // formatted with the current time further down.
            if (Kpcm2.SelectUnit == EUnitType.M2)
            {
                unit = Kpcm2.M2;
                //ファイル名取得
                fnameBackupData = ResMng.Resource.GetString("MNT_M2_Backup_DefaltFileName1");
                fnameBackupSetting = ResMng.Resource.GetString("MNT_M2_Backup_DefaltFileName2");
            }
            else
            {
                unit = Kpcm2.D2;
                fnameBackupData = ResMng.Resource.GetString("MNT_D2_Backup_DefaltFileName1");
                fnameBackupSetting = ResMng.Resource.GetString("MNT_D2_Backup_DefaltFileName2");
            }

            // One timestamp is taken so that the data and setting default names are formatted from
            // the same instant.
            DateTime dt = DateTime.Now;
            //バックアップ初期ファイル設定
            switch (no - BASE_NO)
            {
                case (int)EDispNo.DataSaveFileSelect:
                    // The trailing backslash is stripped because SaveData later appends "\" and a
                    // file name to the label text. For example, "D:\work\" becomes "D:\work",
                    // which yields "D:\work\name" rather than a doubled separator.
                    if (!string.IsNullOrEmpty(unit.SaveDataDir))
                    {
                        unit.SaveDataDir = unit.SaveDataDir.TrimEnd('\\');
                    }
                    break;
                case (int)EDispNo.MainteMenu:
                    break;
                // Each visit to the backup select screen rebuilds both default names from
                // BackupDir and the current time, replacing any name picked earlier. With
                // BackupDir "D:\work\", trimmed to "D:\work", the data target becomes "D:\work\"
                // followed by the formatted resource name. If BackupDir is null or empty, the
                // previous names are kept.
                case (int)EDispNo.BackupSelect:
                    if (!string.IsNullOrEmpty(unit.BackupDir))
                    {
                        unit.Backups[INDEX_DATA].FileName = unit.BackupDir.TrimEnd('\\') + "\\" + string.Format(fnameBackupData, dt);
                        unit.Backups[INDEX_SETTING].FileName = unit.BackupDir.TrimEnd('\\') + "\\" + string.Format(fnameBackupSetting, dt);
                    }
                    break;
                case (int)EDispNo.BackupConfirm:
                    break;
                case (int)EDispNo.RestoreSelect:
                    if (!string.IsNullOrEmpty(unit.BackupDir))
                    {
                        // Restore targets are reset to just the folder with a trailing backslash,
                        // for example "D:\work\". The label then shows that folder, but
                        // File.Exists is false for a folder path. A checked item therefore still
                        // fails CheckSelectData until a file is picked with its change button.
                        unit.Restores[INDEX_DATA].FileName = unit.BackupDir.TrimEnd('\\') + "\\" + "";
                        unit.Restores[INDEX_SETTING].FileName = unit.BackupDir.TrimEnd('\\') + "\\" + "";
                    }
                    break;
                case (int)EDispNo.RestoreConfirm:
                    break;
                case (int)EDispNo.UpdateSelect:
                    if (!string.IsNullOrEmpty(unit.UpdateDir))
                    {
                        // Same folder-only reset as restore, for all three update slots and based
                        // on UpdateDir. An empty UpdateDir keeps whatever names the slots already
                        // held.
                        unit.Updates[INDEX_DATA].FileName = unit.UpdateDir.TrimEnd('\\') + "\\" + "";
                        unit.Updates[INDEX_SETTING].FileName = unit.UpdateDir.TrimEnd('\\') + "\\" + "";
                        unit.Updates[INDEX_FIRM].FileName = unit.UpdateDir.TrimEnd('\\') + "\\" + "";
                    }
                    break;
                case (int)EDispNo.UpdateConfirm:
                    break;
            }

            //画面コントロールへの初期値設定
            switch (no - BASE_NO)
            {
                case (int)EDispNo.DataSaveFileSelect:
                    // Only row 2's name label is used on the data save screen. It carries the
                    // folder that CheckSelectData tests and that SaveData builds file names from.
                    lblNameItem2.Text = unit.SaveDataDir;
                    break;
                case (int)EDispNo.MainteMenu:
                    break;
                case (int)EDispNo.BackupSelect:
                    // The check boxes are restored from the unit's Select flags, and item 3 is
                    // forced off because backup has no third item. Setting Checked raises
                    // CheckedChanged when the value actually changes, which enables or disables
                    // the matching change button.
                    chkItem1.Checked = unit.Backups[INDEX_DATA].Select;
                    chkItem2.Checked = unit.Backups[INDEX_SETTING].Select;
                    chkItem3.Checked = false;

                    lblNameItem1.Text = unit.Backups[INDEX_DATA].FileName;
                    lblNameItem2.Text = unit.Backups[INDEX_SETTING].FileName;
                    lblNameItem3.Text = "";
                    break;
                case (int)EDispNo.BackupConfirm:
                    break;
                case (int)EDispNo.RestoreSelect:
                    // Same loading as backup, but from the Restores array. The names shown are the
                    // folder-only paths set above unless BackupDir was empty.
                    chkItem1.Checked = unit.Restores[INDEX_DATA].Select;
                    chkItem2.Checked = unit.Restores[INDEX_SETTING].Select;
                    chkItem3.Checked = false;

                    lblNameItem1.Text = unit.Restores[INDEX_DATA].FileName;
                    lblNameItem2.Text = unit.Restores[INDEX_SETTING].FileName;
                    lblNameItem3.Text = "";
                    break;
                case (int)EDispNo.RestoreConfirm:
                    break;
                case (int)EDispNo.UpdateSelect:
                    // All three update items are loaded even on the M2 unit, where ChangeDisplay's
                    // table hides rows 2 and 3. Their Checked state and names are still read back
                    // by SaveData later.
                    chkItem1.Checked = unit.Updates[INDEX_DATA].Select;
                    chkItem2.Checked = unit.Updates[INDEX_SETTING].Select;
                    chkItem3.Checked = unit.Updates[INDEX_FIRM].Select;

                    lblNameItem1.Text = unit.Updates[INDEX_DATA].FileName;
                    lblNameItem2.Text = unit.Updates[INDEX_SETTING].FileName;
                    lblNameItem3.Text = unit.Updates[INDEX_FIRM].FileName;
                    break;
                case (int)EDispNo.UpdateConfirm:
                    break;
            }
        }

        /// <summary>
        /// タイトルバーテキスト取得
        /// </summary>
        public override string TitleText
        {
            get
            {
                String title = "";

                // The select and confirm screen of each flow share one title. MainteMenu and any
                // other screen produce an empty string.
                switch (DispNo - BASE_NO)
                {
                    case (int)EDispNo.DataSaveFileSelect:
                        title = ResMng.Resource.GetString("USR_DataSaveFile_Title");
                        break;
                    case (int)EDispNo.MainteMenu:
                        break;
                    case (int)EDispNo.BackupSelect:
                    case (int)EDispNo.BackupConfirm:
                        title = ResMng.Resource.GetString("MNT_Backup_Title");
                        break;
                    case (int)EDispNo.RestoreSelect:
                    case (int)EDispNo.RestoreConfirm:
                        title = ResMng.Resource.GetString("MNT_Restore_Title");
                        break;
                    case (int)EDispNo.UpdateSelect:
                    case (int)EDispNo.UpdateConfirm:
                        title = ResMng.Resource.GetString("MNT_Update_Title");
                        break;
                }
                return title;
            }
        }

        /// <summary>
        /// 戻るボタンテキスト取得
        /// </summary>        
        public override string PrevBtnText
        {
            get
            {
                String prevbtntext = null;

                // Unlike the title, every select and confirm screen has its own Prev text
                // resource. A screen not listed here leaves the result null.
                switch (DispNo - BASE_NO)
                {
                    case (int)EDispNo.DataSaveFileSelect:
                        prevbtntext = ResMng.Resource.GetString("USR_DataSaveFile_BtnPrev");
                        break;
                    case (int)EDispNo.MainteMenu:
                        break;
                    case (int)EDispNo.BackupSelect:
                        prevbtntext = ResMng.Resource.GetString("MNT_Backup_BtnPrev");
                        break;
                    case (int)EDispNo.BackupConfirm:
                        prevbtntext = ResMng.Resource.GetString("MNT_BkConf_BtnPrev");
                        break;
                    case (int)EDispNo.RestoreSelect:
                        prevbtntext = ResMng.Resource.GetString("MNT_Restore_BtnPrev");
                        break;
                    case (int)EDispNo.RestoreConfirm:
                        prevbtntext = ResMng.Resource.GetString("MNT_RsConf_BtnPrev");
                        break;
                    case (int)EDispNo.UpdateSelect:
                        prevbtntext = ResMng.Resource.GetString("MNT_Update_BtnPrev");
                        break;
                    case (int)EDispNo.UpdateConfirm:
                        prevbtntext = ResMng.Resource.GetString("MNT_UpConf_BtnPrev");
                        break;
                }
                return prevbtntext;
            }
        }

        /// <summary>
        /// 次へボタンテキスト取得
        /// </summary>
        public override string NextBtnText
        {
            get
            {
                String nextbtntext = null;

                // Mirrors PrevBtnText: one resource per screen, and null when DispNo is not one of
                // the listed screens.
                switch (DispNo - BASE_NO)
                {
                    case (int)EDispNo.DataSaveFileSelect:
                        nextbtntext = ResMng.Resource.GetString("USR_DataSaveFile_BtnNext");
                        break;
                    case (int)EDispNo.MainteMenu:
                        break;
                    case (int)EDispNo.BackupSelect:
                        nextbtntext = ResMng.Resource.GetString("MNT_Backup_BtnNext");
                        break;
                    case (int)EDispNo.BackupConfirm:
                        nextbtntext = ResMng.Resource.GetString("MNT_BkConf_BtnNext");
                        break;
                    case (int)EDispNo.RestoreSelect:
                        nextbtntext = ResMng.Resource.GetString("MNT_Restore_BtnNext");
                        break;
                    case (int)EDispNo.RestoreConfirm:
                        nextbtntext = ResMng.Resource.GetString("MNT_RsConf_BtnNext");
                        break;
                    case (int)EDispNo.UpdateSelect:
                        nextbtntext = ResMng.Resource.GetString("MNT_Update_BtnNext");
                        break;
                    case (int)EDispNo.UpdateConfirm:
                        nextbtntext = ResMng.Resource.GetString("MNT_UpConf_BtnNext");
                        break;
                }
                return nextbtntext;
            }
        }

        /// <summary>
        /// 戻るボタンクリック
        /// </summary>
        public override void PrevBtnClick()
        {
            // Prev follows two paths. The data save screen and the three select screens ask the
            // host through OnNotify to move elsewhere. The confirm screens step back to their own
            // select screen inside this page with ChangeDisplay alone.
            switch (DispNo - BASE_NO)
            {
                case (int)EDispNo.DataSaveFileSelect:
                    OnNotify(this, ENotifyType.DisplayChange, EDispNo.DataSave);
                    break;
                case (int)EDispNo.MainteMenu:
                    break;
                case (int)EDispNo.BackupSelect:             //  2010/04/25
                case (int)EDispNo.RestoreSelect:
                case (int)EDispNo.UpdateSelect:
                    OnNotify(this, ENotifyType.DisplayChange, EDispNo.MainteMenu);
                    break;
                // Going back uses ChangeDisplay without Show. The check boxes and name labels
                // therefore keep what the user left on the select screen, instead of being
                // reloaded from the unit with fresh default names.
                case (int)EDispNo.BackupConfirm:
                    ChangeDisplay((int)EDispNo.BackupSelect + BASE_NO);
                    break;
                case (int)EDispNo.RestoreConfirm:
                    ChangeDisplay((int)EDispNo.RestoreSelect + BASE_NO);
                    break;
                case (int)EDispNo.UpdateConfirm:
                    ChangeDisplay((int)EDispNo.UpdateSelect + BASE_NO);
                    break;
            }
        }

        /// <summary>
        /// 次へボタンクリック
        /// </summary>
        public override void NextBtnClick()
        {
            // Every select screen uses the same order. CheckSelectData must pass, then SaveData
            // copies the controls into the unit, and only then does the screen change. On failure
            // the method returns, the error has already been shown, and the user stays on the same
            // screen.
            switch (DispNo - BASE_NO)
            {
                case (int)EDispNo.DataSaveFileSelect:
                    if (CheckSelectData())
                    {
                        SaveData();
                        OnNotify(this, ENotifyType.DisplayChange, EDispNo.DataSaveConfirm);
                    }
                    else
                    {
                        return;
                    }
                    break;
                case (int)EDispNo.MainteMenu:
                    break;
                case (int)EDispNo.BackupSelect:
                    if (CheckSelectData())
                    {
                        SaveData();
                        // The confirm screen is drawn inside this page by ChangeDisplay, which
                        // reads the Select flags SaveData has just written to decide which caption
                        // and name rows to show. SaveData therefore has to run first.
                        ChangeDisplay((int)EDispNo.BackupConfirm + BASE_NO);
                    }
                    else
                    {
                        return;
                    }
                    break;
                case (int)EDispNo.BackupConfirm:
                    // Confirm screens run no check and hand over to the progress screen, relying
                    // on the unit values stored when the select screen was left.
                    OnNotify(this, ENotifyType.DisplayChange, EDispNo.BackupProgress);
                    break;
                case (int)EDispNo.RestoreSelect:
                    if (CheckSelectData())
                    {
                        SaveData();
                        ChangeDisplay((int)EDispNo.RestoreConfirm + BASE_NO);
                    }
                    else
                    {
                        return;
                    }
                    break;
                case (int)EDispNo.RestoreConfirm:
                    OnNotify(this, ENotifyType.DisplayChange, EDispNo.RestoreProgress);
                    break;
                case (int)EDispNo.UpdateSelect:
                    if (CheckSelectData())
                    {
                        SaveData();
                        ChangeDisplay((int)EDispNo.UpdateConfirm + BASE_NO);
                    }
                    else
                    {
                        return;
                    }
                    break;
                case (int)EDispNo.UpdateConfirm:
                    OnNotify(this, ENotifyType.DisplayChange, EDispNo.UpdateProgress);
                    break;
            }
        }

        /// <summary>
        /// 現在選ばれているユニットを取得する
        /// </summary>
        private DataUnit SelectUnit
        {
            get
            {
                DataUnit unit;
                // Any value other than M2 maps to D2. Show, ChangeDisplay and the click handlers
                // make the same split when choosing resource keys.
                if (Kpcm2.SelectUnit == EUnitType.M2)
                {
                    unit = Kpcm2.M2;
                }
                else
                {
                    unit = Kpcm2.D2;
                }

                return unit;
            }
        }

        /// <summary>
        /// 次へボタン押下時のバックアップ対象未選択チェックを行う
        /// </summary>
        /// <returns>チェック結果(true＝OK)</returns>
        private Boolean CheckSelectData()
        {
            // Validation makes two passes over DispNo. The first pass sets a "something selected"
            // flag and a "bad name" flag from the controls; the second turns the first failing
            // flag into one error message. When both fail, the selection error is the one
            // reported.
            String errorMsg = null;
            Boolean nameErrFlag = false;
            Boolean checkCheckedFlag;

            //チェック対象選択チェック
            checkCheckedFlag = false;
            switch (DispNo - BASE_NO)
            {
                case (int)EDispNo.DataSaveFileSelect:
                    // The data save screen has no check boxes, so its selection test always
                    // passes. Only the folder in lblNameItem2 is tested, with Directory.Exists, so
                    // an empty or missing folder raises the name error.
                    checkCheckedFlag = true;
                    if (!Directory.Exists(lblNameItem2.Text))
                    {
                        nameErrFlag = true;
                    }
                    break;
                case (int)EDispNo.BackupSelect:
                    if (chkItem1.Checked || chkItem2.Checked)
                    {
                        checkCheckedFlag = true;
                    }
                    // Backup only requires a non-empty name for each checked item. Existence is
                    // not tested here, unlike the restore and update screens.
                    if (chkItem1.Checked && String.IsNullOrEmpty(lblNameItem1.Text))
                    {
                        nameErrFlag = true;
                    }

                    if (chkItem2.Checked && String.IsNullOrEmpty(lblNameItem2.Text))
                    {
                        nameErrFlag = true;
                    }

                    break;
                case (int)EDispNo.RestoreSelect:
                    if (chkItem1.Checked || chkItem2.Checked)
                    {
                        checkCheckedFlag = true;
                    }

                    if (chkItem1.Checked)
                    {
                        // Restore demands an existing file for each checked item. With the
                        // folder-only default such as "D:\work\", File.Exists returns false, so a
                        // checked item whose file was never picked fails here.
                        if (String.IsNullOrEmpty(lblNameItem1.Text) || !File.Exists(lblNameItem1.Text))
                        {
                            nameErrFlag = true;
                        }
                    }

                    if (chkItem2.Checked)
                    {
                        if (String.IsNullOrEmpty(lblNameItem2.Text) || !File.Exists(lblNameItem2.Text))
                        {
                            nameErrFlag = true;
                        }
                    }

                    break;
                case (int)EDispNo.UpdateSelect:
                    // Any one of the three update items counts as a selection, and each checked
                    // item must name an existing file. An unchecked item is ignored even when its
                    // label is empty.
                    if (chkItem1.Checked || chkItem2.Checked || chkItem3.Checked)
                    {
                        checkCheckedFlag = true;
                    }

                    if (chkItem1.Checked)
                    {
                        if (String.IsNullOrEmpty(lblNameItem1.Text) || !File.Exists(lblNameItem1.Text))
                        {
                            nameErrFlag = true;
                        }
                    }

                    if (chkItem2.Checked)
                    {
                        if (String.IsNullOrEmpty(lblNameItem2.Text) || !File.Exists(lblNameItem2.Text))
                        {
                            nameErrFlag = true;
                        }
                    }

                    if (chkItem3.Checked)
                    {
                        if (String.IsNullOrEmpty(lblNameItem3.Text) || !File.Exists(lblNameItem3.Text))
                        {
                            nameErrFlag = true;
                        }
                    }

                    break;
            }

            // The data save screen never reaches this block, because its flag was set to true
            // above. For the three select screens, errorMsg takes that screen's own resource.
            if (!checkCheckedFlag)
            {
                switch (DispNo - BASE_NO)
                {
                    case (int)EDispNo.BackupSelect:
                        errorMsg = ResMng.Resource.GetString("MNT_Backup_SelectError");
                        break;
                    case (int)EDispNo.RestoreSelect:
                        errorMsg = ResMng.Resource.GetString("MNT_Restore_SelectError");
                        break;
                    case (int)EDispNo.UpdateSelect:
                        errorMsg = ResMng.Resource.GetString("MNT_Update_SelectError");
                        break;
                }
                // The message is shown here, so callers only need the boolean result. NextBtnClick
                // returns without saving when it gets false.
                ResMng.ShowMsg(EMsgType.Error, errorMsg);
                return false;
            }

            //ファイル名未入力、ファイル存在チェックエラー
            if (nameErrFlag)
            {
                switch (DispNo - BASE_NO)
                {
                    case (int)EDispNo.DataSaveFileSelect:
                        errorMsg = ResMng.Resource.GetString("USR_DataSaveFile_FileError");
                        break;
                    case (int)EDispNo.BackupSelect:
                        errorMsg = ResMng.Resource.GetString("MNT_Backup_FileError");
                        break;
                    case (int)EDispNo.RestoreSelect:
                        errorMsg = ResMng.Resource.GetString("MNT_Restore_FileError");
                        break;
                    case (int)EDispNo.UpdateSelect:
                        errorMsg = ResMng.Resource.GetString("MNT_Update_FileError");
                        break;
                }
                ResMng.ShowMsg(EMsgType.Error, errorMsg);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Kpcm2.DataUnitに有効なファイル名を保存してしまう
        /// </summary>
        private void SaveData()
        {
            //現在選ばれているユニットを取得する
            DataUnit unit = SelectUnit;
            DateTime dt = DateTime.Now;

            switch (DispNo - BASE_NO)
            {
                case (int)EDispNo.DataSaveFileSelect:
                    // The flags are read from Kpcm2.D2.DataSave, while the names are stored in the
                    // unit chosen by SelectUnit. Each name is the label's folder, then "\", then a
                    // resource format string applied to dt. With folder "D:\work", the operation
                    // slot becomes "D:\work\" followed by the formatted day name.
                    if ((Kpcm2.D2.DataSave & DataSaveType.PowerLog) == DataSaveType.PowerLog)
                    {
                        unit.SaveData[SAVE_OPERATION].Select = true;
                        unit.SaveData[SAVE_OPERATION].FileName = lblNameItem2.Text + "\\"
                                            + String.Format(ResMng.Resource.GetString("USR_D2_DataSaveFile_FileName_Day"), dt);
                        unit.SaveData[SAVE_STATISTICS].Select = true;
                        unit.SaveData[SAVE_STATISTICS].FileName = lblNameItem2.Text + "\\"
                                            + String.Format(ResMng.Resource.GetString("USR_D2_DataSaveFile_FileName_Month"), dt);
                        unit.SaveData[SAVE_YEARS].Select = true;
                        unit.SaveData[SAVE_YEARS].FileName = lblNameItem2.Text + "\\"
                                            + String.Format(ResMng.Resource.GetString("USR_D2_DataSaveFile_FileName_Year"), dt);
                    }
                    
                    // Each flag is tested on its own with a bitwise AND, so any combination can be
                    // set. A slot whose flag is clear keeps its previous Select and FileName
                    // values, because nothing here resets it.
                    if ((Kpcm2.D2.DataSave & DataSaveType.PowerSaveLog) == DataSaveType.PowerSaveLog)
                    {
                        unit.SaveData[SAVE_SAVELOG].Select = true;
                        unit.SaveData[SAVE_SAVELOG].FileName = lblNameItem2.Text + "\\"
                                            + String.Format(ResMng.Resource.GetString("USR_D2_DataSaveFile_FileName_SaveLog"), dt);
                    }

                    if ((Kpcm2.D2.DataSave & DataSaveType.ErrorLog) == DataSaveType.ErrorLog)
                    {
                        unit.SaveData[SAVE_ERRORLOG].Select = true;
                        unit.SaveData[SAVE_ERRORLOG].FileName = lblNameItem2.Text + "\\"
                                            + String.Format(ResMng.Resource.GetString("USR_D2_DataSaveFile_FileName_ErrorLog"), dt);
                    }
                    break;
                case (int)EDispNo.MainteMenu:
                    break;
                case (int)EDispNo.BackupSelect:
                    // Select screens save both the check state and the label text for every item,
                    // checked or not. Unchecked items therefore also keep their last shown name in
                    // the unit.
                    unit.Backups[INDEX_DATA].Select = chkItem1.Checked;
                    unit.Backups[INDEX_DATA].FileName = lblNameItem1.Text;

                    unit.Backups[INDEX_SETTING].Select = chkItem2.Checked;
                    unit.Backups[INDEX_SETTING].FileName = lblNameItem2.Text;
                    break;
                case (int)EDispNo.BackupConfirm:
                    break;
                case (int)EDispNo.RestoreSelect:
                    unit.Restores[INDEX_DATA].Select = chkItem1.Checked;
                    unit.Restores[INDEX_DATA].FileName = lblNameItem1.Text;

                    unit.Restores[INDEX_SETTING].Select = chkItem2.Checked;
                    unit.Restores[INDEX_SETTING].FileName = lblNameItem2.Text;
                    break;
                case (int)EDispNo.RestoreConfirm:
                    break;
                case (int)EDispNo.UpdateSelect:
                    // All three update slots are written, including rows 2 and 3 that stay hidden
                    // on the M2 unit.
                    unit.Updates[INDEX_DATA].Select = chkItem1.Checked;
                    unit.Updates[INDEX_DATA].FileName = lblNameItem1.Text;

                    unit.Updates[INDEX_SETTING].Select = chkItem2.Checked;
                    unit.Updates[INDEX_SETTING].FileName = lblNameItem2.Text;

                    unit.Updates[INDEX_FIRM].Select = chkItem3.Checked;
                    unit.Updates[INDEX_FIRM].FileName = lblNameItem3.Text;
                    break;
                case (int)EDispNo.UpdateConfirm:
                    break;
            }
        }

        /// <summary>
        /// 各画面の表示切替
        /// </summary>
        /// <param name="no"></param>
        private void ChangeDisplay(Int32 no)
        {
            DataUnit unit;
            // The comment's bottom edge defaults to 80 pixels. Only the data save screen moves it
            // lower, to HEIGHT2_OFS_Y.
            Int32 commentBottom = 80;

            // DispNo is set before anything else because the later switches in this method, and
            // the title and button text properties, read DispNo rather than the parameter.
            DispNo = no;                    //現在画面更新

            switch (no - BASE_NO)
            {
                case (int)EDispNo.DataSaveFileSelect:
                    // Only the comment and item 2's button caption change for the data save
                    // screen. Row 2's name label and button are the only item controls the table
                    // shows there.
                    lblComment.Text = ResMng.Resource.GetString("USR_DataSaveFile_Comment");

                    btnItem2.Text = ResMng.Resource.GetString("USR_DataSaveFile_ItemBtn1");

                    commentBottom = HEIGHT2_OFS_Y;
                    break;
                case (int)EDispNo.MainteMenu:
                    break;
                case (int)EDispNo.BackupSelect:
                    lblComment.Text = ResMng.Resource.GetString("MNT_Backup_Comment");

                    // Captions come from M2 or D2 resource keys. Select screens caption the check
                    // boxes; confirm screens caption lblItem1 to lblItem3 instead, because their
                    // check boxes are hidden.
                    if (Kpcm2.SelectUnit == EUnitType.M2)
                    {
                        chkItem1.Text = ResMng.Resource.GetString("MNT_M2_Backup_Item1");
                        chkItem2.Text = ResMng.Resource.GetString("MNT_M2_Backup_Item2");
                    }
                    else
                    {
                        chkItem1.Text = ResMng.Resource.GetString("MNT_D2_Backup_Item1");
                        chkItem2.Text = ResMng.Resource.GetString("MNT_D2_Backup_Item2");
                    }
                    btnItem1.Text = ResMng.Resource.GetString("MNT_Backup_ItemBtn1");
                    btnItem2.Text = ResMng.Resource.GetString("MNT_Backup_ItemBtn2");
                    break;
                case (int)EDispNo.BackupConfirm:
                    lblComment.Text = ResMng.Resource.GetString("MNT_BkConf_Comment");

                    if (Kpcm2.SelectUnit == EUnitType.M2)
                    {
                        lblItem1.Text = ResMng.Resource.GetString("MNT_M2_Restore_Item1");
                        lblItem2.Text = ResMng.Resource.GetString("MNT_M2_Restore_Item2");
                    }
                    else
                    {
                        lblItem1.Text = ResMng.Resource.GetString("MNT_D2_Restore_Item1");
                        lblItem2.Text = ResMng.Resource.GetString("MNT_D2_Restore_Item2");
                    }

                    break;
                case (int)EDispNo.RestoreSelect:
                    lblComment.Text = ResMng.Resource.GetString("MNT_Restore_Comment");

                    if (Kpcm2.SelectUnit == EUnitType.M2)
                    {
                        chkItem1.Text = ResMng.Resource.GetString("MNT_M2_Restore_Item1");
                        chkItem2.Text = ResMng.Resource.GetString("MNT_M2_Restore_Item2");
                    }
                    else
                    {
                        chkItem1.Text = ResMng.Resource.GetString("MNT_D2_Restore_Item1");
                        chkItem2.Text = ResMng.Resource.GetString("MNT_D2_Restore_Item2");
                    }
                    btnItem1.Text = ResMng.Resource.GetString("MNT_Restore_ItemBtn1");
                    btnItem2.Text = ResMng.Resource.GetString("MNT_Restore_ItemBtn2");
                    break;
                case (int)EDispNo.RestoreConfirm:
                    lblComment.Text = ResMng.Resource.GetString("MNT_RsConf_Comment");

                    if (Kpcm2.SelectUnit == EUnitType.M2)
                    {
                        lblItem1.Text = ResMng.Resource.GetString("MNT_M2_Restore_Item1");
                        lblItem2.Text = ResMng.Resource.GetString("MNT_M2_Restore_Item2");
                    }
                    else
                    {
                        lblItem1.Text = ResMng.Resource.GetString("MNT_D2_Restore_Item1");
                        lblItem2.Text = ResMng.Resource.GetString("MNT_D2_Restore_Item2");
                    }
                    break;
                case (int)EDispNo.UpdateSelect:
                    lblComment.Text = ResMng.Resource.GetString("MNT_Update_Comment");

                    // On M2 only item 1 gets a caption. chkItem2 and chkItem3 keep their previous
                    // text, which is not seen because isD2 hides rows 2 and 3 in the table below.
                    if (Kpcm2.SelectUnit == EUnitType.M2)
                    {
                        chkItem1.Text = ResMng.Resource.GetString("MNT_M2_Update_Item1");
                    }
                    else
                    {
                        chkItem1.Text = ResMng.Resource.GetString("MNT_D2_Update_Item1");
                        chkItem2.Text = ResMng.Resource.GetString("MNT_D2_Update_Item2");
                        chkItem3.Text = ResMng.Resource.GetString("MNT_D2_Update_Item3");
                    }
                    break;
                case (int)EDispNo.UpdateConfirm:
                    lblComment.Text = ResMng.Resource.GetString("MNT_UpConf_Comment");

                    if (Kpcm2.SelectUnit == EUnitType.M2)
                    {
                        lblItem1.Text = ResMng.Resource.GetString("MNT_M2_Update_Item1");
                    }
                    else
                    {
                        lblItem1.Text = ResMng.Resource.GetString("MNT_D2_Update_Item1");
                        lblItem2.Text = ResMng.Resource.GetString("MNT_D2_Update_Item2");
                        lblItem3.Text = ResMng.Resource.GetString("MNT_D2_Update_Item3");
                    }

                    break;
            }

            // commentBottom is the lower edge of the comment. It is 80 by default and HEIGHT2_OFS_Y
            // (140) on DataSave, so the label's bottom lands there whatever its text height. For
            // example, a 12-pixel label on DataSave gets Top 128.
            lblComment.Top = commentBottom - lblComment.Height;

            // The comment is centred on the page but never starts right of the first check box:
            // its left edge is the smaller of the centred x and chkItem1.Left. With the designer's
            // 632-pixel page and 171-pixel label, x is 230, so the label starts at chkItem1's 110.
            int x = ((base.Width - lblComment.Width) / 2);
            int left;
            if (chkItem1.Left > x)
            {
                left = x;
            }
            else
            {
                left = chkItem1.Left;
            }
            lblComment.Left = left;

            // isD2 only feeds the UpdateSelect row of the visibility table.
            Boolean isD2 = Kpcm2.SelectUnit == EUnitType.D2;

            bool check1 = false;
            bool check2 = false;
            bool check3 = false;

            // The check flags come from the unit, not from the check boxes, so a confirm screen
            // shows what SaveData stored. On the other screens all three stay false, and their
            // table rows do not use them.
            unit = SelectUnit;
            switch (DispNo - BASE_NO)
            {
                case (int)EDispNo.BackupConfirm:
                    check1 = unit.Backups[INDEX_DATA].Select;
                    check2 = unit.Backups[INDEX_SETTING].Select;
                    check3 = false;
                    break;
                case (int)EDispNo.RestoreConfirm:
                    check1 = unit.Restores[INDEX_DATA].Select;
                    check2 = unit.Restores[INDEX_SETTING].Select;
                    check3 = false;
                    break;
                case (int)EDispNo.UpdateConfirm:
                    check1 = unit.Updates[INDEX_DATA].Select;
                    check2 = unit.Updates[INDEX_SETTING].Select;
                    check3 = unit.Updates[INDEX_FIRM].Select;
                    break;
            }

            // Rows of the visibility table are picked by row, not by EDispNo. Columns run in groups
            // of four per item (check box, caption label, file name label, button), items 1 to 3,
            // matching the Visible assignments below. The UpdateSelect row uses isD2 so that
            // items 2 and 3 only appear for the D2 unit. The confirm rows show an item's caption
            // and file name only when that item was selected.
            bool[,] display = { //chk,item,name,btn
                              { false, false, false, false, false, false, true, true, false, false, false, false },//DataSave
                              { true, false, true, true, true, false, true, true, false, false, false, false },//BackupSelect
                              { true, false, true, true, true, false, true, true, false, false, false, false },//RestoreSelect
                              { true, false, true, true, isD2, false, isD2, isD2, isD2, false, isD2, isD2 },//UpdateSelect
                              { false, check1, check1, false, false, check2, check2, false, false, check3, check3, false },//BackupConfirm
                              { false, check1, check1, false, false, check2, check2, false, false, check3, check3, false },//RestoreConfirm
                              { false, check1, check1, false, false, check2, check2, false, false, check3, check3, false } //UpdateConfirm
                             };

            // row starts at 0, so a DispNo missing from this switch, such as MainteMenu, gets the
            // data save layout.
            ushort row = 0;

            switch (DispNo - BASE_NO)
            {
                case (int)EDispNo.DataSaveFileSelect:
                    row = 0;
                    break;
                case (int)EDispNo.BackupSelect:
                    row = 1;
                    break;
                case (int)EDispNo.BackupConfirm:
                    row = 4;
                    break;
                case (int)EDispNo.RestoreSelect:
                    row = 2;
                    break;
                case (int)EDispNo.RestoreConfirm:
                    row = 5;
                    break;
                case (int)EDispNo.UpdateSelect:
                    row = 3;
                    break;
                case (int)EDispNo.UpdateConfirm:
                    row = 6;
                    break;
            }

            // The column index is (item - 1) * 4, plus 0 for the check box, 1 for the caption, 2
            // for the name label and 3 for the button. For BackupConfirm with only item 1 chosen,
            // row 4 is true at columns 1 and 2 only, so lblItem1 and lblNameItem1 show and
            // everything else hides.
            chkItem1.Visible = display[row, 0];
            lblItem1.Visible = display[row, 1];
            lblNameItem1.Visible = display[row, 2];
            btnItem1.Visible = display[row, 3];
            chkItem2.Visible = display[row, 4];
            lblItem2.Visible = display[row, 5];
            lblNameItem2.Visible = display[row, 6];
            btnItem2.Visible = display[row, 7];
            chkItem3.Visible = display[row, 8];
            lblItem3.Visible = display[row, 9];
            lblNameItem3.Visible = display[row, 10];
            btnItem3.Visible = display[row, 11];

            // Buttons 1 and 3 are enabled only when their check box is visible and checked. Button
            // 2 is also enabled whenever chkItem2 is hidden, which lets the data save screen's
            // folder button work without a check box. On confirm screens the buttons are hidden,
            // so their Enabled state has no visible effect.
            btnItem1.Enabled = chkItem1.Visible && chkItem1.Checked;
            btnItem2.Enabled = !chkItem2.Visible || chkItem2.Checked;
            btnItem3.Enabled = chkItem3.Visible && chkItem3.Checked;

            switch (no - BASE_NO)
            {
                case (int)EDispNo.DataSaveFileSelect:
                case (int)EDispNo.BackupSelect:
                case (int)EDispNo.RestoreSelect:
                case (int)EDispNo.UpdateSelect:
                    // Select screens use the 350-pixel name width, so a label starting at x 128
                    // ends at 478, clear of the change buttons at 484. Confirm screens hide the
                    // buttons and widen the labels to 426, ending at 554, the right edge of the
                    // hidden button.
                    lblNameItem1.Width = MSG_BOX_LONG;
                    lblNameItem2.Width = MSG_BOX_LONG;
                    lblNameItem3.Width = MSG_BOX_LONG;
                    break;
                case (int)EDispNo.BackupConfirm:
                case (int)EDispNo.RestoreConfirm:
                case (int)EDispNo.UpdateConfirm:
                    lblNameItem1.Width = MSG_BOX_LONG_LONG;
                    lblNameItem2.Width = MSG_BOX_LONG_LONG;
                    lblNameItem3.Width = MSG_BOX_LONG_LONG;
                    break;
            }

            // Both notifications go out last, once DispNo, texts and visibility are final.
            // Properties read in response, such as TitleText and the button texts, already reflect
            // the new screen.
            OnNotify(this, ENotifyType.ENotifyProgress, null);
            OnNotify(this, ENotifyType.UPDATE_BUTTON_STATE, null);
        }

        /// <summary>
        /// checkbox changed時の処理
        /// </summary>
        private void chkItem1_CheckedChanged(object sender, EventArgs e)
        {
            // Checking an item enables its change button, and unchecking disables it again, so a
            // file can only be picked for a selected item. This is also what Show triggers when it
            // loads Checked from the unit.
            if (chkItem1.Checked)
            {
                btnItem1.Enabled = true;
            }
            else
            {
                btnItem1.Enabled = false;
            }
        }
        private void chkItem2_CheckedChanged(object sender, EventArgs e)
        {
            // On the data save screen chkItem2 is hidden and Show never changes its Checked state.
            // This handler does not run there, so btnItem2 keeps the Enabled value ChangeDisplay
            // gave it.
            if (chkItem2.Checked)
            {
                btnItem2.Enabled = true;
            }
            else
            {
                btnItem2.Enabled = false;
            }
        }
        private void chkItem3_CheckedChanged(object sender, EventArgs e)
        {
            if (chkItem3.Checked)
            {
                btnItem3.Enabled = true;
            }
            else
            {
                btnItem3.Enabled = false;
            }
        }

        /// <summary>
        /// 項目1のファイルを指定するボタン押下時に呼ばれます
        /// </summary>
        private void btnItem1_Click(object sender, EventArgs e)
        {
            DataUnit unit = null;

            // Any exception inside the try, including the PathTooLongException thrown on purpose
            // below, ends in an error box titled by MSG_Title_Error. When that length check
            // throws, nothing has been written yet, so the label and unit keep their old values.
            try
            {
                //ファイル名フルパスを設定する
                unit = SelectUnit;
                // Item 1 serves three screens. Restore and update pick an existing file with the
                // open dialog, backup picks a target with the save dialog, and other screens do
                // nothing.
                switch (DispNo - BASE_NO)
                {
                    case (int)EDispNo.RestoreSelect:
                        //復元時、復元ファイル指定の場合
                        //ファイル種類別フィルタ設定
                        if (Kpcm2.SelectUnit == EUnitType.M2)
                        {
                            openFileDialog1.Filter = string.Format(ResMng.Resource.GetString("MNT_M2_Backup_Item1_Filter"), ResMng.Resource.GetString("MNT_M2_Backup_Item1_Ext"));
                            openFileDialog1.DefaultExt = ResMng.Resource.GetString("MNT_M2_Backup_Item1_Ext");
                        }
                        else
                        {
                            openFileDialog1.Filter = string.Format(ResMng.Resource.GetString("MNT_D2_Backup_Item1_Filter"), ResMng.Resource.GetString("MNT_D2_Backup_Item1_Ext"));
                            openFileDialog1.DefaultExt = ResMng.Resource.GetString("MNT_D2_Backup_Item1_Ext");
                        }
                        //ファイル種類初期表示位置を設定する
                        openFileDialog1.FilterIndex = 0;
                        //ファイル選択ダイアログが開いた時にターゲットとなるディレクトリの設定
                        openFileDialog1.InitialDirectory = unit.BackupDir;
                        //初期選択ファイルを設定する
                        openFileDialog1.FileName = "";
                        // An earlier pick is offered again only if that file still exists. The
                        // folder-only default set by Show fails File.Exists, so the dialog then
                        // opens on BackupDir with no name filled in.
                        if (File.Exists(unit.Restores[INDEX_DATA].FileName))
                        {
                            openFileDialog1.FileName = unit.Restores[INDEX_DATA].FileName;
                        }

                        if (openFileDialog1.ShowDialog(this) == DialogResult.OK)
                        {
                            //ファイル選択ダイアログから選択したファイルフルパス名を取得する
                            lblNameItem1.Text = openFileDialog1.FileName;
                            //フォルダ名を設定する
                            unit.Restores[INDEX_DATA].FileName = openFileDialog1.FileName;
                            // Choosing a file also moves BackupDir to that file's folder, without
                            // a trailing backslash, so the next Show and the next dialog start
                            // there.
                            unit.BackupDir = Path.GetDirectoryName(openFileDialog1.FileName).TrimEnd('\\');
                        }
                        break;
                    case (int)EDispNo.UpdateSelect:
                        //更新時、更新ファイル指定の場合
                        //ファイル種類別フィルタ設定
                        if (Kpcm2.SelectUnit == EUnitType.M2)
                        {
                            openFileDialog1.Filter = ResMng.Resource.GetString("MNT_M2_Update_Filter1");
                            openFileDialog1.DefaultExt = ResMng.Resource.GetString("MNT_M2_Update_Item1_Ext");
                        }
                        else
                        {
                            openFileDialog1.Filter = ResMng.Resource.GetString("MNT_D2_Update_Filter1");
                            openFileDialog1.DefaultExt = ResMng.Resource.GetString("MNT_D2_Update_Item1_Ext");
                        }
                        openFileDialog1.FilterIndex = 0;
                        //ファイル選択ダイアログが開いた時にターゲットとなるディレクトリの設定
                        openFileDialog1.InitialDirectory = unit.UpdateDir;
                        //初期選択ファイルを設定する
                        openFileDialog1.FileName = "";
                        if (File.Exists(unit.Updates[INDEX_DATA].FileName))
                        {
                            openFileDialog1.FileName = unit.Updates[INDEX_DATA].FileName;
                        }
                        // Cancelling leaves the label and the unit untouched. This early return
                        // has the same effect as the skipped if blocks in the other cases.
                        if (openFileDialog1.ShowDialog(this) != DialogResult.OK)
                        {
                            return;
                        }
                        //ファイル選択ダイアログから選択したファイルフルパス名を取得する
                        lblNameItem1.Text = openFileDialog1.FileName;
                        //フォルダ名を設定する
                        unit.Updates[INDEX_DATA].FileName = openFileDialog1.FileName;
                        unit.UpdateDir = Path.GetDirectoryName(openFileDialog1.FileName).TrimEnd('\\');
                        break;

                    // Backup proposes the current Backups name, which Show built from BackupDir
                    // and the time, or which an earlier pick replaced.
                    case (int)EDispNo.BackupSelect:
                        //バックアップ対象ファイル名の設定
                        if (Kpcm2.SelectUnit == EUnitType.M2)
                        {
                            saveFileDialog1.Filter = string.Format(ResMng.Resource.GetString("MNT_M2_Backup_Item1_Filter"), ResMng.Resource.GetString("MNT_M2_Backup_Item1_Ext"));
                            saveFileDialog1.DefaultExt = ResMng.Resource.GetString("MNT_M2_Backup_Item1_Ext");
                        }
                        else
                        {
                            saveFileDialog1.Filter = string.Format(ResMng.Resource.GetString("MNT_D2_Backup_Item1_Filter"), ResMng.Resource.GetString("MNT_D2_Backup_Item1_Ext"));
                            saveFileDialog1.DefaultExt = ResMng.Resource.GetString("MNT_D2_Backup_Item1_Ext");
                        }
                        //ファイル種類初期表示位置を設定する
                        saveFileDialog1.FilterIndex = 0;
                        //初期選択ファイルを設定する
                        if (unit.Backups[INDEX_DATA].FileName.Length >= 259)
                        {
                            saveFileDialog1.FileName = unit.Backups[INDEX_DATA].FileName.Substring(0, 259);
                        }
                        else
                        {
                            saveFileDialog1.FileName = unit.Backups[INDEX_DATA].FileName;
                        }
                        //ファイル選択ダイアログが開いた時にターゲットとなるディレクトリの設定
                        saveFileDialog1.InitialDirectory = Path.GetDirectoryName(saveFileDialog1.FileName).TrimEnd('\\');

                        // The dialog opens in the folder of the proposed name, which for a fresh
                        // default is BackupDir.
                        if (saveFileDialog1.ShowDialog(this) == DialogResult.OK)
                        {
                            // A chosen path of 260 characters or more throws into the catch below,
                            // so it is reported and never stored. 259 is the longest length
                            // accepted.
                            if (saveFileDialog1.FileName.Length >= MAX_PATH_LENGTH)
                            {
                                throw new PathTooLongException();
                            }
                            //ファイル選択ダイアログから選択したファイルフルパス名を取得する
                            lblNameItem1.Text = saveFileDialog1.FileName;
                            //ファイル選択ダイアログから選択したファイル名を取得する
                            unit.Backups[INDEX_DATA].FileName = saveFileDialog1.FileName;
                            //フォルダ名を設定する
                            unit.BackupDir = Path.GetDirectoryName(saveFileDialog1.FileName).TrimEnd('\\');
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ResMng.Resource.GetString("MSG_Title_Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// 項目2のファイル(フォルダ)を指定するボタン押下時に呼ばれます
        /// </summary>
        private void btnItem2_Click(object sender, EventArgs e)
        {
            DataUnit unit = null;
            try
            {
                //現在選ばれているユニットを取得する
                unit = SelectUnit;
                //ファイル名フルパスに設定する
                switch (DispNo - BASE_NO)
                {
                    case (int)EDispNo.DataSaveFileSelect:
                        // The folder dialog starts at the unit's current SaveDataDir, and its
                        // description text comes from the data save file error resource.
                        folderBrowserDialog1.SelectedPath = unit.SaveDataDir;
                        folderBrowserDialog1.Description = ResMng.Resource.GetString("USR_DataSaveFile_FileError");
                        if (folderBrowserDialog1.ShowDialog(this) == DialogResult.OK)
                        {
                            // The folder limit sits 26 below MAX_PATH_LENGTH. A folder of 234
                            // characters or more throws into the catch, and 233 is the longest
                            // accepted.
                            if (folderBrowserDialog1.SelectedPath.Length >= (MAX_PATH_LENGTH - 26))
                            {
                                throw new PathTooLongException();
                            }
                            lblNameItem2.Text = folderBrowserDialog1.SelectedPath;
                            // The label and the unit are updated together. SaveData builds file
                            // names from the label, while Show reloads the label from SaveDataDir
                            // on the next visit.
                            unit.SaveDataDir = folderBrowserDialog1.SelectedPath;
                        }
                        break;
                    case (int)EDispNo.BackupSelect:
                        if (Kpcm2.SelectUnit == EUnitType.M2)
                        {
                            saveFileDialog1.Filter = string.Format(ResMng.Resource.GetString("MNT_M2_Backup_Item2_Filter"), ResMng.Resource.GetString("MNT_M2_Backup_Item2_Ext"));
                            saveFileDialog1.DefaultExt = ResMng.Resource.GetString("MNT_M2_Backup_Item2_Ext");
                        }
                        else
                        {
                            saveFileDialog1.Filter = string.Format(ResMng.Resource.GetString("MNT_D2_Backup_Item2_Filter"), ResMng.Resource.GetString("MNT_D2_Backup_Item2_Ext"));
                            saveFileDialog1.DefaultExt = ResMng.Resource.GetString("MNT_D2_Backup_Item2_Ext");
                        }
                        //ファイル種類初期表示位置を設定する
                        saveFileDialog1.FilterIndex = 0;
                        //初期選択ファイルを設定する
                        if (unit.Backups[INDEX_SETTING].FileName.Length >= 259)
                        {
                            saveFileDialog1.FileName = unit.Backups[INDEX_SETTING].FileName.Substring(0, 259);
                        }
                        else
                        {
                            saveFileDialog1.FileName = unit.Backups[INDEX_SETTING].FileName;
                        }
                        //ファイル選択ダイアログが開いた時にターゲットとなるディレクトリの設定
                        saveFileDialog1.InitialDirectory = Path.GetDirectoryName(saveFileDialog1.FileName).TrimEnd('\\');

                        if (saveFileDialog1.ShowDialog(this) == DialogResult.OK)
                        {
                            if (saveFileDialog1.FileName.Length >= MAX_PATH_LENGTH)
                            {
                                throw new PathTooLongException();
                            }
                            //ファイル選択ダイアログから選択したファイルフルパス名を取得する
                            lblNameItem2.Text = saveFileDialog1.FileName;
                            //フォルダ名を設定する
                            unit.Backups[INDEX_SETTING].FileName = saveFileDialog1.FileName;
                            // The data and setting pickers for backup share BackupDir, so choosing
                            // a folder for either one changes where both dialogs and the next
                            // defaults start.
                            unit.BackupDir = Path.GetDirectoryName(saveFileDialog1.FileName).TrimEnd('\\');
                        }
                        break;
                    case (int)EDispNo.BackupConfirm:
                        break;
                    case (int)EDispNo.RestoreSelect:
                        if (Kpcm2.SelectUnit == EUnitType.M2)
                        {
                            openFileDialog1.Filter = string.Format(ResMng.Resource.GetString("MNT_M2_Backup_Item2_Filter"), ResMng.Resource.GetString("MNT_M2_Backup_Item2_Ext"));
                            openFileDialog1.DefaultExt = ResMng.Resource.GetString("MNT_M2_Backup_Item2_Ext");
                        }
                        else
                        {
                            openFileDialog1.Filter = string.Format(ResMng.Resource.GetString("MNT_D2_Backup_Item2_Filter"), ResMng.Resource.GetString("MNT_D2_Backup_Item2_Ext"));
                            openFileDialog1.DefaultExt = ResMng.Resource.GetString("MNT_D2_Backup_Item2_Ext");
                        }
                        //ファイル種類初期表示位置を設定する
                        openFileDialog1.FilterIndex = 0;
                        //ファイル選択ダイアログが開いた時にターゲットとなるディレクトリの設定
                        openFileDialog1.InitialDirectory = unit.BackupDir;
                        //初期選択ファイルを設定する
                        openFileDialog1.FileName = "";
                        // As for item 1, a stored name is offered only if the file exists.
                        // Otherwise the dialog opens on BackupDir with an empty name.
                        if (File.Exists(unit.Restores[INDEX_SETTING].FileName))
                        {
                            openFileDialog1.FileName = unit.Restores[INDEX_SETTING].FileName;
                        }
                        if (openFileDialog1.ShowDialog(this) == DialogResult.OK)
                        {
                            //ファイル選択ダイアログから選択したファイルフルパス名を取得する
                            lblNameItem2.Text = openFileDialog1.FileName;
                            //フォルダ名を設定する
                            unit.Restores[INDEX_SETTING].FileName = openFileDialog1.FileName;
                            unit.BackupDir = Path.GetDirectoryName(openFileDialog1.FileName).TrimEnd('\\');
                        }
                        break;
                    case (int)EDispNo.RestoreConfirm:
                        break;
                    case (int)EDispNo.UpdateSelect:
                        // There is no unit test here: update item 2 always uses D2 resource keys.
                        // Row 2 on the update screen is visible only for D2.
                        openFileDialog1.Filter = ResMng.Resource.GetString("MNT_D2_Update_Filter2");
                        openFileDialog1.DefaultExt = ResMng.Resource.GetString("MNT_D2_Update_Item2_Ext");
                        //ファイル種類初期表示位置を設定する
                        openFileDialog1.FilterIndex = 0;
                        //ファイル選択ダイアログが開いた時にターゲットとなるディレクトリの設定
                        openFileDialog1.InitialDirectory = unit.UpdateDir;
                        //初期選択ファイルを設定する
                        openFileDialog1.FileName = "";
                        if (File.Exists(unit.Updates[INDEX_SETTING].FileName))
                        {
                            openFileDialog1.FileName = unit.Updates[INDEX_SETTING].FileName;
                        }

                        if (openFileDialog1.ShowDialog(this) == DialogResult.OK)
                        {
                            //ファイル選択ダイアログから選択したファイルフルパス名を取得する
                            lblNameItem2.Text = openFileDialog1.FileName;
                            //フォルダ名を設定する
                            unit.Updates[INDEX_SETTING].FileName = openFileDialog1.FileName;
                            // All three update pickers share UpdateDir, so the last folder chosen
                            // becomes the start folder for the others.
                            unit.UpdateDir = Path.GetDirectoryName(openFileDialog1.FileName).TrimEnd('\\');
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ResMng.Resource.GetString("MSG_Title_Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// 項目3のファイルを指定するボタン押下時に呼ばれます
        /// </summary>
        private void btnItem3_Click(object sender, EventArgs e)
        {
            // Item 3 only has work on the update screen, where row 3 appears for D2 only. Unlike
            // the other two handlers, nothing here is wrapped in a try block.
            DataUnit unit = null;

            unit = SelectUnit;
            switch (DispNo - BASE_NO)
            {
                case (int)EDispNo.UpdateSelect:
                    openFileDialog1.Filter = ResMng.Resource.GetString("MNT_D2_Update_Filter3");
                    openFileDialog1.DefaultExt = ResMng.Resource.GetString("MNT_D2_Update_Item3_Ext");
                    //ファイル種類初期表示位置を設定する
                    openFileDialog1.FilterIndex = 0;
                    //ファイル選択ダイアログが開いた時にターゲットとなるディレクトリの設定
                    openFileDialog1.InitialDirectory = unit.UpdateDir;
                    //初期選択ファイルを設定する
                    openFileDialog1.FileName = "";
                    // The INDEX_FIRM slot follows the same rule as the other update items. A
                    // stored name is preselected only when the file exists, and a chosen file
                    // updates the label, the slot and UpdateDir together.
                    if (File.Exists(unit.Updates[INDEX_FIRM].FileName))
                    {
                        openFileDialog1.FileName = unit.Updates[INDEX_FIRM].FileName;
                    }

                    if (openFileDialog1.ShowDialog(this) == DialogResult.OK)
                    {
                        //ファイル選択ダイアログから選択したファイルフルパス名を取得する
                        lblNameItem3.Text = openFileDialog1.FileName;
                        //フォルダ名を設定する
                        unit.Updates[INDEX_FIRM].FileName = openFileDialog1.FileName;
                        unit.UpdateDir = Path.GetDirectoryName(openFileDialog1.FileName).TrimEnd('\\');
                    }
                    break;
            }
        }
    }
}
