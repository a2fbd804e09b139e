/*
 * A wizard page that shows up to three progress rows, each with a caption, a bar and a percent
 * label, while a backup, restore or update runs on the selected unit. Show sets captions by screen
 * and unit and hides rows whose item is not selected. It presets unselected rows to 100 so they
 * count as already done, then starts the operation through Kpcm2Data. A failed start returns to
 * the menu at once; a successful one disables the form's close button. UpdateDisplay feeds the
 * single shared Kpcm2.Progress into the first row still below 100, so rows fill one after another;
 * when all three reach 100, it shows the completion message and returns to the menu.
 */
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace OMRON
{
    /// <summary>
    /// 処理実行画面_機械ごと保存用
    /// </summary>
    public class ProgressPage : ExCtrls.WizardControl
    {
        /// <summary>
        /// Each row N pairs a caption lblItemN, a bar prgbItemN and a percent label lblPrgItemN.
        /// Show ties row 1 to the SelValue item, row 2 to Data and row 3 to ImagePath, the last one
        /// only for updates.
        /// </summary>
        private Label lblPrgItem2;
        private Label lblPrgItem1;
        private Label lblComment;
        private Label lblItem1;
        private Label lblItem2;
        private ProgressBar prgbItem1;
        private ProgressBar prgbItem2;
        private ProgressBar prgbItem3;
        private Label lblItem3;
        private Label lblPrgItem3;
        /// <summary>
        /// Released in Dispose when not null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public ProgressPage()
            : base()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Lays out three rows at y 161, 237 and 312, each a 350-wide bar at x 128 followed by its
        /// percent label at x 484. The bars get no Minimum or Maximum here, so they keep the
        /// ProgressBar range of 0 to 100, which the rest of the page relies on.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblPrgItem2 = new System.Windows.Forms.Label();
            this.lblPrgItem1 = new System.Windows.Forms.Label();
            this.lblComment = new System.Windows.Forms.Label();
            this.lblItem1 = new System.Windows.Forms.Label();
            this.lblItem2 = new System.Windows.Forms.Label();
            this.prgbItem1 = new System.Windows.Forms.ProgressBar();
            this.prgbItem2 = new System.Windows.Forms.ProgressBar();
            this.prgbItem3 = new System.Windows.Forms.ProgressBar();
            this.lblItem3 = new System.Windows.Forms.Label();
            this.lblPrgItem3 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblPrgItem2
            // 
            this.lblPrgItem2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblPrgItem2.Location = new System.Drawing.Point(484, 237);
            this.lblPrgItem2.Name = "lblPrgItem2";
            this.lblPrgItem2.Padding = new System.Windows.Forms.Padding(2);
            this.lblPrgItem2.Size = new System.Drawing.Size(67, 23);
            this.lblPrgItem2.TabIndex = 16;
            this.lblPrgItem2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblPrgItem1
            // 
            this.lblPrgItem1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblPrgItem1.Location = new System.Drawing.Point(484, 161);
            this.lblPrgItem1.Name = "lblPrgItem1";
            this.lblPrgItem1.Padding = new System.Windows.Forms.Padding(2);
            this.lblPrgItem1.Size = new System.Drawing.Size(67, 23);
            this.lblPrgItem1.TabIndex = 15;
            this.lblPrgItem1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblComment
            // 
            this.lblComment.AutoSize = true;
            this.lblComment.Location = new System.Drawing.Point(90, 89);
            this.lblComment.Name = "lblComment";
            this.lblComment.Size = new System.Drawing.Size(171, 12);
            this.lblComment.TabIndex = 12;
            this.lblComment.Text = "バックアップ対象を選択してください。";
            // 
            // lblItem1
            // 
            this.lblItem1.AutoSize = true;
            this.lblItem1.Location = new System.Drawing.Point(110, 136);
            this.lblItem1.Name = "lblItem1";
            this.lblItem1.Size = new System.Drawing.Size(41, 12);
            this.lblItem1.TabIndex = 19;
            this.lblItem1.Text = "設定値";
            // 
            // lblItem2
            // 
            this.lblItem2.AutoSize = true;
            this.lblItem2.Location = new System.Drawing.Point(110, 211);
            this.lblItem2.Name = "lblItem2";
            this.lblItem2.Size = new System.Drawing.Size(33, 12);
            this.lblItem2.TabIndex = 19;
            this.lblItem2.Text = "データ";
            // 
            // prgbItem1
            // 
            this.prgbItem1.Location = new System.Drawing.Point(128, 161);
            this.prgbItem1.Name = "prgbItem1";
            this.prgbItem1.Size = new System.Drawing.Size(350, 23);
            this.prgbItem1.TabIndex = 20;
            // 
            // prgbItem2
            // 
            this.prgbItem2.Location = new System.Drawing.Point(128, 237);
            this.prgbItem2.Name = "prgbItem2";
            this.prgbItem2.Size = new System.Drawing.Size(350, 23);
            this.prgbItem2.TabIndex = 20;
            // 
            // prgbItem3
            // 
            this.prgbItem3.Location = new System.Drawing.Point(128, 312);
            this.prgbItem3.Name = "prgbItem3";
            this.prgbItem3.Size = new System.Drawing.Size(350, 23);
            this.prgbItem3.TabIndex = 23;
            // 
            // lblItem3
            // 
            this.lblItem3.AutoSize = true;
            this.lblItem3.Location = new System.Drawing.Point(110, 286);
            this.lblItem3.Name = "lblItem3";
            this.lblItem3.Size = new System.Drawing.Size(36, 12);
            this.lblItem3.TabIndex = 22;
            this.lblItem3.Text = "その他";
            // 
            // lblPrgItem3
            // 
            this.lblPrgItem3.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblPrgItem3.Location = new System.Drawing.Point(484, 312);
            this.lblPrgItem3.Name = "lblPrgItem3";
            this.lblPrgItem3.Padding = new System.Windows.Forms.Padding(2);
            this.lblPrgItem3.Size = new System.Drawing.Size(67, 23);
            this.lblPrgItem3.TabIndex = 21;
            this.lblPrgItem3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // ProgressPage
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.prgbItem3);
            this.Controls.Add(this.lblItem3);
            this.Controls.Add(this.lblPrgItem3);
            this.Controls.Add(this.prgbItem2);
            this.Controls.Add(this.prgbItem1);
            this.Controls.Add(this.lblItem2);
            this.Controls.Add(this.lblItem1);
            this.Controls.Add(this.lblPrgItem2);
            this.Controls.Add(this.lblPrgItem1);
            this.Controls.Add(this.lblComment);
            this.Name = "ProgressPage";
            this.Size = new System.Drawing.Size(632, 386);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Uses an as cast, so it is null when Data is not a Kpcm2Data; every member dereferences
        /// it unchecked.
        /// </summary>
        private Kpcm2Data Kpcm2
        {
            get { return base.Data as Kpcm2Data; }
        }

        /// <summary>
        /// 表示するかどうかを返します。
        /// </summary>
        public override bool IsDisplay(int no)
        {
            // Only the three per-unit operations belong to this page; any other number returns
            // false.
            switch ((EDispNo)no)
            {
                case EDispNo.BackupProgress:
                case EDispNo.RestoreProgress:
                case EDispNo.UpdateProgress:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 表示します。
        /// </summary>
        public override void Show(int no)
        {
            base.Show(no);

            switch ((EDispNo)no)
            {
                case EDispNo.BackupProgress:
                    // バックアップの実行
                    lblComment.Text = ResMng.Resource.GetString("MNT_BkPrgs_Comment");
                    // Any unit other than M2 takes the D2 captions.
                    if (Kpcm2.SelectUnit == EUnitType.M2)
                    {
                        lblItem1.Text = ResMng.Resource.GetString("MNT_M2_Backup_Item1");
                        lblItem2.Text = ResMng.Resource.GetString("MNT_M2_Backup_Item2");
                    }
                    else
                    {
                        lblItem1.Text = ResMng.Resource.GetString("MNT_D2_Backup_Item1");
                        lblItem2.Text = ResMng.Resource.GetString("MNT_D2_Backup_Item2");
                    }
                    break;

                case EDispNo.RestoreProgress:
                    // リストアの実行
                    lblComment.Text = ResMng.Resource.GetString("MNT_RsPrgs_Comment");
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

                case EDispNo.UpdateProgress:
                    // 機械ごと保存の実行
                    lblComment.Text = ResMng.Resource.GetString("MNT_UpPrgs_Comment");
                    // For M2 only row 1's caption is set; rows 2 and 3 keep their earlier text,
                    // and their bars are preset to 100 below.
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

            // Every row starts cleared; values are recomputed below once the selection is known.
            prgbItem1.Value = 0;
            lblPrgItem1.Text = "";

            prgbItem2.Value = 0;
            lblPrgItem2.Text = "";

            prgbItem3.Value = 0;
            lblPrgItem3.Text = "";


            DataUnit aUnit;

            // aUnit drives only row visibility; the preset values further down read Kpcm2.M2 or
            // Kpcm2.D2 directly.
            if (Kpcm2.SelectUnit == EUnitType.M2)
                aUnit = Kpcm2.M2;
            else
                aUnit = Kpcm2.D2;


            switch ((EDispNo)no)
            {
                case EDispNo.BackupProgress:
                    // A row's bar, percent label and caption share one Select flag, so an
                    // unselected item disappears as a whole. Row 3 is always hidden for backup and
                    // restore.
                    prgbItem1.Visible = aUnit.GetBackups((int)EBackup.SelValue).Select;
                    lblPrgItem1.Visible = aUnit.GetBackups((int)EBackup.SelValue).Select;
                    lblItem1.Visible = aUnit.GetBackups((int)EBackup.SelValue).Select;
                    prgbItem2.Visible = aUnit.GetBackups((int)EBackup.Data).Select;
                    lblPrgItem2.Visible = aUnit.GetBackups((int)EBackup.Data).Select;
                    lblItem2.Visible = aUnit.GetBackups((int)EBackup.Data).Select;
                    prgbItem3.Visible = false;
                    lblPrgItem3.Visible = false;
                    lblItem3.Visible = false;
                    break;

                case EDispNo.RestoreProgress:
                    prgbItem1.Visible = aUnit.GetRestores((int)EResotre.SelValue).Select;
                    lblPrgItem1.Visible = aUnit.GetRestores((int)EResotre.SelValue).Select;
                    lblItem1.Visible = aUnit.GetRestores((int)EResotre.SelValue).Select;
                    prgbItem2.Visible = aUnit.GetRestores((int)EResotre.Data).Select;
                    lblPrgItem2.Visible = aUnit.GetRestores((int)EResotre.Data).Select;
                    lblItem2.Visible = aUnit.GetRestores((int)EResotre.Data).Select;
                    prgbItem3.Visible = false;
                    lblPrgItem3.Visible = false;
                    lblItem3.Visible = false;
                    break;

                case EDispNo.UpdateProgress:
                    prgbItem1.Visible = aUnit.GetUpdates((int)EUpdate.SelValue).Select;
                    lblPrgItem1.Visible = aUnit.GetUpdates((int)EUpdate.SelValue).Select;
                    lblItem1.Visible = aUnit.GetUpdates((int)EUpdate.SelValue).Select;
                    prgbItem2.Visible = aUnit.GetUpdates((int)EUpdate.Data).Select;
                    lblPrgItem2.Visible = aUnit.GetUpdates((int)EUpdate.Data).Select;
                    lblItem2.Visible = aUnit.GetUpdates((int)EUpdate.Data).Select;
                    prgbItem3.Visible = aUnit.GetUpdates((int)EUpdate.ImagePath).Select;
                    lblPrgItem3.Visible = aUnit.GetUpdates((int)EUpdate.ImagePath).Select;
                    lblItem3.Visible = aUnit.GetUpdates((int)EUpdate.ImagePath).Select;
                    break;
            }


            switch ((EDispNo)no)
            {
                case EDispNo.UpdateProgress:
                    if (Kpcm2.SelectUnit == EUnitType.M2)
                    {
                        // Preset rule: a selected item starts at 0 and waits to be filled, while
                        // an unselected one starts at 100 and counts as done, so UpdateDisplay
                        // skips it. Example: a D2 backup with only Data selected gives 100, 0 and
                        // 100, and all progress goes to row 2.
                        prgbItem1.Value = Kpcm2.M2.GetUpdates((int)EUpdate.SelValue).Select ? 0 : 100;
                        // For M2 updates, rows 2 and 3 are always 100, so only row 1 can take
                        // progress.
                        prgbItem2.Value = 100;
                        prgbItem3.Value = 100;
                    }
                    else
                    {
                        prgbItem1.Value = Kpcm2.D2.GetUpdates((int)EUpdate.SelValue).Select ? 0 : 100;
                        prgbItem2.Value = Kpcm2.D2.GetUpdates((int)EUpdate.Data).Select ? 0 : 100;
                        prgbItem3.Value = Kpcm2.D2.GetUpdates((int)EUpdate.ImagePath).Select ? 0 : 100;
                    }

                    // If the update does not start, ChangeToMenu returns to the menu and
                    // re-enables the close button, with no message. If it starts, the close button
                    // stays disabled until UpdateDisplay reaches completion.
                    if (!Kpcm2.ExecUpdate())
                    {
                        ChangeToMenu();
                    }
                    else
                    {
                        this.SetControlBox(false);
                    }
                    break;

                case EDispNo.RestoreProgress:
                    if (Kpcm2.SelectUnit == EUnitType.M2)
                    {
                        prgbItem1.Value = Kpcm2.M2.GetRestores((int)EResotre.SelValue).Select ? 0 : 100;
                        prgbItem2.Value = Kpcm2.M2.GetRestores((int)EResotre.Data).Select ? 0 : 100;
                        prgbItem3.Value = 100;
                    }
                    else
                    {
                        prgbItem1.Value = Kpcm2.D2.GetRestores((int)EResotre.SelValue).Select ? 0 : 100;
                        prgbItem2.Value = Kpcm2.D2.GetRestores((int)EResotre.Data).Select ? 0 : 100;
                        prgbItem3.Value = 100;
                    }

                    // Same start handling for the restore.
                    if (!Kpcm2.ExecRestore())
                    {
                        ChangeToMenu();
                    }
                    else
                    {
                        this.SetControlBox(false);
                    }
                    break;

                case EDispNo.BackupProgress:
                    if (Kpcm2.SelectUnit == EUnitType.M2)
                    {
                        prgbItem1.Value = Kpcm2.M2.GetBackups((int)EBackup.SelValue).Select ? 0 : 100;
                        prgbItem2.Value = Kpcm2.M2.GetBackups((int)EBackup.Data).Select ? 0 : 100;
                        prgbItem3.Value = 100;
                    }
                    else
                    {
                        prgbItem1.Value = Kpcm2.D2.GetBackups((int)EBackup.SelValue).Select ? 0 : 100;
                        prgbItem2.Value = Kpcm2.D2.GetBackups((int)EBackup.Data).Select ? 0 : 100;
                        prgbItem3.Value = 100;
                    }

                    // Same start handling for the backup.
                    if (!Kpcm2.ExecBackup())
                    {
                        ChangeToMenu();
                    }
                    else
                    {
                        this.SetControlBox(false);
                    }
                    break;

                default:
                    // Reached only for numbers IsDisplay rejects; it still disables the close
                    // button.
                    this.SetControlBox(false);
                    break;
            }
        }

        /// <summary>
        /// 表題文字列を返します。
        /// </summary>
        public override string TitleText
        {
            get
            {
                string title = "";
                // Any other screen number gives an empty title.
                switch ((EDispNo)base.DispNo)
                {
                    case EDispNo.BackupProgress: title = ResMng.Resource.GetString("MNT_Backup_Title"); break;
                    case EDispNo.RestoreProgress: title = ResMng.Resource.GetString("MNT_Restore_Title"); break;
                    case EDispNo.UpdateProgress: title = ResMng.Resource.GetString("MNT_Update_Title"); break;
                }
                return title;
            }
        }

        /// <summary>
        /// 「戻る」を表示する場合はそのキャプションを返します。
        /// </summary>
        public override string PrevBtnText
        {
            get
            {
                // Every screen returns null, so neither caption is supplied; both click handlers
                // do nothing.
                switch ((EDispNo)base.DispNo)
                {
                    default: return null;
                }
            }
        }

        /// <summary>
        /// 「進む」を表示する場合はそのキャプションを返します。
        /// </summary>
        public override string NextBtnText
        {
            get
            {
                switch ((EDispNo)base.DispNo)
                {
                    default: return null;
                }
            }
        }

        /// <summary>
        /// 「戻る」が押された時の処理を行います。
        /// </summary>
        public override void PrevBtnClick()
        {
        }

        /// <summary>
        /// 「進む」が押された時の処理を行います。
        /// </summary>
        public override void NextBtnClick()
        {
            switch ((EDispNo)base.DispNo)
            {
            }
        }

        /// <summary>
        /// 表示を更新します。（親コントロールの Timer から呼び出す）
        /// </summary>
        public override void UpdateDisplay()
        {
            // At most one bar is updated per tick: the first one below 100 takes the shared
            // Kpcm2.Progress. Rows therefore fill strictly in the order 1, 2, 3, and progress
            // moves to the next row only after the current row has reached 100. Kpcm2.Progress
            // must stay within 0 to 100, or ProgressBar.Value throws ArgumentOutOfRangeException.
            if (prgbItem1.Value != 100)
            {
                prgbItem1.Value = Kpcm2.Progress;
                // The label mirrors the bar, so 42 gives "42%". Rows preset to 100 by Show are
                // never written here, so their labels stay empty.
                lblPrgItem1.Text = prgbItem1.Value.ToString() + "%";
            }
            else if (prgbItem2.Value != 100)
            {
                prgbItem2.Value = Kpcm2.Progress;
                lblPrgItem2.Text = prgbItem2.Value.ToString() + "%";
            }
            else if (prgbItem3.Value != 100)
            {
                prgbItem3.Value = Kpcm2.Progress;
                lblPrgItem3.Text = prgbItem3.Value.ToString() + "%";
            }

            //完了
            if (prgbItem1.Value == 100 && prgbItem2.Value == 100 && prgbItem3.Value == 100)
            {
                // Each known screen shows its own completion message before ChangeToMenu; an
                // unknown screen number switches without a message.
                switch ((EDispNo)base.DispNo)
                {
                    case EDispNo.BackupProgress:
                        ResMng.ShowMsg(EMsgType.Info, ResMng.Resource.GetString("MSG_BkPrgs_Complete"));
                        ChangeToMenu();
                        break;
                    case EDispNo.RestoreProgress:
                        ResMng.ShowMsg(EMsgType.Info, ResMng.Resource.GetString("MSG_RsPrgs_Complete"));
                        ChangeToMenu();
                        break;
                    case EDispNo.UpdateProgress:
                        ResMng.ShowMsg(EMsgType.Info, ResMng.Resource.GetString("MSG_UpPrgs_Complete"));
                        ChangeToMenu();
                        break;
                    default:
                        ChangeToMenu();
                        break;
                }
            }
        }

        /// <summary>
        /// Returns to the user or maintenance menu depending on Mode, then re-enables the close
        /// button. It is used both after completion and when an operation fails to start.
        /// </summary>
        private void ChangeToMenu()
        {
            if (Kpcm2.Mode == EMode.User)
                base.OnNotify(this, ENotifyType.DisplayChange, EDispNo.UserMenu);
            else
                base.OnNotify(this, ENotifyType.DisplayChange, EDispNo.MainteMenu);

            SetControlBox(true);
        }

        /// <summary>
        /// コントロールボックスの状態を設定します。
        /// </summary>
        /// <param name="bState"></param>
        private void SetControlBox(bool bState)
        {
            //フォームのコントロールボックスを使用不可にする
            //（×ボタンを押せなくする）
            this.FindForm().ControlBox = bState;
        }


        protected override void Dispose(bool disposing)
        {
            // With disposing true the container is released first, and base.Dispose still runs in
            // finally if that throws; the finalizer path only calls base.Dispose(false).
            if (disposing)
            {
             try
             {
                if (components != null) components.Dispose();
             }
             finally
             {
                base.Dispose(true);
             }
            }
            else
            {
             base.Dispose(false);
            }
        }
    }
}
