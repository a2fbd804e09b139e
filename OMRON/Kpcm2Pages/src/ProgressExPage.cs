/*
 * A wizard page that shows one arrow progress indicator between a source picture and a destination
 * picture for three operations: saving the flagged log kinds, changing the background image and
 * changing settings. Show clears the shared Kpcm2.Progress, fills the texts and pictures from
 * resources and starts the operation through Kpcm2Data. If the start fails, it switches to the
 * user or maintenance menu; if it succeeds, it disables the form's close button. On each
 * UpdateDisplay the arrow follows Kpcm2.Progress. At 100 the page either starts the next flagged
 * log kind through ExecuteNextDataSave, or shows the completion message and returns to the menu.
 * Log saving keeps its position in the sequence in Kpcm2.CurExecSaveType between ticks.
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
    /// 処理実行画面_データ転送用
    /// </summary>
    public class ProgressExPage : ExCtrls.WizardControl
    {
        /// <summary>
        /// Main message for the running screen, replaced from resources in Show.
        /// </summary>
        private Label lblComment;
        /// <summary>
        /// The source and destination pictures are swapped per screen: log saving goes from the
        /// unit picture to the PC picture, and the image and setting screens go the other way.
        /// </summary>
        private PictureBox pbSrc;
        private PictureBox pbDest;
        /// <summary>
        /// The single progress indicator, driven from Kpcm2.Progress; it is reset to 0 in Show and
        /// again whenever a new log kind starts.
        /// </summary>
        private ExCtrls.ArrowProgress arrowProgress1;
        /// <summary>
        /// Second line that only ExecuteNextDataSave fills, with the caption of the log kind being
        /// saved.
        /// </summary>
        private Label lblComment2;
        /// <summary>
        /// Released in Dispose when not null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        public ProgressExPage()
            : base()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Lays out the fixed 632×386 page. The pictures sit at x 68 and x 444, each 120 wide, and
        /// the 244-wide arrow spans x 194 to 438 between them, so it reads from pbSrc to pbDest.
        /// AutoScaleMode None keeps these pixel positions unscaled, and the label texts set here
        /// are overwritten in Show.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblComment = new System.Windows.Forms.Label();
            this.pbSrc = new System.Windows.Forms.PictureBox();
            this.pbDest = new System.Windows.Forms.PictureBox();
            this.arrowProgress1 = new ExCtrls.ArrowProgress();
            this.lblComment2 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pbSrc)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbDest)).BeginInit();
            this.SuspendLayout();
            // 
            // lblComment
            // 
            this.lblComment.AutoSize = true;
            this.lblComment.Location = new System.Drawing.Point(50, 49);
            this.lblComment.Name = "lblComment";
            this.lblComment.Size = new System.Drawing.Size(106, 12);
            this.lblComment.TabIndex = 0;
            this.lblComment.Text = "データを保存中です。";
            // 
            // pbSrc
            // 
            this.pbSrc.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pbSrc.Location = new System.Drawing.Point(68, 140);
            this.pbSrc.Name = "pbSrc";
            this.pbSrc.Size = new System.Drawing.Size(120, 96);
            this.pbSrc.TabIndex = 1;
            this.pbSrc.TabStop = false;
            // 
            // pbDest
            // 
            this.pbDest.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pbDest.Location = new System.Drawing.Point(444, 140);
            this.pbDest.Name = "pbDest";
            this.pbDest.Size = new System.Drawing.Size(120, 96);
            this.pbDest.TabIndex = 1;
            this.pbDest.TabStop = false;
            // 
            // arrowProgress1
            // 
            this.arrowProgress1.Location = new System.Drawing.Point(194, 167);
            this.arrowProgress1.Name = "arrowProgress1";
            this.arrowProgress1.Size = new System.Drawing.Size(244, 46);
            this.arrowProgress1.TabIndex = 2;
            // 
            // lblComment2
            // 
            this.lblComment2.AutoSize = true;
            this.lblComment2.Location = new System.Drawing.Point(50, 78);
            this.lblComment2.Name = "lblComment2";
            this.lblComment2.Size = new System.Drawing.Size(151, 12);
            this.lblComment2.TabIndex = 0;
            this.lblComment2.Text = "過去実績を処理しています・・・";
            // 
            // ProgressExPage
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.arrowProgress1);
            this.Controls.Add(this.pbDest);
            this.Controls.Add(this.pbSrc);
            this.Controls.Add(this.lblComment2);
            this.Controls.Add(this.lblComment);
            this.Name = "ProgressExPage";
            this.Size = new System.Drawing.Size(632, 386);
            ((System.ComponentModel.ISupportInitialize)(this.pbSrc)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbDest)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Uses an as cast, so it is null when Data is not a Kpcm2Data; every member here
        /// dereferences it unchecked, so Data must hold a Kpcm2Data before Show or UpdateDisplay
        /// runs.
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
            // Only the three transfer screens belong to this page; any other number returns false.
            switch ((EDispNo)no)
            {
                case EDispNo.DataSaveProgress:
                case EDispNo.ChangeImageProgress:
                case EDispNo.SettingProgress:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 表示します。
        /// </summary>
        public override void Show(int no)
        {
            // Both are zeroed before the operation starts because UpdateDisplay treats a Progress
            // of exactly 100 as completion; a 100 left from a previous run would otherwise end
            // this one on the first tick.
            arrowProgress1.Value = 0;
            Kpcm2.Progress = 0;

            base.Show(no);
            // Cleared for every screen; only the log-saving path writes it again, so the image and
            // setting screens show a single line of text.
            lblComment2.Text = "";
            switch ((EDispNo)no)
            {
                case EDispNo.DataSaveProgress:
                    // ユーザーによるデータの保存
                    this.lblComment.Text = ResMng.Resource.GetString("USR_DataSavePrgs_Comment");
                    this.pbSrc.BackgroundImage = ResMng.Resource.GetObject("D2UnitImg") as Image;
                    this.pbDest.BackgroundImage = ResMng.Resource.GetObject("PCIcon") as Image;
                    // Starts the first flagged log kind. That method itself disables the close
                    // button or returns to the menu, so this case does neither; if no kind is
                    // flagged it returns false and nothing is started.
                    this.ExecuteNextDataSave();
                    break;
                case EDispNo.ChangeImageProgress:
                    // 背景画像の変更
                    this.lblComment.Text = ResMng.Resource.GetString("USR_BkImgChgPrgs_Comment");
                    this.pbSrc.BackgroundImage = ResMng.Resource.GetObject("PCIcon") as Image;
                    this.pbDest.BackgroundImage = ResMng.Resource.GetObject("D2UnitImg") as Image;
                    // A false return means the image update did not start: the page switches
                    // straight to the menu chosen by Mode, with no message. On true the close
                    // button stays disabled until UpdateDisplay sees completion.
                    if (!Kpcm2.ExecUpdateImage())
                    {
                        if (Kpcm2.Mode == EMode.User)
                            base.OnNotify(this, ENotifyType.DisplayChange, EDispNo.UserMenu);
                        else
                            base.OnNotify(this, ENotifyType.DisplayChange, EDispNo.MainteMenu);
                    }
                    else
                    {
                        this.SetControlBox(false);
                    }
                    break;
                case EDispNo.SettingProgress:
                    // 設定の変更
                    this.lblComment.Text = ResMng.Resource.GetString("CMN_SetChgPrgs_Comment");
                    this.pbSrc.BackgroundImage = ResMng.Resource.GetObject("PCIcon") as Image;
                    this.pbDest.BackgroundImage = ResMng.Resource.GetObject("D2UnitImg") as Image;
                    // Same start-or-return handling as the image change, here for writing the
                    // settings.
                    if (!Kpcm2.ExecSetSetting())
                    {
                        if (Kpcm2.Mode == EMode.User)
                            base.OnNotify(this, ENotifyType.DisplayChange, EDispNo.UserMenu);
                        else
                            base.OnNotify(this, ENotifyType.DisplayChange, EDispNo.MainteMenu);
                    }
                    else
                    {
                        this.SetControlBox(false);
                    }
                    break;
                default:
                    // Reached only when Show is called with a number IsDisplay rejects; it still
                    // disables the close button.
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
                // Each title reuses the menu item caption of its operation; any other screen
                // number gives an empty title.
                switch ((EDispNo)base.DispNo)
                {
                    case EDispNo.DataSaveProgress:
                        title = ResMng.Resource.GetString("USR_MainMenu_Item1");
                        break;
                    case EDispNo.ChangeImageProgress:
                        title = ResMng.Resource.GetString("USR_MainMenu_Item4");
                        break;
                    case EDispNo.SettingProgress:
                        title = ResMng.Resource.GetString("MNT_MainMenu_Item3");
                        break;
                }
                return title;
            }
        }

        /// <summary>
        /// 「戻る」を表示する場合はそのキャプションを返します。
        /// </summary>
        public override string PrevBtnText
        {
            // Both captions are empty and both click handlers do nothing, so this page offers no
            // step back or forward while a transfer runs.
            get { return ""; }
        }

        /// <summary>
        /// 「進む」を表示する場合はそのキャプションを返します。
        /// </summary>
        public override string NextBtnText
        {
            get { return ""; }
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
        }

        /// <summary>
        /// 表示を更新します。（親コントロールの Timer から呼び出す）
        /// </summary>
        public override void UpdateDisplay()
        {
            string strMsg = null;
             
            // The arrow follows the shared progress on every tick, before the completion check.
            arrowProgress1.Value = Kpcm2.Progress;

            // Completion is recognised only when Progress equals exactly 100.
            if(Kpcm2.Progress == 100)
            {
                // For log saving, a true return means another log kind has just started, so
                // completion is deferred to a later tick, or that the next kind failed to start and
                // the page has gone back to the menu. The other screens always get false here
                // and finish at once.
                if (!this.ExecuteNextDataSave())
                {
                    //完了メッセージ
                    EDispNo dispNo = Kpcm2.Mode == EMode.User ? EDispNo.UserMenu : EDispNo.MainteMenu;
                    // For a screen number outside the three cases strMsg stays null.
                    switch ((EDispNo)base.DispNo)
                    {
                        case EDispNo.DataSaveProgress:
                            strMsg = ResMng.Resource.GetString("MSG_DataSave_Complete");
                            break;
                        case EDispNo.ChangeImageProgress:
                            strMsg = ResMng.Resource.GetString("MSG_BkImgChg_Complete");
                            break;
                        case EDispNo.SettingProgress:
                            strMsg = ResMng.Resource.GetString("MSG_SetChg_Complete");
                            break;
                    }

                    // MessageBox.Show blocks until the user closes it, so the menu switch and the
                    // close-button re-enable happen only after the message is acknowledged.
                    MessageBox.Show(strMsg, "", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    // 完了メッセージを出した後に画面を戻す。
                    base.OnNotify(this, ENotifyType.DisplayChange, dispNo);
                    // Re-enables the close button that Show or ExecuteNextDataSave disabled.
                    SetControlBox(true);
                }
            }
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

        /// <summary>
        /// 次の処理を実行します。
        /// 画面にそれぞれ表示するデータを切り替えて処理を実行します。
        /// </summary>
        /// <returns></returns>
        private bool ExecuteNextDataSave()
        {
            //ユーザーの場合
            if (base.DispNo != (int)EDispNo.DataSaveProgress)
                return false;

            //データ保存の場合
            if(Kpcm2.D2.DataSave == DataSaveType.None)
                return false;

            // CurExecSaveType holds the kind saved last, so each call resumes after it. The goto
            // chain skips kinds not flagged in DataSave. Example: with DataSave = PowerLog |
            // ErrorLog and cur = PowerLog, PowerSaveLog is skipped and ErrorLog is saved.
            bool bSuccess = false;
            // Kinds are tried in the fixed order PowerLog, PowerSaveLog, ErrorLog; each case label
            // is the kind finished last, and its body tests the next kind. With all three flagged,
            // successive calls start PowerLog, then PowerSaveLog, then ErrorLog, and a fourth call
            // falls into default and returns false.
            switch (Kpcm2.CurExecSaveType)
            {
                // None means no kind has started in this sequence yet, so testing begins with
                // PowerLog.
                case DataSaveType.None:
                    //データ保存を設定リミットログ→計量記録→計量変更の時間順序で行う
                    if ((Kpcm2.D2.DataSave & DataSaveType.PowerLog) == DataSaveType.PowerLog)
                    {
                        // bSuccess records whether this kind started. The arrow restarts from 0,
                        // and lblComment2 is formatted with the kind's caption.
                        bSuccess = Kpcm2.ExecSaveLog(DataSaveType.PowerLog);
                        arrowProgress1.Value = 0;
                        lblComment2.Text = string.Format(ResMng.Resource.GetString("USR_DataSavePrgs_Comment2"), ResMng.Resource.GetString("USR_DataSave_Item1"));
                        break;
                    }
                    // When this kind is not flagged, control jumps on to test the next one.
                    goto case DataSaveType.PowerLog;

                case DataSaveType.PowerLog:
                    if ((Kpcm2.D2.DataSave & DataSaveType.PowerSaveLog) == DataSaveType.PowerSaveLog)
                    {
                        bSuccess = Kpcm2.ExecSaveLog(DataSaveType.PowerSaveLog);
                        arrowProgress1.Value = 0;
                        lblComment2.Text = string.Format(ResMng.Resource.GetString("USR_DataSavePrgs_Comment2"), ResMng.Resource.GetString("USR_DataSave_Item2"));
                        break;
                    }
                    goto case DataSaveType.PowerSaveLog;
                case DataSaveType.PowerSaveLog:
                    if ((Kpcm2.D2.DataSave & DataSaveType.ErrorLog) == DataSaveType.ErrorLog)
                    {
                        bSuccess = Kpcm2.ExecSaveLog(DataSaveType.ErrorLog);
                        arrowProgress1.Value = 0;
                        lblComment2.Text = string.Format(ResMng.Resource.GetString("USR_DataSavePrgs_Comment2"), ResMng.Resource.GetString("USR_DataSave_Item3"));
                        break;
                    }
                    goto default;
                default:
                    // Reached after the last flagged kind. The cursor is reset to None so the next
                    // Show starts the chain from PowerLog again, and false makes UpdateDisplay
                    // show the completion message. Example: with DataSave = ErrorLog and the
                    // cursor at ErrorLog, control lands here directly.
                    Kpcm2.CurExecSaveType = DataSaveType.None;
                    return false;
            }

            // A failed start aborts the whole sequence and returns to the menu without the
            // completion message: true keeps UpdateDisplay from showing it, and the close button
            // disabled by an earlier kind is enabled again. CurExecSaveType is not reset on this path.
            if (!bSuccess)
            {
                SetControlBox(true);
                if (Kpcm2.Mode == EMode.User)
                    base.OnNotify(this, ENotifyType.DisplayChange, EDispNo.UserMenu);
                else
                    base.OnNotify(this, ENotifyType.DisplayChange, EDispNo.MainteMenu);

                return true;
            }
            else
            {
                // The close button stays disabled while this kind runs; true makes UpdateDisplay
                // wait for a later tick instead of finishing.
                SetControlBox(false);
                return true;
            }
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
